/*
 * Wraps a found device and routes each capability query by its connection type. Network devices
 * are asked over SNMP at their IP address, USB devices go through the bridge URL, and any other
 * type gets a fallback value. The device info is held from construction and read on every call.
 * Subscription and auth-pattern queries answer only for network devices.
 */
using System;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo;
using Norvirex.Common.DeviceControl;
using MIBCommunication.Lib;
using EasySetup.Core.DeviceSearching;

namespace EasySetup.Core.MIB
{
    public class DeviceCapabilityService
    {
        /// <summary>
        /// This OID is read as a byte array and handed to SubscInformation.
        /// </summary>
        private static readonly string MIB_SUBSCRIPTION_CAPABILITY = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.87.0";
        private FoundDeviceInfo deviceInfo;

        public DeviceCapabilityService(FoundDeviceInfo info)
        {
            this.deviceInfo = info;
        }

        /// <summary>
        /// Returns null both on any non-OK SNMP state and for any non-network connection, so
        /// callers must check for null; on success the returned bytes go straight into
        /// SubscInformation.
        /// </summary>
        public SubscInformation IsSubscriptionMode()
        {
            if (this.deviceInfo.ConnectionType == ConnectionTypes.Network)
            {
                var result = MIBConnectionService.GetRequestByteArrays(this.deviceInfo.IpAddress, MIB_SUBSCRIPTION_CAPABILITY);

                if (result.State != BrSnmpResult.SnmpState.OK)
                {
                    return null;
                }
                return new SubscInformation(result.Value);
            }

            // SiteMonitor連携ではSNMPを使う必要がないのでUSB版は作らない
            return null;
        }

        /// <summary>
        /// Contains no await, so the blocking SNMP read runs on the caller's thread and the task is
        /// already complete when returned.
        /// </summary>
        public async Task<AuthorizationPatternType> GetBocDeviceAuthPattern()
        {
            if(this.deviceInfo.ConnectionType == ConnectionTypes.Network)
            {
                return DeviceAuthPatternService.GetDeviceAuthPatternWithNetwork(this.deviceInfo.IpAddress);
            }
            return AuthorizationPatternType.Undefined;
        }

        /// <summary>
        /// A network device takes the synchronous SNMP path, and a USB device awaits the bridge
        /// request without resuming on the caller's context; any other connection type counts as
        /// ConnectionFailed.
        /// </summary>
        public async Task<DeviceInitialSetupState> IsDeviceSetupCompleted()
        {
            if (this.deviceInfo.ConnectionType == ConnectionTypes.Network)
            {
                return DeviceInitialSetupStateService.IsDeviceSetupCompletedWithNetwork(this.deviceInfo.IpAddress);
            }
            if (this.deviceInfo.ConnectionType == ConnectionTypes.USB)
            {
                // For USB devices BridgeInfo must be set, since its URL is read without a null
                // check.
                return await DeviceInitialSetupStateService.IsDeviceSetupCompletedWithUSB(deviceInfo.BridgeInfo.URL).ConfigureAwait(false);
            }
            return DeviceInitialSetupState.ConnectionFailed;
        }

        public async Task<DeviceInitialSetupState> IsDeviceSetupStarted()
        {
            if (this.deviceInfo.ConnectionType == ConnectionTypes.Network)
            {
                return DeviceInitialSetupStateService.IsDeviceSetupStartedWithNetwork(this.deviceInfo.IpAddress);
            }
            if (this.deviceInfo.ConnectionType == ConnectionTypes.USB)
            {
                return await DeviceInitialSetupStateService.IsDeviceSetupStartedWithUSB(deviceInfo.BridgeInfo.URL).ConfigureAwait(false);
            }
            return DeviceInitialSetupState.ConnectionFailed;
        }

        /// <summary>
        /// Falls back to a default-constructed capability when the connection type is neither
        /// network nor USB.
        /// </summary>
        public async Task<DeviceSetupGuideCapability> GetDeviceSetupGuideCapability()
        {
            if (this.deviceInfo.ConnectionType == ConnectionTypes.Network)
            {
                return DeviceSetupGuidanceQueryParamService.GetDeviceSetupGuideCapabilityWithNetwork(this.deviceInfo.IpAddress);
            }
            if (this.deviceInfo.ConnectionType == ConnectionTypes.USB)
            {
                return await DeviceSetupGuidanceQueryParamService.GetDeviceSetupGuideCapabilityWithUSB(deviceInfo.BridgeInfo.URL).ConfigureAwait(false);
            }

            return new DeviceSetupGuideCapability();
        }
    }
}
