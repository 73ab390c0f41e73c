using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using EasySetup.App;
using EasySetup.App.ViewModel.Sub;
using EasySetup.App.ViewModel.Sub.NavigationLayout;
using EasySetup.Core;
using EasySetup.Core.CooperationSystem;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.PackageControl;
using EasySetup.Core.SupportWebSite;
using VendorWebServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The wizard's device and software pages (012) walked as MainViewModel joins them, from the shared state the
    /// package server page leaves: the interface choice, the connect guidance, then the software choice of the
    /// vendor web stand-in's download list.
    /// </summary>
    [Collection("Core settings")]
    public class AppDeviceTests : IDisposable
    {
        private static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(ApplicationService).Assembly.Location), "settings.json");
        private readonly string shippedSettings = File.ReadAllText(SettingsPath);
        private readonly string dir = Path.Combine(Path.GetTempPath(), "app-device-" + Guid.NewGuid().ToString("N"));
        private readonly WebServer server;
        private readonly SetupInformationContainer container = new SetupInformationContainer();

        public AppDeviceTests()
        {
            var list = Path.Combine(dir, "web", "dl.vendor.example", "list");
            Directory.CreateDirectory(list);
            Directory.CreateDirectory(Path.Combine(dir, "downloads"));
            File.Copy(Path.Combine(Packages.Bin, "data", "packages", "web", "dl.vendor.example", "list", "prod=pkg100.xml"), Path.Combine(list, "prod=pkg100.xml"));
            server = new WebServer(AccountTests.FreePort(), Path.Combine(dir, "web"));
            server.Start();
            File.WriteAllText(SettingsPath, @"{
  ""ModelGenerationInformation"": { ""ModelNamesByGeneration"": [] },
  ""CustomizeInformation"": {},
  ""DebugInformation"": {
    ""EnvironmentInfoOverwrite"": { ""CountryCode"": ""us"", ""LanguageCode"": ""en"", ""OSCode"": ""W10_0_x64"" },
    ""ServerInformation"": { ""ServerUrlOverwrite"": """ + server.ServerUrl + @"/"" } }
}");
            ApplicationService.Instance.Initialize(false);
            SubViewModelContainer.Instance.Container.Clear();
        }

        public void Dispose()
        {
            SubViewModelContainer.Instance.Container.Clear();
            server.Dispose();
            File.WriteAllText(SettingsPath, shippedSettings);
            ApplicationService.Instance.Initialize(false);
            Directory.Delete(dir, true);
            // the pages' marks in the usage logs, which other tests write
            var hw = EasySetup.Core.Log.HWSetupLogInformation.Instance;
            hw.SelectInterfaceResult = hw.ConnectGuidanceResult = hw.SelectDeviceResult = hw.SelectSoftwareResult = default;
            var log = EasySetup.Core.Log.SetupLogInformation.Instance;
            log.IsSuccessDeviceDetect = log.IsServiceTargetDevice = '0';
            log.SelectedInterface = default;
        }

        /// <summary>
        /// Runs a walk on a UI thread, as the wizard's pages run: their awaits come back to it and DispatcherHelper
        /// finds it (Mono's Dispatcher runs only what that thread itself hands over).
        /// </summary>
        private static void OnUiThread(Func<Task> walk)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                var dispatcher = Dispatcher.CurrentDispatcher;
                SynchronizationContext.SetSynchronizationContext(new UiContext(dispatcher));
                GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
                var frame = new DispatcherFrame();
                try
                {
                    walk().ContinueWith(t =>
                    {
                        error = t.Exception?.InnerException;
                        dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => frame.Continue = false));
                    }, TaskScheduler.Default);
                    Dispatcher.PushFrame(frame);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Hands the awaits back to the UI thread (Mono has no DispatcherSynchronizationContext).</summary>
        private sealed class UiContext : SynchronizationContext
        {
            private readonly Dispatcher dispatcher;

            public UiContext(Dispatcher dispatcher) => this.dispatcher = dispatcher;

            public override void Post(SendOrPostCallback d, object state) => dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => d(state)));
        }

        private T Register<T>(T page) where T : SubViewModelBase
        {
            SubViewModelContainer.Instance.Container[page.ViewID] = page;
            return page;
        }

        /// <summary>What the model and package server pages leave: the chosen product and its download list.</summary>
        private async Task ProductChosen()
        {
            var product = new Product { Name = "XX-1000", Code = "pkg100", MdlList = new List<string> { "XX-1000" }, DeviceList = new List<string> { "XX-1000" } };
            container.SelectedLangID = AppLangID.English_UnitedStates;
            container.SelectedProduct = new ProductExpand(product, server.ServerUrl + "/dl.vendor.example/list?prod=", "");
            container.DownloadListRequestResult = await new DownloadListRequestService().GetDownloadList(server.ServerUrl + "/dl.vendor.example/list?prod=pkg100");
        }

        /// <summary>
        /// SelectInterface and ConnectGuidance up to the device choice. SelectDevice itself lists the found printer
        /// through DispatcherHelper from the search's worker thread, which Mono's Dispatcher does not implement;
        /// the search and the device's values are covered through 014 (SearchTests).
        /// </summary>
        [Fact]
        public void InterfacePages_LeadToTheDeviceChoice() => OnUiThread(async () =>
        {
            await ProductChosen();
            Register(new PackageInformationServerViewModel(container));
            var select = Register(new SelectInterfaceViewModel(container));
            select.ViewLoadedCommand.Execute(null);
            // No Wi-Fi wizard has run yet: a wireless choice would search first (PreDeviceSearch).
            Assert.Equal((SearchInterfaceType.Wireless, SubViewID.PreDeviceSearchView), (select.SelectedInterface, select.NextViewID));
            select.SelectedInterface = SearchInterfaceType.WiredOrUSB;
            Assert.Equal(TransitionActionType.Normal, await select.OnRTrans3ButtonClickCommand());
            Assert.Equal(SearchInterfaceType.WiredOrUSB, container.SelectedInterfaceType);
            Assert.Equal(SubViewID.ConnectGuidanceView, select.NextViewID);

            var guidance = Register(new ConnectGuidanceViewModel(container));
            Assert.Equal(TransitionActionType.Normal, await guidance.OnRTrans3ButtonClickCommand());
            Assert.Equal((SubViewID.SelectDeviceView, SubViewID.SelectInterfaceView), (guidance.NextViewID, guidance.BackViewID));
        });

        [Fact]
        public void SoftwareChoice_HandsTheStandardPackagesToTheInstallPage() => OnUiThread(async () =>
        {
            await ProductChosen();
            container.SelectedDeviceInfo = new FoundDeviceInfo("XX-1000", "PRN-001BA9", "127.0.0.1", "E12345A6B789", "001BA9010203", "", 0, 0, ConnectionTypes.Network);

            var software = Register(new SelectSoftwareViewModel(container));
            // The load command can't be compiled under Mono (it creates a WPF dialog); its list is the page's own.
            typeof(SelectSoftwareViewModel).GetMethod("UpdateSoftwareDispObjCollection", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(software, null);
            // the download list's installable packages; the Wi-Fi wizards are not offered
            Assert.Equal(new[] { SoftwareID.FullPackageV2, SoftwareID.iPrintAndScan, SoftwareID.FirmwareUpdateTool }, software.SoftwareDispObjCollection.Select(s => s.ID).OrderBy(id => id).ToArray());
            Assert.Equal(InstallType.Standard, software.SelectedInstallType);
            software.DownloadDirectoryPath = Path.Combine(dir, "downloads");
            Assert.True(software.RTrans3Button.IsEnabled);

            Assert.Equal(TransitionActionType.Normal, await software.OnRTrans3ButtonClickCommand());
            Assert.Equal(SubViewID.DownloadAndInstallView, software.NextViewID);
            Assert.Equal((InstallType.Standard, Path.Combine(dir, "downloads")), (container.InstallType, container.DownloadDestinationDirectoryPath));
            var chosen = container.PackageControlContainer;
            Assert.Equal(3, chosen.DownloadableSoftwareList.Count);
            Assert.True(chosen.TryGetValue(SoftwareID.FullPackageV2, out var full));
            Assert.Equal(server.ServerUrl + "/dl.vendor.example/files/pkg100_full.exe", full.URL);
        });
    }
}
