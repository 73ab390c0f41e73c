/*
 * Drives the OAuth login to the account server. Initialize registers a completion handler,
 * OpenZaldenoLoginPage builds a request and starts authorization, and CancelLogin stops it. On
 * success with a non-empty access token, saving the token is started through the account service,
 * and the caller's callback then receives the final state. Initialize must be called before
 * opening the page, or this class never reacts to the completion.
 */
using TorvoVia.ZALDENO.OAuth;
using TorvoVia.Service;
using System;
using System.Security.Cryptography;
using System.Text;

namespace TorvoVia.ZALDENO
{
    public class ZaldenoLoginService : IZaldenoLoginService
    {
        private const string ClientID = @"YOUR_CLIENT_ID";
        private const string LoginRedirectUrl = @"http://localhost:55751/";
        private readonly ILocalizeService _localizeService;
        private readonly IOAuthService _oAuthService;
        private readonly IZaldenoAccountService _zaldenoAccountService;

        /// <summary>
        /// The localize, OAuth and account services are created here, and no constructor accepts
        /// replacements.
        /// </summary>
        public ZaldenoLoginService()
        {
            _localizeService = new LocalizeService();
            _oAuthService = new OAuthService();
            _zaldenoAccountService = new ZaldenoAccountService();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="initializeCallback">BOLのログインに成功した場合は<see cref="OAuthState.Success"/>、それ以外の場合はその状態を引数とする コールバック</param>
        public void Initialize(Action<OAuthState> initializeCallback)
        {
            // Each call adds another handler, so calling Initialize twice saves and calls back
            // twice per completion.
            _oAuthService.AuthorizeCompleted += (s, e) =>
            {
                if (e.State == OAuthState.Success && !string.IsNullOrEmpty(e.TokenInfo.AccessToken))
                {
                    // The save task is not awaited, so the callback can run before the token file
                    // is written, and the save's bool result is not observed.
                    _zaldenoAccountService.SaveZaldenoAccountInfo(e.TokenInfo);
                }
                initializeCallback?.Invoke(e.State);
            };
        }

        /// <summary>
        /// BOLのログインページを開く
        /// </summary>
        /// <param name="loginUrl">BOLのログインURL</param>
        /// <param name="serialNumber">機器のシリアルナンバー</param>
        /// <param name="redirectHtml">リディレクト用HTML文字列</param>
        /// <param name="countryName">国</param>
        /// <param name="language">言語</param>
        /// <param name="utmInfo">Webアクセス解析用UTMパラメータ</param>
        public bool OpenZaldenoLoginPage(string loginUrl, string serialNumber, string redirectHtml, string countryName = null, string language = null, Data.UtmParamInfo utmInfo = null)
        {
            var loginRequest = CreateOauthLoginRequest(loginUrl, serialNumber, redirectHtml, countryName, language);
            bool result = _oAuthService.StartAuthorize(loginRequest, utmInfo);

            return result;
        }

        /// <summary>
        /// BOLへのログインをキャンセル
        /// </summary>
        public void CancelLogin()
        {
            _oAuthService.CancelAuthorize();
        }

        /// <summary>
        /// BOLログインコールで使用するパラメータを作成
        /// </summary>
        /// <param name="loginUrl">BOLのログイン用URL</param>
        /// <param name="serialNumber">機器のシリアルナンバー</param>
        /// <param name="redirectHtml">リディレクト用HTML文字列</param>
        /// <param name="countryName">国</param>
        /// <param name="language">言語</param>
        /// <returns>BOLログインコールで使用するパラメータ</returns>
        private OauthLoginRequest CreateOauthLoginRequest(string loginUrl, string serialNumber, string redirectHtml, string countryName, string language)
        {
            // A null country or language falls back to the current region and culture two-letter
            // codes; for example, en-US gives US and en.
            var country = countryName ?? _localizeService.GetCurrentRegion();
            var lang = language ?? _localizeService.GetCurrentLanguage();

            // 通信用IDのState
            var state = Guid.NewGuid().ToString("N");
            // Semantic UI の SPA ではリダイレクト先URLの指定が使用できなかったので回避策を考案
            var redirectUri = LoginRedirectUrl + CreateHashValue(serialNumber) + @"/";

            // A fresh GUID in N format (32 hex digits, no hyphens) serves as the OAuth state for
            // each request. The redirect URI is the fixed local URL followed by the hashed serial
            // number and a slash.
            return new OauthLoginRequest
            {
                Country = country,
                Language = lang,
                State = state,
                RedirectUri = redirectUri,
                ClientID = ClientID,
                AuthorizeUrl = loginUrl,
                RedirectHtml = redirectHtml,
            };
        }

        /// <summary>
        /// 32文字のハッシュを作成
        /// </summary>
        /// <param name="str">ハッシュを作成するためのデータ</param>
        /// <returns>作成したハッシュ値</returns>
        private static string CreateHashValue(string str)
        {
            // Non-ASCII characters in the serial number become ? before hashing, so such serials
            // can share a hash.
            var data = Encoding.ASCII.GetBytes(str);

            var sha256 = new SHA256CryptoServiceProvider();
            byte[] hash = sha256.ComputeHash(data);
            sha256.Clear();

            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
            {
                // Each of the 32 SHA-256 bytes becomes two lowercase hex digits, giving a
                // 64-character string.
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }
    }
}
