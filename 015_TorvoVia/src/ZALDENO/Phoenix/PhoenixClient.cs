using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TorvoVia.Data;
using TorvoVia.Service;

namespace TorvoVia.ZALDENO.Phoenix
{
    /// <summary>
    /// Sends PhoenixCommands to the device's web API over HTTP, with Basic credentials when a user
    /// is given. A request that gets no answer, or any request after Abort, gives status -1.
    /// </summary>
    public class PhoenixClient : IPhoenixClient
    {
        private readonly IHttpService _httpService;
        private readonly AuthenticationHeaderValue _authorization;
        private volatile bool _aborted;

        public PhoenixClient(string user = null, string password = null, IHttpService httpService = null)
        {
            _httpService = httpService ?? new HttpService(10000d);
            if (user != null)
            {
                var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
                _authorization = new AuthenticationHeaderValue("Basic", basic);
            }
        }

        public async Task<HttpResult<string>> Execute(string host, PhoenixCommand command)
        {
            if (_aborted)
            {
                return new HttpResult<string>(null, (HttpStatusCode)(-1), new OperationCanceledException());
            }
            using (var request = new HttpRequestMessage(command.Method, $"http://{host}/{command.Path}"))
            {
                if (command.Body != null)
                {
                    request.Content = new StringContent(command.Body, Encoding.UTF8, "application/json");
                }
                if (command.ApprovalToken != null)
                {
                    request.Headers.Add(PhoenixCommand.ApprovalTokenHeader, command.ApprovalToken);
                }
                request.Headers.Authorization = _authorization;
                return await _httpService.GetResponseContent(request).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Ends the conversation: every later command fails, which stops any polling loop.
        /// </summary>
        public void Abort()
        {
            _aborted = true;
        }
    }
}
