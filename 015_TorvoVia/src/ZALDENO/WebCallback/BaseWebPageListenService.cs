/*
 * Base for services that start a local listener and send the user to a web page that calls back to
 * it. It builds the localhost redirect URL with a hashed path, creates a new state value for each
 * request, and assembles query strings. It turns callback parameters into a TokenInfo only when
 * the returned state matches the last one created. Subclasses use the protected services and the
 * listener created in the constructor.
 */
using TorvoVia.ZALDENO.API;
using TorvoVia.Data;
using TorvoVia.Service;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace TorvoVia.ZALDENO.WebCallback
{
    public abstract class BaseWebPageListenService
    {
        protected const string ClientID = "YOUR_CLIENT_ID";
        /// <summary>
        /// Every redirect URL built here starts with this fixed host and port.
        /// </summary>
        protected const string LoginRedirectUrl = "http://localhost:55751/";

        protected readonly ILocalizeService _localizeService;
        protected readonly IZaldenoAccountService _zaldenoAccountService;
        protected readonly IZaldenoApiService _zaldenoApiService;
        protected readonly IReplaceCountInfo _replaceCountInfo;

        /// <summary>
        /// Created once per instance and shared by CancelListening and the subclasses.
        /// </summary>
        protected WebCallbackListenerService _webCallbackListenerService;

        /// <summary>The state parameter last sent in a page URL; a callback must bring it back.</summary>
        private string _state;

        public BaseWebPageListenService(string baseUrl = null)
        {
            _localizeService = new LocalizeService();
            _zaldenoAccountService = new ZaldenoAccountService();
            _webCallbackListenerService = new WebCallbackListenerService();

            if (string.IsNullOrEmpty(baseUrl) == false)
            {
                // Without a base URL the API service stays null, so subclasses that call it need
                // to be given one.
                _zaldenoApiService = new ZaldenoApiService(new ApiCommandService(baseUrl));
            }
        }


        public void CancelListening()
        {
            _webCallbackListenerService.StopListener();
        }

        protected string CreateStateParam()
        {
            // Each call replaces the stored value, so CreateTokenInfo accepts only the state from
            // the latest URL; the "N" format gives 32 hex digits with no dashes.
            return _state = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The path is the lowercase hex SHA-256 of the serial number, or of "TorvoVia" when none
        /// is given. That makes it 64 characters, and the same input always gives the same path.
        /// </summary>
        protected string CreateRedirectUrl(string serialNumber = null)
        {
            return LoginRedirectUrl + CreateHashValue(serialNumber ?? "TorvoVia") + "/";
        }

        protected static string CreateHashValue(string str)
        {
            // ASCII encoding turns each non-ASCII character into '?', so inputs that differ only
            // in such characters give the same hash.
            var sourceData = Encoding.ASCII.GetBytes(str);
            var crypto = new SHA256CryptoServiceProvider();
            var hash = crypto.ComputeHash(sourceData);
            crypto.Clear();
            var sb = new StringBuilder();

            foreach (var data in hash)
            {
                // Two lowercase hex digits per byte, so the 32-byte hash gives 64 characters.
                sb.Append(data.ToString("x2"));
            }

            return sb.ToString();
        }

        public string GenerateUrl(string baseUrl, IDictionary<string, string> parameters, UtmParamInfo utmInfo = null)
        {
            var builder = new UriBuilder(baseUrl);

            var queryBuilder = new StringBuilder();

            foreach (var parameter in parameters)
            {
                // Null or empty values are left out entirely. Values are escaped, but keys are
                // not.
                if (string.IsNullOrEmpty(parameter.Value) == false)
                {
                    if (queryBuilder.Length > 0)
                    {
                        queryBuilder.Append("&");
                    }

                    queryBuilder.AppendFormat("{0}={1}", parameter.Key, Uri.EscapeDataString(parameter.Value));
                }
            }

            // Setting Query replaces any query already present in baseUrl.
            builder.Query = queryBuilder.ToString();

            var url = builder.ToString();

            if (utmInfo != null)
            {
                // The UTM parameters are appended with "&" after the URL is built, outside
                // UriBuilder.
                url += "&" + utmInfo.GetUtmQuery();
            }

            return url;
        }

        /// <summary>
        /// Returns null when there is no token, or when the state is not the one last sent. The
        /// other fields may be null.
        /// </summary>
        protected TokenInfo CreateTokenInfo(IDictionary<string, string> result)
        {
            result.TryGetValue("token", out string accessToken);
            result.TryGetValue("token_type", out string tokenType);
            result.TryGetValue("expires_in", out string expiresIn);
            result.TryGetValue("state", out string state);

            // The state comparison is exact string equality against the value last created by
            // CreateStateParam.
            if (string.IsNullOrEmpty(accessToken) || state != _state)
            {
                return null;
            }

            return new TokenInfo
            {
                AccessToken = accessToken,
                TokenType = tokenType,
                ExpiresIn = expiresIn,
                State = state,
            };
        }

        public enum ListenState
        {
            Undefined = 0,
            Success = 1,
            Failed_PortAlreadyUsed = 2,
            Failed_UnexpectedError = 3
        }

        public struct StartListeningResult
        {
            public string Url { get; set; }
            public ListenState State { get; set; }
            public Exception Error { get; set; }
        }
    }
}
