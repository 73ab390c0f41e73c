/*
 * Reads the function capability OID from a networked device over SNMP and turns the raw reply into
 * DeviceFunctionCapability flags with DeviceFunctionCapabilitiesParser. Each call creates a new
 * SingleMibCommand and a new parser.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.Utility;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.FunctionCapability;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.MIB.BrOIDs;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.DeviceFunctionCapabilityMIB
{
    /// <summary>
    /// OID_FuncCapabilityに対するSNMPクエリーを提供する。。
    /// </summary>
    public class DeviceFucntionCapabilityMibCommand
    {
        public async Task<DeviceFunctionCapability[]> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null)
        {
            // The raw value goes to the parser exactly as the sender returns it.
            var value = await new SingleMibCommand().SendAsync(factory, ipAddress, new OID_BrFuncCapability(), token).ConfigureAwait(false);
            // ToArray copies the parsed sequence into an array for the caller.
            return new DeviceFunctionCapabilitiesParser().Parse(value).ToArray();
        }
    }
}
