using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Norvirex.Common.DeviceControl
{
    /// <summary>
    /// Reads MIB objects from a USB device's HTTP server (reached through the HTTP-to-USB
    /// bridge): GET http://host:port/mib?oids=oid1&lt;sep&gt;oid2 answers one "oid=value" line per
    /// object the device has, INTEGER values in decimal, octets as "0x" and hex digits.
    /// </summary>
    public static class MibViaHttpClient
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static async Task<(IEnumerable<(BrMIB, string)>, HttpStatusCode)> GetMibsAsync(string hostPort, List<BrMIB> mibs, char separator)
        {
            var query = Uri.EscapeDataString(string.Join(separator.ToString(), mibs.Select(m => m.Original)));
            using (var response = await Client.GetAsync($"http://{hostPort}/mib?oids={query}").ConfigureAwait(false))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return (Enumerable.Empty<(BrMIB, string)>(), response.StatusCode);
                }
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var values = body.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(new[] { '=' }, 2))
                    .Where(pair => pair.Length == 2)
                    .Select(pair => (new BrMIB(pair[0]), pair[1]))
                    .ToList();
                return (values, response.StatusCode);
            }
        }

        /// <summary>
        /// One object; NotFound when the reply lacks it.
        /// </summary>
        public static async Task<(BrMIB, string, HttpStatusCode)> GetMibAsync(string hostPort, BrMIB mib)
        {
            var (values, code) = await GetMibsAsync(hostPort, new List<BrMIB> { mib }, ',').ConfigureAwait(false);
            var value = values.Where(v => v.Item1.Equals(mib)).Select(v => v.Item2).FirstOrDefault();
            return (mib, value, code == HttpStatusCode.OK && value == null ? HttpStatusCode.NotFound : code);
        }
    }
}
