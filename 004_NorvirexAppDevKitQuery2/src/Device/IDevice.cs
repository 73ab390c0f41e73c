/*
 * Declares two device contracts whose members return tasks and take an optional cancellation token
 * that defaults to null. The small contract covers firmware, diagnosis and clock setting. The full
 * one adds device information plus one query per kind of status, counter, history or setting. Most
 * queries have a QueryParam value with a matching name, and QuerySubscInfo is the only one without
 * such a match.
 */
using Norvirex.AppDevKit.Query2.Device.DeviceInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo;
using Norvirex.AppDevKit.Query2.Device.ScanCountInfo;
using Norvirex.AppDevKit.Query2.Device.StatusInfo;
using CBrMIBviaPhoenixForLib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norvirex.AppDevKit.Query2.Device
{
    /// <summary>
    /// Declares the same three members as ISimpleQueryService but does not extend IDevice. A type
    /// can therefore offer firmware, diagnosis and time setting without the full query set.
    /// </summary>
    public interface ISimpleDevice : IDisposable
    {
        Task<FirmwareInformation> QueryFirmwareInformation(System.Threading.CancellationToken? token = null);
        Task<LibraryInterface.ETC.Diagnosis.DiagnosisData> QueryDiagnosisInformation(System.Threading.CancellationToken? token = null);

        /// <summary>
        /// Takes no time argument, so the time that is sent is chosen by the implementation. The
        /// bool carries the outcome.
        /// </summary>
        Task<bool> SetCurrentTime(System.Threading.CancellationToken? token = null);
    }


    /// <summary>
    /// 装置です。
    /// </summary>
    /// <summary>
    /// Devices.
    /// </summary>
    public interface IDevice : IDisposable
    {
        /// <summary>
        /// デバイス情報を取得します。
        /// </summary>
        /// <summary>
        /// Acquire device information.
        /// </summary>
        DeviceInformation DeviceInformation { get; }

        Task<StatusInformation> QueryStatus(System.Threading.CancellationToken? token = null);

        Task<FirmwareInformation> QueryFirmwareInformation(System.Threading.CancellationToken? token = null);

        Task<List<ScanCountInformation>> QueryScanCount(System.Threading.CancellationToken? token = null);

        Task<Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB.FaxMemoryInformation> QueryFaxMemoryInformation(System.Threading.CancellationToken? token = null);

        Task<Query2.Communication.Command.MIBCommand.SecureFunctionLockMIB.SecureFucntionLockInformation> QuerySecureFunctionLockInformation(System.Threading.CancellationToken? token = null);

        Task<SubscInformation> QuerySubscInfo(System.Threading.CancellationToken? token = null);

        /// <summary>
        /// Returns a plain string rather than a typed object, as do the history, count, coverage,
        /// care, maintenance, paper, media and localization queries. The format of these strings is
        /// up to the implementation.
        /// </summary>
        Task<string> QueryMachineInfo(System.Threading.CancellationToken? token = null);

        Task<string> QueryErrorHistory(System.Threading.CancellationToken? token = null);
        /// <summary>
        /// The description and page count each take a uint index, so one history entry is read per
        /// call.
        /// </summary>
        Task<string> QueryErrorHistoryDescription(uint pIndex, System.Threading.CancellationToken? token = null);
        Task<uint> QueryErrorHistoryPageCount(uint pIndex, System.Threading.CancellationToken? token = null);

        Task<string> QueryPageCountInfo(System.Threading.CancellationToken? token = null);
        Task<string> QueryReplaceCountInfo(System.Threading.CancellationToken? token = null);
        Task<string> QueryJamsCountInfo(System.Threading.CancellationToken? token = null);
        Task<string> QueryCoverageInfo(System.Threading.CancellationToken? token = null);
        Task<string> QueryNextCareInfo(System.Threading.CancellationToken? token = null);
        Task<string> QueryMaintenceInfo(System.Threading.CancellationToken? token = null);
        Task<string> QueryPaperType(System.Threading.CancellationToken? token = null);
        /// <summary>
        /// Each Count query takes a uint index and returns a uint. It pairs with the listing query
        /// before it: QueryPaperType, QueryMediaType or QueryPageFuncType.
        /// </summary>
        Task<uint> QueryPaperTypeCount(uint pIndex, System.Threading.CancellationToken? token = null);
        Task<string> QueryMediaType(System.Threading.CancellationToken? token = null);
        Task<uint> QueryMediaTypeCount(uint pIndex, System.Threading.CancellationToken? token = null);
        Task<uint> QueryPageFuncType(uint pIndex, System.Threading.CancellationToken? token = null);
        Task<uint> QueryPageFuncCount(uint pIndex, System.Threading.CancellationToken? token = null);

        Task<uint> QuerySpecifiedScanCount(uint pIndex, System.Threading.CancellationToken? token = null);
        Task<uint> QueryTotalPageCount(System.Threading.CancellationToken? token = null);
        /// <summary>
        /// Takes an array of QueryParam values and returns only a bool. Its token parameter is
        /// named pToken, unlike every other member, which matters to callers that pass it by name.
        /// </summary>
        Task<bool> QueryCacheParams(Query2.LibraryInterface.QueryParam[] pQueryParam, System.Threading.CancellationToken? pToken = null);
        Task<string> QueryLocalizationCountry(System.Threading.CancellationToken? token = null);

        /// <summary>
        /// Exposes QueryParam values as a property, so reading it needs no await or token.
        /// </summary>
        IEnumerable<Query2.LibraryInterface.QueryParam> QueryCapabilities { get; }
    }
}
