/*
 * Data contract for the services array; if the array is absent from the JSON, the list stays null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TorvoVia.ZALDENO.API
{
    [DataContract]
    public class GetServicesInUseResponse
    {
        [DataMember(Name = "services")]
        public List<string> Services;
    }
}
