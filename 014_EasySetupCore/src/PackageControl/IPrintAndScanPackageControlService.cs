/*
 * Installs a downloaded package and starts the installed application for a found device. RunAsync
 * closes running instances of the application, runs the downloaded installer quietly and turns its
 * exit into a RunResult, unless a debug setting supplies a canned result. RunIfInstalled reads the
 * installed executable's path from the registry, builds command-line options from the device and
 * starts the application through a launcher in the libs folder beside this assembly. The installer
 * path comes from the base class's DownloadedFilePath, so a download or a debug path entry must
 * exist before RunAsync.
 */
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using EasySetup.Core.SettingInformation;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using static EasySetup.Core.PackageControl.PackageControlBaseService;
using static EasySetup.Core.SettingInformation.ApplicationSettings;

namespace EasySetup.Core.PackageControl
{
    public class IPrintAndScanPackageControlService : PackageControlBaseService
    {
        private const string REG_KEY_IPRINT_AND_SCAN = @"SOFTWARE\Rendatix\iPrint&Scan";
        private const string REG_VALUENAME_PATH = "Path";
        /// <summary>
        /// One hour, in milliseconds, that RunAsync waits for the installer before treating the run
        /// as failed.
        /// </summary>
        private const int PROCESS_WAITTIME_MILISEC = 60 * 60 * 1000;
        private const int closeAppTimeout = 30 * 1000;
        private const string iPSProcessName = "Rendatix iPrint&Scan";
        private const string BrLaunchUserModeExeName = @"BrLaunchUserMode.exe";
        private static string launcherExePath;

        public IPrintAndScanPackageControlService(string url, SoftwareID softwareID) : base(url, softwareID, SetupPattern.Installable)
        {
            // The field is static, so every instance shares this path, which points into the libs
            // subfolder beside the executing assembly.
            launcherExePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "libs", BrLaunchUserModeExeName);
        }

        public override async Task<RunResult> RunAsync(Action<RunStatusType> statusCallback, InstallOption installOption)
        {
            var debugSettng = GetDebugInstallSetting();
            if (debugSettng.HasDebugSetting)
            {
                await Task.Delay(3000);
                return new RunResult(debugSettng.Result);
            }

            // Running instances are asked to close before the installer starts; one still running
            // after its timeout is left alone and the install goes ahead.
            CloseApplication();
            string arguments = "-q -norestart";
            Process brMfcWizardProcess = null;
            try
            {
                brMfcWizardProcess = Process.Start(DownloadedFilePath, arguments);
                // Success requires the installer to exit within the hour with code zero; a timeout
                // or any nonzero exit code gives FailedToRun.
                if (!brMfcWizardProcess.WaitForExit(PROCESS_WAITTIME_MILISEC) || brMfcWizardProcess.ExitCode != 0)
                {
                    return new RunResult(RunErrorType.FailedToRun);
                }
                return new RunResult(RunErrorType.Success);
            }
            catch (Exception ex) 
            {
                return new RunResult(RunErrorType.FailedToRun, ex);
            }
            finally
            {
                // Close releases the process handle only; it does not stop an installer still
                // running after a timeout.
                brMfcWizardProcess?.Close();
            }
        }

        private void CloseApplication()
        {
            var procs = Process.GetProcessesByName(iPSProcessName);
            foreach (var proc in procs)
            {
                try
                {
                    // CloseMainWindow only requests a close, and errors from exited or
                    // inaccessible processes are swallowed so one instance cannot stop the loop.
                    proc.CloseMainWindow();
                    proc.WaitForExit(closeAppTimeout);
                }
                catch { }
            }
        }

        public void RunIfInstalled(FoundDeviceInfo info)
        {
            var iPrintandScanExePath = GetIPrintandScanExePath();

            if (File.Exists(iPrintandScanExePath))
            {
                try
                {
                    var arg = GetRunArgument(info);
                    var processArg = $"\"{iPrintandScanExePath}\" {arg}";
                    DebugLog.WriteLog($"iPrint&Scan RunArgument: {launcherExePath} {processArg}", DebugLog.LogTypeTrace);
                    Process.Start(launcherExePath, processArg);
                }
                catch (Exception ex) { DebugLog.WriteLog("Failed to Launch iPrint&Scan.", DebugLog.LogTypeCritical, ex); }
            }
        }

        
        private string GetRunArgument(FoundDeviceInfo info)
        {
            StringBuilder stb = new StringBuilder();
            stb.Append($"dummy ");
            stb.Append($"--currentdevice \"{RemoveUnsafeChars(info.ModelNameWithoutVendorName, true)}\"");
            if (info.ConnectionType == ConnectionTypes.USB)
            {
                stb.Append(" --interface usb");
            }
            else
            {
                stb.Append(" --interface net");
                if (!string.IsNullOrEmpty(info.IpAddress))
                {
                    stb.Append($" --ipaddress {RemoveUnsafeChars(info.IpAddress, false)}");
                }
                if (!string.IsNullOrEmpty(info.NodeName))
                {
                    stb.Append($" --nodename {RemoveUnsafeChars(info.NodeName, false)}");
                }
            }
            return stb.ToString();
        }

        private static string RemoveUnsafeChars(string value, bool allowSpace)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var result = value.Replace("\"", string.Empty);
            return allowSpace ? result : result.Replace(" ", string.Empty).Replace("\t", string.Empty);
        }

        /// <summary>
        /// Returns the Path value under the HKLM key only when it names an existing file; a missing
        /// key, a missing or non-string value, or an absent file all give an empty string.
        /// </summary>
        private string GetIPrintandScanExePath()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(REG_KEY_IPRINT_AND_SCAN))
            {
                if (key != null)
                {
                    var installedPath = key.GetValue(REG_VALUENAME_PATH, null) as string;
                    installedPath = installedPath ?? string.Empty; //if namevalue is not found, null is returned. [MSND]
                    if (File.Exists(installedPath))
                    {
                        return installedPath;
                    }
                }
            }
            return string.Empty;
        }
    }

}
