/*
 * Runs the web jobs of the core library (settings load, supported-model list, model icons and
 * download lists) against a local web server. It checks both the results and the request lines the
 * server logged. CoreWebTest gives each test a new server. On Dispose it writes the shipped
 * settings.json back beside the core assembly and reinitializes, so a rewritten file does not
 * carry over to the next test. Each test writes its own settings and calls
 * ApplicationService.Instance.Initialize before it builds a service, because the overrides take
 * effect only through that shared initialization.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EasySetup.Core;
using EasySetup.Core.CooperationSystem;
using EasySetup.Core.Log;
using EasySetup.Core.SettingInformation;
using EasySetup.Core.SupportWebSite;
using VendorWebServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A test of 014 against the vendor web stand-in (tests/data/core/web) on a free loopback port; the
    /// shipped settings.json is put back and read again after each test.
    /// </summary>
    public abstract class CoreWebTest : IDisposable
    {
        /// <summary>
        /// The file the core reads at start, next to the ApplicationService assembly; tests
        /// overwrite it, and Dispose puts it back.
        /// </summary>
        protected static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(ApplicationService).Assembly.Location), "settings.json");
        /// <summary>
        /// A snapshot of settings.json from the test output folder, taken when the test object is
        /// built and written back over SettingsPath in Dispose.
        /// </summary>
        protected readonly string shippedSettings = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json"));
        /// <summary>
        /// Each test instance gets its own server, which serves the data/core/web folder that
        /// FindData locates.
        /// </summary>
        protected readonly WebServer server = new WebServer(AccountTests.FreePort(), CoreTests.FindData("web"));

        protected CoreWebTest()
        {
            // The server starts in the constructor, so it is listening before any test body sends
            // a request.
            server.Start();
        }

        public void Dispose()
        {
            // Stops the server first. It then restores the shipped settings and reinitializes, so
            // the singleton no longer holds this test's overrides.
            server.Dispose();
            File.WriteAllText(SettingsPath, shippedSettings);
            ApplicationService.Instance.Initialize(false);
        }
    }

    /// <summary>
    /// 014's web jobs as the wizard calls them, after ApplicationService.Instance.Initialize, against
    /// the vendor web stand-in serving tests/data/core/web on a free loopback port.
    /// </summary>
    [Collection("Core settings")]
    public class CoreTests : CoreWebTest
    {

        /// <summary>
        /// Walks up from the test output folder to the first ancestor that holds
        /// data/core/&lt;name&gt;. The data is found from the build folder or from any folder above
        /// it. If the root is reached, it throws DirectoryNotFoundException carrying only the name.
        /// </summary>
        internal static string FindData(string name)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "data", "core", name);
                if (Directory.Exists(path)) return path;
            }
            throw new DirectoryNotFoundException(name);
        }

        /// <summary>Writes settings.json where the start reads it and starts as the wizard does.</summary>
        private void Start(string country = "us", string serverUrl = null)
        {
            // Turns Debug on and Trace and Critical off, so the start-up test sees LogTypeDebug
            // after Start. The model filter is used by the model list test.
            File.WriteAllText(SettingsPath, @"{
  ""DebugLogInformation"": { ""Trace"": false, ""Debug"": true, ""Critical"": false },
  ""CustomizeInformation"": { ""ModelFilterInformation"": { ""AllowModelNames"": [ ""XYZ-100"", ""ABC-200"" ], ""ExclusionModelNames"": [ ""ABC-200"" ] } },
  ""DebugInformation"": {
    ""EnvironmentInfoOverwrite"": { ""CountryCode"": """ + country + @""", ""LanguageCode"": ""en"", ""OSCode"": ""W10_0_x64"" },
    ""ServerInformation"": { ""ServerUrlOverwrite"": """ + (serverUrl ?? server.ServerUrl + "/") + @""" } }
}");
            ApplicationService.Instance.Initialize(false);
        }

        [Fact]
        public void StartUp_LoadsSettingsBesideTheAssemblyAndSetsTheLogFlags()
        {
            File.WriteAllText(SettingsPath, shippedSettings);
            ApplicationService.Instance.Initialize(false);
            // The shipped settings leave only the Critical log flag set and classify XYZ-100 as
            // the newest model generation.
            Assert.Equal(DebugLog.LogTypeCritical, DebugLog.Instance.OutputFlag);
            Assert.Equal(ModelGenerationTypes.Newest, ApplicationService.Instance.Settings.ModelGenerationInformation.GetModelGenerationType("XYZ-100"));
            // no customized choice is shipped: sending information follows the region (GeoInfoService; under Mono, kernel32 is missing)
            Func<Func<bool>, object> outcome = f => { try { return f(); } catch (Exception e) { return e.GetType(); } };
            Assert.Equal(outcome(GeoInfoService.IsSendInfomationDefault), outcome(() => DefaultSettingService.Instance.SendInfomationAgreed));

            // Start replaces the shipped file. The second Initialize on the same singleton picks
            // up the new log flag and server URL.
            Start();
            Assert.Equal(DebugLog.LogTypeDebug, DebugLog.Instance.OutputFlag);
            Assert.Equal(server.ServerUrl + "/", ApplicationService.Instance.Settings.DebugInformation.ServerInformation.ServerUrlOverwrite);
        }

        [Fact]
        public void Settings_DownloadFolder_IsKeptAsAFullPathAndDefaultsWhenNull()
        {
            var folder = Path.Combine(Path.GetTempPath(), "Desktop", "Setup");
            File.WriteAllText(SettingsPath, @"{ ""CustomizeInformation"": { ""DownloadDirectoryPath"": """ + folder + @""" } }");
            ApplicationService.Instance.Initialize(false);
            // A full path in the setting comes back unchanged. A JSON null, as in the next write,
            // falls back to DirectoryManager.DownloadDirectoryPath.
            Assert.Equal(folder, DefaultSettingService.Instance.DownloadDirectoryPath);

            File.WriteAllText(SettingsPath, @"{ ""CustomizeInformation"": { ""DownloadDirectoryPath"": null } }");
            ApplicationService.Instance.Initialize(false);
            Assert.Equal(DirectoryManager.DownloadDirectoryPath, DefaultSettingService.Instance.DownloadDirectoryPath);
        }

        [Fact]
        public async Task ModelList_ReturnsTheServersModelsFilteredBySettings()
        {
            Start();
            var result = await new SupportModelRequestService().GetSupportModelList();

            Assert.Equal(SupportModelRequestError.None, result.Error);
            Assert.Equal(CooperationSystemServerError.None, result.ProductInfo.Error);
            // Assert.Single checks that there is exactly one country entry and returns it.
            var country = Assert.Single(result.ProductInfo.ProductInfoCountries);
            // The written settings allow XYZ-100 and ABC-200 but also exclude ABC-200, so only
            // XYZ-100 may remain.
            Assert.Equal(new[] { "XYZ-100" }, country.ProductList.Select(e => e.Name));
            // BaseURL ends in "prod=". The download list test appends a product Code to it to
            // build the list URL.
            Assert.Equal(server.ServerUrl + "/dl.vendor.example/list?prod=", country.BaseURL);
            Assert.Contains("GET /update.vendor.example/device/redirect.aspx?country=us&lang=en&os=W10_0_x64&redirecttype=7", server.Requests);
        }

        [Fact]
        public async Task ModelList_ServerResultCodeAndUnreachableServerGiveTheirErrors()
        {
            // A region the server refuses is still a successful request: the transport error stays
            // None, and the refusal is reported in ProductInfo.Error.
            Start(country: "zz");
            var refused = await new SupportModelRequestService().GetSupportModelList();
            Assert.Equal(SupportModelRequestError.None, refused.Error);
            Assert.Equal(CooperationSystemServerError.UnsupportedRegion, refused.ProductInfo.Error);

            // An unreachable server gives ConnectionFailure and no ProductInfo at all, so callers
            // must check Error before they read ProductInfo.
            Start(serverUrl: "http://127.0.0.1:" + AccountTests.FreePort() + "/");
            var unreachable = await new SupportModelRequestService().GetSupportModelList();
            Assert.Equal(SupportModelRequestError.ConnectionFailure, unreachable.Error);
            Assert.Null(unreachable.ProductInfo);
        }

        [Fact]
        public async Task ModelIcon_IsDownloadedOnceAndCached()
        {
            Start();
            var url = server.ServerUrl + "/img.vendor.example/icons/xyz100.png";

            // Each call uses a new service instance, so the cache shown below outlives any single
            // service.
            var first = await new DeviceIconRequestService().GetIconAsync(url);
            var second = await new DeviceIconRequestService().GetIconAsync(url);
            var missing = await new DeviceIconRequestService().GetIconAsync(server.ServerUrl + "/img.vendor.example/icons/none.png");

            Assert.Equal(File.ReadAllBytes(Path.Combine(FindData("web"), "img.vendor.example/icons/xyz100.png")), File.ReadAllBytes(first.IconPath));
            Assert.Equal(first.IconPath, second.IconPath);
            // The server logged only one GET for the icon, so the second call was served from the
            // cached file at the same path.
            Assert.Single(server.Requests, "GET /img.vendor.example/icons/xyz100.png");
            // A path the server does not have gives a null IconPath, not an exception.
            Assert.Null(missing.IconPath);
        }

        [Fact]
        public async Task DownloadList_ReturnsThePackagesOfTheChosenModel()
        {
            Start();
            // Builds the list URL the way the model list gives it: BaseURL followed by the first
            // product's Code, giving ...list?prod=<code>.
            var product = (await new SupportModelRequestService().GetSupportModelList()).ProductInfo.ProductInfoCountries[0];
            var result = await new DownloadListRequestService().GetDownloadList(product.BaseURL + product.ProductList[0].Code);

            Assert.Equal(DownloadListRequestError.None, result.Error);
            Assert.Equal(server.ServerUrl + "/dl.vendor.example/files/xyz100_full.exe", result.GetFullPackageInfo().GetDefaultFileLanguageInfo().URL);
            Assert.Equal(server.ServerUrl + "/dl.vendor.example/files/xyz100_wlan.zip", result.GetWlanWizPackageInfo().GetDefaultFileLanguageInfo().URL);
            // A package can exist with no file for the default language, while the firmware tool
            // package is missing entirely, so callers must null-check at both levels.
            Assert.Null(result.GetIPrintAndScanPackageInfo().GetDefaultFileLanguageInfo());
            Assert.Null(result.GetFirmwareUpdateToolPackageInfo());
        }

        [Fact]
        public async Task DownloadList_UnknownProductAndUnreachableServerFailToConnect()
        {
            Start();
            var unknown = await new DownloadListRequestService().GetDownloadList(server.ServerUrl + "/dl.vendor.example/list?prod=none");
            var unreachable = await new DownloadListRequestService().GetDownloadList("http://127.0.0.1:" + AccountTests.FreePort() + "/dl.vendor.example/list?prod=xyz100");

            // An unknown product is reported as ConnectionFailure, the same as an unreachable
            // host, so the two cannot be told apart by Error.
            Assert.Equal(DownloadListRequestError.ConnectionFailure, unknown.Error);
            Assert.Equal(DownloadListRequestError.ConnectionFailure, unreachable.Error);
            // A failed list returns null for every package getter tried here, starting with the
            // full package.
            Assert.Null(unreachable.GetFullPackageInfo());
        }
    }
}
