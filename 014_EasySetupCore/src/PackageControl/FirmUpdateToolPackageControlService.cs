using EasySetup.Core.Log;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace EasySetup.Core.PackageControl
{
    /// <summary>
    /// The firmware update tool (own or ODM): downloaded during setup and started, as it is, when
    /// setup is complete; the wizard does not wait for it.
    /// </summary>
    public class FirmUpdateToolPackageControlService : PackageControlBaseService
    {
        public FirmUpdateToolPackageControlService(string url, SoftwareID softwareID) : base(url, softwareID, SetupPattern.DownloadOnly)
        {
        }

        public override async Task<RunResult> RunAsync(Action<RunStatusType> statusCallback, InstallOption installOption)
        {
            var debugSettng = GetDebugInstallSetting();
            if (debugSettng.HasDebugSetting)
            {
                await Task.Delay(3000);
                return new RunResult(debugSettng.Result);
            }

            try
            {
                DebugLog.WriteLog("Firmware update tool:", DebugLog.LogTypeTrace, DownloadedFilePath);
                Process.Start(DownloadedFilePath)?.Close();
                return new RunResult(RunErrorType.Success);
            }
            catch (Exception ex)
            {
                return new RunResult(RunErrorType.FailedToRun, ex);
            }
        }
    }
}
