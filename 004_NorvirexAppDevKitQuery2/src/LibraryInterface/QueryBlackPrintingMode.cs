/*
 * Reads whether a device prints in black mode. It creates a BrYNSvcDevice from the DeviceInfo on a
 * thread-pool thread, asks that device for its printing mode using the optional token, and maps
 * the numeric PrintMode to a QueryBlackPrintingModeParam.
 */
namespace Norvirex.AppDevKit.Query2.LibraryInterface
{
    using Norvirex.AppDevKit.Common;
    using Norvirex.AppDevKit.Query2.Device;
    using System.Threading.Tasks;

    using CancellationToken = System.Threading.CancellationToken;
    using TimeSpan = System.TimeSpan;
    using System.Globalization;
    using System.Threading;

    /// <summary>
    /// 黒印刷モードの有効無効が取得できる
    /// </summary>
    public class QueryBlackPrintingMode
    {
        public static async Task<QueryBlackPrintingModeParam> QueryAsync(DeviceInfo deviceInfo, CultureInfo culture = null, CancellationToken? token = null, TimeSpan? connectionTimeout = null)
        {
            // Running construction through Task.Run keeps its work off the caller's thread.
            // ConfigureAwait(false) lets the method resume without the captured context.
            var device = await Task.Run(() => new BrYNSvcDevice(deviceInfo)).ConfigureAwait(false);

            var printingmode = await device.QueryPrintingMode(token).ConfigureAwait(false);

            // Codes 1, 2 and 3 map to normal printing, black printing and black printing disabled.
            // Any other code, for example 0, gives None.
            switch (printingmode.PrintMode)
            {
                case 1:
                    return QueryBlackPrintingModeParam.NormalPrinting;
                case 2:
                    return QueryBlackPrintingModeParam.BlackPrinting;
                case 3:
                    return QueryBlackPrintingModeParam.BlackPrintingDisable;
                default:
                    return QueryBlackPrintingModeParam.None;
            }
        }
    }
}
