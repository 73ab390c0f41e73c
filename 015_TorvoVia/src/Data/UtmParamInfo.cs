/*
 * Holds four UTM values, each defaulting to empty, and joins them into one query-string fragment.
 */
namespace TorvoVia.Data
{
    /// <summary>
    /// ウェブ解析用UTMパスメータ情報クラス
    /// </summary>
    public class UtmParamInfo
    {
        /// <summary>utm_source</summary>
        private string _utmSource;
        /// <summary>utm_medium</summary>
        private string _utmMedium;
        /// <summary>utm_campaign</summary>
        private string _utmCampaign;
        /// <summary>utm_content</summary>
        private string _utmContent;

        /// <summary>
        /// 引数で初期化
        /// </summary>
        /// <param name="source">utm_source</param>
        /// <param name="medium">utm_medium</param>
        /// <param name="campaign">utm_campaign</param>
        /// <param name="content">utm_content</param>
        public UtmParamInfo(string source = null, string medium = null, string campaign = null, string content = null)
        {
            // Null becomes an empty string, so GetUtmQuery always emits all four keys; for
            // example, new UtmParamInfo("news") yields
            // utm_source=news&utm_medium=&utm_campaign=&utm_content=.
            _utmSource = source ?? string.Empty;
            _utmMedium = medium ?? string.Empty;
            _utmCampaign = campaign ?? string.Empty;
            _utmContent = content ?? string.Empty;
        }

        /// <summary>
        /// UTMパラメータクエリを取得
        /// </summary>
        /// <returns>utmクエリ</returns>
        /// <remarks>utmクエリは末尾の改行は含みません</remarks>
        public string GetUtmQuery()
        {
            // Values are concatenated as given, without URL escaping. The fragment has no leading
            // ? or &, so the caller must supply the separator and any encoding.
            return "utm_source=" + _utmSource +
                "&utm_medium=" + _utmMedium +
                "&utm_campaign=" + _utmCampaign +
                "&utm_content=" + _utmContent;
        }
    }
}
