/*
 * Runs the standard wireless setup wizard with a language argument and, when one is available, a
 * model argument taken from mdlList.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EasySetup.Core.PackageControl
{
    public class WlanWizardControlService : WlanWizardControlBaseService
    {
        private const string TMP_DIRECTORY_NAME = "WlanWizard";
        private const string EXE_FILE_NAME = "WlanSetupWizard.exe";

        private List<string> mdlList;

        public WlanWizardControlService(string url, SoftwareID softwareID, List<string> mdlList = null)
            : base(url, softwareID, TMP_DIRECTORY_NAME, EXE_FILE_NAME)
        {
            // A null list becomes an empty list, so no -mdl switch is added.
            this.mdlList = mdlList ?? new List<string>();
        }

        protected override RunResult LaunchWlanWizard()
        {
            //言語ID->16進数文字列
            var appLangIDStr = AppLangService.GetLangIDEx(appLangID);
            Process process = null;
            try
            {
                // The language ID arrives as a hex string and is passed in decimal, so "1A"
                // becomes -lang=26; a string that is not hex throws and produces FailedToRun.
                var lang = Convert.ToInt32(appLangIDStr, 16);
                var run_args = "-lang=" + lang;
                
                // Only the first entry starting with a lowercase m is passed.
                var str_mdl = this.mdlList?.FirstOrDefault(param => param.StartsWith("m"));
                if (str_mdl != null)
                {
                    run_args += " -mdl=" + str_mdl;
                }

                process = Process.Start(extractedExeFilePath, run_args);
                process.WaitForExit(PROCESS_WAITTIME_MILISEC);
                // Success is returned once the wait ends, whether the wizard exited or the hour
                // ran out.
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
