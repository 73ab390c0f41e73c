/*
 * Declares the query that fetches fax memory details from a networked device. It takes a client
 * factory, the device address and an optional cancellation token, and returns
 * FaxMemoryInformation.
 */
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.Net;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB.Other
{
    public interface IFaxMemoryInformationMibCommand
    {
        Task<FaxMemoryInformation> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null);
    }

}
