/*
 * Sends a batch of typed MIB values to a device as one JSON POST and turns the device's JSON reply
 * into per-key statuses. The public Mib subclasses give each value a type name and text form;
 * PostMibAsync copies them into private data-contract classes, serializes them with
 * DataContractJsonSerializer, sends them with the Basic header built once in the constructor, and
 * maps the reply's items back to public Response items. An injected logger sees the request body
 * and the response status and text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace Norvirex.Phoenix
{
    /// <summary>
    /// Writes MIB values through the device's web API: POST http://{host}/phoenix/mib with Basic
    /// credentials and the JSON body {"items":[{"key":oid,"type":"string|hex|int","value":text}]};
    /// the device answers {"items":[{"key":oid,"status":"0"}]}, status "0" for each value it
    /// accepted.
    /// </summary>
    public class MIBviaPhoenix : IDisposable
    {
        private const string MibPath = "phoenix/mib";
        private const int TimeoutMilliseconds = 10000;

        private readonly string _authorization;
        private Action<string> _logger = s => { };

        public MIBviaPhoenix(string user, string password)
        {
            // Basic credentials are Base64 of the UTF-8 text "user:password", built once and
            // reused by every post.
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }

        public void LoggerInjector(Action<string> logger)
        {
            // A null logger becomes a no-op, so the logging calls below never need a null check.
            _logger = logger ?? (s => { });
        }

        /// <summary>
        /// Throws WebException when the device does not answer or refuses the request.
        /// </summary>
        public async Task<Response> PostMibAsync(string host, Request request)
        {
            var wire = new WireRequest { Items = new List<WireItem>() };
            foreach (var mib in request.Items)
            {
                // Each Mib supplies its own wire type and text; an IntMib with value 42 becomes
                // key, "int", "42".
                wire.Items.Add(new WireItem { Key = mib.Key, Type = mib.TypeName, Value = mib.ValueText });
            }
            var body = Serialize(wire);
            var url = $"http://{host}/{MibPath}";
            // The body is logged before sending, so it appears even when the request then fails.
            _logger($"POST {url} {body}");

            var http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = "POST";
            http.ContentType = "application/json";
            http.Timeout = TimeoutMilliseconds;
            http.Headers[HttpRequestHeader.Authorization] = _authorization;
            var bytes = Encoding.UTF8.GetBytes(body);
            // The request stream must be written and closed before GetResponseAsync, which sends
            // the request.
            using (var stream = await http.GetRequestStreamAsync().ConfigureAwait(false))
            {
                await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
            }
            // GetResponseAsync throws WebException for an error status, so only successful replies
            // reach the parsing below.
            using (var response = (HttpWebResponse)await http.GetResponseAsync().ConfigureAwait(false))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var text = await reader.ReadToEndAsync().ConfigureAwait(false);
                _logger($"{(int)response.StatusCode} {text}");
                // Malformed JSON makes the serializer throw; JSON of another shape can yield null
                // or null items.
                var reply = Deserialize<WireResponse>(text);
                var result = new Response { Items = new List<ResponseItem>() };
                // A reply with no items gives an empty Response rather than null.
                foreach (var item in reply?.Items ?? new List<WireResponseItem>())
                {
                    result.Items.Add(new ResponseItem { Key = item.Key, Status = item.Status });
                }
                return result;
            }
        }

        public void Dispose()
        {
            // No connection outlives a call, so disposing only drops the logger.
            _logger = s => { };
        }

        private static string Serialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static T Deserialize<T>(string text) where T : class
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return new DataContractJsonSerializer(typeof(T)).ReadObject(stream) as T;
            }
        }

        [DataContract]
        private class WireRequest
        {
            [DataMember(Name = "items")] public List<WireItem> Items;
        }

        [DataContract]
        private class WireItem
        {
            /// <summary>
            /// Order fixes the JSON member order as key, type, value.
            /// </summary>
            [DataMember(Name = "key", Order = 0)] public string Key;
            [DataMember(Name = "type", Order = 1)] public string Type;
            [DataMember(Name = "value", Order = 2)] public string Value;
        }

        [DataContract]
        private class WireResponse
        {
            [DataMember(Name = "items")] public List<WireResponseItem> Items;
        }

        [DataContract]
        private class WireResponseItem
        {
            [DataMember(Name = "key")] public string Key;
            [DataMember(Name = "status")] public string Status;
        }
    }

    /// <summary>The MIB values one PostMibAsync writes.</summary>
    public class Request
    {
        public List<Mib> Items { get; set; }
    }

    /// <summary>One MIB value, keyed by its OID.</summary>
    public abstract class Mib
    {
        public string Key { get; set; }
        /// <summary>
        /// Internal members mean only types in this assembly can define new MIB kinds.
        /// </summary>
        internal abstract string TypeName { get; }
        internal abstract string ValueText { get; }
    }

    public class StringMib : Mib
    {
        public string value { get; set; }
        internal override string TypeName => "string";
        internal override string ValueText => value;
    }

    /// <summary>An octet string given as hex digits, e.g. "07E8".</summary>
    public class HexMib : Mib
    {
        public string value { get; set; }
        internal override string TypeName => "hex";
        internal override string ValueText => value;
    }

    public class IntMib : Mib
    {
        public int value { get; set; }
        internal override string TypeName => "int";
        /// <summary>
        /// Invariant culture keeps the number in plain digits, such as "-5", whatever the thread
        /// culture.
        /// </summary>
        internal override string ValueText => value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>The device's answer: one item per key it handled.</summary>
    public class Response
    {
        public List<ResponseItem> Items { get; set; }
    }

    public class ResponseItem
    {
        public string Key { get; set; }
        /// <summary>"0" when the device accepted the value.</summary>
        public string Status { get; set; }
    }
}
