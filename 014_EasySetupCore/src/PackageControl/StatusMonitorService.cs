/*
 * Starts the installed Status Monitor through a launcher shipped in the libs folder next to this
 * assembly, passing the monitor's path read from the local-machine registry. Nothing is started
 * unless both the launcher and the registered path exist, and a failed start is logged instead of
 * thrown.
 */
using EasySetup.Core.Log;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;


namespace EasySetup.Core.PackageControl
{
    public class StatusMonitorService
    {
        private const string BrLaunchSmUserModeExeName = "BrLaunchSmUserMode.exe";
        private const string REG_KEY_STSMON = @"SOFTWARE\Rendatix\InstalledInformation\Rendatix\StatusMonitor";
        private const string REG_VALUENAME_PATH = "Path";

        private static string launcherExePath;

        static StatusMonitorService()
        {
            launcherExePath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "libs", BrLaunchSmUserModeExeName);
        }

        public static void RunIfInstalled()
        {
            if (File.Exists(launcherExePath))
            {
                var exePath = GetExeFilePath();
                if (File.Exists(exePath))
                {
                    try
                    {
                        // The path is wrapped in quotes so it stays a single argument even when it
                        // contains spaces.
                        Process.Start(launcherExePath, $"\"{exePath}\"");
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLog("Failed to launch Status Monitor.", DebugLog.LogTypeCritical, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Path value with surrounding quotes trimmed; a missing key or value, or any
        /// registry error, gives an empty string, which File.Exists then rejects.
        /// </summary>
        private static string GetExeFilePath()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(REG_KEY_STSMON))
                {
                    if (key != null)
                    {
                        var exePath = key.GetValue(REG_VALUENAME_PATH, null) as string;
                        if (!string.IsNullOrEmpty(exePath))
                        {
                            return exePath.Trim('\"');
                        }
                    }
                }
            }
            catch
            { }
            return string.Empty;
        }
    }
}
