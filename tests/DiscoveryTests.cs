/*
 * Runs the device discovery library against a local SNMP agent, and for USB against a device list
 * file and a PJL port, then checks the DeviceInfo it reports. FoundDevices is the callback:
 * discovery adds each successful result to a BlockingCollection. Search starts discovery, waits
 * for the first device or the timeout, stops discovery and then awaits its task. The "snmp"
 * collection keeps these classes from running in parallel with one another. The missing-object
 * test starts its own agent from a trimmed OID table instead of using the fixture.
 */
using Norvirex.AppDevKit.Common;
using Norvirex.AppDevKit.Discovery;
using Norvirex.Platform.Win32;
using SnmpAgent;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>Collects what discovery reports, as 014's DeviceDiscoverCallbackImpl receives it.</summary>
    internal class FoundDevices : DeviceDiscoverCallback
    {
        /// <summary>
        /// Thread-safe, so the callback can add devices while Search blocks in TryTake.
        /// </summary>
        public BlockingCollection<DeviceInfo> Devices { get; } = new BlockingCollection<DeviceInfo>();

        public void DeviceDiscoverCallback(DiscoveryResult result, DeviceInfo device)
        {
            // Failed states and null devices are dropped, so Search receives only successful
            // finds.
            if (result.State == DiscoveryState.Success && device != null)
                Devices.Add(device);
        }

        /// <summary>Runs discovery for the condition until a device comes or the time is up.</summary>
        public static async Task<DeviceInfo> Search(DiscoverCondition condition, int seconds = 15)
        {
            var discovery = new Discovery();
            var found = new FoundDevices();
            // Started without awaiting; the returned task is awaited only after Stop.
            Task running = discovery.Start(condition, found, false);
            // Takes only the first device. If none arrives in time, device stays null, and the
            // missing-object test relies on that null.
            found.Devices.TryTake(out DeviceInfo device, TimeSpan.FromSeconds(seconds));
            // Stop comes before the await, and awaiting the task means the search has ended by the
            // time Search returns.
            discovery.Stop();
            await running;
            return device;
        }

        /// <summary>The network search SearchDeviceService.StartNetworkUnicast starts, at 127.0.0.1.</summary>
        public static DiscoverCondition Unicast() => new DiscoverCondition
        {
            ConnectionTypes = new List<ConnectionType> { ConnectionType.IPv4Network },
            SearchAddresses = new List<DiscoveryAddress> { new DiscoveryAddress(IPAddress.Loopback) },
        };
    }

    [Collection("snmp")]
    public class DiscoveryTests : IClassFixture<SnmpAgentFixture>
    {
        [Fact]
        public async Task NetworkSearch_ReportsThePrinterAndItsCapabilities()
        {
            // Uses the default 15-second wait.
            DeviceInfo device = await FoundDevices.Search(FoundDevices.Unicast());

            Assert.NotNull(device);
            Assert.Equal("XX-1000", device.ModelName);
            Assert.Equal("E12345A6B789", device.SerialNumber);
            Assert.Equal(ConnectionType.IPv4Network, device.ConnectionInfo.Interface);
            Assert.Equal("127.0.0.1", device.ConnectionInfo.IPAddress);
            Assert.Equal("PRN-001BA9", device.ConnectionInfo.NodeName);
            Assert.Equal("Room 2", device.ConnectionInfo.Location);
            // Every NIC MAC the agent reports is listed, in this order.
            Assert.Equal(new[] { "00:1B:A9:01:02:03", "00:1B:A9:04:05:06" }, device.ConnectionInfo.AllNICMACAddresses);
            Assert.Equal(DeviceCategory.MultifunctionDevice, device.Category);
            Assert.Equal(4, device.NumberOfButtonsForButtonRegistration);
            Assert.Contains(SupportFunction.RENTANIXPrint, device.SupportedFunctions);
            Assert.Contains(SupportFunction.RENTANIXScan, device.SupportedFunctions);
            Assert.Contains(SupportFunction.ButtonAssign, device.SupportedFunctions);
            Assert.DoesNotContain(SupportFunction.RENTANIXFax, device.SupportedFunctions);

            // The capability update fills in the panel type and more supported functions, which
            // are checked on the returned object.
            DeviceInfo updated = await new Discovery().UpdateDeviceCapabilityAsync(device);

            Assert.Equal(PanelType.Color, updated.PanelType);
            Assert.Contains(SupportFunction.WebServices, updated.SupportedFunctions);
            Assert.Contains(SupportFunction.DeviceStatusMonitoring, updated.SupportedFunctions);
            Assert.Contains(SupportFunction.MibSetViaPhoenix, updated.SupportedFunctions);
            Assert.DoesNotContain(SupportFunction.RemoteCopy, updated.SupportedFunctions);
        }

        [Fact]
        public async Task UsbSearch_AsksTheHttpOverUsbDeviceByPml()
        {
            // USB discovery reads its devices from this file, whose path is passed through
            // BrUsb.DeviceListVariable.
            string list = Path.GetTempFileName();
            File.WriteAllLines(list, new[]
            {
                "VendorID,ProductID,SerialNumber,ButtonNumForButtonRegistration,VendorName,ModelName,DeviceType,PrintSupport,PrinterDriverInstalled,HttpOverUsbSupport",
                "1273,291,E7X001,0,Rendatix,XX-1000,MFDevice,true,true,true",
            });
            // The port number handed to discovery is read back from pjl.Port rather than fixed.
            var pjl = new PjlPort.PjlPort(SnmpAgentFixture.DataPath("printer.oids"), 0);
            // Both environment variables are process-wide, so the finally block clears them even
            // when an assert fails.
            Environment.SetEnvironmentVariable(BrUsb.DeviceListVariable, list);
            Environment.SetEnvironmentVariable(BrUsbPrintSocket.PrintPortVariable, pjl.Port.ToString());
            try
            {
                DeviceInfo device = await FoundDevices.Search(new DiscoverCondition { ConnectionTypes = new List<ConnectionType> { ConnectionType.USB } });

                Assert.NotNull(device);
                Assert.Equal(ConnectionType.USB, device.ConnectionInfo.Interface);
                Assert.Equal("E7X001", device.SerialNumber);
                Assert.Equal(DeviceCategory.MultifunctionDevice, device.Category);
                Assert.Equal(DeviceInfo.DeviceState.Available, device.State);
                Assert.Contains(SupportFunction.HttpOverUsb, device.SupportedFunctions);
                Assert.Contains(SupportFunction.WebServices, device.SupportedFunctions);
                Assert.Contains(SupportFunction.DeviceStatusMonitoring, device.SupportedFunctions);
                Assert.Equal(PanelType.Color, device.PanelType);

                // Strips the capabilities down to HttpOverUsb and resets the panel type, so the
                // update must ask the device again to restore them.
                device.SupportedFunctions.RemoveAll(f => f != SupportFunction.HttpOverUsb);
                device.PanelType = PanelType.Unknown;
                DeviceInfo updated = await new Discovery().UpdateDeviceCapabilityAsync(device);

                Assert.Equal(PanelType.Color, updated.PanelType);
                Assert.Contains(SupportFunction.WebServices, updated.SupportedFunctions);
                Assert.Contains(SupportFunction.DeviceStatusMonitoring, updated.SupportedFunctions);
                Assert.DoesNotContain(SupportFunction.RemoteCopy, updated.SupportedFunctions);
            }
            finally
            {
                // Clears the variables, closes the PJL port and removes the list file.
                Environment.SetEnvironmentVariable(BrUsb.DeviceListVariable, null);
                Environment.SetEnvironmentVariable(BrUsbPrintSocket.PrintPortVariable, null);
                pjl.Dispose();
                File.Delete(list);
            }
        }
    }

    [Collection("snmp")]
    public class DiscoveryMissingObjectTests
    {
        [Fact]
        public async Task NetworkSearch_SkipsAPrinterThatDoesNotAnswerARequiredObject()
        {
            string table = Path.GetTempFileName();
            // Copies the agent's table without that one OID line, so the agent leaves the object
            // unanswered. The trailing space limits the filter to that exact OID and not to longer
            // ones that start with it.
            File.WriteAllLines(table, File.ReadAllLines(SnmpAgentFixture.DataPath("printer.oids"))
                .Where(l => !l.StartsWith("1.3.6.1.2.1.1.6.0 ")));
            using (new SnmpAgent.SnmpAgent(new OidTable(table)))
            {
                // A shorter 8-second wait, because no device is expected and Search then waits the
                // full timeout.
                Assert.Null(await FoundDevices.Search(FoundDevices.Unicast(), 8));
            }
            File.Delete(table);
        }
    }
}
