/*
 * Fetches HTTP content as a stream or as text, wrapped in HttpResult. One text overload takes a
 * URI with optional client and key values; the other takes a prebuilt request.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using TorvoVia.Data;

namespace TorvoVia.Service
{
 public interface IHttpService
 {
  Task<HttpResult<Stream>> GetStream(string requestUri);
  Task<HttpResult<string>> GetResponseContent(string requestUri, string client = null, string key = null);
  Task<HttpResult<string>> GetResponseContent(HttpRequestMessage request);
 }
}
