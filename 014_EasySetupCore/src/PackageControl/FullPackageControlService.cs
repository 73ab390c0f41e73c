using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace EasySetup.Core.PackageControl
{
    /// <summary>
    /// The full software package of a first-generation (V1) model: a self-extracting package whose
    /// installer the user goes through; it is extracted under the V1 extract folder and started.
    /// </summary>
    public class FullPackageControlService : PackageControlBaseService
    {
        protected const int PROCESS_WAITTIME_MILISEC = 60 * 60 * 1000;
        protected const string INSTALLER_FILE_NAME = "Setup.exe";
        protected SevenZipService sevenZipService = new SevenZipService();

        public FullPackageControlService(string url, SoftwareID softwareID) : this(url, softwareID, SetupPattern.DownloadOnly)
        {
        }

        protected FullPackageControlService(string url, SoftwareID softwareID, SetupPattern defaultSetupPattern) : base(url, softwareID, defaultSetupPattern)
        {
        }

        protected virtual string ExtractDirectoryPath => DirectoryManager.ExtractForV1DirectoryPath;

        /// <summary>
        /// Extracts the package, reports Extracted (ExtractedRootDirectoryPath is then set) and runs
        /// its installer; a non-zero exit code of the installer is FailedToRun with that code.
        /// </summary>
        public override async Task<RunResult> RunAsync(Action<RunStatusType> statusCallback, InstallOption installOption)
        {
            var debugSettng = GetDebugInstallSetting();
            if (debugSettng.HasDebugSetting)
            {
                await Task.Delay(3000);
                return new RunResult(debugSettng.Result);
            }

            var extractPath = await ExtractPackage().ConfigureAwait(false);
            if (string.IsNullOrEmpty(extractPath))
            {
                return new RunResult(RunErrorType.FailedToExtract);
            }
            ExtractedRootDirectoryPath = extractPath;
            statusCallback?.Invoke(RunStatusType.Extracted);

            var installerPath = Directory.GetFiles(extractPath, INSTALLER_FILE_NAME, SearchOption.AllDirectories).FirstOrDefault();
            if (string.IsNullOrEmpty(installerPath))
            {
                return new RunResult(RunErrorType.UnexpectedPackage);
            }

            Process process = null;
            try
            {
                var arguments = CreateArguments(installOption);
                DebugLog.WriteLog($"Full package installer: {installerPath} {arguments}", DebugLog.LogTypeTrace);
                process = Process.Start(installerPath, arguments);
                if (!process.WaitForExit(PROCESS_WAITTIME_MILISEC) || process.ExitCode == 0)
                {
                    return new RunResult(RunErrorType.Success);
                }
                return new RunResult(RunErrorType.FailedToRun, process.ExitCode);
            }
            catch (Exception ex)
            {
                return new RunResult(RunErrorType.FailedToRun, ex);
            }
            finally
            {
                process?.Close();
            }
        }

        /// <summary>
        /// The V1 installer asks the user for everything itself.
        /// </summary>
        protected virtual string CreateArguments(InstallOption installOption) => string.Empty;

        /// <summary>
        /// The zip route for LPE packages, else the PE route (the archive inside the self-extractor);
        /// the extracted folder, or an empty string when both fail.
        /// </summary>
        private async Task<string> ExtractPackage()
        {
            var workingDirectory = ExtractDirectoryPath;
            if (sevenZipService.IsLPECorresponded(DownloadedFilePath))
            {
                var lpeResult = await sevenZipService.ExtractZipAfterLPE(DownloadedFilePath, workingDirectory, INSTALLER_FILE_NAME);
                if (lpeResult.Succeed)
                {
                    return workingDirectory;
                }
            }

            var peDirectory = Path.Combine(workingDirectory, "pe");
            Directory.CreateDirectory(peDirectory);
            var result = await sevenZipService.ExtractPEFile(DownloadedFilePath, peDirectory);
            if (result.Succeed)
            {
                var zipResult = await sevenZipService.ExtraZipFile(result.Path, workingDirectory);
                if (zipResult.Succeed)
                {
                    return workingDirectory;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// The full software package of later models (V2), installed silently by the wizard for the
    /// chosen language and device; the wizard reads the model information of the extracted package
    /// when Extracted is reported.
    /// </summary>
    public class FullPackageControlServiceV2 : FullPackageControlService
    {
        public FullPackageControlServiceV2(string url, SoftwareID softwareID) : base(url, softwareID, SetupPattern.Installable)
        {
        }

        protected override string ExtractDirectoryPath => Path.Combine(DirectoryManager.ExtractCurrentDirectoryPath, "FullPackage");

        /// <summary>
        /// /Lang=&lt;language file suffix&gt; /Model="&lt;model&gt;" and /USB or /IP=&lt;address&gt; for the chosen device.
        /// </summary>
        protected override string CreateArguments(InstallOption installOption)
        {
            var stb = new StringBuilder("/Lang=" + AppLangService.GetFullPackageLangDatFileSuffixName(installOption?.AppLangID ?? AppLangID.English_UnitedStates));
            FoundDeviceInfo device = installOption?.FoundDeviceInfo;
            if (device != null)
            {
                stb.Append($" /Model=\"{device.ModelNameWithoutVendorName?.Replace("\"", string.Empty)}\"");
                stb.Append(device.ConnectionType == ConnectionTypes.USB ? " /USB" : $" /IP={device.IpAddress}");
            }
            return stb.ToString();
        }
    }
}
