/*
 * Finds devices on the local network by sending SNMP get requests over UDP and turning each valid
 * reply into a BrNetworkDeviceInfo that is passed to a callback. EnumerateDevices starts one task
 * per usable local address. Each task binds a socket to its address and repeatedly sends a fixed
 * request to each search target, then reads replies. Each new responder is then queried one at a
 * time through ComplementNetworkDeviceInfo for many more MIB values before the callback runs. The
 * static Validate methods check that a known device still answers at an address. They try its node
 * name first, then its last IP, and then a short discovery run that matches MAC addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.Common.Device;
using Norvirex.Common.DeviceControl;
using static Norvirex.Common.DeviceControl.BrOID;
using Norvirex.Common.Util;
using Norvirex.Connection;
using Norvirex.IO;

namespace Norvirex.Connection.Network
{
    /// <summary>
    /// Each instance runs discovery for one set of search addresses and one callback; the static
    /// members need no instance, except FindMatchingDeviceWithSpecifiedMACAddresses, which builds
    /// its own.
    /// </summary>
    public class BrNetworkDeviceEnumerator
    {
        // Const
        private const int PORT_SNMP = 161;

        /// <summary>
        /// Serves two purposes: the pause in milliseconds after each search target in a sweep, and
        /// the wait value passed to every EvaluateOIDs call.
        /// </summary>
        private const int TASK_WAIT_TIME = 1000;

        /// <summary>
        /// Default for _receive_wait_time, applied as each socket's receive timeout option.
        /// </summary>
        private const int RECEIVE_WAIT_TIME = 10000;

        /// <summary>
        /// Post-incremented each time a request packet is built, starting at 0, and shared by all
        /// per-address tasks of the instance.
        /// </summary>
        private int _requestID;

        // Variables
        private BrNetworkDeviceFoundCallback _callback;

        /// <summary>
        /// Addresses already passed to the callback; replies from them are skipped before parsing,
        /// and the list is only touched under _lockObj.
        /// </summary>
        private List<string> _discoveredAddresses;

        /// <summary>
        /// Parsed targets from the constructor; holds at least one broadcast entry when no usable
        /// address was given.
        /// </summary>
        private List<BrIPAddress> _searchAddresses;

        /// <summary>
        /// True when the caller passed a non-empty list, even if no entry parsed; every socket then
        /// sends to _searchAddresses unchanged instead of deriving targets from its bound address.
        /// </summary>
        private readonly bool IsThereSpecifiedSearchAddress;

        /// <summary>
        /// The following query objects are created once and reused for every device, so their
        /// evaluated state always belongs to the most recent query.
        /// </summary>
        private OID_PrintEngineType _oidPrintEngineType = new OID_PrintEngineType();

        private OID_ScanSupport _oidScanSupport = new OID_ScanSupport();

        private OID_FaxSupport _oidFaxSupport = new OID_FaxSupport();

        private OID_PhoenixSupport _oidPhoenixSupport = new OID_PhoenixSupport();

        private OID_PhoenixVersion _oidPhoenixVersion = new OID_PhoenixVersion();

        private OID_PhoenixCapabilityType _oidPhoenixCapabilityType = new OID_PhoenixCapabilityType();

        private OID_PhoenixCapabilityStatus _oidPhoenixCapabilityStatus = new OID_PhoenixCapabilityStatus();

        private OID_NodeName _oidNodeName = new OID_NodeName();

        private OID_Location _oidLocation = new OID_Location();

        private OID_VendorName _oidVendorName = new OID_VendorName();

        private OID_LanMac _oidLanMac = new OID_LanMac();

        private OID_WlanMac _oidWlanMac = new OID_WlanMac();

        private OID_WidiMac _oidWidiMac = new OID_WidiMac();

        private OID_DeviceID _oidDeviceID = new OID_DeviceID();

        private OID_PCAppWorkflowSupport _oidWorkflowSupport = new OID_PCAppWorkflowSupport();

        private OID_BOCSupport _oidBOCSupport = new OID_BOCSupport();

        private OID_BrMultiIfActiveIf _oidBrMultiIfActiveIf = new OID_BrMultiIfActiveIf();

        private OID_ButtonRegistrationSupport _oidButtonRegistrationSupport = new OID_ButtonRegistrationSupport();

        private OID_BrZaldenoAuthPanelType _oidBrZaldenoAuthPanelType = new OID_BrZaldenoAuthPanelType();

        private OID_SupportIPS _oidSupportIPS = new OID_SupportIPS();

        /// <summary>
        /// Instance copy of the receive timeout; FindMatchingDeviceWithSpecifiedMACAddresses sets
        /// it on its own instance before enumeration starts.
        /// </summary>
        private int _receive_wait_time = RECEIVE_WAIT_TIME;

        /// <summary>
        /// Guards _discoveredAddresses, which the per-address tasks read and the query step writes.
        /// </summary>
        private object _lockObj = new object();

        /// <summary>
        /// Held for the whole of ComplementNetworkDeviceInfo, including the callback.
        /// </summary>
        private readonly object _queryLock = new object();

        public BrNetworkDeviceEnumerator(List<string> searchAddresses, BrNetworkDeviceFoundCallback callback, bool alwaysIncludeBroadcast = false)
        {
            // Parsing runs before the flag below is set, and the two use the same raw list; a list
            // of only unparsable entries yields broadcast targets while the flag is still true.
            this._searchAddresses = this.ParseIPAddresses(searchAddresses, alwaysIncludeBroadcast);
            // A null list makes Any() yield null, which GetValueOrDefault turns into false.
            IsThereSpecifiedSearchAddress = (searchAddresses?.Any()).GetValueOrDefault();
            this._callback = callback;
            this._discoveredAddresses = new List<string>();
        }

        private bool IsAlreadyDiscoveredAddress(string ipAddress)
        {
            lock (this._lockObj)
            {
                return this._discoveredAddresses.Contains(ipAddress);
            }
        }

        private void AddAsDiscoveredAddress(string ipAddress)
        {
            lock (this._lockObj)
            {
                this._discoveredAddresses.Add(ipAddress);
            }
        }

        private List<BrIPAddress> ParseIPAddresses(List<string> addresses, bool includeBroadcast)
        {
            List<BrIPAddress> ipAddressList = new List<BrIPAddress>();
            if (addresses != null)
            {
                foreach (string address in addresses)
                {
                    BrIPAddress ipAddress;
                    if (BrIPAddress.TryParse(address, out ipAddress))
                    {
                        // Excluding these means the limited broadcast can enter the list only
                        // through the fallback below.
                        if (BrIPAddress.LimitedBroadcast.Equals(ipAddress) == false && BrIPAddress.Any.Equals(ipAddress) == false)
                        {
                            ipAddressList.Add(ipAddress);
                        }                        
                    }
                }
            }

            // Both operands are plain bools, so the single bar gives the same result as a logical
            // OR.
            if (ipAddressList.Count < 1 | includeBroadcast)
            {
                BrIPAddress[] broadcastAddresses = BrIPAddress.BroadcastAddresses;
                // The interface broadcast list wins; the limited broadcast is used only when that
                // list is null or empty.
                if (broadcastAddresses != null && broadcastAddresses.Length > 0)
                {
                    ipAddressList.AddRange(broadcastAddresses);
                }
                else
                {
                    ipAddressList.Add(BrIPAddress.LimitedBroadcast);
                }
            }

            return ipAddressList;
        }

        /// <summary>
        /// Completes only after every per-address task has ended, which in practice needs the token
        /// to be cancelled. Each task loops through its targets and replies until then. Exceptions,
        /// cancellation included, are swallowed, so the returned task never faults.
        /// </summary>
        public virtual async Task EnumerateDevices(CancellationToken token)
        {
            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.MethodTrace, RENTANIXLogger.LogEvent.Start, $"In BrNetworkDeviceEnumerator EnumerateDevices Start : search address count {_searchAddresses.Count}", new object[] { _searchAddresses });

            try
            {
                List<Task> tasks = new List<Task>();

                // Local addresses decide how many sockets and tasks run; with no usable address,
                // WhenAll gets an empty list and the method returns at once.
                var localAddrs = CreateDns().GetLocalHostAddresses();
                foreach (BrIPAddress localaddr in localAddrs)
                {
                    // Loopback and non-internetwork addresses get no socket.
                    if (localaddr.IsInternetwork && !localaddr.IsLoopback)
                    {
                        var t = Task.Run(async () =>
                        {
                            using (var socket = CreateUdpSocket())
                            {
                                // Closing the socket on cancellation is what breaks a blocked
                                // ReceiveFrom; errors from shutting down an already disposed
                                // socket are ignored.
                                token.Register(() =>
                                {
                                    try
                                    {
                                        if (socket != null)
                                        {
                                            socket.Shutdown(BrConnectionDirection.Both);
                                            socket.Dispose();
                                        }
                                    }
                                    catch { };
                                });

                                // The inner receive loop ends only through cancellation, a return
                                // or an exception caught below. If ReceiveFrom throws when this
                                // timeout expires, that is how a task moves on to its next search
                                // target.
                                socket.SetSocketOption(BrSocketOptionLevel.Socket, BrSocketOptionName.ReceiveTimeout, _receive_wait_time);
                                socket.SetSocketOption(BrSocketOptionLevel.IP, BrSocketOptionName.IpTimeToLive, 128);
                                // Broadcast permission lets SendTo target the broadcast entries in
                                // the search list.
                                socket.SetSocketOption(BrSocketOptionLevel.Socket, BrSocketOptionName.Broadcast, 1);
                                // Binding to this local address makes it the source of the
                                // requests, so replies to them come back to this socket.
                                socket.Bind(localaddr.ToString());

                                List<BrIPAddress> searchAddressForBoundAddress = IsThereSpecifiedSearchAddress ? _searchAddresses : GetSearchAddressForBoundAddress(localaddr, _searchAddresses);

                                // The same five MIBs are sent in every request from this task; of
                                // them, only model name, serial number and interface MAC are read
                                // from replies.
                                BrMIB mibSerialNumber = new OID_SerialNumber().Mib;
                                BrMIB mibVendorID = new OID_VendorID().Mib;
                                BrMIB mibStatusDisplay = new OID_StatusDisplay().Mib;
                                BrMIB mibInterfaceMacAddress = new OID_InterfaceMacAddress().Mib;
                                BrMIB mibModelName = new OID_ModelName().Mib;

                                var baseMibs = new List<BrMIB>()
                                {
                                    mibSerialNumber,
                                    mibVendorID,
                                    mibStatusDisplay,
                                    mibInterfaceMacAddress,
                                    mibModelName
                                };

                                // Each pass of this loop is one sweep over all targets, repeated
                                // until cancellation.
                                while (!token.IsCancellationRequested)
                                {
                                    foreach (BrIPAddress address in searchAddressForBoundAddress)
                                    {
                                        try
                                        {
                                            var snmp = new BrSnmpPacket(this._requestID++, baseMibs);
                                            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.MethodTrace, RENTANIXLogger.LogEvent.None, $"In BrNetworkDeviceEnumerator EnumerateDevices  Send broadcast to {address} for {localaddr}]", new object[] { address, socket, localaddr });
                                            // Encodes the request into the bytes sent to port 161
                                            // of the target.
                                            byte[] data = snmp.ReadPacket();
                                            socket.SendTo(data, address.ToString(), PORT_SNMP);

                                            while (!token.IsCancellationRequested)
                                            {
                                                // Placeholder values; ReceiveFrom overwrites both
                                                // through ref with the sender's address and port.
                                                string remote = BrIPAddress.Any.ToString();
                                                int remotePort = 0;

                                                // The buffer size is 1024 For Data To Receive From Other Devices, As The UDP Protocol Is Connectionless And There Is No Provision For Packet Loss.
                                                byte[] buf = new byte[1024];
                                                int recievedDataLenght;
                                                recievedDataLenght = socket.ReceiveFrom(buf, ref remote, ref remotePort);
                                                // A return here ends this local address's whole
                                                // task, not just this reply.
                                                if (recievedDataLenght > 1024)
                                                {
                                                    return;
                                                }

                                                // Retrieves Remote Response Addresses
                                                string discoveredAddress = BrIPAddress.Parse(remote).ToString();

                                                // An address is recorded only after its callback
                                                // ran, so a device that replies again before its
                                                // query finishes is parsed and queried again.
                                                if (!IsAlreadyDiscoveredAddress(discoveredAddress))
                                                {
                                                    // Copying exactly the received length keeps the
                                                    // packet parser from seeing the unused tail of the
                                                    // buffer.
                                                    byte[] data2 = new byte[recievedDataLenght];
                                                    Array.Copy(buf, data2, recievedDataLenght);
                                                    var result = new BrSnmpPacket(data2);
                                                    // Error value 0 is SNMP noError; replies that fail
                                                    // to parse or report any error are dropped.
                                                    if (result.IsValidPacket() && (int)result.GetError() == 0)
                                                    {
                                                        var info = new BrNetworkDeviceInfo();
                                                        info.IPAddress = discoveredAddress;                                                        
                                                        // Matches each returned variable by MIB. Values that
                                                        // are not octet strings are ignored, and the MAC is
                                                        // kept only when it is exactly 6 bytes.
                                                        foreach (var pair in result.GetResults())
                                                        {
                                                            if (mibModelName.Equals(pair.Key))
                                                            {
                                                                if (pair.Value is BrAsn1OctetString x)
                                                                {
                                                                    info.ModelName = x.GetStringValue() ?? "";
                                                                }
                                                            }
                                                            else if (mibSerialNumber.Equals(pair.Key))
                                                            {
                                                                if (pair.Value is BrAsn1OctetString x)
                                                                {
                                                                    info.SerialNumber = x.GetStringValue() ?? "";
                                                                }
                                                            }
                                                            else if (mibInterfaceMacAddress.Equals(pair.Key))
                                                            {
                                                                if (pair.Value is BrAsn1OctetString x)
                                                                {
                                                                    string mac = MakeMACAddressString(x.GetValue());
                                                                    if (!string.IsNullOrEmpty(mac))
                                                                    {
                                                                        info.MACAddress = mac;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // Awaiting means this task reads no further replies
                                                        // until the device query finishes. Because that
                                                        // query also takes _queryLock, devices found through
                                                        // different local addresses are queried one at a
                                                        // time.
                                                        await Task.Run(() =>
                                                        {
                                                            ComplementNetworkDeviceInfo(info);
                                                        });
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Send, receive and parse failures for this target are
                                            // dropped here, so the sweep continues with the delay
                                            // below.
                                            var message = ex.Message;
                                        }

                                        // Sits outside the try, so the OperationCanceledException
                                        // it throws on cancellation ends the task and surfaces
                                        // through WhenAll.
                                        await Task.Delay(TASK_WAIT_TIME, token);
                                    }
                                }
                            }

                        });

                        tasks.Add(t);
                    }
                }

                // Rethrows the first task exception once all tasks end; the catch below absorbs
                // it.
                await Task.WhenAll(tasks);
            }
            catch
            {
                ;
            }
        }

        private static List<BrIPAddress> GetSearchAddressForBoundAddress(BrIPAddress address, List<BrIPAddress> searchAddresses)
        {
            List<BrIPAddress> searchAddressForBoundAddress = new List<BrIPAddress>();
            var m = BrIPAddressUtil.GetDirectedBroadcast(address);
            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.MethodTrace, RENTANIXLogger.LogEvent.None, $"In BrNetworkDeviceEnumeratorEnumerateDevices found expected broadcast address for {address} broadcast to {m} by GetDirectedBroadcast()");
            if (m != null)
            {
                searchAddressForBoundAddress.Add(m);
            }

            // Only reached when GetDirectedBroadcast returned null.
            if (searchAddressForBoundAddress.Count == 0)
            {
                foreach (var sa in searchAddresses.Select(sa => new { sa, searchAddressPartial = sa.ToString().Replace(".255", "") })
                    .Where(a => address.ToString().Contains(a.searchAddressPartial))
                    .Select(a => a.sa))
                {
                    searchAddressForBoundAddress.Add(sa);
                    RENTANIXLogger.Write(RENTANIXLogger.LogLevel.MethodTrace, RENTANIXLogger.LogEvent.None, $"In BrNetworkDeviceEnumeratorEnumerateDevices found expected broadcast address for {address} broadcast to {sa}", new object[] { address, sa });
                }
            }
            searchAddressForBoundAddress.AddRange(searchAddresses); // all search addresses are valid.
            RENTANIXLogger.Write(RENTANIXLogger.LogLevel.MethodTrace, RENTANIXLogger.LogEvent.None, $"In BrNetworkDeviceEnumeratorEnumerateDevices NO broadcast address for {address}", new object[] { address, searchAddresses, searchAddressForBoundAddress });
            return searchAddressForBoundAddress;
        }

        /// <summary>
        /// Queries the device at deviceInfo.IPAddress and copies the values in a fixed order. It
        /// returns without calling back as soon as a required value was not evaluated. Reaching the
        /// end means every checked value was read; only then are the callback and the
        /// discovered-address record reached. Any exception also ends it silently.
        /// </summary>
        private void ComplementNetworkDeviceInfo(BrNetworkDeviceInfo deviceInfo)
        {
            try
            {
                // The client is created, used and disposed while the lock is held.
                lock (_queryLock)
                using (var client = CreateSnmpClient())
                {
                    if (client.Connect(deviceInfo.IPAddress))
                    {
                        // These query objects are shared fields, so calls for different devices
                        // run one at a time under _queryLock.
                        var oids = new List<MIBQueryObject>()
                        {
                            _oidNodeName,
                            _oidLocation,
                            _oidPrintEngineType,
                            _oidScanSupport,
                            _oidFaxSupport,
                            _oidPhoenixSupport,
                            _oidPhoenixVersion,
                            _oidPhoenixCapabilityType,
                            _oidPhoenixCapabilityStatus,
                            _oidDeviceID,
                            _oidLanMac,
                            _oidWlanMac,
                            _oidWidiMac,
                            _oidWorkflowSupport,
                            _oidBOCSupport,
                            _oidBrMultiIfActiveIf,
                            _oidButtonRegistrationSupport,
                            _oidBrZaldenoAuthPanelType,
                            _oidSupportIPS
                        };
                        // Both the client and BrOID come from overridable factory methods, so
                        // subclasses can replace the SNMP layer.
                        BrOID oid = CreateBrOID(client);

                        // All nineteen objects are requested in one call; each object then reports
                        // through IsEvaluated whether it got a value.
                        oid.EvaluateOIDs(oids, TASK_WAIT_TIME, 3);
                        // Without the device ID there is no manufacturer to read, so the device is
                        // not reported.
                        if (_oidDeviceID.IsEvaluated() == false)
                        {
                            return;
                        }

                        string mfgName = _oidDeviceID.GetMFG() ?? "";
                        // An empty or missing manufacturer from the device ID triggers a second
                        // query for the vendor name alone on the same connection.
                        if (string.IsNullOrEmpty(mfgName))
                        {
                            oids = new List<MIBQueryObject>() { _oidVendorName };
                            oid.EvaluateOIDs(oids, TASK_WAIT_TIME, 3);
                            if (_oidVendorName.IsEvaluated() == false)
                            {
                                return;
                            }
                            mfgName = _oidVendorName.GetValue() ?? "";
                        }
                        deviceInfo.VendorName = mfgName;

                        if (_oidNodeName.IsEvaluated() == false)
                        {
                            return;
                        }
                        deviceInfo.NodeName = _oidNodeName.GetValue() ?? "";

                        if (_oidLocation.IsEvaluated() == false)
                        {
                            return;
                        }
                        deviceInfo.Location = _oidLocation.GetValue() ?? "";

                        if (_oidPrintEngineType.IsEvaluated() == false)
                        {
                            return;
                        }
                        // A null engine type gives UNDEFINED and no print support; a value equal
                        // to UNKNOWN also gives no print support.
                        int? printType = _oidPrintEngineType.GetValue();
                        if (printType != null)
                        {
                            deviceInfo.PrinterType = (BrPrinterModelType)printType.Value;
                            deviceInfo.PrintSupport = deviceInfo.PrinterType != BrPrinterModelType.UNKNOWN;
                        }
                        else
                        {
                            deviceInfo.PrinterType = BrPrinterModelType.UNDEFINED;
                            deviceInfo.PrintSupport = false;
                        }

                        if (_oidScanSupport.IsEvaluated() == false)
                            return;
                        deviceInfo.ScanSupport = _oidScanSupport.GetValue() ?? false;

                        if (_oidFaxSupport.IsEvaluated() == false)
                            return;
                        deviceInfo.FaxSupport = _oidFaxSupport.GetValue() ?? false;

                        if ((_oidPhoenixSupport.IsEvaluated() == false) || (_oidPhoenixVersion.IsEvaluated() == false))
                            return;
                        bool phoenixSupport = _oidPhoenixSupport.GetValue() ?? false;
                        // A missing version counts as 0, so data control support needs both the
                        // support flag and a version of 3 or more.
                        bool phoenixAvailability = (_oidPhoenixVersion.GetValue() ?? 0) >= 3;
                        deviceInfo.DataControlSupport = phoenixSupport && phoenixAvailability;

                        // Either array may be null. Pairs are only read when both lengths match,
                        // which includes both being null, where the loop runs zero times. Example:
                        // type [1, 2] and status [1, 0] set only StatusViaHttpSupport, since the
                        // second pair has status 0. Flags are only ever set to true here.
                        int[] type = _oidPhoenixCapabilityType?.GetValue()?.ToArray();
                        int[] status = _oidPhoenixCapabilityStatus?.GetValue()?.ToArray();
                        if (type?.Length == status?.Length)
                        {
                            for (int i = 0; (type != null) && (type.Length > i); i++)
                            {
                                if ((type[i] == 1) && (status[i] == 1))
                                {
                                    deviceInfo.StatusViaHttpSupport = true;
                                }
                                else if ((type[i] == 2) && (status[i] == 1))
                                {
                                    deviceInfo.RemoteCopySupport = true;
                                }
                                else if ((type[i] == 11) && (status[i] == 1))
                                {
                                    deviceInfo.MIBSetViaPhoenixSupport = true;
                                }
                                else if ((type[i] == 6) && (status[i] == 1))
                                {
                                    deviceInfo.FirmwareUpdateViaPhoenixSupport = true;
                                }
                                else if ((type[i] == 5) && (status[i] == 1))
                                {
                                    deviceInfo.PjlViaPhoenixSupport = true;
                                }
                            }
                        }

                        // Set only after every earlier check passed, even though the capability
                        // arrays themselves were not checked for evaluation.
                        deviceInfo.QueryControlSupport = true;

                        // All three MAC queries must have evaluated, but each address is added
                        // only when it formats from exactly 6 bytes, so the list can end up empty.
                        if ((_oidLanMac.IsEvaluated() == false) || (_oidWlanMac.IsEvaluated() == false) || (_oidWidiMac.IsEvaluated() == false))
                            return;

                        deviceInfo.AllNICMacAddresses = new List<string>();
                        string lanMac = MakeMACAddressString(_oidLanMac.GetValue());
                        if (!string.IsNullOrEmpty(lanMac))
                        {
                            deviceInfo.AllNICMacAddresses.Add(lanMac);
                        }
                        string wlanMac = MakeMACAddressString(_oidWlanMac.GetValue());
                        if (!string.IsNullOrEmpty(wlanMac))
                        {
                            deviceInfo.AllNICMacAddresses.Add(wlanMac);
                        }
                        string widiMac = MakeMACAddressString(_oidWidiMac.GetValue());
                        if (!string.IsNullOrEmpty(widiMac))
                        {
                            deviceInfo.AllNICMacAddresses.Add(widiMac);
                        }

                        if (_oidWorkflowSupport.IsEvaluated() == false)
                        {
                            return;
                        }
                        deviceInfo.WorkflowSupport = _oidWorkflowSupport.GetValue() ?? false;

                        if (_oidBOCSupport.IsEvaluated() == false)
                        {
                            return;
                        }
                        // A missing value counts as 0, so the flag is true only for an explicit 1;
                        // the same holds for the wired-LAN flag below.
                        deviceInfo.BOCLogSupport = (_oidBOCSupport.GetValue() ?? 0) == 1;

                        if (_oidBrMultiIfActiveIf.IsEvaluated() == false)
                        {
                            return;
                        }
                        deviceInfo.IsWiredLanConnection = (_oidBrMultiIfActiveIf.GetValue() ?? 0) == 1;

                        if (_oidButtonRegistrationSupport.IsEvaluated() == false)
                        {
                            return;
                        }
                        deviceInfo.NumberOfButtonsForButtonRegistration = _oidButtonRegistrationSupport.GetValue() ?? 0;

                        if (_oidBrZaldenoAuthPanelType.IsEvaluated() == false)
                        {
                            return;
                        }
                        deviceInfo.ZaldenoAuthPanelType = _oidBrZaldenoAuthPanelType.GetValue() ?? 0;

                        if (_oidSupportIPS.IsEvaluated() == false)
                        {
                            return;
                        }
                        // A null value compares unequal to 1, so it gives false.
                        deviceInfo.SupportIPS = _oidSupportIPS.GetValue() == 1;

                        // With no callback the address is never recorded, so the device is queried
                        // again on every reply it sends.
                        if (this._callback != null)
                        {
                            // Runs on a pool thread while _queryLock is held, so every other
                            // device query of this instance waits until it returns.
                            this._callback.Invoke(deviceInfo);
                            // Recording after the callback means a callback that throws leaves the
                            // address unrecorded, and it is queried again on a later reply.
                            AddAsDiscoveredAddress(deviceInfo.IPAddress);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection and query failures end here without a callback.
                var message = ex.Message;
            }
        }

        /// <summary>
        /// Overridable factory for the SNMP client used by ComplementNetworkDeviceInfo.
        /// </summary>
        protected virtual BrSnmpClient CreateSnmpClient()
        {
            return new BrNetworkSnmpClient();
        }

        protected virtual BrOID CreateBrOID(BrSnmpClient client)
        {
            return new BrOID(client);
        }

        /// <summary>
        /// Overridable factory for the socket created once per local address in EnumerateDevices.
        /// </summary>
        protected virtual IBrUdpSocket CreateUdpSocket()
        {
            return Norvirex.Environment.Current.NetworkClientFactory.CreateUdpSocket(BrAddressFamily.InterNetwork, BrSocketType.Dgram, BrProtocolType.Udp);
        }

        /// <summary>
        /// Overridable factory for the resolver that lists local addresses.
        /// </summary>
        protected virtual BrDns CreateDns()
        {
            return Norvirex.Environment.Current.NetworkClientFactory.CreateDns();
        }

        /// <summary>
        /// Looks for a device by node name and MAC addresses and returns its current IP through the
        /// out parameter, which is null on failure. With a node name, it tries each internetwork
        /// address the name resolves to, then the given IP, then a broadcast search by MAC. Without
        /// one, it tries the given IP and then the broadcast search. Each check with an empty node
        /// name succeeds once an SNMP connection is made.
        /// </summary>
        public static bool ValidateUniqueDeviceConnection(string ipAddress, string nodeName, List<string> macAddresses, out string currentIPAddressforNodeName)
        {
            // Uses NodeName
            if (string.IsNullOrEmpty(nodeName) == false)
            {
                BrIPAddress[] nodeNameAddresses = Norvirex.Environment.Current.NetworkClientFactory.CreateDns().GetHostAddresses(nodeName);
                foreach (BrIPAddress nodeNameAddress in nodeNameAddresses)
                {
                    if (nodeNameAddress.IsInternetwork == false)
                    {
                        continue;
                    }

                    string ipAddressByHostName = nodeNameAddress.ToString();
                    if (CheckIfTargetDeviceExists(ipAddressByHostName, nodeName, macAddresses))
                    {
                        currentIPAddressforNodeName = ipAddressByHostName;
                        return true;
                    }
                }

                // Falls back to the Current IP address
                if (CheckIfTargetDeviceExists(ipAddress, nodeName, macAddresses))
                {
                    currentIPAddressforNodeName = ipAddress;
                    return true;
                }

                // Falls back to the Any IP addresses
                if (FindMatchingDeviceWithSpecifiedMACAddresses(macAddresses, out currentIPAddressforNodeName))
                {
                    return true;
                }

                currentIPAddressforNodeName = null;
                return false;
            }

            // Without fallback behavior.
            if (CheckIfTargetDeviceExists(ipAddress, nodeName, macAddresses))
            {
                currentIPAddressforNodeName = ipAddress;
                return true;
            }

            if (FindMatchingDeviceWithSpecifiedMACAddresses(macAddresses, out currentIPAddressforNodeName))
            {
                return true;
            }

            currentIPAddressforNodeName = null;
            return false;
        }

        /// <summary>
        /// Same lookup order as the method above, without the MAC search. Because no MAC list is
        /// passed, each check here succeeds once an SNMP connection is made. The node name
        /// therefore only decides which addresses are tried.
        /// </summary>
        public static bool ValidateDeviceConnection(string ipAddress, string nodeName, out string currentIPAddressforNodeName)
        {
            // Uses NodeName
            if (string.IsNullOrEmpty(nodeName) == false)
            {
                BrIPAddress[] nodeNameAddresses = Norvirex.Environment.Current.NetworkClientFactory.CreateDns().GetHostAddresses(nodeName);
                foreach (BrIPAddress nodeNameAddress in nodeNameAddresses)
                {
                    if (nodeNameAddress.IsInternetwork == false)
                    {
                        continue;
                    }

                    string ipAddressByHostName = nodeNameAddress.ToString();
                    if (CheckIfTargetDeviceExists(ipAddressByHostName, nodeName, null))
                    {
                        currentIPAddressforNodeName = ipAddressByHostName;
                        return true;
                    }
                }

                // Falls back to the Current IP address
                if (CheckIfTargetDeviceExists(ipAddress, nodeName))
                {
                    currentIPAddressforNodeName = ipAddress;
                    return true;
                }

                currentIPAddressforNodeName = null;
                return false;
            }

            // Without fallback behavior.
            if (CheckIfTargetDeviceExists(ipAddress, nodeName))
            {
                currentIPAddressforNodeName = ipAddress;
                return true;
            }

            currentIPAddressforNodeName = null;
            return false;
        }

        /// <summary>
        /// Returns true when an SNMP connection to ipAddress succeeds and either identity data is
        /// absent or the device matches it. A match is tried on the interface MAC, then on the LAN,
        /// WLAN and WiDi MACs, then on the node name. An unparsable or empty address or a failed
        /// connection gives false.
        /// </summary>
        private static bool CheckIfTargetDeviceExists(string ipAddress, string nodeName, List<string> macAddresses = null)
        {
            BrIPAddress searchAddress;
            if (string.IsNullOrEmpty(ipAddress) == false && BrIPAddress.TryParse(ipAddress, out searchAddress))
            {
                using (BrNetworkSnmpClient client = new BrNetworkSnmpClient())
                {
                    if (client.Connect(searchAddress.ToString()))
                    {
                        // Connecting alone counts as success when either the node name or the MAC
                        // list is missing, so the node name comparison below runs only when both
                        // are given.
                        if (string.IsNullOrEmpty(nodeName) || macAddresses == null)
                        {
                            // This is for check if the specified IP address is valid or not in the same network.
                            return true;
                        }

                        var oid = new BrOID(client);

                        if (macAddresses != null)
                        {
                            OID_InterfaceMacAddress oidInterfaceMacAddress = new OID_InterfaceMacAddress();
                            List<MIBQueryObject> oids = new List<MIBQueryObject>() { oidInterfaceMacAddress };

                            oid.EvaluateOIDs(oids, TASK_WAIT_TIME, 3);

                            // An interface MAC that cannot be read ends the check with false,
                            // before the other MACs or the node name are tried.
                            if (oidInterfaceMacAddress.IsEvaluated() == false)
                            {
                                return false;
                            }

                            string macAddress = MakeMACAddressString(oidInterfaceMacAddress.GetValue());

                            // Device MACs are formatted as uppercase colon-separated pairs, so
                            // list entries match only in that layout, with letter case ignored.
                            if (macAddresses.Where(e => String.Equals(e, macAddress, StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
                            {
                                return true;
                            }

                            // For safety, check all pieces of mac addresses, LAN, WLAN and WiDi.
                            var oidLanMac = new OID_LanMac();
                            var oidWlanMac = new OID_WlanMac();
                            var oidWidiMac = new OID_WidiMac();
                            var oids2 = new List<MIBQueryObject>() { oidLanMac, oidWlanMac, oidWidiMac };

                            oid.EvaluateOIDs(oids2, TASK_WAIT_TIME, 3);

                            // Each of the three MACs is compared only if its own query evaluated;
                            // a failed one does not stop the others.
                            if (oidLanMac.IsEvaluated())
                            {
                                string mac = MakeMACAddressString(oidLanMac.GetValue());
                                if (macAddresses.Where(e => string.Equals(e, mac, StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
                                {
                                    return true;
                                }
                            }
                            if (oidWlanMac.IsEvaluated())
                            {
                                string mac = MakeMACAddressString(oidWlanMac.GetValue());
                                if (macAddresses.Where(e => String.Equals(e, mac, StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
                                {
                                    return true;
                                }
                            }
                            if (oidWidiMac.IsEvaluated())
                            {
                                string mac = MakeMACAddressString(oidWidiMac.GetValue());
                                if (macAddresses.Where(e => String.Equals(e, mac, StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
                                {
                                    return true;
                                }
                            }
                        }

                        {
                            OID_NodeName oidNodeName = new OID_NodeName();
                            List<MIBQueryObject> oids = new List<MIBQueryObject>() { oidNodeName };

                            oid.EvaluateOIDs(oids, TASK_WAIT_TIME, 3);

                            if (oidNodeName.IsEvaluated() == false)
                            {
                                return false;
                            }

                            string currentDeviceNodeName = oidNodeName.GetValue();
                            // Compares ordinally and case-sensitively; a null node name from the
                            // device never matches.
                            if (nodeName.Equals(currentDeviceNodeName))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Formats exactly six bytes as colon-separated uppercase hex; any other length or null
        /// gives null, which callers treat as no MAC. Example: {0x0A, 0x0B, 0x0C, 0x01, 0x02, 0xFF}
        /// gives "0A:0B:0C:01:02:FF".
        /// </summary>
        private static string MakeMACAddressString(byte[] mac)
        {
            if (mac != null && mac.Length == 6)
            {
                return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", mac[0], mac[1], mac[2], mac[3], mac[4], mac[5]);
            }

            return null;
        }

        /// <summary>
        /// Runs a broadcast-only discovery and stops at the first device whose primary MAC or any
        /// NIC MAC matches an entry in the list, case-insensitively. Returns its IP through the out
        /// parameter. The search ends at the first match or after about five seconds, whichever
        /// comes first.
        /// </summary>
        private static bool FindMatchingDeviceWithSpecifiedMACAddresses(List<string> macAddresses, out string ipAddress)
        {
            string ip = null;

            using (var cts = new CancellationTokenSource())
            {
                var enumerator = new BrNetworkDeviceEnumerator(null, new BrNetworkDeviceFoundCallback((info) =>
                {
                    // Once ip is set, later devices are ignored, even if their callbacks were
                    // already under way.
                    if (string.IsNullOrEmpty(ip))
                    {
                        foreach (string mac in macAddresses)
                        {
                            // AllNICMacAddresses is set before the callback is reached, so it is
                            // not null here; a null primary MAC simply fails the first comparison.
                            if (string.Equals(mac, info.MACAddress, StringComparison.CurrentCultureIgnoreCase) || info.AllNICMacAddresses.Where(e => String.Equals(mac, e, StringComparison.CurrentCultureIgnoreCase)).Count() > 0)
                            {
                                // Cancelling closes every socket of this run, so no further
                                // replies are read.
                                cts.Cancel();
                                ip = info.IPAddress;
                                return;
                            }
                        }
                    }
                }), false);

                // Halves the default receive timeout so that each wait for a reply is at most five
                // seconds.
                enumerator._receive_wait_time = 5000;
                // Waits at most five seconds; a timeout returns false rather than throwing, and
                // EnumerateDevices swallows its own exceptions.
                enumerator.EnumerateDevices(cts.Token).Wait(5000);
                // Cancels again in case the wait timed out without a match, so all enumeration
                // tasks stop before the token source is disposed.
                cts.Cancel();
            }

            ipAddress = ip;
            // Success depends only on whether a match set a non-empty IP.
            return !string.IsNullOrEmpty(ipAddress);
        }

        /// <summary>
        /// Called once per fully queried device, from a worker thread and while the instance's
        /// _queryLock is held.
        /// </summary>
        public delegate void BrNetworkDeviceFoundCallback(BrNetworkDeviceInfo deviceInfo);
    }
}
