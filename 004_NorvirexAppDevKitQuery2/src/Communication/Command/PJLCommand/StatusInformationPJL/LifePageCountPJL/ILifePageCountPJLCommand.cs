/*
 * Declares a PJL query that answers, as a boolean, whether the device shows its life page count.
 */
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.StatusInformationPJL.LifePageCountPJL
{
    public interface ILifePageCountPJLCommand
    {
        Task<bool> QueryIsEnableDisplayLifePageCountAsync(ICommunicationByPJL communication, CancellationToken? token = null);
    }
}
