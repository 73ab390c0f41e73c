/*
 * Prepares the print layer for virtual, demonstration and remote devices, and converts FileInfo
 * lists for it. IsVirtualDevice and IsRemoteDevice classify a DeviceInfo by its connection
 * interface or category. CreateVirtualDeviceSpec calls both and acts only for a matching device
 * that lists RENTANIXPrint. For such a device it builds a print-only BrDeviceSpec whose printer
 * model and media size come from the device category.
 */
using Norvirex.AppDevKit.Print;
using Norvirex.Common;
using Norvirex.Common.Device;
using Norvirex.Common.DeviceControl;
using static Norvirex.Common.DeviceControl.BrOID;
using Norvirex.DataBuilder;
using Norvirex.Environment;
using Norvirex.IO;
using Norvirex.Platform.Win32;
using System;
using System.Collections.Generic;
using System.IO;

namespace Norvirex.AppDevKit.Print
{
    using System.Linq;
    using AppDevKit.Common;

    /// <summary>
    /// Print拡張メソッドクラス
    /// </summary>
    public static partial class SynoVexPrintUtils
    {
        /// <summary>
        /// IBrFileInfoのリストへ変換する
        /// </summary>
        /// <param name="fileInfoList">ファイルパスのリスト</param>
        /// <returns>IBrFileInfoのリスト</returns>
        public static List<IBrFileInfo> ToIBrFileInfoList(this List<FileInfo> fileInfoList)
        {
            // The current file system is read once and used for every element. The result keeps
            // input order, an empty input gives an empty list, and a null list throws at the
            // foreach.
            var fs = Current.FileSystem;
            var resultList = new List<IBrFileInfo>();
            foreach (var fileInfo in fileInfoList)
            {
                resultList.Add(fs.CreateBrFileInfo(fileInfo));
            }
            return resultList;
        }

        /// <summary>
        /// 仮想デバイスかどうかの判断
        /// </summary>
        /// <param name="deviceInfo">デバイス情報</param>
        /// <returns>true: 仮想デバイス</returns>
        public static bool IsVirtualDevice(Norvirex.AppDevKit.Common.DeviceInfo deviceInfo)
        {
            // The null-conditional chain makes a null device or connection compare as false, so
            // null input returns false rather than throwing. A demonstration device counts as
            // virtual whatever its interface.
            return deviceInfo?.ConnectionInfo?.Interface == Common.ConnectionType.Virtual
                || deviceInfo?.Category == Common.DeviceCategory.Demonstration;
        }

        /// <summary>
        /// 遠隔デバイスかどうかの判断
        /// </summary>
        /// <param name="deviceInfo">デバイス情報</param>
        /// <returns>true: 遠隔デバイス</returns>
        public static bool IsRemoteDevice(Norvirex.AppDevKit.Common.DeviceInfo deviceInfo)
        {
            // Only the RemoteGCP interface counts; null input yields false through the same lifted
            // comparison.
            return deviceInfo?.ConnectionInfo?.Interface == Common.ConnectionType.RemoteGCP;
        }

        /// <summary>
        /// 仮想デバイス用のデバイス情報の生成
        /// </summary>
        /// <param name="deviceInfo">デバイス情報</param>
        /// <returns>デバイス情報</returns>
        public static BrDeviceSpec CreateVirtualDeviceSpec(Norvirex.AppDevKit.Common.DeviceInfo deviceInfo)
        {
            BrDeviceSpec spec = null;
            // deviceInfo is dereferenced only after one of the classifiers returned true, which
            // never happens for null, so a null device falls through to return null.
            if ((IsVirtualDevice(deviceInfo) || IsRemoteDevice(deviceInfo)) &&
                deviceInfo.SupportedFunctions.Contains(SupportFunction.RENTANIXPrint))
            {
                // 対応機能
                var funcs = new List<BrDeviceFunction>
                {
                    BrDeviceFunction.Print,
                };
                // These defaults cover categories the switch does not list: RendatixLaser on A4,
                // and the scanner is always Unknown. Example: Inkjet becomes CobraInk with A3.
                var type = BrPrinterModelType.RendatixLaser;
                var media = BrMediaSize.A4;
                var scanner = BrScannerModelType.Unknown;
                switch (deviceInfo.Category)
                {
                    case DeviceCategory.LaserOrLED:
                        type = BrPrinterModelType.CobraLaser;
                        media = BrMediaSize.A4;
                        break;

                    case DeviceCategory.Inkjet:
                        type = BrPrinterModelType.CobraInk;
                        media = BrMediaSize.A3;
                        break;

                    case DeviceCategory.MultifunctionDevice:
                        type = BrPrinterModelType.CobraInk;
                        media = BrMediaSize.A3;
                        break;

                    // An unclassified device still gets a spec, but with UNSUPPORTED as its media
                    // size.
                    case DeviceCategory.Unclassified:
                        type = BrPrinterModelType.RendatixLaser;
                        media = BrMediaSize.UNSUPPORTED;
                        break;
                }

                spec = BrDeviceSpec.VirtualDeviceInfo(funcs, type, scanner, media);
            }

            return spec;
        }
    }
}
