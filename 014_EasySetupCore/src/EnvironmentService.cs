/*
 * Works out the country, language and OS codes that describe the running environment, and reads
 * two printer-policy registry switches. GetEnvironmentInfo takes each code from the debug override
 * in settings when that field is non-empty. Otherwise the country comes from the geo ID or region,
 * the language from the current culture, and the OS code from the OS version plus a server check
 * through a shell API. EnvironmentInfo holds the three codes and maps a country code to a region
 * bucket using fixed ISO code sets.
 */
using EasySetup.Core.Log;
using EasySetup.Core.SettingInformation;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;


namespace EasySetup.Core
{
    /// <summary>
    /// 環境判別情報の取得
    /// </summary>
    public class EnvironmentService
    {
        public static EnvironmentInfo GetEnvironmentInfo()
        {
            var overwrite = ApplicationService.Instance.Settings?.DebugInformation?.EnvironmentInfoOverwrite;

            // Each override field is checked separately, so an override can replace only the
            // language while the country and OS are still detected.
            var countryCode = string.IsNullOrEmpty(overwrite?.CountryCode) ? GetCountryCode() : overwrite.CountryCode;
            var languageCode = string.IsNullOrEmpty(overwrite?.LanguageCode) ? CultureInfo.CurrentCulture.TwoLetterISOLanguageName : overwrite.LanguageCode;
            var osCode = string.IsNullOrEmpty(overwrite?.OSCode) ? GetOSCodeString() : overwrite.OSCode;

            return new EnvironmentInfo(countryCode, languageCode, osCode);
        }

        private static string GetCountryCode()
        {
            // The user's geo-location ISO code takes priority; RegionInfo.CurrentRegion is used
            // only when the geo lookup returns an empty string.
            var geoInfoISO2 = GeoInfoService.GetGeoInfo_ISO2();
            if (string.IsNullOrEmpty(geoInfoISO2))
            {
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }

            return geoInfoISO2;
        }

        /// <summary>
        /// The placeholders receive the OS major and minor version numbers; suffixes are appended
        /// to the format before it is filled in.
        /// </summary>
        private const string OS_INFO_FORMAT = "W{0}_{1}";
        private const int SERVER2019_BUILD_VERSION_LOWER_LIMIT = 17623;
        private const int SERVER2022_BUILD_VERSION_LOWER_LIMIT = 20348;
        private const int SERVER2019_MAJOR_VERSION = 10;

        private static string GetOSCodeString()
        {
            // Suffixes are added in a fixed order: SP1, Server, x64, then the server year. For
            // example, a 64-bit server reporting version 10.0 build 17763 gives
            // "W10_0_Server_x64_2019", and a 64-bit 6.1 client with a service pack gives
            // "W6_1_SP1_x64".
            var osInfoFormat = OS_INFO_FORMAT;
            if (Environment.OSVersion.Version.Major == 6
                && Environment.OSVersion.Version.Minor == 1
                && !EnvironmentService.NativeMethods.IsOS(NativeMethods.OS_ANYSERVER)
                && !string.IsNullOrEmpty(Environment.OSVersion.ServicePack))
            {
                osInfoFormat += "_SP1";
            }
            if (EnvironmentService.NativeMethods.IsOS(NativeMethods.OS_ANYSERVER))
            {
                osInfoFormat += "_Server";
            }
            if (Environment.Is64BitOperatingSystem)
            {
                osInfoFormat += "_x64";
            }
            if (IsServer2019())
            {
                osInfoFormat += "_2019";
            }
            else if (IsServer2022())
            {
                osInfoFormat += "_2022";
            }

            return string.Format(osInfoFormat, Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
        }

        /// <summary>
        /// A system counts as Server 2019 when it is a server with major version 10 and a build
        /// from 17623 up to, but not including, 20348. Builds from 20348 up count as 2022, and the
        /// else-if adds at most one year suffix.
        /// </summary>
        private static bool IsServer2019()
        {
            return EnvironmentService.NativeMethods.IsOS(NativeMethods.OS_ANYSERVER)
                && Environment.OSVersion.Version.Major == SERVER2019_MAJOR_VERSION
                && Environment.OSVersion.Version.Build >= SERVER2019_BUILD_VERSION_LOWER_LIMIT
                && Environment.OSVersion.Version.Build < SERVER2022_BUILD_VERSION_LOWER_LIMIT;
        }

        private static bool IsServer2022()
        {
            return EnvironmentService.NativeMethods.IsOS(NativeMethods.OS_ANYSERVER)
                && Environment.OSVersion.Version.Major == SERVER2019_MAJOR_VERSION
                && Environment.OSVersion.Version.Build >= SERVER2022_BUILD_VERSION_LOWER_LIMIT;
        }
        private const string REDIRECT_TYPE = "7";
        private static class NativeMethods
        {
            /// <summary>
            /// IsOS is imported by ordinal from shlwapi; passing OS_ANYSERVER asks whether the
            /// system is any server edition.
            /// </summary>
            [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
            public static extern bool IsOS(int os);

            public const int OS_ANYSERVER = 29; // WindowsServerのOS種別コード
        }

        /// <summary>
        /// Windows標準ドライバー優先設定は有効ですか.
        /// </summary>
        /// <returns>有効時にTrue</returns>
        public static bool IsDriverRankingIppFirst()
        {
            // Returns the policy value when it is present, and false when the key or value is
            // missing. Any exception is logged and returns true, so an unreadable policy is
            // treated as enabled. This includes lacking permission to read the key and a value
            // that Convert.ToBoolean cannot convert.
            try
            {
                var registryKey = @"SOFTWARE\Policies\Microsoft\Windows NT\Printers\DriverRanking";
                var registryValueName = "UseWindowsReadyPrintDriverRanking";

                using (var key = Registry.LocalMachine.OpenSubKey(registryKey))
                {
                    if (key is not null)
                    {
                        var registryValue = key.GetValue(registryValueName);
                        if (registryValue is not null)
                        {
                            // Convert.ToBoolean maps a numeric 0 to false and any other number to
                            // true.
                            return Convert.ToBoolean(registryValue);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                DebugLog.WriteLog($"Error: Requires administrator privileges. Message:" + ex.Message, EasySetup.Core.Log.DebugLog.LogTypeDebug);
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLog($"Unexpected error. Message:" + ex.Message, EasySetup.Core.Log.DebugLog.LogTypeDebug);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Windows印刷アクセス保護機能モードは有効ですか.
        /// </summary>
        /// <returns>有効時にTrue</returns>
        public static bool IsWindowsProtectedPrintModeOn()
        {
            // Does the same lookup as IsDriverRankingIppFirst, but every exception is logged and
            // returns false, so an unreadable policy counts as off.
            try
            {
                var registryKey = @"SOFTWARE\Policies\Microsoft\Windows NT\Printers\WPP";
                var registryValueName = "WindowsProtectedPrintMode";

                using (var key = Registry.LocalMachine.OpenSubKey(registryKey))
                {
                    if (key is not null)
                    {
                        var registryValue = key.GetValue(registryValueName);
                        if (registryValue is not null)
                        {
                            return Convert.ToBoolean(registryValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLog($"WPP判定エラー. Message:" + ex.Message, EasySetup.Core.Log.DebugLog.LogTypeDebug);
            }

            return false;
        }
    }
    /// <summary>
    /// Immutable holder of the three codes; RegionType is recomputed from CountryCode on every
    /// read.
    /// </summary>
    public class EnvironmentInfo
    {
        public string CountryCode { get; }
        public string LanguageCode { get; }
        public string OSCode { get; }

        public EnvironmentRegionType RegionType => GetRegionType(CountryCode);

        /// <summary>
        /// 国コードからリージョンタイプを取得する.
        /// </summary>
        /// <param name="countryCode">国コード</param>
        /// <returns>EnvironmentRegionType</returns>
        public static EnvironmentRegionType GetRegionType(string countryCode)
        {
            // The sets are scanned with Any using an OrdinalIgnoreCase comparison, so "US" and
            // "us" both match, while a null or unknown code matches nothing and returns OTHER. The
            // checks run in the order US, EU, JP, CH; "ch" is in the EU set and returns EU, while
            // "cn" returns CH.
            if (USCountries.Any(e => string.Equals(e, countryCode, StringComparison.OrdinalIgnoreCase)))
                return EnvironmentRegionType.US;

            if (EUCountries.Any(e => string.Equals(e, countryCode, StringComparison.OrdinalIgnoreCase)))
                return EnvironmentRegionType.EU;

            if (JPCountries.Any(e => string.Equals(e, countryCode, StringComparison.OrdinalIgnoreCase)))
                return EnvironmentRegionType.JP;

            if (CHCountries.Any(e => string.Equals(e, countryCode, StringComparison.OrdinalIgnoreCase)))
                return EnvironmentRegionType.CH;

            return EnvironmentRegionType.OTHER;
        }


        private static readonly HashSet<string> USCountries = new HashSet<string>
        {
            "ag","bs","bb","bz","bm","ky","co","cr","dm","do","ec","gt","gy","ht","jm","ni","pa","pr","sd","sr","tt","tc","us","ve","vi","ar","py","uy","br","ca","bo","cl","mx","pe"
        };

        private static readonly HashSet<string> EUCountries = new HashSet<string>
        {
            "at","be","bg","hr","cy","cz","dk","ee","fi","fr","de","gr","hu","ie","it","lv","lt","lu","mt","nl","pl","pt","ro","sk","si","es","se","al","ad","am","by","az","ba","ge","kz","is","li","mk","md","mc","me","no","ru","sm","rs","ch","tr","ua","gb","va"
        };

        private static readonly HashSet<string> JPCountries = new HashSet<string>
        {
            "jp"
        };

        private static readonly HashSet<string> CHCountries = new HashSet<string>
        {
            "cn"
        };

        public EnvironmentInfo(string countryCode, string languageCode, string osCode)
        {
            CountryCode = countryCode;
            LanguageCode = languageCode;
            OSCode = osCode;
        }
    }
}
