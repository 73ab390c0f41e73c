using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Norvirex
{
    /// <summary>
    /// Asks the transfer-permit server which transfers the user's country allows:
    /// GET {url}?code={code}&amp;country={country}; the JSON body is handed back as it is.
    /// </summary>
    public class TransferPermitChecker : IDisposable
    {
        private const int TimeoutMilliseconds = 10000;

        private Action<string> _logger = s => { };

        public void LoggerInjector(Action<string> logger)
        {
            _logger = logger ?? (s => { });
        }

        /// <summary>
        /// Gives the body with a null error, or a null body with the error that stopped the request.
        /// </summary>
        public async Task<(string body, Exception httpError)> GetAsync(string country, string url, string code)
        {
            var requestUrl = $"{url}?code={Uri.EscapeDataString(code ?? string.Empty)}&country={Uri.EscapeDataString(country ?? string.Empty)}";
            try
            {
                var http = (HttpWebRequest)WebRequest.Create(requestUrl);
                http.Timeout = TimeoutMilliseconds;
                using (var response = (HttpWebResponse)await http.GetResponseAsync().ConfigureAwait(false))
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    var body = await reader.ReadToEndAsync().ConfigureAwait(false);
                    _logger($"GET {url} {(int)response.StatusCode}");
                    return (body, null);
                }
            }
            catch (Exception e)
            {
                _logger($"GET {url} failed: {e.Message}");
                return (null, e);
            }
        }

        public void Dispose()
        {
            _logger = s => { };
        }
    }
}
