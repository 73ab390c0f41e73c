/*
 * Downloads over HTTP with a new HttpClient for each call, optionally routed through a given
 * proxy. GetFileSize reads only the response headers and returns the Content-Length, or -1.
 * DownloadToFile streams the body into a newly created file in 4096-byte chunks and reports
 * progress after each chunk. It turns failures into an HttpResult: cancellation becomes Canceled,
 * file errors become FailedToFileStore, and other errors become FailedToDownload. The client has
 * no timeout; the download loop detects stalled reads itself.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System;

namespace EasySetup.Core
{
    public class HttpService
    {
        public HttpService(IWebProxy proxy = null)
        {
            this.proxy = proxy;
        }

        public async Task<long> GetFileSize(string requestUri,CancellationToken cancelToken)
        {
            using var client = CreateHttpClient();

            try
            {
                // ResponseHeadersRead completes as soon as the headers arrive, so the body is not
                // downloaded just to learn its size.
                var response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead,cancelToken);
                if (response.IsSuccessStatusCode)
                {
                    if (response.Content.Headers.ContentLength is not null)
                    {
                        return response.Content.Headers.ContentLength.Value;
                    }
                }
            }
            catch 
            {
                /* 何もしない */
            }

            // A non-success status, a missing Content-Length, or any exception, including
            // cancellation, all return -1.
            return -1;

        }



        public async Task<HttpResult<bool>> DownloadToFile(string requestUri, System.Action<HttpProgress> progressCallback, CancellationToken cancelToken, string outputFilePath)
        {
            // ダウンロードファイルの現在時点の有無を確認し除去
            try
            {
                // A leftover file would make the CreateNew open below throw IOException, reported
                // as FailedToFileStore. Failures to delete the file here are ignored and surface
                // at that point instead.
                if (File.Exists(outputFilePath))
                { File.Delete(outputFilePath); }
            }
            catch
            {
                /* 何もしない */
            }

            using var client = CreateHttpClient();

            try
            {
                // The first callback is sent before the request, with zero sizes, so the caller
                // can show a waiting state.
                progressCallback(new HttpProgress(0, 0, HttpServiceState.InProcessingWaitResponse));
                var response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancelToken);

                if (response.IsSuccessStatusCode)
                {
                    // -1 marks an unknown length, which HttpProgress reports as 0 percent.
                    var totalSize = response.Content.Headers.ContentLength is not null ? response.Content.Headers.ContentLength.Value : -1;
                    long totalRead = 0;
                    byte[] buffer = new byte[readBufferSize];
                    using (var fs = new FileStream(outputFilePath, FileMode.CreateNew, FileAccess.ReadWrite))
                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    {
                        var readdone = true;
                        do
                        {
                            int retryCount = 0;
                            var readTask = contentStream.ReadAsync(buffer, 0, buffer.Length, cancelToken);
                            // Each read is waited on in 1-second slices. After readRetryCount
                            // slices with no data, about 30 seconds, the download is abandoned as
                            // a network failure. Cancellation ends the wait loop early.
                            while (!cancelToken.IsCancellationRequested && !readTask.IsCompleted)
                            {
                                if (++retryCount > readRetryCount && !cancelToken.IsCancellationRequested)
                                {
                                    // http例外というより、ネットワーク環境不良の例外として扱う
                                    throw new HttpRequestException();
                                }
                                readTask.Wait(1000);
                            }

                            // Checking here turns both a cancelled wait and a read that finished
                            // after cancellation into OperationCanceledException, which maps to
                            // Canceled.
                            cancelToken.ThrowIfCancellationRequested();

                            // Reading Result on a faulted read throws AggregateException, which is
                            // handled below.
                            var readLength = readTask.Result;
                            // A zero-length read marks the end of the stream and ends the do-while
                            // loop.
                            if (readLength == 0)
                            {
                                readdone = false;
                            }
                            else
                            {
                                fs.Write(buffer, 0, readLength);
                                totalRead += readLength;
                                progressCallback(new HttpProgress(totalSize, totalRead, HttpServiceState.InProcessingReadStream));
                            }

                        } while (readdone);
                    }
                    var progress = new HttpProgress(totalSize, totalRead, HttpServiceState.Complete);
                    return new HttpResult<bool>(HttpServiceResult.Success, true, response.StatusCode, null, progress);
                }
                else
                {
                    // A non-success response returns its real status code; the exception paths
                    // below report ServiceUnavailable instead.
                    return new HttpResult<bool>(HttpServiceResult.FailedToDownload, false, response.StatusCode, new HttpRequestException($"Http is failed.{response}"));
                }

            }

            catch (HttpRequestException ex)
            {
                return new HttpResult<bool>(HttpServiceResult.FailedToDownload, false, HttpStatusCode.ServiceUnavailable, ex);
            }
            catch (OperationCanceledException ex)
            {
                return new HttpResult<bool>(HttpServiceResult.Canceled, false, HttpStatusCode.ServiceUnavailable, ex);
            }
            catch (AggregateException ex)
            {
                // Canceled is reported only when the aggregate's inner-inner exception is a
                // WebException with RequestCanceled status; any other aggregate counts as a
                // download failure.
                if (ex?.InnerException?.InnerException is not null and WebException IE and { Status : WebExceptionStatus.RequestCanceled})
                {
                    return new HttpResult<bool>(HttpServiceResult.Canceled, false, HttpStatusCode.ServiceUnavailable, ex);
                }
                else
                {
                    return new HttpResult<bool>(HttpServiceResult.FailedToDownload, false, HttpStatusCode.ServiceUnavailable, ex);
                }

            }
            catch (IOException ex)
            {
                return new HttpResult<bool>(HttpServiceResult.FailedToFileStore, false, HttpStatusCode.ServiceUnavailable, ex);
            }
            catch (Exception ex)
            {
                return new HttpResult<bool>(HttpServiceResult.FailedToDownload, false, HttpStatusCode.ServiceUnavailable, ex);
            }

        }


        private HttpClient CreateHttpClient()
        {
            // プロキシは指定がなければ既定（null）でHttpClientにセット
            var handler = new HttpClientHandler();
            // With a proxy given, default credentials are turned off and preauthentication is
            // turned on, so credentials come from the proxy object itself.
            if (proxy is not null)
            {
                handler.Proxy = proxy;
                handler.UseProxy = true;
                handler.PreAuthenticate = true;
                handler.UseDefaultCredentials = false;
            }

            // A timeout of -1 milliseconds means no HttpClient timeout, which leaves stall
            // detection to DownloadToFile's read loop.
            return new HttpClient(handler) { Timeout = System.TimeSpan.FromMilliseconds(-1) };
        }

        public static IWebProxy CreateDefaultProxy()
        {
            // Sets the default network credentials on the proxy object returned by
            // WebRequest.DefaultWebProxy before returning it.
            var wp = WebRequest.DefaultWebProxy;
            wp.Credentials = CredentialCache.DefaultNetworkCredentials;
            return wp;
        }

        private IWebProxy proxy;
        private const int readBufferSize = 4096;
        private const int readRetryCount = 30; // Max 30sec

    }
}
