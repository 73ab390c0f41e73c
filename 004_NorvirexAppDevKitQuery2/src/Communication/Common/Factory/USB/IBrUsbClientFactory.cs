/*
 * Hands out a USB communication object; the enum names two Windows USB connection kinds, by
 * printer name or by WinUSB.
 */
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Factory.USB
{
    public interface IBrUsbClientFactory
    {
        IBrUsbCommunication GetUsbCommunication();
    }

    public enum UsbClilentFactoryDataType
    {
        Windows_PrinterName,
        Windows_WinUSB
    }
}
