namespace Norvirex.AppDevKit.Query2.Communication.Network.Snmp.DeviceInfo
{
    /// <summary>
    /// Printer model type
    /// </summary>
    public enum BrPrinterModelType : int
    {
        /// <summary>
        /// Values are explicit and not contiguous, so a raw integer read from a device maps to a
        /// member only when it equals one of these numbers.
        /// </summary>
        OTHER_MODEL = 2,
        PRINT_LED = 3,
        PRINT_LASER = 4,
        PRINT_INKJET = 12,
        PRINT_ES = 17,
        // Initial value
        UNDEFINED = -1,
    };
}
