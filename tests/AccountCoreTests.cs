/*
 * Tests the account flows against a local WebServer. Each test instance writes settings.json so
 * the application's server URL points at that server, then re-initializes ApplicationService;
 * Dispose writes back the settings read before the overwrite and re-initializes again. Answer
 * plays the browser by requesting the page's redirect_uri, and Reported waits for the callback the
 * service then invokes. Each test first deletes or saves the account info, so every test starts
 * from a known sign-in state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using EasySetup.Core;
using EasySetup.Core.BPlus;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.SSS;
using EasySetup.Core.ZALDENO;
using TorvoVia.ZALDENO;
using VendorWebServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The account jobs through 014's services as the wizard calls them: the capability manager the
    /// wizard fills, the sign-in page inside the wizard and the service pages (the test plays the
    /// web view: it requests the callback URL the page would redirect to), against the cloud
    /// stand-in and, for the printer's supply counts, the SNMP agent stand-in with the search tests' table.
    /// </summary>
    [Collection("snmp")]
    public class AccountCoreTests : IClassFixture<TorvoViaFixture>, IClassFixture<SearchAgentFixture>, IDisposable
    {
        private static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(ApplicationService).Assembly.Location), "settings.json");
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the shipped
        /// settings before the constructor overwrites SettingsPath.
        /// </summary>
        private readonly string shippedSettings = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json"));
        private readonly TorvoViaFixture profile;
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own server on a
        /// fresh port, and its own device below.
        /// </summary>
        private readonly WebServer cloud = new WebServer(AccountTests.FreePort(), AccountTests.DataPath("cloud"));
        /// <summary>
        /// The fourth argument, E7X001, is the serial the pages receive as device_serial_no and
        /// that appears in lt-E7X001.
        /// </summary>
        private readonly FoundDeviceInfo device = new FoundDeviceInfo("Rendatix MFC-X", "node", "127.0.0.1", "E7X001", "", "", 0, 0, ConnectionTypes.Network) { PanelTypes = PanelTypes.LED };

        public AccountCoreTests(TorvoViaFixture profile)
        {
            this.profile = profile;
            cloud.Start();
            // The override ends in "/", so page URLs built from it read like ServerUrl +
            // "/zaldeno.example/…"; WebServer replaces {ServerUrl} in the data files the same way,
            // which is why the tests expect URLs under cloud.ServerUrl.
            File.WriteAllText(SettingsPath, @"{ ""DebugInformation"": { ""ServerInformation"": { ""ServerUrlOverwrite"": """ + cloud.ServerUrl + @"/"" } } }");
            // Re-initializing after the write makes the overwritten settings the ones the services
            // below use.
            ApplicationService.Instance.Initialize(false);
        }

        public void Dispose()
        {
            // The server is closed first; then the shipped settings are written back and reloaded,
            // so later test classes don't see this instance's server URL.
            cloud.Dispose();
            File.WriteAllText(SettingsPath, shippedSettings);
            ApplicationService.Instance.Initialize(false);
        }

        private static Task SignIn(string token) => new ZaldenoAccountService().SaveZaldenoAccountInfo(new TokenInfo { AccessToken = token });

        private static Task<ServiceCapability> Capability(string model) =>
            new ServiceCapabilityRequestService().GetServiceCapabilityResponse(model, "us", AppLangID.English_UnitedStates);

        /// <summary>Requests the page's callback URL with the page's answer, as its web view would.</summary>
        private static Dictionary<string, string> Answer(ListeningResult started, string answer)
        {
            // A page whose listener failed to start has no URL to answer, so the test stops here.
            Assert.Equal(ServiceListenState.Success, started.State);
            var query = AccountTests.Query(started.Url);
            using (var web = new WebClient())
            {
                web.DownloadString(query["redirect_uri"] + "?" + answer + (query.ContainsKey("state") ? "&state=" + query["state"] : ""));
            }
            // Returns the page URL's own parameters so a test can check what the page was sent.
            return query;
        }

        private static T Reported<T>(List<T> results)
        {
            // The callback runs after the HTTP answer, not during DownloadString, so the list is
            // polled first; Assert.Single then also fails if more than one result was reported.
            AccountTests.WaitFor(() => results.Count > 0);
            return Assert.Single(results);
        }

        [Fact]
        public async Task CapabilityManager_FilledAsTheWizardDoes_FindsTheDevicesCapability_AndTheOsRuleGatesEveryOffer()
        {
            // Capabilities are fetched with no stored account.
            await new ZaldenoAccountService().DeleteZaldenoAccountInfo();
            var manager = new ServiceCapabilityManager();
            foreach (var model in new[] { "Rendatix XYZ-9", "Rendatix MFC-X" })
            {
                // Adds each model's capability in turn, as the wizard fills the manager.
                manager.AddCapability(await Capability(model));
            }

            // The device's own capability; a list of bare names gets the vendor prefix and skips
            // models that have no sign-in.
            var capability = manager.GetServiceCapability(device);
            Assert.Equal(cloud.ServerUrl + "/zaldeno.example/benefit2", capability.EcoProOnlyPageUrl);
            Assert.True(capability.IsSupportedEasySetup && capability.IsSupportedEuBPlus && capability.IsSupportedEcoproBenefit && capability.isSupportedBpulusFlow);
            Assert.Same(capability, manager.GetServiceCapability(new List<string> { "XYZ-9", "MFC-X" }));
            // The one-name list gives null, while the two-name list above gives the MFC-X
            // capability.
            Assert.Null(manager.GetServiceCapability(new List<string> { "XYZ-9" }));
            // A model with no capability of its own gets an object with an empty ModelName, not
            // null.
            Assert.Equal("", manager.GetServiceCapability(new FoundDeviceInfo("Rendatix ABC-200", "n", "127.0.0.1", "S", "", "", 0, 0, ConnectionTypes.Network)).ModelName);

            // Every offer follows the OS version rule (Windows 10 or later), which this machine's
            // reported version does not meet; past it, the EU offer replaces both B+ and the benefit offer.
            var os = Environment.OSVersion.Version.Major >= 10;
            // The expectations are computed from this machine's version, so the test holds on
            // either side of the rule.
            Assert.Equal(os, manager.IsSupportedOS());
            Assert.Equal(new[] { os, os, os, os, os, os, os },
                new[] { manager.IsServiceSupported(), manager.IsBPlusServiceSupported(), manager.IsServiceOfferSupported(), manager.IsSupplyBenefitViewSupported(),
                        manager.IsZALDENOWebviewLoginSupported(), manager.ShouldServiceSetup(device), manager.ShouldServiceOfferSetup(device) });
            // These two are false whatever the OS.
            Assert.False(manager.ShouldBPlusServiceSetup(device));
            Assert.False(manager.ShouldBenefitServiceSetup(device));
        }

        [Fact]
        public async Task LoginPageInTheWizard_StoresTheTokenAndReportsLogin_ThenCancelAndAnInvalidAnswer()
        {
            await new ZaldenoAccountService().DeleteZaldenoAccountInfo();
            var service = new ZaldenoSetupService(device, await Capability("Rendatix MFC-X"));
            try
            {
                var results = new List<LoginResult>();
                // "cancel=0" with a token is the successful sign-in; the returned query holds the
                // page URL's parameters.
                var query = Answer(service.GetPreZaldenoLoginPageUrl(r => results.Add(r), "us", AppLangID.English_UnitedStates), "token=acc-1&cancel=0");
                // A second request also gives a URL; only its prefix is checked.
                Assert.StartsWith(cloud.ServerUrl + "/zaldeno.example/login?", service.GetPreZaldenoLoginPageUrl(r => { }, "us", AppLangID.English_UnitedStates).Url);
                Assert.Equal(("Rendatix MFC-X", "E7X001", "account-initial"), (query["device_model"], query["device_serial_no"], query["utm_campaign"]));
                Assert.Matches("^windows_easysetup_.+_initial$", query["request_from"]);
                Assert.Equal(LoginResult.Login, Reported(results));
                // The wizard then reads the account's login token with the stored token.
                Assert.Equal("lt-acc-1", await service.GetLoginTokenWithoutDevice(false));

                // Cleared before each answer so Reported sees just that answer's result.
                results.Clear();
                Answer(service.GetPreZaldenoLoginPageUrl(r => results.Add(r), "us", AppLangID.English_UnitedStates), "cancel=1");
                Assert.Equal(LoginResult.Cancel, Reported(results));
                results.Clear();
                // "cancel=x" is neither 0 nor 1, which is reported as Failed.
                Answer(service.GetPreZaldenoLoginPageUrl(r => results.Add(r), "us", AppLangID.English_UnitedStates), "cancel=x");
                Assert.Equal(LoginResult.Failed, Reported(results));
            }
            finally
            {
                // Stops the listeners the page requests started, even when an assertion fails.
                service.CancelListening();
            }
        }

        [Fact]
        public async Task ServicePages_FromTheCapability_ReportTheUsersChoice()
        {
            // The stored account token is what later appears on the pages as lt-acc-1.
            await SignIn("acc-1");
            var pages = cloud.ServerUrl + "/zaldeno.example/";
            var service = new BPlusSetUpService(device, await Capability("Rendatix MFC-X"));
            try
            {
                var enrolled = new List<BplusEnrollResult>();
                var started = await service.GetBplusEnrollPageAsync(r => enrolled.Add(r), "us", AppLangID.English_UnitedStates);
                Assert.StartsWith(pages + "bplus/enroll?", started.Url);
                var query = Answer(started, "enroll=1");
                Assert.Equal(("lt-acc-1", "benefit-setup"), (query["login_token"], query["utm_campaign"]));
                Assert.Equal("old", query["new_printer"]);
                Assert.Equal(BplusEnrollResult.Enroll, Reported(enrolled));

                var called = new List<BpssApiResult>();
                query = Answer(await service.GetCallBplusApiPageAsync(r => called.Add(r), "us", AppLangID.English_UnitedStates), "success=1");
                // This page carries the device-based token lt-E7X001, not the account's lt-acc-1.
                Assert.Equal("lt-E7X001", query["login_token"]);
                Assert.Equal(BpssApiResult.Success, Reported(called));

                var selected = new List<BenefitSelectionResult>();
                Answer(await service.GetSupplyBenefitPageAsync(r => selected.Add(r), "us", AppLangID.English_UnitedStates), "selection=buysupplies");
                Assert.Equal(BenefitSelectionResult.Buysupplies, Reported(selected));

                var one = new List<OneBenefitSelectionResult>();
                // Both selection=1 and subscription=1 together give EnrollSubscription.
                Answer(await service.GetOneBenefitPageUrlAsync(r => one.Add(r), "us", AppLangID.English_UnitedStates), "selection=1&subscription=1");
                Assert.Equal(OneBenefitSelectionResult.EnrollSubscription, Reported(one));

                var subscribed = new List<SubscriptionBenefitResult>();
                started = await service.GetSubscriptionBenefitPageUrlAsync(r => subscribed.Add(r), "us", AppLangID.English_UnitedStates);
                Assert.StartsWith(pages + "benefit2?", started.Url);
                Answer(started, "enroll=0");
                Assert.Equal(SubscriptionBenefitResult.NotEnroll, Reported(subscribed));
            }
            finally
            {
                service.CancelListening();
            }
        }

        [Fact]
        public async Task BenefitShopAndRedirectPages_CarryTheDeviceAndRegion()
        {
            await SignIn("acc-1");
            var capability = await Capability("Rendatix MFC-X");
            // The device and capability objects belong to this test's instance, so setting
            // ServicesList here does not carry into other tests.
            device.ServicesList = new List<ServiceType> { ServiceType.Bplus };
            var service = new BPlusSetUpService(device, capability);

            // Country "us" and French_French end up as country=us and language=fr in the URL
            // checked below.
            var benefit = service.GetBenefitPageURL("us", AppLangID.French_French);
            Assert.StartsWith(cloud.ServerUrl + "/zaldeno.example/benefit?request_from=windows_easysetup_", benefit);
            Assert.EndsWith("_selection&country=us&language=fr&device_model=Rendatix%20MFC-X&device_serial_no=E7X001&service_type=0&service_status=1"
                + "&utm_source=easy-setup&utm_medium=app&utm_campaign=benefit-setup&utm_content=", benefit);

            Assert.Equal("https://shop-us.example/supplies-and-accessories-search-result?q=MFC-X", service.GetOnlineShopURL("us", AppLangID.French_French));
            // With country "CA", the CA shop address is returned and the language is added as a
            // parameter.
            Assert.Equal("https://www.shop-ca.example/genuine-ink-toner/c/Genuine-ink-toner?model=MFC-X&language=fr", service.GetOnlineShopURL("CA", AppLangID.French_French));

            // Under Mono a URL can't be shell-opened, so the redirect page is the test's browser
            // program (a quote ends the program name): it records the portal URL the code opens.
            var opened = Path.Combine(profile.Root, "portal.txt");
            var browser = Path.Combine(profile.Root, "portal-browser");
            Directory.CreateDirectory(profile.Root);
            // The script writes its first argument, the URL the code opens, to portal.txt.
            File.WriteAllText(browser, "#!/bin/sh\nprintf '%s\\n' \"$1\" > " + opened + "\n");
            Process.Start("chmod", "+x " + browser).WaitForExit();
            // The quote closes the program name, so what the code appends after the redirect
            // address (the query) reaches the script as its first argument; hence the recorded
            // text starts with "?login_token".
            capability.RedirectPageUrl = browser + "\" \"";
            Assert.True(await service.OpenRedirectPage("de", AppLangID.French_French));
            // The browser process runs on its own, so the test waits for the file.
            AccountTests.WaitFor(() => File.Exists(opened));
            Assert.StartsWith("?login_token=lt-E7X001&request_from=windows_easysetup_", File.ReadAllText(opened));
            // Trim drops the newline printf adds after the URL.
            Assert.EndsWith("_selection&country=de&language=fr&service_status=1&utm_source=easy-setup&utm_medium=app&utm_campaign=benefit-setup&utm_content=", File.ReadAllText(opened).Trim());
        }
    }
}
