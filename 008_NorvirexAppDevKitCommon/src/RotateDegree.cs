/*
 * Clockwise rotations whose underlying values equal the angle, so casting gives degrees.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum RotateDegree
    {
        ClockWise_0 = 0,
        ClockWise_90 = 90,
        ClockWise_180 = 180,
        ClockWise_270 = 270
    }
}
