namespace Norvirex.AppDevKit.Query2.LibraryInterface
{
    /// <summary>
    /// Black printing set value
    /// </summary>
    public enum QueryBlackPrintingModeParam
    {
        /// <summary>
        /// No setting
        /// </summary>
        None = 0,

        /// <summary>
        /// Normal printing
        /// </summary>
        NormalPrinting,

        /// <summary>
        /// Black printing
        /// </summary>
        BlackPrinting,

        /// <summary>
        /// Black printing failure
        /// </summary>
        BlackPrintingDisable
    }
}
