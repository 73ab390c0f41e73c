namespace EasySetup.App
{
    /// <summary>
    /// How the device is found during connection; Undefined is the default of an unset field.
    /// </summary>
    public enum SearchInterfaceType
    {
        /// <summary>
        /// 未定義
        /// </summary>
        /// <remarks>初期値・未設定</remarks>
        Undefined,

        /// <summary>
        /// 無線
        /// </summary>
        /// <remarks>Wireless</remarks>
        Wireless,
        /// <summary>
        /// 有線またはUSB
        /// </summary>
        /// <remarks>Wired or USB</remarks>
        WiredOrUSB,
    }
}
