// Stand-in for the vendor's web servers (the update server's model list and setup guidance, the
// download lists, package files and model icons): a loopback HTTP server that answers each GET
// from the files under its data folder. The request path names the file
// (<data>/<host>/<path>); when that path is a folder, the file whose name lists query pairs
// ("redirecttype=7.xml", "country=zz&redirecttype=7.xml") that all appear in the request answers,
// the one with the most pairs winning. In text files "{ServerUrl}" stands for this server's own
// base address. Anything else gets 404. Any method is answered the same way; request bodies (the
// consent record's POST) are kept with the request line.
using System;
using System.Collections.Concurrent;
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

        /// <summary>Every request received, as "GET /path?query" (a body follows after a space).</summary>
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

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
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    line += " " + reader.ReadToEnd();
                }
            }
            Requests.Enqueue(line);
            Console.WriteLine(line);

            var response = context.Response;
            var path = FindFile(request);
            if (path == null)
            {
                response.StatusCode = 404;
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

            // Picks the file whose query pairs all match, preferring the most specific one.
            return Directory.GetFiles(path)
                .Select(file => new { file, pairs = Path.GetFileNameWithoutExtension(file).Split('&').Select(p => p.Split(new[] { '=' }, 2)).ToList() })
                .Where(e => e.pairs.All(p => p.Length == 2 && string.Equals(request.QueryString[p[0]], p[1], StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(e => e.pairs.Count)
                .Select(e => e.file)
                .FirstOrDefault();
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
