/*
 * Lists installed Windows printers and reads spooler data for each one through winspool P/Invoke.
 * Enum takes the printer names from PrinterSettings.InstalledPrinters.
 * GetWindowsPrinterInformation reads each printer's PRINTER_INFO_2 through GetPrinterInfo and
 * resolves its port name with PortGetter, and any printer whose read throws is left out.
 * GetPrinterName works the other way: it goes from a USB device's vendor ID, product ID and serial
 * number to a port name, and then to the print queue on that port. Win32PrinterInfoGetter opens a
 * printer handle, sizes and fills an unmanaged buffer, copies the buffer into a managed struct,
 * and releases both the handle and the buffer in a finally block.
 */
using Norvirex.AppDevKit.Query2.ETC.OS.Win.Port;
using Norvirex.Platform.Win32;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;

namespace Norvirex.AppDevKit.Query2.ETC.OS.Win
{
    public class PrinterDriverInformationEnumerator
    {
        /// <summary>
        /// Compares port names with string.Equals, which is exact and case-sensitive. The first
        /// queue found on that port wins. Null means no queue uses the port, which includes the
        /// case where no USB port name was found, since Equals(null) is false.
        /// </summary>
        public string GetPrinterName(int venderID, int productID, string serialNumber)
        {
            var InformationManagerBase = new PrinterDriverPortManager();

            var usbport = InformationManagerBase.GetUSBPortName(venderID, productID, serialNumber);
            LocalPrintServer printServer = new LocalPrintServer();
            foreach (PrintQueue printer in printServer.GetPrintQueues())
            {
                if (printer.QueuePort.Name.Equals(usbport))
                {
                    return printer.FullName;
                }
            }
            return null;
        }

        public IEnumerable<WindowsPrinterInformation> Enum()
        {
            // InstalledPrinters yields its names as objects, so OfType<string> gives them a type.
            // ToList makes every spooler call happen here rather than on each enumeration.
            return PrinterSettings.InstalledPrinters.OfType<string>().Select(printerName =>
            {
                string pPrinterName = printerName;
                return GetWindowsPrinterInformation(pPrinterName);
            }).Where(info => info != null).ToList();
        }

        public WindowsPrinterInformation GetWindowsPrinterInformation(string printerName)
        {
            try
            {
                var info = Win32PrinterInfoGetter.GetPrinterInfo(printerName);

                // The name stored is the one the spooler reports in pPrinterName, not the name
                // passed in.
                return new WindowsPrinterInformation(info.pPrinterName, info.pDriverName, PortGetter.Get(info.pPortName));
            }
            catch
            {
                // Any exception from opening or reading the printer, or from the port lookup, ends
                // in null, which Enum filters out.
                return null;
            }
        }
    }

    /// <summary>
    /// Reads native spooler structures for one printer by name. Each public method opens and closes
    /// its own handle, so calls share no state.
    /// </summary>
    public class Win32PrinterInfoGetter
    {
        /// <summary>
        /// // https://msdn.microsoft.com/ja-jp/library/cc244662.aspx
        /// </summary>

        public enum PrinterInfoStatus
        {
            /// <summary>
            /// Every non-zero member is a distinct single bit, so one Status word can hold several
            /// of them at once. Ready is zero, so it means "no bit set" and cannot be tested with a
            /// bitwise AND.
            /// </summary>
            Ready = 0x00000000,
            Busy = 0x00000200,
            DoorOpen = 0x00400000,
            Error = 0x00000002,
            Inifializing = 0x00008000,
            IOActive = 0x00000100,
            ManualFeed = 0x00000020,
            NotAvailable = 0x00001000,
            NoToner = 0x00040000,
            Offline = 0x00000080,
            OutputBinFull = 0x00000800,
            OutOfMemory = 0x00200000,
            PagePunt = 0x00080000,
            PaperJam = 0x00000008,
            PaperOut = 0x00000010,
            PaperProblem = 0x00000040,
            Paused = 0x00000001,
            PendingDeletion = 0x00000004,
            PowerSave = 0x01000000,
            Printing = 0x00000400,
            Processing = 0x00004000,
            ServerOffline = 0x02000000,
            ServerUnknown = 0x00800000,
            TonerLow = 0x00020000,
            UserIntervention = 0x00100000,
            StatusWaiting = 0x00002000,
            WarmingUp = 0x00010000
        }

        /// <summary>
        /// Field order and types mirror the native level-2 structure that GetPrinterW writes.
        /// Marshaling reads the fields in sequence, so reordering, adding or retyping a field
        /// shifts every field after it. CharSet.Unicode makes the string fields read as UTF-16
        /// pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PRINTER_INFO_2
        {
            /// <summary>
            /// ローカル コンピューターの名前。 
            /// </summary>
            public string pServerName;

            /// <summary>
            /// プリンターの名前。 
            /// </summary>
            public string pPrinterName;

            /// <summary>
            /// プリンターの共有名 (プリンター実装で許可される場合)。
            /// </summary>
            public string pShareName;

            /// <summary>
            /// プリンターを出力するポートの名前。
            /// </summary>
            public string pPortName;

            /// <summary>
            /// プリンター ドライバーの名前。
            /// </summary>
            public string pDriverName;

            /// <summary>
            /// プリンターに関する情報を提供するコメント。
            /// </summary>
            public string pComment;

            /// <summary>
            /// プリンターの物理的な場所。
            /// </summary>
            public string pLocation;

            /// <summary>
            /// プリンターのデフォルトのデバイス モード。
            /// </summary>
            public IntPtr pDevMode;

            /// <summary>
            /// プリンターのセパレーター ページのファイル名。
            /// </summary>
            public string pSepFile;

            /// <summary>
            /// デバイスに渡される前にスプール ファイルを処理するソフトウェア コンポーネント。 
            /// </summary>
            public string pPrintProcessor;

            /// <summary>
            /// 現在の印刷プロセッサによって処理されたことのある有効なデータ ファイルの形式。
            /// </summary>
            public string pDatatype;

            /// <summary>
            /// プリンター ドライバーに渡すパラメーター。
            /// </summary>
            public string pParameters;

            /// <summary>
            /// プリンターのセキュリティ記述子。
            /// </summary>
            public IntPtr pSecurityDescriptor;

            /// <summary>
            /// プリンターのプロパティ。 
            /// </summary>
            public uint Attributes;

            /// <summary>
            /// プリント ジョブが実行される優先度。
            /// </summary>
            public uint Priority;

            /// <summary>
            /// 優先度が指定されていないプリント ジョブに割り当てられるデフォルトの優先度。 
            /// </summary>
            public uint DefaultPriority;

            /// <summary>
            /// プリンターの印刷が開始されるように設定された時間。
            /// </summary>
            public uint StartTime;

            /// <summary>
            /// プリンターの印刷が停止されるように設定された時間。
            /// </summary>
            public uint UntilTime;

            /// <summary>
            /// プリンターのステータス。
            /// </summary>
            public uint Status;

            /// <summary>
            /// キュー内のプリント ジョブの現在の数。
            /// </summary>
            public uint cJobs;

            /// <summary>
            /// プリンターの 1 分あたりの平均ページ数。
            /// </summary>
            public uint AveragePPM;
        }
        /// <summary>
        /// Same layout rule as PRINTER_INFO_2, for the level-6 driver structure. The FILETIME and
        /// UInt64 fields take their native sizes, so their positions matter just as much as those
        /// of the strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DRIVER_INFO_6
        {
            public uint Version;
            public string Name;
            public string Environment;
            public string DriverPath;
            public string DataFile;
            public string ConfigFile;
            public string HelpFile;
            public string DependentFiles;  // マイナー バージョン 1 以下の場合はこのフィールドをスキップ
            public string MonitorName; // マイナー バージョン 1 以下の場合はこのフィールドをスキップ
            public string DefaultDataType; // マイナー バージョン 1 以下の場合はこのフィールドをスキップ
            public string szzPreviousNames; // マイナー バージョン 1 以下の場合はこのフィールドをスキップ
            public System.Runtime.InteropServices.FILETIME DriverDate; // マイナー バージョン 2 以下の場合はこのフィールドをスキップ
            public UInt64 lDriverVersion; // マイナー バージョン 2 以下の場合はこのフィールドをスキップ
            public string MfgName; // マイナー バージョン 2 以下の場合はこのフィールドをスキップ
            public string OEMUrl; // マイナー バージョン 2 以下の場合はこのフィールドをスキップ
            public string HardwareID; // マイナー バージョン 2 以下の場合はこのフィールドをスキップ
            public string Provider; // マイナー バージョン 2 以下の場合はこのフィールドをスキップ
        }

        /// <summary>
        /// SetLastError lets the throw sites read the failing call's error code through
        /// Marshal.GetLastWin32Error. A handle written to hPrinter must later be released with
        /// ClosePrinter.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool OpenPrinterW(string pPrinterName, out IntPtr hPrinter, IntPtr pDefault);
        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool ClosePrinter(IntPtr hPrinter);
        /// <summary>
        /// The buffer is a raw pointer, so the caller can first ask for the needed size and then
        /// marshal the struct itself.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true)]
        static extern bool GetPrinterW(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, Int32 cbBuf, out Int32 pcbNeeded);

        /// <summary>
        /// Unlike GetPrinterW, this import returns Int32, and zero means failure.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern Int32 GetPrinterDriverW(IntPtr hPrinter, string pEnvironment, int dwLevel, IntPtr pPrinter, Int32 cbBuf, out Int32 pcbNeeded);
        /// <summary>
        /// Uses the two-call pattern. The first call reports the needed size, say 1200 bytes; 1200
        /// bytes are then allocated; the second call fills them; and the result is copied out
        /// before the buffer is freed.
        /// </summary>
        public static PRINTER_INFO_2 GetPrinterInfo(string printerName)
        {
            #region Printerをオープン
            IntPtr hPrinter;
            // A failed open has acquired nothing yet, so it throws before the try and its finally.
            if (!OpenPrinterW(printerName, out hPrinter, IntPtr.Zero))
            {
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            }
            #endregion

            #region プリンタ情報を取得
            // Starting at IntPtr.Zero lets the finally call FreeHGlobal even if allocation never
            // ran, because freeing zero does nothing.
            var ptr = IntPtr.Zero;

            try
            {
                {
                    Int32 bufferSize;
                    // This sizing call passes no buffer and is expected to fail, so its return
                    // value is ignored and only the reported size is used.
                    GetPrinterW(hPrinter, 2, IntPtr.Zero, 0, out bufferSize);
                    // A zero or negative size means no usable size was reported, so reading stops
                    // before any allocation.
                    if (bufferSize <= 0)
                        throw new Exception("失敗しました。");
                    ptr = Marshal.AllocHGlobal(bufferSize);
                    Int32 readSize;
                    if (!GetPrinterW(hPrinter, 2, ptr, bufferSize, out readSize))
                    {
                        throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                    }
                }

                // PtrToStructure copies the string fields into managed strings, so those strings
                // stay valid after the buffer is freed below.
                return (PRINTER_INFO_2)Marshal.PtrToStructure(ptr, typeof(PRINTER_INFO_2));
            }
            finally
            {
                // Runs both on success and on any throw after the open, so the handle and the
                // buffer are released in every such case.
                ClosePrinter(hPrinter);
                Marshal.FreeHGlobal(ptr);

            }
            #endregion

        }

        /// <summary>
        /// Follows the same open, size, fill, copy and release sequence as GetPrinterInfo, at level
        /// 6 and returning the driver structure.
        /// </summary>
        public static DRIVER_INFO_6 GetDriverInfo(string printerName)
        {
            #region Printerをオープン
            IntPtr hPrinter;
            if (!OpenPrinterW(printerName, out hPrinter, IntPtr.Zero))
            {
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            }
            #endregion

            #region プリンタドライバ情報を取得
            var ptr = IntPtr.Zero;
            try
            {
                {
                    Int32 bufferSize;
                    // As with GetPrinterW, only the size reported by this first call is used.
                    GetPrinterDriverW(hPrinter, "", 6, IntPtr.Zero, 0, out bufferSize);
                    if (bufferSize <= 0)
                        throw new Exception("失敗しました。");
                    ptr = Marshal.AllocHGlobal(bufferSize);
                    Int32 readSize;
                    // Checks for zero rather than false, because this import returns Int32.
                    if (GetPrinterDriverW(hPrinter, "", 6, ptr, bufferSize, out readSize) == 0)
                    {
                        throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                    }
                }

                return (DRIVER_INFO_6)Marshal.PtrToStructure(ptr, typeof(DRIVER_INFO_6));
            }
            finally
            {
                ClosePrinter(hPrinter);
                // Releases the handle and the buffer on success and on any throw after the open,
                // as in GetPrinterInfo.
                Marshal.FreeHGlobal(ptr);
            }
            #endregion
        }
    }
}
