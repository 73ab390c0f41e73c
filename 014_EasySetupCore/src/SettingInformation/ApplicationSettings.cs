/*
 * Holds the application's settings as one root object whose nullable sections are nested data
 * classes, read and written as UTF-8 JSON with DataContractJsonSerializer. Many sections store
 * enum values as strings and expose a typed property that parses them with Enum.TryParse and falls
 * back to a value such as Undefined or None. CheckSettingsSafty scrubs debug overrides, web URLs
 * and the download directory. It keeps only values that are empty, http or https URLs, www host
 * names with a listed top-level domain, or paths inside a given folder.
 * ServerInformationData.ApplyServerUrlOverwrite reads the loaded settings through
 * ApplicationService.Instance to redirect server URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;

namespace EasySetup.Core.SettingInformation
{
    public class ApplicationSettings
    {
        /// <summary>
        /// These are placeholders found inside a relative DownloadDirectoryPath and replaced with
        /// the user's Desktop or Documents folder.
        /// </summary>
        private const string SPECIAL_FOLDER_KEY_DESKTOP = "Desktop";
        private const string SPECIAL_FOLDER_KET_MYDOCUMENTS = "MyDocuments";

        [System.Runtime.Serialization.DataMember]
        public DebugLogInformationData? DebugLogInformation { get; set; }

        [System.Runtime.Serialization.DataMember]
        public ModelGenerationInformationData? ModelGenerationInformation { get; set; }

        [System.Runtime.Serialization.DataMember]
        public WebUrlInformationData? WebUrlInformation { get; set; }

        [System.Runtime.Serialization.DataMember]
        public SubscriptionServiceInformationData? SubscriptionServiceInformation { get; set; }

        [System.Runtime.Serialization.DataMember]
        public WifiOptionModelInformationData? WifiOptionModelInformation { get; set; }

        [System.Runtime.Serialization.DataMember]
        public CustomizeInformationData? CustomizeInformation { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DebugInformationData? DebugInformation { get; set; }

        /// <summary>
        /// Writes the whole object as JSON and replaces any existing file; Encoding.UTF8 makes
        /// StreamWriter emit a byte-order mark first.
        /// </summary>
        public void Serialize(string filePath)
        {
            using (var writer = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                string json = SerializeToJson(this);
                writer.Write(json);
            }
        }

        /// <summary>
        /// Returns null when the JSON does not produce an ApplicationSettings; a missing file or
        /// malformed JSON throws to the caller, since nothing here catches.
        /// </summary>
        public static ApplicationSettings? Deserialize(string filePath)
        {
            using (StreamReader reader = new StreamReader(filePath, Encoding.UTF8))
            {
                // StreamReader skips a leading byte-order mark, so files written by Serialize read
                // back without it.
                return DeserializeFromJson<ApplicationSettings>(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Serializes against the static type T rather than the runtime type, then decodes the
        /// whole buffer as UTF-8 text.
        /// </summary>
        private static string SerializeToJson<T>(T obj)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(stream, obj);
                byte[] jsonBytes = stream.ToArray();
                return Encoding.UTF8.GetString(jsonBytes, 0, jsonBytes.Length);
            }
        }

        /// <summary>
        /// Reverses SerializeToJson: the string is re-encoded to UTF-8 bytes for the serializer,
        /// and the as-cast turns an object of another type into null.
        /// </summary>
        private static T? DeserializeFromJson<T>(string jsonStr) where T : class
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                return serializer.ReadObject(stream) as T;
            }
        }

        /// <summary>
        /// Each section is tested with IsUrlSafty against customPath, and the reaction to a failure
        /// differs by section. SSS and web URL properties are nulled one at a time. The
        /// support-model, download-list and setup-guidance overwrites are dropped whole.
        /// DownloadedFileInformation is dropped if any value fails. A failing download directory
        /// becomes an empty string. Null sections are skipped.
        /// </summary>
        public void CheckSettingsSafty(string customPath)
        {
            // The reflection loops below visit only public instance properties.
            BindingFlags flag = BindingFlags.Instance | BindingFlags.Public;

            if (DebugInformation?.SSSRequestResultOverwrite != null)
            {
                var request = DebugInformation?.SSSRequestResultOverwrite;
                if (request != null)
                {
                    // Every public string property is tested, including non-URL ones such as
                    // APIVersion and BenefitPageViewTitle. A value like 1.0 is resolved as a path
                    // under the current directory and kept only if that lands inside customPath.
                    // Adding a string property to the class adds it to this check.
                    PropertyInfo[] properties = request.GetType().GetProperties(flag);
                    foreach (var info in properties)
                    {
                        if (info.PropertyType == typeof(string))
                        {
                            string? value = info.GetValue(request) as string;
                            if (!IsUrlSafty(value, customPath))
                            {
                                // Only the failing property is cleared; the other values of the
                                // overwrite stay in effect.
                                info.SetValue(request, null);
                            }
                        }
                    }
                }
            }
             
            if (DebugInformation?.SupportModelRequestResultOverwrite != null)
            {
                var request = DebugInformation?.SupportModelRequestResultOverwrite;
                if (request != null)
                {
                    // Only ProductInfoFilePath is tested; if it fails, the whole overwrite is
                    // discarded, including the error value and the sleep time.
                    if(!IsUrlSafty(request.ProductInfoFilePath, customPath))
                    {
                        DebugInformation.SupportModelRequestResultOverwrite = null;
                    }
                }
            }

            if (DebugInformation?.DownloadListRequestResultOverwrite != null)
            {
                var request = DebugInformation?.DownloadListRequestResultOverwrite;
                if (request != null)
                {
                    // The same rule applies here to DownloadInfoFilePath.
                    if (!IsUrlSafty(request.DownloadInfoFilePath, customPath))
                    {
                        DebugInformation.DownloadListRequestResultOverwrite = null;
                    }
                }
            }

            if (DebugInformation?.DownloadedFileInformation != null)
            {
                var targets = DebugInformation?.DownloadedFileInformation;
                if(targets != null)
                {
                    bool isAllSafty = true;
                    // The loop tests every value without stopping early. One failing path among
                    // several still discards the whole dictionary, not only that entry.
                    foreach (string target in targets.Values)
                    {
                        if (!IsUrlSafty(target, customPath))
                        {
                            isAllSafty = false;
                        }
                    }
                    if (!isAllSafty)
                    {
                        DebugInformation.DownloadedFileInformation = null;
                    }
                }
            }

            if (DebugInformation?.DeviceSetupGuidanceRequestResultOverwrite != null)
            {
                var request = DebugInformation?.DeviceSetupGuidanceRequestResultOverwrite;
                if (request != null)
                {
                    // DeviceSetupGuidanceURL is tested, and a failure discards the whole overwrite
                    // object.
                    if (!IsUrlSafty(request.DeviceSetupGuidanceURL, customPath))
                    {
                        DebugInformation.DeviceSetupGuidanceRequestResultOverwrite = null;
                    }
                }
            }

            if (WebUrlInformation != null)
            {
                var webUrlInformation = WebUrlInformation;
                if (webUrlInformation != null)
                {
                    // Uses the same per-property clearing as the SSS overwrite, over every public
                    // string property of WebUrlInformationData.
                    PropertyInfo[] properties = webUrlInformation.GetType().GetProperties(flag);
                    foreach (var info in properties)
                    {
                        if (info.PropertyType == typeof(string))
                        {
                            string? value = info.GetValue(webUrlInformation) as string;
                            if (!IsUrlSafty(value, customPath))
                            {
                                info.SetValue(webUrlInformation, null);
                            }
                        }
                    }
                }
            }

            if(CustomizeInformation != null)
            {
                var settings = CustomizeInformation;
                if (settings != null)
                {
                    // The getter runs here, so a relative value naming Desktop or MyDocuments is
                    // tested after expansion. For example, Desktop\Out becomes a rooted path under
                    // the user's desktop and passes only if that lies inside customPath.
                    if (!IsUrlSafty(settings.DownloadDirectoryPath, customPath))
                    {
                        // A failing value is reset to empty rather than null, unlike the other
                        // cleared values.
                        CustomizeInformation.DownloadDirectoryPath = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// The checks run in order and the first that accepts wins: empty input, an absolute http
        /// or https URI, a www host name, then a path test. A Windows path such as C:\x parses as
        /// an absolute file URI, so it fails the scheme test and reaches the path test.
        /// </summary>
        private bool IsUrlSafty(string? url, string customPath)
        {
            // Null or empty counts as acceptable, so unset settings are never cleared.
            if (string.IsNullOrEmpty(url))
            {
                return true;
            }

            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    return true;
                }
            }

            var validWwwPattern = @"^www\.[a-zA-Z0-9\-]+(\.[a-zA-Z0-9\-]+)*\.[a-zA-Z]{2,}$";
            if (Regex.IsMatch(url, validWwwPattern, RegexOptions.IgnoreCase))
            {
                var validDomains = new[] { "com", "net", "org", "edu", "gov", "io", "ai", "co", "me", "info", "cn", "top", "xyz" };

                foreach (var domain in validDomains)
                {
                    if (url.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            // Relative input is resolved against the process's current directory.
            var fullPath = Path.GetFullPath(url);

            if (Path.IsPathRooted(fullPath))
            {
                var fileInfo = new FileInfo(fullPath);

                // The path must be customPath itself or lie inside it, compared on folder
                // boundaries.
                var rootPath = Path.GetFullPath(customPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // The comparison ignores case. With customPath C:\Data, the paths C:\Data and
                // C:\Data\a.json pass, while C:\DataX\a.json fails because the prefix must include
                // the separator after C:\Data.
                var isFullPath = fileInfo.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Equals(rootPath, StringComparison.OrdinalIgnoreCase)
                    || fileInfo.FullName.StartsWith(rootPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

                return isFullPath;
            }

            return true;
        }

        /// <summary>
        /// The error value is stored as a string for JSON and parsed only when the typed property
        /// is read.
        /// </summary>
        public class SupportModelRequestResultOverwriteData
        {
            [System.Runtime.Serialization.DataMember]
            public string? SupportModelRequestErrorValue { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? ProductInfoFilePath { get; set; }

            [System.Runtime.Serialization.DataMember]
            public int SleepTimeMilliSec { get; set; }

            /// <summary>
            /// Enum.TryParse here is case-sensitive and also accepts numeric strings and
            /// comma-separated names; null or unknown text yields None.
            /// </summary>
            public CooperationSystem.SupportModelRequestError SupportModelRequestError
            {
                get
                {
                    CooperationSystem.SupportModelRequestError error;
                    if (Enum.TryParse(SupportModelRequestErrorValue, out error))
                    {
                        return error;
                    }
                    return CooperationSystem.SupportModelRequestError.None;
                }
            }
        }

        public class DownloadListRequestResultOverwriteData
        {
            [System.Runtime.Serialization.DataMember]
            public string? DownloadListRequestErrorValue { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? DownloadInfoFilePath { get; set; }

            [System.Runtime.Serialization.DataMember]
            public int SleepTimeMilliSec { get; set; }

            /// <summary>
            /// Parses the same way as SupportModelRequestError; null or unknown text yields None.
            /// </summary>
            public SupportWebSite.DownloadListRequestError DownloadListRequestError
            {
                get
                {
                    SupportWebSite.DownloadListRequestError error;
                    if (Enum.TryParse(DownloadListRequestErrorValue, out error))
                    {
                        return error;
                    }
                    return SupportWebSite.DownloadListRequestError.None;
                }
            }
        }
        public class DeviceSetupGuidanceRequestResultOverwriteData
        {
            [System.Runtime.Serialization.DataMember]
            public string? DeviceSetupGuidanceRequestErrorValue { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? DeviceSetupGuidanceURL { get; set; }

            [System.Runtime.Serialization.DataMember]
            public int SleepTimeMilliSec { get; set; }

            /// <summary>
            /// Parses DeviceSetupGuidanceRequestErrorValue into a DeviceSetupGuidanceRequestError,
            /// with None on failure.
            /// </summary>
            public CooperationSystem.DeviceSetupGuidanceRequestError DownloadListRequestError
            {
                get
                {
                    CooperationSystem.DeviceSetupGuidanceRequestError error;
                    if (Enum.TryParse(DeviceSetupGuidanceRequestErrorValue, out error))
                    {
                        return error;
                    }
                    return CooperationSystem.DeviceSetupGuidanceRequestError.None;
                }
            }
        }

        /// <summary>
        /// Every property is a string, so CheckSettingsSafty tests each one as a URL or path and
        /// clears failures individually.
        /// </summary>
        public class SSSRequestResultOverwriteData
        {
            [System.Runtime.Serialization.DataMember]
            public string? BaseUrl { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? LoginUrl { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? BenefitPageUrl { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? RedirectPageUrl { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? IconUrl { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? BenefitPageViewTitle { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? BPlusEnrollPage { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? CallBplusApiPageUrl { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? SupplyBenefitPageUrl { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? OneBenefitPageUrl { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? OnlyEcoProPageUrl { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? APIVersion { get; set; }
        }

        /// <summary>
        /// CheckSettingsSafty does not examine these values.
        /// </summary>
        public class EnvironmentInfoOverwriteData
        {
            [System.Runtime.Serialization.DataMember]
            public string? CountryCode { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? LanguageCode { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string? OSCode { get; set; }
        }

        /// <summary>
        /// Nothing in this section is checked by CheckSettingsSafty. ServerUrlOverwrite takes
        /// effect only where ApplyServerUrlOverwrite is called.
        /// </summary>
        public class ServerInformationData
        {
            /// <summary>
            /// true:開発用、false: 本番
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public bool UseDevelopmentLogServer { get; set; }
            /// <summary>
            /// true:開発用、false: 本番
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public bool UseDevelopmentCooperationSystemServer { get; set; }
            /// <summary>
            /// true:開発用、false: 本番
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public bool UseDevelopmentDownloadListRequestServer { get; set; }
            /// <summary>
            /// true:開発用、false: 本番
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public bool UseDevelopmentLicenseServer { get; set; }
            /// <summary>
            /// true:開発用、false: 本番
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public bool UseDevelopmentQsgServer { get; set; }

            /// <summary>
            /// Base address (e.g. http://127.0.0.1:8080/) that replaces the fixed vendor servers;
            /// the fixed host becomes the first path segment. Empty keeps the fixed servers.
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string? ServerUrlOverwrite { get; set; }

            /// <summary>
            /// Example: https://update.vendor.example/a?b=1 with http://127.0.0.1:8080/ gives
            /// http://127.0.0.1:8080/update.vendor.example/a?b=1.
            /// </summary>
            public static string ApplyServerUrlOverwrite(string url)
            {
                // The settings held by ApplicationService.Instance are read at call time; a null
                // at any level of the chain, or an empty value, returns url unchanged.
                var overwrite = ApplicationService.Instance.Settings?.DebugInformation?.ServerInformation?.ServerUrlOverwrite;
                if (string.IsNullOrEmpty(overwrite))
                {
                    return url;
                }
                var uri = new Uri(url);
                return overwrite.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery;
            }

            /// <summary>
            /// Sss.Config列挙型の文字列値と対応する。
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string? ShenlongSupportServer { get; set; }

            /// <summary>Sss.Config列挙型の値を返す</summary>
            public TorvoVia.SSS.Config ShenlongSupportServerConfig
            {
                get
                {
                    TorvoVia.SSS.Config config;
                    // A failed parse returns the enum's zero value rather than a named fallback.
                    if (Enum.TryParse(ShenlongSupportServer, out config))
                    {
                        return config;
                    }
                    return default(TorvoVia.SSS.Config);
                }
            }
        }

        public class ModelFilterInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public List<string>? AllowModelNames { get; set; }
            [System.Runtime.Serialization.DataMember]
            public List<string>? ExclusionModelNames { get; set; }
        }

        public class DebugLogInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public bool Trace { get; set; }
            [System.Runtime.Serialization.DataMember]
            public bool Debug { get; set; }
            [System.Runtime.Serialization.DataMember]
            public bool Critical { get; set; }
        }

        public class ModelGenerationInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public Dictionary<string, List<string>>? ModelNamesByGeneration { get; set; }

            /// <summary>
            /// Searches every generation's list for the model, ignoring case. It returns the first
            /// key, in dictionary enumeration order, that both lists the model and parses as a
            /// ModelGenerationTypes; a match under an unparsable key is skipped and the search goes
            /// on. ModelNamesByGeneration must be set, because iterating null throws. Example: if
            /// key K names a member and lists A1, then a1 gives K and an unlisted B2 gives Newest.
            /// </summary>
            public ModelGenerationTypes GetModelGenerationType(string modelName)
            {
                foreach (var pair in ModelNamesByGeneration)
                {
                    foreach (var model in pair.Value)
                    {
                        ModelGenerationTypes result;
                        if (String.Equals(model, modelName, StringComparison.OrdinalIgnoreCase)
                            && Enum.TryParse(pair.Key, out result))
                        {
                            return result;
                        }
                    }
                }

                // リストに該当しないものは最新とみなす
                return ModelGenerationTypes.Newest;
            }
        }

        /// <summary>
        /// CheckSettingsSafty tests each string property here by reflection, so a new string
        /// property is URL-checked and cleared on failure automatically.
        /// </summary>
        public class WebUrlInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public string? PrivacyPolicyURL { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? ThankyouPageURL { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? MobileAppLinkURL { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? CreativeCenterURL { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? SubscriptionAFURL { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? SubscriptionB1URL { get; set; }
        }

        public class WifiOptionModelInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public List<string>? WifiOptionModelList { get; set; }
        }

        /// <summary>
        /// Initializers give these defaults: license not agreed, information sending agreed,
        /// mobile-app link and BOC log switch available, download directory empty.
        /// </summary>
        public class CustomizeInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public string? AppLangIDValue { get; set; }

            /// <summary>
            /// Null or unrecognised AppLangIDValue yields Undefined.
            /// </summary>
            public AppLangID AppLangID
            {
                get
                {
                    AppLangID appLangID;
                    if (Enum.TryParse(AppLangIDValue, out appLangID))
                    {
                        return appLangID;
                    }
                    return AppLangID.Undefined;
                }
            }

            [System.Runtime.Serialization.DataMember]
            public bool LicenseAgreed { get; set; } = false;
            [System.Runtime.Serialization.DataMember]
            public bool SendInformationAgreed { get; set; } = true;
            [System.Runtime.Serialization.DataMember]
            public string? ModelKeyword { get; set; } = null;

            /// <summary>
            /// This field keeps the raw value; the setter stores input as given, and only the
            /// getter substitutes folder placeholders.
            /// </summary>
            private string? downloadDirectoryPath = string.Empty;

            [System.Runtime.Serialization.DataMember]
            public string? DownloadDirectoryPath
            {
                get
                {
                    // Null and rooted paths come back untouched; only relative values are
                    // expanded.
                    if (downloadDirectoryPath == null || Path.IsPathRooted(downloadDirectoryPath))
                    {
                        return downloadDirectoryPath;
                    }
                    // The match is a case-sensitive substring test, and Replace swaps every
                    // occurrence. Desktop is tried first, so a value containing both keys expands
                    // only Desktop; for example, Desktop\Setup becomes the desktop folder followed
                    // by \Setup.
                    if (downloadDirectoryPath.IndexOf(SPECIAL_FOLDER_KEY_DESKTOP) >= 0)
                    {
                        return downloadDirectoryPath.Replace(SPECIAL_FOLDER_KEY_DESKTOP, Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                    }
                    if (downloadDirectoryPath.IndexOf(SPECIAL_FOLDER_KET_MYDOCUMENTS) >= 0)
                    {
                        // Environment.SpecialFolder.Personal is the user's Documents folder.
                        return downloadDirectoryPath.Replace(SPECIAL_FOLDER_KET_MYDOCUMENTS, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                    }
                    // A relative value without either key is returned still relative.
                    return downloadDirectoryPath;
                }
                set
                {
                    downloadDirectoryPath = value;
                }
            }

            [System.Runtime.Serialization.DataMember]
            public Dictionary<SoftwareIDInformationData, SetupPatternInformationData>? SetupPatternInformation { get; set; }

            [System.Runtime.Serialization.DataMember]
            public List<SoftwareIDInformationData>? ExclusionSoftwareIDInformation { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? SpecifyModelName { get; set; }

            [System.Runtime.Serialization.DataMember]
            public bool MobileAppLinkFunctionAvailable { get; set; } = true;

            [System.Runtime.Serialization.DataMember]
            public bool BOCLogSwitchFunctionAvaiable { get; set; } = true;

            [System.Runtime.Serialization.DataMember]
            public InstallTypeInformationData? ExclusionInstallTypeInformation { get; set; }

            [System.Runtime.Serialization.DataMember]
            public ModelFilterInformationData? ModelFilterInformation { get; set; }
        }

        /// <summary>
        /// CheckSettingsSafty tests the four request overwrites and DownloadedFileInformation. The
        /// environment, error-injection, virtual device and server settings pass through unchecked,
        /// as does DeviceInitialSetupGuidanceUrlOverwrite.
        /// </summary>
        public class DebugInformationData
        {
            /// <summary>
            /// SupportModelRequestの結果を上書きする
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public SupportModelRequestResultOverwriteData? SupportModelRequestResultOverwrite { get; set; }

            /// <summary>
            /// DownloadListRequestの結果を上書きする
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public DownloadListRequestResultOverwriteData? DownloadListRequestResultOverwrite { get; set; }
            /// <summary>
            /// DeviceSetupGuidanceRequestの結果を上書きする
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public DeviceSetupGuidanceRequestResultOverwriteData? DeviceSetupGuidanceRequestResultOverwrite { get; set; }

            /// <summary>
            /// SSS.Loginの結果を上書きする
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public SSSRequestResultOverwriteData? SSSRequestResultOverwrite { get; set; }

            /// <summary>
            /// 環境情報を上書きする
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public EnvironmentInfoOverwriteData? EnvironmentInfoOverwrite { get; set; }

            /// <summary>
            /// 強制でエラーを起こすソフトウェアIDを列挙
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Dictionary<SoftwareIDInformationData, DownloadErrorTypeInformationData>? DownloadErrorInformation { get; set; }

            /// <summary>
            /// 強制で Run 時にエラーを起こすソフトウェアIDを列挙
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Dictionary<SoftwareIDInformationData, RunErrorTypeInformationData>? RunErrorTypeInformation { get; set; }

            /// <summary>
            /// ダウンロードリストのフルパッケージ有無を無視してアプリを起動できないようにする
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public bool IgnoreFullPackageAvailability { get; set; }

            /// <summary>
            /// ダウンロードするファイルを指定
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Dictionary<SoftwareIDInformationData, string>? DownloadedFileInformation { get; set; }

            /// <summary>
            /// 仮想デバイスの情報
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public VirtualDeviceInformationData? VirtualDeviceInformation { get; set; }

            /// <summary>
            /// サーバーの切り替え情報
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public ServerInformationData? ServerInformation { get; set; }

            /// <summary>
            /// ディバイス初期設定ガイダンスのURLを上書きする
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public string? DeviceInitialSetupGuidanceUrlOverwrite { get; set; }

            /// <summary>Mac動作テスト時のみtrueを指定</summary>
            [System.Runtime.Serialization.DataMember]
            public bool RunningAsMacTest { get; set; }
        }

        /// <summary>
        /// Several dictionaries use this class as a key. It defines no Equals or GetHashCode, so
        /// keys compare by reference, and a lookup with a freshly built instance finds nothing even
        /// when SoftwareIDValue matches.
        /// </summary>
        public class SoftwareIDInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public string? SoftwareIDValue { get; set; }

            /// <summary>
            /// Null or unknown text yields Undefined; a numeric string such as 3 parses to value 3
            /// even when no member has that value.
            /// </summary>
            public SoftwareID SoftwareID
            {
                get
                {
                    SoftwareID softwareID;
                    if (Enum.TryParse(SoftwareIDValue, out softwareID))
                    {
                        return softwareID;
                    }
                    return SoftwareID.Undefined;
                }
            }
        }

        public class SetupPatternInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public string? SetupPatternValue { get; set; }

            /// <summary>
            /// Parses like SoftwareID above, with Undefined on failure.
            /// </summary>
            public SetupPattern SetupPattern
            {
                get
                {
                    SetupPattern setupPattern;
                    if (Enum.TryParse(SetupPatternValue, out setupPattern))
                    {
                        return setupPattern;
                    }
                    return SetupPattern.Undefined;
                }
            }
        }

        public class DownloadErrorTypeInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public string? DownloadErrorTypeValue { get; set; }

            /// <summary>
            /// Parses DownloadErrorTypeValue, with Undefined on failure.
            /// </summary>
            public PackageControl.DownloadErrorType DownloadErrorType
            {
                get
                {
                    PackageControl.DownloadErrorType downloadErrorType;
                    if (Enum.TryParse(DownloadErrorTypeValue, out downloadErrorType))
                    {
                        return downloadErrorType;
                    }
                    return PackageControl.DownloadErrorType.Undefined;
                }
            }
        }

        public class RunErrorTypeInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public string? RunErrorTypeValue { get; set; }

            /// <summary>
            /// Parses RunErrorTypeValue, with Undefined on failure.
            /// </summary>
            public PackageControl.RunErrorType RunErrorType
            {
                get
                {
                    PackageControl.RunErrorType runErrorType;
                    if (Enum.TryParse(RunErrorTypeValue, out runErrorType))
                    {
                        return runErrorType;
                    }
                    return PackageControl.RunErrorType.Undefined;
                }
            }
        }

        /// <summary>
        /// CheckSettingsSafty does not examine these values; VendorID and ProductID are 0 when the
        /// JSON omits them.
        /// </summary>
        public class VirtualDeviceInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public string? ModelName { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? IPAddress { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? NodeName { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? UsbPort { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? SerialNumber { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? MACAddress { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? Location { get; set; }
            [System.Runtime.Serialization.DataMember]
            public int VendorID { get; set; }
            [System.Runtime.Serialization.DataMember]
            public int ProductID { get; set; }
            [System.Runtime.Serialization.DataMember]
            public string? PanelTypesValue { get; set; }

            /// <summary>
            /// Null or unknown PanelTypesValue yields Undefined.
            /// </summary>
            public DeviceSearching.PanelTypes PanelTypes
            {
                get
                {
                    DeviceSearching.PanelTypes panelTypes;
                    if (Enum.TryParse(PanelTypesValue, out panelTypes))
                    {
                        return panelTypes;
                    }
                    return DeviceSearching.PanelTypes.Undefined;
                }
            }
        }
        public class InstallTypeInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public string? InstallTypeValue { get; set; }

            /// <summary>
            /// Null or unknown InstallTypeValue yields Undefined.
            /// </summary>
            public InstallType InstallType
            {
                get
                {
                    InstallType installationType;
                    if (Enum.TryParse(InstallTypeValue, out installationType))
                    {
                        return installationType;
                    }
                    return InstallType.Undefined;
                }
            }
        }

        public class SubscriptionServiceInformationData
        {
            /// <summary>
            /// 対象機種と使用できる Bサービスの組み合わせ
            /// </summary>
            [System.Runtime.Serialization.DataMember]
            public Dictionary<WebServiceIDInformationData, List<string>>? SupportModelTable { get; set; }

            /// <summary>
            /// 指定したモデルが対応できるサービスを取得する
            /// </summary>
            /// <param name="bscName">モデル名称</param>
            public List<SubscriptionServiceID> GetSupportedService(string bscName)
            {
                // Adds the service of each table entry whose model list contains bscName, ignoring
                // case. The table must be set, and an entry whose key does not parse adds
                // Undefined. Example: if entry X lists M1 and entry Y lists m1 and M2, then M1
                // gives both services and M3 gives an empty list.
                List<SubscriptionServiceID> result = new List<SubscriptionServiceID>();
                foreach (var pair in SupportModelTable)
                {
                    // Any stops at the first match, so a model listed twice in one entry still
                    // adds that entry's service once.
                    if (pair.Value.Any(e => { return string.Equals(e, bscName, StringComparison.OrdinalIgnoreCase); }))
                    {
                        result.Add(pair.Key.WebServiceID);
                    }
                }
                return result;
            }
        }
        public class WebServiceIDInformationData
        {
            [System.Runtime.Serialization.DataMember]
            public string? WebServiceIDValue { get; set; }

            /// <summary>
            /// Null or unknown text yields Undefined, and GetSupportedService adds whatever this
            /// returns.
            /// </summary>
            public SubscriptionServiceID WebServiceID
            {
                get
                {
                    SubscriptionServiceID webServiceID;
                    if (Enum.TryParse(WebServiceIDValue, out webServiceID))
                    {
                        return webServiceID;
                    }
                    return SubscriptionServiceID.Undefined;
                }
            }
        }
    }
}
