/*
 * Decodes device message bytes into text according to the character set the device reports. Roman8
 * data passes through a byte remap table and is then read as code page 1252. Every other set uses
 * the encoding from DeviceCharsetHelper.ToEncoding, or UTF-8 when that returns none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Norvirex.AppDevKit.Query2.Communication.Command.Common.Message
{
    public class StringConverter
    {
        public string ConvertFromRoman8(byte[] data)
        {
            var bs = data.Select(b =>
            {
                // Bytes 0x00 to 0x1F become spaces. Bytes 0xA0 to 0xFF are looked up in tblRoman8
                // at index b - 0xA0. Bytes 0x20 to 0x9F pass through unchanged, so 0x0A becomes a
                // space and 0x41 stays and decodes as A.
                if (b <= 0x1f) return (byte)0x20;
                if (b >= 0xa0) return tblRoman8[b - 0xa0];
                return b;
            }).ToArray();

            // CodePagesEncodingProviderを登録しているとは限らないので、心配のないように登録しておく
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1252).GetString(bs, 0, bs.Count());
        }

        /// <summary>
        /// データをテキストに変換する
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="charset">文字コードの種類</param>
        /// <returns></returns>
        public string ConvertToString(IEnumerable<byte> data, DeviceCharset charset)
        {
            // The Roman8 check must come first, because ToEncoding would otherwise give plain
            // UTF-8 for this set.
            if (charset == DeviceCharset.CODEPAGE_ROMAN8)
            {
                return ConvertFromRoman8(data.ToArray());
            }

            return (charset.ToEncoding() ?? Encoding.UTF8).GetString([.. data], 0, data.Count());
        }

        /// <summary>
        /// Holds 96 entries, one for each byte from 0xA0 to 0xFF, so every index b - 0xA0 falls in
        /// the range 0 to 95.
        /// </summary>
        static readonly byte[] tblRoman8 =
        [
             0x20, 0xC0, 0xC2, 0xC8, 0xCA, 0xCB, 0xCE, 0xCF, 0xB4, 0x60, 0x88, 0xA8, 0x98, 0xD9, 0xDB, 0xA3,
             0xAF, 0xDD, 0xFD, 0xB0, 0xC7, 0xE7, 0xD1, 0xF1, 0xA1, 0xBF, 0xA4, 0xA3, 0xA5, 0xA7, 0x83, 0xA2,
             0xE2, 0xEA, 0xF4, 0xFB, 0xE1, 0xE9, 0xF3, 0xFA, 0xE0, 0xE8, 0xF2, 0xF9, 0xE4, 0xEB, 0xF6, 0xFC,
             0xC5, 0xEE, 0xD8, 0xC6, 0xE5, 0xED, 0xF8, 0xE6, 0xC4, 0xEC, 0xD6, 0xDC, 0xC9, 0xEF, 0xDF, 0xD4,
             0xC1, 0xC3, 0xE3, 0xD0, 0xF0, 0xCD, 0xCC, 0xD3, 0xD2, 0xD5, 0xF5, 0x8A, 0x9A, 0xDA, 0x9F, 0xFF,
             0xDE, 0xFE, 0xB7, 0xB5, 0xB6, 0xBE, 0x96, 0xBC, 0xBD, 0xAA, 0xBA, 0xAB, 0x95, 0xBB, 0xB1, 0x20
        ];
    }
}
