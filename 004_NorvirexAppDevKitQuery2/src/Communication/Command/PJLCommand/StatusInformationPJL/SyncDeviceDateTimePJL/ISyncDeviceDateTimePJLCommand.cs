/*
 * Declares a PJL command that sets the device's current time over a given connection and returns a
 * boolean result.
 */
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.StatusInformationPJL.SyncDeviceDateTimePJL
{
    public interface ISyncDeviceDateTimePJLCommand
    {
        Task<bool> SetCurrentTimeAsync(ICommunicationByPJL communication, CancellationToken? token = null);
    }
}
