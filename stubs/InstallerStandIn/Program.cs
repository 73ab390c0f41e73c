// Stand-in for the installers and tools that 014's PackageControl starts: the full package's Setup.exe,
// the WLAN setup wizards (WlanSetupWizard.exe, WirelessSetupWizard.exe), the firmware update tool, the
// iPrint&Scan installer, the scan-key tool BrScanKeyEventMgr.exe and the launchers BrLaunchUserMode.exe and
// BrLaunchSmUserMode.exe. Copied under any of those names, it appends one line, its file name and then each
// argument it was given, tab-separated, to runs.txt in the folder that INSTALLER_STANDIN names (else the
// system temp folder), and exits with the code that exitcodes.txt in that folder gives its file name
// (lines "<file name> <exit code>"; no line: 0).
using System;
using System.IO;
using System.Linq;
using System.Reflection;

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
            var name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            File.AppendAllText(Path.Combine(folder, "runs.txt"), string.Join("\t", new[] { name }.Concat(args)) + Environment.NewLine);

            var codes = Path.Combine(folder, "exitcodes.txt");
            if (File.Exists(codes))
            {
                foreach (var line in File.ReadAllLines(codes))
                {
                    var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2 && string.Equals(parts[0], name, StringComparison.OrdinalIgnoreCase) && int.TryParse(parts[1], out var code))
                    {
                        return code;
                    }
                }
            }
            return 0;
        }
    }
}
