/*
 * Declares the query that reads scan counts from a networked device through a client factory and
 * address, returning a list of ScanCountInformation entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Device.ScanCountInfo;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.ScanCountMIB
{
    public interface IScanCountMibCommand
    {
        Task<List<ScanCountInformation>> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null);
    }
}
