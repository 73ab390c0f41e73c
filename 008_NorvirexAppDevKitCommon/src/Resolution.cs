/*
 * Horizontal and vertical resolution as two separate integer values.
 */
namespace Norvirex.AppDevKit.Common
{
    public class Resolution
    {
        public int XDpi { get; set; }
        public int YDpi { get; set; }
    }
}
