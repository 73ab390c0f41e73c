/*
 * Functions a device may offer. DeviceInfo keeps a list of these, so any combination can be
 * reported.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum SupportFunction
    {
        WebServices,
        DeviceStatusMonitoring,
        RemoteCopy,
        MibSetViaPhoenix,
        FirmUpdateViaPhoenix,
        PJLViaPhoenix,
        HttpOverUsb,
        PrinterDriverlessPrint,
        RENTANIXPrint,
        RENTANIXScan,
        RENTANIXFax,
        RENTANIXWorkflow,
        RENTANIXPanel,
        BOCLogAcquisition,
        ButtonAssign,
    }
}
