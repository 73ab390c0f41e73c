// Stand-in for BfPlatformLib (outside code, not served by any registry): the platform library that
// UserLog registers with BfLogger. Each record becomes a JSON line in a log file of the given folder;
// a file holds at most rotateLines lines; files are POSTed to {serverBaseUrl}upload when full and on
// ForceUpload, and deleted once the server accepts them. Files older than remainHours are dropped.
// Without the user's permission nothing is written or sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BfPlatformLib
{
    public class BfPlatformLibrary : BfLogger.IBfPlatformLib
    {
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private string guid, appId, appVer, logVer, serverBaseUrl, logDir;
        private int rotateLines, remainHours, lineCount;
        private string currentFile;
        private IWebProxy proxy;
        private bool permitted;

        public void Initialize(string guid, int rotateLines, int remainHours, string appId, string appVer, string logVer, string serverBaseUrl, string logDir)
        {
            this.guid = guid;
            this.rotateLines = Math.Max(1, rotateLines);
            this.remainHours = remainHours;
            this.appId = appId;
            this.appVer = appVer;
            this.logVer = logVer;
            this.serverBaseUrl = serverBaseUrl;
            this.logDir = logDir;
            Directory.CreateDirectory(logDir);
            foreach (var file in LogFiles().Where(f => File.GetLastWriteTimeUtc(f) < DateTime.UtcNow.AddHours(-remainHours)))
            {
                File.Delete(file);
            }
            currentFile = null;
        }

        public void SetProxy(IWebProxy proxy)
        {
            this.proxy = proxy;
        }

        public void SetPermission(bool isPermitted)
        {
            permitted = isPermitted;
        }

        public async Task WriteLog(Dictionary<string, string> log)
        {
            if (!permitted || logDir == null)
            {
                return;
            }
            var record = new Dictionary<string, string>
            {
                { "common.guid", guid },
                { "common.appId", appId },
                { "common.appVersion", appVer },
                { "common.logVersion", logVer },
                { "common.time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") },
            };
            foreach (var pair in log)
            {
                record[pair.Key] = pair.Value;
            }
            string full = null;
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                if (currentFile == null)
                {
                    currentFile = Path.Combine(logDir, appId + "_" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".log");
                    lineCount = 0;
                }
                File.AppendAllText(currentFile, ToJson(record) + "\n", Encoding.UTF8);
                if (++lineCount >= rotateLines)
                {
                    full = currentFile;
                    currentFile = null;
                }
            }
            finally
            {
                gate.Release();
            }
            if (full != null)
            {
                await Upload(new[] { full }).ConfigureAwait(false);
            }
        }

        public async Task ForceUpload()
        {
            if (!permitted || logDir == null)
            {
                return;
            }
            await gate.WaitAsync().ConfigureAwait(false);
            currentFile = null;
            gate.Release();
            await Upload(LogFiles()).ConfigureAwait(false);
        }

        private IEnumerable<string> LogFiles()
        {
            return Directory.GetFiles(logDir, appId + "_*.log").OrderBy(f => f).ToList();
        }

        /// <summary>A file the server does not accept stays for the next upload.</summary>
        private async Task Upload(IEnumerable<string> files)
        {
            var handler = new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null };
            using (var client = new HttpClient(handler))
            {
                foreach (var file in files)
                {
                    try
                    {
                        using (var content = new ByteArrayContent(File.ReadAllBytes(file)))
                        {
                            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-ndjson");
                            content.Headers.Add("X-App-Id", appId);
                            using (var response = await client.PostAsync(serverBaseUrl.TrimEnd('/') + "/upload", content).ConfigureAwait(false))
                            {
                                if (response.IsSuccessStatusCode)
                                {
                                    File.Delete(file);
                                }
                            }
                        }
                    }
                    catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is IOException)
                    {
                    }
                }
            }
        }

        private static string ToJson(Dictionary<string, string> record)
        {
            var serializer = new DataContractJsonSerializer(typeof(Dictionary<string, string>), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, record);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
