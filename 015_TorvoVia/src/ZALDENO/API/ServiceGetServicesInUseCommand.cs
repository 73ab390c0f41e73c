/*
 * Builds a bearer-authorized GET to services with the device serial in the query, read back as
 * GetServicesInUseResponse.
 */
using System.Collections.Generic;

namespace TorvoVia.ZALDENO.API
{
    public class ServiceGetServicesInUseCommand : ApiCommand
    {
        public ServiceGetServicesInUseCommand(string token, string serialNumber)
            : base(new Dictionary<string, string>()
            {
                {"Authorization", $"Bearer {token}"}
            }, System.Net.Http.HttpMethod.Get, $"services?device_serial_no={serialNumber}", null, null)
        {
        }
    }
}
