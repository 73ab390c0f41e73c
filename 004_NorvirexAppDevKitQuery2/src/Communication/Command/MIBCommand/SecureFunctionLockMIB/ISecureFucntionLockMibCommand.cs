/*
 * Declares the query that reads secure function lock details from a networked device, given a
 * client factory, an address and an optional cancellation token.
 */
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.Net;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.SecureFunctionLockMIB
{
    public interface ISecureFucntionLockMibCommand
    {
        Task<SecureFucntionLockInformation> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null);
    }
}
