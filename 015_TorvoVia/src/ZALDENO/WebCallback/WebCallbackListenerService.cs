/*
 * Runs a local HttpListener on one redirect URI and turns each incoming request's query string
 * into a dictionary. It answers with a short HTML page and raises WebOperationCompleted with that
 * dictionary. StartListener replaces any earlier listener and launches a background loop that
 * keeps serving requests, so every redirect to the URI raises the event again until the listener
 * stops.
 */
using System;
using System.Collections.Generic;

namespace TorvoVia.ZALDENO.WebCallback
{
    /// <summary>
    /// HTTP リスナーを使用してWebViewのコールバックを受け取るためのクラス
    /// </summary>
    public class WebCallbackListenerService
    {
        private System.Net.HttpListener _httpListener;
        private string _redirectUri;

        // WebView操作の完了を通知するイベント
        public event EventHandler<WebOperationEventArgs> WebOperationCompleted;

        public WebCallbackListenerService()
        {
        }

        public void StartListener(string redirectUri)
        {
            // Any listener still running is stopped and closed before a new one is created.
            this.StopListener();

            _redirectUri = redirectUri;

            _httpListener = new System.Net.HttpListener();
            // HttpListener requires prefixes to end with a slash, so the redirect URI must end
            // with one too.
            _httpListener.Prefixes.Add(_redirectUri);
            try
            {
                _httpListener.Start();
                // Not awaited: the loop runs in the background, and this method returns as soon as
                // the listener has started.
                this.BeginRequestListening();
                Console.WriteLine($"Listening on {_redirectUri}");
            }
            catch (System.Net.HttpListenerException ex) when (ex.ErrorCode == 183)
            {
                // ポートアドレスが再利用できない場合はオリジナルExceptionでスローする
                throw new InvalidOperationException("The URL prefix is already in use by another process.", ex);
            }
            catch
            {
                // Any other start failure is rethrown unchanged, and the page services report it
                // as Failed_UnexpectedError.
                throw;
            }
        }

        public void StopListener()
        {
            // Does nothing if the listener was never started or is already stopped.
            if (_httpListener != null && _httpListener.IsListening)
            {
                _httpListener.Stop();
                _httpListener.Close();
            }
        }

        private async void BeginRequestListening()
        {
            // After Stop, the pending GetContextAsync fails and IsListening turns false, so the
            // loop ends even when the exception is not an HttpListenerException.
            while (_httpListener.IsListening)
            {
                try
                {
                    var context = await _httpListener.GetContextAsync();
                    // Requests are handled one at a time: the next GetContextAsync starts only
                    // after this call, handlers included, returns.
                    this.ProcessRequest(context);
                }
                catch (System.Net.HttpListenerException)
                {
                    // サーバーが閉じられた、またはリスナーが停止された場合
                    break;
                }
                catch
                {
                    // 他の例外は無視してリスニングを続ける
                }
            }
        }

        private void ProcessRequest(System.Net.HttpListenerContext context, string redirectHtml = null)
        {
            var request = context.Request;
            var response = context.Response;

            try
            {
                var parsedToken = this.ParseResponse(request);
                // The only caller passes no redirectHtml, so the fixed Complete page is always
                // sent.
                string responseString = redirectHtml ?? "<html><head></head><body>Complete</body></html>";
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;
                response.OutputStream.Write(buffer, 0, buffer.Length);
                // The response is closed before the event fires, so the browser gets the page
                // first. An exception from a handler is caught below and causes a second, failed
                // notification.
                response.OutputStream.Close();

                // 完了をアプリケーションに通知
                this.NotifyWebViewOperationCompleted(parsedToken, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error processing request: " + ex.Message);
                var param = new Dictionary<string, string>
                {
                    { "error", "internal_error" },
                };
                this.NotifyWebViewOperationCompleted(param, false);   // エラーが発生エラー画面へ遷移
            }
        }

        private IDictionary<string, string> ParseResponse(System.Net.HttpListenerRequest request)
        {
            var response = request.QueryString;
            var parsedToken = new Dictionary<string, string>();
            foreach (var key in response.AllKeys)
            {
                // Duplicate query keys arrive joined by commas, so ?enroll=1&enroll=2 yields
                // "1,2".
                parsedToken[key] = response[key];
            }
            return parsedToken;
        }

        private void NotifyWebViewOperationCompleted(IDictionary<string, string> parsedData, bool isSuccess = false)
        {
            this.WebOperationCompleted?.Invoke(this, new WebOperationEventArgs()
            {
                ParsedData = parsedData,
                IsSuccess = isSuccess,
            });
        }

    }

    /// <summary>
    /// WebView操作の完了イベントの詳細を提供するイベント引数.
    /// </summary>
    public class WebOperationEventArgs : EventArgs
    {
        /// <summary>
        /// 成功時レスポンスであるかをセット・取得する.
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// レスポンスの収集結果をセット・取得する.
        /// </summary>
        public IDictionary<string, string> ParsedData { get; set; }
    }
}
