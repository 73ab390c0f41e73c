using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EasySetup.Core;
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.PackageControl;
using EasySetup.Core.SupportWebSite;
using Norvirex.Platform.Win32;
using VendorWebServer;
using Xunit;

namespace Tests
{
    /// <summary>Packages built at run time: the stand-in installer zipped, or appended to a PE image (a self-extractor).</summary>
    internal static class Packages
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Read from disk on every use, so each caller gets its own array.
        /// </summary>
        public static byte[] StandIn => File.ReadAllBytes(Path.Combine(Bin, "InstallerStandIn.exe"));


        /// <summary>A zip of the stand-in under each name and 100 kB of package data.</summary>
        public static byte[] Zip(params string[] exeNames)
        {
            // Fixed-seed random data gives identical packages on every run and barely shrinks when
            // zipped.
            var data = new byte[100000];
            new Random(8).NextBytes(data);
            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the stream usable after the archive is disposed; disposing
                // writes the zip's central directory, so it must happen before ToArray.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var entry in exeNames.Select(name => Tuple.Create(name, StandIn)).Concat(new[] { Tuple.Create("Data/model.dat", data) }))
                    {
                        using (var s = archive.CreateEntry(entry.Item1).Open())
                        {
                            s.Write(entry.Item2, 0, entry.Item2.Length);
                        }
                    }
                }
                return stream.ToArray();
            }
        }

        public static byte[] SelfExtractor(byte[] zip) => StandIn.Concat(zip).ToArray();
    }

    /// <summary>
    /// 014's package jobs as the wizard's download, install and WLAN wizard pages call them: the URL from the
    /// download list of the vendor web stand-in, then CreateService, GetFileSizeAsync, DownloadAsync and RunAsync,
    /// with the installers and tools played by stubs/InstallerStandIn, which records its arguments.
    /// </summary>
    [Collection("Core settings")]
    public class PackageTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "packages-" + Guid.NewGuid().ToString("N"));
        private readonly WebServer server;
        private string Web => Path.Combine(dir, "web");
        private string Files => Path.Combine(Web, "dl.vendor.example", "files");
        private string Downloads => Path.Combine(dir, "downloads");
        private readonly FoundDeviceInfo networkDevice = new FoundDeviceInfo("Rendatix XYZ-100", "BRN001", "127.0.0.1", "E7X001", "001BA9010203", "", 0, 0, ConnectionTypes.Network);

        public PackageTests()
        {
            Directory.CreateDirectory(Files);
            Directory.CreateDirectory(Downloads);
            var list = Path.Combine(Web, "dl.vendor.example", "list");
            Directory.CreateDirectory(list);
            // The download list files come from the shipped test data so DownloadList finds the
            // pkg100 entries; package files are written per test into Files.
            foreach (var file in Directory.GetFiles(Path.Combine(Packages.Bin, "data", "packages", "web", "dl.vendor.example", "list")))
            {
                File.Copy(file, Path.Combine(list, Path.GetFileName(file)));
            }
            Environment.SetEnvironmentVariable("INSTALLER_STANDIN", dir);
            ApplicationService.Instance.Initialize(false);
            // A free port per instance; URLs under /dl.vendor.example/ map to the folders below
            // Web.
            server = new WebServer(AccountTests.FreePort(), Web);
            server.Start();
        }

        private const string StatusMonitorKey = @"SOFTWARE\Rendatix\InstalledInformation\Rendatix\StatusMonitor";
        private const string IPrintAndScanKey = @"SOFTWARE\Rendatix\iPrint&Scan";

        public void Dispose()
        {
            server.Dispose();
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(StatusMonitorKey, false);
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(IPrintAndScanKey, false);
            Environment.SetEnvironmentVariable("INSTALLER_STANDIN", null);
            Directory.Delete(dir, true);
            // Extraction writes into the DirectoryManager folders outside dir, so those are
            // removed here too.
            Directory.Delete(DirectoryManager.ExtractDirectoryPath, true);
            DirectoryManager.CleanV1ExtractDirectory();
        }

        private string[] Runs => File.Exists(Path.Combine(dir, "runs.txt")) ? File.ReadAllLines(Path.Combine(dir, "runs.txt")) : new string[0];

        private async Task<DownloadListRequestResult> DownloadList()
        {
            var result = await new DownloadListRequestService().GetDownloadList(server.ServerUrl + "/dl.vendor.example/list?prod=pkg100");
            Assert.Equal(DownloadListRequestError.None, result.Error);
            return result;
        }

        private async Task<PackageControlBaseService> Downloaded(SoftwareID id, string url, List<string> mdl = null)
        {
            var service = PackageControlBaseService.CreateService(id, url, mdl);
            // A failed download stops the test here, before any RunAsync result is read.
            Assert.Equal(DownloadErrorType.Success, (await service.DownloadAsync(p => { }, Downloads)).ErrorType);
            return service;
        }

        [Fact]
        public async Task FullPackage_IsDownloadedWithProgressExtractedAndItsInstallerRunForTheDevice()
        {
            File.WriteAllBytes(Path.Combine(Files, "pkg100_full.exe"), Packages.SelfExtractor(Packages.Zip("Driver/Setup.exe")));
            File.WriteAllText(Path.Combine(dir, "installs.txt"), "Setup.exe " + StatusMonitorKey + "\n");
            var url = (await DownloadList()).GetFullPackageInfo().GetDefaultFileLanguageInfo().URL;
            var service = PackageControlBaseService.CreateService(SoftwareID.FullPackageV2, url);
            Assert.IsType<FullPackageControlServiceV2>(service);

            var size = await service.GetFileSizeAsync();
            Assert.Equal(new FileInfo(Path.Combine(Files, "pkg100_full.exe")).Length, size);
            var progress = new List<HttpProgress>();
            var download = await service.DownloadAsync(progress.Add, Downloads);
            Assert.Equal(DownloadErrorType.Success, download.ErrorType);
            Assert.Equal(size, download.HttpProgress.TotalRead);
            // More than one read-stream callback: progress is reported per chunk, not once at the
            // end.
            Assert.True(progress.Count(p => p.State == HttpServiceState.InProcessingReadStream) > 1);
            Assert.Equal(size, progress.Last().TotalRead);
            Assert.Equal(Path.Combine(Downloads, "pkg100_full.exe"), service.DownloadedFilePath);

            var statuses = new List<RunStatusType>();
            var result = await service.RunAsync(statuses.Add, new InstallOption { AppLangID = AppLangID.English_UnitedStates, FoundDeviceInfo = networkDevice });
            Assert.Equal(RunErrorType.Success, result.ErrorType);
            // A successful run reports exactly one status, Extracted.
            Assert.Equal(RunStatusType.Extracted, Assert.Single(statuses));
            Assert.True(File.Exists(Path.Combine(service.ExtractedRootDirectoryPath, "Driver", "Setup.exe")));
            // The model argument drops the vendor prefix of the device name; a network device adds
            // /IP.
            Assert.Equal(new[] { "Setup.exe\t/Lang=" + AppLangService.GetFullPackageLangDatFileSuffixName(AppLangID.English_UnitedStates) + "\t/Model=XYZ-100\t/IP=127.0.0.1" }, Runs);

            // the setup-complete page then starts the status monitor the package installed, through libs/
            StatusMonitorService.RunIfInstalled();
            // RunIfInstalled starts the launcher without waiting, so the second run line is polled
            // for up to 100 × 100 ms = 10 s.
            for (var i = 0; i < 100 && Runs.Length < 2; i++) Thread.Sleep(100);
            Assert.Equal("BrLaunchSmUserMode.exe\t" + Path.Combine(dir, "StatusMonitor.exe"), Runs.Last());
        }

        [Fact]
        public async Task FullPackage_FailingInstallerUnexpectedPackageAndBrokenArchiveGiveTheirResults()
        {
            File.WriteAllText(Path.Combine(dir, "exitcodes.txt"), "Setup.exe 3\n");
            File.WriteAllBytes(Path.Combine(Files, "failing.exe"), Packages.SelfExtractor(Packages.Zip("Setup.exe")));
            File.WriteAllBytes(Path.Combine(Files, "nosetup.exe"), Packages.SelfExtractor(Packages.Zip("Other.exe")));
            File.WriteAllText(Path.Combine(Files, "broken.exe"), "not a package");
            var usb = new FoundDeviceInfo("Rendatix XYZ-100", "", "", "E7X001", "", "", 1273, 291, ConnectionTypes.USB);

            var failing = await (await Downloaded(SoftwareID.FullPackageV2, server.ServerUrl + "/dl.vendor.example/files/failing.exe")).RunAsync(null, new InstallOption { FoundDeviceInfo = usb });
            Assert.Equal(RunErrorType.FailedToRun, failing.ErrorType);
            // Exit code 3 from exitcodes.txt comes back as ErrorCode 2003.
            Assert.Equal(2003, failing.ErrorCode);
            // A USB device gives /USB in place of /IP.
            Assert.EndsWith("\t/Model=XYZ-100\t/USB", Assert.Single(Runs));

            var unexpected = await (await Downloaded(SoftwareID.FullPackageV2, server.ServerUrl + "/dl.vendor.example/files/nosetup.exe")).RunAsync(null, new InstallOption());
            // A package whose only exe is not Setup.exe gives UnexpectedPackage.
            Assert.Equal(RunErrorType.UnexpectedPackage, unexpected.ErrorType);
            // Downloading a text file still succeeds; only the extraction in RunAsync fails.
            var broken = await (await Downloaded(SoftwareID.FullPackageV2, server.ServerUrl + "/dl.vendor.example/files/broken.exe")).RunAsync(null, new InstallOption());
            Assert.Equal(RunErrorType.FailedToExtract, broken.ErrorType);
        }

        [Fact]
        public async Task FullPackageV1_SelfExtractorRunsItsInstallerWithoutArguments()
        {
            File.WriteAllBytes(Path.Combine(Files, "v1.exe"), Packages.SelfExtractor(Packages.Zip("Setup.exe")));
            var service = await Downloaded(SoftwareID.FullPackageV1, server.ServerUrl + "/dl.vendor.example/files/v1.exe");
            Assert.IsType<FullPackageControlService>(service);

            var result = await service.RunAsync(null, new InstallOption { FoundDeviceInfo = networkDevice });
            Assert.Equal(RunErrorType.Success, result.ErrorType);
            // V1 extracts into its own fixed folder, and even with a device given the installer
            // gets no arguments.
            Assert.Equal(DirectoryManager.ExtractForV1DirectoryPath, service.ExtractedRootDirectoryPath);
            Assert.Equal(new[] { "Setup.exe" }, Runs);
        }

        [Fact]
        public async Task Download_CancelMissingFolderAndMissingFileGiveTheirResults()
        {
            File.WriteAllBytes(Path.Combine(Files, "pkg100_full.exe"), Packages.SelfExtractor(Packages.Zip("Setup.exe")));
            var service = PackageControlBaseService.CreateService(SoftwareID.FullPackageV2, server.ServerUrl + "/dl.vendor.example/files/pkg100_full.exe");
            // Cancelling from inside the progress callback, once bytes have arrived.
            var canceled = await service.DownloadAsync(p => { if (p.TotalRead > 0) service.CancelDownload(); }, Downloads);
            Assert.Equal(DownloadErrorType.Canceled, canceled.ErrorType);

            // The same service downloading into a folder that does not exist reports
            // InsufficientDiskSpace.
            Assert.Equal(DownloadErrorType.InsufficientDiskSpace, (await service.DownloadAsync(p => { }, Path.Combine(dir, "none"))).ErrorType);
            var missing = PackageControlBaseService.CreateService(SoftwareID.WlanWizard, server.ServerUrl + "/dl.vendor.example/files/none.zip");
            // -1 is the size given for a file the server does not have.
            Assert.Equal(-1, await missing.GetFileSizeAsync());
            Assert.Equal(DownloadErrorType.FailedToDownload, (await missing.DownloadAsync(p => { }, Downloads)).ErrorType);
        }

        [Fact]
        public async Task WlanWizards_AreExtractedRunWithTheLanguageAndModelAndReExecuted()
        {
            File.WriteAllBytes(Path.Combine(Files, "pkg100_wlan.zip"), Packages.Zip("Wizard/WlanSetupWizard.exe"));
            File.WriteAllBytes(Path.Combine(Files, "pkg100_wlan_odm.exe"), Packages.SelfExtractor(Packages.Zip("WirelessSetupWizard.exe")));
            var list = await DownloadList();
            var option = new InstallOption { AppLangID = AppLangID.English_UnitedStates };

            // Of the two model names, only m345 reaches the wizard's -mdl argument.
            var wizard = (WlanWizardControlBaseService)await Downloaded(SoftwareID.WlanWizard, list.GetWlanWizPackageInfo().GetDefaultFileLanguageInfo().URL, new List<string> { "x12", "m345" });
            Assert.Equal(RunErrorType.Success, (await wizard.RunAsync(s => { }, option)).ErrorType);
            // ReExecute runs the wizard again with the same arguments, so the first two run lines
            // are identical.
            Assert.Equal(RunErrorType.Success, wizard.ReExecute().ErrorType);
            var odm = await Downloaded(SoftwareID.WlanWizardOdm, list.GetWlanWizOdmPackageInfo().GetDefaultFileLanguageInfo().URL);
            Assert.IsType<WlanWizardOdmControlService>(odm);
            Assert.Equal(RunErrorType.Success, (await odm.RunAsync(s => { }, option)).ErrorType);

            var lang = AppLangService.GetFullPackageLangDatFileSuffixName(AppLangID.English_UnitedStates);
            // The ODM wizard takes the /Lang suffix form of the full package, not -lang.
            Assert.Equal(new[] { "WlanSetupWizard.exe\t-lang=1033\t-mdl=m345", "WlanSetupWizard.exe\t-lang=1033\t-mdl=m345", "WirelessSetupWizard.exe\t/Lang=" + lang }, Runs);
        }

        [Fact]
        public async Task ChosenPackages_AreHeldAndTheirToolAndInstallerStarted()
        {
            File.WriteAllBytes(Path.Combine(Files, "pkg100_fwtool.exe"), Packages.StandIn);
            File.WriteAllBytes(Path.Combine(Files, "ips_setup.exe"), Packages.StandIn);
            File.WriteAllText(Path.Combine(dir, "installs.txt"), "ips_setup.exe " + IPrintAndScanKey + "\n");
            var list = await DownloadList();
            var container = new PackageControlContainer();
            // true marks a package as chosen; the WLAN wizard added with false stays out of
            // DownloadableSoftwareList, which keeps the order of adding.
            container.Add(PackageControlBaseService.CreateService(SoftwareID.iPrintAndScan, list.GetIPrintAndScanPackageInfo().GetDefaultFileLanguageInfo().URL), true);
            container.Add(PackageControlBaseService.CreateService(SoftwareID.FirmwareUpdateTool, list.GetFirmwareUpdateToolPackageInfo().GetDefaultFileLanguageInfo().URL), true);
            container.Add(PackageControlBaseService.CreateService(SoftwareID.WlanWizard, list.GetWlanWizPackageInfo().GetDefaultFileLanguageInfo().URL), false);
            Assert.Equal(new List<SoftwareID> { SoftwareID.iPrintAndScan, SoftwareID.FirmwareUpdateTool }, container.DownloadableSoftwareList);
            Assert.Equal(2, container.MaxDownloadNum);
            // Of the two chosen packages only one counts toward installs.
            Assert.Equal(1, container.MaxInstallNum);

            foreach (var id in container.DownloadableSoftwareList)
            {
                Assert.True(container.TryGetValue(id, out var service));
                Assert.Equal(DownloadErrorType.Success, (await service.DownloadAsync(p => { }, Downloads)).ErrorType);
                Assert.Equal(RunErrorType.Success, (await service.RunAsync(null, new InstallOption { FoundDeviceInfo = networkDevice })).ErrorType);
            }
            // the firmware update tool is started and not waited for
            for (var i = 0; i < 100 && Runs.Length < 2; i++) Thread.Sleep(100);
            // The installer runs with -q -norestart; the tool gets no arguments.
            Assert.Equal(new[] { "ips_setup.exe\t-q\t-norestart", "pkg100_fwtool.exe" }, Runs);

            // the setup-complete page then starts the installed iPrint&Scan for the device, through libs/
            Assert.True(container.TryGetValue(SoftwareID.iPrintAndScan, out var ips));
            ((IPrintAndScanPackageControlService)ips).RunIfInstalled(networkDevice);
            for (var i = 0; i < 100 && Runs.Length < 3; i++) Thread.Sleep(100);
            // The launcher line carries the installed exe's path in dir and the device's model,
            // interface, IP address and node name.
            Assert.Equal("BrLaunchUserMode.exe\t" + Path.Combine(dir, "iPrint&Scan.exe") + "\tdummy\t--currentdevice\tXYZ-100\t--interface\tnet\t--ipaddress\t127.0.0.1\t--nodename\tBRN001", Runs.Last());

            // an installer that exits with an error code has failed
            File.WriteAllText(Path.Combine(dir, "exitcodes.txt"), "ips_setup.exe 3\n");
            // exitcodes.txt is read at run time, so the same service now fails.
            Assert.Equal(RunErrorType.FailedToRun, (await ips.RunAsync(null, new InstallOption { FoundDeviceInfo = networkDevice })).ErrorType);
        }

        [Fact]
        public void ScanKeyTool_ShippedInLibs_IsStartedWithTheNetworkOrUsbDevice()
        {
            var service = new WiaEventService();
            Assert.True(service.RegisterWithNetwork("Key", "BRN001", "127.0.0.1"));
            Assert.True(service.RegisterWithUSB("Key", 1273, 291));
            // A negative vendor ID is refused and starts nothing: only two run lines are recorded.
            Assert.False(service.RegisterWithUSB("Key", -1, 291));
            Assert.Equal(new[] { "BrScanKeyEventMgr.exe\t/E\t/I=127.0.0.1\t/N=BRN001\t/A=Key", "BrScanKeyEventMgr.exe\t/E\t/V=1273\t/P=291\t/A=Key" }, Runs);
        }
    }

    /// <summary>
    /// ButtonRegistrationService.Register as the install page calls it after install: the real BelvaRex shipped in
    /// libs/BelvaRex, against the USB bus's device list, the pipe service stand-in and the SNMP agent stand-in.
    /// </summary>
    [Collection("snmp")]
    public class ButtonRegistrationTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "buttons-" + Guid.NewGuid().ToString("N"));
        private string Registrations => Path.Combine(dir, "registrations.txt");
        private Process service;

        public ButtonRegistrationTests()
        {
            Directory.CreateDirectory(dir);
            // The two devices differ only in button count: 4 for E7X001, 0 for E7X002.
            File.WriteAllText(Path.Combine(dir, "usb-devices.csv"), "VendorID,ProductID,SerialNumber,ButtonNumForButtonRegistration,VendorName\n1273,291,E7X001,4,Rendatix\n1273,291,E7X002,0,Rendatix\n");
            // The USB bus reads its device list from the file this variable names; Dispose clears
            // it.
            Environment.SetEnvironmentVariable(BrUsb.DeviceListVariable, Path.Combine(dir, "usb-devices.csv"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(BrUsb.DeviceListVariable, null);
            if (service != null)
            {
                service.StandardInput.Close();
                if (!service.WaitForExit(5000)) service.Kill();
            }
            Directory.Delete(dir, true);
        }

        private static FoundDeviceInfo Usb(string serial) => new FoundDeviceInfo("Rendatix MFC-X", "", "", serial, "", "", 1273, 291, ConnectionTypes.USB);

        [Fact]
        public void DevicesButtonsAreRegisteredByBelvaRex()
        {
            var psi = new ProcessStartInfo("mono", $"\"{Path.Combine(Packages.Bin, "WorkflowServiceStandIn.exe")}\" \"{Registrations}\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            service = Process.Start(psi);
            service.StandardOutput.ReadLine(); // "serving ..." once both pipes listen

            Assert.Equal(ButtonRegistationErrorCode.NoErrors, new ButtonRegistrationService().Register(Usb("E7X001")));
            using (new SnmpAgent.SnmpAgent(new SnmpAgent.OidTable(SnmpAgentFixture.DataPath("printer.oids"))))
            {
                var network = new FoundDeviceInfo("Rendatix XX-1000", "BRN001", "127.0.0.1", "", "", "", 0, 0, ConnectionTypes.Network);
                Assert.Equal(ButtonRegistationErrorCode.NoErrors, new ButtonRegistrationService().Register(network));
            }
            var registered = File.ReadAllText(Registrations);
            // 04F9_0123 is the vendor and product ID in hex: 1273 = 0x04F9, 291 = 0x0123.
            Assert.Contains("USBControlServicePipe\t04F9_0123_E7X001", registered);
            Assert.Contains("AppControlServicePipe\t001BA9010203_001BA9040506", registered);
        }

        [Fact]
        public void DeviceWithoutButtonsIsNotSupported()
        {
            // Zero buttons in the device list gives NotSupportButtonRegistration, here with no
            // pipe service running.
            Assert.Equal(ButtonRegistationErrorCode.NotSupportButtonRegistration, new ButtonRegistrationService().Register(Usb("E7X002")));
        }
    }
}
