using System.Linq;

namespace Norvirex.AppDevKit.Query2.LibraryInterface
{
    /// <summary>
    /// 対象クエリパラメータ
    /// <br/>Target query parameter to be specified
    /// </summary>
    public enum QueryParam
    {
        /// <summary>
        /// ステータス情報
        /// Status information
        /// </summary>
        GetStatus,

        /// <summary>
        /// ファームウェア情報
        /// Firmware information
        /// </summary>
        GetFirmwareInfo,

        /// <summary>
        /// スキャン枚数
        /// Scan count
        /// </summary>
        GetScanCount,

        /// <summary>
        /// Fax メモリ情報
        /// Fax memory information
        /// </summary>
        GetFaxMemoryInfo,

        /// <summary>
        /// 暗証ロック情報
        /// Secure function lock information
        /// </summary>
        GetSecureFunctionLockInfo,

        /// <summary>
        /// マシン情報_MIB
        /// Machine information (MIB)
        /// </summary>
        GetMachineInfo,

        /// <summary>
        /// エラー履歴情報
        /// Error history information
        /// </summary>
        GetErrorHistory,

        /// <summary>
        /// エラー履歴説明情報
        /// Error history description information
        /// </summary>
        GetErrorHistoryDescription,

        /// <summary>
        /// エラーの合計回数情報
        /// Total number of errors information
        /// </summary>
        GetErrorHistoryPageCount,

        /// <summary>
        /// トータルカウント
        /// Total count
        /// </summary>
        GetPageCountInfo,

        /// <summary>
        /// 交換カウント
        /// Replace count
        /// </summary>
        GetReplaceCountInfo,

        /// <summary>
        /// ジャムカウント
        /// Jams count
        /// </summary>
        GetJamsCountInfo,

        /// <summary>
        /// カバレッジ
        /// Coverage
        /// </summary>
        GetCoverageInfo,

        /// <summary>
        /// ネクストケアコール
        /// Next care call
        /// </summary>
        GetNextCareInfo,

        /// <summary>
        /// メンテナンスカウント
        /// Maintenance count
        /// </summary>
        GetMaintenceInfo,

        /// <summary>
        /// 用紙タイプ
        /// Paper type
        /// </summary>
        GetPaperType,

        /// <summary>
        /// 指定された用紙タイプカウント数
        /// Number of specified paper type count
        /// </summary>
        GetPaperTypeCount,

        /// <summary>
        /// メディアタイプ
        /// Media type
        /// </summary>
        GetMediaType,

        /// <summary>
        /// 指定されたメディアタイプ カウント数
        /// Number of specified media type counts
        /// </summary>
        GetMediaTypeCount,

        /// <summary>
        /// プリント部位
        /// Printing parts
        /// </summary>
        GetPageFuncType,

        /// <summary>
        /// 指定されたプリントタイプ カウント数
        /// Number of specified print type counts
        /// </summary>
        GetPageFuncCount,

        /// <summary>
        /// 指定されたスキャンタイプ カウント数
        /// Number of specified scan type counts
        /// </summary>
        GetSpecifiedScanCount,

        /// <summary>
        /// 使用回数合計
        /// Total usage count
        /// </summary>
        GetTotalPageCount,

        /// <summary>
        /// 情報取得パラメータからキャッシュする<br/>
        /// Cache from the information acquisition parameters
        /// </summary>
        CacheParams,

        /// <summary>
        /// 機器の設定地域情報
        /// Device localization country information
        /// </summary>
        GetLocalizationCountry
    }
}
