/*
 * Numbers the places a printer can send printed paper: zero is Auto, one is Tray1, two to six are
 * Mailbox1 to Mailbox5, and three more follow.
 */
namespace Norvirex.AppDevKit.Query2.Communication.Network.Snmp.DeviceInfo
{
    /// <summary>
    /// Paper Ejection Tray
    /// </summary>
    public enum BrPaperEjectionTray : int
    {
        Auto = 0,
        Tray1 = 1,
        Mailbox1 = 2,
        Mailbox2 = 3,
        Mailbox3 = 4,
        Mailbox4 = 5,
        Mailbox5 = 6,
        Mx_Stacker = 7,
        Mx_Sorter = 8,
        SFL = 9,
    };
}
