// Stand-in for the installers and tools that 014's PackageControl starts: the full package's Setup.exe,
// the WLAN setup wizards (WlanSetupWizard.exe, WirelessSetupWizard.exe), the firmware update tool, the
// iPrint&Scan installer, the scan-key tool BrScanKeyEventMgr.exe, the launchers BrLaunchUserMode.exe and
// BrLaunchSmUserMode.exe and the bridge installer HttpToUsbBridgeSetup.exe. Copied under any of those names, it
// appends one line, its file name and then each argument it was given, tab-separated, to runs.txt in the folder
// that INSTALLER_STANDIN names (else the system temp folder), and exits with the code that exitcodes.txt in that
// folder gives its file name (lines "<file name> <exit code>"; no line: 0).
// As an installer it installs what installs.txt in that folder gives its file name (lines "<file name> <HKLM key>"):
// it copies itself to <key's last part>.exe in that folder and records that file as the key's Path value, as the
// real installers record where they installed the status monitor or iPrint&Scan.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace InstallerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var folder = Environment.GetEnvironmentVariable("INSTALLER_STANDIN");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.GetTempPath();
            }
            var self = Assembly.GetEntryAssembly().Location;
            var name = Path.GetFileName(self);
            File.AppendAllText(Path.Combine(folder, "runs.txt"), string.Join("\t", new[] { name }.Concat(args)) + Environment.NewLine);

            var key = Lookup(Path.Combine(folder, "installs.txt"), name);
            if (key != null)
            {
                var program = Path.Combine(folder, key.Substring(key.LastIndexOf('\\') + 1) + ".exe");
                File.Copy(self, program, true);
                using (var installed = Registry.LocalMachine.CreateSubKey(key))
                {
                    installed.SetValue("Path", program);
                }
            }
            return int.TryParse(Lookup(Path.Combine(folder, "exitcodes.txt"), name), out var code) ? code : 0;
        }

        /// <summary>The value of the first "name value" line for name in file; null when none.</summary>
        private static string Lookup(string file, string name)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            return File.ReadAllLines(file)
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(parts => parts.Length == 2 && string.Equals(parts[0], name, StringComparison.OrdinalIgnoreCase))
                .Select(parts => parts[1])
                .FirstOrDefault();
        }
    }
}
