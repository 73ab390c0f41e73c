/*
 * Tests the BOC log settings service and the maintenance-block supply parser. The BOC tests share
 * one SnmpAgentFixture across the class, so values a test writes stay in the agent's table. For
 * that reason the constructor, which xUnit runs before each test, sets the two extra switches back
 * to 0. Reads go through GetBocLogStatus and writes through SetBocLogStatusAsync. Writes use SNMP,
 * or, when the device lists MibSetViaPhoenix, HTTP POSTs to a loopback listener that the test
 * plays. The parser tests feed PJL reply text straight into BrInfoMaintenanceParser and check the
 * supply objects it builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Common;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.Common;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using Norvirex.AppDevKit.Query2.LibraryInterface;
using Norvirex.Common.DeviceControl;
using Xunit;
using static Norvirex.Common.DeviceControl.BrOID;

namespace Tests
{
    /// <summary>The BOC log settings of a network device (004 QueryBOCService) against the SNMP agent stand-in.</summary>
    [Collection("snmp")]
    public class QueryBocServiceTests : IClassFixture<SnmpAgentFixture>
    {
        /// <summary>
        /// The address may carry a port, as in the HTTP test. The given functions become
        /// SupportedFunctions, an empty list when none are passed.
        /// </summary>
        static DeviceInfo Device(string address, params SupportFunction[] functions) => new DeviceInfo
        {
            ConnectionInfo = new DeviceConnectionInfo { Interface = ConnectionType.IPv4Network, IPAddress = address },
            SupportedFunctions = functions.ToList(),
        };

        public QueryBocServiceTests(SnmpAgentFixture agent)
        {
            // A device with BOC logging also answers the operation-log and client switches.
            agent.Table.Set(new OID_BOCOPEEnable().Mib.Original, new BrAsn1Integer(0));
            // Without these two entries, GetBocLogStatus would report only BOCSupport and
            // BOCEnable, and the four-entry maps below would not match.
            agent.Table.Set(new OID_BrMySoraClientEnable().Mib.Original, new BrAsn1Integer(0));
        }

        /// <summary>
        /// Keys the results by OID type so that assertions can compare whole maps; ToDictionary
        /// throws if the same OID type comes back twice.
        /// </summary>
        static Dictionary<PredefinedOidType, int> Status(DeviceInfo device) =>
            QueryBOCService.GetBocLogStatus(device).ToDictionary(r => r.Item1.OidType, r => r.Item2);

        [Fact]
        public async Task SetBocLogStatus_BySnmpWritesTheValuesThatGetBocLogStatusReads()
        {
            var device = Device("127.0.0.1");
            // In the starting state, BOCSupport reads 1 and the three switches read 0. The Values
            // checks below compare in this key order: support, BOC, operation log, client.
            Assert.Equal(new Dictionary<PredefinedOidType, int> { { PredefinedOidType.BOCSupport, 1 }, { PredefinedOidType.BOCEnable, 0 }, { PredefinedOidType.BOCOPEEnable, 0 }, { PredefinedOidType.BrMySoraClientEnable, 0 } }, Status(device));

            Assert.True(await QueryBOCService.SetBocLogStatusAsync(device, true));
            // Enabling turns every switch to 1; the leading 1 is BOCSupport.
            Assert.Equal(new[] { 1, 1, 1, 1 }, Status(device).Values);
            // Disabling leaves the client switch on.
            Assert.True(await QueryBOCService.SetBocLogStatusAsync(device, false));
            Assert.Equal(new[] { 1, 0, 0, 1 }, Status(device).Values);
        }

        [Fact]
        public async Task BocLogStatus_RefusesOtherInterfacesAndReportsAnUnansweredDevice()
        {
            // Same loopback address as the other test, so only the interface type makes these
            // calls fail.
            var usb = Device("127.0.0.1");
            usb.ConnectionInfo.Interface = ConnectionType.USB;
            // Assert.Throws<Exception> matches System.Exception exactly, not a subclass of it.
            Assert.Throws<Exception>(() => QueryBOCService.GetBocLogStatus(usb));
            await Assert.ThrowsAsync<Exception>(() => QueryBOCService.SetBocLogStatusAsync(usb, true));

            // No agent listens on 127.0.0.2: reading throws, writing answers false.
            Assert.Throws<Exception>(() => QueryBOCService.GetBocLogStatus(Device("127.0.0.2")));
            Assert.False(await QueryBOCService.SetBocLogStatusAsync(Device("127.0.0.2"), true));
        }

        [Fact]
        public async Task SetBocLogStatus_GoesThroughPhoenixWhenTheDeviceSetsMibsThatWay()
        {
            // Binding to port 0 lets the OS choose a free port; the listener is then stopped so
            // that HttpListener can take the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var bodies = new List<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // Serves exactly two requests, one for each SetBocLogStatusAsync call; the test
                // awaits served after both calls so that any exception from the server surfaces.
                var served = Task.Run(() =>
                {
                    // The device's web API: every posted item accepted ("0"), except BOCOPEEnable refused.
                    for (int i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
                        lock (bodies) bodies.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
                        // The reply lists each key found in the request body by the regex, in
                        // order, each paired with its status.
                        var items = Regex.Matches(body, "\"key\":\"([0-9.]+)\"").Cast<Match>()
                            .Select(m => $"{{\"key\":\"{m.Groups[1].Value}\",\"status\":\"{(m.Groups[1].Value.EndsWith("5.44.4.0") ? "1" : "0")}\"}}");
                        var reply = Encoding.UTF8.GetBytes("{\"items\":[" + string.Join(",", items) + "]}");
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                });
                // The port travels in the address, and MibSetViaPhoenix makes the service POST to
                // /phoenix/mib instead of using SNMP.
                var device = Device($"127.0.0.1:{port}", SupportFunction.MibSetViaPhoenix);
                // Returns true even though the reply refuses any posted key that ends in 5.44.4.0.
                Assert.True(await QueryBOCService.SetBocLogStatusAsync(device, true));
                Assert.True(await QueryBOCService.SetBocLogStatusAsync(device, false));
                await served;
            }
            Assert.StartsWith("POST /phoenix/mib ", bodies[0]);
            Assert.Contains("5.36.32.0", bodies[0]);
            Assert.DoesNotContain("5.36.32.0", bodies[1]);
            Assert.Contains("5.44.3.1.5.1", bodies[1]);
        }
    }

    /// <summary>Supply levels from the device's maintenance blocks (BrInfoMaintenance parsers).</summary>
    public class BrInfoMaintenanceParserTests
    {
        [Fact]
        public void Parse_ReadsTonerTrayAndGenuineBlocksFromThePjlReply()
        {
            // The order list names the supplies to report: here, one black cartridge.
            var order = new[] { SuppliesDetailedType.BlackInkToner }.ToSupplyBaseInformation(SuppliesMethodType.Cartridge).ToList();
            // Blocks: LIFE_BLACK 50 %, BLACK_STATUS NearEmpty, drum life 12345, tray 1 75 %, black genuine.
            var reply = "@PJL INFO MAINTENANCE\r\nDATA=81,01,01,32,31,01,01,02\r\nDATA=80,01,02,30,39,01,01,01,4B,D4,01,01,01,FF\r\n";

            var supplies = new BrInfoMaintenanceParser().Parse(order, false, reply);

            // One supply was ordered, yet three results come back: the toner, plus the tray and
            // genuine entries found in the blocks.
            Assert.Equal(3, supplies.Count);
            var toner = Assert.IsType<InkTonnerSupplyStatus>(supplies[0]);
            // MaxNum 100 with CurrentNum 50 gives the level as a percentage.
            Assert.Equal((InkTonerColorType.Black, SuppliesStatusType.NearEmpty, SuppliesMethodType.Cartridge, 100, 50),
                (toner.Color, toner.StatusType, toner.MethodType, toner.MaxNum, toner.CurrentNum));
            // DrumLife comes out as 123 against the block's 12345, and SingleDrumLife stays -1.
            Assert.Equal((123, -1), (toner.DrumLife, toner.SingleDrumLife));
            Assert.False(toner.IsoLifePageStatus.IsSupported);
            var tray = Assert.IsType<PaperSupplyStatus>(supplies[1]);
            Assert.Equal((PaperTrayType.PaperTray1, 100, 75), (tray.PaperTray, tray.MaxNum, tray.CurrentNum));
            var genuine = Assert.IsType<SupplyGenuineStatus>(supplies[2]);
            Assert.Equal((SupplyGenuineColorType.Black, SupplyGenuineType.Genuine), (genuine.GenuineColorType, genuine.GenuineType));

            // A device with only the old two-byte block (maximum, remaining) is read from that block.
            var old = Assert.IsType<InkTonnerSupplyStatus>(new BrInfoMaintenanceParser().Parse(order, false, "DATA=A1,01,02,64,28,31,01,01,02\r\n").Single());
            Assert.Equal((SuppliesStatusType.NearEmpty, 100, 40), (old.StatusType, old.MaxNum, old.CurrentNum));

            // A byte that is not hex ends parsing with CommandResponceParseException instead of a
            // partial list.
            Assert.Throws<CommandResponceParseException>(() => new BrInfoMaintenanceParser().Parse(order, false, "DATA=81,01,ZZ"));
        }

        [Fact]
        public void ToSupplyBaseInformation_TellsInkAndTonerFromPaper()
        {
            // Both colours map to Ink_Toner and keep the method passed in.
            foreach (var color in new[] { SuppliesDetailedType.BlackInkToner, SuppliesDetailedType.YellowInkToner })
            {
                var info = color.ToSupplyBaseInformation(SuppliesMethodType.Tank);
                Assert.Equal((SuppliesType.Ink_Toner, SuppliesMethodType.Tank), (info.Type, info.Method));
            }
            // Paper ignores the method passed in and reports Unknown.
            var paper = SuppliesDetailedType.PaperTray2.ToSupplyBaseInformation(SuppliesMethodType.Tank);
            Assert.Equal((SuppliesType.Paper, SuppliesMethodType.Unknown), (paper.Type, paper.Method));
        }
    }
}
