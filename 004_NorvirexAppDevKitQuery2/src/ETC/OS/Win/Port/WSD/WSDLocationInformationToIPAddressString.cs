/*
 * Pulls the first IPv4-style dotted address out of WSD location information text and returns an
 * empty string when none is found.
 */
namespace Norvirex.AppDevKit.Query2.ETC.OS.Win.Port.WSD
{
    using System;
    using System.Text.RegularExpressions;

    public class WSDLocationInformationToIPAddressString
    {
        public static string ToIPAddressString(string locationInformation)
        {
            const string pattern = @"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}"; // IPv4
            string ret;
            try
            {
                // Match.Value is empty when nothing matches. A null input throws, and the catch
                // turns that into an empty string.
                ret = Regex.Match(locationInformation, pattern).Value;
            }
            catch (Exception)
            {
                ret = string.Empty;
            }

            return ret;
        }
    }
}
