/*
 * Base class for packages that unpack a downloaded wireless setup wizard and run it. RunAsync
 * extracts the package into a named folder under the extract directory, finds the first file
 * matching executionFileName anywhere inside it, and hands off to the subclass's LaunchWlanWizard,
 * which reads extractedExeFilePath and appLangID set just before. ReExecute relaunches using those
 * same fields, so it needs an earlier RunAsync that found the executable.
 */
using EasySetup.Core.DeviceSearching;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EasySetup.Core.PackageControl
{
    public abstract class WlanWizardControlBaseService : PackageControlBaseService
    {
        /// <summary>
        /// One hour, the longest time the subclasses wait for the wizard to exit.
        /// </summary>
        protected const int PROCESS_WAITTIME_MILISEC = 3600000;

        protected AppLangID appLangID;
        protected string extractedExeFilePath;
        private string extractTmpDirName;
        private string executionFileName;
        protected SevenZipService sevenZipService = new SevenZipService();

        protected abstract RunResult LaunchWlanWizard();

        public WlanWizardControlBaseService(string url,
           SoftwareID softwareID,
           string extractTmpDirName,
           string executionFileName)
           : base(url, softwareID, SetupPattern.DownloadOnly)
        {
            this.extractTmpDirName = extractTmpDirName;
            this.executionFileName = executionFileName;
        }

        public override async Task<RunResult> RunAsync(Action<RunStatusType> statusCallback, InstallOption installOption)
        {
            var debugSettng = GetDebugInstallSetting();
            // A debug setting skips extraction and returns its configured result after a fixed
            // 3-second delay.
            if (debugSettng.HasDebugSetting)
            {
                await Task.Delay(3000);
                return new RunResult(debugSettng.Result);
            }

            var extractPath = await ExtractPackage().ConfigureAwait(false);
            // ExtractPackage returns an empty string on failure, which Directory.Exists rejects,
            // giving FailedToExtract.
            if (Directory.Exists(extractPath))
            {
                this.appLangID = installOption.AppLangID;
                var extractFiles = Directory.GetFiles(extractPath, executionFileName, SearchOption.AllDirectories);
                extractedExeFilePath = extractFiles.FirstOrDefault();
                if (!string.IsNullOrEmpty(extractedExeFilePath))
                {
                    return LaunchWlanWizard();
                }
                else
                {
                    return new RunResult(RunErrorType.UnexpectedPackage);
                }
            }
            else
            {
                return new RunResult(RunErrorType.FailedToExtract);
            }
        }

        public RunResult ReExecute()
        {
            return LaunchWlanWizard();
        }
        private async Task<string> ExtractPackage()
        {
            var workingDirectory = Path.Combine(DirectoryManager.ExtractCurrentDirectoryPath, extractTmpDirName);
            Directory.CreateDirectory(workingDirectory);

            // Packages that pass the LPE check are unzipped directly; if that fails, the
            // PE-then-zip route below is still tried in the same working directory.
            if (sevenZipService.IsLPECorresponded(DownloadedFilePath))
            {
                var lpeResult = await sevenZipService.ExtractZipAfterLPE(DownloadedFilePath, workingDirectory, executionFileName);
                if (lpeResult.Succeed)
                {
                    return workingDirectory;
                }
            }

            var result = await sevenZipService.ExtractPEFile(DownloadedFilePath, workingDirectory);
            if (result.Succeed)
            {
                // Unzips the largest file taken from the PE archive back into the same working
                // directory.
                var ziptoolResult = await sevenZipService.ExtraZipFile(result.Path, workingDirectory);
                if (ziptoolResult.Succeed)
                {
                    return workingDirectory;
                }
            }
            return string.Empty;
        }
    }
}
