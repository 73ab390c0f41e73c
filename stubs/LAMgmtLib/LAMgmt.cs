// Stand-in for LAMgmtLib (outside code, not served by any registry): the members that EasySetup.Core's
// LAMgmtService calls. SendAsync posts the consent record as JSON to the consent server named by
// Parameters.GlobalDeviceEndpoint (a host name, or a base address such as http://127.0.0.1:8080/...).
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace LAMgmtLib
{
    public interface ILogger
    {
        void Write(string dbgMessage);
    }

    public class Parameters
    {
        public string GlobalDeviceEndpoint { get; set; }
        public string Id { get; set; }
        public string IdScope { get; set; }
        public string PrimaryKey { get; set; }
    }

    [DataContract]
    public class ClientInfo
    {
        [DataMember] public string CLIENT_ID { get; set; }
        [DataMember] public string CLIENT_BRANCH_ID { get; set; }
        [DataMember] public string CONSENT_DOCUMENT_ID { get; set; }
        [DataMember] public bool CONSENT_RESULT_FLG { get; set; }
        [DataMember] public DateTime CONSENT_UTC_DATE { get; set; }
        [DataMember] public string PRODUCT_SERIES_NAME { get; set; }
        [DataMember] public string APPLICATION_ID { get; set; }
    }

    public class LAMgmt
    {
        private readonly Parameters parameters;
        private readonly ILogger logger;

        public LAMgmt(Parameters parameters, ILogger logger)
        {
            this.parameters = parameters;
            this.logger = logger;
        }

        /// <summary>
        /// Posts the record to {endpoint}/{IdScope}/registrations/{Id}/consent, the device key in
        /// a header. Gives true with the reply body on a success status, else false with the error.
        /// </summary>
        public async Task<(bool, string)> SendAsync(ClientInfo info)
        {
            string endpoint = parameters.GlobalDeviceEndpoint ?? string.Empty;
            if (!endpoint.Contains("://"))
            {
                endpoint = "https://" + endpoint;
            }
            string url = endpoint.TrimEnd('/') + "/" + Uri.EscapeDataString(parameters.IdScope ?? string.Empty)
                + "/registrations/" + Uri.EscapeDataString(parameters.Id ?? string.Empty) + "/consent";
            try
            {
                using (var client = new HttpClient())
                using (var content = new StringContent(Serialize(info), Encoding.UTF8, "application/json"))
                {
                    content.Headers.Add("X-Device-Key", parameters.PrimaryKey ?? string.Empty);
                    logger?.Write("LAMgmt send: " + url);
                    using (var response = await client.PostAsync(url, content).ConfigureAwait(false))
                    {
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        logger?.Write("LAMgmt reply: " + (int)response.StatusCode + " " + body);
                        return (response.IsSuccessStatusCode, response.IsSuccessStatusCode ? body : response.StatusCode.ToString());
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is UriFormatException)
            {
                logger?.Write("LAMgmt error: " + ex.Message);
                return (false, ex.Message);
            }
        }

        private static string Serialize(ClientInfo info)
        {
            var serializer = new DataContractJsonSerializer(typeof(ClientInfo), new DataContractJsonSerializerSettings
            {
                DateTimeFormat = new DateTimeFormat("yyyy-MM-ddTHH:mm:ssZ"),
            });
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, info);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
