/*
 * Runs a browser sign-in. StartAuthorize opens a local HttpListener on the redirect URI and then
 * opens the authorize URL in the default browser. The browser's redirect arrives in
 * RedirectListenerCallback, which checks the error, state and token query parameters, answers with
 * the redirect HTML, closes the listener and raises AuthorizeCompleted with the outcome. The
 * listener field is shared between the caller and the callback thread and is replaced under a lock
 * on this instance. CancelAuthorize aborts the listener, and the pending callback then ends
 * without raising the event.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace TorvoVia.ZALDENO.OAuth
{
    public struct OauthLoginRequest
    {
        public string Country { get; set; }
        public string Language { get; set; }
        public string State { get; set; }
        public string RedirectUri { get; set; }
        public string ClientID { get; set; }
        public string AuthorizeUrl { get; set; }
        public string RedirectHtml { get; set; }
    }

    public class OAuthService : IOAuthService
    {
        public event EventHandler<AuthorizeCompletedEventArgs> AuthorizeCompleted;

        /// <summary>
        /// Kept from the last StartAuthorize so the callback can compare the returned state and
        /// choose the response HTML.
        /// </summary>
        private OauthLoginRequest _oauthLoginRequest;
        private HttpListener _httpListener;

        private void AbortHttpListener()
        {
            lock (this)
            {
                _httpListener?.Abort();
                _httpListener = null;
            }
        }

        private void CloseHttpListener()
        {
            lock (this)
            {
                _httpListener?.Close();
                _httpListener = null;
            }
        }

        public bool StartAuthorize(OauthLoginRequest oauthLoginRequest, Data.UtmParamInfo utmInfo = null)
        {
            try
            {
                _oauthLoginRequest = oauthLoginRequest;

                // A listener left from an earlier attempt is aborted first, so its prefix is free
                // before the new listener starts.
                AbortHttpListener();

                lock (this)
                {
                    _httpListener = new HttpListener();
                    _httpListener.Prefixes.Add(oauthLoginRequest.RedirectUri);
                    _httpListener.Start();
                    // The listener is passed as the async state, so the callback works on the
                    // instance it was started with even if the field has been replaced since.
                    _httpListener.BeginGetContext(RedirectListenerCallback, _httpListener);
                }

                // Only redirect_uri is escaped here; state, client ID, country and language are
                // appended exactly as given.
                var url = oauthLoginRequest.AuthorizeUrl + "?&redirect_uri=" + Uri.EscapeDataString(oauthLoginRequest.RedirectUri) + "&state=" + oauthLoginRequest.State + "&client_id=" + oauthLoginRequest.ClientID + "&country=" + oauthLoginRequest.Country + "&language=" + oauthLoginRequest.Language;

                if (utmInfo != null)
                {
                    url += "&" + utmInfo.GetUtmQuery();
                }

                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

                return true;
            }
            catch
            {
                // Any failure while starting the listener or opening the browser raises the event
                // with Failed_CannotListenRedirect, and then the method returns false.
                NotifyAuthorizationResult(OAuthState.Failed_CannotListenRedirect);
                AbortHttpListener();

                return false;
            }
        }

        private void RedirectListenerCallback(IAsyncResult result)
        {
            var httpListener = result.AsyncState as HttpListener;

            // An aborted or closed listener still completes this callback; it returns here without
            // raising the event.
            if (httpListener == null || !httpListener.IsListening)
            {
                return;
            }

            HttpListenerContext context = null;

            try
            {
                context = httpListener.EndGetContext(result);

                // Starts the next wait before this request is handled, so a further request can
                // still be accepted; the field is passed here, not the local listener.
                httpListener.BeginGetContext(RedirectListenerCallback, _httpListener);
            }
            catch (HttpListenerException)
            {
                // Disconnected
                return;
            }
            catch (ObjectDisposedException)
            {
                // Closed
                return;
            }

            var state = CheckRedirectRequest(context);

            // The same HTML page is sent for success and for every failure.
            var redirectHtml = _oauthLoginRequest.RedirectHtml ?? "<html><head></head><body>Please return to the app.</body></html>";

            if (state != OAuthState.Success)
            {
                SendHttpResponse(context, redirectHtml);
                CloseHttpListener();
                NotifyAuthorizationResult(state);
            }
            else
            {
                // CheckRedirectRequest has already required a non-null token, so this branch only
                // catches an empty one.
                var accessToken = context.Request.QueryString.Get("token");

                if (string.IsNullOrEmpty(accessToken))
                {
                    SendHttpResponse(context, redirectHtml);
                    CloseHttpListener();

                    NotifyAuthorizationResult(OAuthState.Failed_CannotGetAccessToken);
                }
                else
                {

                    TokenInfo tokenInfo = new TokenInfo
                    {
                        AccessToken = accessToken,
                        TokenType = context.Request.QueryString.Get("token_type"),
                        ExpiresIn = context.Request.QueryString.Get("expires_in"),
                        State = context.Request.QueryString.Get("state"),
                    };

                    SendHttpResponse(context, redirectHtml);
                    CloseHttpListener();

                    NotifyAuthorizationResult(OAuthState.Success, tokenInfo);
                }
            }
        }

        private OAuthState CheckRedirectRequest(HttpListenerContext context)
        {
            var query = context.Request.QueryString;

            // A present error parameter decides the result before state or token are looked at:
            // access_denied counts as a user cancel, and any other value as an internal failure.
            if (query.Get("error") != null)
            {
                if (query.Get("error").Equals("access_denied"))
                {
                    return OAuthState.Cancel_AuthenticationCancel;
                }
                else
                {
                    return OAuthState.Failed_Internal;
                }
            }

            if (query.Get("state") == null || query.Get("token") == null)
            {
                return OAuthState.Failed_InvalidRedirect;
            }

            // The returned state must equal the one that was sent, or the redirect is rejected.
            if (query.Get("state") != _oauthLoginRequest.State)
            {
                return OAuthState.Failed_InvalidRedirect;
            }

            return OAuthState.Success;
        }

        private static void SendHttpResponse(HttpListenerContext context, string responseString)
        {
            var response = context.Response;
            var buffer = Encoding.UTF8.GetBytes(responseString);
            response.ContentLength64 = buffer.Length;

            var output = response.OutputStream;
            output.Write(buffer, 0, buffer.Length);
            // Closing the output stream completes the response; the caller closes the listener
            // afterwards.
            output.Close();
        }

        public void CancelAuthorize()
        {
            AbortHttpListener();
        }

        private void NotifyAuthorizationResult(OAuthState state, TokenInfo tokenInfo = null)
        {
            AuthorizeCompleted?.Invoke(this, new AuthorizeCompletedEventArgs
            {
                State = state,
                TokenInfo = tokenInfo
            });
        }
    }

    public class AuthorizeCompletedEventArgs : EventArgs
    {
        public OAuthState State { get; set; }
        public TokenInfo TokenInfo { get; set; }
    }
}
