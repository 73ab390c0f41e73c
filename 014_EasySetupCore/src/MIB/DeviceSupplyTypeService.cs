/*
 * Reads the supply type from a device over SNMP at its IP address and returns it as a
 * BrPrinterSupplyType, with Unknown whenever the read does not succeed.
 */
using MIBCommunication.Lib;
using Norvirex.Common.DeviceControl;
using EasySetup.Core.DeviceSearching;

namespace EasySetup.Core.MIB
{
    public class DeviceSupplyTypeService
    {
        private static readonly string Mib_BrInfo_SupplyType = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.70.4.0";

        private FoundDeviceInfo deviceInfo;

        public DeviceSupplyTypeService(FoundDeviceInfo info)
        {
            this.deviceInfo = info;
        }

        /// <summary>
        /// The IP address is used whatever the connection type. The switch passes through only the
        /// four named members; a value that casts to none of them hits the default and becomes
        /// Unknown.
        /// </summary>
        public BrPrinterSupplyType GetDeviceSupplyType()
        {
            var result = MIBConnectionService.GetRequestInt(this.deviceInfo.IpAddress, Mib_BrInfo_SupplyType.ToString());

            if (result.State == BrSnmpResult.SnmpState.OK)
            {
                switch ((BrPrinterSupplyType)result.Value)
                {
                    case BrPrinterSupplyType.Unknown: return BrPrinterSupplyType.Unknown;
                    case BrPrinterSupplyType.Cartridge: return BrPrinterSupplyType.Cartridge;
                    case BrPrinterSupplyType.SimpleCartridge: return BrPrinterSupplyType.SimpleCartridge;
                    case BrPrinterSupplyType.Tank: return BrPrinterSupplyType.Tank;
                    default: return BrPrinterSupplyType.Unknown;
                }

            }
            return BrPrinterSupplyType.Unknown;
        }
    }
}
