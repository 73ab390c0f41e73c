/*
 * Reads the device's active network interface over SNMP, retrying on timeouts, and reduces it to
 * wired, wireless or undefined. The only state is DestinationPort, which holds the IP address
 * taken from the found device at construction and is reused for each request.
 */
using System;
using System.Threading.Tasks;
using MIBCommunication.Lib;
using EasySetup.Core.DeviceSearching;

namespace EasySetup.Core.MIB
{
    public class DeviceInterfaceService
    {
        private const int MIB_RETRY_COUNT = 5;
        public enum NetworkInterfaceTypes { Undefined, Wireless, Wired }

        // OID for acitve interface
        private const string MIB_MULTI_IF_ACTIVE_IF = "1.3.6.1.4.1.2435.2.4.4.1240.1.2.0";
        private const int MIB_INTERFACE_LAN = 1;
        private const int MIB_INTERFACE_WLAN = 2;
        private const int MIB_INTERFACE_BOTH = 3;

        public string DestinationPort { get; }

        public DeviceInterfaceService(FoundDeviceInfo deviceInfo)
        {
            this.DestinationPort = deviceInfo.IpAddress;
        }

        public async Task<NetworkInterfaceTypes> GetNetworkInterfaceType()
        {
            var result = await GetRequest(DestinationPort, MIB_MULTI_IF_ACTIVE_IF);

            if (result.Error == MIBCommunicationService.MibRequestErrorType.Success)
            {
                // Only a response of 1 counts as Wired; any other successful value, such as 2 or
                // 3, is reported as Wireless.
                return result.Response == 1 ? NetworkInterfaceTypes.Wired : NetworkInterfaceTypes.Wireless;
            }
            // Any error other than Success, including an exhausted retry loop, gives Undefined.
            return NetworkInterfaceTypes.Undefined;
        }

        private async Task<MIBCommunicationService.MIBRequestResult> GetRequest(string destination, string oid)
        {
            // Makes up to five attempts, counting down from MIB_RETRY_COUNT; only a timeout is retried.
            for(var count = MIB_RETRY_COUNT; count > 0; --count)
            {
                MIBCommunicationService.MIBRequestResult result = null;

                result = await MIBCommunicationService.GetRequest(destination, oid);

                // Any result other than a timeout, whether success or another error, is returned
                // at once without further attempts.
                if (result.Error != MIBCommunicationService.MibRequestErrorType.RequestTimeoutPortUnreachable)
                {
                    return result;
                }
            }
            // Once every attempt has timed out, returns a new result carrying the error type's
            // default value instead of the last timeout result.
            return new MIBCommunicationService.MIBRequestResult(default(MIBCommunicationService.MibRequestErrorType));
        }
    }
}
