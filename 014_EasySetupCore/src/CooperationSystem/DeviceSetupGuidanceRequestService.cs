/*
 * Looks up the web page that guides setup of a found device. GetGuidanceUrl either returns a
 * canned result from debug settings after a delay, or builds a request URL and fetches it through
 * WebRequestService. The URL uses the environment's country and language, the model name and the
 * device's guide capabilities. The guidance URL is then read from the XML reply via
 * DeviceSetupGuidanceResponse, and web errors become ServerConnectionFailure.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.SettingInformation;
using EasySetup.Core.MIB;

namespace EasySetup.Core.CooperationSystem
{
    public class DeviceSetupGuidanceRequestService
    {
        /// <summary>
        /// The format slots are country code, language code and model name, in that order; a debug
        /// flag in CreateUrl chooses which format is used.
        /// </summary>
        private static readonly string SERVER_URL_FORMAT_FOR_RELEASE = @"https://update.vendor.example/device/redirect.aspx?country={0}&lang={1}&device={2}&redirecttype=8";
        private static readonly string SERVER_URL_FORMAT_FOR_DEVELOPMENT = @"https://qas.update.vendor.example/device/redirect.aspx?country={0}&lang={1}&device={2}&redirecttype=8";

        /// <summary>
        /// Query values for the panel type, the yes/no flags and the shake type; ParseQueryParam
        /// puts them into the QUERY_FORMAT strings below.
        /// </summary>
        private static readonly string QUERY_PARAM_LED = "led";
        private static readonly string QUERY_PARAM_1LINE = "1line";
        private static readonly string QUERY_PARAM_18CURSOR = "18cur";
        private static readonly string QUERY_PARAM_27TP = "27tp";
        private static readonly string QUERY_PARAM_35TP = "35tp";
        private static readonly string QUERY_PARAM_43TP = "43tp";
        private static readonly string QUERY_PARAM_YES = "y";
        private static readonly string QUERY_PARAM_NO = "n";
        private static readonly string QUERY_PARAM_SHAKE_BK = "bk";
        private static readonly string QUERY_PARAM_SHAKE_CL = "cl";
        private static readonly string QUERY_PARAM_SHAKE_ALL = "all";
        private static readonly string QUERY_PARAM_SHAKE_NO = "no";

        private static readonly string QUERY_FORMAT_PANEL = "&panel={0}";
        private static readonly string QUERY_FORMAT_FAX = "&fax={0}";
        private static readonly string QUERY_FORMAT_CORDLESS_PHONE = "&cordless_phone={0}";
        private static readonly string QUERY_FORMAT_SHAKE = "&shake={0}";
        private static readonly string QUERY_FORMAT_SCAN = "&scan={0}";

        public async Task<DeviceSetupGuidanceRequestResult> GetGuidanceUrl(FoundDeviceInfo deviceInfo)
        {
            // When debug settings define an override, no request is sent and the configured result
            // is returned after the configured delay.
            var overwriteSettings = ApplicationService.Instance.Settings?.DebugInformation?.DeviceSetupGuidanceRequestResultOverwrite;

            if(overwriteSettings != null)
            {
                await Task.Delay(overwriteSettings.SleepTimeMilliSec);

                // An empty configured error value is filled with None before the result is built.
                if(string.IsNullOrEmpty(overwriteSettings.DeviceSetupGuidanceRequestErrorValue))
                {
                    overwriteSettings.DeviceSetupGuidanceRequestErrorValue = DeviceSetupGuidanceRequestError.None.ToString();
                }

                return new DeviceSetupGuidanceRequestResult(overwriteSettings.DownloadListRequestError, overwriteSettings.DeviceSetupGuidanceURL);
            }

            var url = CreateUrl(deviceInfo);
            var webRequestService = new WebRequestService();

            // Disposing the response releases its stream once deserialization is done.
            using (var response = await webRequestService.GetRequestResponse(url))
            {
                switch (response.Error)
                {
                    case WebRequestError.None:
                        // The reply's Result field is not checked. A reply that cannot be parsed
                        // still gives Error None with a null URL, because Deserialize returns a
                        // placeholder instead of throwing.
                        var guidanceResponse = DeviceSetupGuidanceResponse.Deserialize(response.Stream);
                        DebugLog.WriteLog("URL on WebViewManual for device setup : " + guidanceResponse.WebViewManual.URL, DebugLog.LogTypeDebug);

                        return new DeviceSetupGuidanceRequestResult(DeviceSetupGuidanceRequestError.None, guidanceResponse.WebViewManual.URL);
                    // Any web error other than None is reported as ServerConnectionFailure, with
                    // no URL.
                    default:
                        return new DeviceSetupGuidanceRequestResult(DeviceSetupGuidanceRequestError.ServerConnectionFailure);
                }
            }
        }

        private string CreateUrl(FoundDeviceInfo deviceInfo)
        {
            var environmentInfo = EnvironmentService.GetEnvironmentInfo();
            // The override applies to the base URL only, since the capability parameters are
            // appended afterwards. Comparing with true treats a missing settings chain as release.
            var url = ApplicationSettings.ServerInformationData.ApplyServerUrlOverwrite(string.Format(
                ApplicationService.Instance.Settings?.DebugInformation?.ServerInformation?.UseDevelopmentQsgServer == true ? SERVER_URL_FORMAT_FOR_DEVELOPMENT : SERVER_URL_FORMAT_FOR_RELEASE,
                environmentInfo.CountryCode, environmentInfo.LanguageCode, deviceInfo.ModelNameWithoutVendorName));

            // Without capability data, the URL carries only the country, language and device.
            if (deviceInfo.DeviceSetupGuideCapability != null)
            {
                url += ParseQueryParam(deviceInfo.DeviceSetupGuideCapability);
            }

            DebugLog.WriteLog("URL on requesting WebViewManual for device setup : " + url, DebugLog.LogTypeDebug);
            return url;
        }

        /// <summary>
        /// Builds the parameters in a fixed order: panel, fax, cordless_phone, shake, scan. For
        /// example, an Led panel, fax supported, no cordless phone, BK shake and scan supported
        /// give "&amp;panel=led&amp;fax=y&amp;cordless_phone=n&amp;shake=bk&amp;scan=y".
        /// </summary>
        private string ParseQueryParam(DeviceSetupGuideCapability capability)
        {
            string queryParam = "";
            // Parameter: panel
            switch (capability.InstallPanelType)
            {
                case InstallPanelType.Led:
                    queryParam += string.Format(QUERY_FORMAT_PANEL, QUERY_PARAM_LED);
                    break;
                case InstallPanelType.Line_1:
                    queryParam += string.Format(QUERY_FORMAT_PANEL, QUERY_PARAM_1LINE);
                    break;
                case InstallPanelType.Cursol_1_8:
                    queryParam += string.Format(QUERY_FORMAT_PANEL, QUERY_PARAM_18CURSOR);
                    break;
                case InstallPanelType.TP_2_7:
                    queryParam += string.Format(QUERY_FORMAT_PANEL, QUERY_PARAM_27TP);
                    break;
                case InstallPanelType.TP_3_5:
                    queryParam += string.Format(QUERY_FORMAT_PANEL, QUERY_PARAM_35TP);
                    break;
                case InstallPanelType.TP_4_3:
                    queryParam += string.Format(QUERY_FORMAT_PANEL, QUERY_PARAM_43TP);
                    break;
                // An undefined or unrecognized panel type adds no panel parameter at all, unlike
                // shake below, which always gets a value.
                case InstallPanelType.Undefined:
                default:
                    break;
            }

            // Parameter: fax
            queryParam += string.Format(QUERY_FORMAT_FAX, capability.IsFaxSupported ? QUERY_PARAM_YES : QUERY_PARAM_NO);

            // Parameter: cordless_phone
            queryParam += string.Format(QUERY_FORMAT_CORDLESS_PHONE, capability.IsCordlessPhoneSupported ? QUERY_PARAM_YES : QUERY_PARAM_NO);

            // Parameter: shake
            switch (capability.CTGShakeType)
            {
                case CTGShakeType.BK:
                    queryParam += string.Format(QUERY_FORMAT_SHAKE, QUERY_PARAM_SHAKE_BK);
                    break;
                case CTGShakeType.CL:
                    queryParam += string.Format(QUERY_FORMAT_SHAKE, QUERY_PARAM_SHAKE_CL);
                    break;
                case CTGShakeType.ALL:
                    queryParam += string.Format(QUERY_FORMAT_SHAKE, QUERY_PARAM_SHAKE_ALL);
                    break;
                // Any shake type other than BK, CL or ALL, an unset one included, is sent as "no".
                default:
                    queryParam += string.Format(QUERY_FORMAT_SHAKE, QUERY_PARAM_SHAKE_NO);
                    break;
            }

            // Parameter: scan
            queryParam += string.Format(QUERY_FORMAT_SCAN, capability.IsScanSupported ? QUERY_PARAM_YES : QUERY_PARAM_NO);

            // Fax, cordless_phone, shake and scan are always present; only panel can be missing.
            return queryParam;
        }
    }
}
