using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace EasySetup.Core
{
    /// <summary>
    /// Sends one GET to the vendor's servers and hands back the body as a stream.
    /// </summary>
    public class WebRequestService
    {
        private static readonly TimeSpan REQUEST_TIMEOUT = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A body is returned only for a success status. No answer at all (refused, unresolved
        /// or too slow) gives Timeout; an answer with an error status gives Undefined.
        /// </summary>
        public async Task<WebRequestResult> GetRequestResponse(string url)
        {
            using (var client = new HttpClient { Timeout = REQUEST_TIMEOUT })
            {
                try
                {
                    using (var response = await client.GetAsync(url))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            return new WebRequestResult(WebRequestError.Undefined);
                        }
                        return new WebRequestResult(WebRequestError.None, new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    Log.DebugLog.WriteLog($"Request failed: {url} {ex.Message}", Log.DebugLog.LogTypeCritical);
                    return new WebRequestResult(WebRequestError.Timeout);
                }
            }
        }
    }

    /// <summary>
    /// Stream is null unless Error is None; disposing the result closes it.
    /// </summary>
    public class WebRequestResult : IDisposable
    {
        public WebRequestError Error { get; }
        public Stream Stream { get; }

        public WebRequestResult(WebRequestError error, Stream stream = null)
        {
            Error = error;
            Stream = stream;
        }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }
}
