/*
 * Declares the device kinds and status categories shared by the status-message library and the
 * projects that use it.
 */
namespace Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData
{
    // Shared by 011 and 004 (004 references 011), so it lives here.
    public enum DeviceType
    {
        Unknown,
        Undefined,
        Scanner,
        MonochromePrinter,
        ColorPrinter,
        MultiFunctionCentre,
        Laser,
        DailySheet,
    }

    public enum StatusType
    {
        /// <summary>
        /// Explicit values keep each status's number fixed when members are added or reordered.
        /// </summary>
        Ready = 0,
        Warning = 1,
        Error = 2,
        Suspend = 3,
        Unknown = 4,
        Offline = 5,
        NotReady = 6,
        Printing = 7,
        Sleep = 8,
    }
}
