/*
 * Immutable holder for one unsigned 64-bit print mode value, set at construction.
 */
namespace Norvirex.AppDevKit.Query2.Device.DeviceInfo.PrintingMode
{
    class PrintingMode
    {
        public ulong PrintMode { get; }

        public PrintingMode(ulong printMode)
        {
            PrintMode = printMode;
        }
    }
}
