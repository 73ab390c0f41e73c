/*
 * Three length units; an unset value defaults to zero, meaning millimeters.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum MeasurementUnit
    {
        Millimeter  = 0,
        MilliInch   = 1,
        Micrometer  = 2,
    }
}
