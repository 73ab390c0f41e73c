/*
 * Wraps kernel32 geo APIs to read the user's nation-level geo ID and its geographic data. GetGeoID
 * feeds IsSendInfomationDefault, which makes information sending default to off for an unavailable
 * location or the Canada ID. It also feeds GetGeoInfo_ISO2, which returns the two-letter code, or
 * an empty string when the ID is unavailable or the lookup fails. EnvironmentService falls back to
 * the current region when that string is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EasySetup.Core
{
    public static class GeoInfoService
    {
        public enum GEO_LOCATION_ID
        {
            GEOID_NOT_AVAILABLE = -1, // サポートしていない国対応（"不使用"を定義（OSのライブラリ未定義の国はこの定義が返る）
            GEOID_CANADA = 39
        }

        private static List<GEO_LOCATION_ID> NotSendInfoDefaultList = new()
        {
            GEO_LOCATION_ID.GEOID_NOT_AVAILABLE,
            GEO_LOCATION_ID.GEOID_CANADA
        };

        /// <summary>
        /// Requests the Nation class, so the result is a country-level ID.
        /// </summary>
        public static int GetGeoID()
        {
            return NativeMethods.GetUserGeoID(GeoClass.Nation);
        }

        private enum GeoClass
        {
            Region = 14,
            Nation = 16
        }

        private enum SYSGEOTYPE
        {
            GEO_NATION = 0x0001,
            GEO_LATITUDE = 0x0002,
            GEO_LONGITUDE = 0x0003,
            GEO_ISO2 = 0x0004,
            GEO_ISO3 = 0x0005,
            GEO_RFC1766 = 0x0006,
            GEO_LCID = 0x0007,
            GEO_FRIENDLYNAME = 0x0008,
            GEO_OFFICIALNAME = 0x0009,
            GEO_TIMEZONES = 0x000A,
            GEO_OFFICIALLANGUAGES = 0x000B,
            GEO_ISO_UN_NUMBER = 0x000C,
            GEO_PARENT = 0x000D,
            GEO_DIALINGCODE = 0x000E,
            GEO_CURRENCYCODE = 0x000F,
            GEO_CURRENCYSYMBOL = 0x0010,
            GEO_NAME = 0x0011,
            GEO_ID = 0x0012,
        }

        /// <summary>
        /// Canada ないし、国判定不能の場合はFalse
        /// </summary>
        /// <returns></returns>
        public static bool IsSendInfomationDefault()
        {
            // GetGeoID is called once for each list entry. The method returns false for geo ID -1
            // or 39 and true for every other ID.
            return !NotSendInfoDefaultList.Any(s=>(int)s == GetGeoID());
        }

        public static string GetGeoInfo_ISO2()
        {
            return GetGeoInfo(SYSGEOTYPE.GEO_ISO2);
        }

        private static string GetGeoInfo(SYSGEOTYPE geoType)
        {
            int location = GetGeoID();
            // -1 is the GEOID_NOT_AVAILABLE value, so no geo data is requested for it.
            if (location == -1)
            {
                return string.Empty;
            }

            // Only RFC 1766 and LCID queries pass the user default LCID as the language; every
            // other type passes 0. The cast to ushort keeps only the low 16 bits.
            var lcid = (uint)((geoType == SYSGEOTYPE.GEO_RFC1766 ||
                geoType == SYSGEOTYPE.GEO_LCID) ?
                    NativeMethods.GetUserDefaultLCID() : 0);

            // The buffer holds 100 characters and its capacity is passed as the size. GetGeoInfo
            // returns 0 on failure, including when the buffer is too small, and that yields an
            // empty string.
            var geodata = new StringBuilder(100);
            if (NativeMethods.GetGeoInfo(location, (int)geoType, geodata, geodata.Capacity, (ushort)lcid) == 0)
            {
                return string.Empty;
            }

            return geodata.ToString();
        }


        private static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("kernel32.dll",
                SetLastError = true,
                CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, ExactSpelling = true
            )]
            public static extern int GetUserGeoID(GeoClass geoClass);

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            public static extern UInt32 GetUserDefaultLCID();

            [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            public static extern int GetGeoInfo(
                int geoid,
                int geoType,
                System.Text.StringBuilder lpGeoData,
                int cchData,
                ushort langid
            );
        }
    }
}
