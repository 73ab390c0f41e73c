namespace Norvirex.Common.Device
{
    /// <summary>
    /// The kind of device, as OID_PrintEngineType reports it (UNDEFINED when it did not answer),
    /// and the print engine families the print SDK tells apart.
    /// </summary>
    public enum BrPrinterModelType
    {
        UNDEFINED = -1,
        UNKNOWN = 0,
        Printer = 1,
        Fax = 2,
        Scanner = 3,
        ALL_IN_ONE = 4,
        Label = 5,
        CobraInk = 6,
        CobraLaser = 7,
        RendatixLaser = 8,
    }
}
