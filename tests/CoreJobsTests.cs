/*
 * Tests the setup-guidance URL lookup, the consent send and the thank-you page URL. Before each
 * job it rewrites settings.json and runs ApplicationService.Instance.Initialize again, so the job
 * sees the overridden country, language, OS and server URL. The GET and POST lines that the local
 * web server keeps in server.Requests show which calls were made and what query or body they
 * carried. The base class starts that server for each test and restores the shipped settings on
 * Dispose. The "Core settings" collection keeps these tests from running in parallel with the
 * other tests that rewrite the same file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EasySetup.Core;
using EasySetup.Core.BidServer;
using EasySetup.Core.ConsentManagement;
using EasySetup.Core.CooperationSystem;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.MIB;
using EasySetup.Core.SupportWebSite;
using VendorWebServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 014's setup-guidance job (InitialSetupGuidance dialog) and consent record (SetupComplete page)
    /// as the wizard calls them, after ApplicationService.Instance.Initialize, against the vendor web
    /// stand-in on a free loopback port.
    /// </summary>
    [Collection("Core settings")]
    public class CoreJobsTests : CoreWebTest
    {

        /// <summary>
        /// Writes a settings file that holds only the debug overrides, then reinitializes so the
        /// next service call uses this server URL and country. The JSON is built by concatenation,
        /// so the arguments must not contain double quotes.
        /// </summary>
        private static void Start(string serverUrl, string country = "us")
        {
            File.WriteAllText(SettingsPath, @"{
  ""DebugInformation"": {
    ""EnvironmentInfoOverwrite"": { ""CountryCode"": """ + country + @""", ""LanguageCode"": ""en"", ""OSCode"": ""W10_0_x64"" },
    ""ServerInformation"": { ""ServerUrlOverwrite"": """ + serverUrl + @""" } }
}");
            ApplicationService.Instance.Initialize(false);
        }

        /// <summary>
        /// One device for every test: model "Rendatix XYZ-100", serial E7X001, and a capability of
        /// LED panel, fax true, cordless phone false, shake BK and scan true. The guidance query
        /// expects these as
        /// device=XYZ-100&amp;panel=led&amp;fax=y&amp;cordless_phone=n&amp;shake=bk&amp;scan=y.
        /// </summary>
        private static FoundDeviceInfo Device() =>
            new FoundDeviceInfo("Rendatix XYZ-100", "BRN001", "127.0.0.1", "E7X001", "00:11:22:33:44:55", "", 0, 0, ConnectionTypes.Network)
            {
                DeviceSetupGuideCapability = new DeviceSetupGuideCapability(InstallPanelType.Led, true, false, CTGShakeType.BK, true),
            };

        [Fact]
        public async Task GuidanceUrl_IsTheManualUrlTheServerGivesForTheDeviceAndItsCapability()
        {
            // As the expected request lines show, the override URL is followed by the vendor host
            // name as the first path segment, so one local server answers for every host.
            Start(server.ServerUrl + "/");
            var result = await new DeviceSetupGuidanceRequestService().GetGuidanceUrl(Device());

            Assert.Equal(DeviceSetupGuidanceRequestError.None, result.Error);
            Assert.Equal(server.ServerUrl + "/manual.vendor.example/xyz100/setup.html", result.SetupGuidanceUrl);
            // The query carries the overridden country and language and the device fields traced
            // from Device(); the "Rendatix " prefix is gone from the model name.
            Assert.Contains("GET /update.vendor.example/device/redirect.aspx?country=us&lang=en&device=XYZ-100&redirecttype=8&panel=led&fax=y&cordless_phone=n&shake=bk&scan=y", server.Requests);
        }

        [Fact]
        public async Task GuidanceUrl_UnreachableServerIsAServerConnectionFailure()
        {
            // Nothing listens on a freshly chosen free port, so the connection fails. The service
            // reports this as ServerConnectionFailure with a null URL rather than throwing.
            Start("http://127.0.0.1:" + AccountTests.FreePort() + "/");
            var result = await new DeviceSetupGuidanceRequestService().GetGuidanceUrl(Device());

            Assert.Equal(DeviceSetupGuidanceRequestError.ServerConnectionFailure, result.Error);
            Assert.Null(result.SetupGuidanceUrl);
        }
    
        [Fact]
        public async Task Consent_IsRecordedAtTheServerWhereTheTransferCheckPermitsIt()
        {
            Start(server.ServerUrl + "/");
            // With useTestServer the transfer check goes to the StagingCheckTransfer endpoint, and
            // the consent is posted only after that check permits the country.
            var result = await new LAMgmtService(Device(), AppLangID.English_UnitedStates, useTestServer: true).TrySendAgreementAsync();

            Assert.Equal(LAMgmtResultCode.Success, result.ResultCode);
            Assert.Contains("GET /dev-check-transfer.vendor.example/api/StagingCheckTransfer?code=YOUR_TEST_TRANSFER_PERMIT_CHECK_CODE&country=us", server.Requests);
            // Assert.Single requires exactly one consent POST and returns its logged line. The
            // next asserts search that line's JSON body: the serial appears as CLIENT_ID and the
            // document id ends in EN-US for English_UnitedStates.
            var post = Assert.Single(server.Requests, e => e.StartsWith("POST /global.azure-devices-provisioning.net/YOUR_TEST_ID_SCOPE/registrations/test-pc-1/consent "));
            Assert.Contains("\"CLIENT_ID\":\"E7X001\"", post);
            Assert.Contains("\"CONSENT_DOCUMENT_ID\":\"BILPE0001-001-00EN-US\"", post);
            Assert.Contains("\"PRODUCT_SERIES_NAME\":\"XYZ-100\"", post);
        }

        [Fact]
        public async Task Consent_IsNotSentWhereTheTransferCheckRefusesOrTheDeviceIsUnknown()
        {
            // The transfer check refuses country zz, so the first send stops with
            // TransferPermissionError. The second send has a null device and fails with
            // NoDeviceParameterError.
            Start(server.ServerUrl + "/", country: "zz");
            var refused = await new LAMgmtService(Device(), AppLangID.English_UnitedStates, useTestServer: true).TrySendAgreementAsync();
            var noDevice = await new LAMgmtService(null, AppLangID.English_UnitedStates, useTestServer: true).TrySendAgreementAsync();

            Assert.Equal(LAMgmtResultCode.TransferPermissionError, refused.ResultCode);
            Assert.Equal(LAMgmtResultCode.NoDeviceParameterError, noDevice.ResultCode);
            // Neither failure may reach the consent POST.
            Assert.DoesNotContain(server.Requests, e => e.StartsWith("POST "));
        }
    
        /// <summary>
        /// Wraps CreateUrl in a public property so the test can read the URL that the page service
        /// builds.
        /// </summary>
        private class ThankyouPage : ThankyouPageService
        {
            public ThankyouPage(FoundDeviceInfo device) : base(device) { }
            public string Url => CreateUrl();
        }

        [Fact]
        public void ThankyouPage_UrlIsBuiltFromTheShippedSettingAndTheDevice()
        {
            // Starts from the shipped settings and inserts the environment override at the start
            // of their DebugInformation section. The thank-you base URL then comes from the
            // shipped file, while country and language are fixed. This only works if the shipped
            // text contains that exact opening.
            File.WriteAllText(SettingsPath, shippedSettings.Replace(@"""DebugInformation"": {",
                @"""DebugInformation"": { ""EnvironmentInfoOverwrite"": { ""CountryCode"": ""us"", ""LanguageCode"": ""en"", ""OSCode"": ""W10_0_x64"" },"));
            ApplicationService.Instance.Initialize(false);
            // BID is read after Initialize; the expected URL embeds it, and the last assert
            // requires it to be non-empty.
            var bid = BidManagementService.Instance.BID;

            Assert.Equal("https://www.vendor.example/thankyou/?country=us&lang=en&model=XYZ-100&serial=E7X001&bid=" + bid + "&app=ESWin", new ThankyouPage(Device()).Url);
            Assert.False(string.IsNullOrEmpty(bid));
        }
    }
}
