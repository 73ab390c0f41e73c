/*
 * Maps character set numbers reported by a device onto DeviceCharset members, and those members
 * onto .NET encodings. Change turns a nullable int into a member and falls back to Unknown, and
 * ToEncoding picks the encoding that StringConverter uses to decode message text.
 */
using System;
using System.Text;

namespace Norvirex.AppDevKit.Query2.Communication.Command.Common.Message
{
    /// <summary>
    /// 本文中で使用されるCharacterSet。
    /// </summary>
    public enum DeviceCharset
    {
        /// <summary>
        /// Japanese CharSet
        /// </summary>
        CHARASET_SHIFTJIS  = 17,
        /// <summary>
        /// East/West Europe CharSet
        /// </summary>
        CHARASET_ISO88592  = 5,
        /// <summary>
        /// Cyrillic CharSet
        /// </summary>
        CHARASET_ISO88595  = 8,
        /// <summary>
        /// Turkish CharSet
        /// </summary>
        CHARASET_ISO88599  = 12,
        /// <summary>
        /// Unicode CharSet
        /// </summary>
        CHARASET_UTF8      = 106,
        /// <summary>
        /// WestEurope CodePage
        /// </summary>
        CODEPAGE_ROMAN8    = 2004,

        Unknown = -1
    }

    public static class DeviceCharsetHelper
    {
        public static DeviceCharset Change(int? deviceCharset)
        {
            // Both null and numbers with no member give Unknown: Change(106) is CHARASET_UTF8,
            // Change(7) is Unknown, and Change(-1) is also Unknown because -1 is defined.
            if (deviceCharset is null) return DeviceCharset.Unknown;
            if (Enum.IsDefined(typeof(DeviceCharset), deviceCharset.Value) == false) return DeviceCharset.Unknown;

            return (DeviceCharset)deviceCharset.Value;
        }

        public static Encoding ToEncoding(this DeviceCharset self)
        {
            switch (self)
            {
                case DeviceCharset.CHARASET_SHIFTJIS:
                    // Outside .NET Framework, the Shift_JIS and ISO-8859 encodings resolve only
                    // after CodePagesEncodingProvider is registered, as
                    // StringConverter.ConvertFromRoman8 does.
                    return Encoding.GetEncoding("Shift_JIS");
                case DeviceCharset.CHARASET_ISO88592:
                    return Encoding.GetEncoding("ISO-8859-2");
                case DeviceCharset.CHARASET_ISO88595:
                    return Encoding.GetEncoding("ISO-8859-5");
                case DeviceCharset.CHARASET_ISO88599:
                    return Encoding.GetEncoding("ISO-8859-9");
                case DeviceCharset.CHARASET_UTF8:
                // Roman8 maps to UTF-8 here, but StringConverter.ConvertToString decodes Roman8
                // with its own table and returns before it calls this method.
                case DeviceCharset.CODEPAGE_ROMAN8:
                    return Encoding.UTF8;
            }
            // Unknown returns null, which ConvertToString replaces with UTF-8.
            return null;
        }
    }
}
