/*
 * Builds the support-site address from a fixed prefix, a region alias, and the environment's
 * country and language codes, then opens it with Process.Start. The single instance reads
 * EnvironmentInfo once, when it is first created. Later environment changes are therefore not
 * reflected in the URL.
 */
using System.Diagnostics;
using EasySetup.Core;
using EasySetup.Core.Log;

namespace EasySetup.Core.SupportWebSite
{
    public class OpenSupportWebSiteService
    {
        private static readonly string SUPPORT_SITE_URL_PREFIX = "https://update.fabrikam.example/device/redirect.aspx?redirecttype=6";
        private static OpenSupportWebSiteService instance;
        internal EnvironmentInfo environmentInfo;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static OpenSupportWebSiteService Instance => instance ?? (instance = new OpenSupportWebSiteService());
        private OpenSupportWebSiteService() 
        {
            environmentInfo = EnvironmentService.GetEnvironmentInfo();
        }

        public bool OpenWebSite(string deviceName = null)
        {
            string url = CreateUrl(deviceName);
            DebugLog.WriteLog("SupportLink URL:", DebugLog.LogTypeDebug, url);
            // Any exception thrown while starting the process is swallowed and reported as false.
            try
            {
                Process.Start(url);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// CreateUlr
        /// </summary>
        /// <param name="deviceName">Device name</param>
        /// <returns></returns>
        internal string CreateUrl(string deviceName = null)
        {
            string url = SUPPORT_SITE_URL_PREFIX + GetAliasParam() + "&country=" + environmentInfo.CountryCode + "&lang=" + environmentInfo.LanguageCode;
            // A null or empty name leaves the device parameter out of the URL entirely.
            if (!string.IsNullOrEmpty(deviceName))
            {
                url += $"&device={deviceName}";
            }
            return url;
        }

        internal string GetAliasParam()
        {
            // The JP region gets one alias and every other region gets the other.
            if (environmentInfo.RegionType == EnvironmentRegionType.JP)
            {
                return "&alias=bpd4";
            }
            return "&alias=apd4";
        }
    }
}
