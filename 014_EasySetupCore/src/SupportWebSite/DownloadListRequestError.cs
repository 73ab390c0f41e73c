namespace EasySetup.Core.SupportWebSite
{
    /// <summary>
    /// Undefined is 0 and None is 1, so a default value is not "no error".
    /// </summary>
    public enum DownloadListRequestError
    {
        /// <summary>
        /// 不明
        /// </summary>
        Undefined, 

        /// <summary>
        /// エラーなし
        /// </summary>
        None,

        /// <summary>
        /// 接続失敗
        /// </summary>
        ConnectionFailure
    }
}
