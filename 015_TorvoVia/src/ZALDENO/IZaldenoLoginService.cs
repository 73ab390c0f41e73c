using System;
using TorvoVia.ZALDENO.OAuth;
using TorvoVia.Data;

namespace TorvoVia.ZALDENO
{
    /// <summary>
    /// Opens the account sign-in page in a browser and reports the OAuth result through the
    /// callback passed to Initialize.
    /// </summary>
    public interface IZaldenoLoginService
    {
        /// <summary>
        /// BOLのログインページを開く
        /// </summary>
        /// <param name="loginUrl">ログインページURL</param>
        /// <param name="serialNumber">機器のシリアル番号</param>
        /// <param name="redirectHtml">リダイレクト完了時に表示するHTML</param>
        /// <param name="countryName">直接指定する国名（nullなら実行環境から取得）</param>
        /// <param name="language">直接指定する言語（nullなら実行環境から取得）</param>
        /// <returns>true : 成功  false : クライアント結果出力中</returns>
        bool OpenZaldenoLoginPage(string loginUrl, string serialNumber,
            string redirectHtml, string countryName = null, string language = null, UtmParamInfo utmInfo = null);

        /// <summary>
        /// Cancel login process
        /// </summary>
        void CancelLogin();
        
        /// <summary>
        /// Initialize Service
        /// </summary>
        /// <param name="initializeCallback">Initialize callback</param>
        void Initialize(Action<OAuthState> initializeCallback);
    }
}
