/*
 * Serves as the shared base for PJL commands that query printer status information. It stores the
 * supply-query settings, and when supply querying is enabled it builds the command base string of
 * a maintenance notify command for the given supply list at construction time. Subclasses supply
 * QueryAsync and the list of command base strings they send. QuerySuppliesAsync lets them read
 * supply statuses over the same USB PJL connection through a fresh notify command.
 */
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.Common;
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.StatusInformationPJL.BrInfoMaintenancePJL;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using Norvirex.AppDevKit.Query2.Device.StatusInfo;
using Norvirex.AppDevKit.Query2.StatusMessageResourceLib.StatusMessage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using USBConnectionInterface = Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF.ICommunicationByPJL;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.StatusInformationPJL;

/// <summary>
/// <see cref="IStatusInformationPJLCommand"/> の実装．<br/>
/// </summary>
public abstract class StatusInformationPJLCommandCommon : IStatusInformationPJLCommand
{
    /// <inheritdoc/>
    public bool IsSupportedQuerySupplies { get; }

    /// <inheritdoc/>
    public bool IsEnableDisplyaLifePageCount { get; }
    /// <summary>
    /// Stored exactly as passed, with Unknown as the default; nothing in this class reads it.
    /// </summary>
    public SuppliesMethodType SupplyMethodType { get; }

    /// <inheritdoc/>
    public List<SuppliesBaseInformation> SupplyBaseInformationList { get; }

    public StatusInformationPJLCommandCommon(
        bool isSupportedQuerySupplies = true,
        List<SuppliesBaseInformation> orderOfSuppliesList = null,
        bool isEnableDisplyaLifePageCount = false,
        SuppliesMethodType supplyMethodType = SuppliesMethodType.Unknown
        )
    {
        IsSupportedQuerySupplies = isSupportedQuerySupplies;
        // May be null. The list is held by reference, so later changes made by the caller are seen
        // here and by QuerySuppliesAsync.
        SupplyBaseInformationList = orderOfSuppliesList;
        IsEnableDisplyaLifePageCount = isEnableDisplyaLifePageCount;
        SupplyMethodType = supplyMethodType;

        // Notofyコマンドのベース文字列を構築
        CommandBaseStringOfNotifyBrMaintenancePJL
            = isSupportedQuerySupplies
            ? new NotifyBrMaintenancePJLCommand(SupplyBaseInformationList, isEnableDisplyaLifePageCount).PjlCommandBaseString
            : null;
    }

    /// <inheritdoc/>
    public abstract Task<StatusInformation> QueryAsync(USBConnectionInterface communication, CancellationToken? token = null);

    /// <summary>
    /// Each subclass decides which PJL command base strings make up its query.
    /// </summary>
    public abstract List<PJLCommandBaseString> PjlCommandBaseStrings { get; }

    /// <inheritdoc/>
    public virtual ILocalStatusMessage GetLocalStatusMessage()
    {
        // Null means no local status message unless a subclass overrides this.
        return null;
    }

    #region "Notifyコマンドを作成"

    /// <summary>
    /// Supplies情報を取得する．
    /// </summary>
    protected async Task<List<ISupplyStatus>> QuerySuppliesAsync(USBConnectionInterface communication, CancellationToken? token = null)
    {
        // Only a null supply list skips the query; IsSupportedQuerySupplies is not checked here.
        List<ISupplyStatus> suppliesList = null;

        // Supply種が存在しない場合は省略
        if (SupplyBaseInformationList != null)
        {
            // A new notify command is built on every call. ConfigureAwait(false) keeps the
            // continuation off the caller's synchronization context.
            suppliesList = await new NotifyBrMaintenancePJLCommand(SupplyBaseInformationList, IsEnableDisplyaLifePageCount)
                .QueryAsync(communication, token)
                .ConfigureAwait(false);
        }
        else
        {
            // Returns an empty list rather than null, so callers can enumerate the result without
            // a null check.
            suppliesList = new List<ISupplyStatus>();
        }

        return suppliesList;
    }

    /// <summary>
    /// Null when isSupportedQuerySupplies was false at construction; otherwise built once from the
    /// supply list and the page-count flag.
    /// </summary>
    protected PJLCommandBaseString CommandBaseStringOfNotifyBrMaintenancePJL { get; }
    #endregion
}
