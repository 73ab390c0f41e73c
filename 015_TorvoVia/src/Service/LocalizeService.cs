using System.Globalization;

namespace TorvoVia.Service
{
    /// <summary>
    /// 地域情報の取得 サービス
    /// </summary>
    public class LocalizeService : ILocalizeService
    {
        /// <summary>
        /// 地域取得
        /// </summary>
        /// <returns>地域</returns>
        public string GetCurrentRegion()
        {
            // The region comes from the user's Windows regional setting, for example "JP".
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        /// <summary>
        /// 言語取得
        /// </summary>
        /// <returns>言語</returns>
        public string GetCurrentLanguage()
        {
            // This returns a two-letter code such as "ja". For the invariant culture it is "iv".
            return CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }
    }
}
