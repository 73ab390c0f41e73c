/*
 * Registers or unregisters a device with a workflow service by sending a command over a named pipe
 * to a local service, taking the USB or the network route depending on a flag. Both public entry
 * points first register pipe factories and a file logger in the DI container and keep the logger
 * in a static field that every helper logs through, so a helper can only run after an entry point.
 * The USB route requires a matching enumerated device that supports button registration. The
 * network route asks the device over SNMP for that support and for its MAC addresses. Each route
 * builds a connection record with a unique ID and maps the pipe result to an ErrorCode.
 */
using AppControl;
using AppControl.InterService;
using AppControl.InterService.Interface;
using AppControl.Interface;
using AppControl.Service;
using AppControl.WinDesktop.Impl;
using Norvirex.Common.DeviceControl;
using static Norvirex.Common.DeviceControl.BrOID;
using Norvirex.Connection.Network;
using Norvirex.Platform.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WorkflowCommand.Common;
using Definition = WorkflowCommand.Common.Definition;

namespace WorkflowServiceRegistManager
{
    public class WorkflowServiceRegistManager
    {
        public enum ErrorCode
        {
            NoErrors,
            NotSupportButtonRegistration,
            ConnectionError,
            RegistrationError,
            InvalidArgument,
            InternalError,
            InvalidExecutionPath
        }

        /// <summary>
        /// These query objects are static and shared by every call: CheckButtonRegistrationSupport
        /// evaluates them and then reads their values.
        /// </summary>
        private static readonly OID_LanMac OidLanMac = new OID_LanMac();
        private static readonly OID_WlanMac OidWlanMac = new OID_WlanMac();
        private static readonly OID_WidiMac OidWidiMac = new OID_WidiMac();
        private static readonly OID_ButtonRegistrationSupport OidButtonReg =
            new OID_ButtonRegistrationSupport();

        private const int Timeout = 5000;

        private static AppControl.Interface.ILogger _logger = null;

        /// <summary>
        /// Only the field the chosen route needs is checked: ipAddress for network and serialNo for
        /// USB. A null or empty value returns InvalidArgument before any device I/O.
        /// </summary>
        public static ErrorCode RegistWorkflowService(
            string modelName, string serialNo, int vid, int pid, string ipAddress, bool viaNetwork)
        {
            DIContainer.Register<INamedPipeServerStreamFactory, NamedPipeServerFactoryOnWindows>();
            DIContainer.Register<INamedPipeClientStreamFactory, NamedPipeClientFactoryWithImpersonationOnWindows>();

            DIContainer.RegisterInstance<AppControl.Interface.ILogger>(new Logger());
            // The logger is read back from the container, so the helpers log through the instance
            // that was just registered.
            _logger = DIContainer.GetInstance<AppControl.Interface.ILogger>();

            ErrorCode ret;
            if (viaNetwork)
            {
                if (string.IsNullOrEmpty(ipAddress))
                    return ErrorCode.InvalidArgument;

                ret = RequestCommandForNetwork(ipAddress, Definition.CommandKind.RegisterDevice);
            }
            else
            {
                if (string.IsNullOrEmpty(serialNo))
                    return ErrorCode.InvalidArgument;

                ret = RequestCommandForUsb(serialNo, vid, pid, Definition.CommandKind.RegisterDevice);
            }

            return ret;
        }

        /// <summary>
        /// Does the same setup as RegistWorkflowService and then sends UnregisterDevice over the
        /// route chosen by viaNetwork.
        /// </summary>
        public static ErrorCode UnRegistWorkflowService(
            string modelName, string serialNo, int vid, int pid, string ipAddress, bool viaNetwork)
        {
            DIContainer.Register<INamedPipeServerStreamFactory, NamedPipeServerFactoryOnWindows>();
            DIContainer.Register<INamedPipeClientStreamFactory, NamedPipeClientFactoryWithImpersonationOnWindows>();

            DIContainer.RegisterInstance<AppControl.Interface.ILogger>(new Logger());
            _logger = DIContainer.GetInstance<AppControl.Interface.ILogger>();

            ErrorCode ret;
            if (viaNetwork)
            {
                ret = RequestCommandForNetwork(ipAddress, Definition.CommandKind.UnregisterDevice);
            }
            else
            {
                ret = RequestCommandForUsb(serialNo, vid, pid, Definition.CommandKind.UnregisterDevice);
            }

            return ret;
        }

        private static ErrorCode RequestCommandForUsb(
            string serialNo, int vid, int pid, Definition.CommandKind commandKind)
        {
            _logger.OutputLog($"USB {commandKind}");

            BrUsb brUsb = new BrUsb();
            // Enumeration is limited to a single vendor, so devices from other vendors never count
            // as present.
            List<UsbDeviceVendor> filter = new List<UsbDeviceVendor> { UsbDeviceVendor.Rendatix };
            var devices = brUsb.EnumerateDevices(filter.ToArray());

            // Finding no device at all is reported as ConnectionError, which is different from
            // finding the device but seeing that it lacks support.
            if(devices.Any() == false)
            {
                return ErrorCode.ConnectionError;
            }

            // The device must match pid, vid and serial exactly and report a non-zero button
            // count. A matching device with zero buttons gives NotSupportButtonRegistration.
            if (devices.Any(
                device => (device.ProductID == pid) &&
                          (device.VendorID == vid) &&
                          (device.SerialNumber == serialNo) && 
                          (device.ButtonNumForButtonRegistration != 0)) == false)
            {
                return ErrorCode.NotSupportButtonRegistration;
            }

            // The ID is built from vid, pid and serial. For example, vid 1234, pid 10 and serial
            // "ABC" give "04D2_000A_ABC".
            USBConnectionInformation uSBConnectionInformation = new USBConnectionInformation()
            {
                ID = MakeUniqueId(serialNo, vid, pid),
                VendorID = vid,
                ProductID = pid,
                SerialNumber = serialNo,
            };

            var result = new AppControlNamedPipeClient(Definition.USBControlServicePluginNumber,
                                                        Definition.USBControlPipeName,
                                                        Definition.USBControlPipeServiceName,
                                                        Timeout)
            .ProcessCommandRequest(
                (byte)commandKind, uSBConnectionInformation);
            _logger.OutputLog($"Result CommandRequest {result.Status}");

            // Every status other than Success becomes RegistrationError, and this holds for
            // unregister commands too.
            if (result.Status == CommandStatus.Success)
            {
                return ErrorCode.NoErrors;
            }

            return ErrorCode.RegistrationError;
        }

        /// <summary>
        /// DisplayPCName is left unset when displayPcName is null.
        /// </summary>
        private static ErrorCode RequestCommandForNetwork(
            string ipAddress, Definition.CommandKind commandKind, string displayPcName = null)
        {
            _logger.OutputLog($"Network {commandKind}");

            var device = new BrNetworkDeviceInfo()
            {
                IPAddress = ipAddress,
            };

            // The check also fills device.AllNICMacAddresses, which MakeUniqueId reads next, so it
            // has to run before the ID is built.
            var checkResult = CheckButtonRegistrationSupport(device);
            if (checkResult != ErrorCode.NoErrors) { return checkResult; }

            var networkInformation = new NetworkConnectionInformation()
            {
                ID = MakeUniqueId(device),
                IPAddress = ipAddress,
            };
            if (displayPcName != null)
            {
                networkInformation.DisplayPCName = displayPcName;
            }

            var result = new AppControlNamedPipeClient(
                Definition.DeviceServicePluginNumber,
                Definition.AppControlPipeName,
                Definition.AppControlPipeServiceName,
                Timeout)
                .ProcessCommandRequest((byte)commandKind, networkInformation);
            _logger.OutputLog($"Result CommandRequest {result.Status}");
            if (result.Status == CommandStatus.Success)
            {
                return ErrorCode.NoErrors;
            }

            return ErrorCode.RegistrationError;
        }

        /// <summary>
        /// Formats exactly six bytes as colon-separated uppercase hex, for example
        /// 00:1A:2B:3C:4D:5E. A null list or any other length returns null, and the caller skips
        /// that entry.
        /// </summary>
        private static string MakeMacAddressString(IReadOnlyList<byte> mac)
        {
            if ((mac != null) && (mac.Count == 6))
            {
                return $"{mac[0]:X2}:{mac[1]:X2}:{mac[2]:X2}:{mac[3]:X2}:{mac[4]:X2}:{mac[5]:X2}";
            }

            return null;
        }

        /// <summary>
        /// Strips the colons from each MAC and joins the results with "_" in list order (LAN, WLAN,
        /// WiDi as added), for example "001A2B3C4D5E_001A2B3C4D5F". An empty list gives "".
        /// </summary>
        private static string MakeUniqueId(BrNetworkDeviceInfo deviceInfo)
        {
            StringBuilder sb = new StringBuilder();
            bool IsFirst = true;
            foreach (string macAddressStr in deviceInfo.AllNICMacAddresses)
            {
                if (!IsFirst)
                    sb.Append("_");
                IsFirst = false;
                sb.Append(GetMacAddressStringForId(macAddressStr));
            }
            return sb.ToString();
        }

        private static string MakeUniqueId(string serialNo, int vid, int pid)
        {
            StringBuilder sb = new StringBuilder();
            // X4 pads each number to four hex digits, so the ID has a fixed-width prefix.
            sb.AppendFormat("{0:X4}_{1:X4}_{2}", vid, pid, serialNo);
            return sb.ToString();
        }

        /// <summary>
        /// Removes the colon separators, so "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E".
        /// </summary>
        private static string GetMacAddressStringForId(string macAddress)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string octet in macAddress.Split(':'))
                sb.Append(octet);
            return sb.ToString();
        }

        private static ErrorCode CheckButtonRegistrationSupport(BrNetworkDeviceInfo deviceInfo)
        {
            try
            {
                using (var snmpClient = new BrNetworkSnmpClient())
                {
                    if (snmpClient.Connect(deviceInfo.IPAddress))
                    {
                        var queryObjects = new List<MIBQueryObject>
                        {
                            OidLanMac,
                            OidWlanMac,
                            OidWidiMac,
                            OidButtonReg
                        };
                        new BrOID(snmpClient).EvaluateOIDs(queryObjects, 1000, 3);

                        // If any of the four objects did not get a value, the device counts as
                        // unreachable.
                        if (!OidLanMac.IsEvaluated() || !OidWlanMac.IsEvaluated() || !OidWidiMac.IsEvaluated() || !OidButtonReg.IsEvaluated())
                        {
                            return ErrorCode.ConnectionError;
                        }
                        // A missing or zero support value stops the process here, and no MAC list
                        // is stored.
                        if (!OidButtonReg.GetValue().HasValue || OidButtonReg.GetValue().Value == 0)
                        {
                            return ErrorCode.NotSupportButtonRegistration;
                        }
                        // A new list replaces any earlier one, and MACs that are missing or not
                        // six bytes long are left out.
                        deviceInfo.AllNICMacAddresses = new List<string>();
                        string addr = MakeMacAddressString(OidLanMac.GetValue());
                        if (!string.IsNullOrEmpty(addr))
                            deviceInfo.AllNICMacAddresses.Add(addr);
                        addr = MakeMacAddressString(OidWlanMac.GetValue());
                        if (!string.IsNullOrEmpty(addr))
                            deviceInfo.AllNICMacAddresses.Add(addr);
                        addr = MakeMacAddressString(OidWidiMac.GetValue());
                        if (!string.IsNullOrEmpty(addr))
                            deviceInfo.AllNICMacAddresses.Add(addr);
                    }
                    else
                    {
                        // A failed SNMP connect is reported as ConnectionError.
                        return ErrorCode.ConnectionError;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown during the connect or the query maps to InternalError.
                string reason = ex.Message;
                return ErrorCode.InternalError;
            }
            return ErrorCode.NoErrors;
        }
    }
}
