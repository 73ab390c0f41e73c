/*
 * Reads the print engine type from a network device over SNMP and folds it into a coarse
 * PrinterType. LED and laser engines both become Laser_Printer and inkjet becomes Ink_or_Cobra.
 * Every other value, a failed read, and any non-network device give Unknown.
 */
using Norvirex.Common.DeviceControl;
using EasySetup.Core.DeviceSearching;
using MIBCommunication.Lib;

namespace EasySetup.Core.MIB
{
    public class DevicePrinterModelTypeService
    {
        private static readonly string MIB_PrintEngineType = "1.3.6.1.2.1.43.10.2.1.2.1.1";

        private FoundDeviceInfo deviceInfo;

        public DevicePrinterModelTypeService(FoundDeviceInfo info)
        {
            this.deviceInfo = info;
        }

        public PrinterType GetDevicePrinterModelType()
        {
            if (this.deviceInfo.ConnectionType == ConnectionTypes.Network)
            {
                // Calling ToString on a string returns the same string, so the OID is passed
                // exactly as declared.
                var result = MIBConnectionService.GetRequestInt(this.deviceInfo.IpAddress, MIB_PrintEngineType.ToString());

                if (result.State == BrSnmpResult.SnmpState.OK)
                {
                    // The integer is cast straight to BrPrinterModelType; a value with no named
                    // member reaches the default case and gives Unknown.
                    switch ((BrPrinterModelType)result.Value)
                    {
                        case BrPrinterModelType.PRINT_LED: return PrinterType.Laser_Printer;
                        case BrPrinterModelType.PRINT_LASER: return PrinterType.Laser_Printer;
                        case BrPrinterModelType.PRINT_INKJET: return PrinterType.Ink_or_Cobra;
                        case BrPrinterModelType.OTHER_MODEL: return PrinterType.Unknown;
                        default: return PrinterType.Unknown;
                    }
                }
            }
            return PrinterType.Unknown;
        }
    }
}
