/*
 * Finds devices over USB and over the network and hands each one to a caller-supplied callback as
 * a FoundDeviceInfo. SearchDeviceService enumerates local USB devices itself through
 * SetupDiService, then passes any remaining connection types to the Discovery library. Discovery
 * reports network results through DeviceDiscoverCallbackImpl, which wraps each one and can fetch
 * its panel type first. FoundDeviceInfo holds the identity fields of one device, and its Update
 * methods fill in state queried later through MIB.DeviceCapabilityService. The two converter
 * classes map between the library's enums and this code's own enums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Common;
using Norvirex.AppDevKit.Discovery;
using EasySetup.Core.Log;

namespace EasySetup.Core.DeviceSearching
{
    public class SearchDeviceService
    {
        /// <summary>
        /// Filter passed to SetupDiService when listing USB device instances, so only instances
        /// matching this vendor string are checked.
        /// </summary>
        private const string TARGET_VENDOR_ID = "VID_04F9";
        /// <summary>
        /// One Discovery instance serves both Start methods and Stop, so Stop acts on whichever
        /// library search this service last started.
        /// </summary>
        private Discovery discovery = new Discovery();

        /// <summary>
        /// Results arrive through callbackAction, possibly while the returned task is still
        /// running. modelNameList is only used for network results, to pick which devices get a
        /// panel-type query.
        /// </summary>
        public async Task Start(Action<FoundDeviceInfo> callbackAction, List<ConnectionTypes> targetConnectionTypeList, List<string> modelNameList = null)
        {
            // ConnectionConverter throws for any entry other than Network or USB, so an Undefined
            // entry in targetConnectionTypeList fails here before any search begins.
            List<ConnectionType> connections = targetConnectionTypeList.Select(e => { return ConnectionConverter.Convert(e); }).ToList();

            // USB devices are enumerated locally through SetupDi and reported before network
            // discovery starts. USB is then removed so the discovery library only searches the
            // remaining connection types; with none left the search ends here.
            if (connections.Contains(ConnectionType.USB))
            {
                await SearchUsbDevices(callbackAction);
                connections.Remove(ConnectionType.USB);
                if (connections.Count == 0)
                {
                    return;
                }
            }

            // Only ConnectionTypes is set, so the library searches by connection type without a
            // fixed address list, unlike StartNetworkUnicast.
            DiscoverCondition condition = new DiscoverCondition()
            {
                ConnectionTypes = connections,
            };

            var tmpCallback = new DeviceDiscoverCallbackImpl(callbackAction, modelNameList);
            await discovery.Start(condition, tmpCallback, false);
        }

        /// <summary>
        /// Unlike Start, this searches only IPv4 and only the given addresses. For example, two
        /// addresses in searchAddresses become two DiscoveryAddress entries in the condition.
        /// </summary>
        public async Task StartNetworkUnicast(Action<FoundDeviceInfo> callbackAction, List<IPAddress> searchAddresses, List<string> modelNameList)
        {
            var address = new List<DiscoveryAddress>(searchAddresses.Select(e => new DiscoveryAddress(e)));

            DiscoverCondition condition = new DiscoverCondition()
            {
                ConnectionTypes = new List<ConnectionType> { ConnectionType.IPv4Network },
                SearchAddresses = address,
            };

            var tmpCallback = new DeviceDiscoverCallbackImpl(callbackAction, modelNameList);
            await discovery.Start(condition, tmpCallback, false);
        }

        /// <summary>
        /// Each USB device goes down one of three paths. An instance with a printer instance ID
        /// goes the printer route. An instance with no printer ID that is not a printer machine
        /// goes the scanner route. An instance with no printer ID that is a printer machine is
        /// skipped.
        /// </summary>
        private async Task SearchUsbDevices(Action<FoundDeviceInfo> callbackAction)
        {
            var instanceIdList = SetupDiService.GetMatchedDeviceInstanceList(TARGET_VENDOR_ID, null);

            foreach (var id in instanceIdList)
            {
                bool isPrinterMachine = false;
                string deviceInstanceId = SetupDiService.GetDeviceInstanceIDString(id);
                // isPrinterMachine is filled through the out parameter. It is only read when
                // printerInstanceId is null or empty.
                string printerInstanceId = SetupDiService.GetPrinterDeviceInstanceIDString(id, out isPrinterMachine);

                DebugLog.WriteLog(string.Format("isPrinterMachine {0}", isPrinterMachine), DebugLog.LogTypeDebug);

                if (!string.IsNullOrEmpty(printerInstanceId))
                {
                    PrinterUsbDeviceInfo deviceInfo = new PrinterUsbDeviceInfo(deviceInstanceId, printerInstanceId);
                    if (deviceInfo.AvaiableDevice)
                    {
                        bool isBridgeSupported = SetupDiService.IsHttpToUsbBridgeSupported(id);

                        string portName = null;
                        // If the port lookup throws, the error is logged and portName stays null.
                        // The empty-port check below then skips the device rather than ending the
                        // whole USB search.
                        try
                        {
                            var usbService = new UsbPortService();
                            portName = usbService.GetUsbPort(printerInstanceId, deviceInfo.ModelName);
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLog("Failed to get USB port for " + deviceInfo.ModelName + ": " + ex.Message, DebugLog.LogTypeCritical);
                        }

                        FoundDeviceInfo foundDeviceInfo = new FoundDeviceInfo(
                            deviceInfo.ModelName,
                            null,
                            null,
                            deviceInfo.SerialNumber,
                            null,
                            null,
                            deviceInfo.VendorID,
                            deviceInfo.ProductID,
                            ConnectionTypes.USB,
                            isBridgeSupported,
                            false,
                            portName);

                        // Printers reach the callback only with a port name, so a failed or empty
                        // lookup leaves them out of the results.
                        if (string.IsNullOrEmpty(foundDeviceInfo.PortName))
                        {
                            DebugLog.WriteLog("Skip device " + foundDeviceInfo.ModelName + " because PortName is empty.", DebugLog.LogTypeDebug);
                            continue;
                        }

                        // If the device supports the HTTP-to-USB bridge but the bridge is not
                        // installed, a re-enumeration is awaited before the device is reported.
                        if (isBridgeSupported && !SetupDiService.IsHttpToUsbBridgeInstalled(id))
                        {
                            await SetupDiService.ReenumerationBridgeDevice(foundDeviceInfo.VendorIDStr, foundDeviceInfo.ProductIDStr);
                        }
                        callbackAction(foundDeviceInfo);
                    }
                }
                else if (!isPrinterMachine)
                {
                    string deviceDescription = SetupDiService.GetScannerDeviceDescription(id);

                    if (!string.IsNullOrEmpty(deviceDescription))
                    {
                        ScannerUsbDeviceInfo deviceInfo = new ScannerUsbDeviceInfo(deviceInstanceId, deviceDescription);
                        if (deviceInfo.AvaiableDevice)
                        {
                            // Scanner results have no port name and no bridge support, and
                            // IsUSBScanner is set to true, which is what sets them apart from
                            // printer results.
                            FoundDeviceInfo foundDeviceInfo = new FoundDeviceInfo(
                                deviceInfo.ModelName,
                                null,
                                null,
                                deviceInfo.SerialNumber,
                                null,
                                null,
                                deviceInfo.VendorID,
                                deviceInfo.ProductID,
                                ConnectionTypes.USB,
                                false,
                                true);
                            callbackAction(foundDeviceInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the library search is stopped. A USB enumeration already in progress inside Start
        /// runs to its end.
        /// </summary>
        public void Stop()
        {
            discovery.Stop();
        }
    }

    /// <summary>
    /// Adapter handed to Discovery.Start. It turns each library result into a FoundDeviceInfo and
    /// forwards it to the caller's action.
    /// </summary>
    public class DeviceDiscoverCallbackImpl : DeviceDiscoverCallback
    {
        private Action<FoundDeviceInfo> callbackAction;
        private List<string> modelNameList;

        public DeviceDiscoverCallbackImpl(Action<FoundDeviceInfo> callbackAction, List<string> modelNameList = null)
        {
            this.callbackAction = callbackAction;
            this.modelNameList = modelNameList;
        }

        public void DeviceDiscoverCallback(DiscoveryResult result, DeviceInfo device)
        {
            // Results in any state other than Success are dropped without calling the action.
            if (result.State == DiscoveryState.Success)
            {
                FoundDeviceInfo foundInfo = new FoundDeviceInfo(device);

                // The pattern matches only when modelNameList is non-null and holds an entry
                // equal, ignoring case, to the model name without its vendor prefix. For example,
                // a found "Rendatix XYZ-100" matches an entry "xyz-100". Devices that do not match
                // keep the default PanelTypes.
                if (modelNameList?.FirstOrDefault(x => (string.Equals(foundInfo.ModelNameWithoutVendorName, x, StringComparison.OrdinalIgnoreCase))) is { } modelName && !string.IsNullOrEmpty(modelName))
                {
                    var discovery = new Discovery();
                    // A separate Discovery instance is used for the capability update. Reading
                    // Result blocks the callback until the update finishes, so the action runs
                    // after PanelTypes is set.
                    var discoverResult = discovery.UpdateDeviceCapabilityAsync(device).Result;
                    foundInfo.PanelTypes = PanelTypeConverter.Convert(discoverResult.PanelType);
                }
                callbackAction(foundInfo);
            }
        }
    }

    /// <summary>
    /// Identity fields are set once in the constructor. The settable properties are filled later by
    /// the Update methods or by other code.
    /// </summary>
    public class FoundDeviceInfo
    {
        public string ModelName { get; }
        public string NodeName { get; }
        public string IpAddress { get; }
        public string SerialNumber { get; }
        public string MACAddress { get; }
        public string Location { get; }
        public int VendorID { get; }
        /// <summary>
        /// Formats the ID as four-digit lowercase hex. For example, a VendorID of 0x2A becomes
        /// "VID_002a". A value over four hex digits is not cut, so it gives more than four digits.
        /// </summary>
        public string VendorIDStr => "VID_" + Convert.ToString(VendorID, 16).PadLeft(4, '0');
        public int ProductID { get; }
        /// <summary>
        /// Built the same way as VendorIDStr; for example, a ProductID of 0x1B3 gives "PID_01b3".
        /// These strings are what the bridge re-enumeration receives.
        /// </summary>
        public string ProductIDStr => "PID_" + Convert.ToString(ProductID, 16).PadLeft(4, '0');
        public ConnectionTypes ConnectionType { get; }
        public PanelTypes PanelTypes { get; set; }
        public MIB.AuthorizationPatternType AuthorizationPattern { get; set; }
        public Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo.SubscInformation SubscriptionInfo { get; set; }
        public List<ZALDENO.ServiceType> ServicesList { get; set; } = new List<ZALDENO.ServiceType>();
        public bool IsUSBScanner { get; }
        public string PortName { get; }
        public string ModelNameWithoutVendorName
        {
            get
            {
                if (ModelName.StartsWith("Rendatix", StringComparison.OrdinalIgnoreCase))
                {
                    // Strips the first nine characters, the length of "Rendatix" plus one
                    // separator; e.g. "Rendatix XYZ-100" becomes "XYZ-100". A model name that is
                    // exactly "Rendatix" makes Remove throw because fewer than nine characters
                    // remain.
                    return ModelName.Remove(0, 9);
                }
                return ModelName;
            }
        }

        public bool IsBridgeSupported { get; set; }
        public MIB.HttpToUsb.HttpToUsbBridgeInfo BridgeInfo { get; set; }
        public MIB.DeviceInitialSetupState DeviceSetupStartState { get; set; }
        public MIB.DeviceInitialSetupState DeviceSetupCompState { get; set; }
        public MIB.DeviceSetupGuideCapability DeviceSetupGuideCapability { get; set; }
        public ZALDENO.LinkStatus LinkStatus { get; set; }
        public bool IsBocRegistered { get; set; }
        /// <summary>
        /// BridgeInfo is created only for USB devices that support the bridge. For network devices,
        /// and for USB devices built without bridge support, it stays null.
        /// </summary>
        public FoundDeviceInfo(string modelName, string nodeName, string ipAddress, string serialNumber, string macAddress, string location, int vendorID, int productID, ConnectionTypes connectionType, bool isBridgeSupported = false, bool isUSBScanner = false, string portName = null)
        {
            ModelName = modelName;
            NodeName = nodeName;
            IpAddress = ipAddress;
            SerialNumber = serialNumber;
            MACAddress = macAddress;
            Location = location;
            VendorID = vendorID;
            ProductID = productID;
            ConnectionType = connectionType;
            IsBridgeSupported = isBridgeSupported;
            IsUSBScanner = isUSBScanner;
            PortName = portName;

            if (ConnectionType == ConnectionTypes.USB && IsBridgeSupported)
            {
                BridgeInfo = new MIB.HttpToUsb.HttpToUsbBridgeInfo(VendorID, ProductID);
            }
        }

        /// <summary>
        /// Built from a discovery library result. Bridge support, scanner flag and port name take
        /// their default values, so BridgeInfo stays null for these devices.
        /// </summary>
        public FoundDeviceInfo(DeviceInfo info) : this(info.ModelName, info.ConnectionInfo.NodeName, info.ConnectionInfo.IPAddress, info.SerialNumber, info.ConnectionInfo.MACAddress, info.ConnectionInfo.Location, info.ConnectionInfo.VendorID, info.ConnectionInfo.ProductID, ConnectionConverter.Convert(info.ConnectionInfo.Interface))
        {

        }

        /// <summary>
        /// Any exception is caught and logged, so a failed query leaves SubscriptionInfo or
        /// AuthorizationPattern at whatever value it had before.
        /// </summary>
        public async Task UpdateSubscriptionCapability()
        {
            try
            {
                MIB.DeviceCapabilityService service = new MIB.DeviceCapabilityService(this);
                SubscriptionInfo = service.IsSubscriptionMode();
                AuthorizationPattern = await service.GetBocDeviceAuthPattern().ConfigureAwait(false);
            }
            catch
            {
                DebugLog.WriteLog("Failed Get ServiceInfo MIB (SubscriptionInfo/ AuthorizationPattern).", DebugLog.LogTypeCritical);
            }
        }

        public async Task UpdateDeviceSetupGuideCapability()
        {
            // USB devices without a working bridge are not queried. The first half is checked
            // first, so BridgeInfo is only read when IsBridgeSupported is true.
            if (ConnectionType == ConnectionTypes.USB && !IsBridgeSupported || ConnectionType == ConnectionTypes.USB && !BridgeInfo.IsEnable)
            {
                return;
            }

            try
            {
                MIB.DeviceCapabilityService service = new MIB.DeviceCapabilityService(this);
                DeviceSetupGuideCapability = await service.GetDeviceSetupGuideCapability();
            }
            catch
            {
                DebugLog.WriteLog("Failed Get QSG Param MIB (UpdateDeviceSetupGuideQueryParam).", DebugLog.LogTypeCritical);
            }
        }

        /// <summary>
        /// Uses the same USB-bridge guard as UpdateDeviceSetupGuideCapability. Unlike the other
        /// Update methods it has no try/catch, so query failures reach the caller.
        /// </summary>
        public async Task UpdateDeviceInitialSetupState()
        {
            if (ConnectionType == ConnectionTypes.USB && !IsBridgeSupported || ConnectionType == ConnectionTypes.USB && !BridgeInfo.IsEnable)
            {
                return;
            }

            MIB.DeviceCapabilityService service = new MIB.DeviceCapabilityService(this);
            DeviceSetupStartState = await service.IsDeviceSetupStarted().ConfigureAwait(false);
            switch (DeviceSetupStartState)
            {
                // When the start state shows the query cannot proceed, the completion state copies
                // it and no second query is made. For example, a ConnectionFailed start also gives
                // a ConnectionFailed completion.
                case MIB.DeviceInitialSetupState.Undefined:
                case MIB.DeviceInitialSetupState.NotSupported:
                case MIB.DeviceInitialSetupState.ConnectionFailed:
                    DeviceSetupCompState = DeviceSetupStartState;
                    break;
                case MIB.DeviceInitialSetupState.Completed:
                case MIB.DeviceInitialSetupState.NotCompleted:
                default:
                    // Completed, NotCompleted and any other value trigger a separate completion
                    // query.
                    DeviceSetupCompState = await service.IsDeviceSetupCompleted().ConfigureAwait(false);
                    break;
            }
        }

        public override string ToString()
        {
            string connectionString = string.Empty;

            // Network devices show the node name, or the IP address when the node name is empty.
            // Every other connection type, including Undefined, shows "USB".
            if (ConnectionType == ConnectionTypes.Network)
            {
                connectionString = string.IsNullOrEmpty(NodeName) ? IpAddress : NodeName;
            }
            else
            {
                connectionString = "USB";
            }

            return ModelNameWithoutVendorName + " " + connectionString;
        }

        /// <summary>
        /// Two results are equal when model, node, IP, serial, MAC and the formatted vendor and
        /// product IDs all match, ignoring case. Location, connection type and port name are not
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            FoundDeviceInfo second = obj as FoundDeviceInfo;

            return string.Equals(ModelName, second.ModelName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(NodeName, second.NodeName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(IpAddress, second.IpAddress, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(SerialNumber, second.SerialNumber, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(MACAddress, second.MACAddress, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(VendorIDStr, second.VendorIDStr, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(ProductIDStr, second.ProductIDStr, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Only ModelName and SerialNumber are hashed, so results that differ only in network
            // fields can share a hash code.
            return (new { ModelName, SerialNumber }).GetHashCode();
        }
    }

    public class ConnectionConverter
    {
        /// <summary>
        /// Library-to-local mapping. Connection types other than IPv4Network and USB become
        /// Undefined instead of throwing.
        /// </summary>
        public static ConnectionTypes Convert(ConnectionType connection)
        {
            switch (connection)
            {
                case ConnectionType.IPv4Network: return ConnectionTypes.Network;
                case ConnectionType.USB: return ConnectionTypes.USB;
                default: return ConnectionTypes.Undefined;
            }
        }

        /// <summary>
        /// Local-to-library mapping. Undefined or any other value throws, which makes Start fail
        /// when its list contains one.
        /// </summary>
        public static ConnectionType Convert(ConnectionTypes connection)
        {
            switch (connection)
            {
                case ConnectionTypes.Network: return ConnectionType.IPv4Network;
                case ConnectionTypes.USB: return ConnectionType.USB;
                default: throw new Exception();
            }
        }
    }

    public class PanelTypeConverter
    {
        /// <summary>
        /// Color maps to LED and Monochrome maps to NOTLED. Unknown, the default argument, and any
        /// other value map to Undefined.
        /// </summary>
        public static PanelTypes Convert(PanelType panelType = PanelType.Unknown)
        {
            switch (panelType)
            {
                case PanelType.Color: return PanelTypes.LED;
                case PanelType.Monochrome: return PanelTypes.NOTLED;
                case PanelType.Unknown:
                default: return PanelTypes.Undefined;
            }
        }
    }
}
