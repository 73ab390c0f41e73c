/*
 * Color IDs for the third maintenance OID, consecutive from 212 in the order black, cyan, magenta,
 * yellow.
 */
using Norvirex.AppDevKit.Query2.Communication.Common.Parser;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance
{
    /// <summary>
    /// OID_BrInfoMaintenance3の値域
    /// </summary>
    public enum BrInfoMaintenance3ColorID
    {
        Black = 212,

        Cyan = 213,

        Magenta = 214,

        Yellow = 215,
    }
}
