/*
 * Serves the login web page. CreateUrlAndStartListening starts a local listener on a redirect URL
 * and builds the login page URL with locale, device, state, client id and redirect parameters. It
 * fetches no login token and awaits nothing. When the page redirects back, the handler added by
 * Initialize saves any token info from the query and reports Login, Cancel or a failure state
 * based on the cancel value. Initialize must be called before the redirect for the callback to
 * run.
 */
using TorvoVia.ZALDENO.API;
using TorvoVia.Data;
using System;
using System.Collections.Generic;

namespace TorvoVia.ZALDENO.WebCallback
{
    /// <summary>
    /// Rendatix Online Login ページのリスナーサービスを提供するクラス
    /// </summary>
    public class ZaldenoLoginPageListenService : BaseWebPageListenService
    {
        /// <summary>
        /// Passes null to the base constructor; the login page URL is supplied later as loginUrl.
        /// </summary>
        public ZaldenoLoginPageListenService() : base(null) { }

        /// <summary>
        /// BOLログインページのサービスを初期化し、webviewの結果処理を定義して
        /// 初期化の完了通知を受け取るためのコールバックメソッドを登録する
        /// </summary>
        /// <param name="initializeCallback">初期化の結果を返却するコールバック</param>
        public void Initialize(Action<LoginState> initializeCallback)
        {
            // Each call adds a handler, so repeated calls deliver each result more than once.
            _webCallbackListenerService.WebOperationCompleted += (s, e) =>
            {
                // アカウントトークンを生成してローカルに保存する
                var tokenInfo = this.CreateTokenInfo(e.ParsedData);
                // Saving happens before cancel is examined, so even a cancelled or malformed reply
                // keeps its token.
                if(e.IsSuccess && tokenInfo != null)
                {
                    _zaldenoAccountService.SaveZaldenoAccountInfo(tokenInfo);
                }
                // 発行したログインtokenをURLのパラメータから返却されたかを判定し、そのレスポンスが成功であるかを判定する
                if (e.IsSuccess)
                {
                    e.ParsedData.TryGetValue("cancel", out var cancel);
                    // An absent or empty cancel key reports Failed_Cancel_Null.
                    if (string.IsNullOrEmpty(cancel))
                    {
                        initializeCallback?.Invoke(LoginState.Failed_Cancel_Null);
                        return;
                    }
                    // ?cancel=0 gives Login and ?cancel=1 gives Cancel; anything else, such as
                    // "true", gives Failed_InvalidResponse_Cancel.
                    if (cancel == "0")
                    {
                        initializeCallback?.Invoke(LoginState.Login);
                    }
                    else if (cancel == "1")
                    {
                        initializeCallback?.Invoke(LoginState.Cancel);
                    }
                    else
                    {
                        initializeCallback?.Invoke(LoginState.Failed_InvalidResponse_Cancel);
                    }
                }
                else
                {
                    // Only the listener's error path produces IsSuccess false.
                    initializeCallback?.Invoke(LoginState.Failed_Listening);
                }
            };
        }

        /// <summary>
        /// WebCallbackのリスニングを開始しWebViewで開くURLを生成して返す
        /// </summary>
        /// <param name="loginUrl">Rendatix Online Loginのログインページ</param>
        /// <param name="requestFrom">呼び出し元</param>
        /// <param name="serialNumber">製品のシリアル番号</param>
        /// <param name="modelName">機種名</param>
        /// <param name="countryName">ロケール地域 指定しない場合はSDKで保持しているロケール地域を使用する</param>
        /// <param name="language">ロケール言語 指定しない場合はSDKで保持しているロケール言語の言語部分を使用する</param>
        /// <param name="utmInfo">キャンペーン管理のパラメータ</param>
        /// <returns>リスニングの結果が入ったオブジェクト</returns>
        public StartListeningResult CreateUrlAndStartListening(string loginUrl, string requestFrom,
            string serialNumber = null, string modelName = null, string countryName = null, string language = null, UtmParamInfo utmInfo = null)
        {
            // リダイレクトURLを作成し、リクエストURLを作成する。
            var redirectUrl = this.CreateRedirectUrl(serialNumber);

            // webCallbackListenerを起動する
            var result = new StartListeningResult();
            try
            {
                // Stays Success unless StartListener throws.
                result.State = ListenState.Success;
                _webCallbackListenerService.StartListener(redirectUrl);
            }
            catch (InvalidOperationException e)
            {
                // Raised by the listener when the redirect prefix is in use.
                result.State = ListenState.Failed_PortAlreadyUsed;
                result.Error = e;
            }
            catch (Exception e)
            {
                result.State = ListenState.Failed_UnexpectedError;
                result.Error = e;
            }

            // Return before building any URL when listening failed.
            if (result.State != ListenState.Success)
            {
                return result;
            }

            // Unlike the other pages, no login_token is added, and serial and model may be null.
            var parameters = new Dictionary<string, string>
            {
                { "country", countryName ?? _localizeService.GetCurrentRegion() },
                { "language", language ?? _localizeService.GetCurrentLanguage() }, // ここでコードを指定すると、AppStrageに記載の言語が決定して画面遷移するため、ローカルに依存しない。
                { "request_from", requestFrom },
                { "device_serial_no", serialNumber },
                { "device_model", modelName },
                { "state", this.CreateStateParam() },
                { "client_id", ClientID },
                { "redirect_uri", redirectUrl }
            };

            // The caller's loginUrl is the base of the generated address.
            var url = this.GenerateUrl(loginUrl, parameters, utmInfo);
            result.Url = url;
            return result;
        }
    }
}
