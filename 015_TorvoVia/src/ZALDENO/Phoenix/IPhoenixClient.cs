/*
 * Sends a PhoenixCommand to the given host and returns the response text inside HttpResult.
 */
using System.Threading.Tasks;
using TorvoVia.Data;

namespace TorvoVia.ZALDENO.Phoenix
{
 public interface IPhoenixClient
 {
  Task<HttpResult<string>> Execute(string host, PhoenixCommand command);
 }
}
