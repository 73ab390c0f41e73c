/*
 * Holds one model's service URLs and derives from them which setup services the model supports.
 * SetServiceCapabilities fills the string properties from a dictionary keyed by capability type,
 * and each type writes only its own group of properties. OverwriteCapabilities can then replace
 * any property with a non-null settings value. The IsSupported* properties and
 * isSupportedBpulusFlow are computed on every read from the current strings, so they reflect
 * whatever was set last. An unset string is empty, and an empty string counts as unsupported.
 */
using TorvoVia.SSS;
using EasySetup.Core.SettingInformation;
using System.Collections.Generic;

namespace EasySetup.Core.SSS
{
    public class ServiceCapability
    {
        /// <summary>
        /// ServiceCapabilityManager uses this as the lookup key and compares it with exact,
        /// case-sensitive string equality.
        /// </summary>
        public string ModelName { get; set; }
        public string BaseUrl { get; set; } = string.Empty;
        public string LoginUrl { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to "1", which isSupportedBpulusFlow treats as not supporting the flow; only a
        /// parsed integer above 1 does.
        /// </summary>
        public string ApiVersion { get; set; } = "1";
        public string BenefitPageUrl { get; set; } = string.Empty;
        public string RedirectPageUrl { get; set; } = string.Empty;
        public string IconUrl { get; set; } = string.Empty;
        public string BenefitPageViewTitle { get; set; } = string.Empty;
        public string EcoProOnlyPageUrl { get; set; } = string.Empty;
        public string BPlusEnrollPage { get; set; } = string.Empty;
        public string CallBplusApiPageUrl { get; set; } = string.Empty;
        public string OneBenefitPageUrl { get; set; } = string.Empty;
        public string SupplyBenefitPageUrl { get; set; } = string.Empty;
        /// <summary>
        /// True only when all six properties filled by ZALDENO_API and
        /// PC_LinkToProgramRegistration3 are non-empty; ApiVersion and the B+ URLs play no part.
        /// </summary>
        public bool IsSupportedEasySetup
        {
            get
            {
                if (!string.IsNullOrEmpty(BaseUrl)
                    && !string.IsNullOrEmpty(LoginUrl)
                    && !string.IsNullOrEmpty(BenefitPageUrl)
                    && !string.IsNullOrEmpty(RedirectPageUrl)
                    && !string.IsNullOrEmpty(IconUrl)
                    && !string.IsNullOrEmpty(BenefitPageViewTitle))
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsSupportedBPlus => !string.IsNullOrEmpty(CallBplusApiPageUrl) && !string.IsNullOrEmpty(BPlusEnrollPage);
        /// <summary>
        /// Requires everything IsSupportedBPlus needs plus OneBenefitPageUrl, so it can never be
        /// true while IsSupportedBPlus is false.
        /// </summary>
        public bool IsSupportedEuBPlus => !string.IsNullOrEmpty(OneBenefitPageUrl) && IsSupportedBPlus;
        public bool IsSupportedEcoproBenefit => !string.IsNullOrEmpty(EcoProOnlyPageUrl);
        /// <summary>
        /// Parses ApiVersion as an integer. "2" gives true, while "1", "0", an empty string or a
        /// non-numeric value such as "v2" give false, because TryParse fails or the value is not
        /// above 1.
        /// </summary>
        public bool isSupportedBpulusFlow
        {
            get
            {
                int iApiVersion = 1;
                return int.TryParse(ApiVersion, out iApiVersion) && iApiVersion > 1;
            }
        }

        /// <summary>
        /// Leaves every URL empty, so all support checks on such an instance are false; the manager
        /// and the request service use it as the not-supported result.
        /// </summary>
        public ServiceCapability(string modelName = "")
        {
            ModelName = modelName;
        }

        /// <summary>
        /// Sets ModelName before applying the capabilities; lang is passed through only to choose
        /// the benefit page title.
        /// </summary>
        public ServiceCapability(string modelName, string lang, Dictionary<ServiceCapabilityType, Capability> capabilities)
        {
            ModelName = modelName;
            SetServiceCapabilities(lang, capabilities);
        }

        /// <summary>
        /// Set ServiceCapabilities for each service
        /// </summary>
        /// <param name="lang">lang param (ex.ja)</param>
        /// <param name="capabilities">Specify the ServiceType.capabilities you want to set</param>
        public void SetServiceCapabilities(string lang, Dictionary<ServiceCapabilityType, Capability> capabilities)
        {
            // A type absent from the dictionary leaves its properties untouched, so a repeated
            // call replaces only the groups present. A null Capability value or null Parameters
            // resets that type's properties to empty (and ApiVersion to "1") rather than skipping
            // them.
            foreach (var capability in capabilities)
            {
                var serviceType = capability.Key;
                var sssCapability = capability.Value;

                switch (serviceType)
                {
                    case ServiceCapabilityType.ZALDENO_API:
                        BaseUrl = sssCapability?.Parameters?.BaseUrl ?? string.Empty;
                        LoginUrl = sssCapability?.Parameters?.LoginUrl ?? string.Empty;
                        ApiVersion = sssCapability?.Parameters?.Version ?? "1";
                        break;
                    case ServiceCapabilityType.PC_LinkToProgramRegistration3:
                        // The title is picked from ServiceIntroductionTitles by lang first, then
                        // by this default language. For example, lang "de", titles for "en" and
                        // "ja", and DefaultLanguage "en" yield the "en" title.
                        string defaultLang = sssCapability?.Parameters?.DefaultLanguage ?? string.Empty;
                        BenefitPageUrl = sssCapability?.Parameters?.BenefitPage ?? string.Empty;
                        RedirectPageUrl = sssCapability?.Parameters?.RedirectPage ?? string.Empty;
                        IconUrl = sssCapability?.Parameters?.Icon ?? string.Empty;
                        var ServiceIntroductionTitles = sssCapability?.Parameters?.ServiceIntroductionTitles;
                        // When the response carries no title dictionary, the title becomes empty,
                        // which on its own makes IsSupportedEasySetup false.
                        if (ServiceIntroductionTitles is not null && defaultLang is not null)
                        {
                            BenefitPageViewTitle = GetSelectedLangSource(ServiceIntroductionTitles, lang, defaultLang);
                        }
                        else
                        {
                            BenefitPageViewTitle = string.Empty;
                        }
                        EcoProOnlyPageUrl = sssCapability?.Parameters?.SubscriptionBenefitPage ?? string.Empty;
                        break;
                    case ServiceCapabilityType.BplusService:
                        // BPlusEnrollPage is read from BenefitPage and CallBplusApiPageUrl from
                        // EnrollPage; IsSupportedBPlus needs both to be non-empty.
                        BPlusEnrollPage = sssCapability?.Parameters?.BenefitPage ?? string.Empty;
                        CallBplusApiPageUrl = sssCapability?.Parameters?.EnrollPage ?? string.Empty;
                        OneBenefitPageUrl = sssCapability?.Parameters?.OneBenefitPage ?? string.Empty;
                        break;
                    case ServiceCapabilityType.ServiceSupplyVariety:
                        SupplyBenefitPageUrl = sssCapability?.Parameters?.BenefitPage ?? string.Empty;
                        break;
                }
            }
        }

        public void OverwriteCapabilities(ApplicationSettings.SSSRequestResultOverwriteData settings)
        {
            // Each property is replaced only when the settings value is non-null. An empty string
            // still overwrites, and so it can switch a capability off.
            if (settings is not null)
            {
                BaseUrl = settings?.BaseUrl ?? BaseUrl;
                LoginUrl = settings?.LoginUrl ?? LoginUrl;
                BenefitPageUrl = settings?.BenefitPageUrl ?? BenefitPageUrl;
                RedirectPageUrl = settings?.RedirectPageUrl ?? RedirectPageUrl;
                IconUrl = settings?.IconUrl ?? IconUrl;
                BenefitPageViewTitle = settings?.BenefitPageViewTitle ?? BenefitPageViewTitle;
                BPlusEnrollPage = settings?.BPlusEnrollPage ?? BPlusEnrollPage;
                CallBplusApiPageUrl = settings?.CallBplusApiPageUrl ?? CallBplusApiPageUrl;
                SupplyBenefitPageUrl = settings?.SupplyBenefitPageUrl ?? SupplyBenefitPageUrl;
                OneBenefitPageUrl = settings?.OneBenefitPageUrl ?? OneBenefitPageUrl;
                // The settings names differ from the property names here: OnlyEcoProPageUrl feeds
                // EcoProOnlyPageUrl and APIVersion feeds ApiVersion.
                EcoProOnlyPageUrl = settings?.OnlyEcoProPageUrl ?? EcoProOnlyPageUrl;
                ApiVersion = settings?.APIVersion ?? ApiVersion;
            }
        }

        /// <summary>
        /// Get the value from the dictionary using the specified lang.
        /// </summary>
        /// <param name="dict">dictionary for capabilities response param(ex.ServiceIntroductionTitles)</param>
        /// <param name="lang">Specified lang for api response</param>
        /// <param name="defaultLang">The lang of the DefaultLanguage. Outputs the corresponding value when the specified lang does not exist.</param>
        /// <returns></returns>
        public string GetSelectedLangSource(Dictionary<string, string> dict, string lang, string defaultLang)
        {
            // Keys match using the dictionary's own comparer, which is case-sensitive for a plain
            // Dictionary<string, string>. lang and defaultLang must not be null, because
            // ContainsKey throws on a null key.
            if (dict.ContainsKey(lang))
            {
                return dict[lang];
            }

            if (dict.ContainsKey(defaultLang))
            {
                return dict[defaultLang];
            }
            // Reached when neither the requested language nor the default language is present; the
            // empty title leaves IsSupportedEasySetup false.
            return string.Empty;
        }
    }
}
