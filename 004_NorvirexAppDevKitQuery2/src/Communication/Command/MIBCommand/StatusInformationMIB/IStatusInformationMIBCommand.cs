/*
 * Declares the status query for a networked device, which returns StatusInformation, plus getters
 * that return an ILocalStatusMessage and an IBrInfoMaintenancePrinterMibCommand.
 */
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.StatusInformationMIB.BrInfoMaintenanceMIB;
using Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Device.StatusInfo;
using Norvirex.AppDevKit.Query2.StatusMessageResourceLib.StatusMessage;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.StatusInformationMIB
{
    public interface IStatusInformationMibCommand
    {
        Task<StatusInformation> QueryAsync(IBrNetworkClientFactory factory, IBrIPAddress ipAddress, CancellationToken? token = null);
        ILocalStatusMessage GetLocalStatusMessage();
        IBrInfoMaintenancePrinterMibCommand GetBrInfoMaintenancePrinterMibCommand();
    }
}
