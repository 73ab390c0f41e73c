/*
 * Exposes the user-customizable settings as read-only properties. Each property reads
 * ApplicationService.Instance.Settings?.CustomizeInformation again on every access, so changes to
 * the loaded settings take effect at once. When the settings or the value are missing, each
 * property uses its own fallback: the default AppLangID, not agreed, the geo-based send default, a
 * null keyword, the shared download folder, or enabled for the two function flags.
 */
using EasySetup.Core.SettingInformation;

namespace EasySetup.Core
{
    /// <summary>
    /// 設定情報の取得
    /// </summary>
    public class DefaultSettingService
    {
        public static DefaultSettingService Instance => instance ?? (instance = new DefaultSettingService());
        private static DefaultSettingService instance;
        public AppLangID AppLangID => ApplicationService.Instance.Settings?.CustomizeInformation?.AppLangID ?? default;
        public bool LicenseAgreeded => ApplicationService.Instance.Settings?.CustomizeInformation?.LicenseAgreed ?? false;
        public bool SendInfomationAgreed => ApplicationService.Instance.Settings?.CustomizeInformation?.SendInformationAgreed ?? GeoInfoService.IsSendInfomationDefault();
        public string ModelKeyword => ApplicationService.Instance.Settings?.CustomizeInformation?.ModelKeyword;
        public string DownloadDirectoryPath
        {
            get
            {
                var path = ApplicationService.Instance.Settings?.CustomizeInformation?.DownloadDirectoryPath;
                // An empty string, not only null, selects DirectoryManager's Download folder
                // beside the executable.
                return string.IsNullOrEmpty(path) ? DirectoryManager.DownloadDirectoryPath : path;
            }
        }
        public bool MobileAppLinkFunctionAvaiable => ApplicationService.Instance.Settings?.CustomizeInformation?.MobileAppLinkFunctionAvailable ?? true;

        public bool BOCLogSwitchFunctionAvaiable => ApplicationService.Instance.Settings?.CustomizeInformation?.BOCLogSwitchFunctionAvaiable ?? true;



        private DefaultSettingService() { }
    }
}
