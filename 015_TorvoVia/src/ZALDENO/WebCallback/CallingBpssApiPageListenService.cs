/*
 * Handles the return from a BPSS credit application page. It listens on a redirect URL, builds a
 * page URL carrying a device-specific login token, and maps the success query value to a
 * BpssApiState. Unlike the enrollment pages, it saves no account token, and it needs a serial
 * number because the login token is requested for that device. Initialize should run before the
 * redirect arrives so that a handler is attached.
 */
using TorvoVia.ZALDENO.API;
using TorvoVia.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO.WebCallback
{
    /// <summary>
    /// BPSS API連携サービスのリスナーサービスを提供するクラス
    /// </summary>
    public class CallingBpssApiPageListenService : BaseWebPageListenService
    {
        public CallingBpssApiPageListenService(string baseUrl) : base(baseUrl) { }

        /// <summary>
        /// BPSS純正品案内クレジット申込みは失敗したときは、webview の結果処理を定義して
        /// 申し込みの完了通知を受け取るためのコールバックメソッドを登録する
        /// </summary>
        /// <param name="initializeCallback">初期化の結果を返却するコールバック</param>
        public void Initialize(Action<BpssApiState> initializeCallback)
        {
            // Every Initialize call subscribes another handler, and each one fires for every
            // redirect.
            _webCallbackListenerService.WebOperationCompleted += (s, e) =>
            {
                if(e.IsSuccess)
                {
                    // ?success=1 gives Success and ?success=0 gives Failed_NotSuccess. Any other
                    // text, such as "yes", gives Failed_InvalidResponse_Success, and a missing or
                    // empty key gives Failed_Success_Null.
                    e.ParsedData.TryGetValue("success", out var success);
                    if (!string.IsNullOrEmpty(success))
                    {
                        if (success == "0")
                        {
                            initializeCallback?.Invoke(BpssApiState.Failed_NotSuccess);
                        }
                        else if (success == "1")
                        {
                            initializeCallback?.Invoke(BpssApiState.Success);
                        }
                        else
                        {
                            initializeCallback?.Invoke(BpssApiState.Failed_InvalidResponse_Success);
                        }
                    }
                    else
                    {
                        initializeCallback?.Invoke(BpssApiState.Failed_Success_Null);
                    }
                }
                else
                {
                    // IsSuccess is false only when the listener failed while handling the request.
                    initializeCallback?.Invoke(BpssApiState.Failed_Listening);
                }
            };
        }

        /// <summary>
        /// WebCallbackのリスニングを開始しWebViewで開くURLを生成して返す
        /// </summary>
        /// <param name="countryName">ロケール地域 指定しない場合はSDKで保持しているロケール地域を使用する</param>
        /// <param name="language">ロケール言語 指定しない場合はSDKで保持しているロケール言語の言語部分を使用する</param>
        /// <param name="requestFrom">呼び出し元</param>
        /// <param name="serialNumber">製品のシリアル番号</param>
        /// <param name="utmInfo">キャンペーン管理のパラメータ</param>
        /// <returns>リスニングの結果が入ったオブジェクト</returns>
        public async Task<StartListeningResult> CreateUrlAndStartListening(string baseUrl, string requestFrom, string serialNumber,
            string countryName = null, string language = null, UtmParamInfo utmInfo = null)
        {
            // リダイレクトURLを作成し、リクエストURLを作成する。
            var redirectUrl = this.CreateRedirectUrl(serialNumber);

            // webCallbackListenerを起動する
            var result = new StartListeningResult();
            try
            {
                // Success is preset so that only a thrown exception can change it.
                result.State = ListenState.Success;
                _webCallbackListenerService.StartListener(redirectUrl);
            }
            catch (InvalidOperationException e)
            {
                // Raised by the listener when the redirect prefix is already in use.
                result.State = ListenState.Failed_PortAlreadyUsed;
                result.Error = e;
            }
            catch (Exception e)
            {
                result.State = ListenState.Failed_UnexpectedError;
                result.Error = e;
            }

            // If listening failed, return before asking for a login token.
            if (result.State != ListenState.Success)
            {
                return result;
            }

            var apiRet = await _zaldenoApiService.GetLoginToken(serialNumber);
            string loginToken = apiRet.Value;
            // Here State is still Success but Url is left null, so callers must check Url rather
            // than State.
            if (loginToken == null)
            {
                // ログイントークンが取得できない場合はURLを生成せずに返す
                return result;
            }

            // Only locale, caller, redirect and token are sent; the serial number goes to the
            // token request, not to the page.
            var parameters = new Dictionary<string, string>
            {
                { "country", countryName ?? _localizeService.GetCurrentRegion() },
                { "language", language ?? _localizeService.GetCurrentLanguage() },
                { "request_from", requestFrom },
                { "redirect_uri", redirectUrl },
                { "login_token", loginToken },
            };

            var url = this.GenerateUrl(baseUrl, parameters, utmInfo);
            result.Url = url;
            return result;
        }
    }
}
