/*
 * Declares the PJL status query, which returns StatusInformation over a given connection, together
 * with the local status message. It also declares read-only properties for the PJL command
 * strings, whether supplies can be queried, whether the life page count is shown, the supply
 * method type and the supply base information list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.Common;
using Norvirex.AppDevKit.Query2.Device.StatusInfo;
using Norvirex.AppDevKit.Query2.LibraryInterface.ETC.StatusMessage;
using Norvirex.AppDevKit.Query2.LibraryInterface.ETC.StatusMessage.ErrorMessage;
using Norvirex.AppDevKit.Query2.StatusMessageResourceLib.StatusMessage;
using System.Threading;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.StatusInformationPJL
{
    public interface IStatusInformationPJLCommand
    {
        Task<StatusInformation> QueryAsync(ICommunicationByPJL communication, CancellationToken? token = null);
        ILocalStatusMessage GetLocalStatusMessage();
        List<PJLCommandBaseString> PjlCommandBaseStrings { get; }
        bool IsSupportedQuerySupplies { get; }
        bool IsEnableDisplyaLifePageCount { get; }
        SuppliesMethodType SupplyMethodType { get; }
        List<SuppliesBaseInformation> SupplyBaseInformationList { get; }
    }
}
