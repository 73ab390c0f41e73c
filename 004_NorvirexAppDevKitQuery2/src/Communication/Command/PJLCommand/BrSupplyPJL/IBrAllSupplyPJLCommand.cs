/*
 * Declares a PJL query over a given connection that returns a BrAllSupplyPJLCommandResponse, with
 * optional cancellation.
 */
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.BrSupplyPJL
{
    public interface IBrAllSupplyPJLCommand
    {
        Task<BrAllSupplyPJLCommandResponse>  QueryAsync(ICommunicationByPJL communication, CancellationToken? token = null);
    }
}
