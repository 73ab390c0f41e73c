namespace EasySetup.Core.MIB
{
    /// <summary>
    /// Zero is Offline, so a default value reads as Offline; Unknown is -1, after the positive
    /// values 0 through 8.
    /// </summary>
    public enum SuppliesStatusType
    {
        /// <summary>
        /// オフライン
        /// </summary>
        Offline = 0,

        /// <summary>
        /// 残り量は充分
        /// </summary>
        Ready = 1,

        /// <summary>
        /// 残り少ない
        /// </summary>
        NearEmpty = 2,


        /// <summary>
        /// 空状態
        /// </summary>
        Empty = 3,

        /// <summary>
        /// 未装填
        /// </summary>
        NoCartridge = 4,

        /// <summary>
        /// 空警告状態
        /// </summary>
        Empty_Warning = 5,

        /// <summary>
        /// トナー切れ
        /// </summary>
        Toner_Ended = 6,

        /// <summary>
        /// カートリッジなし・故障
        /// </summary>
        CartridgeError = 7,

        /// <summary>
        /// ICチップ未装着
        /// </summary>
        ICChipNotInserted = 8,

        /// <summary>
        /// 状態不明
        /// </summary>
        Unknown = -1
    }
}
