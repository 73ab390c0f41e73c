namespace EasySetup.Core.MIB
{
    /// <summary>
    /// 機器初期設定状況
    /// </summary>
    public enum DeviceInitialSetupState
    {
        /// <summary>
        /// 不明
        /// </summary>
        Undefined,

        /// <summary>
        /// 完了
        /// </summary>
        Completed,

        /// <summary>
        /// 未完了
        /// </summary>
        NotCompleted,

        /// <summary>
        /// 非対応
        /// </summary>
        NotSupported,

        /// <summary>
        /// 接続失敗
        /// </summary>
        ConnectionFailed
    }
}
