/*
 * Handles the supply benefit selection web page. CreateUrlAndStartListening starts a local
 * listener on a redirect URL, gets a login token, and builds the page URL with locale, service
 * status, device, state and redirect parameters. When the page redirects back, the handler added
 * by Initialize saves any token info from the query and maps the selection word to a
 * BenefitSelectionState. The handler has to be registered before the redirect so that the
 * listener's event reaches it.
 */
using TorvoVia.ZALDENO.API;
using TorvoVia.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO.WebCallback
{
    /// <summary>
    /// Rendatix Online LoginページのサプライBenefitページのリスナーサービスを提供するクラス
    /// </summary>
    public class SupplyBenefitPageListenService : BaseWebPageListenService
    {
        public SupplyBenefitPageListenService(string baseUrl) : base(baseUrl) { }
        /// <summary>
        /// Rendatix Online LoginページのサプライBenefitページのサービスを初期化し、
        /// webviewの結果処理を定義して、初期化の完了通知を受け取るためのコールバックメソッドを登録する
        /// </summary>
        /// <param name="initializeCallback">初期化の結果を返却するコールバック</param>
        public void Initialize(Action<BenefitSelectionState> initializeCallback)
        {
            // Repeated Initialize calls stack handlers, so the callback runs once per call for
            // each redirect.
            _webCallbackListenerService.WebOperationCompleted += (s, e) =>
            {
                // アカウントトークンを生成してローカルに保存する
                var tokenInfo = this.CreateTokenInfo(e.ParsedData);
                // Saving comes first, whether or not selection is valid.
                if (e.IsSuccess && tokenInfo != null)
                {
                    _zaldenoAccountService.SaveZaldenoAccountInfo(tokenInfo);
                }

                // 発行したログインtokenをURLのパラメータから返却されたかを判定し、そのレスポンスが成功であるかを判定する
                if (e.IsSuccess)
                {
                    // 返された選択結果をstateとして返却する
                    e.ParsedData.TryGetValue("selection", out var selection);
                    // A missing or empty selection reports Failed_Selection_Null.
                    if (string.IsNullOrEmpty(selection))
                    {
                        initializeCallback?.Invoke(BenefitSelectionState.Failed_Selection_Null);
                        return;
                    }
                    // Matching is exact and case-sensitive: ?selection=autofulfill gives
                    // Autofulfill, but ?selection=Skip gives Failed_InvalidResponse_Selection.
                    if (selection == "buysupplies")
                    {
                        initializeCallback?.Invoke(BenefitSelectionState.Buysupplies);
                    }
                    else if (selection == "autofulfill")
                    {
                        initializeCallback?.Invoke(BenefitSelectionState.Autofulfill);
                    }
                    else if (selection == "subscription")
                    {
                        initializeCallback?.Invoke(BenefitSelectionState.Subscription);
                    }
                    else if (selection == "skip")
                    {
                        initializeCallback?.Invoke(BenefitSelectionState.Skip);
                    }
                    else
                    {
                        initializeCallback?.Invoke(BenefitSelectionState.Failed_InvalidResponse_Selection);
                    }
                }
                else
                {
                    // Reached only from the listener's catch path, where the query was replaced by
                    // an internal_error entry.
                    initializeCallback?.Invoke(BenefitSelectionState.Failed_Listening);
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
        /// <param name="serviceStatus">加入状態(1:オプションサービスに加入済み、本機はRendatixPlus加入デバイスではない, 2:オプションサービスに加入済み、本機はRendatixPlus加入デバイスで登録済み)</param>
        /// <param name="utmInfo">キャンペーン管理のパラメータ</param>
        /// <returns>リスニングの結果が入ったオブジェクト</returns>
        public async Task<StartListeningResult> CreateUrlAndStartListening(string baseUrl, string requestFrom, string serialNumber = null,
            string modelName = null, string countryName = null, string language = null, string serviceStatus = null, UtmParamInfo utmInfo = null)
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
                // Prefix-in-use errors surface from the listener as InvalidOperationException and
                // land here.
                result.State = ListenState.Failed_PortAlreadyUsed;
                result.Error = e;
            }
            catch (Exception e)
            {
                // Any other failure is kept in Error for the caller.
                result.State = ListenState.Failed_UnexpectedError;
                result.Error = e;
            }

            // Stop before the token request if the listener did not start.
            if (result.State != ListenState.Success)
            {
                return result;
            }

            // A device-less login token is used, and a null Value is not checked.
            var apiRet = await _zaldenoApiService.GetLoginTokenWithoutDevice();
            string loginToken = apiRet.Value;

            // This page has no service_type or new_printer entries; service_status, serial and
            // model pass through as given, possibly null.
            var parameters = new Dictionary<string, string>
            {
                { "country", countryName ?? _localizeService.GetCurrentRegion() },
                { "language", language ?? _localizeService.GetCurrentLanguage() },
                { "request_from", requestFrom },
                { "service_status", serviceStatus },
                { "device_serial_no", serialNumber },
                { "device_model", modelName },
                { "state", this.CreateStateParam() },
                { "client_id", ClientID },
                { "redirect_uri", redirectUrl },
                { "login_token", loginToken },
            };

            // Url is set only on this path; every earlier return leaves it unset.
            var url = this.GenerateUrl(baseUrl, parameters, utmInfo);
            result.Url = url;
            return result;
        }
    }
}
