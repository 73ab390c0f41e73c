using EasySetup.Core;

namespace EasySetup.App.Data
{
    /// <summary>
    /// What the extracted full package says about the chosen model; DownloadAndInstall stores it in
    /// the shared state for the information pages, button registration and the completion page.
    /// </summary>
    public class FullPackageModelInfo
    {
        public DeviceType DeviceType { get; set; }
        public DeviceClass DeviceClass { get; set; }
        public string SeriesID { get; set; }
        public bool ButtonRegistrationAvailability { get; set; }
        public bool MobileAppAvailability { get; set; }
        public string Lot4FilePath { get; set; }
    }
}
