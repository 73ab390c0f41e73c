/*
 * Drives the online account part of device setup: it builds benefit, login and redirect page URLs,
 * reads stored login tokens, queries a device's link and joined service status, and runs device
 * registration and account linking. Helper services are created on first use and then shared, and
 * the API service is always built from serviceCapability.BaseUrl. The login flows keep their
 * listener or OAuth state in fields, so InitializeOAuth runs before the login page opens and
 * CancelListening stops the previous pre-login listener. All page URLs share one request_from
 * format and add UTM parameters depending on the country.
 */
using TorvoVia.ZALDENO.API;
using TorvoVia.ZALDENO.Exceptions;
using TorvoVia.ZALDENO;
using TorvoVia.ZALDENO.OAuth;
using TorvoVia.ZALDENO.Setup;
using TorvoVia.ZALDENO.WebCallback;
using TorvoVia.Data;
using TorvoVia.Service;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.SSS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace EasySetup.Core.ZALDENO
{
    /// <summary>
    /// One instance serves a single device: deviceInfo and serviceCapability are set once in the
    /// constructor and never replaced, and the services created on demand keep their first
    /// configuration for later calls.
    /// </summary>
    public class ZaldenoSetupService
    {
        internal const string requestFromBase = "windows_easysetup_{0}_{1}";
        /// <summary>
        /// Page path used when isSetupSelection is true, the default, as in GetBenefitPageURL and
        /// OpenRedirectPage; the initial path is used only for the pre-login page URL.
        /// </summary>
        internal const string pathOnApp_setup_selection = "selection";
        internal const string pathOnApp_setup_initial = "initial";
        /// <summary>
        /// UTM values shared by the page URLs; utm_campaign_setup goes with the benefit, login and
        /// redirect pages, and utm_campaign_initial only with the pre-login page.
        /// </summary>
        internal const string utm_source = "easy-setup";
        internal const string utm_medium = "app";
        internal const string utm_campaign_setup = "benefit-setup";
        internal const string utm_campaign_initial = "account-initial";
        /// <summary>
        /// Never null after construction, because the constructor substitutes an empty capability;
        /// it supplies the benefit, login and redirect page URLs, the API base URL, and the model
        /// name sent with the pre-login page.
        /// </summary>
        internal ServiceCapability serviceCapability;
        /// <summary>
        /// Created by InitializeOAuth on first use and reused afterwards; OpenZaldenoLoginPage
        /// relies on it being set, which the oauthInitialized check arranges.
        /// </summary>
        internal ZaldenoLoginService zaldenoLoginService;
        /// <summary>
        /// Set to true by InitializeOAuth; once it is true, OpenZaldenoLoginPage skips
        /// initialization, so a callback passed on a later call is not registered.
        /// </summary>
        internal bool oauthInitialized;
        /// <summary>
        /// Maps device error codes to link errors. Keys ending in a dash act as prefixes for codes
        /// that have no exact entry, and Internal is the fallback, as resolved by
        /// FindErrorFromCode; the BS0104- and BS0106- families map to the same errors.
        /// </summary>
        private static readonly Dictionary<string, LinkBocZaldenoError> LinkBocErrorDic = new Dictionary<string, LinkBocZaldenoError>() {
            {"BS0102-00000001", LinkBocZaldenoError.AuthorizationError_DeviceBusy},
            {"BS0102-00000003", LinkBocZaldenoError.AuthorizationError_Refuse},
            {"BS0102-", LinkBocZaldenoError.AuthorizationError_Others},
            {"BS0104-00000001", LinkBocZaldenoError.BocRegistError_Proxy},
            {"BS0104-00000003", LinkBocZaldenoError.BocRegistError_DNS},
            {"BS0104-00000004", LinkBocZaldenoError.BocRegistError_Clock},
            {"BS0104-", LinkBocZaldenoError.BocRegistError_Others},
            {"BS0106-00000001", LinkBocZaldenoError.BocRegistError_Proxy},
            {"BS0106-00000003", LinkBocZaldenoError.BocRegistError_DNS},
            {"BS0106-00000004", LinkBocZaldenoError.BocRegistError_Clock},
            {"BS0106-", LinkBocZaldenoError.BocRegistError_Others},
            {"BS0101-", LinkBocZaldenoError.GenericError_DeviceConnection},
            {"BS0113-", LinkBocZaldenoError.GenericError_ServerConnection},
            {"BS0109-", LinkBocZaldenoError.LinkError_AlreadyLinked},
            {"Internal", LinkBocZaldenoError.GenericError_Others},
        };
        /// <summary>
        /// Created on first use by whichever method needs it, always from
        /// serviceCapability.BaseUrl, and then shared; setupService is also given this instance
        /// when it is first created.
        /// </summary>
        internal ZaldenoApiService zaldenoApiService;
        internal ZaldenoAccountService zaldenoAccountService;
        /// <summary>
        /// Created once by LinkBocZaldeno with the device IP address at that moment;
        /// AbortLinkBocZaldeno acts only on this instance and does nothing while it is null.
        /// </summary>
        internal SetupService setupService;
        /// <summary>
        /// Countries whose benefit, login and redirect page URLs get UTM parameters; matching uses
        /// a current-culture, case-insensitive comparison, so us also matches.
        /// </summary>
        public List<string> EnableAddUtmCountryListAllPage = new List<string>() { "JP", "US", "AU" };
        /// <summary>
        /// The serial number reads tolerate null through null-conditional access, but
        /// GetBenefitPageURL, CheckBocRegisterStatus and the US/EU branch of OpenRedirectPage read
        /// this field directly and need it set.
        /// </summary>
        internal FoundDeviceInfo deviceInfo;
        /// <summary>
        /// Holds the listener from the latest GetPreZaldenoLoginPageUrl call so that
        /// CancelListening can stop it; each new call cancels it before replacing it.
        /// </summary>
        internal BaseWebPageListenService webPageListenService;

        /// <summary>
        /// A null capability becomes an empty one, so later members can read its URLs without null
        /// checks; deviceInfo is kept as given, even when it is null.
        /// </summary>
        public ZaldenoSetupService(FoundDeviceInfo deviceInfo, ServiceCapability serviceCapability)
        {
            this.deviceInfo = deviceInfo;
            this.serviceCapability = serviceCapability ?? new ServiceCapability(string.Empty);
            oauthInitialized = false;
        }

        #region Url

        /// <summary>
        /// Builds the benefit page link by appending an escaped query to BenefitPageUrl. Parameters
        /// are added in a fixed order: request_from for the selection page, country, language,
        /// device model and serial (empty when unknown), and service_type; then service_status only
        /// for US and EU regions; then UTM parameters for listed countries.
        /// </summary>
        public string GetBenefitPageURL(string country, AppLangID langID)
        {
            // Keeps the first two characters of the resource ID as the language code; a resource
            // ID shorter than two characters makes Substring throw ArgumentOutOfRangeException.
            string lang = AppLangService.GetResourceID(langID).Substring(0, 2);
            string request = GetRequestFromParam();

            string model = deviceInfo?.ModelName ?? string.Empty;
            string sn = deviceInfo?.SerialNumber ?? string.Empty;

            string url = $"?request_from={request}&country={country}&language={lang}&device_model={model}&device_serial_no={sn}";

            // The ?? operator binds before ?:, so a missing SubscriptionInfo counts as false and
            // gives service_type=0; only IsEcoProRental being true gives 1.
            var serviceTypePartUrl = deviceInfo.SubscriptionInfo?.IsEcoProRental ?? false ? "1" : "0";
            url += $"&service_type={serviceTypePartUrl}";

            if(EnvironmentInfo.GetRegionType(country) == EnvironmentRegionType.US 
                || EnvironmentInfo.GetRegionType(country) == EnvironmentRegionType.EU)
            {
                // Gives 1 when the device's joined services include Bplus, otherwise 0; the char
                // is formatted into the query as a single digit.
                var servicePartUrl = deviceInfo.ServicesList.Contains(ServiceType.Bplus) ? '1' : '0';
                url = string.Format("{0}&service_status={1}", url, servicePartUrl);
            }

            // The UTM block is appended after every other parameter, with its own leading
            // ampersand.
            if (EnableAddUtmCountryListAllPage.Any((s) => s.Equals(country, StringComparison.CurrentCultureIgnoreCase)))
            {
                var utmParamInfo = new UtmParamInfo(utm_source, utm_medium, utm_campaign_setup);
                var utmQuery = utmParamInfo.GetUtmQuery();
                url += "&" + utmQuery;
            }

            // Only the query is escaped: EscapeUriString turns characters such as spaces into
            // percent escapes but keeps ?, & and =, so the parameter structure survives while a
            // model name like A B becomes A%20B. The base URL is prepended unescaped.
            return this.serviceCapability.BenefitPageUrl + Uri.EscapeUriString(url);
        }

        /// <summary>
        /// Returns true when a non-empty access token was loaded from the stored account info; no
        /// API call is made with it here. When a token is present, the shared log record's login
        /// status becomes UnknownAvailability; an absent token leaves the status unchanged.
        /// </summary>
        public async Task<bool> CheckExistAccountToken(bool needUpdateLogStatus = true)
        {
            var tokenString = await GetZaldenoAccountToken();
            if(!string.IsNullOrEmpty(tokenString))
            {
                BplusServiceSetupLogInformation.Instance.LoginStatusForServiceInfo = BplusServiceSetupLogInformation.LoginStatusType.UnknownAvailability;
            }
            return !string.IsNullOrEmpty(tokenString);
        }

        /// <summary>
        /// Returns null when the account service loads no account info; the account service is
        /// created once and reused.
        /// </summary>
        async Task<string> GetZaldenoAccountToken()
        {
            zaldenoAccountService = zaldenoAccountService ?? new ZaldenoAccountService();
            var accountInfo = await zaldenoAccountService.LoadZaldenoAccountInfo();
            return accountInfo?.AccessToken;
        }

        /// <summary>
        /// Requests a login token through the API service. The presence of cs.dat in the account
        /// info directory is checked before the request, so the log status reflects the file as it
        /// was beforehand.
        /// </summary>
        public async Task<string> GetLoginTokenWithoutDevice(bool needUpdateLogStatus = true)
        {
            DataStoreService dataStoreService = new DataStoreService();
            DirectoryInfo zaldenoFileDic = dataStoreService.GetZaldenoAccountInfoDirectory();
            string tokenFilePath = System.IO.Path.Combine(zaldenoFileDic.FullName, "cs.dat");
            bool isTokenFileExist = File.Exists(tokenFilePath);

            zaldenoApiService = zaldenoApiService ?? new ZaldenoApiService(new ApiCommandService(this.serviceCapability.BaseUrl));

            var result = await zaldenoApiService.GetLoginTokenWithoutDevice();
            // With logging turned off, the API value is returned unchanged.
            if (!needUpdateLogStatus)
            {
                return result.Value;
            }

            // A non-empty token sets ValidToken; no token with an existing file and an exception
            // sets InvalidToken; any other case, such as no file and no token, leaves LoginStatus
            // as it was.
            if (!string.IsNullOrEmpty(result.Value))
            {
                BplusServiceSetupLogInformation.LoginStatus = BplusServiceSetupLogInformation.LoginStatusType.ValidToken;
            }
            else if (isTokenFileExist && result.Exception != null)
            {
                // token exists but invalid.

                BplusServiceSetupLogInformation.LoginStatus = BplusServiceSetupLogInformation.LoginStatusType.InvalidToken;
            }

            return result.Value;
        }

        #endregion

        #region Login

        /// <summary>
        /// Opens the account login page, initializing OAuth only on the first call, and always
        /// returns true; the outcome arrives later through the callback registered at
        /// initialization.
        /// </summary>
        public bool OpenZaldenoLoginPage(Action<OAuthResult> callback, string redirectHtml, string countryName, AppLangID langID)
        {
            var lang = AppLangService.GetResourceID(langID).Substring(0, 2);

            if (oauthInitialized == false)
            {
                InitializeOAuth(callback, redirectHtml, countryName, lang);
            }

            // UTM parameters are added only for listed countries; otherwise null is passed to the
            // login service.
            UtmParamInfo utmParamInfo = EnableAddUtmCountryListAllPage.Any((s) => s.Equals(countryName, StringComparison.CurrentCultureIgnoreCase))
                ? new UtmParamInfo(utm_source, utm_medium, utm_campaign_setup)
                : null;

            zaldenoLoginService.OpenZaldenoLoginPage(serviceCapability.LoginUrl, deviceInfo?.SerialNumber, redirectHtml, countryName, lang, utmParamInfo);

            return true;
        }

        /// <summary>
        /// Unlike the list-based UTM checks elsewhere, this decides by region: US and EU regions
        /// get parameters with the given campaign, and every other region gets null. The campaign
        /// defaults to an empty string.
        /// </summary>
        public UtmParamInfo GetUtmParamInfo(string countryName, string utmCampaign = "")
        {
            UtmParamInfo utmParamInfo = null;
            var region = EnvironmentInfo.GetRegionType(countryName);
            if(region == EnvironmentRegionType.US || region == EnvironmentRegionType.EU)
            {
                utmParamInfo = new UtmParamInfo(utm_source, utm_medium, utmCampaign);
            }

            return utmParamInfo;
        }

        /// <summary>
        /// Opens the pre zaldeno login page URL.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <param name="countryName">Name of the country.</param>
        /// <param name="langID">The lang identifier.</param>
        /// <returns></returns>
        public ListeningResult GetPreZaldenoLoginPageUrl(Action<LoginResult> callback, string countryName, AppLangID langID)
        {
            // Stops any listener left from an earlier call before a new one replaces it in
            // webPageListenService.
            CancelListening();
            string loginUrl = serviceCapability?.LoginUrl;
            string lang = AppLangService.GetResourceID(langID).Substring(0, 2);

            // Kept in a local as well as in the field, so the callback below stops this exact
            // listener even if a later call has replaced the field.
            ZaldenoLoginPageListenService zaldenoLoginPageListenService = new ZaldenoLoginPageListenService();
            webPageListenService = zaldenoLoginPageListenService;
            // Maps the page result to LoginResult: Login and Cancel pass through, and any other
            // state reports Failed; listening is cancelled after the result is reported.
            zaldenoLoginPageListenService.Initialize((state) =>
            {
                switch (state)
                {
                    case LoginState.Login:

                        callback.Invoke(LoginResult.Login);
                        break;

                    case LoginState.Cancel:

                        callback.Invoke(LoginResult.Cancel);
                        break;

                    default:

                        callback.Invoke(LoginResult.Failed);
                        break;
                }

                zaldenoLoginPageListenService.CancelListening();
            });

            string requestFrom = GetRequestFromParam(isSetupSelection: false);
            // Unlike the benefit page, the model here comes from serviceCapability rather than
            // deviceInfo, and UTM parameters are chosen by region with the account-initial
            // campaign.
            var result = zaldenoLoginPageListenService.CreateUrlAndStartListening(loginUrl,
                                                       requestFrom,
                                                       deviceInfo?.SerialNumber,
                                                       serviceCapability?.ModelName,
                                                       countryName,
                                                       lang,
                                                       GetUtmParamInfo(countryName, ZaldenoSetupService.utm_campaign_initial));
            // ListeningResult copies the state, URL and error only when the state name matches a
            // ServiceListenState name; otherwise State stays Undefined and Url stays empty.
            return new ListeningResult(result);
        }

        /// <summary>
        /// Registers the OAuth state handler on a reused login service. Only Success reaches the
        /// callback; every other state, including Failed_CannotGetAccessToken, is only logged as
        /// critical, so the caller never receives OAuthResult.Failed from here.
        /// </summary>
        public void InitializeOAuth(Action<OAuthResult> callback, string redirectHtml, string countryName, string lang)
        {
            zaldenoLoginService = zaldenoLoginService ?? new ZaldenoLoginService();
            zaldenoLoginService.Initialize((state) => {
                switch (state)
                {
                    case OAuthState.Success: callback.Invoke(OAuthResult.Success); break;
                    case OAuthState.Failed_CannotGetAccessToken: DebugLog.WriteLog($"OAuth Failed : {state}", DebugLog.LogTypeCritical); break;
                    default: DebugLog.WriteLog($"OAuth Failed : {state}", DebugLog.LogTypeCritical); break;
                }
            });

            oauthInitialized = true;
        }

        /// <summary>
        /// Does nothing if OAuth was never initialized.
        /// </summary>
        public void CancelLogin()
        {
            zaldenoLoginService?.CancelLogin();
        }

        #endregion

        #region Benefit

        /// <summary>
        /// Asks the API for the supply service portal URL and opens it with Process.Start; when no
        /// URL comes back, it logs the failure and returns false.
        /// </summary>
        public async Task<bool> OpenRedirectPage(string countryName, AppLangID langID)
        {string lang = AppLangService.GetResourceID(langID).Substring(0, 2);
            zaldenoApiService = zaldenoApiService ?? new ZaldenoApiService(new ApiCommandService(this.serviceCapability.BaseUrl));

            string request = GetRequestFromParam(isSetupSelection: true);
            // UTM parameters go to listed countries and, on this page only, also to EU-region
            // countries and CA.
            UtmParamInfo utmParamInfo = (EnableAddUtmCountryListAllPage.Any((s) => s.Equals(countryName, StringComparison.CurrentCultureIgnoreCase))
                || EnableAddUtmOnlyRedirectPage(countryName))
                ? new UtmParamInfo(utm_source, utm_medium, utm_campaign_setup)
                : null;
            // The || operator binds before ?:, so US and EU regions send 1 or 0 for Bplus
            // membership, and every other region sends an empty string.
            var servicePartUrl = EnvironmentInfo.GetRegionType(countryName) == EnvironmentRegionType.US 
                || EnvironmentInfo.GetRegionType(countryName) == EnvironmentRegionType.EU 
                    ? deviceInfo.ServicesList.Contains(ServiceType.Bplus) ? "1" : "0" 
                    : string.Empty;
            var result = await zaldenoApiService.GetSupplyServicePortalUrl(this.serviceCapability.RedirectPageUrl
                , deviceInfo?.SerialNumber
                , request
                , countryName
                , lang
                , servicePartUrl
                , utmParamInfo);

            if (!string.IsNullOrEmpty(result.Value))
            {
                Process.Start(result.Value);
                return true;
            }
            else
            {
                DebugLog.WriteLog("Failed Get RedirectPage URL", DebugLog.LogTypeCritical);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when a stored token exists and the API reports the device as Linked.
        /// Without a token no API call is made, and a null response value gives false. A
        /// DeviceException is logged but, unlike in GetLinkStatus, does not by itself decide the
        /// result.
        /// </summary>
        public async Task<bool> CheckBocZaldenoLink()
        {
            var tokenString = await GetZaldenoAccountToken();
            if (string.IsNullOrEmpty(tokenString)) return false;

            zaldenoApiService = zaldenoApiService ?? new ZaldenoApiService(new ApiCommandService(this.serviceCapability.BaseUrl));
            var result = await zaldenoApiService.GetLinkStatus(deviceInfo?.SerialNumber);
            if (result.Value == null) return false;

            var deviceLinkStatus = result.Value.GetStatus();
            var deviceException = result.Exception as DeviceException;
            if (deviceException != null)
            {
                await ServiceSetupLogInformation.Instance.WriteErrorLog(deviceException.ErrorCode.ConvertToString(), deviceInfo);
            }

            if (deviceLinkStatus == DeviceLinkStatusResponse.DeviceLinkStatus.Linked)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get zaldeno benefit service info
        /// </summary>
        /// <returns></returns>
        public async Task<List<ServiceType>> GetServiceStatus()
        {
            // Asks the API which services the device's serial number has joined and turns the
            // service names into ServiceType values.
            zaldenoApiService = zaldenoApiService ?? new ZaldenoApiService(new ApiCommandService(this.serviceCapability.BaseUrl));
            var response = await zaldenoApiService.GetServiceStatus(deviceInfo?.SerialNumber);

            var servicenames = response.Value;
            // The output order is fixed as Bplus, AF, B1, Ecopro, CloudMPS whatever the input
            // order, and each type appears at most once; for example, the names brsupplies_ca and
            // cmps give AF then CloudMPS.
            var joinedServices = new List<ServiceType>();

            // Matches e.g. "rendatix_plus_us" exactly; the anchors reject longer names such as
            // "rendatix_plus_usa".
            if (servicenames.Find((x) => Regex.IsMatch(x, @"^(rendatix_plus)_(us|ca|eu)$")) != null)
            {
                // A Bplus match also marks the shared log record's service status as Enrolled; no
                // other service changes that status.
                joinedServices.Add(ServiceType.Bplus);

                BplusServiceSetupLogInformation.ServiceStatus = BplusServiceSetupLogInformation.ServiceStatusType.Enrolled;
            }

            // Any of the three name prefixes with a us or ca suffix counts as AF, for example
            // staples_ca.
            if (servicenames.Find((x) => Regex.IsMatch(x, @"^(brsupplies|bestbuy|staples)_(us|ca)$")) != null)
            {
                joinedServices.Add(ServiceType.AF);
            }

            // b1pilot or b1official with a us or ca suffix counts as B1.
            if (servicenames.Find((x) => Regex.IsMatch(x, @"^(b1pilot|b1official)_(us|ca)$")) != null)
            {
                joinedServices.Add(ServiceType.B1);
            }

            // Ecopro and CloudMPS need an exact, case-sensitive name in the list rather than a
            // pattern match.
            if (servicenames.Contains("ecoproofficial_eu"))
            {
                joinedServices.Add(ServiceType.Ecopro);
            }

            if (servicenames.Contains("cmps"))
            {
                joinedServices.Add(ServiceType.CloudMPS);
            }

            // An empty list means no known service name was found.
            return joinedServices;
        }

        #endregion

        #region LinkBocZaldeno

        /// <summary>
        /// Synchronous call that passes the device IP address to the API service's
        /// IsBocRegisteredViaMib check; deviceInfo must be set.
        /// </summary>
        public bool CheckBocRegisterStatus()
        {
            zaldenoApiService = zaldenoApiService ?? new ZaldenoApiService(new ApiCommandService(this.serviceCapability.BaseUrl));

            return zaldenoApiService.IsBocRegisteredViaMib(deviceInfo.IpAddress);
        }

        /// <summary>
        /// Resolves who the device is linked to. No stored token, a null response value, or a
        /// DeviceException (which is logged first) each give NoLinked before the link user is read.
        /// </summary>
        public async Task<LinkStatus> GetLinkStatus()
        {
            var tokenString = await GetZaldenoAccountToken();
            if (string.IsNullOrEmpty(tokenString)) return LinkStatus.NoLinked;

            zaldenoApiService = zaldenoApiService ?? new ZaldenoApiService(new ApiCommandService(this.serviceCapability.BaseUrl));
            var result = await zaldenoApiService.GetLinkStatus(deviceInfo?.SerialNumber);
            if (result.Value == null) return LinkStatus.NoLinked;

            var deviceException = result.Exception as DeviceException;
            if (deviceException != null)
            {
                await ServiceSetupLogInformation.Instance.WriteErrorLog(deviceException.ErrorCode.ConvertToString(), deviceInfo);

                return LinkStatus.NoLinked;
            }
            var linkUser = result.Value.GetLinkUser();
            var linkStatus = result.Value.GetStatus();

            // Known link users map directly; for any other value the link status decides, with
            // NotLinked giving NoLinked and anything else treated as me.
            switch (linkUser)
            {
                case DeviceLinkStatusResponse.LinkUser.me: return LinkStatus.me;
                case DeviceLinkStatusResponse.LinkUser.another: return LinkStatus.another;
                case DeviceLinkStatusResponse.LinkUser.none: return LinkStatus.NoLinked;
                default:
                    if (linkStatus == DeviceLinkStatusResponse.DeviceLinkStatus.NotLinked) return LinkStatus.NoLinked;
                    return LinkStatus.me;
            }
        }

        /// <summary>
        /// Runs device registration and account linking through SetupService and reports each stage
        /// to the callback as a LinkBocZaldenoResult; the optional password is passed on to
        /// RegisterService.
        /// </summary>
        public async Task LinkBocZaldeno(Action<LinkBocZaldenoResult> callback, string password = null)
        {
            zaldenoApiService = zaldenoApiService ?? new ZaldenoApiService(new ApiCommandService(this.serviceCapability.BaseUrl));

            // Created once with the IP address current at the first call; later calls reuse it.
            setupService = setupService ?? new SetupService(deviceInfo?.IpAddress, zaldenoApiService);
            await setupService.RegisterService(async (state, ex)=>
            {
                // Progress states are forwarded with the state only. FailedPasswordConfirming is
                // reported and the handler returns at once, so the exception branch below,
                // including the abort, does not run for it.
                switch (state)
                {
                    case RegisterServiceState.PasswordConfirming: 
                        callback.Invoke(new LinkBocZaldenoResult(LinkBocZaldenoState.PasswordConfirming)); 
                        break;
                    case RegisterServiceState.FailedPasswordConfirming:
                        callback.Invoke(new LinkBocZaldenoResult(LinkBocZaldenoState.FailedPasswordConfirming));
                        return;
                    case RegisterServiceState.UserConfirming: 
                        callback.Invoke(new LinkBocZaldenoResult(LinkBocZaldenoState.UserConfirming)); 
                        break;
                    case RegisterServiceState.RegisteringBoc: 
                        callback.Invoke(new LinkBocZaldenoResult(LinkBocZaldenoState.RegisteringBoc)); 
                        break;
                    case RegisterServiceState.LinkingAccount: 
                        callback.Invoke(new LinkBocZaldenoResult(LinkBocZaldenoState.LinkingAccount)); 
                        break;
                    case RegisterServiceState.Finishing: 
                        callback.Invoke(new LinkBocZaldenoResult(LinkBocZaldenoState.Finishing)); 
                        break;
                }

                // On an exception, the device error code is extracted and mapped, registration is
                // aborted and awaited, and only then is the failure reported with its error,
                // exception and code; an exception that arrives with a state other than the three
                // failure states below causes the abort but no failure result.
                if (ex != null)
                {
                    var errorCode = GetErrorCode(ex);
                    var error = FindErrorFromCode(errorCode);
                    await AbortLinkBocZaldeno();

                    switch (state)
                    {
                        case RegisterServiceState.FailedUserConfirming:
                            callback.Invoke(new LinkBocZaldenoResult(LinkBocZaldenoState.FailedUserConfirming, error, ex, errorCode));
                            break;

                        case RegisterServiceState.FailedRegisteringBoc:
                            callback.Invoke(new LinkBocZaldenoResult(LinkBocZaldenoState.FailedRegisteringBoc, error, ex, errorCode));
                            break;

                        case RegisterServiceState.FailedLinkingAccount:
                            callback.Invoke(new LinkBocZaldenoResult(LinkBocZaldenoState.FailedLinkingAccount, error, ex, errorCode));
                            break;
                    }
                }
            }, password);
        }

        /// <summary>
        /// Awaits SetupService's abort once a registration has been started; before the first
        /// LinkBocZaldeno call it does nothing.
        /// </summary>
        public async Task AbortLinkBocZaldeno()
        {
            if (setupService != null)
            {
                await setupService?.AbortRegisterService();
            }
        }

        #endregion

        #region Private methods

        // request parameter should be [based on software version]_[request page]
        // example : windows_easysetup_2-3-5_initial
        internal string GetRequestFromParam(bool isSetupSelection = true)
        {
            // FileVersion dots become dashes so the version fits the request_from format.
            string appVersion = GetAppVersion().Replace(".", "-");
            string pathOnApp = isSetupSelection ? pathOnApp_setup_selection : pathOnApp_setup_initial;

            return string.Format(requestFromBase, appVersion, pathOnApp);
        }

        /// <summary>
        /// Extracts a device error code string: an OnlineConfigException is first replaced by the
        /// exception its ToInitialization returns, and only a DeviceException yields a code; any
        /// other exception gives an empty string.
        /// </summary>
        static string GetErrorCode(Exception exception)
        {
            Exception checkException = exception;
            var oce = checkException as OnlineConfigException;
            if (oce != null)
            {
                checkException = oce.ToInitialization();
            }
            var deviceException = checkException as DeviceException;
            if (deviceException != null)
            {
                return deviceException.ErrorCode.ConvertToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses a three-step lookup: the exact key, then the first key in dictionary order that the
        /// code starts with, then the Internal entry. For example, BS0104-00000003 matches exactly
        /// (BocRegistError_DNS), BS0104-00000009 falls to the BS0104- prefix
        /// (BocRegistError_Others), and an unrelated code gives GenericError_Others.
        /// </summary>
        LinkBocZaldenoError FindErrorFromCode(string errorCode)
        {
            if (LinkBocErrorDic.ContainsKey(errorCode))
            {
                return LinkBocErrorDic[errorCode];
            }

            var shortErrorCode = LinkBocErrorDic.Keys.FirstOrDefault(errorCode.StartsWith);
            if (!string.IsNullOrEmpty(shortErrorCode) && LinkBocErrorDic.ContainsKey(shortErrorCode))
            {
                return LinkBocErrorDic[shortErrorCode];
            }

            return LinkBocErrorDic["Internal"];
        }

        /// <summary>
        /// Returns the file version of the assembly that contains this code, which may differ from
        /// the running executable's version; a null Location is normalized to an empty string
        /// before the lookup.
        /// </summary>
        string GetAppVersion()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string AppPath = executingAssembly.Location;
            if (String.IsNullOrEmpty(AppPath))
            {
                AppPath = string.Empty;
            }

            FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(AppPath);

            return fileInfo.FileVersion;
        }

        #endregion
        /// <summary>
        /// An extra UTM rule for the redirect page only: true for EU-region countries or for the
        /// code CA in any letter case.
        /// </summary>
        public bool EnableAddUtmOnlyRedirectPage(string countryCode)
        {
            return EnvironmentInfo.GetRegionType(countryCode) == EnvironmentRegionType.EU ||
                countryCode.Equals("CA", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Stops the latest pre-login listener; does nothing if none was started.
        /// </summary>
        public void CancelListening()
        {
            webPageListenService?.CancelListening();
        }

    }
}
