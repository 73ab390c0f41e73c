/*
 * Keeps the per-model ServiceCapability list and decides whether the easy-setup, B+, benefit and
 * service-offer screens should be shown for a found device. Callers fill the list through
 * AddCapability or the ServiceCapabilities setter. The Is*Supported checks then scan the whole
 * list, and for the B+ family they return the API-version flag of the first entry that qualifies.
 * Each Should*Setup method first runs the device-level gate ShouldServiceSetup, then looks up the
 * device's capability and builds a B+ setup service through the injectable factory. Most finish
 * with ShouldShowService, which consults account, link and join state. Every check also requires
 * an OS major version of at least 10.
 */
using EasySetup.Core.ZALDENO;
using EasySetup.Core.BPlus;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using System;
using System.Collections.Generic;

namespace EasySetup.Core.SSS
{
    public class ServiceCapabilityManager
    {
        /// <summary>
        /// The list is public and settable, so it may be replaced or set to null; the
        /// null-conditional calls and null checks below tolerate a null list.
        /// </summary>
        public List<ServiceCapability> ServiceCapabilities { get; set; } = new List<ServiceCapability>();

        // factory to create BPlusSetUpService (default: production implementation)
        private readonly Func<FoundDeviceInfo, ServiceCapability, IBPlusSetUpService> _bplusFactory;
        /// <summary>
        /// The trailing space is part of the prefix, so "Rendatix X" matches but "RendatixX" gets
        /// the prefix added again.
        /// </summary>
        private readonly string companyName = "Rendatix ";
        /// <summary>
        /// IsSupportedOS compares this with Environment.OSVersion.Version.Major: a major version of
        /// 6 fails and 10 passes.
        /// </summary>
        private readonly int supportedMinimumMajorVersion = 10;
        /// <summary>
        /// A null factory falls back to constructing BPlusSetUpService, so a factory only needs to
        /// be passed to substitute another IBPlusSetUpService.
        /// </summary>
        public ServiceCapabilityManager(Func<FoundDeviceInfo, ServiceCapability, IBPlusSetUpService> bplusFactory = null)
        {
            _bplusFactory = bplusFactory ?? ((d, c) => new BPlusSetUpService(d, c));
        }
        /// <summary>
        /// Chains to the factory constructor with null, which gives the default BPlusSetUpService
        /// factory.
        /// </summary>
        public ServiceCapabilityManager() : this(null)
        {
        }
        /// <summary>
        /// Returns the first entry whose ModelName exactly equals the device's. With no match it
        /// returns a new empty capability rather than null, so callers can read its properties
        /// directly.
        /// </summary>
        public ServiceCapability GetServiceCapability(FoundDeviceInfo deviceInfo)
        {
            var serviceCapabilities = ServiceCapabilities ?? new List<ServiceCapability>();
            foreach (var serviceCapability in serviceCapabilities)
            {
                if (serviceCapability.ModelName == deviceInfo?.ModelName)
                {
                    return serviceCapability;
                }
            }
            return new ServiceCapability("");
        }

        /// <summary>
        /// Unlike the device overload, this one returns null when nothing matches and skips entries
        /// with an empty LoginUrl. Each name gets the company prefix unless it already starts with
        /// it, ignoring case. For example, "X100" becomes the prefix followed by "X100", while the
        /// Find comparison itself stays exact and case-sensitive.
        /// </summary>
        public ServiceCapability GetServiceCapability(List<string> deviceList)
        {
            foreach (string device in deviceList)
            {
                string modelNameWithCompanyName;
                if (device.StartsWith(companyName, StringComparison.OrdinalIgnoreCase))
                {
                    modelNameWithCompanyName = device;
                }
                else
                {
                    modelNameWithCompanyName = companyName + device;
                }
                var serviceCapability = ServiceCapabilities.Find(vMatch => vMatch.ModelName == modelNameWithCompanyName);
                if (serviceCapability != null && !string.IsNullOrEmpty(serviceCapability.LoginUrl))
                {
                    return serviceCapability;
                }
            }
            return null;
        }

        public void AddCapability(ServiceCapability capability)
        {
            ServiceCapabilities?.Add(capability);
        }

        public void ClearCapabilities()
        {
            ServiceCapabilities?.Clear();
        }

        public bool IsServiceSupported()
        {
            // True if any stored capability supports easy setup, whichever model that entry
            // belongs to.
            if (!IsSupportedOS() || ServiceCapabilities is null) return false;

            foreach (var serviceCapability in ServiceCapabilities)
            {
                if (serviceCapability.IsSupportedEasySetup)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsBPlusServiceSupported()
        {
            if (!IsSupportedOS() || ServiceCapabilities is null) return false;

            foreach (var serviceCapability in ServiceCapabilities)
            {
                // Only the first entry with both B+ URLs decides. Its API version gives the answer
                // even if a later entry would have passed.
                if (serviceCapability.IsSupportedBPlus)
                {
                    return serviceCapability.isSupportedBpulusFlow;
                }
            }
            return false;
        }

        public bool IsSupplyBenefitViewSupported()
        {
            if (!IsSupportedOS() || ServiceCapabilities is null) return false;

            foreach (var serviceCapability in ServiceCapabilities)
            {
                if (!string.IsNullOrEmpty(serviceCapability.SupplyBenefitPageUrl) && serviceCapability.IsSupportedBPlus)
                {
                    return serviceCapability.isSupportedBpulusFlow;
                }
            }
            return false;
        }

        public bool IsServiceOfferSupported()
        {
            if (!IsSupportedOS() || ServiceCapabilities is null) return false;

            foreach (var serviceCapability in ServiceCapabilities)
            {
                // Either the eco-pro page or the full EU B+ set qualifies an entry; as above, the
                // first qualifying entry's API version is the answer.
                if (serviceCapability.IsSupportedEcoproBenefit || serviceCapability.IsSupportedEuBPlus)
                {
                    return serviceCapability.isSupportedBpulusFlow;
                }
            }
            return false;
        }

        public bool IsZALDENOWebviewLoginSupported()
        {
            if (!IsSupportedOS() || ServiceCapabilities is null) return false;

            foreach (var serviceCapability in ServiceCapabilities)
            {
                if (!string.IsNullOrEmpty(serviceCapability.LoginUrl) && serviceCapability.IsSupportedBPlus)
                {
                    return serviceCapability.isSupportedBpulusFlow;
                }
            }
            return false;
        }

        /// <summary>
        /// This gate is shared by every Should*Setup method. It requires a supported OS, a non-null
        /// device, a network connection and a known panel type, and it logs the first reason that
        /// fails.
        /// </summary>
        public bool ShouldServiceSetup(FoundDeviceInfo deviceInfo)
        {
            if (!IsSupportedOS() || deviceInfo is null)
            {
                DebugLog.WriteLog($"[ShouldServiceSetup] Unsupported OS or other factors.", DebugLog.LogTypeDebug);
                return false;
            }

            if (deviceInfo.ConnectionType != ConnectionTypes.Network)
            {
                DebugLog.WriteLog($"[ShouldServiceSetup] device's I/F is not network.", DebugLog.LogTypeDebug);
                return false;
            }

            if (deviceInfo.PanelTypes is PanelTypes.Undefined)
            {
                DebugLog.WriteLog($"[ShouldServiceSetup] Cannot get the panel type of the device.", DebugLog.LogTypeDebug);
                return false;
            }

            return true;
        }

        public bool ShouldBPlusServiceSetup(FoundDeviceInfo deviceInfo)
        {
            if (!ShouldServiceSetup(deviceInfo))
            {
                return false;
            }

            // set service capability
            var serviceCapability = GetServiceCapability(deviceInfo);

            // create the B+ setup service
            IBPlusSetUpService bPlusSetUpService = _bplusFactory(deviceInfo, serviceCapability);

            // These checks use the whole capability list, not just this device's entry. Requiring
            // that the service offer is not supported means this screen and
            // ShouldServiceOfferSetup never both return true for the same list. The setup service
            // has already been built above, so the factory runs even when the result is false.
            if (IsBPlusServiceSupported() && !IsServiceOfferSupported())
            {
                // Hidden when the account has already joined B+ or the device is linked to another
                // user; without an account token, it is hidden when IsBocRegistered is set.
                return ShouldShowService(deviceInfo, bPlusSetUpService, new List<ServiceType>() { ServiceType.Bplus }, true, true);
            }

            return false;
        }

        public bool ShouldBenefitServiceSetup(FoundDeviceInfo deviceInfo)
        {
            if (!ShouldServiceSetup(deviceInfo))
            {
                return false;
            }

            // set service capability
            var capability = GetServiceCapability(deviceInfo) ?? new ServiceCapability("");

            // Checked against this device's own capability, unlike the list-wide checks that
            // follow.
            if (!capability.IsSupportedEasySetup)
            {
                DebugLog.WriteLog($"[ShouldBenefitServiceSetup: false] This model is not supported.", DebugLog.LogTypeDebug);
                return false;
            }
            // A null SubscriptionInfo counts as not being in subscription mode.
            if (deviceInfo.SubscriptionInfo?.IsInSubscriptionMode == true)
            {
                DebugLog.WriteLog($"[ShouldBenefitServiceSetup: false] Device is already subscription mode.", DebugLog.LogTypeDebug);
                return false;
            }
            if (IsServiceOfferSupported())
            {
                DebugLog.WriteLog($"[ShouldBenefitServiceSetup: false] EU B+ is Supported", DebugLog.LogTypeDebug);
                return false;
            }

            // create the B+ setup service
            IBPlusSetUpService bPlusSetUpService = _bplusFactory(deviceInfo, capability);
            // Without supply-benefit support the benefit screen is shown unconditionally at this
            // point; with it, a joined AF or B1 service hides the screen.
            if (IsSupplyBenefitViewSupported())
            {
                return ShouldShowService(deviceInfo, bPlusSetUpService, new List<ServiceType>() { ServiceType.AF, ServiceType.B1 }, true, true);
            }

            return true;
        }

        public bool ShouldServiceOfferSetup(FoundDeviceInfo deviceInfo)
        {
            if (!ShouldServiceSetup(deviceInfo))
            {
                return false;
            }

            // Checked before the capability lookup, so no setup service is created when the offer
            // flow is off.
            if (!IsServiceOfferSupported())
            {
                return false;
            }

            // set service capability
            var capability = GetServiceCapability(deviceInfo);

            // create the B+ setup service
            IBPlusSetUpService bPlusSetUpService = _bplusFactory(deviceInfo, capability);

            // A joined CloudMPS service, a link to another user, or registration without an
            // account token ends the check before the per-offer join state is tested.
            if (!ShouldShowService(deviceInfo, bPlusSetUpService, new List<ServiceType>() { ServiceType.CloudMPS }, true, true))
            {
                return false;
            }

            // Check if the serviceoffer-application has already completed.
            if ((capability.IsSupportedEuBPlus && !bPlusSetUpService.HasServiceJoined(ServiceType.Bplus))
                || (capability.IsSupportedEcoproBenefit && !bPlusSetUpService.HasServiceJoined(ServiceType.Ecopro)))
            {
                // Reached when the model offers EU B+ and B+ is not yet joined, or offers the
                // eco-pro benefit and Ecopro is not yet joined; when both are joined, nothing is
                // left to offer.
                return true;
            }

            return false;
        }

        public bool IsSupportedOS()
        {
            // Reads the version that Environment reports; a version of 10.0.19045 has Major 10 and
            // passes.
            return Environment.OSVersion.Version.Major >= supportedMinimumMajorVersion;
        }

        private bool ShouldShowService(FoundDeviceInfo deviceInfo, IBPlusSetUpService bPlusService, List<ServiceType> joinedServiceTypes, bool requireNotBocRegistered, bool requireNotLinked)
        {
            // With an account token, the device must not be linked to another user (when
            // requireNotLinked is set), and none of joinedServiceTypes may be joined; a null list
            // skips the join checks. Without a token, only the registration flag is checked (when
            // requireNotBocRegistered is set).
            if (bPlusService.CheckExistAccountToken(false).Result)
            {
                if (requireNotLinked && deviceInfo.LinkStatus == LinkStatus.another)
                {
                    DebugLog.WriteLog($"[ShouldShowService: False] Already Linked with another user", DebugLog.LogTypeDebug);
                    return false;
                }

                if (joinedServiceTypes is not null)
                {
                    foreach (var joinedServiceType in joinedServiceTypes)
                    {
                        if (bPlusService.HasServiceJoined(joinedServiceType))
                        {
                            DebugLog.WriteLog($"[ShouldShowService: False] HasServiceJoined({joinedServiceType})", DebugLog.LogTypeDebug);
                            return false;
                        }
                    }
                }
            }
            else if (requireNotBocRegistered && deviceInfo.IsBocRegistered)
            {
                DebugLog.WriteLog($"[ShouldShowService: False] deviceInfo.IsBocRegistered == true ", DebugLog.LogTypeDebug);
                return false;
            }

            return true;
        }
    }
}
