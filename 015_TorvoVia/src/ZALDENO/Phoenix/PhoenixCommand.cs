using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using TorvoVia.Data;

namespace TorvoVia.ZALDENO.Phoenix
{
    /// <summary>
    /// One request to the device's web API: JSON over HTTP at http://{host}/{Path}. The approval
    /// token, when the command has one, goes in the X-Approval-Token header.
    /// </summary>
    public abstract class PhoenixCommand
    {
        public const string ApprovalTokenHeader = "X-Approval-Token";

        public HttpMethod Method { get; }
        public string Path { get; }
        public string ApprovalToken { get; }
        /// <summary>JSON body, or null for a request without content.</summary>
        public string Body { get; protected set; }

        protected PhoenixCommand(HttpMethod method, string path, string approvalToken)
        {
            Method = method;
            Path = path;
            ApprovalToken = approvalToken;
        }

        /// <summary>
        /// Reads the JSON body into T; a missing or unreadable body gives null.
        /// </summary>
        public static T ParseResponse<T>(HttpResult<string> response) where T : class
        {
            try
            {
                if (response.Value == null) return null;
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(response.Value)))
                {
                    return new DataContractJsonSerializer(typeof(T)).ReadObject(stream) as T;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
