namespace EasySetup.Core.PackageControl
{
    /// <summary>
    /// Undefined is 0, so a default value means nothing has been extracted.
    /// </summary>
    public enum RunStatusType
    {
        /// <summary>
        /// 初期状態
        /// </summary>
        Undefined,
        /// <summary>
        /// 展開済み
        /// </summary>
        Extracted

    }
}
