/*
 * Manages a benefit-selection web page that lets the user pick between two services and reports
 * the outcome. CreateUrlAndStartListening starts a local listener on a redirect URL; if that
 * works, it fetches a login token and builds the page URL with locale, device, service type and
 * replacement parameters. When the page redirects back, the handler registered by Initialize saves
 * any token info built from the query. It then reads selection, followed by subscription or
 * rendatix_plus depending on the choice, to pick a OneBenefitState. Initialize must have run
 * before the redirect for the callback to be reached.
 */
using TorvoVia.ZALDENO.API;
using TorvoVia.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO.WebCallback
{
    /// <summary>
    /// Rendatix Online LoginページのOne Benefit選択ページのリスナーサービスを提供するクラス
    /// </summary>
    public class OneBenefitPageListenService : BaseWebPageListenService
    {
        public OneBenefitPageListenService(string baseUrl) : base(baseUrl) { }

        /// <summary>
        /// Rendatix Online LoginページのOne Benefit選択ページのサービスを初期化し、
        /// webviewの結果処理を定義して、初期化の完了通知を受け取るためのコールバックメソッドを登録する
        /// </summary>
        /// <param name="initializeCallback">初期化の結果を返却するコールバック</param>
        public void Initialize(Action<OneBenefitState> initializeCallback)
        {
            // Each call adds a handler without removing earlier ones, so repeated calls deliver
            // each result repeatedly.
            _webCallbackListenerService.WebOperationCompleted += (s, e) =>
            {
                // アカウントトークンを生成してローカルに保存する
                var tokenInfo = this.CreateTokenInfo(e.ParsedData);
                // Saving happens regardless of what selection later turns out to be, including
                // invalid values.
                if (e.IsSuccess && tokenInfo != null)
                {
                    _zaldenoAccountService.SaveZaldenoAccountInfo(tokenInfo);
                }
                // 発行したログインtokenをURLのパラメータから返却されたかを判定し、そのレスポンスが成功であるかを判定する
                if (e.IsSuccess)
                {
                    // selectionを取得してオプション基本サービスの選択とrendatixPlusの選択を分岐する
                    e.ParsedData.TryGetValue("selection", out var selection);
                    // A missing selection reports Failed_Enroll_Null, the same state used below
                    // for a missing sub-key.
                    if (string.IsNullOrEmpty(selection))
                    {
                        initializeCallback?.Invoke(OneBenefitState.Failed_Enroll_Null);
                        return;
                    }
                    // selection=0 ends here with NotEnroll, without reading any other key.
                    if (selection == "0")
                    {
                        // selection==0の場合は非登録の判定
                        initializeCallback?.Invoke(OneBenefitState.NotEnroll);
                        return;
                    }
                    else if (selection == "1")
                    {
                        // selection==1の場合はオプション基本サービスに対する判定処理
                        e.ParsedData.TryGetValue("subscription", out var subscription);
                        // Only subscription is read on this branch: ?selection=1&subscription=2
                        // gives AlreadyEnrolled, while ?selection=1&rendatix_plus=1 with no
                        // subscription gives Failed_Enroll_Null.
                        if (string.IsNullOrEmpty(subscription))
                        {
                            initializeCallback?.Invoke(OneBenefitState.Failed_Enroll_Null);
                            return;
                        }
                        // subscription=1 is the only value that yields EnrollSubscription; 0 and 2
                        // give the states shared with the other branch.
                        if (subscription == "0")
                        {
                            initializeCallback?.Invoke(OneBenefitState.NotEnroll);
                        }
                        else if (subscription == "1")
                        {
                            initializeCallback?.Invoke(OneBenefitState.EnrollSubscription);
                        }
                        else if (subscription == "2")
                        {
                            initializeCallback?.Invoke(OneBenefitState.AlreadyEnrolled);
                        }
                        else
                        {
                            initializeCallback?.Invoke(OneBenefitState.Failed_InvalidResponse_Subscription);
                        }
                    }
                    else if (selection == "2")
                    {
                        // selection==2の場合はRendatixPlusサービスに対する判定処理
                        e.ParsedData.TryGetValue("rendatix_plus", out var rendatixPlus);
                        // Only rendatix_plus is read here: ?selection=2&rendatix_plus=1 gives
                        // EnrollBplus, and a missing value gives Failed_Enroll_Null.
                        if (string.IsNullOrEmpty(rendatixPlus))
                        {
                            initializeCallback?.Invoke(OneBenefitState.Failed_Enroll_Null);
                            return;
                        }
                        if (rendatixPlus == "0")
                        {
                            initializeCallback?.Invoke(OneBenefitState.NotEnroll);
                        }
                        else if (rendatixPlus == "1")
                        {
                            initializeCallback?.Invoke(OneBenefitState.EnrollBplus);
                        }
                        else if (rendatixPlus == "2")
                        {
                            initializeCallback?.Invoke(OneBenefitState.AlreadyEnrolled);
                        }
                        else
                        {
                            initializeCallback?.Invoke(OneBenefitState.Failed_InvalidResponse_RendatixPlus);
                        }
                    }
                    else
                    {
                        // Any selection other than 0, 1 or 2, such as "3" or "01", is reported as
                        // Failed_InvalidResponse_Selection.
                        initializeCallback?.Invoke(OneBenefitState.Failed_InvalidResponse_Selection);
                    }
                }
                else
                {
                    // The listener sends IsSuccess false only after an exception while handling
                    // the request.
                    initializeCallback?.Invoke(OneBenefitState.Failed_Listening);
                }
            };
        }
        /// <summary>
        /// WebCallbackのリスニングを開始しWebViewで開くURLを生成して返す
        /// </summary>
        /// <param name="baseUrl">基本URL</param>
        /// <param name="requestFrom">呼び出し元</param>
        /// <param name="serialNumber">製品のシリアル番号</param>
        /// <param name="modelName">機種名</param>
        /// <param name="countryName">ロケール地域 指定しない場合はSDKで保持しているロケール地域を使用する</param>
        /// <param name="language">ロケール言語 指定しない場合はSDKで保持しているロケール言語の言語部分を使用する</param>
        /// <param name="serviceType">オプション基本サービスのタイプ</param>
        /// <param name="replaceCountInfo">交換回数情報</param>
        /// <param name="utmInfo">キャンペーン管理のパラメータ</param>
        /// <returns>リスニングの結果が入ったオブジェクト</returns>
        public async Task<StartListeningResult> CreateUrlAndStartListening(string baseUrl, string requestFrom, string serialNumber = null,
            string modelName = null, string countryName = null, string language = null,
            string serviceType = null, ReplaceCountInfo replaceCountInfo = null, UtmParamInfo utmInfo = null)
        {
            // リダイレクトURLを作成し、リクエストURLを作成する。
            var redirectUrl = this.CreateRedirectUrl(serialNumber);

            // webCallbackListenerを起動する
            var result = new StartListeningResult();
            try
            {
                // Preset to Success; a catch below replaces it if StartListener throws.
                result.State = ListenState.Success;
                _webCallbackListenerService.StartListener(redirectUrl);
            }
            catch (InvalidOperationException e)
            {
                // The listener's prefix-in-use error arrives as InvalidOperationException, as does
                // any other InvalidOperationException from StartListener.
                result.State = ListenState.Failed_PortAlreadyUsed;
                result.Error = e;
            }
            catch (Exception e)
            {
                result.State = ListenState.Failed_UnexpectedError;
                result.Error = e;
            }

            // No token request is made and no URL is built when listening did not start.
            if (result.State != ListenState.Success)
            {
                return result;
            }

            // The token is requested without a device even when a serial number is supplied; a
            // null Value is passed on into the parameters.
            var apiRet = await _zaldenoApiService.GetLoginTokenWithoutDevice();
            string loginToken = apiRet.Value;

            // service_type defaults to "0" and new_printer to "unknown"; serial and model are sent
            // as given, possibly null.
            var parameters = new Dictionary<string, string>
            {
                { "country", countryName ?? _localizeService.GetCurrentRegion() },
                { "language", language ?? _localizeService.GetCurrentLanguage() },
                { "request_from", requestFrom },
                { "device_serial_no", serialNumber },
                { "device_model", modelName },
                { "state", this.CreateStateParam() },
                { "client_id", ClientID },
                { "redirect_uri", redirectUrl },
                { "login_token", loginToken },
                { "service_type", serviceType ?? "0" },
                { "new_printer", replaceCountInfo != null ? replaceCountInfo.GetReplaceCountStatus() : "unknown" }
            };

            var url = this.GenerateUrl(baseUrl, parameters, utmInfo);
            result.Url = url;
            return result;
        }
    }
}
