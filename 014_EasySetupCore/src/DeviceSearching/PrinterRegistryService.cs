/*
 * Reads printer data under HKEY_LOCAL_MACHINE: GetDeviceInstanceID reads a print queue's device
 * instance ID from the queue's PnPData key, and GetPortName takes such an ID and reads the
 * device's PortName, so the first result can be passed to the second. Both return null when the
 * key is missing or the value is not a string.
 */
using Microsoft.Win32;

namespace EasySetup.Core.DeviceSearching
{
    public class PrinterRegistryService
    {
        // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\{キュー名}\PnPData
        private const string REG_KEY_PRINTERS_PNPDATA_FORMAT = @"SYSTEM\CurrentControlSet\Control\Print\Printers\{0}\PnPData";
        // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\{プリンタデバイスインスタンスID}\Device Parameters
        private const string REG_KEY_DEVICE_PARAMETERS_FORMAT = @"SYSTEM\CurrentControlSet\Enum\{0}\Device Parameters";
        // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\{キュー名}\PnPData
        private const string REG_VALUENAME_DEVICEINSTANCEID = "DeviceInstanceId";
        private const string REG_VALUENAME_PORTNAME = "PortName";

        public static string GetDeviceInstanceID(string queueName)
        {
            string subkey = string.Format(REG_KEY_PRINTERS_PNPDATA_FORMAT, queueName);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subkey))
            {
                if (key != null)
                {
                    // The as cast yields null both when the value is absent and when it is stored
                    // as a non-string registry type.
                    return key.GetValue(REG_VALUENAME_DEVICEINSTANCEID, null) as string;
                }
            }
            return null;
        }

        public static string GetPortName(string printerDevInstID)
        {
            // When this flag is set, the port name comes from the UsbDeviceTree helper instead of
            // the Device Parameters registry key.
            if (SetupDiService.UsesBusStandIn)
            {
                return Norvirex.Platform.Win32.UsbDeviceTree.GetDeviceParameter(printerDevInstID, REG_VALUENAME_PORTNAME) as string;
            }
            string subkey = string.Format(REG_KEY_DEVICE_PARAMETERS_FORMAT, printerDevInstID);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subkey))
            {
                if (key != null)
                {
                    return key.GetValue(REG_VALUENAME_PORTNAME, null) as string;
                }
            }
            return null;
        }
    }
}
