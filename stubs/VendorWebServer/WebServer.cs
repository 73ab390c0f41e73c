// Stand-in for the vendor's web servers (the update server's model list and setup guidance, the
// download lists, package files and model icons, the support server's capabilities, the account
// API): a loopback HTTP server that answers each request, whatever its method, from the files
// under its data folder. The request path names the file (<data>/<host>/<path>); when that path
// is a folder, the file whose name lists pairs ("redirecttype=7.xml", "country=zz&redirecttype=7.xml")
// that all appear in the request answers, the one with the most pairs winning; a pair names a
// query parameter, else a request header ("Authorization=Bearer t1"), else a state key, and a file
// named "default" answers when no other does. In text files "{ServerUrl}" stands for this server's
// own base address. A ".http" file is a whole answer: a status line ("HTTP/1.1 201 Created"),
// header lines, an empty line and the body; its "Set-State: key=value" headers are not sent but
// kept in memory as state, which later requests match (e.g. a device linked by a POST).
// Anything else gets 404.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace VendorWebServer
{
    public class WebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataDirectory;

        public string ServerUrl { get; }

        /// <summary>Every request received, as "GET /path?query", followed by " body" when it has one.</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        /// <summary>State set by the answers' Set-State headers.</summary>
        public ConcurrentDictionary<string, string> State { get; } = new ConcurrentDictionary<string, string>();

        public WebServer(int port, string dataDirectory)
        {
            this.dataDirectory = Path.GetFullPath(dataDirectory);
            ServerUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(ServerUrl + "/");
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
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var line = request.HttpMethod + " " + request.Url.PathAndQuery;
            var posted = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            if (posted.Length > 0) line += " " + posted;
            Console.WriteLine(line);
            Requests.Enqueue(line);

            var response = context.Response;
            var path = FindFile(request);
            if (path == null)
            {
                response.StatusCode = 404;
            }
            else if (Path.GetExtension(path) == ".http")
            {
                AnswerWhole(response, File.ReadAllText(path).Replace("{ServerUrl}", ServerUrl));
            }
            else
            {
                var body = File.ReadAllBytes(path);
                var contentType = ContentType(path);
                if (contentType.StartsWith("text/") || contentType.EndsWith("xml") || contentType.EndsWith("json"))
                {
                    body = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(body).Replace("{ServerUrl}", ServerUrl));
                }
                response.ContentType = contentType;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }

        private void AnswerWhole(HttpListenerResponse response, string text)
        {
            var lines = text.Replace("\r\n", "\n").Split('\n');
            response.StatusCode = int.Parse(lines[0].Split(' ')[1]);
            var i = 1;
            for (; i < lines.Length && lines[i].Length > 0; i++)
            {
                var header = lines[i].Split(new[] { ':' }, 2);
                var value = header[1].Trim();
                if (header[0] == "Set-State")
                {
                    var pair = value.Split(new[] { '=' }, 2);
                    State[pair[0]] = pair[1];
                }
                else if (header[0] == "Content-Type") response.ContentType = value;
                else response.Headers[header[0]] = value;
            }
            var body = Encoding.UTF8.GetBytes(string.Join("\n", lines.Skip(i + 1)));
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private string FindFile(HttpListenerRequest request)
        {
            var relative = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            var path = Path.GetFullPath(Path.Combine(dataDirectory, relative));
            if (File.Exists(path))
            {
                return path;
            }
            if (!Directory.Exists(path))
            {
                return null;
            }

            // Picks the file whose pairs all match, preferring the most specific one.
            return Directory.GetFiles(path)
                .Select(file => new { file, name = Path.GetFileNameWithoutExtension(file) })
                .Select(e => new { e.file, pairs = e.name == "default" ? new List<string[]>() : e.name.Split('&').Select(p => p.Split(new[] { '=' }, 2)).ToList() })
                .Where(e => e.pairs.All(p => p.Length == 2 && string.Equals(Value(request, p[0]), p[1], StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(e => e.pairs.Count)
                .Select(e => e.file)
                .FirstOrDefault();
        }

        private string Value(HttpListenerRequest request, string key)
        {
            return request.QueryString[key] ?? request.Headers[key] ?? (State.TryGetValue(key, out var value) ? value : null);
        }

        private static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".xml": return "application/xml";
                case ".json": return "application/json";
                case ".html": return "text/html";
                case ".txt": return "text/plain";
                case ".png": return "image/png";
                default: return "application/octet-stream";
            }
        }
    }
}
