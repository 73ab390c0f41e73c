/*
 * Declares a PJL command built around a PJLCommandBaseString. Sent over a PJL connection, it
 * returns either the raw reply string or a PJLResponceData object.
 */
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.Common
{
    public interface IPJLCommand
    {
        PJLCommandBaseString PjlCommandBaseString { get; }
        Task<string> QueryAsyncRawString(ICommunicationByPJL communication, CancellationToken? token = null);
        Task<PJLResponceData> QueryAsyncRawData(ICommunicationByPJL communication, CancellationToken? token = null);
    }
}
