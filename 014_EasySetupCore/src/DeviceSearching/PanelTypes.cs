namespace EasySetup.Core.DeviceSearching
{
    /// <summary>
    /// Undefined is the default; NOTLED covers both a seven-segment panel and no panel.
    /// </summary>
    public enum PanelTypes
    {
        Undefined,
        /// <summary>
        /// Has LED Panel.
        /// </summary>
        LED,
        /// <summary>
        /// Has a sevenSegmentPanel or No Panel.
        /// </summary>
        NOTLED,
    }
}
