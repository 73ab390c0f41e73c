using Norvirex.AppDevKit.Query2.Device;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo;
using Norvirex.AppDevKit.Query2.Device.ScanCountInfo;
using BRHttpCom4Win;
using CBrMIBviaPhoenixForLib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norvirex.AppDevKit.Query2.LibraryInterface
{
    /// <summary>
    /// Narrow counterpart of IDevice's firmware, diagnosis and clock queries for callers that need
    /// no full device.
    /// </summary>
    public interface ISimpleQueryService : IDisposable
    {
        /// <summary>
        /// 製品ファームウェア情報を取得するために情報取得処理を非同期で行います。
        /// </summary> 
        /// <summary>
        /// Acquire firmware information asynchronously.
        /// </summary>
        /// <param name="token">Cancellation token</param>
        /// <returns>Firmware information of the product</returns>
        Task<FirmwareInformation> QueryFirmwareInformation(System.Threading.CancellationToken? token = null);

        Task<LibraryInterface.ETC.Diagnosis.DiagnosisData> QueryDiagnosisInformation(System.Threading.CancellationToken? token = null);

        Task<bool> SetCurrentTime(System.Threading.CancellationToken? token = null);
    }

    /// <summary>
    /// 修正版QueryServiceクラスで定義するメソッドです。
    /// </summary>
    public interface IQueryServiceEx : IDisposable
    {
        /// <summary>
        /// 指定したQueryParam に対応する情報取得処理を非同期で行います。
        /// </summary> 
        /// <param name="pQueryParam">取得できる情報を指定します。</param>
        /// <returns>QueryServiceExResult</returns>
        /// <param name="pParameter">プログレスイベント用パラメータ<br/>
        /// マシン情報を取得する場合、CancelData クラスを定義し、以下のメンバー
        /// を含む各マシン情報を返却することにより、取得処理をキャンセルします。
        /// IsConnectFlag (bool) 活動モードフラグ(true:起動中、false:起動していない。)<br/>
        /// IsClearFlag : (bool)デフォルト値false (true: マシン情報取得を"クリア"として扱う。)
        /// </param>
        Task<QueryServiceExResult<string>> QueryDeviceInformationXmlAsync(QueryParam target, System.Threading.CancellationToken? token = null,object pParameter = null);

        /// <summary>
        /// Supported query parameters
        /// </summary>
        List<QueryParam> SupportParams { get;}

        /// <summary>
        /// Describes which queries the service can perform, alongside the SupportParams list.
        /// </summary>
        QueryCapabilities GetQueryCapabilities();
    }
}
