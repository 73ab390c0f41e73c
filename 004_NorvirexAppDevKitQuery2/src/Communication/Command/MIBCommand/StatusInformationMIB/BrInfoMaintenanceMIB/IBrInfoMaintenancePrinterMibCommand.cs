/*
 * Declares a command that queries a networked device for supply statuses, returned as a list of
 * ISupplyStatus. Alongside the query it exposes, as properties, an order list of supply base
 * information, a life page count display flag and the supplies method type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.StatusInformationMIB.BrInfoMaintenanceMIB
{
    public interface IBrInfoMaintenancePrinterMibCommand
    {
        Task<List<ISupplyStatus>> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null);
        List<SuppliesBaseInformation> OrderList { get; }
        bool IsEnableDisplyaLifePageCount { get; }
        SuppliesMethodType SuppiesMethod { get; }
    }
}
