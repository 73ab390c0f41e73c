/*
 * Fetches an integer MIB value through an HTTP endpoint. The reply data arrives as a hex string of
 * UTF-8 text that holds the number in decimal. On status OK the hex is turned into bytes, the
 * bytes into text, and the text into an int. Every failure gives the value -1. A non-OK status
 * keeps the returned code, a parse failure keeps OK, and an exception is reported as NotFound.
 */
using Norvirex.Common.DeviceControl;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace MIBCommunication.Lib
{
    public class MIBviaHttpToUsbService
    {
        //MIB通信 HttpからUSBへ取得
        public static async Task<MIBviaHttpToUsbResult<int>> GetRequestIntAsync(string url, string oid)
        {
            var brMib = new BrMIB(oid);
            try {
                var (v, data, code) = await MibViaHttpClient.GetMibAsync(url.Replace("http://", ""), brMib).ConfigureAwait(false);
                if (code != HttpStatusCode.OK)
                {
                    return new MIBviaHttpToUsbResult<int>(-1, code);
                }
                else
                {
                    // Example: data "0x3432" becomes bytes 0x34 0x32, then the text "42", then the
                    // value 42.
                    if (int.TryParse(ConvertUTF8StringFromHEXString(data), out int value))
                    {
                        return new MIBviaHttpToUsbResult<int>(value, code);
                    }
                    else
                    {
                        return new MIBviaHttpToUsbResult<int>(-1, code);
                    }
                }
            }
            catch {
                // Any exception from the request, including a null url, ends up here.
                return new MIBviaHttpToUsbResult<int>(-1, HttpStatusCode.NotFound);
            }
        }

        private static byte[] ConvertBytesFromHEXString(string hexString)
        {
            try
            {
                // Contains is checked but the first two characters are dropped, so "0x" anywhere
                // in the string removes the leading two characters. An odd length or a non-hex
                // digit makes a Substring or ToByte call throw, which returns null.
                string trimmedString = hexString.Contains("0x") ? hexString.Substring("0x".Length) : hexString;
                return Enumerable.Range(0, trimmedString.Length)
                         .Where(c => c % 2 == 0)
                         .Select(c => System.Convert.ToByte(trimmedString.Substring(c, 2), 16))
                         .ToArray();
            }
            catch
            {
                return null;
            }
        }

        private static string ConvertUTF8StringFromHEXString(string hexString)
        {
            try
            {
                // A null from ConvertBytesFromHEXString makes GetString throw, so the original
                // text is returned and int.TryParse sees it unchanged; e.g. "123" (odd length)
                // comes back as "123" and parses to 123.
                return Encoding.UTF8.GetString(ConvertBytesFromHEXString(hexString));
            }
            catch
            {
                return hexString;
            }
        }
    }

    /// <summary>
    /// Mirrors MibResult, with an HTTP status code in place of the SNMP state.
    /// </summary>
    public struct MIBviaHttpToUsbResult<T> : System.IDisposable
    {
        public HttpStatusCode StatusCode { get; private set; }
        public T Value { get; private set; }
        public MIBviaHttpToUsbResult(T value, HttpStatusCode statusCode)
        {
            this.Value = value;
            this.StatusCode = statusCode;
        }
        public void Dispose()
        {
            (this.Value as System.IDisposable)?.Dispose();
        }
    }
}
