/*
 * Checks the device search and the per-device queries that the wizard's device pages make, against
 * an SNMP agent on loopback and, for USB, an HTTP server reached through a bridge.
 * SearchAgentFixture merges two OID data files into one temporary table. The agent serves that
 * table, and tests change it with Set. The table is shared by every test in the class, so each
 * test that changes a value restores it in a finally block. The Search helper turns the
 * callback-based search into one awaited result. NoAnswer_GivesTheDefinedErrorResults points the
 * same calls at an address where nothing answers, to pin down their failure values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EasySetup.Core.BPlus;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.MIB;
using HttpToUsbBridge;
using Norvirex.Common.DeviceControl;
using Norvirex.Platform.Win32;
using SnmpAgent;
using TorvoVia.ZALDENO;
using Xunit;

namespace Tests
{
    /// <summary>The SNMP agent stand-in on 127.0.0.1:161 serving tests/data/printer.oids and search.oids.</summary>
    public sealed class SearchAgentFixture : IDisposable
    {
        /// <summary>
        /// Temporary file created when the fixture is built; it receives the merged OID lines and
        /// is deleted in Dispose.
        /// </summary>
        private readonly string table = Path.GetTempFileName();

        /// <summary>
        /// Exposed so tests can read values back with Get and change them with Set while the agent
        /// is running.
        /// </summary>
        public OidTable Table { get; }

        private readonly SnmpAgent.SnmpAgent agent;

        public SearchAgentFixture()
        {
            // The file holds all printer.oids lines followed by all search.oids lines, and it has
            // to be written before OidTable loads it on the next line.
            File.WriteAllLines(table, File.ReadAllLines(SnmpAgentFixture.DataPath("printer.oids")).Concat(File.ReadAllLines(SnmpAgentFixture.DataPath("search.oids"))));
            Table = new OidTable(table);
            // The agent is built on this same OidTable instance, which is why a value changed
            // through Table is what the agent answers on the next query.
            agent = new SnmpAgent.SnmpAgent(Table);
        }

        public void Dispose()
        {
            // The agent is disposed before its backing file is deleted.
            agent.Dispose();
            File.Delete(table);
        }
    }

    /// <summary>014's device search and device queries as the wizard's device pages call them.</summary>
    [Collection("snmp")]
    public class SearchTests : IClassFixture<SearchAgentFixture>
    {
        /// <summary>
        /// In these tests an integer value of 1 at this OID reads back as Wired and a value of 3 as
        /// Wireless.
        /// </summary>
        private const string ActiveInterface = "1.3.6.1.4.1.2435.2.4.4.1240.1.2.0";
        private readonly SearchAgentFixture fixture;

        public SearchTests(SearchAgentFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Builds a network device record for an address without searching, using the same model
        /// and serial that the unicast search reports; the remaining arguments are null or zero.
        /// </summary>
        private static FoundDeviceInfo NetworkDevice(string ip) =>
            new FoundDeviceInfo("XX-1000", null, ip, "E12345A6B789", null, null, 0, 0, ConnectionTypes.Network);

        /// <summary>Runs a search until the first device comes, then stops it.</summary>
        private static async Task<FoundDeviceInfo> Search(SearchDeviceService service, Func<Action<FoundDeviceInfo>, Task> start)
        {
            // Collects devices from the search callback, which may run on another thread; TryTake
            // blocks until the first one arrives.
            var found = new BlockingCollection<FoundDeviceInfo>();
            Task running = start(found.Add);
            // If nothing arrives within 15 seconds, TryTake returns false and device stays null,
            // which the callers catch with Assert.NotNull.
            found.TryTake(out FoundDeviceInfo device, TimeSpan.FromSeconds(15));
            // The search is stopped before its task is awaited, so the await only waits for
            // shutdown; any devices reported after the first stay in the collection unused.
            service.Stop();
            await running;
            return device;
        }

        [Fact]
        public async Task UnicastSearch_FindsThePrinterAndReadsWhatTheDevicePagesShow()
        {
            var service = new SearchDeviceService();
            // Unicast search to loopback only, with the model filter given in lower case while the
            // device reports XX-1000.
            FoundDeviceInfo device = await Search(service, cb => service.StartNetworkUnicast(cb, new List<IPAddress> { IPAddress.Loopback }, new List<string> { "xx-1000" }));

            Assert.NotNull(device);
            Assert.Equal(("XX-1000", "127.0.0.1", "E12345A6B789", "PRN-001BA9"), (device.ModelName, device.IpAddress, device.SerialNumber, device.NodeName));
            Assert.Equal(ConnectionTypes.Network, device.ConnectionType);
            Assert.Equal(PanelTypes.LED, device.PanelTypes);

            // Each Update call queries the device and fills in its matching properties, so each
            // must be awaited before those properties are read.
            await device.UpdateSubscriptionCapability();
            Assert.True(device.SubscriptionInfo.IsInSubscriptionMode);
            Assert.True(device.SubscriptionInfo.IsEcoProRental);
            Assert.Equal(AuthorizationPatternType.Cursol_1_8, device.AuthorizationPattern);

            await device.UpdateDeviceSetupGuideCapability();
            var guide = device.DeviceSetupGuideCapability;
            Assert.Equal((InstallPanelType.TP_3_5, false, true, CTGShakeType.CL, true),
                (guide.InstallPanelType, guide.IsFaxSupported, guide.IsCordlessPhoneSupported, guide.CTGShakeType, guide.IsScanSupported));

            await device.UpdateDeviceInitialSetupState();
            Assert.Equal((DeviceInitialSetupState.NotCompleted, DeviceInitialSetupState.Completed), (device.DeviceSetupStartState, device.DeviceSetupCompState));

            // Read first with the value from the data file, which reports Wired.
            var interfaceService = new DeviceInterfaceService(device);
            Assert.Equal(DeviceInterfaceService.NetworkInterfaceTypes.Wired, await interfaceService.GetNetworkInterfaceType());
            try
            {
                // Serves 3 for a single read, and the finally block restores 1 so later tests in
                // the class see the original Wired state.
                fixture.Table.Set(ActiveInterface, new BrAsn1Integer(3));
                Assert.Equal(DeviceInterfaceService.NetworkInterfaceTypes.Wireless, await interfaceService.GetNetworkInterfaceType());
            }
            finally
            {
                fixture.Table.Set(ActiveInterface, new BrAsn1Integer(1));
            }
        }

        [Fact]
        public void Supplies_AreReadForTheReplaceCountSummary()
        {
            // The second constructor argument is null because only GetReplaceCountInfo is used;
            // magenta and yellow come back as -1 while black and cyan carry counts.
            ReplaceCountInfo info = new BPlusSetUpService(NetworkDevice("127.0.0.1"), null).GetReplaceCountInfo();

            Assert.Equal((ReplaceCountInfo.DeviceCategory.Laser, ReplaceCountInfo.ColorType.Color), (info.Category, info.Color));
            Assert.Equal((300, 5, -1, -1), (info.ReplaceCountBlack, info.ReplaceCountCyan, info.ReplaceCountMagenta, info.ReplaceCountYellow));
        }

        [Fact]
        public async Task BocLog_SwitchesTheDeviceLogSettingOnAndOff()
        {
            // The order matches the arrays that are compared with the results of values().
            string[] switched = { BocLogService.MIB_MYSORA_ENABLE, BocLogService.MIB_BOC_ENABLE, BocLogService.MIB_BOC_OPE_ENABLE };
            // Reads the three values straight from the agent's table, so the asserts see what the
            // service actually wrote to the device.
            Func<int[]> values = () => switched.Select(oid => ((BrAsn1Integer)fixture.Table.Get(oid)).GetValue()).ToArray();
            var service = new BocLogService(NetworkDevice("127.0.0.1"));

            // Starting state from the data file: the first setting is on and the other two are
            // off, which leaves the settings changeable.
            await service.LoadDeviceSettings();
            Assert.True(service.BocSupported);
            Assert.Equal((BocLogService.MibState.Enable, BocLogService.MibState.Disable, BocLogService.MibState.Disable), (service.MySoraState, service.BocState, service.BocOpeState));
            Assert.True(service.SettingsCanBeChanged);

            // Enabling writes 1 to all three settings, and reloading afterwards shows that
            // SettingsCanBeChanged becomes false once all of them are on.
            Assert.True(await service.EnableSettings());
            Assert.Equal(new[] { 1, 1, 1 }, values());
            await service.LoadDeviceSettings();
            Assert.False(service.SettingsCanBeChanged);

            // Disabling clears only the last two settings; the first stays at 1.
            Assert.True(await service.DisableSettings());
            Assert.Equal(new[] { 1, 0, 0 }, values());

            // a device without the operational flag is switched on all the same
            var operational = fixture.Table.Get(BocLogService.MIB_BOC_OPE_ENABLE);
            // Setting null takes the operational flag out of the served table, and the value saved
            // above is written back in finally.
            fixture.Table.Set(BocLogService.MIB_BOC_OPE_ENABLE, null);
            try
            {
                Assert.True(await service.EnableSettings());
            }
            finally
            {
                fixture.Table.Set(BocLogService.MIB_BOC_OPE_ENABLE, operational);
            }
        }

        [Fact]
        public async Task NoAnswer_GivesTheDefinedErrorResults()
        {
            FoundDeviceInfo device = NetworkDevice("127.0.0.2");

            await device.UpdateDeviceInitialSetupState();
            Assert.Equal((DeviceInitialSetupState.ConnectionFailed, DeviceInitialSetupState.ConnectionFailed), (device.DeviceSetupStartState, device.DeviceSetupCompState));
            await device.UpdateSubscriptionCapability();
            // SubscriptionInfo stays null after a failed query, so a caller has to check it before
            // reading its flags.
            Assert.Null(device.SubscriptionInfo);
            Assert.Equal(AuthorizationPatternType.Undefined, device.AuthorizationPattern);
            await device.UpdateDeviceSetupGuideCapability();
            Assert.Equal((InstallPanelType.Undefined, false, CTGShakeType.NO), (device.DeviceSetupGuideCapability.InstallPanelType, device.DeviceSetupGuideCapability.IsScanSupported, device.DeviceSetupGuideCapability.CTGShakeType));
            Assert.Equal(DeviceInterfaceService.NetworkInterfaceTypes.Undefined, await new DeviceInterfaceService(device).GetNetworkInterfaceType());

            var log = new BocLogService(device);
            await log.LoadDeviceSettings();
            // Both flags must be false, and EnableSettings then returns false.
            Assert.False(log.BocSupported || log.SettingsCanBeChanged);
            Assert.False(await log.EnableSettings());

            ReplaceCountInfo info = new BPlusSetUpService(device, null).GetReplaceCountInfo();
            // A device that cannot be read falls back to NoICChip, Mono and a black count of -1.
            Assert.Equal((ReplaceCountInfo.DeviceCategory.NoICChip, ReplaceCountInfo.ColorType.Mono, -1), (info.Category, info.Color, info.ReplaceCountBlack));
        }

        [Fact]
        public async Task UsbSearch_ReportsTheBusDeviceAndReadsItThroughTheBridge()
        {
            // Binding to port 0 lets the OS pick a free port; the listener is stopped again so the
            // MIB HTTP server below can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string bridgeList = Path.GetTempFileName();
            // The single bridge entry gives the vendor ID, product ID, serial and the URL of the
            // HTTP server started below; these match what is later asserted on the found device.
            File.WriteAllText(bridgeList, $"04f9 0123 E7X001 http://localhost:{port}\n");
            // Points USB enumeration at the test's device list, and the finally block clears the
            // variable again.
            Environment.SetEnvironmentVariable(BrUsb.DeviceListVariable, SnmpAgentFixture.DataPath("search-usb-devices.csv"));
            BridgeServer bridge = null;
            try
            {
                // Serves search-usb.oids over HTTP on the free port that the bridge entry points
                // to.
                using (new MibHttpServer(new OidTable(SnmpAgentFixture.DataPath("search-usb.oids")), port))
                {
                    // 014 asks the bridge at its first port, 50000 (another test's bridge may hold it for a moment).
                    for (int tries = 0; bridge?.Port != 50000 && tries < 50; tries++)
                    {
                        bridge?.Dispose();
                        // The wait grows with each retry, so the first attempt has no delay, the
                        // second waits 100 ms and the third 200 ms; after 50 tries the test goes
                        // on with whatever port the last bridge got.
                        await Task.Delay(tries * 100);
                        bridge = new BridgeServer(bridgeList);
                        bridge.Start();
                    }

                    var service = new SearchDeviceService();
                    // Only USB is requested, so the first device reported is expected to be the
                    // one from the device list.
                    FoundDeviceInfo device = await Search(service, cb => service.Start(cb, new List<ConnectionTypes> { ConnectionTypes.USB }));

                    Assert.NotNull(device);
                    // Vendor and product IDs come back prefixed with VID_ and PID_, in the same
                    // lower-case hex the bridge list uses.
                    Assert.Equal(("Rendatix MFC-X", "E7X001", "VID_04f9", "PID_0123", "USB001"), (device.ModelName, device.SerialNumber, device.VendorIDStr, device.ProductIDStr, device.PortName));
                    Assert.Equal(ConnectionTypes.USB, device.ConnectionType);
                    Assert.True(device.IsBridgeSupported && device.BridgeInfo.IsEnable);

                    await device.UpdateDeviceInitialSetupState();
                    // These states are the reverse of the network printer's, which shows they were
                    // read through the bridge from search-usb.oids.
                    Assert.Equal((DeviceInitialSetupState.Completed, DeviceInitialSetupState.NotCompleted), (device.DeviceSetupStartState, device.DeviceSetupCompState));

                    await device.UpdateDeviceSetupGuideCapability();
                    var guide = device.DeviceSetupGuideCapability;
                    Assert.Equal((InstallPanelType.Line_1, true, false, CTGShakeType.ALL, true),
                        (guide.InstallPanelType, guide.IsFaxSupported, guide.IsCordlessPhoneSupported, guide.CTGShakeType, guide.IsScanSupported));
                }
            }
            finally
            {
                // The bridge may still be null if the loop never created one.
                bridge?.Dispose();
                Environment.SetEnvironmentVariable(BrUsb.DeviceListVariable, null);
                File.Delete(bridgeList);
            }
        }
    }
}
