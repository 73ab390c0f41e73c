/*
 * Reads the black printing mode from a networked device over SNMP by passing OID_BlackPrintingMode
 * to the shared SingleMibCommand sender, and returns the reply as a nullable int.
 */
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.Utility;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.MIB.BrOIDs;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.BlackPrintingModeMIB
{
    /// <summary>
    /// OID_BlackPrintingModeに対するSNMPクエリーを提供する。
    /// </summary>
    class BlackPrintingModeMibCommand
    {
        public async Task<int?> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null)
        {
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context.
            return await new SingleMibCommand().SendAsync(factory, ipAddress, new OID_BlackPrintingMode(), token).ConfigureAwait(false);
        }
    }
}
