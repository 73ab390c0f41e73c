/*
 * Finds the PC port name that a USB printer is attached to, given its device instance ID. With a
 * driver name given and UsesBusStandIn unset, GetUsbPort reads the local print queues whose driver
 * name contains that name. PrinterRegistryService maps each queue to an instance ID, and the port
 * of the queue whose ID matches is returned. Failing that, the port that PrinterRegistryService
 * reads for the ID is used, and the result is null when that is empty too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;

namespace EasySetup.Core.DeviceSearching
{
    /// <summary>
    /// 接続されているPCポート取得サービス
    /// </summary>
    public class UsbPortService
    {
        /// <summary>
        /// USBポートエラータイプ
        /// </summary>
        public enum UsbPortErrorType
        {
            Undefined = 0,
            Success = 1,
            PrintQueueNotExists = 2
        }


        /// <summary>
        /// 接続されているPCポートを取得
        /// </summary>
        /// <param name="printerDevInstID">プリンタデバイスのデバイスインスタンスID</param>
        /// <param name="printerDriverName">プリンタドライバ名</param>
        /// <returns>PCのポート</returns>
        public string GetUsbPort(string printerDevInstID, string printerDriverName = null)
        {
            // プリントキュー情報を取得
            var printQueueInfo = (!string.IsNullOrEmpty(printerDriverName) && !SetupDiService.UsesBusStandIn ? this.GetPrintQueueInfoList(printerDriverName) : new List<PrintQueueInfo>())
                .FirstOrDefault(e => string.Equals(e.DeviceInstanceID, printerDevInstID, StringComparison.OrdinalIgnoreCase));
            // IDs are compared ignoring case. If several queues belong to the same device, the
            // first one in the list wins.
            if (printQueueInfo != null)
            {
                return printQueueInfo.PortName;
            }

            // レジストリからポートを取得
            var portName = PrinterRegistryService.GetPortName(printerDevInstID);
            if (!string.IsNullOrEmpty(portName))
            {
                return portName;
            }

            return null;
        }

        /// <summary>
        /// プリントキューリストを取得する
        /// </summary>
        /// <param name="printerDriverName">プリンタドライバ名</param>
        /// <returns>プリントキューリスト</returns>
        private List<PrintQueueInfo> GetPrintQueueInfoList(string printerDriverName)
        {
            var infoList = new List<PrintQueueInfo>();

            // The driver-name test is a case-insensitive substring match, so a short name can
            // select queues of several drivers.
            var usbDriverPrintQueueList = GetPrintQueues()
                .Where(e => e.QueueDriver.Name.IndexOf(printerDriverName, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();

            foreach (var printQueue in usbDriverPrintQueueList)
            {
                // Queues for which no instance ID is found are dropped, since they could never
                // match the printer.
                var devInstID = PrinterRegistryService.GetDeviceInstanceID(printQueue.Name);
                if (!string.IsNullOrEmpty(devInstID))
                {
                    infoList.Add(new PrintQueueInfo(devInstID, printQueue.QueuePort.Name));
                }
            }

            return infoList;
        }

        /// <summary>
        /// プリントキュー情報
        /// </summary>
        public class PrintQueueInfo
        {
            /// <summary>
            /// デバイスインスタンスID
            /// </summary>
            public string DeviceInstanceID { get; }

            /// <summary>
            /// ポート名
            /// </summary>
            public string PortName { get; }

            /// <summary>
            /// PrintQueueInfoオブジェクトを生成
            /// </summary>
            /// <param name="devInstID">デバイスインスタンスID</param>
            /// <param name="portName">ポート名</param>
            public PrintQueueInfo(string devInstID, string portName)
            {
                this.DeviceInstanceID = devInstID;
                this.PortName = portName;
            }
        }

        /// <summary>
        /// プリントキューリストを取得
        /// </summary>
        /// <returns>プリントキューリスト</returns>
        private IEnumerable<PrintQueue> GetPrintQueues()
        {
            // Only local queues are listed.
            var printQueueTypes = new[] { EnumeratedPrintQueueTypes.Local };
            using (var server = new LocalPrintServer())
            {
                var printQueues = server.GetPrintQueues(printQueueTypes);
                if (printQueues != null)
                {
                    return printQueues;
                }
                return new List<PrintQueue>();
            }
        }


    }
}
