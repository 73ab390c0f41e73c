/*
 * Data contract for login_token in the device-less login token reply.
 */
using System.Runtime.Serialization;

namespace TorvoVia.ZALDENO.API
{
    [DataContract]
    public class GetLoginTokenWithoutDeviceResponse
    {
        [DataMember(Name = "login_token")]
        public string LoginToken;
    }
}
