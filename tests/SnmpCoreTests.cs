using System;
using System.Collections.Generic;
using System.IO;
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
        public static string DataPath(string name) =>
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "data", name));

        public OidTable Table { get; } = new OidTable(DataPath("printer.oids"));

        public SnmpAgent.SnmpAgent Agent { get; }

        public SnmpAgentFixture()
        {
            Agent = new SnmpAgent.SnmpAgent(Table);
        }

        public void Dispose() => Agent.Dispose();
    }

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
                new BrOID(client).EvaluateOIDs(new List<MIBQueryObject> { lan, wlan, widi, buttons }, 1000, 3);
            }
            Assert.True(lan.IsEvaluated() && wlan.IsEvaluated() && widi.IsEvaluated() && buttons.IsEvaluated());
            Assert.Equal(new byte[] { 0x00, 0x1B, 0xA9, 0x01, 0x02, 0x03 }, lan.GetValue());
            Assert.Equal(new byte[] { 0x00, 0x1B, 0xA9, 0x04, 0x05, 0x06 }, wlan.GetValue());
            Assert.Empty(widi.GetValue());
            Assert.Equal(4, buttons.GetValue());
        }

        [Fact]
        public void EvaluateOIDs_AMissingObjectLeavesOnlyThatOneUnevaluated()
        {
            var nodeName = new OID_NodeName();
            var phoenix = new OID_PhoenixVersion();
            using (var client = new BrNetworkSnmpClient())
            {
                Assert.True(client.Connect("127.0.0.1"));
                new BrOID(client).EvaluateOIDs(new List<MIBQueryObject> { nodeName, phoenix }, 1000, 3);
            }
            Assert.Equal("PRN-001BA9", nodeName.GetValue());
            Assert.False(phoenix.IsEvaluated());
            Assert.Equal(BrSnmpResult.SnmpState.NoSuchName, phoenix.GetSnmpResult().State);
        }

        [Fact]
        public void Connect_FailsWhenNoAgentAnswers()
        {
            using (var client = new BrNetworkSnmpClient())
            {
                Assert.False(client.Connect("127.0.0.3"));
            }
        }
    }
}
