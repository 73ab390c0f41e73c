/*
 * Data contract for the login_token field of a login token reply.
 */
using System.Runtime.Serialization;

namespace TorvoVia.ZALDENO.API
{
    [DataContract]
    public class GetLoginTokenResponse
    {
        [DataMember(Name = "login_token")]
        public string LoginToken;
    }
}
