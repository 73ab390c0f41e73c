/*
 * Wraps HttpClient for GET-style requests and folds every outcome into an HttpResult instead of
 * throwing. Each call creates and disposes a short-lived HttpClient, but the handlers beneath it
 * are static and shared by all instances. There is one handler for no proxy, one configured by the
 * first instance that has a proxy, and one per set of credentials. Successful bodies come back as
 * a stream or string. A non-success status gives a null value with that status, and a caught
 * exception gives a null value with a substitute status plus the exception.
 */
using TorvoVia.Data;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System;
using System.Threading.Tasks;

namespace TorvoVia.Service
{
    /// <summary>
    /// HTTPのアクセスサービス
    /// </summary>
    /// <remarks>
    /// HttpClientを使用して外部リソースへのアクセスを行う
    /// </remarks>
    internal class HttpService : IHttpService
    {
        /// <summary>プロキシ設定があるときに使用するハンドラ</summary>
        private static readonly HttpClientHandler handlerWithProxy = new HttpClientHandler();
        /// <summary>プロキシ設定がないときに使用するハンドラ</summary>
        private static readonly HttpClientHandler handlerWithoutProxy = new HttpClientHandler();
        /// <summary>プロキシ設定があるハンドラを使用済みかどうか</summary>
        private static bool isHandlerWithProxyUsed = false;

        /// <summary>タイムアウト時間</summary>
        private double timeout;
        /// <summary>プロキシの設定</summary>
        private IWebProxy proxy;
        /// <summary>proxy認証情報</summary>
        private NetworkCredential credential;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="httpAccessMilliSecTimeout">アクセス時のタイムアウト時間（mSec）</param>
        /// <param name="proxy">プロキシ</param>
        /// <param name="credential">プロキシ認証情報 (ユーザー名, パスワード)</param>
        public HttpService(double httpAccessMilliSecTimeout = 0, IWebProxy proxy = null, NetworkCredential credential = null)
        {
            //プロクシ設定
            this.proxy = proxy;
            // When credentials are given, CreateHttpClient uses a per-credential handler instead
            // of the proxy handlers, and that handler has no proxy assigned.
            this.credential = credential;

            //タイムアウト設定
            this.timeout = httpAccessMilliSecTimeout;
        }

        //==========------------------------------------------------------
        //Httpクライアント作成
        //==========------------------------------------------------------

        /// <summary>
        /// HttpClientを作成
        /// </summary>
        /// <returns>HttpClient</returns>
        private HttpClient CreateHttpClient()
        {
            // The shared proxy handler is configured only once. Because the flag is static, later
            // instances with a different proxy still get the handler set up with the first proxy.
            if (this.proxy != null && !HttpService.isHandlerWithProxyUsed)
            {
                // プロキシを設定して、一度も使われていないハンドラーを使用する
                HttpService.handlerWithProxy.Proxy = this.proxy;
                HttpService.handlerWithProxy.UseProxy = true;
                HttpService.isHandlerWithProxyUsed = true;
            }

            // プロキシの設定があるかどうかでハンドラーを切り分ける
            HttpClientHandler clientHandler = this.proxy == null ? handlerWithoutProxy : handlerWithProxy;

            // 認証情報
            if (this.credential != null)
            {
                // Handlers are cached by user name and password joined together, so services with
                // the same credentials reuse one handler and its connections.
                string key = credential.UserName + credential.Password;
                if (!HttpService.handlerDic.TryGetValue(key, out clientHandler))
                {
                    clientHandler = new HttpClientHandler()
                    {
                        Credentials = this.credential
                    };

                    HttpService.handlerDic.Add(key, clientHandler);
                }
            }

            // プロパティのセッターで着火する処理があるのでオブジェクト初期化子は使わない
            var client = new HttpClient(clientHandler, false);
            // The client is created with disposeHandler false, so disposing it in the callers'
            // using blocks leaves the shared static handlers usable. A timeout of 0 or less keeps
            // HttpClient's default of 100 seconds, while 6000 gives 6 seconds.
            if (this.timeout > 0)
            {
                client.Timeout = TimeSpan.FromMilliseconds(this.timeout);
            }
            return client;
        }

        /// <summary>認証情報を持つハンドラのディクショナリ</summary>
        private static Dictionary<string, HttpClientHandler> handlerDic = new Dictionary<string, HttpClientHandler>();

        //==========------------------------------------------------------
        //Getデータ get
        //==========------------------------------------------------------
        /// <summary>
        /// ストリームを取得
        /// </summary>
        /// <param name="requestUri">要求先のURI</param>
        /// <returns>結果</returns>
        public async Task<HttpResult<Stream>> GetStream(string requestUri)
        {
            // GetAsync buffers the full body before returning, so the stream stays readable after
            // the client is disposed. The owner of the HttpResult should dispose it.
            using (var client = CreateHttpClient())
            {
                try
                {
                    // The URI is passed as given; a null or relative URI throws inside the try and
                    // ends in the general catch.
                    var response = await client.GetAsync(requestUri).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                        return new HttpResult<Stream>(content, response.StatusCode);
                    }
                    // A non-success response gives a null stream with the real status and no
                    // exception.
                    return new HttpResult<Stream>(null, response.StatusCode);
                }
                catch (HttpRequestException ex)
                {
                    // A transport failure or a timeout (TaskCanceledException) is reported as 503
                    // with the exception attached. A genuine 503 reply differs only in having a
                    // null Exception.
                    return new HttpResult<Stream>(null, HttpStatusCode.ServiceUnavailable, ex);
                }
                catch (TaskCanceledException ex)
                {
                    return new HttpResult<Stream>(null, HttpStatusCode.ServiceUnavailable, ex);
                }
                catch (Exception ex)
                {
                    return new HttpResult<Stream>(null, HttpStatusCode.ServiceUnavailable, ex);
                }
            }
        }

        /// <summary>
        /// レスポンスを取得
        /// </summary>
        /// <param name="requestUri">要求先のURL</param>
        /// <param name="client">クライアントのユーザー名</param>
        /// <param name="key">クライアントのパスワード</param>
        /// <returns>結果</returns>
        public async Task<HttpResult<string>> GetResponseContent(string requestUri, string client = null, string key = null)
        {
            using (var httpClient = CreateHttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

                    // Basic authentication is added only when both values are non-empty; for
                    // example, client a and key b encode a:b as YTpi.
                    if (!string.IsNullOrEmpty(client) && !string.IsNullOrEmpty(key))
                    {
                        var basic = string.Format("{0}:{1}", client, key);
                        var encoded = System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(basic));
                        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", encoded);
                    }
                    var response = await httpClient.SendAsync(request).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return new HttpResult<string>(content, response.StatusCode);
                    }
                    // As in GetStream, a non-success response gives null content, the real status
                    // and no exception.
                    return new HttpResult<string>(null, response.StatusCode);
                }
                catch (HttpRequestException ex)
                {
                    return new HttpResult<string>(null, HttpStatusCode.ServiceUnavailable, ex);
                }
                catch (TaskCanceledException ex)
                {
                    return new HttpResult<string>(null, HttpStatusCode.ServiceUnavailable, ex);
                }
                catch (Exception ex)
                {
                    return new HttpResult<string>(null, HttpStatusCode.ServiceUnavailable, ex);
                }
            }
        }

        /// <summary>
        /// レスポンスを取得
        /// </summary>
        /// <param name="request">HttpRequestMessage </param>
        /// <returns>HttpResult </returns>
        public async Task<HttpResult<string>> GetResponseContent(HttpRequestMessage request)
        {
            // This overload sends a caller-built request, so the method, headers and body all come
            // from the caller, and the request is not disposed here.
            using (var client = CreateHttpClient())
            {
                try
                {
                    var response = await client.SendAsync(request).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return new HttpResult<string>(content, response.StatusCode);
                    }
                    return new HttpResult<string>(null, response.StatusCode);
                }
                catch (HttpRequestException ex)
                {
                    // Unlike the other methods, failures here carry status -1, which no real
                    // response can have, so callers can tell them apart from a 503 reply.
                    return new HttpResult<string>(null, (HttpStatusCode)(-1), ex);
                }
                catch (TaskCanceledException ex)
                {
                    return new HttpResult<string>(null, (HttpStatusCode)(-1), ex);
                }
                catch (Exception ex)
                {
                    return new HttpResult<string>(null, (HttpStatusCode)(-1), ex);
                }
            }
        }
    }
}
