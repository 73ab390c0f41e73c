/*
 * Connects setup screens to web pages tied to the device. Each Get...Async method builds a
 * listener for one page and starts it with the device's serial number, country and two-letter
 * language, plus model name and flags for most pages. When the page reports a state, the method
 * turns it into a result enum and passes it to the caller's callback. All of these methods store
 * their listener in the shared webPageListenService field. Each one calls CancelListening before
 * replacing that listener, and the new listener cancels itself after relaying a state.
 * GetReplaceCountInfo sums up printer type, supply type, IC-chip status and per-colour replacement
 * counts for the enroll and one-benefit pages.
 */
using TorvoVia.ZALDENO;
using TorvoVia.ZALDENO.WebCallback;
using TorvoVia.Data;
using TorvoVia.SSS;
using EasySetup.Core.ZALDENO;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.MIB;
using EasySetup.Core.SSS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static TorvoVia.ZALDENO.ReplaceCountInfo;

namespace EasySetup.Core.BPlus
{
    public class BPlusSetUpService : ZaldenoSetupService, IBPlusSetUpService
    {
        /// <summary>
        /// Both arguments are passed straight to the base class, and the page methods read them
        /// back as deviceInfo and serviceCapability.
        /// </summary>
        public BPlusSetUpService(FoundDeviceInfo deviceInfo, ServiceCapability serviceCapability) : base(deviceInfo, serviceCapability) { }

        #region private member

        /// <summary>
        /// Base addresses for the store search outside Canada, one for QA and one for production;
        /// GetOnlineShopURL appends the query string directly after the trailing '?', so no
        /// separator is added.
        /// </summary>
        private readonly string shopUrlForQa = "https://qa.shop-us.example/supplies-and-accessories-search-result?";
        private readonly string shopUrlForProd = "https://shop-us.example/supplies-and-accessories-search-result?";

        /// <summary>
        /// Canadian store addresses for QA and production, chosen in place of the two above when
        /// the country matches countryOfCanada; they also end in '?' so parameters can be appended
        /// as they are.
        /// </summary>
        private readonly string shopUrlCAForQa = "https://test.shop-ca.example/genuine-ink-toner/c/Genuine-ink-toner?";
        private readonly string shopUrlCAForProd = "https://www.shop-ca.example/genuine-ink-toner/c/Genuine-ink-toner?";
        /// <summary>
        /// Compared with the caller's countryName using a case-insensitive ordinal comparison, so
        /// both "CA" and "ca" select the Canadian store.
        /// </summary>
        private readonly string countryCodeOfCanada = "ca";

        #endregion


        #region public methods

        /// <summary>
        /// Opens the enroll page and reports whether the device is not enrolled, newly enrolled,
        /// already enrolled or only linked. The awaited start result is wrapped in a
        /// ListeningResult; the enrollment outcome arrives later through the callback.
        /// </summary>
        public async Task<ListeningResult> GetBplusEnrollPageAsync(Action<BplusEnrollResult> callback, string countryName, AppLangID langID)
        {
            // Computed before listening is cancelled and then passed unchanged to the page as part
            // of the start parameters.
            ReplaceCountInfo replaceCountInfo = GetReplaceCountInfo();

            CancelListening();

            // Keeps only the first two characters of the language resource ID, so "en-US" becomes
            // "en"; an ID shorter than two characters makes Substring throw
            // ArgumentOutOfRangeException.
            string languageId = AppLangService.GetResourceID(langID).Substring(0, 2);

            BpulsEnrollPageService bpulsEnrollService = new BpulsEnrollPageService(serviceCapability.BaseUrl);
            // Storing the new listener in the shared field lets a later CancelListening call from
            // any method in this class reach it.
            webPageListenService = bpulsEnrollService;
            bpulsEnrollService.Initialize(state =>
            {
                DebugLog.WriteLog($"Enroll state:{state}", DebugLog.LogTypeDebug);
                // Maps each listener state to the same-named result; OnlyBOCBOLLink is the one
                // state that is relayed as BOCBOLLinkOnly.
                switch (state)
                {
                    case BplusEnrollState.NotEnroll:
                        callback.Invoke(BplusEnrollResult.NotEnroll);
                        break;
                    case BplusEnrollState.Enroll:
                        callback.Invoke(BplusEnrollResult.Enroll);
                        break;
                    case BplusEnrollState.AlreadyEnrolled:
                        callback.Invoke(BplusEnrollResult.AlreadyEnrolled);
                        break;
                    case BplusEnrollState.OnlyBOCBOLLink:
                        callback.Invoke(BplusEnrollResult.BOCBOLLinkOnly);
                        break;
                    // Unlike the other page methods, an unrecognised state here is reported as an
                    // invalid enroll response rather than Undefined.
                    default:
                        callback.Invoke(BplusEnrollResult.Failed_InvalidResponse_Enroll);
                        break;
                }

                // Once a state has been relayed, the listener stops itself, so the caller gets one
                // result per opened page.
                bpulsEnrollService.CancelListening();
            });
            return new ListeningResult(await bpulsEnrollService.CreateUrlAndStartListening(
                serviceCapability.BPlusEnrollPage,
                GetRequestFromParam(true),
                deviceInfo.SerialNumber,
                deviceInfo.ModelName,
                countryName,
                languageId,
                replaceCountInfo,
                GetUtmParamInfo(countryName, utm_campaign_setup)));
        }

        /// <summary>
        /// Opens the page that calls the service API and relays its success or failure state. This
        /// page is started without a model name or replacement counts, and its last argument is
        /// null.
        /// </summary>
        public async Task<ListeningResult> GetCallBplusApiPageAsync(Action<BpssApiResult> callback, string countryName, AppLangID langID)
        {
            CancelListening();

            string languageId = AppLangService.GetResourceID(langID).Substring(0, 2);

            CallingBpssApiPageListenService callBpssApiService = new CallingBpssApiPageListenService(serviceCapability.BaseUrl);
            webPageListenService = callBpssApiService;
            callBpssApiService.Initialize(state =>
            {
                // Each known state maps to the result with the same name; any other value falls
                // back to Undefined.
                switch (state)
                {
                    case BpssApiState.Undefined:
                        callback.Invoke(BpssApiResult.Undefined);
                        break;
                    case BpssApiState.Success:
                        callback.Invoke(BpssApiResult.Success);
                        break;
                    case BpssApiState.Failed_InvalidResponse_Success:
                        callback.Invoke(BpssApiResult.Failed_InvalidResponse_Success);
                        break;
                    case BpssApiState.Failed_NotSuccess:
                        callback.Invoke(BpssApiResult.Failed_NotSuccess);
                        break;
                    case BpssApiState.Failed_Listening:
                        callback.Invoke(BpssApiResult.Failed_Listening);
                        break;
                    default:
                        callback.Invoke(BpssApiResult.Undefined);
                        break;
                }
                callBpssApiService.CancelListening();
            });

            return new ListeningResult(await callBpssApiService.CreateUrlAndStartListening(
                serviceCapability.CallBplusApiPageUrl,
                GetRequestFromParam(true),
                deviceInfo.SerialNumber,
                countryName,
                languageId,
                null));
        }

        /// <summary>
        /// Opens the supply benefit selection page and relays which benefit the user picked (buy
        /// supplies, autofulfill, subscription or skip) or why selection failed.
        /// </summary>
        public async Task<ListeningResult> GetSupplyBenefitPageAsync(Action<BenefitSelectionResult> callback, string countryName, AppLangID langID)
        {
            CancelListening();

            string languageId = AppLangService.GetResourceID(langID).Substring(0, 2);

            SupplyBenefitPageListenService supplyBenefitPageService = new SupplyBenefitPageListenService(serviceCapability.BaseUrl);
            webPageListenService = supplyBenefitPageService;
            supplyBenefitPageService.Initialize(state =>
            {
                // Failure states and selection states map one-to-one; unlisted values become
                // Undefined.
                switch (state)
                {
                    case BenefitSelectionState.Undefined:
                        callback.Invoke(BenefitSelectionResult.Undefined);
                        break;
                    case BenefitSelectionState.Failed_Listening:
                        callback.Invoke(BenefitSelectionResult.Failed_Listening);
                        break;
                    case BenefitSelectionState.Failed_InvalidResponse_Selection:
                        callback.Invoke(BenefitSelectionResult.Failed_InvalidResponse_Selection);
                        break;
                    case BenefitSelectionState.Failed_Selection_Null:
                        callback.Invoke(BenefitSelectionResult.Failed_Selection_Null);
                        break;
                    case BenefitSelectionState.Buysupplies:
                        callback.Invoke(BenefitSelectionResult.Buysupplies);
                        break;
                    case BenefitSelectionState.Autofulfill:
                        callback.Invoke(BenefitSelectionResult.Autofulfill);
                        break;
                    case BenefitSelectionState.Subscription:
                        callback.Invoke(BenefitSelectionResult.Subscription);
                        break;
                    case BenefitSelectionState.Skip:
                        callback.Invoke(BenefitSelectionResult.Skip);
                        break;
                    default:
                        callback.Invoke(BenefitSelectionResult.Undefined);
                        break;
                }
                supplyBenefitPageService.CancelListening();
            });

            // The flag argument is "1" when deviceInfo.ServicesList contains ServiceType.Bplus and
            // "0" otherwise, so the page can tell whether that service has already been joined.
            return new ListeningResult(await supplyBenefitPageService.CreateUrlAndStartListening(
                serviceCapability.SupplyBenefitPageUrl,
                GetRequestFromParam(true),
                deviceInfo.SerialNumber,
                deviceInfo.ModelName,
                countryName,
                languageId,
                deviceInfo.ServicesList.Contains(ServiceType.Bplus) ? "1" : "0",
                GetUtmParamInfo(countryName, utm_campaign_setup)));
        }

        /// <summary>
        /// Opens the combined benefit page and relays its enrollment outcome: subscription, Bplus,
        /// not enrolled, already enrolled, or one of several invalid-response failures. Like the
        /// enroll page, it also receives the replacement-count summary.
        /// </summary>
        public async Task<ListeningResult> GetOneBenefitPageUrlAsync(Action<OneBenefitSelectionResult> callback, string countryName, AppLangID langID)
        {
            ReplaceCountInfo replaceCountInfo = GetReplaceCountInfo();

            CancelListening();

            string languageId = AppLangService.GetResourceID(langID).Substring(0, 2);

            OneBenefitPageListenService oneBenefitPageService = new OneBenefitPageListenService(serviceCapability.BaseUrl);
            webPageListenService = oneBenefitPageService;
            oneBenefitPageService.Initialize(state =>
            {
                // Each of the ten named states has its own result; any value outside them is
                // reported as Undefined.
                switch (state)
                {
                    case OneBenefitState.Undefined:
                        callback.Invoke(OneBenefitSelectionResult.Undefined);
                        break;
                    case OneBenefitState.Failed_Listening:
                        callback.Invoke(OneBenefitSelectionResult.Failed_Listening);
                        break;
                    case OneBenefitState.Failed_InvalidResponse_Selection:
                        callback.Invoke(OneBenefitSelectionResult.Failed_InvalidResponse_Selection);
                        break;
                    case OneBenefitState.Failed_InvalidResponse_Subscription:
                        callback.Invoke(OneBenefitSelectionResult.Failed_InvalidResponse_Subscription);
                        break;
                    case OneBenefitState.Failed_InvalidResponse_RendatixPlus:
                        callback.Invoke(OneBenefitSelectionResult.Failed_InvalidResponse_RendatixPlus);
                        break;
                    case OneBenefitState.Failed_Enroll_Null:
                        callback.Invoke(OneBenefitSelectionResult.Failed_Enroll_Null);
                        break;
                    case OneBenefitState.NotEnroll:
                        callback.Invoke(OneBenefitSelectionResult.NotEnroll);
                        break;
                    case OneBenefitState.EnrollSubscription:
                        callback.Invoke(OneBenefitSelectionResult.EnrollSubscription);
                        break;
                    case OneBenefitState.EnrollBplus:
                        callback.Invoke(OneBenefitSelectionResult.EnrollBplus);
                        break;
                    case OneBenefitState.AlreadyEnrolled:
                        callback.Invoke(OneBenefitSelectionResult.AlreadyEnrolled);
                        break;
                    default:
                        callback.Invoke(OneBenefitSelectionResult.Undefined);
                        break;
                }
                oneBenefitPageService.CancelListening();
            });

            // The rental flag is "1" only when SubscriptionInfo exists and IsEcoProRental is true;
            // a null SubscriptionInfo gives "0" instead of throwing.
            return new ListeningResult(await oneBenefitPageService.CreateUrlAndStartListening(
                serviceCapability.OneBenefitPageUrl,
                GetRequestFromParam(true),
                deviceInfo.SerialNumber,
                deviceInfo.ModelName,
                countryName,
                languageId,
                deviceInfo.SubscriptionInfo?.IsEcoProRental == true ? "1" : "0", replaceCountInfo,
                GetUtmParamInfo(countryName, utm_campaign_setup)));
        }

        /// <summary>
        /// Opens the subscription-only benefit page, using EcoProOnlyPageUrl, and relays its
        /// enrollment outcome to the callback.
        /// </summary>
        public async Task<ListeningResult> GetSubscriptionBenefitPageUrlAsync(Action<SubscriptionBenefitResult> callback, string countryName, AppLangID langID)
        {
            CancelListening();

            string languageId = AppLangService.GetResourceID(langID).Substring(0, 2);

            SubscriptionBenefitPageListenService subscriptionBenefitPageService = new SubscriptionBenefitPageListenService(serviceCapability.BaseUrl);
            webPageListenService = subscriptionBenefitPageService;
            subscriptionBenefitPageService.Initialize(state =>
            {
                switch (state)
                {
                    case SubscriptionBenefitState.Undefined:
                        callback.Invoke(SubscriptionBenefitResult.Undefined);
                        break;
                    case SubscriptionBenefitState.Failed_Listening:
                        callback.Invoke(SubscriptionBenefitResult.Failed_Listening);
                        break;
                    case SubscriptionBenefitState.Failed_InvalidResponse_Enroll:
                        callback.Invoke(SubscriptionBenefitResult.Failed_InvalidResponse_Enroll);
                        break;
                    case SubscriptionBenefitState.Failed_Enroll_Null:
                        callback.Invoke(SubscriptionBenefitResult.Failed_Enroll_Null);
                        break;
                    case SubscriptionBenefitState.NotEnroll:
                        callback.Invoke(SubscriptionBenefitResult.NotEnroll);
                        break;
                    case SubscriptionBenefitState.Enroll:
                        callback.Invoke(SubscriptionBenefitResult.Enroll);
                        break;
                    case SubscriptionBenefitState.AlreadyEnrolled:
                        callback.Invoke(SubscriptionBenefitResult.AlreadyEnrolled);
                        break;
                    default:
                        callback.Invoke(SubscriptionBenefitResult.Undefined);
                        break;
                }
                subscriptionBenefitPageService.CancelListening();
            });

            // Two flags are sent here: the first reports whether Bplus is in ServicesList, the
            // second whether the device is a rental (a null SubscriptionInfo counts as "0").
            return new ListeningResult(await subscriptionBenefitPageService.CreateUrlAndStartListening(
                serviceCapability.EcoProOnlyPageUrl,
                GetRequestFromParam(true),
                deviceInfo.SerialNumber,
                deviceInfo.ModelName,
                countryName,
                languageId,
                deviceInfo.ServicesList.Contains(ServiceType.Bplus) ? "1" : "0",
                deviceInfo.SubscriptionInfo?.IsEcoProRental == true ? "1" : "0",
                GetUtmParamInfo(countryName, utm_campaign_setup)));
        }

        /// <summary>
        /// Builds the store search address for the device's model without the vendor name, choosing
        /// the region by country and the environment by the debug server setting.
        /// </summary>
        public string GetOnlineShopURL(string countryName, AppLangID langID)
        {
            // Each step of the settings chain is null-conditional, so a missing piece yields a
            // null Config? instead of an exception.
            Config? shenlongServerConfig = ApplicationService.Instance.Settings?.DebugInformation?.ServerInformation?.ShenlongSupportServerConfig;

            // If no config is set, GetValueOrDefault returns default(Config); only Config.Qas
            // selects a QA address, so any other value leads to production.
            Config shenlongConfig = shenlongServerConfig.GetValueOrDefault();
            string modelName = deviceInfo.ModelNameWithoutVendorName;

            string queryParam = $"q={modelName}";
            string url = string.Empty;

            // For Canada the query uses model= and adds a two-letter language; for example model
            // "X100" with resource ID "fr-CA" gives "model=X100&language=fr".
            if (string.Equals(countryCodeOfCanada, countryName, StringComparison.OrdinalIgnoreCase))
            {
                queryParam = $"model={modelName}";
                queryParam += "&language=" + AppLangService.GetResourceID(langID).Substring(0, 2);
                url = shenlongConfig.Equals(Config.Qas) ? shopUrlCAForQa : shopUrlCAForProd;
            }
            else
            {
                // Other countries get only "q=" and the model name; countryName is not included in
                // the address.
                url = shenlongConfig.Equals(Config.Qas) ? shopUrlForQa : shopUrlForProd;
            }

            // EscapeUriString percent-encodes characters such as spaces in the model name, so "AB
            // 12" becomes "AB%2012"; reserved characters like '&' and '=' are left as they are.
            return Uri.EscapeUriString(url + queryParam);
        }

        /// <summary>
        /// Returns true only when deviceInfo.ServicesList is non-null and contains checkService; a
        /// debug line is logged for the null and found cases but not for a plain miss.
        /// </summary>
        public bool HasServiceJoined(ServiceType checkService)
        {
            List<ServiceType> services = deviceInfo.ServicesList;
            if (services == null)
            {
                DebugLog.WriteLog($"services.Contains({checkService}):false serviceList == null ", DebugLog.LogTypeDebug);
                return false;
            }

            if (services.Contains(checkService))
            {
                DebugLog.WriteLog($"services.Contains({checkService}):true", DebugLog.LogTypeDebug);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collects device facts from four helper services and condenses them into a
        /// ReplaceCountInfo with a category, a colour type and four replacement counts, logging
        /// both the inputs and the result.
        /// </summary>
        public ReplaceCountInfo GetReplaceCountInfo()
        {
            // Both start as Unknown and stay that way unless a branch below assigns them.
            TorvoVia.ZALDENO.ReplaceCountInfo.DeviceCategory category = TorvoVia.ZALDENO.ReplaceCountInfo.DeviceCategory.Unknown;
            ReplaceCountInfo.ColorType colorType = TorvoVia.ZALDENO.ReplaceCountInfo.ColorType.Unknown;
            MIB.PrinterType printerType = new DevicePrinterModelTypeService(deviceInfo).GetDevicePrinterModelType();
            Dictionary<SuppliesDetailedType, int> replaceCountInfoItemList = new DeviceReplaceCountInfoService(deviceInfo).GetSupplyReplaceCountInfo();
            BrPrinterSupplyType supplyType = new DeviceSupplyTypeService(deviceInfo).GetDeviceSupplyType();
            bool isNoICChip = new DeviceSuppliesStatusTypeService(deviceInfo).CheckIsNoICChip();

            // The log text is built up step by step and written once at the end, so one call
            // produces one debug entry.
            string debugMsg = "\n############ GetReplaceCountInfo Start ############\n";
            debugMsg += $"MibResult_printerType: {printerType}\n";
            debugMsg += "MibResult_replaceCountInfoItemList:\n";
            foreach (KeyValuePair<SuppliesDetailedType, int> item in replaceCountInfoItemList)
            {
                debugMsg += $"   {item.Key}: {item.Value}\n";
            }
            debugMsg += $"MibResult_supplyType: {supplyType}\n";
            debugMsg += $"MibResult_isNoICChip: {isNoICChip}\n";

            // A supply with no entry in the dictionary is given -1, so a mono device that reports
            // only black yields, for example, 5, -1, -1, -1.
            int replaceCountBlack = replaceCountInfoItemList.ContainsKey(SuppliesDetailedType.BlackInkToner) ? replaceCountInfoItemList[SuppliesDetailedType.BlackInkToner] : -1;
            int replaceCountCyan = replaceCountInfoItemList.ContainsKey(SuppliesDetailedType.CyanInkToner) ? replaceCountInfoItemList[SuppliesDetailedType.CyanInkToner] : -1;
            int replaceCountMagenta = replaceCountInfoItemList.ContainsKey(SuppliesDetailedType.MagentaInkToner) ? replaceCountInfoItemList[SuppliesDetailedType.MagentaInkToner] : -1;
            int replaceCountYellow = replaceCountInfoItemList.ContainsKey(SuppliesDetailedType.YellowInkToner) ? replaceCountInfoItemList[SuppliesDetailedType.YellowInkToner] : -1;

            // Colour support is checked only for these three printer types; for Ink_Printer and
            // any other type, colorType stays Unknown.
            if (printerType == PrinterType.Ink_or_Cobra || printerType == PrinterType.Laser_Printer || printerType == PrinterType.Unknown)
            {
                colorType = new DeviceSupplyColorsService(deviceInfo).CheckIsColorSupport() ? TorvoVia.ZALDENO.ReplaceCountInfo.ColorType.Color : TorvoVia.ZALDENO.ReplaceCountInfo.ColorType.Mono;
            }

            // Tank supply takes priority over printer type, so a tank device is categorised as
            // Tank even when its printer type is Ink_or_Cobra.
            if (supplyType == BrPrinterSupplyType.Tank)
            {
                category = TorvoVia.ZALDENO.ReplaceCountInfo.DeviceCategory.Tank;
            }
            else
            {
                // Both ink printer types become Ink and Laser_Printer becomes Laser; all other
                // types leave the category Unknown.
                switch (printerType)
                {
                    case PrinterType.Ink_or_Cobra:
                    case PrinterType.Ink_Printer:
                        category = TorvoVia.ZALDENO.ReplaceCountInfo.DeviceCategory.Ink;
                        break;
                    case PrinterType.Laser_Printer:
                        category = TorvoVia.ZALDENO.ReplaceCountInfo.DeviceCategory.Laser;
                        break;
                    default:
                        break;
                }
            }

            // A device without an IC chip is always categorised as NoICChip, whatever category was
            // chosen above; colour and counts are passed through unchanged.
            ReplaceCountInfo replaceCountInfo = new ReplaceCountInfo(isNoICChip ? DeviceCategory.NoICChip : category, colorType, replaceCountBlack, replaceCountCyan, replaceCountMagenta, replaceCountYellow);

            // Values are read back from the constructed object, so the log shows what the object
            // actually holds rather than the local inputs.
            debugMsg += $"ReplaceCountInfo.Category: {replaceCountInfo.Category}\n";
            debugMsg += $"ReplaceCountInfo.Color: {replaceCountInfo.Color}\n";
            debugMsg += $"ReplaceCountInfo.ReplaceCountBlack: {replaceCountInfo.ReplaceCountBlack}\n";
            debugMsg += $"ReplaceCountInfo.ReplaceCountCyan: {replaceCountInfo.ReplaceCountCyan}\n";
            debugMsg += $"ReplaceCountInfo.ReplaceCountMagenta: {replaceCountInfo.ReplaceCountMagenta}\n";
            debugMsg += $"ReplaceCountInfo.ReplaceCountYellow: {replaceCountInfo.ReplaceCountYellow}\n";
            debugMsg += "############ GetReplaceCountInfo End ############\n";
            DebugLog.WriteLog(debugMsg, DebugLog.LogTypeDebug);
            return replaceCountInfo;
        }

        #endregion
    }
}
