/*
 * Six connection kinds numbered consecutively from zero, each stored as a small integer.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum ConnectionType
    {
        IPv4Network = 0,
        USB         = 1,
        NFC         = 2,
        Bluetooth   = 3,
        RemoteGCP   = 4,
        Virtual     = 5,
    }
}
