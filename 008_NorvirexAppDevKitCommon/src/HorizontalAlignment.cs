/*
 * Horizontal placement choices, where the default zero value is Left.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum HorizontalAlignment
    {
        Left   = 0,
        Center = 1,
        Right  = 2,
    }
}
