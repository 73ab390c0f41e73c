/*
 * Runs the ODM wireless setup wizard, passing the package data-file suffix for appLangID in a
 * /Lang= switch.
 */
using System;
using System.Diagnostics;

namespace EasySetup.Core.PackageControl
{
    /// <summary>
    /// ODM wireless setup wizard
    /// </summary>
    public class WlanWizardOdmControlService : WlanWizardControlBaseService
    {
        private const string TMP_DIRECTORY_NAME = "WlanWizardOdm";
        private const string EXE_FILE_NAME = "WirelessSetupWizard.exe";

        public WlanWizardOdmControlService(string url, SoftwareID softwareID)
            : base(url, softwareID, TMP_DIRECTORY_NAME, EXE_FILE_NAME)
        {
        }

        protected override RunResult LaunchWlanWizard()
        {
            // The suffix lookup happens outside the try block, so an exception here propagates
            // instead of becoming FailedToRun.
            var fileSuffix = AppLangService.GetFullPackageLangDatFileSuffixName(appLangID);
            Process process = null;
            try
            {
                var argument = "/Lang=" + fileSuffix;
                process = Process.Start(extractedExeFilePath, argument);
                // Waits up to an hour and reports Success either way; only an exception while
                // starting or waiting returns FailedToRun.
                process.WaitForExit(PROCESS_WAITTIME_MILISEC);
                return new RunResult(RunErrorType.Success);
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
    }
}
