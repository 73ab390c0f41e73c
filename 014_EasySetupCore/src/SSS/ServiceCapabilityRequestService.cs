/*
 * Asks the support server for one model's capabilities and turns the answer into a
 * ServiceCapability. GetServiceCapabilityResponse picks the four capability IDs in
 * serviceDictionary out of the response. It hands them, together with the two-letter language, to
 * the ServiceCapability constructor. When the server does not report Supported, it returns a
 * capability carrying only the model name. Debug overwrite settings are then applied before the
 * result is returned.
 */
using TorvoVia.SSS;
using EasySetup.Core.Log;
using EasySetup.Core.SettingInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EasySetup.Core.SSS
{
    public class ServiceCapabilityRequestService
    {
        /// <summary>
        /// Built once in the constructor, from the debug server settings or from a default Config.
        /// </summary>
        private ShenlongSupportServerService sssService;
        /// <summary>
        /// The values are the capability IDs looked up in the server response; ZALDENO_API is looked up
        /// among the API capabilities, the others among the service capabilities.
        /// </summary>
        private readonly Dictionary<ServiceCapabilityType, string> serviceDictionary = new Dictionary<ServiceCapabilityType, string>() {
                            { ServiceCapabilityType.ZALDENO_API, "ZALDENO_API" },
                            { ServiceCapabilityType.PC_LinkToProgramRegistration3, "PC_LinkToProgramRegistration3" },
                            { ServiceCapabilityType.BplusService, "BplusService" },
                            { ServiceCapabilityType.ServiceSupplyVariety, "ServiceSupplyVariety" }
                        };

        public ServiceCapabilityRequestService()
        {
            // Falls back to a default Config when any link in the settings chain is null.
            Config sssConfig = ApplicationService.Instance.Settings?.DebugInformation?.ServerInformation?.ShenlongSupportServerConfig ?? new Config();
            sssService = new ShenlongSupportServerService(sssConfig);
            // UrlOverwrite is set through the type name, so the hook applies to every user of
            // ServiceConfiguration, not just this instance.
            ServiceConfiguration.UrlOverwrite = ApplicationSettings.ServerInformationData.ApplyServerUrlOverwrite;
        }

        public Task<ServiceCapability> GetServiceCapabilityResponse(string modelName, string country, AppLangID langID)
        {
            ServiceCapability serviceCapability;
            // Keeps the first two characters of the resource ID, so an ID such as "en-US" becomes
            // "en". This runs before Task.Run, so an ID shorter than two characters throws in the
            // caller.
            string lang = AppLangService.GetResourceID(langID).Substring(0, 2);

            return Task.Run(async () =>
            {
                // The model name is URL-escaped, so a space becomes %20; country and lang are
                // passed as given.
                var sssResult = await sssService.GetServiceCapabilityResponseAsync(Uri.EscapeDataString(modelName), country, lang);

                // Both a non-null value and a Supported code are needed; otherwise every support
                // check on the returned capability is false.
                if (sssResult.Value is not null && sssResult.ResultCode == ResultCode.Supported)
                {
                    Dictionary<ServiceCapabilityType, Capability> capabilities = new Dictionary<ServiceCapabilityType, Capability>();
                    foreach (var serviceTypeWithName in serviceDictionary)
                    {
                        Capability capability;
                        if (serviceTypeWithName.Key.Equals(ServiceCapabilityType.ZALDENO_API))
                        {
                            // FirstOrDefault gives null when an ID is missing. That null is still
                            // added, and SetServiceCapabilities then resets the matching group to
                            // its empty defaults.
                            capability = sssResult.Value?.Capabilities?.ApiCapabilities?.FirstOrDefault(a => a.ID == serviceTypeWithName.Value);
                        }
                        else
                        {
                            capability = sssResult.Value?.Capabilities?.ServiceCapabilities?.FirstOrDefault(a => a.ID == serviceTypeWithName.Value);
                        }
                        capabilities.Add(serviceTypeWithName.Key, capability);
                    }
                    serviceCapability = new ServiceCapability(modelName, lang, capabilities);
                }
                else
                {
                    serviceCapability = new ServiceCapability(modelName);
                    if (sssResult.Exception is not null)
                    {
                        DebugLog.WriteLog($"SSSRequestException: {sssResult.Exception}", DebugLog.LogTypeDebug);
                    }
                }
                DebugLog.WriteLog($"SSSRequestResult (BOLAPI): {sssResult.ResultCode}", DebugLog.LogTypeDebug);

                // Applied on both branches, so debug settings can enable a capability even when
                // the request failed.
                var overwriteSettings = ApplicationService.Instance.Settings?.DebugInformation?.SSSRequestResultOverwrite;
                if (overwriteSettings is not null)
                {
                    serviceCapability.OverwriteCapabilities(overwriteSettings);
                }

                DebugLog.WriteLog($"IsSupportedServiceEasySetup: {serviceCapability.IsSupportedEasySetup}", DebugLog.LogTypeDebug);
                return serviceCapability;
            });
        }
    }
}
