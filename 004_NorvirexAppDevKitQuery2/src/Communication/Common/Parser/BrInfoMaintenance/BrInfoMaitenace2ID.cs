/*
 * Paper tray IDs for the second maintenance OID, where each tray's value equals its number from 1
 * to 6, and -1 marks unknown.
 */
using Norvirex.AppDevKit.Query2.Communication.Common.Parser;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance
{
    /// <summary>
    /// OID_BrInfoMaintenance2の値域
    /// </summary>
    public enum BrInfoMaitenace2ID
    {
        Tray1_Paper = 1,

        Tray2_Paper = 2,

        Tray3_Paper = 3,

        Tray4_Paper = 4,

        Tray5_Paper = 5,

        Tray6_Paper = 6,

        UNKOWN = -1,
    }
}
