using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MIBCommunication.Lib;
using Norvirex.Common.DeviceControl;
using SnmpAgent;
using Xunit;
using static Norvirex.Common.DeviceControl.BrOID;

namespace Tests
{
    /// <summary>
    /// Starts the printer's SNMP agent stand-in on 127.0.0.1:161 with tests/data/printer.oids.
    /// Every test that needs an agent on port 161 joins the collection "snmp", so they run one at a time.
    /// </summary>
    public sealed class SnmpAgentFixture : IDisposable
    {
        /// <summary>
        /// Resolves a data file by going three directories above the test assembly's base directory
        /// and then into data, so the result depends on the depth of the build output folder.
        /// </summary>
        public static string DataPath(string name) =>
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "data", name));

        /// <summary>
        /// The property initializer loads the table before the constructor body runs, so the agent
        /// created there can use it.
        /// </summary>
        public OidTable Table { get; } = new OidTable(DataPath("printer.oids"));

        public SnmpAgent.SnmpAgent Agent { get; }

        public SnmpAgentFixture()
        {
            Agent = new SnmpAgent.SnmpAgent(Table);
        }

        /// <summary>
        /// Only the agent is disposed, because the table reads printer.oids in place and leaves no
        /// temporary file.
        /// </summary>
        public void Dispose() => Agent.Dispose();
    }

    /// <summary>
    /// The class never takes the fixture in its constructor; declaring IClassFixture is enough to
    /// keep the agent running during these tests.
    /// </summary>
    [Collection("snmp")]
    public class SnmpCoreTests : IClassFixture<SnmpAgentFixture>
    {
        [Fact]
        public void EvaluateOIDs_ReadsTheButtonRegistrationObjects()
        {
            var lan = new OID_LanMac();
            var wlan = new OID_WlanMac();
            var widi = new OID_WidiMac();
            var buttons = new OID_ButtonRegistrationSupport();
            using (var client = new BrNetworkSnmpClient())
            {
                Assert.True(client.Connect("127.0.0.1"));
                // A single call evaluates all four query objects together and stores each result
                // on its own object.
                new BrOID(client).EvaluateOIDs(new List<MIBQueryObject> { lan, wlan, widi, buttons }, 1000, 3);
            }
            Assert.True(lan.IsEvaluated() && wlan.IsEvaluated() && widi.IsEvaluated() && buttons.IsEvaluated());
            Assert.Equal(new byte[] { 0x00, 0x1B, 0xA9, 0x01, 0x02, 0x03 }, lan.GetValue());
            Assert.Equal(new byte[] { 0x00, 0x1B, 0xA9, 0x04, 0x05, 0x06 }, wlan.GetValue());
            // An object that is present but empty still counts as evaluated and yields an empty
            // byte array.
            Assert.Empty(widi.GetValue());
            Assert.Equal(4, buttons.GetValue());
        }

        [Fact]
        public void EvaluateOIDs_AMissingObjectLeavesOnlyThatOneUnevaluated()
        {
            var nodeName = new OID_NodeName();
            var mySora = new OID_BrMySoraClientStatus();
            using (var client = new BrNetworkSnmpClient())
            {
                Assert.True(client.Connect("127.0.0.1"));
                // The second object is absent from printer.oids, so it gets NoSuchName while the
                // first is still read normally.
                new BrOID(client).EvaluateOIDs(new List<MIBQueryObject> { nodeName, mySora }, 1000, 3);
            }
            Assert.Equal("PRN-001BA9", nodeName.GetValue());
            Assert.False(mySora.IsEvaluated());
            Assert.Equal(BrSnmpResult.SnmpState.NoSuchName, mySora.GetSnmpResult().State);
        }

        [Fact]
        public void EvaluateOIDs_ReadsTableColumnsAndThePrintQualityTable()
        {
            var types = new OID_PhoenixCapabilityType();
            var statuses = new OID_PhoenixCapabilityStatus();
            var quality = new OID_PrintIPrintInfo();
            using (var client = new BrNetworkSnmpClient())
            {
                Assert.True(client.Connect("127.0.0.1"));
                new BrOID(client).EvaluateOIDs(new List<MIBQueryObject> { types, statuses, quality }, 1000, 3);
            }
            // Table columns come back as arrays in row order, and the two columns line up entry by
            // entry.
            Assert.Equal(new[] { 1, 2, 11 }, types.GetValue());
            Assert.Equal(new[] { 1, 0, 1 }, statuses.GetValue());
            // The print quality table is parsed into a structure whose fields are checked
            // individually.
            var info = quality.GetBRJPCInfo();
            Assert.Equal(OID_PrintIPrintInfo.BRJPCInfo.PanelType.Color, info.ID17);
            Assert.Equal(OID_PrintIPrintInfo.BRJPCInfo.MediaType.InkjetPaper, info.ID1[1].Media);
        }

        [Fact]
        public void Connect_FailsWhenNoAgentAnswers()
        {
            using (var client = new BrNetworkSnmpClient())
            {
                // Connect returns false rather than throwing when no agent answers.
                Assert.False(client.Connect("127.0.0.3"));
            }
        }
    
        private const string SetupState = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.98.0";
        private const string BocEnable = "1.3.6.1.4.1.2435.2.4.3.2435.5.44.3.1.5.1";

        [Fact]
        public void MIBConnectionService_ReadsTheTableValues()
        {
            // Each static call makes its own request to the host and returns a state together with
            // a typed value.
            var i = MIBConnectionService.GetRequestInt("127.0.0.1", SetupState);
            Assert.Equal((BrSnmpResult.SnmpState.Success, 1), (i.State, i.Value));
            // Takes the OID text from the query object so the request reads the same object that
            // EvaluateOIDs read.
            var bytes = MIBConnectionService.GetRequestByteArrays("127.0.0.1", new OID_WlanMac().Mib.Original);
            Assert.Equal(new byte[] { 0x00, 0x1B, 0xA9, 0x04, 0x05, 0x06 }, bytes.Value);
            var text = MIBConnectionService.GetRequestString("127.0.0.1", "1.3.6.1.2.1.25.3.2.1.3.1");
            Assert.Equal((BrSnmpResult.SnmpState.Success, "XX-1000"), (text.State, text.Value));
        }

        [Fact]
        public void MIBConnectionService_ReportsAMissingObjectAndAnUnreachableDevice()
        {
            var missing = MIBConnectionService.GetRequestInt("127.0.0.1", "1.3.6.1.4.1.2435.99.999.0");
            // A missing object gives NoSuchName with -1 as the integer value, while an unreachable
            // host gives ConnectionError and a null string.
            Assert.Equal((BrSnmpResult.SnmpState.NoSuchName, -1), (missing.State, missing.Value));
            var unreachable = MIBConnectionService.GetRequestString("127.0.0.3", SetupState);
            Assert.Equal(BrSnmpResult.SnmpState.ConnectionError, unreachable.State);
            Assert.Null(unreachable.Value);
        }

        [Fact]
        public async System.Threading.Tasks.Task MIBCommunicationService_GetsAndSetsThroughTheNativeLibrary()
        {
            // Writes 1 through the agent, and the Get that follows reads the same OID back.
            var set = await MIBCommunicationService.SetRequest("127.0.0.1", BocEnable, 1);
            Assert.Null(set.Ex);
            Assert.Equal(MIBCommunicationService.MibRequestErrorType.Success, set.Error);
            var get = await MIBCommunicationService.GetRequest("127.0.0.1", BocEnable);
            Assert.Equal((MIBCommunicationService.MibRequestErrorType.Success, 1), (get.Error, get.Response));
            var missing = await MIBCommunicationService.GetRequest("127.0.0.1", "1.3.6.1.4.1.2435.99.999.0");
            Assert.Equal(MIBCommunicationService.MibRequestErrorType.NoSuchName, missing.Error);
            var unreachable = await MIBCommunicationService.GetRequest("127.0.0.3", BocEnable);
            // An unreachable host is reported as Undefined by this service, not as a distinct
            // connection error.
            Assert.Equal(MIBCommunicationService.MibRequestErrorType.Undefined, unreachable.Error);
        }

        [Fact]
        public async System.Threading.Tasks.Task MIBviaHttpToUsbService_ReadsFromTheDevicesHttpServer()
        {
            // Uses the same free-port approach as the USB search test.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (new MibHttpServer(new OidTable(SnmpAgentFixture.DataPath("usb-printer.oids")), port))
            {
                // The HTTP table holds 12 for this OID where the SNMP agent answers 1, so the
                // value shows the read went over HTTP.
                var value = await MIBviaHttpToUsbService.GetRequestIntAsync($"http://localhost:{port}", SetupState);
                Assert.Equal((HttpStatusCode.OK, 12), (value.StatusCode, value.Value));
                var missing = await MIBviaHttpToUsbService.GetRequestIntAsync($"http://localhost:{port}", BocEnable);
                // An OID that is missing from the HTTP table gives NotFound and -1.
                Assert.Equal((HttpStatusCode.NotFound, -1), (missing.StatusCode, missing.Value));
            }
        }
    }
}
