/*
 * Two panel classifications. Both use 0 for Unknown, so any unset value reads as Unknown.
 */
namespace Norvirex.AppDevKit.Common
{
    public enum PanelType
    {
        Unknown = 0,
        Monochrome = 1,
        Color = 2,
    }

    public enum ZaldenoAuthPanelType
    {
        Unknown = 0,
        MonochromeTouch4_3 = 1,
        Monochrome2 = 2,
        MonochromeTouch5 = 3,
        Color3 = 4,
        ColorTouch5 = 5,
        ColorTouch4_3 = 6,
    }
}
