/*
 * Describes one HTTP request to the service API: headers, method, relative path, optional body and
 * content type. ApiCommandService turns these into a request message, and ParseResponse reads the
 * reply text back into a data-contract type. Subclasses only fix these values in their
 * constructors. Parsing returns null on every failure, whether the body is missing, the JSON is
 * malformed or the type does not match.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using TorvoVia.Data;

namespace TorvoVia.ZALDENO.API
{
    public abstract class ApiCommand
    {
        public Dictionary<string, string> Header;
        public HttpMethod Method;
        public string Path;
        /// <summary>
        /// Null means no content is sent, while an empty string still sends an empty body.
        /// </summary>
        public string Body;
        public string ContentType;

        protected ApiCommand(Dictionary<string, string> header, HttpMethod method, string path, string body,
            string contentType)
        {
            Header = header;
            Method = method;
            Path = path;
            Body = body;
            ContentType = contentType;
        }

        public T ParseResponse<T>(HttpResult<string> response) where T : class
        {
            try
            {
                if (response.Value == null) return default(T);
                using (var wms = new MemoryStream(Encoding.UTF8.GetBytes(response.Value)))
                {
                    var settings = new DataContractJsonSerializerSettings();
                    return (new DataContractJsonSerializer(typeof(T), settings).ReadObject(wms) as T);
                }
            }
            catch
            {
                return default(T);
            }
        }
    }
}
