/*
 * Builds a bearer-authorized POST to link_device_to_account with the device token placed unescaped
 * in the query and an empty body.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace TorvoVia.ZALDENO.API
{
    public class ServiceLinkDeviceToAccountCommand : ApiCommand
    {
        public ServiceLinkDeviceToAccountCommand(string token, string deviceToken)
            : base(new Dictionary<string, string>()
            {
                {"Authorization", $"Bearer {token}"}
            }, HttpMethod.Post, $"link_device_to_account?token={deviceToken}", string.Empty, null)
        {
        }
    }
}
