/*
 * Builds a bearer-authorized POST to login_token_no_device that takes only the access token and
 * sends an empty form-encoded body.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace TorvoVia.ZALDENO.API
{
    public class ServiceGetLoginTokenWithoutDeviceCommand : ApiCommand
    {
        public ServiceGetLoginTokenWithoutDeviceCommand(string token)
            : base(new Dictionary<string, string>()
            {
                {"Authorization", $"Bearer {token}"}
            }, HttpMethod.Post, "login_token_no_device", string.Empty, null)
        {
        }
    }
}
