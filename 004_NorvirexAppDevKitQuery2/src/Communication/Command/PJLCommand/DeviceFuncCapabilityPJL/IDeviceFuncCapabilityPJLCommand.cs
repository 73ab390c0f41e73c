/*
 * Declares the PJL counterpart of the SNMP capability query: over a PJL connection it returns the
 * device's capabilities as a DeviceFunctionCapability array.
 */
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.FunctionCapability;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.DeviceFuncCapabilityPJL
{
    public interface IDeviceFuncCapabilityPJLCommand
    {
        Task<DeviceFunctionCapability[]> QueryAsync(ICommunicationByPJL communication, CancellationToken? token = null);
    }
}
