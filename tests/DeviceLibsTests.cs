/*
 * Tests three device libraries on their own: the client for an HTTP-to-USB bridge process, the
 * local status message table, and the parser for a device's subscription bytes. The bridge tests
 * start a local BridgeServer that reads its devices from data/bridge-devices.txt, point the client
 * wrapper at the test output folder, and check each result by ResultCode and URL. The other tests
 * build their objects directly and compare each getter with fixed values.
 */
using System;
using System.Globalization;
using System.IO;
using HttpToUsbBridgeClient;
using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo;
using Norvirex.AppDevKit.Query2.StatusMessageResourceLib.StatusMessage;
using Xunit;
using static HttpToUsbBridgeClient.BridgeClient;

namespace Tests
{
    /// <summary>HttpToUsbBridgeClient (013) against the bridge stand-in (stubs/HttpToUsbBridge).</summary>
    public class BridgeClientTests
    {
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Without SetBridgeDirPath the wrapper reports BridgeIsNotExist. With the folder set, it
        /// can reach the BridgeServer a test starts.
        /// </summary>
        private static BridgeClientWrapper NewWrapper()
        {
            var wrapper = new BridgeClientWrapper("Rendatix");
            // The stand-in's HttpToUsbBridge.exe lies beside the tests.
            wrapper.SetBridgeDirPath(BaseDir);
            return wrapper;
        }

        [Fact]
        public void GetDeviceUrl_ReturnsTheListedDevicesUrl()
        {
            using (var bridge = new HttpToUsbBridge.BridgeServer(Path.Combine(BaseDir, "data", "bridge-devices.txt")))
            {
                bridge.Start();
                var wrapper = NewWrapper();
                // The connection probe must succeed before the lookups are checked.
                Assert.Equal(ResultCode.NoErrors, wrapper.CanConnectToBridge());
                Assert.Equal((ResultCode.NoErrors, "http://localhost:8080"), wrapper.GetDeviceUrl("04f9", "0001"));
                Assert.Equal((ResultCode.NoErrors, "http://localhost:51234"), wrapper.GetDeviceUrl("04F9", "02A1"));
                // A product id that is not in the list gives NotFoundDevice.
                Assert.Equal(ResultCode.NotFoundDevice, wrapper.GetDeviceUrl("04f9", "7777").Code);
                // a failed lookup is not kept for the identifier
                Assert.Equal(ResultCode.NotFoundDevice, wrapper.GetDeviceUrl("04f9", "7777", "id").Code);
                Assert.Equal(ResultCode.NotFoundDevice, wrapper.GetDeviceUrl("04f9", "7777", "id").Code);
            }
        }

        [Fact]
        public void NoBridge_GivesTheErrorResults()
        {
            // A wrapper with no bridge folder fails on the missing bridge.
            Assert.Equal(ResultCode.BridgeIsNotExist, new BridgeClientWrapper("Rendatix").CanConnectToBridge());
            var wrapper = NewWrapper();
            // With the folder set but no bridge running, the probe fails with ApiPortNumOutOfRange
            // instead.
            Assert.Equal(ResultCode.ApiPortNumOutOfRange, wrapper.CanConnectToBridge());
            // With no bridge running, a lookup returns OtherFailure with an empty string, not
            // null.
            Assert.Equal((ResultCode.OtherFailure, ""), wrapper.GetDeviceUrl("04f9", "0001", ""));
            // The three-character id "4f9" gives InvalidArgument even with no bridge running, so
            // the argument check comes before any connection attempt.
            Assert.Equal(ResultCode.InvalidArgument, wrapper.GetDeviceUrl("4f9", "0001", "x").Code);

            // a bridge that starts after a failed probe is found by the next one
            using (var bridge = new HttpToUsbBridge.BridgeServer(Path.Combine(BaseDir, "data", "bridge-devices.txt")))
            {
                bridge.Start();
                // The same wrapper that failed above now succeeds, so a failed probe leaves no
                // state that blocks the next one.
                Assert.Equal(ResultCode.NoErrors, wrapper.CanConnectToBridge());
            }
        }
    }

    public class StatusMessageTests
    {
        [Fact]
        public void LocalStatusMessage_GivesMessageAndTypeByDeviceType()
        {
            // The device type chooses the wording: code 10006 reads "Toner low" here and "Ink low"
            // for ColorPrinter.
            var laser = new LocalStatusMessage(DeviceType.Laser, new CultureInfo("en-US"));
            Assert.Equal("Paper jam", laser.GetMessage(40022));
            Assert.Equal(StatusType.Error, laser.GetStatusType(40022));
            Assert.Equal("Toner low", laser.GetMessage(10006));

            // The fr-FR culture still yields the English text in this test.
            var ink = new LocalStatusMessage(DeviceType.ColorPrinter, new CultureInfo("fr-FR"));
            Assert.Equal("Ink low", ink.GetMessage(10006));
            Assert.Equal(StatusType.Warning, ink.GetStatusType(10006));

            // With no culture given, DailySheet reads 40022 as "Document jam", where Laser reads
            // "Paper jam".
            var sheet = new LocalStatusMessage(DeviceType.DailySheet);
            Assert.Equal("Document jam", sheet.GetMessage(40022));

            // An unknown code gives null and StatusType.Unknown rather than throwing.
            Assert.Null(laser.GetMessage(12345));
            Assert.Equal(StatusType.Unknown, laser.GetStatusType(12345));
        }
    }

    public class SubscInformationTests
    {
        [Fact]
        public void SubscriptionDevice_ReadsTheDisplayBlocks()
        {
            // id, enable, size, value ... 0xFF ends the blocks.
            var info = new SubscInformation(new byte[] { 0, 1, 1, 1, 16, 1, 1, 1, 17, 1, 1, 0, 19, 1, 1, 1, 20, 1, 1, 1, 0xFF });
            Assert.True(info.IsInSubscriptionMode);
            Assert.False(info.ShouldDisplayInkLow);
            Assert.True(info.ShouldDisplaySupplyEcomSite);
            Assert.False(info.ShouldDisplayLifePageStatus);
            Assert.True(info.ShouldDisplayLifePageAnnotation);
            Assert.True(info.IsEcoProRental);
        }

        [Fact]
        public void NonSubscriptionDevice_ShowsTheOldDisplayAndIgnoresLaterBlocks()
        {
            // When the device is not in subscription mode, ink low and life page status are shown
            // and the life page annotation is not, whatever the later blocks hold.
            var info = new SubscInformation(new byte[] { 0, 1, 1, 0, 16, 1, 1, 1, 19, 1, 1, 1, 0xFF });
            Assert.False(info.IsInSubscriptionMode);
            Assert.True(info.ShouldDisplayInkLow);
            Assert.True(info.ShouldDisplaySupplyEcomSite);
            Assert.True(info.ShouldDisplayLifePageStatus);
            Assert.False(info.ShouldDisplayLifePageAnnotation);
        }
    }
}
