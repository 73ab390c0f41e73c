/*
 * Numbers the paper supply trays. Tray1 is 2, not 1, because zero is AutoTray and one is MPTray.
 */
namespace Norvirex.AppDevKit.Query2.Communication.Network.Snmp.DeviceInfo
{
    /// <summary>
    /// Paper Supply Tray
    /// </summary>
    public enum BrPaperFeedingTray : int
    {
        AutoTray = 0,
        MPTray = 1,
        Tray1 = 2,
        Tray2 = 3,
        Tray3 = 4,
        Tray4 = 5,
        Tray5 = 6,
    };
}
