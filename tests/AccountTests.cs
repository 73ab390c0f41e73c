/*
 * Runs the account services against a local web server that serves canned cloud answers from test
 * data, and checks what each service makes of them. Each test gets a fresh server in the
 * constructor and loses it in Dispose, which also puts back the settings file that the capability
 * test overwrites. Sign-in state is set up and read back through the account service's token store
 * (SignIn, StoredToken), and API calls go through Api(). The browser and web views are played by
 * fetching the redirect URL found in the query of the URL the code opens. Effects that arrive on
 * listener threads are polled with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EasySetup.Core;
using EasySetup.Core.SSS;
using TorvoVia.ZALDENO;
using TorvoVia.ZALDENO.API;
using TorvoVia.ZALDENO.Exceptions;
using TorvoVia.ZALDENO.OAuth;
using TorvoVia.ZALDENO.WebCallback;
using VendorWebServer;
using Xunit;

// The callback listeners share the fixed port 55751 and the token store lives in one profile
// folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The account jobs (capabilities, sign-in, service pages, account API) against the cloud
    /// stand-in serving tests/data/cloud on a free loopback port; the test plays the browser.
    /// </summary>
    public class AccountTests : IClassFixture<TorvoViaFixture>, IDisposable
    {
        /// <summary>
        /// The settings file beside the assembly that holds ApplicationService; tests write their
        /// overrides here.
        /// </summary>
        private static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(ApplicationService).Assembly.Location), "settings.json");
        /// <summary>
        /// Read when the instance is built, before any test writes to SettingsPath, so Dispose can
        /// restore it.
        /// </summary>
        private readonly string shippedSettings = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json"));
        private readonly TorvoViaFixture profile;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server on a new
        /// port. Cloud.Requests records each request as "METHOD path?query", as the asserts match
        /// it.
        /// </summary>
        internal readonly WebServer Cloud = new WebServer(FreePort(), DataPath("cloud"));

        public AccountTests(TorvoViaFixture profile)
        {
            this.profile = profile;
            Cloud.Start();
        }

        public void Dispose()
        {
            Cloud.Dispose();
            // Runs after every test, also for tests that never changed the settings.
            File.WriteAllText(SettingsPath, shippedSettings);
        }

        /// <summary>
        /// Binding port 0 makes the OS choose a free port, which is read and released at once. The
        /// port is only likely to stay free. The API test uses it to get an address where nothing
        /// listens.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static string DataPath(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);

        internal static Dictionary<string, string> Query(string url) =>
            new Uri(url).Query.TrimStart('?').Split('&').Where(p => p.Contains("="))
               .ToDictionary(p => p.Split('=')[0], p => Uri.UnescapeDataString(p.Substring(p.IndexOf('=') + 1)));

        /// <summary>
        /// Polls up to 200 times with 25 ms sleeps, about 5 seconds, and returns quietly on
        /// timeout, leaving the next assert to report the failure.
        /// </summary>
        internal static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(25);
        }

        internal ZaldenoApiService Api(string baseUrl = null) =>
            new ZaldenoApiService(new ApiCommandService(baseUrl ?? Cloud.ServerUrl + "/zaldeno.example/api"));

        /// <summary>
        /// Stores a token as a completed sign-in would, with only AccessToken set.
        /// </summary>
        private static Task SignIn(string token) => new ZaldenoAccountService().SaveZaldenoAccountInfo(new TokenInfo { AccessToken = token });

        private static Task<TokenInfo> StoredToken() => new ZaldenoAccountService().LoadZaldenoAccountInfo();

        [Fact]
        public async Task Capabilities_ComeFromTheSupportServerThroughTheServerSetting()
        {
            File.WriteAllText(SettingsPath, @"{ ""DebugInformation"": { ""ServerInformation"": { ""ServerUrlOverwrite"": """ + Cloud.ServerUrl + @"/"" } } }");
            ApplicationService.Instance.Initialize(false);

            var full = await new ServiceCapabilityRequestService().GetServiceCapabilityResponse("MFC-X", "us", AppLangID.French_French);
            Assert.Equal(Cloud.ServerUrl + "/zaldeno.example/api", full.BaseUrl);
            Assert.Equal(Cloud.ServerUrl + "/zaldeno.example/login", full.LoginUrl);
            Assert.Equal(Cloud.ServerUrl + "/zaldeno.example/bplus/enroll", full.BPlusEnrollPage);
            Assert.Equal(Cloud.ServerUrl + "/zaldeno.example/bplus/api", full.CallBplusApiPageUrl);
            Assert.Equal("Connectez votre imprimante", full.BenefitPageViewTitle);
            Assert.True(full.IsSupportedEasySetup && full.IsSupportedBPlus && full.IsSupportedEuBPlus && full.isSupportedBpulusFlow);
            Assert.False(full.IsSupportedEcoproBenefit);
            // The recorded request shows the model, the country and the language code derived from
            // French_French reaching the support server as query values.
            Assert.Contains("GET /sss-api.example/capabilities/v1?model=MFC-X&country_spec=us&language=fr", Cloud.Requests);

            // A model whose answer has no setup or enrollment support still gets the API base URL.
            var apiOnly = await new ServiceCapabilityRequestService().GetServiceCapabilityResponse("ABC-200", "us", AppLangID.English_UnitedStates);
            Assert.False(apiOnly.IsSupportedEasySetup || apiOnly.IsSupportedBPlus || apiOnly.isSupportedBpulusFlow);
            Assert.Equal(Cloud.ServerUrl + "/zaldeno.example/api", apiOnly.BaseUrl);

            var unknown = await new ServiceCapabilityRequestService().GetServiceCapabilityResponse("XYZ-9", "us", AppLangID.English_UnitedStates);
            Assert.Equal("XYZ-9", unknown.ModelName);
            Assert.Equal(string.Empty, unknown.BaseUrl);
        }

        [Fact]
        public async Task Api_TokensLinkStatusServicesAndLink_AnswerFromTheCloud()
        {
            await SignIn("acc-1");
            var api = Api();

            Assert.Equal("lt-E7X001", (await api.GetLoginToken("E7X001")).Value);
            Assert.Equal("lt-acc-1", (await api.GetLoginTokenWithoutDevice()).Value);
            Assert.Equal(new[] { "rendatix_plus_us", "ecoproofficial_eu", "cmps" }, (await api.GetServiceStatus("E7X001")).Value);
            var another = (await api.GetLinkStatus("E7X002")).Value;
            Assert.Equal(DeviceLinkStatusResponse.LinkUser.another, another.GetLinkUser());

            var before = (await api.GetLinkStatus("E7X001")).Value;
            Assert.Equal(DeviceLinkStatusResponse.DeviceLinkStatus.NotLinked, before.GetStatus());
            var link = await api.LinkToService("DT-E7X001");
            Assert.True(link.Value);
            Assert.Null(link.Exception);
            var after = (await api.GetLinkStatus("E7X001")).Value;
            Assert.Equal(DeviceLinkStatusResponse.DeviceLinkStatus.Linked, after.GetStatus());
            Assert.Equal(DeviceLinkStatusResponse.LinkUser.me, after.GetLinkUser());

            // The portal URL is the given page with the cloud's login token for the device, then
            // the request source, country, language and service status appended in that order.
            var portal = await api.GetSupplyServicePortalUrl(Cloud.ServerUrl + "/zaldeno.example/portal", "E7X001", "windows_easysetup_1_selection", "us", "en", "1");
            Assert.Equal(Cloud.ServerUrl + "/zaldeno.example/portal?login_token=lt-E7X001&request_from=windows_easysetup_1_selection&country=us&language=en&service_status=1", portal.Value);
        }

        [Fact]
        public async Task Api_AlreadyLinkedUnauthorizedAndUnreachable_GiveTheirErrors()
        {
            await SignIn("acc-1");
            // A fresh server per test means this first link succeeds; linking the same device
            // again gives Value false and an InitializationAlreadyRegisteredException.
            Assert.True((await Api().LinkToService("DT-E7X001")).Value);
            var again = await Api().LinkToService("DT-E7X001");
            Assert.False(again.Value);
            Assert.IsType<InitializationAlreadyRegisteredException>(again.Exception);

            // A freshly freed port has no listener, so the call fails with a communication
            // exception that carries an error code.
            var unreachable = await Api("http://127.0.0.1:" + FreePort() + "/api").GetLinkStatus("E7X001");
            Assert.Equal("BS0101-00000044", Assert.IsType<InitializationCommunicationException>(unreachable.Exception).ErrorCode.ConvertToString());
            // A network failure leaves the stored token in place.
            Assert.Equal("acc-1", (await StoredToken())?.AccessToken);

            // The cloud no longer knows the token: the call fails and the stored token is deleted.
            await SignIn("expired");
            var refused = await Api().GetLoginTokenWithoutDevice();
            Assert.Null(refused.Value);
            Assert.IsType<ServiceUnauthorizedException>(refused.Exception);
            // The refusal also deleted the stored token.
            Assert.Null(await StoredToken());
            // With no token stored, the next call fails the same way without reaching the cloud,
            // as the request log shows.
            Assert.IsType<ServiceUnauthorizedException>((await Api().GetServiceStatus("E7X001")).Exception);
            Assert.DoesNotContain(Cloud.Requests, r => r.StartsWith("GET /zaldeno.example/api/services"));
        }

        /// <summary>
        /// Browser sign-in. Under Mono, shell-executing a URL always fails, so the login URL is the
        /// test's browser program (a quote ends the program name, the rest is its argument): it
        /// records the URL the code opens, and the test then requests the redirect URL in it.
        /// </summary>
        [Fact]
        public async Task BrowserSignIn_TokenFromTheRedirectIsStored_AndCancelIsReported()
        {
            // The fake browser script writes its first argument to opened.txt, which the test then
            // reads.
            var opened = Path.Combine(profile.Root, "opened.txt");
            var browser = Path.Combine(profile.Root, "browser");
            Directory.CreateDirectory(profile.Root);
            File.WriteAllText(browser, "#!/bin/sh\nprintf '%s\\n' \"$1\" > " + opened + "\n");
            // WaitForExit makes sure the script is executable before the login service runs it.
            Process.Start("chmod", "+x " + browser).WaitForExit();

            var states = new List<OAuthState>();
            var login = new ZaldenoLoginService();
            // The state callback can run on the listener's thread, so the list is locked on both
            // sides.
            login.Initialize(s => { lock (states) states.Add(s); });
            try
            {
                // The returned true means the page was opened; the trailing quote pair ends the
                // program name, so the generated query becomes the script's argument.
                Assert.True(login.OpenZaldenoLoginPage(browser + "\" \"", "E7X001", "<html>Complete</html>", "us", "en"));
                WaitFor(() => File.Exists(opened));
                // The recorded argument is prefixed with a dummy host so Uri can parse its query.
                var query = Query("http://x/" + File.ReadAllText(opened).Trim());
                Assert.Equal("YOUR_CLIENT_ID", query["client_id"]);
                Assert.Equal("us", query["country"]);
                using (var web = new WebClient())
                {
                    // The redirect answers with the completion HTML given to OpenZaldenoLoginPage;
                    // the state from the opened URL is sent back with the token.
                    Assert.Contains("<html>Complete</html>", web.DownloadString(query["redirect_uri"] + "?token=acc-9&token_type=Bearer&expires_in=3600&state=" + query["state"]));
                }
                WaitFor(() => states.Count == 1);
                Assert.Equal(new[] { OAuthState.Success }, states.ToArray());
                TokenInfo stored = null;
                // The token is saved after the state is reported, so the store is polled.
                WaitFor(() => (stored = StoredToken().Result) != null);
                Assert.Equal("acc-9", stored.AccessToken);

                // Deleting the record makes the next WaitFor wait for the second login URL, not
                // the first.
                File.Delete(opened);
                Assert.True(login.OpenZaldenoLoginPage(browser + "\" \"", "E7X001", null, "us", "en"));
                WaitFor(() => File.Exists(opened));
                query = Query("http://x/" + File.ReadAllText(opened).Trim());
                using (var web = new WebClient())
                {
                    // An error=access_denied redirect with no token is reported as
                    // Cancel_AuthenticationCancel.
                    web.DownloadString(query["redirect_uri"] + "?error=access_denied");
                }
                WaitFor(() => states.Count == 2);
                Assert.Equal(OAuthState.Cancel_AuthenticationCancel, states[1]);
            }
            finally
            {
                // CancelLogin stops the redirect listener even when an assert fails, so the next
                // test can use the shared callback port.
                login.CancelLogin();
            }
        }

        /// <summary>Opens a page's URL as the wizard's web view would and answers with the page's choice.</summary>
        private static string Choose(BaseWebPageListenService page, BaseWebPageListenService.StartListeningResult started, string choice, Func<bool> reported)
        {
            // Checks that listening started, answers the page's redirect_uri with the choice and
            // any state from the page URL, then waits until the callback has reported. It returns
            // the login token the page URL carried. The finally stops the listener on every path.
            try
            {
                Assert.Equal(BaseWebPageListenService.ListenState.Success, started.State);
                var query = Query(started.Url);
                using (var web = new WebClient())
                {
                    // The listener's answer must contain "Complete".
                    Assert.Contains("Complete", web.DownloadString(query["redirect_uri"] + "?" + choice + (query.ContainsKey("state") ? "&state=" + query["state"] : "")));
                }
                // reported turns true once the page's state leaves Undefined.
                WaitFor(reported);
                return query["login_token"];
            }
            finally
            {
                page.CancelListening();
            }
        }

        [Fact]
        public async Task ServicePages_CarryTheCloudsLoginToken_AndReportTheChoice()
        {
            await SignIn("acc-1");
            var api = Cloud.ServerUrl + "/zaldeno.example/api";
            var pages = Cloud.ServerUrl + "/zaldeno.example/";

            var enroll = new BpulsEnrollPageService(api);
            var enrolled = BplusEnrollState.Undefined;
            enroll.Initialize(s => enrolled = s);
            // The enrollment page's URL carries the login token for the account ("lt-acc-1"); the
            // answer enroll=3 maps to OnlyBOCBOLLink.
            Assert.Equal("lt-acc-1", Choose(enroll, await enroll.CreateUrlAndStartListening(pages + "bplus/enroll", "r", "E7X001", "MFC-X", "us", "en"),
                "token=acc-2&enroll=3", () => enrolled != BplusEnrollState.Undefined));
            Assert.Equal(BplusEnrollState.OnlyBOCBOLLink, enrolled);
            TokenInfo stored = null;
            // The token in the enrollment answer replaces the stored one, and the save is
            // asynchronous, hence the poll.
            WaitFor(() => (stored = StoredToken().Result)?.AccessToken == "acc-2");
            Assert.Equal("acc-2", stored?.AccessToken);
            // Puts "acc-1" back so the remaining pages get their login tokens from the usual
            // account.
            await SignIn("acc-1");

            var bpss = new CallingBpssApiPageListenService(api);
            var called = BpssApiState.Undefined;
            bpss.Initialize(s => called = s);
            // This page's URL carries the device's login token, and success=0 is reported as
            // Failed_NotSuccess.
            Assert.Equal("lt-E7X001", Choose(bpss, await bpss.CreateUrlAndStartListening(pages + "bplus/api", "r", "E7X001", "us", "en"),
                "success=0", () => called != BpssApiState.Undefined));
            Assert.Equal(BpssApiState.Failed_NotSuccess, called);

            var supply = new SupplyBenefitPageListenService(api);
            var selected = BenefitSelectionState.Undefined;
            supply.Initialize(s => selected = s);
            // selection=autofulfill is reported as Autofulfill.
            Choose(supply, await supply.CreateUrlAndStartListening(pages + "supplies", "r", "E7X001", "MFC-X", "us", "en"),
                "selection=autofulfill", () => selected != BenefitSelectionState.Undefined);
            Assert.Equal(BenefitSelectionState.Autofulfill, selected);

            var one = new OneBenefitPageListenService(api);
            var oneState = OneBenefitState.Undefined;
            one.Initialize(s => oneState = s);
            // selection=2 together with the enrollment flag is reported as EnrollBplus.
            Choose(one, await one.CreateUrlAndStartListening(pages + "bplus/one", "r", "E7X001", "MFC-X", "us", "en"),
                "selection=2&rendatix_plus=1", () => oneState != OneBenefitState.Undefined);
            Assert.Equal(OneBenefitState.EnrollBplus, oneState);

            var subscription = new SubscriptionBenefitPageListenService(api);
            var subscribed = SubscriptionBenefitState.Undefined;
            subscription.Initialize(s => subscribed = s);
            // The answer enroll=7 is reported as Failed_InvalidResponse_Enroll.
            Choose(subscription, await subscription.CreateUrlAndStartListening(pages + "benefit2", "r", "E7X001", "MFC-X", "us", "en"),
                "enroll=7", () => subscribed != SubscriptionBenefitState.Undefined);
            Assert.Equal(SubscriptionBenefitState.Failed_InvalidResponse_Enroll, subscribed);
        }
    }
}
