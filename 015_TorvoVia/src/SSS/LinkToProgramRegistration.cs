/*
 * Groups the settings for the PC link registration page: link target, redirect and benefit pages,
 * icon, default language, and per-language titles and descriptions. It is filled either directly
 * from values or from a getCap Parameters object. In the Parameters case, the icon URL is
 * downloaded over HTTP while the constructor runs, so the Icon field holds a stream rather than a
 * URL.
 */
using System.Collections.Generic;
using System.Net;
using Service = TorvoVia.Service;

namespace TorvoVia.SSS
{
    /// <summary>
    /// PC専用リンク実行成果ページ登録情報
    /// </summary>
    public class LinkToProgramRegistration
    {
        /// <summary>接続先アプリケーション名</summary>
        public string LinkTo;
        /// <summary> 成功、失敗、キャンセル別の移動先URL</summary>
        public string RedirectPage;
        /// <summary> 半年先 / 1 年先無料案内Webページリンク</summary>
        public string BenefitPage;
        /// <summary>〇機器アイコン（EXE周りで必要）</summary>
        public System.IO.Stream Icon;
        /// <summary> デフォルト言語</summary>
        public string DefaultLanguage;
        /// <summary>各言語毎の見出し（最大15文字）</summary>
        public Dictionary<string, string> Titles;
        /// <summary> 各言語毎の本文（最大40文字、適宜改行）</summary>
        public Dictionary<string, string> Descriptions;

        /// <summary>
        /// 実行成果ページの引数で初期化
        /// </summary>
        /// <param name="parameters">機能実行パラメータ（getCap から取得した値）</param>
        public LinkToProgramRegistration(Parameters parameters)
        {
            // Fields are copied one to one from the parameters, and the dictionaries are shared
            // with the parameters object rather than copied.
            LinkTo = parameters.LinkTo;
            RedirectPage = parameters.RedirectPage;
            BenefitPage = parameters.BenefitPage;
            // The constructor blocks until the download finishes. A failed or non-success request
            // leaves Icon null instead of throwing, because GetStream catches every exception.
            Icon = GetServiceIcon(parameters.Icon);
            DefaultLanguage = parameters.DefaultLanguage;
            Titles = parameters.Titles;
            Descriptions = parameters.Descriptions;
        }

        /// <summary>
        ///  実行成果ページの引数で初期化
        /// </summary>
        /// <param name="linkTo">ドキュメントへのリンクベースURL</param>
        /// <param name="redirectPage">PC以外はadvertisementUrlを指定</param>
        /// <param name="benefitPage">半年先 / 1 年先無料案内Webページリンク <br />PC : BENEFIT_PAGE_2、PC以外はadvertisementBenefitUrl</param>
        /// <param name="icon">〇機器アイコン（EXE周りで必要）</param>
        /// <param name="defaultLanguage">デフォルト言語</param>
        /// <param name="titles">各言語毎の見出し（最大15文字）</param>
        /// <param name="descriptions">各言語毎の本文（最大40文字、適宜改行）</param>
        public LinkToProgramRegistration(string linkTo, string redirectPage, string benefitPage, System.IO.Stream icon, string defaultLanguage, Dictionary<string, string> titles, Dictionary<string, string> descriptions)
        {
            LinkTo = linkTo;
            RedirectPage = redirectPage;
            BenefitPage = benefitPage;
            Icon = icon;
            DefaultLanguage = defaultLanguage;
            Titles = titles;
            Descriptions = descriptions;
        }

        /// <summary>
        /// サービス画像を取得
        /// </summary>
        /// <param name="iconUrl">画像のURL</param>
        /// <returns></returns>
        private static System.IO.Stream GetServiceIcon(string iconUrl)
        {
            // The system proxy is used with the logged-on user's default credentials, and the
            // request times out after 6000 ms.
            var proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            var httpService = new Service.HttpService(6000, proxy);
            // Only the stream is kept; the HttpResult wrapper with its status code and exception
            // is discarded.
            return httpService.GetStream(iconUrl).Result.Value;
        }
    }
}
