using EasySetup.Core.Log;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace EasySetup.Core.StatusChecker
{
    /// <summary>
    /// Installs the HTTP-to-USB bridge (which USB printers are reached through) by running its
    /// installer shipped under the "libs" folder next to this assembly, and waits for it.
    /// </summary>
    public class HttpToUsbBridgeInstallService
    {
        private const string InstallerFileName = "HttpToUsbBridgeSetup.exe";

        private readonly string installerPath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "libs", InstallerFileName);

        /// <summary>
        /// True when the installer ran and exited with 0; a missing installer or a failed start is
        /// logged and gives false.
        /// </summary>
        public Task<bool> RunInstallerAsync()
        {
            return Task.Run(() =>
            {
                if (!File.Exists(installerPath))
                {
                    DebugLog.WriteLog($"Bridge installer not found: {installerPath}", DebugLog.LogTypeCritical);
                    return false;
                }
                try
                {
                    using (var process = Process.Start(installerPath))
                    {
                        process.WaitForExit();
                        return process.ExitCode == 0;
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLog("Failed to run the bridge installer.", DebugLog.LogTypeCritical, ex);
                    return false;
                }
            });
        }
    }
}
