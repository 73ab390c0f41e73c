/*
 * Starts a local callback listener for an account web page, builds the page URL with a login
 * token, and turns the page's callback into an AccountPageState. Initialize attaches the handler
 * that reads callback parameters and reports the outcome. CreateUrlAndStartListening starts the
 * listener, gets a login token and returns the URL to open in the browser.
 */
using TorvoVia.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorvoVia.ZALDENO.WebCallback
{
    public class AccountPageListenService : BaseWebPageListenService
    {
        public AccountPageListenService(string baseUrl) : base(baseUrl)
        {
        }

        public void Initialize(Action<AccountPageState> initializeCallback)
        {
            // Each call adds another handler, so calling Initialize twice runs the callback twice
            // for each result.
            _webCallbackListenerService.WebOperationCompleted += (s, e) =>
            {
                if (e.IsSuccess)
                {
                    e.ParsedData.TryGetValue("error", out string errorParam);
                    if (string.IsNullOrEmpty(errorParam) == false)
                    {
                        // error "0" lets the logout parameter decide: "0" means back, and "1"
                        // means logout, which also deletes the stored account info. An empty
                        // logout or any other value is reported as a failure.
                        if (errorParam == "0")
                        {
                            e.ParsedData.TryGetValue("logout", out string logoutParam);
                            if (string.IsNullOrEmpty(logoutParam))
                            {
                                initializeCallback?.Invoke(AccountPageState.Failed_Empty_Logout);
                            }
                            else if (logoutParam == "0")
                            {
                                initializeCallback?.Invoke(AccountPageState.Back);
                            }
                            else if (logoutParam == "1")
                            {
                                _zaldenoAccountService.DeleteZaldenoAccountInfo();
                                initializeCallback?.Invoke(AccountPageState.Logout);
                            }
                            else
                            {
                                initializeCallback?.Invoke(AccountPageState.Failed_InvalidResponse_Logout);
                            }
                        }
                        else if (errorParam == "1")
                        {
                            // error "1" deletes the stored account info and then reports the token
                            // as invalid.
                            _zaldenoAccountService.DeleteZaldenoAccountInfo();
                            initializeCallback?.Invoke(AccountPageState.Failed_TokenInvalid);
                        }
                        else
                        {
                            initializeCallback?.Invoke(AccountPageState.Failed_InvalidResponse_Error);
                        }
                    }
                    else
                    {
                        initializeCallback?.Invoke(AccountPageState.Failed_Error_Null);
                    }
                }
                else
                {
                    initializeCallback?.Invoke(AccountPageState.Failed_Listening);
                }
            };
        }

        public async Task<StartListeningResult> CreateUrlAndStartListening(string baseUrl, string requestFrom, string countryName = null, string language = null, UtmParamInfo utmInfo = null)
        {
            // No serial number is passed, so the redirect path is the hash of "TorvoVia" and is
            // the same on every call.
            var redirectUrl = CreateRedirectUrl();

            var result = new StartListeningResult();

            try
            {
                // State is set to Success first, so it changes only if StartListener throws.
                result.State = ListenState.Success;

                _webCallbackListenerService.StartListener(redirectUrl);
            }
            catch (InvalidOperationException e)
            {
                // already used
                result.State = ListenState.Failed_PortAlreadyUsed;
                result.Error = e;
            }
            catch (Exception e)
            {
                result.State = ListenState.Failed_UnexpectedError;
                result.Error = e;
            }

            if (result.State != ListenState.Success)
            {
                return result;
            }

            // The listener is already running when the token is requested. _zaldenoApiService
            // exists only if the constructor received a non-empty baseUrl; the baseUrl parameter
            // of this method is only the page address.
            var apiResult = await _zaldenoApiService.GetLoginTokenWithoutDevice();

            var token = apiResult.Value ?? null;

            var param = new Dictionary<string, string>()
            {
                { "country", countryName ?? _localizeService.GetCurrentRegion()},
                { "language", language ?? _localizeService.GetCurrentLanguage() },
                { "request_from", requestFrom },
                { "redirect_uri", redirectUrl },
                { "login_token", token}
            };

            var url = GenerateUrl(baseUrl, param, utmInfo);

            result.Url = url;
            return result;
        }
    }
}
