using EasySetup.Core.DeviceSearching;

namespace EasySetup.Core.PackageControl
{
    /// <summary>
    /// What RunAsync hands to the installer or wizard: the UI language and the chosen device.
    /// </summary>
    public class InstallOption
    {
        public AppLangID AppLangID { get; set; }
        public FoundDeviceInfo FoundDeviceInfo { get; set; }
    }
}
