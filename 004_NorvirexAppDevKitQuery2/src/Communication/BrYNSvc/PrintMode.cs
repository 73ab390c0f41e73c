/*
 * Holds a print mode number, taken by casting the constructor argument itself to uint, and turns
 * it into the device-side PrintingMode on request.
 */
namespace Norvirex.AppDevKit.Query2.Communication.BrYNSvc
{
    internal class PrintMode : KeyValues
    {
        public uint _PrintMode;
        internal PrintMode(object obj)
            : base(obj)
        {
            _PrintMode = (uint)obj;
        }
        internal Device.DeviceInfo.PrintingMode.PrintingMode CreatePrintingMode()
        {
            return new Device.DeviceInfo.PrintingMode.PrintingMode(_PrintMode);
        }
    }
}
