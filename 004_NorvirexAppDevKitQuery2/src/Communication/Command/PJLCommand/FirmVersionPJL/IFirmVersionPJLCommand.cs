/*
 * Declares a PJL query that reads firmware information from a device over a given connection, with
 * optional cancellation.
 */
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.FirmVersionPJL
{
    public interface IFirmVersionPJLCommand
    {
        Task<FirmwareInformation> QueryAsync(ICommunicationByPJL communication, CancellationToken? token = null);
    }
}
