/*
 * Drives the wizard's first pages against a local web server configured through settings.json.
 * Each test writes that file via Start, re-initializes ApplicationService, registers its pages in
 * the shared SubViewModelContainer and triggers them through their load command or button
 * handlers. Pages that move by themselves are awaited through LoadAndWaitForNext, which turns
 * TransitionWithoutUserOperationEvent into a bounded, awaitable result. Dispose undoes what the
 * tests changed so later tests in the "Core settings" collection start from the shipped
 * configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EasySetup.App;
using EasySetup.App.ViewModel.DispObj;
using EasySetup.App.ViewModel.Sub;
using EasySetup.Core;
using VendorWebServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The wizard's first pages (012) walked as MainViewModel joins them: one shared
    /// SetupInformationContainer, the pages registered in SubViewModelContainer, the page's own
    /// load command, and a page's automatic move (TransitionWithoutUserOperationEvent) or its Next
    /// button leading to its NextViewID. The web pages ask the vendor web stand-in
    /// (tests/data/core/web) through ServerUrlOverwrite.
    /// </summary>
    [Collection("Core settings")]
    public class AppTests : IDisposable
    {
        private static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(ApplicationService).Assembly.Location), "settings.json");
        /// <summary>
        /// Read when the instance is built, before any test overwrites the file, so Dispose can
        /// write the original content back; xUnit builds a new instance for each test.
        /// </summary>
        private readonly string shippedSettings = File.ReadAllText(SettingsPath);
        /// <summary>
        /// Listens on a port from AccountTests.FreePort and serves the directory
        /// CoreTests.FindData("web") returns; ServerUrl is what Start writes into
        /// ServerUrlOverwrite.
        /// </summary>
        private readonly WebServer server = new WebServer(AccountTests.FreePort(), CoreTests.FindData("web"));
        private readonly SetupInformationContainer container = new SetupInformationContainer();

        public AppTests()
        {
            server.Start();
            // Lets pages that marshal work through DispatcherHelper find the dispatcher of the
            // thread that built the test.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
            // Drops pages registered by an earlier test, so the registry holds only this test's
            // pages.
            SubViewModelContainer.Instance.Container.Clear();
        }

        public void Dispose()
        {
            SubViewModelContainer.Instance.Container.Clear();
            server.Dispose();
            // Initialize runs after the restore so the service reloads the shipped settings and
            // not the last test's overrides.
            File.WriteAllText(SettingsPath, shippedSettings);
            ApplicationService.Instance.Initialize(false);
        }



        [Fact]
        public void Wizard_CarriesItsManifest_DeclaringWindows10()
        {
            // Decoding the whole executable as ASCII turns every non-ASCII byte into '?', which
            // leaves the embedded ASCII manifest text intact for the substring match below.
            var exe = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EasySetup.App.exe")));
            Assert.Contains("<supportedOS Id=\"{8e0f7a12-bfb3-4fe8-b9a5-48fd50a15a9a}\" />", exe);
        }

        /// <summary>The App's start: settings.json beside the Core assembly, then Initialize.</summary>
        private void Start(string serverUrl = null, string customize = "{}")
        {
            File.WriteAllText(SettingsPath, @"{
  ""ModelGenerationInformation"": { ""ModelNamesByGeneration"": [] },
  ""CustomizeInformation"": " + customize + @",
  ""DebugInformation"": {
    ""EnvironmentInfoOverwrite"": { ""CountryCode"": ""us"", ""LanguageCode"": ""en"", ""OSCode"": ""W10_0_x64"" },
    ""ServerInformation"": { ""ServerUrlOverwrite"": """ + (serverUrl ?? server.ServerUrl + "/") + @""" } }
}");
            // Must follow the write: it is what makes the new settings take effect.
            ApplicationService.Instance.Initialize(false);
        }

        private T Register<T>(T page) where T : SubViewModelBase
        {
            // Indexer assignment replaces an earlier page with the same ViewID instead of
            // throwing.
            SubViewModelContainer.Instance.Container[page.ViewID] = page;
            return page;
        }

        /// <summary>Runs the page's load command and waits for it to move on by itself.</summary>
        private static async Task<bool> LoadAndWaitForNext(SubViewModelBase page, GalaSoft.MvvmLight.Command.RelayCommand load)
        {
            var moved = new TaskCompletionSource<bool>();
            // TrySetResult keeps a second transition from throwing; a move by any button other
            // than Next completes the task with false.
            page.TransitionWithoutUserOperationEvent += (s, e) => moved.TrySetResult(e.TransitionButtonType == TransitionButtonDispObj.TransitionButtonType.Next);
            load.Execute(null);
            // If the 20-second delay finishes first, the result is false; Result is read only
            // after moved.Task has completed, so it never blocks.
            return await Task.WhenAny(moved.Task, Task.Delay(20000)) == moved.Task && moved.Task.Result;
        }

        [Fact]
        public async Task SetupStart_SwitchesTheLanguageAndLeadsToTheLicence()
        {
            Start();
            var start = Register(new SetupStartViewModel(container));
            var captionChanged = false;
            // Any property change on ResourceService counts as a caption change.
            ResourceService.Current.PropertyChanged += (s, e) => captionChanged = true;

            start.SelectedLangDispObj = start.AppLangDispObjCollection.Single(e => e.LangID == AppLangID.Japanese);

            Assert.True(captionChanged);
            Assert.Equal(AppLangService.GetResourceID(AppLangID.Japanese), EasySetup.App.Properties.Resources.Culture.Name);
            Assert.Equal(TransitionActionType.Normal, await start.OnRTrans3ButtonClickCommand());
            Assert.Equal(AppLangID.Japanese, container.SelectedLangID);
            Assert.Equal(SubViewID.EULAView, start.NextViewID);
            // Puts the language back to English so later tests do not run with Japanese resources.
            start.SelectedLangDispObj = start.AppLangDispObjCollection.Single(e => e.LangID == AppLangID.English_UnitedStates);
        }

        [Fact]
        public async Task Licence_NextOnlyWhenAcceptedThenModelServer()
        {
            Start();
            var eula = Register(new EULAViewModel(container));
            eula.ViewLoadedCommand.Execute(null);
            // Set explicitly after loading, so the check does not depend on the value the load
            // command leaves.
            eula.IsLicenseAgreed = false;
            Assert.False(eula.RTrans3Button.IsEnabled);

            eula.IsLicenseAgreed = true;
            eula.IsSendInfomationAgreed = true;
            Assert.True(eula.RTrans3Button.IsEnabled);
            Assert.Equal(TransitionActionType.Normal, await eula.OnRTrans3ButtonClickCommand());
            Assert.True(container.SendInformationAgreed);
            Assert.Equal(SubViewID.ModelInformationServerView, eula.NextViewID);
        }

        [Fact]
        public async Task ModelServer_LoadsTheModelListAndLeadsToModelChoice()
        {
            Start();
            var page = Register(new ModelInformationServerViewModel(container));

            Assert.True(await LoadAndWaitForNext(page, page.ViewLoadedCommand));

            Assert.Contains("XYZ-100", container.ProductInfo.ProductInfoCountries[0].ProductList.Select(p => p.Name));
            Assert.False(container.SpecifyProductFound);
            Assert.Equal(SubViewID.SelectModelView, page.NextViewID);
        }

        [Fact]
        public async Task ModelServer_UnreachableServerWaitsForRetry()
        {
            // A free port with nothing listening, so the model list request cannot connect.
            Start(serverUrl: "http://127.0.0.1:" + AccountTests.FreePort() + "/");
            var page = Register(new ModelInformationServerViewModel(container));

            // The handler runs on a pool thread; the flag stays false unless the page moves on by
            // itself.
            Assert.False(await Task.Run(async () =>
            {
                var moved = false;
                page.TransitionWithoutUserOperationEvent += (s, e) => moved = true;
                await page.OnLTrans1ButtonClickCommand();
                return moved;
            }));
            Assert.Null(container.ProductInfo);
            // After the failure the page stays put with its retry button enabled and no product
            // information stored.
            Assert.True(page.LTrans1Button.IsEnabled);
        }

        [Fact]
        public async Task PackageServer_LoadsThePackagesAndLeadsToTheInterfaceChoice()
        {
            Start();
            var models = Register(new ModelInformationServerViewModel(container));
            Assert.True(await LoadAndWaitForNext(models, models.ViewLoadedCommand));
            var country = container.ProductInfo.ProductInfoCountries[0];
            // Builds the selection the model choice page would make: the first product of the
            // first country, with that country's base and manual URLs.
            container.SelectedProduct = new EasySetup.Core.CooperationSystem.ProductExpand(country.ProductList[0], country.BaseURL, country.ManualURL);
            var page = Register(new PackageInformationServerViewModel(container));

            var ok = await LoadAndWaitForNext(page, page.ViewLoadedCommand);
            // On failure the message carries the page's state and every request the server logged.
            Assert.True(ok, page.ViewState + " " + string.Join(",", server.Requests));

            Assert.Equal(server.ServerUrl + "/dl.vendor.example/files/xyz100_full.exe", container.DownloadListRequestResult.GetFullPackageInfo().GetDefaultFileLanguageInfo().URL);
            Assert.Contains("GET /dl.vendor.example/list?prod=xyz100", server.Requests);
            // The model has a Wi-Fi wizard package and no cloud service: the interface choice.
            Assert.Equal(SubViewID.SelectInterfaceView, page.NextViewID);

            // A Wi-Fi wizard package without a default-language file counts as no Wi-Fi.
            container.DownloadListRequestResult.GetWlanWizPackageInfo().GetDefaultFileLanguageInfo().IsDefault = false;
            // NextViewID is read again after the change, showing it is worked out from the current
            // download list, not fixed at load time.
            Assert.Equal(SubViewID.ConnectGuidanceView, page.NextViewID);
        }
    }
}
