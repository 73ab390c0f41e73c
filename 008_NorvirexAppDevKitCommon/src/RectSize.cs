/*
 * An integer width and height, in the unit Unit names.
 */
namespace Norvirex.AppDevKit.Common
{
    public class RectSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public MeasurementUnit Unit { get; set; }
    }
}
