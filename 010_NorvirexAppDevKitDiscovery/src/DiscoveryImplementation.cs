/*
 * Finds printers, scanners and similar devices over IPv4 networks and USB, turns each find into a
 * DeviceInfo, and can later refresh a known device's capabilities or connection details. Start
 * builds one cancellation source and stores the caller's callback, then runs a network enumerator
 * and a polling USB enumerator side by side; their found-device delegates read the stored
 * callback, and Stop cancels the shared token so both loops end and Start's finally block clears
 * the state. Capability refresh runs on the thread pool and reads the same capability set two
 * ways, by batched OID queries for network devices or by PML values for USB devices, before one
 * shared method writes the flags. The nested USB enumerator keeps a locked list of devices it has
 * already reported, so each poll reports only new or changed devices.
 */
using Norvirex.AppDevKit.Common;
using Norvirex.AppDevKit.Print;
using Norvirex.Common;
using Norvirex.Common.Device;
using Norvirex.Common.DeviceControl;
using Norvirex.Connection.Network;
using Norvirex.Platform.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using static Norvirex.Common.DeviceControl.BrOID;

namespace Norvirex.AppDevKit.Discovery
{
    /// <summary>
    /// Holds the state of one discovery run at a time: the callback and token source are set at the
    /// start of Start and cleared in its finally block, so overlapping Start calls on one instance
    /// would overwrite each other's state.
    /// </summary>
    internal class DiscoveryImplementation
    {
        /// <summary>
        /// Milliseconds UpdateDeviceInfo waits for the USB enumerator to report the target device
        /// before it gives up, here ten seconds.
        /// </summary>
        private readonly static int VALIDATION_WAITTIME = 10000;

        /// <summary>
        /// Set by Start and nulled in its finally block; the found-device delegates check it for
        /// null, so devices reported after a run has ended are dropped.
        /// </summary>
        private DeviceDiscoverCallback _callback;

        /// <summary>
        /// Non-null only while Start is running; Stop relies on that, and a Stop call outside a run
        /// has no effect.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;

        internal DiscoveryImplementation()
        {
            _cancelTokenSource = null;
        }

        /// <summary>
        /// Completes only when every started enumerator task completes, so with USB in the
        /// condition it returns after Stop cancels the token, since the USB loop polls until
        /// cancelled.
        /// </summary>
        public async Task Start(DiscoverCondition condition, DeviceDiscoverCallback callback, bool lightMode = false)
        {
            try
            {
                // A fresh source per run, because the previous one is disposed in the finally
                // block and cannot be reused.
                _cancelTokenSource = new CancellationTokenSource();
                _callback = callback;

                // If specified connection type are not Network or USB, process will be ended. 
                bool interfaceIsSupported = false;
                // At least one requested type must be in this list; any other requested types are
                // silently ignored once one supported type is found.
                List<ConnectionType> supports = new() { ConnectionType.IPv4Network, ConnectionType.USB };
                foreach (ConnectionType type in condition.ConnectionTypes)
                {
                    if (supports.Contains(type))
                    {
                        interfaceIsSupported = true;
                        break;
                    }
                }
                // Example: a condition holding only a type outside this list reports
                // ErrorConnectionInterfaceNotFound with no device and returns; the finally block
                // still disposes the new token source.
                if (!interfaceIsSupported)
                {
                    _callback.DeviceDiscoverCallback(new DiscoveryResult()
                    {
                        State = DiscoveryState.ErrorConnectionInterfaceNotFound,
                        Detail = "Specified connection interface is not supported.",
                        ErrorLocation = new StackTrace()
                    }, null);
                    return;
                }

                List<Task> tasks = new();
                // When the network is down only an error result is sent and discovery carries on
                // with USB, so a USB request still proceeds; with network alone the task list
                // stays empty and Start returns at once.
                if (condition.ConnectionTypes.Contains(ConnectionType.IPv4Network))
                {
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        // Addresses from the condition are flattened to strings; a null address
                        // list becomes an empty list.
                        BrNetworkDeviceEnumerator networkDe = CreateNetworkDeviceEnumerator(GetHostAddresses(condition.SearchAddresses), NetworkDeviceCallback);
                        tasks.Add(networkDe.EnumerateDevices(_cancelTokenSource.Token));
                    }
                    else
                    {
                        _callback.DeviceDiscoverCallback(new DiscoveryResult()
                        {
                            State = DiscoveryState.ErrorSystemInterfaceAccessFailure,
                            Detail = "System interface could be in invalid state.",
                            ErrorLocation = new StackTrace()
                        }, null);
                    }
                }
                if (condition.ConnectionTypes.Contains(ConnectionType.USB))
                {
                    // The USB enumerator is bound to the shared vendor list and to
                    // UsbDeviceCallback, and lightMode is handed on to every report it makes.
                    UsbDeviceEnumerator usbDe = CreateUsbDeviceEnumerator(ExtendVendor.VendorBrAndOems, UsbDeviceCallback);
                    tasks.Add(usbDe.EnumerateDevices(_cancelTokenSource.Token, lightMode));
                }
                // Both searches run at the same time; any exception from either task leaves this
                // await, and the finally block still runs.
                await Task.WhenAll(tasks.ToArray());
            }
            finally
            {
                // The source is disposed and nulled here so a later Stop does nothing rather than
                // cancel a disposed source.
                if (_cancelTokenSource != null)
                {
                    _cancelTokenSource.Dispose();
                    _cancelTokenSource = null;
                }
                _callback = null;
            }
        }

        /// <summary>
        /// Only signals cancellation; the source is disposed by Start once its enumerators have
        /// finished.
        /// </summary>
        public void Stop()
        {
            _cancelTokenSource?.Cancel();
        }

        /// <summary>
        /// Only USB devices take the PML path; every other interface value takes the network path,
        /// and any exception from either path surfaces through the returned task.
        /// </summary>
        public async Task<DeviceInfo> UpdateDeviceCapabilityAsync(DeviceInfo devInfo)
        {
            return await Task.Run(() =>
            {
                return devInfo.ConnectionInfo.Interface is ConnectionType.USB
                ? UpdateDeviceCapabilityForUSB(devInfo)
                : UpdateDeviceCapabilityForNetwork(devInfo);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared query objects and string forms of the OIDs used to read device capabilities. The
        /// status sub-OIDs append .1, .2, .5, .6 and .11 to the capability status OID; the USB path
        /// reads these strings, the network path builds query objects of these types per call.
        /// The two must stay in step when a capability is added.
        /// </summary>
        class OidsForUpdateDeviceCapability
        {
            public static OID_PhoenixSupport OidPhoenixSupport = new();
            public static OID_PhoenixVersion OidPhoenixVersion = new();
            public static OID_PhoenixCapabilityStatus OidPhoenixCapabilityStatus = new();
            public static OID_PhoenixCapabilityType OidPhoenixCapabilityType = new();
            public static OID_PrintIPrintInfo OidPrintIPrintInfo = new();

            public static string OidPhoenixSupportStr = OidPhoenixSupport.Mib.Original;
            public static string OidPhoenixVersionStr = OidPhoenixVersion.Mib.Original;
            public static string OidPhoenixCapabilityStatusStr = OidPhoenixCapabilityStatus.Mib.Original;
            public static string OidPhoenixCapabilityDeviceInfoStatusStr = $"{OidPhoenixCapabilityStatusStr}.1";
            public static string OidPhoenixCapabilityRemoteCopyStatusStr = $"{OidPhoenixCapabilityStatusStr}.2";
            public static string OidPhoenixCapabilityMibSetViaPhoenixStatusStr = $"{OidPhoenixCapabilityStatusStr}.11";
            public static string OidPhoenixCapabilityFirmwareUpdateViaPhoenixStatusStr = $"{OidPhoenixCapabilityStatusStr}.6";
            public static string OidPhoenixCapabilityPjlViaPhoenixStatusStr = $"{OidPhoenixCapabilityStatusStr}.5";
            public static string OidPhoenixCapabilityTypeStr = OidPhoenixCapabilityType.Mib.Original;
            public static string OidPrintIPrintInfoStr = OidPrintIPrintInfo.Mib.Original;

            public readonly static List<MIBQueryObject> Oids = new() { OidPhoenixSupport, OidPhoenixVersion, OidPhoenixCapabilityStatus, OidPhoenixCapabilityType, OidPrintIPrintInfo };
            public readonly static List<string> OidStrs = new() { OidPhoenixSupportStr, OidPhoenixVersionStr, OidPhoenixCapabilityDeviceInfoStatusStr
                                                                , OidPhoenixCapabilityRemoteCopyStatusStr, OidPhoenixCapabilityMibSetViaPhoenixStatusStr
                                                                , OidPhoenixCapabilityFirmwareUpdateViaPhoenixStatusStr, OidPhoenixCapabilityPjlViaPhoenixStatusStr
                                                                , OidPrintIPrintInfoStr };
        }

        /// <summary>
        /// Turns raw capability values into SupportFunction entries and the panel type, shared by
        /// the network and USB paths so both apply the same rules; it changes and returns the same
        /// DeviceInfo.
        /// </summary>
        private DeviceInfo UpdateDeviceCapability(DeviceInfo devInfo
                                                , bool phoenixSupport
                                                , int phoenixVersion
                                                , bool statusSupport
                                                , bool remoteCopySupport
                                                , bool mibSetViaPhoenixSupport
                                                , OID_PrintIPrintInfo.BRJPCInfo.PanelType panelType
                                                , bool firmwareUpdateViaPhoenixSupport
                                                , bool pjlViaPhoenixSupport)
        {

            // Web services need both the support flag and version 3 or later: support true with
            // version 2 adds nothing here, while version 3 or 4 adds WebServices.
            if (phoenixSupport && phoenixVersion >= 3)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.WebServices);
            }
            if (statusSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.DeviceStatusMonitoring);
            }
            if (remoteCopySupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.RemoteCopy);
            }
            if (mibSetViaPhoenixSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.MibSetViaPhoenix);
            }
            if (firmwareUpdateViaPhoenixSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.FirmUpdateViaPhoenix);
            }
            if (pjlViaPhoenixSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.PJLViaPhoenix);
            }
            // Always written, so a device whose query failed ends with PanelType Unknown.
            devInfo.PanelType = ConvertPanelType(panelType);
            return devInfo;
        }

        /// <summary>
        /// Only the monochrome and color values carry over; every other source value maps to
        /// Unknown.
        /// </summary>
        private static PanelType ConvertPanelType(OID_PrintIPrintInfo.BRJPCInfo.PanelType panelType)
        {
            return panelType switch
            {
                OID_PrintIPrintInfo.BRJPCInfo.PanelType.Monochrome => PanelType.Monochrome,
                OID_PrintIPrintInfo.BRJPCInfo.PanelType.Color => PanelType.Color,
                _ => PanelType.Unknown,
            };
        }

        /// <summary>
        /// Reads the capability OIDs from the device's IP address; if the connection or the support
        /// and version queries fail, every flag stays false and the panel type Unknown, and those
        /// defaults are still applied.
        /// </summary>
        private DeviceInfo UpdateDeviceCapabilityForNetwork(DeviceInfo devInfo)
        {
            bool phoenixSupport = false;
            int phoenixVersion = 0;
            bool statusSupport = false;
            bool remoteCopySupport = false;
            bool mibSetViaPhoenixSupport = false;
            bool firmwareUpdateViaPhoenixSupport = false;
            bool pjlViaPhoenixSupport = false;
            OID_PrintIPrintInfo.BRJPCInfo.PanelType panelType = OID_PrintIPrintInfo.BRJPCInfo.PanelType.Unknown;

            using (BrSnmpClient client = new BrNetworkSnmpClient())
            {
                if (client.Connect(devInfo.ConnectionInfo.IPAddress))
                {
                    BrOID oid;
                    oid = new(client);
                    OID_PhoenixSupport oidPhoenixSupport = new();
                    OID_PhoenixVersion oidPhoenixVersion = new();
                    OID_PhoenixCapabilityStatus oidPhoenixCapabilityStatus = new();
                    OID_PhoenixCapabilityType oidPhoenixCapabilityType = new();
                    OID_PrintIPrintInfo oidPrintIPrintInfo = new();
                    // Queries all capability OIDs in one request with a 1000 timeout and 3
                    // retries. The query objects belong to this call, so concurrent calls on
                    // different devices do not share results.
                    oid.EvaluateOIDs(new List<MIBQueryObject>() { oidPhoenixSupport, oidPhoenixVersion, oidPhoenixCapabilityStatus, oidPhoenixCapabilityType, oidPrintIPrintInfo }, 1000, 3);
                    // The capability arrays and panel info are read only when both the support and
                    // version OIDs answered.
                    if (oidPhoenixSupport.IsEvaluated() && oidPhoenixVersion.IsEvaluated())
                    {
                        phoenixSupport = ((BooleanMIBQueryObject)oidPhoenixSupport).GetValue() ?? false;
                        phoenixVersion = ((IntegerMIBQueryObject)oidPhoenixVersion).GetValue() ?? 0;

                        // The two arrays are parallel: entry i of the type array names a
                        // capability and entry i of the status array holds its status.
                        int[]? CapabilityTypes = ((ArraysMIBQueryObject<int>)oidPhoenixCapabilityType)?.GetValue()?.ToArray();
                        int[]? CapabilityStatus = ((ArraysMIBQueryObject<int>)oidPhoenixCapabilityStatus)?.GetValue()?.ToArray();

                        // Equal lengths are required before pairing by index; two null arrays also
                        // compare equal, which is why the loop also checks for null.
                        if (CapabilityTypes?.Length == CapabilityStatus?.Length)
                        {
                            for (int i = 0; CapabilityTypes != null && CapabilityTypes.Length > i; i++)
                            {
                                if (CapabilityTypes[i] == (int)OID_PhoenixCapabilityType.DeviceInformation)
                                {
                                    // A status of exactly 1 means supported. Example: types
                                    // [DeviceInformation, RemoteCopy] with status [1, 0] set
                                    // statusSupport true and leave remoteCopySupport false.
                                    statusSupport = CapabilityStatus[i] == 1;
                                }
                                if (CapabilityTypes[i] == (int)OID_PhoenixCapabilityType.RemoteCopy)
                                {
                                    remoteCopySupport = CapabilityStatus[i] == 1;
                                }
                                if (CapabilityTypes[i] == (int)OID_PhoenixCapabilityType.MIBSetViaPhoenix)
                                {
                                    mibSetViaPhoenixSupport = CapabilityStatus[i] == 1;
                                }
                                if (CapabilityTypes[i] == (int)OID_PhoenixCapabilityType.FirmwareUpdateViaPhoenix)
                                {
                                    firmwareUpdateViaPhoenixSupport = CapabilityStatus[i] == 1;
                                }
                                if (CapabilityTypes[i] == (int)OID_PhoenixCapabilityType.PJLViaPhoenix)
                                {
                                    pjlViaPhoenixSupport = CapabilityStatus[i] == 1;
                                }
                            }
                        }
                        // Panel info is optional: if it did not answer, the panel type stays
                        // Unknown while the other flags are kept.
                        if(oidPrintIPrintInfo?.IsEvaluated() ?? false)
                        {
                            panelType = oidPrintIPrintInfo?.GetBRJPCInfo()?.ID17 ?? OID_PrintIPrintInfo.BRJPCInfo.PanelType.Unknown;
                        }
                    }
                }
            }
            return UpdateDeviceCapability(devInfo
                                        , phoenixSupport
                                        , phoenixVersion
                                        , statusSupport
                                        , remoteCopySupport
                                        , mibSetViaPhoenixSupport
                                        , panelType
                                        , firmwareUpdateViaPhoenixSupport
                                        , pjlViaPhoenixSupport);
        }

        /// <summary>
        /// Only devices already flagged HttpOverUsb are queried; any other device is returned
        /// unchanged, with neither functions added nor its panel type touched.
        /// </summary>
        private DeviceInfo UpdateDeviceCapabilityForUSB(DeviceInfo devInfo)
        {
            if (!devInfo.SupportedFunctions.Contains(SupportFunction.HttpOverUsb))
            {
                return devInfo;
            }
            bool phoenixSupport = false;
            int phoenixVersion = 0;
            bool statusSupport = false;
            bool remoteCopySupport = false;
            bool mibSetViaPhoenixSupport = false;
            bool firmwareUpdateViaPhoenixSupport = false;
            bool pjlViaPhoenixSupport = false;
            OID_PrintIPrintInfo.BRJPCInfo.PanelType panelType = OID_PrintIPrintInfo.BRJPCInfo.PanelType.Unknown;

            using (CancellationTokenSource ts = new CancellationTokenSource())
            {
                // One PML read fetches every string in OidStrs, and the results are keyed by those
                // same strings, so each lookup below must use a string that is also in that list.
                Dictionary<string, object>? items = SynoVexPrintUtils.PMLGetValues(devInfo, OidsForUpdateDeviceCapability.OidStrs, ts.Token);
                // An empty result means the device gave no values at all; the exception ends the
                // task returned by UpdateDeviceCapabilityAsync rather than returning defaults.
                if (items.Count == 0)
                {
                    throw new Exception("Can't get PML Value.");
                }
                // Every PML value is read as a number (PMLIntValue: an integer reply, or text digits
                // offset by 30) before comparing with the enum value. A missing key or an
                // unreadable value leaves the flag false.
                if (items.TryGetValue(OidsForUpdateDeviceCapability.OidPhoenixSupportStr, out object? phoenixSupportStr))
                {
                    // Support counts only when the value equals the enum's Supported value; any
                    // other number or an unreadable value leaves it false.
                    if (SynoVexPrintUtils.PMLIntValue(phoenixSupportStr) == (int)OID_PhoenixSupport.Supported)
                    {
                        phoenixSupport = true;
                    }
                }
                if (items.TryGetValue(OidsForUpdateDeviceCapability.OidPhoenixVersionStr, out object? phoenixVersionStr))
                {
                    // A missing or unreadable version leaves it at 0.
                    phoenixVersion = SynoVexPrintUtils.PMLIntValue(phoenixVersionStr) ?? 0;
                }

                // Each capability has its own sub-OID string here, unlike the network path, which
                // pairs two arrays by index.
                if (items.TryGetValue(OidsForUpdateDeviceCapability.OidPhoenixCapabilityDeviceInfoStatusStr, out object? devInfoStatusStr))
                {
                    if (SynoVexPrintUtils.PMLIntValue(devInfoStatusStr) == (int)OID_PhoenixCapabilityStatus.Supported)
                    {
                        statusSupport = true;
                    }
                }
                if (items.TryGetValue(OidsForUpdateDeviceCapability.OidPhoenixCapabilityRemoteCopyStatusStr, out object? remoteCopyStatusStr))
                {
                    if (SynoVexPrintUtils.PMLIntValue(remoteCopyStatusStr) == (int)OID_PhoenixCapabilityStatus.Supported)
                    {
                        remoteCopySupport = true;
                    }
                }
                if (items.TryGetValue(OidsForUpdateDeviceCapability.OidPhoenixCapabilityMibSetViaPhoenixStatusStr, out object? mibSetViaPhoenixStatusStr))
                {
                    if (SynoVexPrintUtils.PMLIntValue(mibSetViaPhoenixStatusStr) == (int)OID_PhoenixCapabilityStatus.Supported)
                    {
                        mibSetViaPhoenixSupport = true;
                    }
                }
                if (items.TryGetValue(OidsForUpdateDeviceCapability.OidPhoenixCapabilityFirmwareUpdateViaPhoenixStatusStr, out object? firmwareUpdateViaPhoenixStatusStr))
                {
                    if (SynoVexPrintUtils.PMLIntValue(firmwareUpdateViaPhoenixStatusStr) == (int)OID_PhoenixCapabilityStatus.Supported)
                    {
                        firmwareUpdateViaPhoenixSupport = true;
                    }
                }
                if (items.TryGetValue(OidsForUpdateDeviceCapability.OidPhoenixCapabilityPjlViaPhoenixStatusStr, out object? pjlViaPhoenixStatusStr))
                {
                    if (SynoVexPrintUtils.PMLIntValue(pjlViaPhoenixStatusStr) == (int)OID_PhoenixCapabilityStatus.Supported)
                    {
                        pjlViaPhoenixSupport = true;
                    }
                }
                // The panel info is parsed only from a raw byte array; a value of any other type
                // or a failed parse leaves the panel type Unknown.
                if (items.TryGetValue(OidsForUpdateDeviceCapability.OidPrintIPrintInfoStr, out object? printIPrintInfoStr))
                {
                    if (printIPrintInfoStr is byte[] value)
                    {
                        panelType = OID_PrintIPrintInfo.BRJPCInfo.Parse(value)?.ID17 ?? OID_PrintIPrintInfo.BRJPCInfo.PanelType.Unknown;
                    }
                }
            }
            return UpdateDeviceCapability(devInfo
                                        , phoenixSupport
                                        , phoenixVersion
                                        , statusSupport
                                        , remoteCopySupport
                                        , mibSetViaPhoenixSupport
                                        , panelType
                                        , firmwareUpdateViaPhoenixSupport
                                        , pjlViaPhoenixSupport);
        }

        /// <summary>
        /// Refreshes a known device in place and reports whether it was found again; a null target
        /// gives false without starting a task.
        /// </summary>
        public async Task<bool> UpdateDeviceInfo(DeviceInfo target)
        {
            if (target is null)
            {
                return false;
            }
            //Task operation for async
            return await Task.Run(() =>
            {
                if (target.ConnectionInfo.Interface == ConnectionType.IPv4Network)
                {
                    // Checks the device against its node name and MAC list and yields the IP
                    // address it answers on now; if no unique match is found the target is left as
                    // it was.
                    if (!ValidateUniqueDeviceConnection(target.ConnectionInfo.IPAddress
                                                             , target.ConnectionInfo.NodeName
                                                             , target.ConnectionInfo.AllNICMACAddresses
                                                             , out string targetIP)
                    )
                    {
                        return false;
                    }

                    //Update discovered IPAddress to original location.
                    target.ConnectionInfo.IPAddress = targetIP;

                    // Returns true only when a node name was already known and the device answered
                    // the node name query; an empty node name or a failed query returns false even
                    // though the IP address was already updated above.
                    if (!string.IsNullOrEmpty(target.ConnectionInfo.NodeName))
                    {
                        using (BrSnmpClient client = CreateSnmpClient())
                        {
                            if (client.Connect(targetIP))
                            {
                                OID_NodeName oidNodeName = new();
                                List<MIBQueryObject> quaries = new List<MIBQueryObject>()
                                {
                                    oidNodeName
                                };
                                BrOID OID = CreateOIDObject(client);
                                // Same timeout and retry count as the network capability query.
                                OID.EvaluateOIDs(quaries, 1000, 3);

                                if (oidNodeName.IsEvaluated())
                                {
                                    target.ConnectionInfo.NodeName = oidNodeName.GetValue();
                                    return true;
                                }
                            }
                        }
                    }
                }
                else if (target.ConnectionInfo.Interface == ConnectionType.USB)
                {
                    // The token source stops the enumerator's polling loop once this method is
                    // done with it, whether the device was found or the wait timed out.
                    using (CancellationTokenSource ts = new CancellationTokenSource())
                    {
                        try
                        {
                            bool bFound;
                            using (ManualResetEvent mre = new(false))
                            {
                                mre.Reset();
                                // Written by the enumerator's callback on another thread and read
                                // after the wait, which is why the event is set only after it has
                                // been written.
                                bFound = false;

                                // A new enumerator has an empty discovered list, so its first poll
                                // reports every supported device, and the callback filters for the
                                // target.
                                UsbDeviceEnumerator updateUSB = CreateUsbDeviceEnumerator(ExtendVendor.VendorBrAndOems, (device, state, lightMode) =>
                                {
                                    // If Target Device is found, Update Target.State.
                                    if (device != null &&
                                        target.ConnectionInfo.VendorID == device.VendorID &&
                                        target.ConnectionInfo.ProductID == device.ProductID &&
                                        string.Equals(target.SerialNumber, device.SerialNumber))
                                    {
                                        bFound = true;

                                        // Do not change ConnectionInfo and SupportedFunctions for Keep consistency.
                                        if (target.State == DeviceInfo.DeviceState.Driverless)
                                        {
                                            DeviceInfo devInfo = CreateUsbDevice(device);
                                            target.State = devInfo.State;
                                        }
                                        mre.Set();
                                    }
                                });
                                // Not awaited: the polling loop keeps running in the background
                                // while this thread blocks on the event below.
                                updateUSB.EnumerateDevices(ts.Token);

                                // The result is ignored; on a timeout bFound is still false unless
                                // the callback set it.
                                mre.WaitOne(VALIDATION_WAITTIME);
                                return bFound;
                            }
                        }
                        finally
                        {
                            // Runs after the result is taken, so the background loop ends at its
                            // next cancellation check or delay.
                            ts.Cancel();
                        }
                    }
                }
                return false;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Creation of the network enumerator, SNMP client, OID object and USB enumerator, and the
        /// uniqueness check, are virtual so a derived class can substitute them without changing
        /// the flow above.
        /// </summary>
        protected virtual BrNetworkDeviceEnumerator CreateNetworkDeviceEnumerator(List<string> searchAddresses, BrNetworkDeviceEnumerator.BrNetworkDeviceFoundCallback callback)
        {
            return new BrNetworkDeviceEnumerator(searchAddresses, callback, false);
        }

        protected virtual BrSnmpClient CreateSnmpClient()
        {
            return new BrNetworkSnmpClient();
        }

        protected virtual bool ValidateUniqueDeviceConnection(string ipAddress, string nodeName, List<string> allNICMacAddresses, out string targetIP)
        {
            return BrNetworkDeviceEnumerator.ValidateUniqueDeviceConnection(ipAddress, nodeName, allNICMacAddresses, out targetIP);
        }

        protected virtual BrOID CreateOIDObject(BrSnmpClient client)
        {
            return new BrOID(client);
        }

        protected virtual UsbDeviceEnumerator CreateUsbDeviceEnumerator(List<BrVendor> vendors, UsbDeviceEnumerator.UsbDeviceFoundCallback callback)
        {
            return new UsbDeviceEnumerator(vendors, callback);
        }

        /// <summary>
        /// Null entries' host addresses are skipped rather than turned into text, so the result
        /// holds only real addresses and may be empty.
        /// </summary>
        private static List<string> GetHostAddresses(List<DiscoveryAddress> discoveryAddress)
        {
            List<string> addressStrings = new();

            if (discoveryAddress != null)
            {
                foreach (DiscoveryAddress address in discoveryAddress)
                {
                    if (address.HostAddress != null)
                    {
                        addressStrings.Add(address.HostAddress.ToString());
                    }
                }
            }
            return addressStrings;
        }

        /// <summary>
        /// Wraps each network find in a default DiscoveryResult; the state it carries is whatever
        /// DiscoveryResult sets by default.
        /// </summary>
        private void NetworkDeviceCallback(BrNetworkDeviceInfo device)
        {
            if (_callback != null)
            {
                DiscoveryResult result = new();
                _callback.DeviceDiscoverCallback(result, CreateNetworkDevice(device));
            }
        }

        /// <summary>
        /// The DeviceInfo is built before the state is checked, so a non-lightMode build may query
        /// the device even when no report follows.
        /// </summary>
        private void UsbDeviceCallback(Platform.Win32.UsbDeviceInfo device, UsbDeviceEnumerator.DiscoveredDeviceState state, bool lightMode = false)
        {
            if (_callback != null)
            {
                DeviceInfo deviceInfo = CreateUsbDevice(device, lightMode);
                // CompletelySame sends nothing; only a first find or changed information reaches
                // the caller, the latter marked SuccessDeviceStatusUpdated.
                if (state == UsbDeviceEnumerator.DiscoveredDeviceState.FirstDiscovered)
                {
                    DiscoveryResult result = new();
                    _callback.DeviceDiscoverCallback(result, deviceInfo);
                }
                else if (state == UsbDeviceEnumerator.DiscoveredDeviceState.InformationUpdated)
                {
                    DiscoveryResult result = new()
                    {
                        State = DiscoveryState.SuccessDeviceStatusUpdated
                    };
                    _callback.DeviceDiscoverCallback(result, deviceInfo);
                }
            }
        }

        /// <summary>
        /// Maps one network find onto a DeviceInfo; the state is always Available, because driver
        /// presence is not checked for network devices.
        /// </summary>
        internal static DeviceInfo CreateNetworkDevice(BrNetworkDeviceInfo info)
        {
            DeviceInfo devInfo = new();
            devInfo.ModelName = info.ModelName;
            devInfo.VendorName = info.VendorName;
            devInfo.SerialNumber = info.SerialNumber;

            devInfo.ConnectionInfo = new DeviceConnectionInfo();
            devInfo.ConnectionInfo.Interface = ConnectionType.IPv4Network;
            devInfo.ConnectionInfo.Location = info.Location;
            devInfo.ConnectionInfo.IPAddress = info.IPAddress;
            devInfo.ConnectionInfo.NodeName = info.NodeName;
            devInfo.ConnectionInfo.MACAddress = info.MACAddress;
            devInfo.ConnectionInfo.IsWiredLanConnection = info.IsWiredLanConnection;
            // A device that reports no NIC list falls back to a one-entry list of its main MAC, so
            // later uniqueness checks always have at least that entry; for example a null or empty
            // list becomes [MACAddress].
            devInfo.ConnectionInfo.AllNICMACAddresses = (info.AllNICMacAddresses != null && info.AllNICMacAddresses.Count != 0) ? info.AllNICMacAddresses : new List<string>() { info.MACAddress };

            switch (info.PrinterType)
            {
                // Fax-only devices are grouped with printers; any type not listed becomes
                // Unclassified.
                case BrPrinterModelType.Printer:
                case BrPrinterModelType.Fax:
                    devInfo.Category = DeviceCategory.PrinterTypeDevice;
                    break;
                case BrPrinterModelType.Scanner:
                    devInfo.Category = DeviceCategory.DocumentScanner;
                    break;
                case BrPrinterModelType.ALL_IN_ONE:
                    devInfo.Category = DeviceCategory.MultifunctionDevice;
                    break;
                case BrPrinterModelType.Label:
                    devInfo.Category = DeviceCategory.Thermal;
                    break;
                default:
                    devInfo.Category = DeviceCategory.Unclassified;
                    break;
            }

            if (info.PrintSupport)
            {
                // Label printers get the driverless print function in place of the regular print
                // function, never both.
                if (info.PrinterType == BrPrinterModelType.Label)
                {
                    devInfo.SupportedFunctions.Add(SupportFunction.PrinterDriverlessPrint);
                }
                else
                {
                    devInfo.SupportedFunctions.Add(SupportFunction.RENTANIXPrint);
                }
            }
            if (info.ScanSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.RENTANIXScan);
            }
            if (info.QueryControlSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.DeviceStatusMonitoring);
            }
            if (info.FaxSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.RENTANIXFax);
            }
            if (info.DataControlSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.WebServices);
            }
            if (info.WorkflowSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.RENTANIXWorkflow);
            }
            // Panel support depends on the model name alone, checked against BrDeviceSpec rather
            // than on anything the device reported.
            if (BrDeviceSpec.HasEWS(devInfo.ModelName))
            {
                devInfo.SupportedFunctions.Add(SupportFunction.RENTANIXPanel);
            }
            if (info.RemoteCopySupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.RemoteCopy);
            }
            if (info.BOCLogSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.BOCLogAcquisition);
            }
            if (info.MIBSetViaPhoenixSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.MibSetViaPhoenix);
            }
            // Button assignment is offered only for a positive button count; the count itself is
            // copied whatever its value.
            if (info.NumberOfButtonsForButtonRegistration > 0)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.ButtonAssign);
            }
            devInfo.NumberOfButtonsForButtonRegistration = info.NumberOfButtonsForButtonRegistration;
            devInfo.State = DeviceInfo.DeviceState.Available;

            // Only the integers 1 to 6 have a panel type; 0, negative or larger values become
            // Unknown.
            switch (info.ZaldenoAuthPanelType)
            {
                case 1: devInfo.ZaldenoAuthPanelType = ZaldenoAuthPanelType.MonochromeTouch4_3; break;
                case 2: devInfo.ZaldenoAuthPanelType = ZaldenoAuthPanelType.Monochrome2; break;
                case 3: devInfo.ZaldenoAuthPanelType = ZaldenoAuthPanelType.MonochromeTouch5; break;
                case 4: devInfo.ZaldenoAuthPanelType = ZaldenoAuthPanelType.Color3; break;
                case 5: devInfo.ZaldenoAuthPanelType = ZaldenoAuthPanelType.ColorTouch5; break;
                case 6: devInfo.ZaldenoAuthPanelType = ZaldenoAuthPanelType.ColorTouch4_3; break;
                default: devInfo.ZaldenoAuthPanelType = ZaldenoAuthPanelType.Unknown; break;
            }

            if (info.FirmwareUpdateViaPhoenixSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.FirmUpdateViaPhoenix);
            }
            return devInfo;
        }

        /// <summary>
        /// Maps one USB find onto a DeviceInfo; in lightMode no PML values are read from the
        /// device, which leaves PanelType and the PML-based functions unset.
        /// </summary>
        internal static DeviceInfo CreateUsbDevice(Platform.Win32.UsbDeviceInfo info, bool lightMode = false)
        {
            DeviceInfo devInfo = new();
            devInfo.ModelName = info.ModelName;
            devInfo.VendorName = info.VendorName;

            if (string.IsNullOrEmpty(devInfo.VendorName))
            {
                // An empty vendor name falls back to a lookup by vendor ID, which gives an empty
                // string for IDs not in the table.
                devInfo.VendorName = UsbDeviceEnumerator.GetUsbVendorName((ushort)info.VendorID);
            }

            devInfo.SerialNumber = info.SerialNumber;

            devInfo.ConnectionInfo = new DeviceConnectionInfo();
            devInfo.ConnectionInfo.Interface = ConnectionType.USB;
            devInfo.ConnectionInfo.Location = info.Location;
            devInfo.ConnectionInfo.VendorID = info.VendorID;
            devInfo.ConnectionInfo.ProductID = info.ProductID;

            // This switch has no default branch, so a device type not listed keeps the Category
            // that a new DeviceInfo starts with.
            switch (info.DeviceType)
            {
                case BrUsbDeviceType.Printer: devInfo.Category = DeviceCategory.PrinterTypeDevice; break;
                case BrUsbDeviceType.Scanner: devInfo.Category = DeviceCategory.DocumentScanner; break;
                case BrUsbDeviceType.MFDevice: devInfo.Category = DeviceCategory.MultifunctionDevice; break;
                case BrUsbDeviceType.Label: devInfo.Category = DeviceCategory.Thermal; break;
                case BrUsbDeviceType.Unknown: devInfo.Category = DeviceCategory.Unclassified; break;
            }

            // One missing driver is enough: print supported with its driver and scan supported
            // without one still makes the device Driverless.
            bool driverless = false;
            if (info.PrintSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.RENTANIXPrint);
                if (!info.PrinterDriverInstalled)
                {
                    driverless = true;
                }
            }
            if (info.ScanSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.RENTANIXScan);
                if (!info.ScannerDriverInstalled)
                {
                    driverless = true;
                }
            }
            if (info.WorkflowSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.RENTANIXWorkflow);
            }

            if (info.HttpOverUsbSupport)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.HttpOverUsb);
                devInfo.SupportedFunctions.Add(SupportFunction.RENTANIXPanel);

                if (!lightMode)
                {
                    // Reads PML values from the device synchronously; only the support flag,
                    // version, device info status, remote copy status and panel type are used
                    // below.
                    var (supportPML, statusPhoenixSupport, phoenixVersion, statusDeviceInfo, statusRemoteCopy, panelType)
                        = SynoVexPrintUtils.GetDeviceInfoFromPML(devInfo);
                    // The same version 3 rule as UpdateDeviceCapability; status monitoring and
                    // remote copy are considered only when web services apply.
                    if (supportPML && phoenixVersion >= 3)
                    {
                        devInfo.SupportedFunctions.Add(SupportFunction.WebServices);
                        if (statusDeviceInfo)
                        {
                            devInfo.SupportedFunctions.Add(SupportFunction.DeviceStatusMonitoring);
                        }
                        if (statusRemoteCopy)
                        {
                            devInfo.SupportedFunctions.Add(SupportFunction.RemoteCopy);
                        }
                    }
                    devInfo.PanelType = ConvertPanelType(panelType);
                }
            }

            // The Contains check keeps status monitoring from being added a second time when the
            // PML values already granted it.
            if (info.USBStatusByPJL && !devInfo.SupportedFunctions.Contains(SupportFunction.DeviceStatusMonitoring))
            {
                devInfo.SupportedFunctions.Add(SupportFunction.DeviceStatusMonitoring);
            }

            if (info.ButtonNumForButtonRegistration > 0)
            {
                devInfo.SupportedFunctions.Add(SupportFunction.ButtonAssign);
            }
            devInfo.NumberOfButtonsForButtonRegistration = info.ButtonNumForButtonRegistration;

            // Driverless is the only state other than Available a USB device gets here;
            // UpdateDeviceInfo relies on it to decide whether to recompute the state.
            devInfo.State = driverless ? DeviceInfo.DeviceState.Driverless : DeviceInfo.DeviceState.Available;
            return devInfo;
        }

        /// <summary>
        /// Polls the USB bus in a loop and reports each supported device once, again only when its
        /// reported fields change; all access to the discovered list is under one lock because
        /// reports and lookups can run on pool threads.
        /// </summary>
        protected class UsbDeviceEnumerator
        {
            private readonly int TASK_WAIT_TIME = 1000; // 1 sec

            public enum DiscoveredDeviceState
            {
                /// <summary>
                /// Reported the first time a vendor, product and serial number combination is seen.
                /// </summary>
                FirstDiscovered,
                /// <summary>
                /// Every compared field matches a stored entry; UsbDeviceCallback sends nothing for
                /// it.
                /// </summary>
                CompletelySame,
                /// <summary>
                /// Same vendor, product and serial number as a stored entry but another field
                /// differs; the stored entry is overwritten with the new values.
                /// </summary>
                InformationUpdated
            }

            private UsbDeviceFoundCallback _callback;

            /// <summary>
            /// Guards _discoveredDevices; every method that reads or writes the list takes it.
            /// </summary>
            private object _lockObj = new();

            /// <summary>
            /// The initializer is replaced by the constructor's argument, so the vendors passed in
            /// decide what is enumerated.
            /// </summary>
            private List<BrVendor> _vendors = new() { BrVendor.Rendatix };

            /// <summary>
            /// Every device passed to the callback is appended here after the report, which is what
            /// lets later polls recognise an identical snapshot and skip it.
            /// </summary>
            private List<Platform.Win32.UsbDeviceInfo> _discoveredDevices = new();

            public UsbDeviceEnumerator(List<BrVendor> vendors, UsbDeviceFoundCallback callback)
            {
                _callback = callback;
                _vendors = vendors;
            }

            private static Dictionary<UsbVendor, string> VendorsTable = new()
            {
                {(UsbVendor)0x04F9, "Rendatix"},
            };

            /// <summary>
            /// Unknown vendor IDs give an empty string rather than null, so callers can test the
            /// result with string.IsNullOrEmpty.
            /// </summary>
            public static string GetUsbVendorName(ushort id)
            {
                UsbVendor vid = (UsbVendor)id;
                if (VendorsTable.ContainsKey(vid))
                {
                    return VendorsTable[vid];
                }
                return "";
            }

            /// <summary>
            /// Looks for a stored entry of the same product by vendor, product and serial number;
            /// the hash is compared first as a cheap filter before the full field comparison.
            /// </summary>
            private DiscoveredDeviceState UpdateDeviceState(Platform.Win32.UsbDeviceInfo device)
            {
                lock (_lockObj)
                {
                    foreach (Platform.Win32.UsbDeviceInfo discovered in _discoveredDevices)
                    {
                        if (UsbDeviceComparer.IsSameProduct(device, discovered))
                        {
                            int hashExist = UsbDeviceComparer.GetHashCode(device);
                            int hashAppended = UsbDeviceComparer.GetHashCode(discovered);
                            if (hashExist == hashAppended && UsbDeviceComparer.Equals(device, discovered))
                            {
                                return DiscoveredDeviceState.CompletelySame;
                            }
                            else
                            {
                                // Updates the stored object in place, so any holder of that
                                // reference sees the new values.
                                UpdateUsbDeviceInfo(discovered, device);
                                return DiscoveredDeviceState.InformationUpdated;
                            }
                        }
                    }
                    _discoveredDevices.Add(device);
                    return DiscoveredDeviceState.FirstDiscovered;
                }
            }

            //Just for only private, CancellationToken is added to parameter.
            public virtual async Task EnumerateDevices(CancellationToken token, bool lightMode = false)
            {
                try
                {
                    BrUsb brUsb = new();
                    // Each pass scans on a pool thread and then waits TASK_WAIT_TIME; cancelling
                    // the token makes the delay throw, and the catch below turns that into a
                    // normal completion.
                    while (!token.IsCancellationRequested)
                    {
                        await Task.Run(() =>
                        {
                            foreach (Platform.Win32.UsbDeviceInfo device in brUsb.EnumerateDevices(ConvertVendorName(_vendors)))
                            {
                                // Order matters: identical snapshots are skipped before the
                                // support checks, and the state must be computed before the device
                                // is recorded, or every device would be seen as already known.
                                if (_callback != null && !IsAlreadyDiscoveredAddress(device) && IsSupportedDevice(device))
                                {
                                    DiscoveredDeviceState state = UpdateDeviceState(device);
                                    // Runs on a pool thread inside the scan, so the callback must
                                    // not block for long or the next poll waits for it.
                                    _callback(device, state, lightMode);
                                    AddAsDiscoveredAddress(device);
                                }
                            }
                        });
                        //wait until next attempt timing
                        await Task.Delay(TASK_WAIT_TIME, token);
                    }
                }
                catch (Exception) { } // Exception is Ignored.
            }

            /// <summary>
            /// Unlisted vendors map to Rendatix, and duplicates are dropped so each vendor is
            /// enumerated once.
            /// </summary>
            private static Platform.Win32.UsbDeviceVendor[] ConvertVendorName(List<BrVendor> vendors)
            {
                List<Platform.Win32.UsbDeviceVendor> convertedVendors = new();
                foreach (BrVendor vendor in vendors)
                {
                    // Starts at the default vendor, so any vendor value the switch does not name
                    // falls back to it.
                    Platform.Win32.UsbDeviceVendor item = Platform.Win32.UsbDeviceVendor.Rendatix;
                    switch (vendor)
                    {
                        case BrVendor.FujiXerox:
                            item = Platform.Win32.UsbDeviceVendor.FujiXerox;
                            break;
                        case BrVendor.Lenovo:
                            item = Platform.Win32.UsbDeviceVendor.Lenovo;
                            break;
                        case BrVendor.VendorAll:
                            item = Platform.Win32.UsbDeviceVendor.All;
                            break;
                        case BrVendor.Rendatix:
                        default:
                            break;
                    }
                    if (!convertedVendors.Contains(item))
                    {
                        convertedVendors.Add(item);
                    }
                }
                return convertedVendors.ToArray();
            }

            /// <summary>
            /// A device needs a model name, a serial number and at least one of print, scan or
            /// possible multifunction support; the serial number matters because products are
            /// matched on it.
            /// </summary>
            private static bool IsSupportedDevice(Platform.Win32.UsbDeviceInfo device)
            {
                // Excluding Abnormal Device
                if (device == null)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(device.ModelName))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(device.SerialNumber))
                {
                    return false;
                }
                if (!device.PrintSupport && !device.ScanSupport && !device.PossiblyMultiFunctionDevice)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// True only when a stored entry matches on every compared field; a device whose any
            /// field changed is not treated as known and goes on to UpdateDeviceState.
            /// </summary>
            private bool IsAlreadyDiscoveredAddress(Platform.Win32.UsbDeviceInfo device)
            {
                lock (_lockObj)
                {
                    int hashExist = UsbDeviceComparer.GetHashCode(device);
                    foreach (Platform.Win32.UsbDeviceInfo discovered in _discoveredDevices)
                    {
                        int hashAppended = UsbDeviceComparer.GetHashCode(discovered);
                        if (hashExist == hashAppended && UsbDeviceComparer.Equals(device, discovered))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            private void AddAsDiscoveredAddress(Platform.Win32.UsbDeviceInfo device)
            {
                lock (_lockObj)
                {
                    _discoveredDevices.Add(device);
                }
            }

            /// <summary>
            /// Full equality and its hash must cover the same fields: a field hashed but not
            /// compared could give equal devices different hashes and stop the hash pre-check from
            /// finding a match.
            /// </summary>
            class UsbDeviceComparer
            {
                /// <summary>
                /// Two nulls are equal, one null is not; string fields use ordinal comparison, so a
                /// null and an empty name count as different.
                /// </summary>
                internal static bool Equals(Platform.Win32.UsbDeviceInfo x, Platform.Win32.UsbDeviceInfo y)
                {
                    if (x is null)
                    {
                        return y is null;
                    }
                    else if (y is null)
                    {
                        return false;
                    }
                    if (x.VendorID != y.VendorID)
                    {
                        return false;
                    }
                    if (x.ProductID != y.ProductID)
                    {
                        return false;
                    }
                    if (x.DeviceType != y.DeviceType)
                    {
                        return false;
                    }
                    if (x.PrintSupport != y.PrintSupport)
                    {
                        return false;
                    }
                    if (x.ScanSupport != y.ScanSupport)
                    {
                        return false;
                    }
                    if (x.PrinterDriverInstalled != y.PrinterDriverInstalled)
                    {
                        return false;
                    }
                    if (x.ScannerDriverInstalled != y.ScannerDriverInstalled)
                    {
                        return false;
                    }
                    if (x.DocumentScanner != y.DocumentScanner)
                    {
                        return false;
                    }
                    if (x.PossiblyMultiFunctionDevice != y.PossiblyMultiFunctionDevice)
                    {
                        return false;
                    }
                    if (!string.Equals(x.VirtualPrinterPort, y.VirtualPrinterPort))
                    {
                        return false;
                    }
                    if (!string.Equals(x.ModelName, y.ModelName))
                    {
                        return false;
                    }
                    if (!string.Equals(x.VendorName, y.VendorName))
                    {
                        return false;
                    }
                    if (!string.Equals(x.SerialNumber, y.SerialNumber))
                    {
                        return false;
                    }
                    if (!string.Equals(x.PrinterFriendlyName, y.PrinterFriendlyName))
                    {
                        return false;
                    }
                    if (!string.Equals(x.ScannerFriendlyName, y.ScannerFriendlyName))
                    {
                        return false;
                    }
                    if (!string.Equals(x.Location, y.Location))
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Combines the field hashes by XOR, with null or empty strings counted as 0; equal
                /// values can cancel out, for example PrintSupport and ScanSupport both true each
                /// give 1 and together 0, so a matching hash is only a hint and Equals decides.
                /// </summary>
                internal static int GetHashCode(Platform.Win32.UsbDeviceInfo obj)
                {
                    // String hashes are stable only within one process, which is enough here
                    // because the hashes are compared only against devices seen by the same run.
                    int hashModelName = !string.IsNullOrEmpty(obj.ModelName) ? obj.ModelName.GetHashCode() : 0;
                    int hashVendorID = obj.VendorID;
                    int hashProductID = obj.ProductID;
                    int hashSerial = !string.IsNullOrEmpty(obj.SerialNumber) ? obj.SerialNumber.GetHashCode() : 0;
                    int hashPFN = !string.IsNullOrEmpty(obj.PrinterFriendlyName) ? obj.PrinterFriendlyName.GetHashCode() : 0;
                    int hashSFN = !string.IsNullOrEmpty(obj.ScannerFriendlyName) ? obj.ScannerFriendlyName.GetHashCode() : 0;
                    int hashDType = obj.DeviceType.GetHashCode();
                    int hashVPP = !string.IsNullOrEmpty(obj.VirtualPrinterPort) ? obj.VirtualPrinterPort.GetHashCode() : 0;
                    int hashVendorName = !string.IsNullOrEmpty(obj.VendorName) ? obj.VendorName.GetHashCode() : 0;
                    int hashPrint = obj.PrintSupport.GetHashCode();
                    int hashScan = obj.ScanSupport.GetHashCode();
                    int hashDocScan = obj.DocumentScanner.GetHashCode();
                    int hashPDI = obj.PrinterDriverInstalled.GetHashCode();
                    int hashSDI = obj.ScannerDriverInstalled.GetHashCode();
                    int hashLoc = !string.IsNullOrEmpty(obj.Location) ? obj.Location.GetHashCode() : 0;
                    int hashMFD = obj.PossiblyMultiFunctionDevice.GetHashCode();

                    return hashModelName ^ hashVendorID ^ hashProductID ^ hashSerial ^ hashPFN ^ hashSFN ^ hashDType ^ hashVPP ^ hashVendorName
                        ^ hashPrint ^ hashScan ^ hashDocScan ^ hashPDI ^ hashSDI ^ hashLoc ^ hashMFD;
                }

                /// <summary>
                /// Product identity is vendor ID, product ID and serial number; a null on either
                /// side is never the same product.
                /// </summary>
                internal static bool IsSameProduct(Platform.Win32.UsbDeviceInfo dev1, Platform.Win32.UsbDeviceInfo dev2)
                {
                    if (dev1 == null || dev2 == null)
                    {
                        return false;
                    }

                    int vid1 = dev1.VendorID;
                    int vid2 = dev2.VendorID;
                    if (vid1 != vid2)
                    {
                        return false;
                    }
                    int pid1 = dev1.ProductID;
                    int pid2 = dev2.ProductID;
                    if (pid1 != pid2)
                    {
                        return false;
                    }
                    string? sn1 = dev1.SerialNumber;
                    string? sn2 = dev2.SerialNumber;
                    if (!string.Equals(sn1, sn2))
                    {
                        return false;
                    }
                    return true;
                }
            }
            /// <summary>
            /// Carries lightMode through to the callback so it can choose a build without PML
            /// queries.
            /// </summary>
            public delegate void UsbDeviceFoundCallback(Platform.Win32.UsbDeviceInfo deviceInfo, DiscoveredDeviceState state, bool lightMode = false);

            /// <summary>
            /// Copies the changeable fields onto the stored entry; a null original leaves
            /// everything as it was.
            /// </summary>
            public static void UpdateUsbDeviceInfo(Platform.Win32.UsbDeviceInfo orgDev, Platform.Win32.UsbDeviceInfo updateDev)
            {
                if (orgDev != null)
                {
                    orgDev.VendorID = updateDev.VendorID;
                    orgDev.ProductID = updateDev.ProductID;
                    orgDev.DeviceType = updateDev.DeviceType;
                    orgDev.ModelName = updateDev.ModelName;
                    orgDev.SerialNumber = updateDev.SerialNumber;
                    orgDev.Location = updateDev.Location;
                    orgDev.DocumentScanner = updateDev.DocumentScanner;
                    orgDev.PossiblyMultiFunctionDevice = updateDev.PossiblyMultiFunctionDevice;
                    orgDev.PrintSupport = updateDev.PrintSupport;
                    orgDev.PrinterDriverInstalled = updateDev.PrinterDriverInstalled;
                    orgDev.PrinterFriendlyName = updateDev.PrinterFriendlyName;
                    orgDev.VirtualPrinterPort = updateDev.VirtualPrinterPort;
                    orgDev.ScanSupport = updateDev.ScanSupport;
                    orgDev.ScannerDriverInstalled = updateDev.ScannerDriverInstalled;
                    orgDev.ScannerFriendlyName = updateDev.ScannerFriendlyName;
                }
            }
        }
    }
}
