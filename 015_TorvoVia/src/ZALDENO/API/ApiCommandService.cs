/*
 * Turns an ApiCommand into an HttpRequestMessage against a fixed base URL, sends it through an
 * IHttpService, and wraps the outcome in an ApiCommandResult with the status code. The generic
 * ExecuteCommand also parses the body into T, giving null on any parse failure. The non-generic
 * one reports only whether the status was 2xx.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TorvoVia.Service;

namespace TorvoVia.ZALDENO.API
{
    public class ApiCommandService : IApiCommandService
    {
        private readonly string _apiBaseUrl;
        private readonly IHttpService _httpService;

        /// <summary>
        /// Constructor for ApiCommandService.
        /// </summary>
        /// <param name="apiBaseUrl">Server url.</param>
        /// <param name="httpService">automatic injection.</param>
        public ApiCommandService(string apiBaseUrl, IHttpService httpService = null)
        {
            _apiBaseUrl = apiBaseUrl;
            if (httpService == null)
            {
                // With no service injected, requests go through the system proxy using the current
                // user's default network credentials.
                var systemWebProxy = WebRequest.GetSystemWebProxy();
                systemWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                _httpService = new HttpService(60000d, systemWebProxy, null);
            }
            else _httpService = httpService;
        }

        /// <summary>
        /// Execute for ApiCommand.
        /// </summary>
        /// <typeparam name="T">Response class type.</typeparam>
        /// <param name="command">Execute command.</param>
        /// <returns>Execute result.</returns>   
        public async Task<ApiCommandResult<T>> ExecuteCommand<T>(ApiCommand command) where T : class
        {
            var request = CreateRequestMessage(command);
            var response = await _httpService.GetResponseContent(request).ConfigureAwait(false);
            var content = command.ParseResponse<T>(response);
            return new ApiCommandResult<T>(content, response.StatusCode);
        }

        public async Task<ApiCommandResult<bool>> ExecuteCommand(ApiCommand command)
        {
            var request = CreateRequestMessage(command);
            var response = await _httpService.GetResponseContent(request).ConfigureAwait(false);
            // Any 2xx status counts: 204 gives true, while 301 or 404 give false.
            var isSuccessful = response.StatusCode >= HttpStatusCode.OK 
                && response.StatusCode <= (HttpStatusCode)299;
            return new ApiCommandResult<bool>(isSuccessful, response.StatusCode);
         }

        private HttpRequestMessage CreateRequestMessage(ApiCommand command)
        {
            // The path is joined after a slash, so a base of {base} and a path of
            // services?device_serial_no=A1 give {base}/services?device_serial_no=A1.
            var message = new HttpRequestMessage(command.Method, $"{_apiBaseUrl}/{command.Path}");
            // Only a null body sends no content, so the POST commands, which pass an empty string,
            // send an empty body with a content type.
            if (command.Body != null)
            {
                var content = new StringContent(command.Body, Encoding.UTF8,
                    command.ContentType ?? "application/x-www-form-urlencoded");
                message.Content = content;
            }
            // Header must not be null, because foreach throws on null. Content headers such as
            // Content-Type belong in ContentType instead.
            foreach (var kvp in command.Header)
            {
                message.Headers.Add(kvp.Key, kvp.Value);
            }
            return message;
        }
    }
}
