/*
 * Vertical placement choices, where the default zero value is Top.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2
    }
}
