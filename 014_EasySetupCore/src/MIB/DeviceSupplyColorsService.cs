/*
 * Asks a device over SNMP for its print color value and reports color support only when the read
 * succeeds and returns 4; a failed read or any other value gives false.
 */
using MIBCommunication.Lib;
using Norvirex.Common.DeviceControl;
using EasySetup.Core.DeviceSearching;

namespace EasySetup.Core.MIB
{
    internal class DeviceSupplyColorsService
    {
        private static readonly string MIB_PrintColor = "1.3.6.1.2.1.43.10.2.1.6.1.1";
        private const int COLOR_SUPPORT_VALUE = 4;

        private FoundDeviceInfo deviceInfo;

        public DeviceSupplyColorsService(FoundDeviceInfo info)
        {
            this.deviceInfo = info;
        }

       public bool CheckIsColorSupport()
        {
            var result = MIBConnectionService.GetRequestInt(this.deviceInfo.IpAddress, MIB_PrintColor.ToString());

            return result.State == BrSnmpResult.SnmpState.OK && result.Value == COLOR_SUPPORT_VALUE;
        }
    }
}
