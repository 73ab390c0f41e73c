/*
 * Three duplex modes; an uninitialized field defaults to zero, which is Simplex.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum Duplex
    {
        Simplex = 0,
        FlipOnLongEdge = 1,
        FlipOnShortEdge = 2,
    }
}
