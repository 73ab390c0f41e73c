/*
 * Printer model codes with gaps between values; zero matches no member and UNDEFINED is -1.
 */
namespace EasySetup.Core.MIB
{
    public enum BrPrinterModelType
    {
        OTHER_MODEL = 2,
        PRINT_LED = 3,
        PRINT_LASER = 4,
        PRINT_INKJET = 12,
        PRINT_ES = 17,
        UNDEFINED = -1,
    }
}
