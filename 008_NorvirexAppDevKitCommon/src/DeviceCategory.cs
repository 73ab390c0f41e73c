namespace Norvirex.AppDevKit.Common
{
    public enum DeviceCategory
    {
        Inkjet = 0,
        LaserOrLED = 1,
        DocumentScanner = 2,
        Thermal = 3,
        /// <summary>
        /// Negative values mark categories outside the real device kinds; zero is Inkjet.
        /// </summary>
        Unclassified = -1,
        Demonstration = -2
    }
}
