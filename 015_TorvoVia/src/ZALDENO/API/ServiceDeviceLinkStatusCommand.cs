/*
 * Builds a bearer-authorized GET to device_link_status with the serial number placed unescaped in
 * the query; no body is sent.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace TorvoVia.ZALDENO.API
{
    public class ServiceDeviceLinkStatusCommand : ApiCommand
    {
        public ServiceDeviceLinkStatusCommand(string token, string serialNumber)
            : base(new Dictionary<string, string>()
            {
                {"Authorization", $"Bearer {token}"}
            }, HttpMethod.Get, $"device_link_status?device_serial_no={serialNumber}", null, null)
        {
            
        }
    }
}
