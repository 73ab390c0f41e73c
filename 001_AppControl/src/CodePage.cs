using System.Net.Sockets;

namespace AppControl
{
    /// <summary>
    /// The code pages.
    /// </summary>
    public enum CodePage : ushort
    {
        /// <summary>
        /// CyrillicCode Page
        /// </summary>
        Cyrillic = 866,

        /// <summary>
        /// Shift JIS Code Page
        /// </summary>
        Shift_JIS = 932,

        /// <summary>
        /// GB 2312 Simplified Chinese Code Page
        /// </summary>
        GB_2312 = 936,

        /// <summary>
        /// BIG5 Traditional Chinese code page
        /// </summary>
        Big_5 = 950,

        /// <summary>
        /// UTF-16 Code Page
        /// </summary>
        UTF_16 = 1200,

        /// <summary>
        /// Windows Central Europe
        /// </summary>
        Windows_1250 = 1250,

        /// <summary>
        /// Cyrillic code page for Russian and the majority of Slavic languages
        /// </summary>
        Windows_1251 = 1251,

        /// <summary>
        /// Western language code page for English and most Latin-based alphabets.
        /// </summary>
        Windows_1252 = 1252,

        /// <summary>
        /// Greek language code page
        /// </summary>
        Windows_1253 = 1253,

        /// <summary>
        /// Turkish language code page
        /// </summary>
        Windows_1254 = 1254,

        /// <summary>
        /// US-ASCII Code Page
        /// </summary>
        US_ANSI = 20127,

        /// <summary>
        /// ISO Central Europe code page for Latin based Alphabets(U/C/S)
        /// </summary>
        ISO_8859_3 = 28593,

        /// <summary>
        /// Arabic Code Page.
        /// </summary>
        ISO_8859_6 = 28596,

        /// <summary>
        /// UTF-7 Code Page
        /// </summary>
        UTF_7 = 65000,

        /// <summary>
        /// UTF-8 Code Page
        /// </summary>
        UTF_8 = 65001,
    }
}
