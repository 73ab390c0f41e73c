/*
 * Builds a bearer-authorized POST to login_token for a device serial; the empty-string body makes
 * the request carry empty form-encoded content.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace TorvoVia.ZALDENO.API
{
    public class ServiceGetLoginTokenCommand : ApiCommand
    {
        public ServiceGetLoginTokenCommand(string token, string serialNumber)
            : base(new Dictionary<string, string>()
            {
                {"Authorization", $"Bearer {token}"}
            }, HttpMethod.Post, $"login_token?device_serial_no={serialNumber}", string.Empty, null)
        {
        }
    }
}
