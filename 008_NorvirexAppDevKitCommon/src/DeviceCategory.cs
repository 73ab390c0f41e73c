/*
 * Device categories numbered zero through seven, with Unclassified and Demonstration set apart by
 * negative values.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum DeviceCategory
    {
        Inkjet = 0,
        LaserOrLED = 1,
        DocumentScanner = 2,
        Thermal = 3,
        PrinterTypeDevice = 4,
        MultifunctionDevice = 5,
        MonochromePrinter = 6,
        ColorPrinter = 7,
        Unclassified = -1,
        Demonstration = -2
    }
}
