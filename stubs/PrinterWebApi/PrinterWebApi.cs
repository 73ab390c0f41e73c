// Stand-in for the printer's web API, in the wire format TorvoVia.ZALDENO.Phoenix and
// Norvirex.Phoenix.MIBviaPhoenix speak: JSON over HTTP at http://{host}/phoenix/...
// - approval_tokens: a token asked for with the admin's Basic credentials is approved at once;
//   one asked for without credentials reports what the printer's panel answers (Panel: "1"
//   waiting, "2" approved, "3" refused); DELETE releases it.
// - online_functions (status, a BocRegistrationStatus value), online_functions/enable_jobs and
//   device_token/jobs start jobs that need an approved token (X-Approval-Token); a job is finished
//   at once: enabling registers the printer, the device-token job holds DeviceToken as its
//   resource; jobs/{id} (status, DELETE) and jobs/{id}/resources/{id}.
// - mib: each posted value is kept in Mib under its key and answered with status "0".
// Credentials naming the admin with another password get 401. All state is kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PrinterWebApi
{
    public class PrinterWebApi : IDisposable
    {
        private const int Registered = 2;

        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, bool> approvals = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentDictionary<string, string> jobResources = new ConcurrentDictionary<string, string>();
        private int lastId;

        /// <summary>The address the code takes as the printer's host: "127.0.0.1:port".</summary>
        public string Host { get; }
        public string AdminPassword { get; set; }
        public string DeviceToken { get; set; }
        public string Panel { get; set; } = "1";
        public int OnlineFunctionsStatus { get; set; } = 1;
        public ConcurrentDictionary<string, string> Mib { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>Every request received, as "POST /phoenix/path body".</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public PrinterWebApi(int port)
        {
            Host = "127.0.0.1:" + port;
            listener.Prefixes.Add("http://" + Host + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Loop);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var request = context.Request;
                var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                var line = request.HttpMethod + " " + request.Url.AbsolutePath + (body.Length > 0 ? " " + body : "");
                Console.WriteLine(line);
                int status;
                string reply;
                try
                {
                    status = Answer(request, body, out reply);
                }
                catch (Exception e)
                {
                    status = 400;
                    reply = e.Message;
                }
                Requests.Enqueue(line);
                var bytes = Encoding.UTF8.GetBytes(reply ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private int Answer(HttpListenerRequest request, string body, out string reply)
        {
            reply = "{}";
            var user = User(request, out bool admin);
            if (user == "admin" && !admin) return 401;

            var path = request.Url.AbsolutePath.TrimEnd('/').Split('/').Skip(1).Select(Uri.UnescapeDataString).ToArray();
            if (path.Length < 2 || path[0] != "phoenix") return 404;
            var method = request.HttpMethod;
            var approved = approvals.TryGetValue(request.Headers["X-Approval-Token"] ?? "", out bool byAdmin) && (byAdmin || Panel == "2");

            switch (path[1])
            {
                case "approval_tokens" when path.Length == 2 && method == "POST":
                    var token = "A" + Interlocked.Increment(ref lastId);
                    approvals[token] = admin;
                    reply = "{\"error_code\":0,\"approval_token\":\"" + token + "\"}";
                    return 200;
                case "approval_tokens" when path.Length == 3:
                    if (!approvals.TryGetValue(path[2], out bool granted)) return 404;
                    if (method == "DELETE") approvals.TryRemove(path[2], out granted);
                    else reply = "{\"status\":\"" + (granted ? "2" : Panel) + "\"}";
                    return 200;
                case "online_functions" when approved && path.Length == 2:
                    reply = "{\"status\":" + OnlineFunctionsStatus + "}";
                    return 200;
                case "online_functions" when approved && path.Length == 3 && path[2] == "enable_jobs" && method == "POST":
                    OnlineFunctionsStatus = Registered;
                    return StartJob(null, out reply);
                case "device_token" when approved && path.Length == 3 && path[2] == "jobs" && method == "POST":
                    return StartJob(DeviceToken, out reply);
                case "jobs" when approved && path.Length >= 3:
                    if (!jobResources.TryGetValue(path[2], out string resource)) return 404;
                    if (path.Length == 5 && path[3] == "resources" && path[4] == "token" && resource != null)
                    {
                        reply = "{\"token\":\"" + resource + "\"}";
                        return 200;
                    }
                    if (path.Length != 3) return 404;
                    if (method == "DELETE") jobResources.TryRemove(path[2], out resource);
                    else reply = "{\"status\":2,\"error_code\":0,\"resources\":[" + (resource != null ? "{\"id\":\"token\"}" : "") + "]}";
                    return 200;
                case "mib" when path.Length == 2 && method == "POST":
                    var posted = Read<MibItems>(body);
                    foreach (var item in posted.Items)
                    {
                        Mib[item.Key] = item.Value;
                        item.Status = "0";
                        item.Value = null;
                    }
                    reply = Write(posted);
                    return 200;
                case "approval_tokens":
                case "mib":
                    return 404;
                default:
                    return approved ? 404 : 403;
            }
        }

        private int StartJob(string resource, out string reply)
        {
            var id = "J" + Interlocked.Increment(ref lastId);
            jobResources[id] = resource;
            reply = "{\"error_code\":0,\"job_id\":\"" + id + "\"}";
            return 200;
        }

        /// <summary>The Basic user, with whether it is the admin with the right password.</summary>
        private string User(HttpListenerRequest request, out bool admin)
        {
            admin = false;
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ")) return null;
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
            admin = pair[0] == "admin" && pair.Length == 2 && pair[1] == AdminPassword;
            return pair[0];
        }

        private static T Read<T>(string text)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        private static string Write<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings { EmitTypeInformation = EmitTypeInformation.Never }).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        [DataContract]
        private class MibItems
        {
            [DataMember(Name = "items")] public List<MibItem> Items = new List<MibItem>();
        }

        [DataContract]
        private class MibItem
        {
            [DataMember(Name = "key")] public string Key;
            [DataMember(Name = "value", EmitDefaultValue = false)] public string Value;
            [DataMember(Name = "status", EmitDefaultValue = false)] public string Status;
        }
    }
}
