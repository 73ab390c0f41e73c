/*
 * Returns true, telling the caller to abort, unless the executing assembly's location contains the
 * vendor's EasySetup folder under Program Files (x86). The match uses case-sensitive ordinal
 * Contains.
 */
using System.IO;
using System.Reflection;

namespace EasySetup.Core;
public static class ExecuteCheckService
{
    private const string EasySetupFolder = @"Fabrikam\EasySetup\";
    public static bool HaveToAbort()
    {
        var programFilesX86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
        var EasySetupInstallDir = Path.Combine(programFilesX86, EasySetupFolder);
        
        var currentPath = Assembly.GetExecutingAssembly().Location;
        
        return !currentPath.Contains(EasySetupInstallDir);
    }
}
