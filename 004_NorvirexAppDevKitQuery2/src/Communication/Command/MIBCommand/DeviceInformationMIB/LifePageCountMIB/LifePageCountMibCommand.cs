/*
 * Asks a networked device over SNMP whether it displays its life page count. It reads
 * OID_BrLifePagecntFunction through SingleMibCommand and reduces the reply to a boolean.
 */
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.Utility;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.MIB.BrOIDs;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.DeviceInformationMIB.LifePageCountMIB
{
    /// <summary>
    /// OID_BrLifePagecntFunctionに対するSNMPクエリーを提供する。
    /// </summary>
    public class LifePageCountMibCommand
    {
        /// <summary>
        /// The reply value that counts as enabled.
        /// </summary>
        private const int On = 1;

        public async Task<bool> QueryIsEnableDisplyaLifePageCountAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null)
        {
            var value = await new SingleMibCommand().SendAsync(factory, ipAddress, new OID_BrLifePagecntFunction(), token).ConfigureAwait(false);
            // Only a reply equal to 1 gives true; 0, 2 or any other reply gives false.
            return value == On;
        }
    }
}
