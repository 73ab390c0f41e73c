/*
 * Queries a USB-connected device for status, firmware, counters, machine and supply data by asking
 * an HTTP-over-USB bridge for a local URL built from the device's vendor and product IDs, then
 * fetching lists of MIB objects through MibViaHttpClient.GetMibsAsync. Every call that reaches the
 * device resolves the URL again, checks cancellation once, sends one or more MIB requests, and
 * matches reply entries to requested objects by equality; GetSupplyInfoViaHttp and
 * QueryFirmwareInformation instead read values by reply position. QueryCacheParams can fetch many
 * objects in one request and store them in lstQueryCache, which the single-item queries read
 * before going to the device. Text arrives as hex strings and is decoded as UTF-8 or with a device
 * charset that QueryCharacterSet resolves once and keeps in objLastDeviceCharset, and the supply
 * order in _orderList is likewise filled once and reused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Common;
using Norvirex.AppDevKit.Query2.BRDevKitQueryCommonDataLib.CommonData;
using Norvirex.AppDevKit.Query2.Communication.ASXML;
using Norvirex.AppDevKit.Query2.Communication.Command.Common.Message;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.DeviceInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.ErrorHistoryMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FaxMemoryInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.FirmwareInformationMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.NetworkSettingMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.PaperMediaTypeMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.PrinterStatusMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.ScanCountMIB;
using Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.SecureFunctionLockMIB;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.BrInfoMaintenance;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.Firmversion;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.FunctionCapability;
using Norvirex.AppDevKit.Query2.Communication.Common.Parser.SupplyMethod;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.MIB;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.MIB.BrOIDs;
using Rendatix.AppDevKit.Query2.Communication.USB.HttpOverUSB;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.FirmwareInfo;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.Supply;
using Norvirex.AppDevKit.Query2.Device.DeviceInfo.SubscInfo;
using Norvirex.AppDevKit.Query2.Device.PrinterStatusInformationInfo;
using Norvirex.AppDevKit.Query2.Device.ScanCountInfo;
using Norvirex.AppDevKit.Query2.Device.StatusInfo;
using Norvirex.AppDevKit.Query2.LibraryInterface;
using Norvirex.AppDevKit.Query2.StatusMessageResourceLib.StatusMessage;
using Norvirex.Common.DeviceControl;
using static Norvirex.Common.DeviceControl.BrOID;
using Norvirex.Common.Util;
using static Norvirex.Common.Util.RENTANIXLogger;

namespace Norvirex.AppDevKit.Query2.Device.USB
{
    /// <summary>
    /// HTTP Over USB
    /// </summary>
    internal class HttpOverUSBDevice : IDevice, IDisposable
    {
        //DeviceInformation use.
        private Norvirex.AppDevKit.Common.DeviceInfo deviceInfo;
        /// <summary>
        /// Used only to pick the language of the offline message that QueryStatus returns when the
        /// bridge cannot reach the device.
        /// </summary>
        private System.Globalization.CultureInfo culture;
        /// <summary>
        /// Supply entries in the order given by the device's colorant objects. GetSupplyInfoViaHttp
        /// fills it on its first full read and afterwards stops requesting the cartridge and
        /// colorant objects, so it lasts for the whole instance; if that read yields no colorant
        /// the list stays empty and the next status query requests them again.
        /// </summary>
        private readonly System.Collections.Generic.List<SuppliesBaseInformation> _orderList;
        private CancellationToken? token;

        /// <summary>
        /// Returns null for a null or empty array, otherwise the values joined with commas. A null
        /// element still adds its field because null plus "," is ","; for example {"a", null, "c"}
        /// builds "a,,c," and cutting the last character gives "a,,c", so a missing reply value
        /// keeps its field position.
        /// </summary>
        internal static string JoinValues(string[] pValue)
        {
            if (null == pValue || 0 == pValue.Length)
            {
                return null;
            }
            string a = string.Empty;
            foreach (string s in pValue)
            {
                a += s + ",";
            }
            a = a.Substring(0, a.Length - 1);
            return a;
        }

        private static HttpClient client = new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false,
            Credentials = new NetworkCredential("Public", "0000"),
        });

        /// <summary>
        /// Results of the last successful QueryCacheParams call, keyed by query parameter: strings,
        /// string arrays for indexed parameters, or a scan count list. Null until that call, then
        /// replaced as a whole on each success, so a parameter not requested in the latest call has
        /// a null value and its query method goes to the device.
        /// </summary>
        private List<(QueryParam, object)> lstQueryCache = null;
        /// <summary>
        /// Device charset shared by QueryCharacterSet and QueryCacheParams. Once set from a device
        /// reply it is never cleared, so every later decode in this instance uses the same charset
        /// without another lookup.
        /// </summary>
        private DeviceCharset? objLastDeviceCharset = null;

        /// <summary>
        /// Keeps the connection data whose VendorID and ProductID every query uses to get the
        /// bridge URL, and builds a DeviceInformation holding only the device type, which
        /// QueryStatus later uses to adjust status messages.
        /// </summary>
        public HttpOverUSBDevice(Norvirex.AppDevKit.Common.DeviceInfo deviceInfo, System.Globalization.CultureInfo culture, System.Nullable<CancellationToken> token)
        {
            this.deviceInfo = deviceInfo;
            this.culture = culture;
            this.token = token;
            _orderList = new List<SuppliesBaseInformation>();
            DeviceInformation = DeviceInfo.DeviceInformation.CreateDeviceTypeOnlyDeviceInformation(this.deviceInfo);
        }

        #region IDevice members
        public DeviceInfo.DeviceInformation DeviceInformation { get; }

        /// <summary>
        /// Builds the status from one request for six status objects and, through
        /// GetSupplyInfoViaHttp, one for maintenance and supply objects, plus up to two charset
        /// requests the first time. Not found, busy and device error from the bridge, and any
        /// non-OK HTTP reply, give an offline status instead of an exception; any other bridge
        /// result except no errors throws HttpOverUSBBridgeException.
        /// </summary>
        public async Task<StatusInformation> QueryStatus(CancellationToken? token = null)
        {
            var objMIBStatusCode = new OID_DeviceStatusCode().Mib;
            var objMIBStatusType = new OID_DeviceStatusType().Mib;
            var objMIBAlertStatusDescription = new OID_BrInfoAlertStatusDescription().Mib;
            var objMIBMessageDescription = new OID_PrtAlertDescription().Mib;
            var objMIBSupplyType = new OID_BrInfoSupplyType().Mib;

            var objMIBSolutionStatus = new OID_SolutionStatus().Mib;

            // Built from the instance culture with DeviceType.Undefined before any communication,
            // so each offline return below can use the same text.
            string strOfflineMessage = new LocalStatusMessage(DeviceType.Undefined, this.culture).GetMessage(StatusInformation.OFFLINE_StatusCode);

            var result = HttpOverUsbUtils.GetDeviceUrlViaHttpOverUsbBridge(deviceInfo.ConnectionInfo.VendorID, deviceInfo.ConnectionInfo.ProductID);
            var bridgeResultCode = result.Item1;
            string url = result.Item2;

            switch (bridgeResultCode)
            {
                case HttpToUsbBridgeClient.BridgeClient.ResultCode.NoErrors:
                    break;
                case HttpToUsbBridgeClient.BridgeClient.ResultCode.NotFoundDevice:
                case HttpToUsbBridgeClient.BridgeClient.ResultCode.DeviceBusy:
                case HttpToUsbBridgeClient.BridgeClient.ResultCode.DeviceError:
                    return StatusInformation.CreateOfflineStatus(strOfflineMessage);
                default:
                    throw new HttpOverUSBBridgeException(
                        string.Format("bridge can connect to device [{0}]", bridgeResultCode)
                        );
            }

            List<(BrMIB, string)> statusResult;
            {
                List<BrMIB> mibList = new List<BrMIB>
                {
                    objMIBStatusCode, objMIBStatusType, objMIBAlertStatusDescription, objMIBMessageDescription,
                    objMIBSupplyType, objMIBSolutionStatus
                };

                // Cancellation is checked only here; GetMibsAsync does not receive the token, so a
                // request already sent runs to its end.
                token?.ThrowIfCancellationRequested();

                var response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
                IEnumerable<(BrMIB, string)> responseBody = response.Item1;

                if (response.Item2 != HttpStatusCode.OK)
                {
                    return StatusInformation.CreateOfflineStatus(strOfflineMessage);
                }

                statusResult = responseBody.ToList();
            }

            // These defaults stand for objects missing from the reply: code 0, NotReady, empty
            // messages, Unknown supply method and a cleared solution flag.
            int statusCode = 0;
            StatusType statusType = StatusType.NotReady;
            string statusMessage = string.Empty;
            string strLongMessage = string.Empty;
            SuppliesMethodType supplyType = SuppliesMethodType.Unknown;
            bool blnSolutionStatusFlag = false;
            foreach (var r in statusResult)
            {
                BrMIB objMIB = r.Item1;
                string strResult = r.Item2;
                if (Equals(objMIBStatusCode, objMIB))
                {
                    // A value that is not an integer leaves statusCode at 0, because TryParse sets
                    // its out value to 0 on failure.
                    int.TryParse(strResult, out statusCode);
                }
                else if (Equals(objMIBStatusType, objMIB))
                {
                    int.TryParse(strResult, out int iStatusType);
                    // Enum.TryParse accepts a member name or numeric text such as "3"; on failure
                    // it sets statusType to default(StatusType), so the NotReady initial value
                    // survives only when the status type object is absent from the reply.
                    Enum.TryParse(strResult, out statusType);
                }
                else if (Equals(objMIBAlertStatusDescription, objMIB))
                {
                    // The alert description is always decoded as UTF-8, without any charset
                    // lookup.
                    statusMessage = ConvertUTF8StringFromHEXString(strResult);
                }
                else if (Equals(objMIBMessageDescription, objMIB))
                {
                    // The long message uses the device charset; the first call may cost two extra
                    // requests, later calls none since QueryCharacterSet caches it, and Unknown
                    // from a failed lookup falls back to UTF-8.
                    var charset = await QueryCharacterSet(url);
                    if (DeviceCharset.Unknown == charset)
                    {
                        charset = DeviceCharset.CHARASET_UTF8;
                    }
                    strLongMessage = ConvertToStringFromHEXString(strResult, charset);

                }
                else if (Equals(objMIBSupplyType, objMIB))
                {
                    // The supply method also decides whether GetSupplyInfoViaHttp sends anything:
                    // Unknown skips the supply request.
                    supplyType = new SuppliesMethodTypeParser().Parse(strResult);
                }
                else if (Equals(objMIBSolutionStatus, objMIB))
                {
                    if (int.TryParse(strResult, out var iSolutionStatus))
                    {
                        // Any non-zero integer, for example 2, sets the flag; zero or text that is
                        // not an integer clears it.
                        blnSolutionStatusFlag = iSolutionStatus != 0;
                    }
                    else
                    {
                        blnSolutionStatusFlag = false; ;
                    }
                }
            }

            // The alert description wins; the long description is used only when the alert text
            // was absent or decoded to an empty string.
            if (statusMessage == string.Empty)
            {
                statusMessage = strLongMessage;
            }

            // Null when the supply method is Unknown or the supply request fails or returns too
            // few entries; StatusInformation is then built with that null list.
            List<ISupplyStatus> lstSupplyStatus = await GetSupplyInfoViaHttp(url, supplyType).ConfigureAwait(false);

            // The new status is passed through UpdateStatusInformationMessageByDeviceType with the
            // device type set in the constructor.
            return new StatusInformation(statusCode, statusMessage, statusType, supplyType, lstSupplyStatus, string.Empty, blnSolutionStatusFlag).UpdateStatusInformationMessageByDeviceType(DeviceInformation.DeviceType);
        }

        /// <summary>
        /// Reads the subscription capability object and wraps its hex value, decoded to bytes, in
        /// SubscInformation. Unlike QueryStatus it tests only the URL, not the bridge result; an
        /// empty URL, a non-OK reply or a reply without the object gives null, and a value that is
        /// not valid hex reaches SubscInformation as a null byte array.
        /// </summary>
        public async Task<SubscInformation> QuerySubscInfo(System.Threading.CancellationToken? token = null)
        {
            var objMIBBrInfoSubscCapability = new OID_BrInfoSubscCapability().Mib;

            var result = HttpOverUsbUtils.GetDeviceUrlViaHttpOverUsbBridge(deviceInfo.ConnectionInfo.VendorID, deviceInfo.ConnectionInfo.ProductID);
            var bridgeResultCode = result.Item1;
            string url = result.Item2;
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            {
                List<BrMIB> mibList = new List<BrMIB>
                {
                    objMIBBrInfoSubscCapability
                };

                token?.ThrowIfCancellationRequested();

                var response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
                IEnumerable<(BrMIB, string)> responseBody = response.Item1;

                if (response.Item2 != HttpStatusCode.OK)
                {
                    return null;
                }

                foreach (var r in responseBody)
                {
                    BrMIB objMIB = r.Item1;
                    string strResult = r.Item2;
                    if (Equals(objMIBBrInfoSubscCapability, objMIB))
                    {
                        return new SubscInformation(ConvertBytesFromHEXString(strResult));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A new list of three parameters is built on every read, so a caller changing it does not
        /// affect later reads.
        /// </summary>
        public IEnumerable<QueryParam> QueryCapabilities
        {
            get
            {
                return new List<QueryParam>()
                {
                    QueryParam.GetStatus,
                    QueryParam.GetFirmwareInfo,
                    QueryParam.GetLocalizationCountry
                };
            }
        }

        /// <summary>
        /// No per-instance resources are held, so there is nothing to release here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Query firmware information.
        /// </summary>
        /// <returns>The firmware information.</returns>
        /// <param name="token">CancellationToken,default value is null.</param>
        public async Task<FirmwareInformation> QueryFirmwareInformation(CancellationToken? token = null)
        {
            // Requests firmware version objects 1 to 32 in one call and hands their values to
            // FirmwareVersionParser; returns null when the URL is empty or the reply is not OK.
            HttpToUsbBridgeClient.BridgeClient.ResultCode bridgeResultCode;
            string url = null;

            {
                // query device URL via HTTP over USB bridge.
                var result = HttpOverUsbUtils.GetDeviceUrlViaHttpOverUsbBridge(deviceInfo.ConnectionInfo.VendorID, deviceInfo.ConnectionInfo.ProductID);
                bridgeResultCode = result.Item1;
                url = result.Item2;

                // Only the URL is tested, so any bridge result that still yields a URL goes ahead;
                // the warning shows vendor and product IDs as four lowercase hex digits, for
                // example 26 becomes 001a.
                if (string.IsNullOrEmpty(url))
                {
                    Norvirex.Common.Util.RENTANIXLogger.Write(LogLevel.Warning, LogEvent.Device, string.Format("Failed to get device URL for HTTP over USB communication. {0},VID:{1},PID:{2}.", bridgeResultCode, this.deviceInfo.ConnectionInfo.VendorID.ToString("x04"), this.deviceInfo.ConnectionInfo.ProductID.ToString("x04")));
                    return null;
                }
            }

            token?.ThrowIfCancellationRequested();
            List<BrMIB> lstBrMIB = new List<BrMIB>();
            // Indexes 1 through 32 inclusive give 32 objects, all sent in a single request.
            for (int i = 1; i <= 32; ++i)
            {
                lstBrMIB.Add(new OID_FirmwareVersionBase(i).Mib);
            }


            var mibsViaHTTPResult = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), lstBrMIB, ',').ConfigureAwait(false);

            var resultMib = mibsViaHTTPResult.Item1;
            var httpResult = mibsViaHTTPResult.Item2;

            if (httpResult != HttpStatusCode.OK)
            {
                Norvirex.Common.Util.RENTANIXLogger.Write(LogLevel.Warning, LogEvent.Device, string.Format("HTTP over USB response error {0}.", httpResult));
                return null;
            }
            // Values are taken in reply order with their MIB identities dropped, so a value's
            // position in the reply is all the parser sees of which index it came from.
            var lstResult = resultMib.Select(t =>
            {
                return t.Item2;
            }).ToList();
            return new FirmwareVersionParser().Parse(lstResult);
        }

        /// <summary>
        /// Query scan count.
        /// </summary>
        /// <returns>The scan count.</returns>
        /// <param name="token">CancellationToken,default value is null.</param>
        public async Task<List<ScanCountInformation>> QueryScanCount(CancellationToken? token = null)
        {
            // Uses the list cached by QueryCacheParams when there is one; a cached empty list is
            // returned as well, because only null sends the query to the device.
            var lstResult = QueryDataInTupleCollection<List<ScanCountInformation>, QueryParam>(lstQueryCache, QueryParam.GetScanCount, default(uint?));
            if (null != lstResult)
            {
                return lstResult;
            }

            // Counters 1 to 4; their position in this list sets the scan source type below.
            List<BrMIB> lstMibList = new List<BrMIB>();
            lstMibList.Add(new OID_BrScanCountCounter(1).Mib);
            lstMibList.Add(new OID_BrScanCountCounter(2).Mib);
            lstMibList.Add(new OID_BrScanCountCounter(3).Mib);
            lstMibList.Add(new OID_BrScanCountCounter(4).Mib);

            var lstSerializedDataList = await QuerySerializedDataList(lstMibList, token);
            if (null == lstSerializedDataList)
            {
                Trace.WriteLine("SerializedDataList not loaded.");
                return null;
            }
            List<ScanCountInformation> lstScanCount = new List<ScanCountInformation>();
            // The scan source type is the position in the result list plus 1.
            // QuerySerializedDataList keeps a null entry for an object missing from the reply, so
            // a missing counter is skipped and later counters keep their source type.
            for (int i = 0; i < lstSerializedDataList.Count; ++i)
            {
                if (!int.TryParse(lstSerializedDataList[i], out var iScanCount))
                {
                    Trace.WriteLine(string.Format("Data type isn't int.Data{0},id:{1}", lstSerializedDataList[i], i));
                    continue;
                }
                // For example, with counter 2 missing, the values at positions 0, 2 and 3 give
                // source types 1, 3 and 4.
                lstScanCount.Add(new ScanCountInformation((ScanSourceType)(i + 1), iScanCount));
            }

            return lstScanCount;
        }

        public async Task<string> QueryErrorHistoryDescription(uint pIndex, CancellationToken? token = null)
        {
            // The cache holds a ten-element array for indexes 1 to 10, so pIndex 1 reads element
            // 0; when the cache has this entry, pIndex must be 1 to 10 because ElementAt throws
            // for any other position. A null element or missing entry falls through to a
            // single-object device query whose hex text is decoded with the device charset.
            var strResult = QueryDataInTupleCollection<string, QueryParam>(lstQueryCache, QueryParam.GetErrorHistoryDescription, pIndex - 1);
            if (null != strResult)
            {
                return strResult;
            }
            return await QueryGeneralType(QueryParam.GetErrorHistoryDescription, token, pIndex, true);
        }

        /// <summary>
        /// Same cache-then-device lookup as the description, but the raw value is parsed as an
        /// unsigned integer; a missing, empty or non-numeric value returns 0, which looks the same
        /// as a real count of zero.
        /// </summary>
        public async Task<uint> QueryErrorHistoryPageCount(uint pIndex, CancellationToken? token = null)
        {
            var strResult = QueryDataInTupleCollection<string, QueryParam>(lstQueryCache, QueryParam.GetErrorHistoryPageCount, pIndex - 1);
            if (null == strResult)
            {
                strResult = await QueryGeneralType(QueryParam.GetErrorHistoryPageCount, token, pIndex);
            }
            uint iResult = 0;
            if (!uint.TryParse(strResult, out iResult))
            {
                Trace.WriteLine("Data type is inot uint.Data" + strResult);
                return 0;
            }
            return iResult;
        }

        /// <summary>
        /// Query machine information.
        /// </summary>
        /// <returns>The machine information</returns>
        /// <param name="token">CancellationToken,default value is null.</param>
        public async Task<string> QueryMachineInfo(CancellationToken? token = null)
        {
            // A cached value holds the same seven comma-separated fields that QueryCacheParams
            // joined with JoinValues, with the same six fields hex-decoded, so it matches the
            // format built below.
            var strResult = QueryDataInTupleCollection<string, QueryParam>(lstQueryCache, QueryParam.GetMachineInfo, default(uint?));
            if (null != strResult)
            {
                return strResult;
            }

            BrMIB objMIBMachineNodeName = new OID_NodeName().Mib;
            BrMIB objMIBLocation = new OID_Location().Mib;
            BrMIB objMIBContact = new OID_Contact().Mib;

            BrMIB objMIBSerialNumber = new OID_SerialNumber().Mib;
            BrMIB objMIBMainFirmwareVersion = new OID_MainFirmwareVersion().Mib;
            BrMIB objMIBSubFirmwareVersion = new OID_FirmwareRomSubVersion().Mib;
            BrMIB objMIBMemorySize = new OID_MemorySize().Mib;


            var result = HttpOverUsbUtils.GetDeviceUrlViaHttpOverUsbBridge(deviceInfo.ConnectionInfo.VendorID, deviceInfo.ConnectionInfo.ProductID);
            var bridgeResultCode = result.Item1;
            string url = result.Item2;
            if (string.IsNullOrEmpty(url))
            {
                Trace.WriteLine(string.Format("Failed to get device URL for HTTP over USB communication. {0},VID:{1},PID:{2}.", bridgeResultCode, this.deviceInfo.ConnectionInfo.VendorID.ToString("x04"), this.deviceInfo.ConnectionInfo.ProductID.ToString("x04")));
                return null;
            }

            List<BrMIB> mibList = new List<BrMIB>
            {
                objMIBMachineNodeName,
                objMIBLocation,
                objMIBContact,
                objMIBSerialNumber,
                objMIBMainFirmwareVersion,
                objMIBSubFirmwareVersion,
                objMIBMemorySize
            };

            token?.ThrowIfCancellationRequested();

            var response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
            IEnumerable<(BrMIB, string)> statusResult = response.Item1;
            if (response.Item2 != HttpStatusCode.OK)
            {
                Trace.WriteLine(string.Format("HTTP over USB response error {0}.", response.Item2));
                return null;
            }

            // The charset is resolved only after the main reply succeeded, so a failed request
            // costs no charset requests; Unknown falls back to UTF-8.
            var charset = await QueryCharacterSet(url);
            if (DeviceCharset.Unknown == charset)
            {
                charset = DeviceCharset.CHARASET_UTF8;
            }

            string strNodeName = string.Empty;
            string strLocation = string.Empty;
            string strContact = string.Empty;
            string strSerialNumber = string.Empty;
            string strMainFirmwareVersion = string.Empty;
            string strRomSubVersion = string.Empty;
            string strMemorySize = string.Empty;
            // Each reply entry is matched by equality to one of the seven objects; entries
            // matching none are ignored and objects with no entry keep an empty field.
            foreach (var r in statusResult)
            {
                BrMIB objMIB = r.Item1;
                string strResult = r.Item2;
                if (Equals(objMIBMachineNodeName, objMIB))
                {
                    strNodeName = ConvertToStringFromHEXString(strResult, charset);
                    continue;
                }
                if (Equals(objMIBLocation, objMIB))
                {
                    strLocation = ConvertToStringFromHEXString(strResult, charset);
                    continue;
                }
                if (Equals(objMIBContact, objMIB))
                {
                    strContact = ConvertToStringFromHEXString(strResult, charset);
                    continue;
                }
                if (Equals(objMIBSerialNumber, objMIB))
                {
                    strSerialNumber = ConvertToStringFromHEXString(strResult, charset);
                    continue;
                }
                if (Equals(objMIBMainFirmwareVersion, objMIB))
                {
                    strMainFirmwareVersion = ConvertToStringFromHEXString(strResult, charset);
                    continue;
                }
                if (Equals(objMIBSubFirmwareVersion, objMIB))
                {
                    strRomSubVersion = ConvertToStringFromHEXString(strResult, charset);
                    continue;
                }
                if (Equals(objMIBMemorySize, objMIB))
                {
                    // Memory size is used as received, without hex decoding.
                    strMemorySize = strResult;
                }
            }
            // Fields are joined in fixed order; if only the node name "A" came back the result is
            // "A,,,,,,". Commas inside decoded text are not escaped, so they add fields.
            return string.Format("{0},{1},{2},{3},{4},{5},{6}", strNodeName, strLocation, strContact, strSerialNumber, strMainFirmwareVersion, strRomSubVersion, strMemorySize);
        }

        /// <summary>
        /// Reads one MIB object chosen by pQueryParam and returns its raw value, or its text
        /// decoded with the device charset when pConvertFromHEXString is true. Returns null for an
        /// unsupported parameter, an empty URL or a non-OK reply, and an empty string when the
        /// reply lacks the object.
        /// </summary>
        private async Task<string> QueryGeneralType(QueryParam pQueryParam, CancellationToken? token, uint? pIndex = null, bool pConvertFromHEXString = false)
        {
            // This lookup passes no index, so for indexed parameters it only returns the whole
            // cached entry if that is a string. The cached entries for indexed parameters are
            // string arrays, which give null here so the device is queried; callers with an
            // index check the cache themselves first.
            var strResult = QueryDataInTupleCollection<object, QueryParam>(lstQueryCache, pQueryParam, default(uint?)) as string;
            if (null != strResult)
            {
                return strResult;
            }

            BrMIB objMIB;
            // The last four cases read pIndex.Value, so callers must pass an index for them; a
            // null pIndex throws InvalidOperationException there.
            switch (pQueryParam)
            {
                case QueryParam.GetPageCountInfo:
                    objMIB = new OID_PageCount().Mib;
                    break;
                case QueryParam.GetReplaceCountInfo:
                    objMIB = new OID_ReplaceCount().Mib;
                    break;
                case QueryParam.GetJamsCountInfo:
                    objMIB = new OID_JamsCount().Mib;
                    break;
                case QueryParam.GetCoverageInfo:
                    objMIB = new OID_CoverageInfo().Mib;
                    break;
                case QueryParam.GetNextCareInfo:
                    objMIB = new OID_NextCareInfo().Mib;
                    break;
                case QueryParam.GetMaintenceInfo:
                    objMIB = new OID_BrInfoManintenance().Mib;
                    break;
                case QueryParam.GetPageFuncType:
                    objMIB = new OID_PageFuncInfo(pIndex.Value).Mib;
                    break;
                case QueryParam.GetPageFuncCount:
                    objMIB = new OID_PagesInfo(pIndex.Value).Mib;
                    break;
                case QueryParam.GetErrorHistoryPageCount:
                    objMIB = new OID_ErrorHistoryPage(pIndex.Value).Mib;
                    break;
                case QueryParam.GetErrorHistoryDescription:
                    objMIB = new OID_ErrorHistoryDes(pIndex.Value).Mib;
                    break;
                default:
                    Trace.WriteLine(string.Format("Unsupport QueryParam {0}", pQueryParam));
                    return null;
            }

            {
                var result = HttpOverUsbUtils.GetDeviceUrlViaHttpOverUsbBridge(deviceInfo.ConnectionInfo.VendorID, deviceInfo.ConnectionInfo.ProductID);
                var bridgeResultCode = result.Item1;
                string url = result.Item2;
                if (string.IsNullOrEmpty(url))
                {
                    Trace.WriteLine(string.Format("Failed to get device URL for HTTP over USB communication. {0},VID:{1},PID:{2}.", bridgeResultCode, this.deviceInfo.ConnectionInfo.VendorID.ToString("x04"), this.deviceInfo.ConnectionInfo.ProductID.ToString("x04")));
                    return null;
                }

                List<BrMIB> mibList = new List<BrMIB>
                {
                    objMIB
                };

                token?.ThrowIfCancellationRequested();

                var response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
                IEnumerable<(BrMIB, string)> responseBody = response.Item1;

                if (response.Item2 != HttpStatusCode.OK)
                {
                    Trace.WriteLine(string.Format("HTTP over USB response error {0}.", response.Item2));
                    return null;
                }

                string strRet = string.Empty;
                foreach (var r in responseBody)
                {
                    BrMIB objMIBItem = r.Item1;
                    string strMibValue = r.Item2;
                    if (Equals(objMIB, objMIBItem))
                    {
                        strRet = strMibValue;
                        if (!pConvertFromHEXString)
                        {
                            break;
                        }
                        // The charset is looked up only for the matched object and only when
                        // decoding is asked for, so plain counters cause no extra requests.
                        var charset = await QueryCharacterSet(url);

                        if (DeviceCharset.Unknown == charset)
                        {
                            charset = DeviceCharset.CHARASET_UTF8;
                        }
                        strRet = ConvertToStringFromHEXString(strRet, charset);
                        break;
                    }
                }
                return strRet;
            }

        }

        /// <summary>
        /// These single-object queries pass no index; each returns the string cached by
        /// QueryCacheParams when present, otherwise the raw device value.
        /// </summary>
        public async Task<string> QueryPageCountInfo(CancellationToken? token = null)
        {
            return await QueryGeneralType(QueryParam.GetPageCountInfo, token);
        }

        public async Task<string> QueryReplaceCountInfo(CancellationToken? token = null)
        {
            return await QueryGeneralType(QueryParam.GetReplaceCountInfo, token);
        }

        public async Task<string> QueryJamsCountInfo(CancellationToken? token = null)
        {
            return await QueryGeneralType(QueryParam.GetJamsCountInfo, token);
        }

        public async Task<string> QueryCoverageInfo(CancellationToken? token = null)
        {
            return await QueryGeneralType(QueryParam.GetCoverageInfo, token);
        }

        public async Task<string> QueryNextCareInfo(CancellationToken? token = null)
        {
            return await QueryGeneralType(QueryParam.GetNextCareInfo, token);
        }

        public async Task<string> QueryMaintenceInfo(CancellationToken? token = null)
        {
            // Maintenance data is returned here as the raw hex text, while GetSupplyInfoViaHttp
            // decodes the same object to bytes for the supply parser.
            return await QueryGeneralType(QueryParam.GetMaintenceInfo, token);
        }

        /// <summary>
        /// Returns reply values in the order of pMibList, not reply order; objects absent from the
        /// reply give null entries, so the list has the length of the request. Returns null when the
        /// URL or HTTP request fails.
        /// </summary>
        private async Task<List<string>> QuerySerializedDataList(List<BrMIB> pMibList, CancellationToken? token = null)
        {
            List<BrMIB> lstMibList = pMibList;

            var result = HttpOverUsbUtils.GetDeviceUrlViaHttpOverUsbBridge(deviceInfo.ConnectionInfo.VendorID, deviceInfo.ConnectionInfo.ProductID);
            var bridgeResultCode = result.Item1;
            string url = result.Item2;
            if (string.IsNullOrEmpty(url))
            {
                Trace.WriteLine(string.Format("Failed to get device URL for HTTP over USB communication. {0},VID:{1},PID:{2}.", bridgeResultCode, this.deviceInfo.ConnectionInfo.VendorID.ToString("x04"), this.deviceInfo.ConnectionInfo.ProductID.ToString("x04")));
                return null;
            }

            token?.ThrowIfCancellationRequested();

            var response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), lstMibList, ',').ConfigureAwait(false);
            IEnumerable<(BrMIB, string)> responseBody = response.Item1;

            if (response.Item2 != HttpStatusCode.OK)
            {
                Trace.WriteLine(string.Format("HTTP over USB response error {0}.", response.Item2));
                return null;
            }
            List<string> lstResult = new List<string>();

            // Reply entries are matched by equality, so if the reply held the same object twice
            // only its first value is used.
            foreach (var objMibItem in lstMibList)
            {
                string strFound = null;
                foreach (var r in responseBody)
                {
                    BrMIB objMIB = r.Item1;
                    string strResult = r.Item2;
                    if (Equals(objMibItem, objMIB))
                    {
                        strFound = strResult;
                        break;
                    }
                }
                lstResult.Add(strFound);
            }
            return lstResult;
        }

        /// <summary>
        /// Reads the six paper type or eight media type objects and joins the values present with
        /// commas. Returns the cached string when QueryCacheParams stored one, null for any other
        /// parameter, and an empty string when the request fails.
        /// </summary>
        private async Task<string> QuerySerializedData(QueryParam pQueryParam, CancellationToken? token = null)
        {
            var strResult = QueryDataInTupleCollection<string, QueryParam>(lstQueryCache, pQueryParam, default(uint?));
            if (null != strResult)
            {
                return strResult;
            }

            List<BrMIB> lstMibList = null;
            switch (pQueryParam)
            {
                case QueryParam.GetPaperType:
                    lstMibList = new List<BrMIB>();
                    lstMibList.Add(new OID_PaperType(1).Mib);
                    lstMibList.Add(new OID_PaperType(2).Mib);
                    lstMibList.Add(new OID_PaperType(3).Mib);
                    lstMibList.Add(new OID_PaperType(4).Mib);
                    lstMibList.Add(new OID_PaperType(5).Mib);
                    lstMibList.Add(new OID_PaperType(6).Mib);
                    break;
                case QueryParam.GetMediaType:
                    lstMibList = new List<BrMIB>();
                    lstMibList.Add(new OID_MediaType(1).Mib);
                    lstMibList.Add(new OID_MediaType(2).Mib);
                    lstMibList.Add(new OID_MediaType(3).Mib);
                    lstMibList.Add(new OID_MediaType(4).Mib);
                    lstMibList.Add(new OID_MediaType(5).Mib);
                    lstMibList.Add(new OID_MediaType(6).Mib);
                    lstMibList.Add(new OID_MediaType(7).Mib);
                    lstMibList.Add(new OID_MediaType(8).Mib);
                    break;
                default:
                    Trace.WriteLine(string.Format("Unsupport QueryParam {0}", pQueryParam));
                    return null;
            }

            var lstSerializedDataList = await QuerySerializedDataList(lstMibList, token);

            string strRet = string.Empty;
            if (null == lstSerializedDataList)
            {
                Trace.WriteLine("SerializedData not loaded.");
                return strRet;
            }

            foreach (var s in lstSerializedDataList)
            {
                // Missing objects are left out entirely, so the field count equals the number of
                // values returned; for example values "a", null, "c" give "a,c".
                if (null == s)
                {
                    continue;
                }
                strRet = strRet + s + ",";
            }
            // Strips the trailing comma; an empty strRet is returned as it is.
            if (0 < strRet.Length)
            {
                strRet = strRet.Substring(0, strRet.Length - 1);
            }
            return strRet;
        }

        /// <summary>
        /// Paper type and media type share QuerySerializedData and differ only in the parameter,
        /// which fixes how many objects are read.
        /// </summary>
        public async Task<string> QueryPaperType(CancellationToken? token = null)
        {
            return await QuerySerializedData(QueryParam.GetPaperType, token);
        }

        public async Task<string> QueryMediaType(CancellationToken? token = null)
        {
            return await QuerySerializedData(QueryParam.GetMediaType, token);
        }

        /// <summary>
        /// The cache holds 22 entries for indexes 1 to 22, so pIndex 3 reads element 2, the value
        /// of OID_PageFuncInfo(3); with the cache present an index outside 1 to 22 makes ElementAt
        /// throw. A missing or null entry triggers a single-object device query, and text that is
        /// not an unsigned integer, including a failed query's null, returns 0.
        /// </summary>
        public async Task<uint> QueryPageFuncType(uint pIndex, CancellationToken? token = null)
        {
            var strResult = QueryDataInTupleCollection<string, QueryParam>(lstQueryCache, QueryParam.GetPageFuncType, pIndex - 1);
            if (null == strResult)
            {
                strResult = await QueryGeneralType(QueryParam.GetPageFuncType, token, pIndex);
            }
            uint iResult = 0;
            if (!uint.TryParse(strResult, out iResult))
            {
                Trace.WriteLine("Data type is inot uint.Data" + strResult);
                return 0;
            }
            return iResult;
        }

        /// <summary>
        /// Same lookup as QueryPageFuncType against the page count objects, also held as 22 cached
        /// entries at pIndex minus one.
        /// </summary>
        public async Task<uint> QueryPageFuncCount(uint pIndex, CancellationToken? token = null)
        {
            var strResult = QueryDataInTupleCollection<string, QueryParam>(lstQueryCache, QueryParam.GetPageFuncCount, pIndex - 1);
            if (null == strResult)
            {
                strResult = await QueryGeneralType(QueryParam.GetPageFuncCount, token, pIndex);
            }
            uint iResult = 0;
            if (!uint.TryParse(strResult, out iResult))
            {
                Trace.WriteLine("Data type is inot uint.Data" + strResult);
                return 0;
            }
            return iResult;
        }

        /// <summary>
        /// Query Cache Params.
        /// </summary>
        /// <param name="pQueryParam">Need query params.</param>
        /// <param name="pToken">Task cancel token.</param>
        /// <returns>Whether the cache was loaded.</returns>
        public async Task<bool> QueryCacheParams(QueryParam[] pQueryParam,
            CancellationToken? pToken = null)
        {
            // Builds one request from the current-localization object followed by the objects of
            // each requested parameter, sends it, settles the charset, then sorts every reply
            // value into per-parameter results and replaces lstQueryCache. Parameters without a
            // case add nothing. Returns false, leaving the previous cache in place, when the URL
            // is empty or the main reply is not OK.
            var objMIBCurrentLocalization = new OID_PrtGeneralCurrentLocalization().Mib;

            // Each parameter has an array of requested objects and, where needed, a result array
            // at the same positions; both stay null for parameters not requested, which later
            // makes their cache entries null.
            string[] machineInfoStrResult = null;
            BrMIB[] objMachineInfoMIB = null;

            BrMIB objMIBMachinePageCount = null;

            BrMIB objMIBMachineReplaceCount = null;

            BrMIB objMIBMachineJamsCount = null;

            BrMIB objMIBMachineCoverageInfo = null;

            BrMIB objMIBMachineNextCareInfo = null;

            BrMIB objMIBMachineMaintenceInfo = null;

            string[] paperTypeStrResult = null;
            BrMIB[] objPaperTypeMIB = null;

            string[] mediaTypeStrResult = null;
            BrMIB[] objMediaTypeMIB = null;

            BrMIB[] objSupplyStatusMib = null;

            string[] functionTypeStrResult = null;
            BrMIB[] objMIBQPageFuncType = null;

            string[] functionStrResult = null;
            BrMIB[] objMIBQPageFunc = null;

            string[] errorHistoryDesStrResult = null;
            // Per-position decode flags for the error history descriptions; filled with true
            // below, so every description is hex-decoded like in QueryErrorHistoryDescription.
            bool[] errorHistoryDesInternal = null;
            BrMIB[] objMIBErrorHistoryDes = null;

            string[] errorHistoryPageStrResult = null;
            BrMIB[] objMIBErrorHistoryPage = null;

            {
                var result = HttpOverUsbUtils.GetDeviceUrlViaHttpOverUsbBridge(deviceInfo.ConnectionInfo.VendorID, deviceInfo.ConnectionInfo.ProductID);
                var bridgeResultCode = result.Item1;
                string url = result.Item2;
                if (string.IsNullOrEmpty(url))
                {
                    Trace.WriteLine(string.Format("Failed to get device URL for HTTP over USB communication. {0},VID:{1},PID:{2}.", bridgeResultCode, this.deviceInfo.ConnectionInfo.VendorID.ToString("x04"), this.deviceInfo.ConnectionInfo.ProductID.ToString("x04")));
                    return false;
                }


                // The localization object is always first so that, when no charset is cached, the
                // same reply gives the localization index without a separate request.
                List<BrMIB> mibList = new List<BrMIB>
                {
                    objMIBCurrentLocalization
                };

                // A parameter repeated in pQueryParam rebuilds its array and appends its objects
                // again, so the request carries them twice.
                foreach (var pParams in pQueryParam)
                {
                    switch (pParams)
                    {
                        case QueryParam.GetMachineInfo:
                            objMachineInfoMIB = new BrMIB[]
                                {
                                    new OID_NodeName().Mib,
                                    new OID_Location().Mib,
                                    new OID_Contact().Mib,
                                    new OID_SerialNumber().Mib,
                                    new OID_MainFirmwareVersion().Mib,
                                    new OID_FirmwareRomSubVersion().Mib,
                                    new OID_MemorySize().Mib
                                };
                            mibList.AddRange(objMachineInfoMIB);
                            break;
                        case QueryParam.GetPageCountInfo:

                            objMIBMachinePageCount = new OID_PageCount().Mib;
                            mibList.Add(objMIBMachinePageCount);
                            break;
                        case QueryParam.GetReplaceCountInfo:

                            objMIBMachineReplaceCount = new OID_ReplaceCount().Mib;
                            mibList.Add(objMIBMachineReplaceCount);
                            break;
                        case QueryParam.GetJamsCountInfo:

                            objMIBMachineJamsCount = new OID_JamsCount().Mib;
                            mibList.Add(objMIBMachineJamsCount);
                            break;
                        case QueryParam.GetCoverageInfo:

                            objMIBMachineCoverageInfo = new OID_CoverageInfo().Mib;
                            mibList.Add(objMIBMachineCoverageInfo);
                            break;
                        case QueryParam.GetNextCareInfo:
                            objMIBMachineNextCareInfo = new OID_NextCareInfo().Mib;
                            mibList.Add(objMIBMachineNextCareInfo);
                            break;
                        case QueryParam.GetMaintenceInfo:
                            objMIBMachineMaintenceInfo = new OID_BrInfoManintenance().Mib;
                            mibList.Add(objMIBMachineMaintenceInfo);
                            break;
                        case QueryParam.GetPaperType:
                            objPaperTypeMIB = new BrMIB[]
                            {
                                new OID_PaperType(1).Mib,
                                new OID_PaperType(2).Mib,
                                new OID_PaperType(3).Mib,
                                new OID_PaperType(4).Mib,
                                new OID_PaperType(5).Mib,
                                new OID_PaperType(6).Mib
                            };
                            mibList.AddRange(objPaperTypeMIB);
                            break;
                        case QueryParam.GetMediaType:
                            objMediaTypeMIB = new BrMIB[]
                            {
                                new OID_MediaType(1).Mib,
                                new OID_MediaType(2).Mib,
                                new OID_MediaType(3).Mib,
                                new OID_MediaType(4).Mib,
                                new OID_MediaType(5).Mib,
                                new OID_MediaType(6).Mib,
                                new OID_MediaType(7).Mib,
                                new OID_MediaType(8).Mib
                            };
                            mibList.AddRange(objMediaTypeMIB);
                            break;
                        case QueryParam.GetScanCount:
                            objSupplyStatusMib = new BrMIB[]
                            {
                                new OID_BrScanCountCounter(1).Mib,
                                new OID_BrScanCountCounter(2).Mib,
                                new OID_BrScanCountCounter(3).Mib,
                                new OID_BrScanCountCounter(4).Mib
                            };
                            mibList.AddRange(objSupplyStatusMib);
                            break;
                        case QueryParam.GetPageFuncType:
                            // 22 page function type objects for indexes 1 to 22; array position i
                            // holds index i+1, which is why the query methods read element pIndex
                            // minus one.
                            objMIBQPageFuncType = new BrMIB[22];
                            for (uint i = 0; i < objMIBQPageFuncType.Count(); ++i)
                            {
                                objMIBQPageFuncType[i] = new OID_PageFuncInfo(i + 1).Mib;
                            }
                            mibList.AddRange(objMIBQPageFuncType);
                            break;
                        case QueryParam.GetPageFuncCount:
                            objMIBQPageFunc = new BrMIB[22];
                            for (uint i = 0; i < objMIBQPageFunc.Count(); ++i)
                            {
                                objMIBQPageFunc[i] = new OID_PagesInfo(i + 1).Mib;
                            }
                            mibList.AddRange(objMIBQPageFunc);
                            break;
                        case QueryParam.GetErrorHistoryDescription:
                            // Ten objects each for error history descriptions and page counts,
                            // again stored at index minus one.
                            objMIBErrorHistoryDes = new BrMIB[10];
                            for (uint i = 0; i < objMIBErrorHistoryDes.Count(); ++i)
                            {
                                objMIBErrorHistoryDes[i] = new OID_ErrorHistoryDes(i + 1).Mib;
                            }
                            mibList.AddRange(objMIBErrorHistoryDes);
                            break;
                        case QueryParam.GetErrorHistoryPageCount:
                            objMIBErrorHistoryPage = new BrMIB[10];
                            for (uint i = 0; i < objMIBErrorHistoryPage.Count(); ++i)
                            {
                                objMIBErrorHistoryPage[i] = new OID_ErrorHistoryPage(i + 1).Mib;
                            }
                            mibList.AddRange(objMIBErrorHistoryPage);
                            break;
                        default:
                            break;
                    }
                }
                // Checked only once, before the main request; the charset request below does not
                // check again.
                pToken?.ThrowIfCancellationRequested();

                var response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
                var responseBody = response.Item1;

                if (response.Item2 != HttpStatusCode.OK)
                {
                    Trace.WriteLine(string.Format("HTTP over USB response error {0}.", response.Item2));
                    return false;
                }

                // A cached charset skips the lookup; otherwise the localization value from this
                // reply selects the character set object, fetched with one more request. The
                // charset is cached only if that value parses, and any failure leaves Unknown,
                // which becomes UTF-8 for this call only.
                DeviceCharset deviceCharset = DeviceCharset.Unknown;
                if (null != objLastDeviceCharset)
                {
                    deviceCharset = objLastDeviceCharset.Value;
                }
                else
                {
                    var objMIBDeviceCharset = responseBody.FirstOrDefault((r) =>
                    {
                        return r.Item1.Equals(objMIBCurrentLocalization);
                    });
                    // FirstOrDefault over tuples gives a default tuple with a null Item1 when the
                    // localization object is absent, so Item1 is tested rather than the tuple
                    // itself.
                    if (!object.Equals(objMIBDeviceCharset.Item1, null) && int.TryParse(objMIBDeviceCharset.Item2, out var iCurrentLocalization))
                    {
                        var objCharacterSetMib = new OID_PrtLocalizationCharacterSet(iCurrentLocalization).Mib;

                        mibList = new List<BrMIB>
                        {
                            objCharacterSetMib
                        };

                        var charsetResponse = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
                        if (charsetResponse.Item2 == HttpStatusCode.OK)
                        {
                            if (int.TryParse(charsetResponse.Item1.First(r => { return r.Item1.Equals(objCharacterSetMib); }).Item2, out var iCharSetResult))
                            {
                                deviceCharset = DeviceCharsetHelper.Change(iCharSetResult);
                                objLastDeviceCharset = deviceCharset;
                            }
                        }
                    }
                }
                if (DeviceCharset.Unknown == deviceCharset)
                {
                    deviceCharset = DeviceCharset.CHARASET_UTF8;
                }

                // Reads deviceCharset when called, which is after the charset is final; values
                // flagged as hex are decoded and the rest pass through.
                string ConvertValue(string pOrigValue, bool pConvertFromHEXString)
                {
                    if (!pConvertFromHEXString)
                    {
                        return pOrigValue;
                    }
                    return ConvertToStringFromHEXString(pOrigValue, deviceCharset);
                }

                // Writes pValue into pData at the position of the matching object in pMIBQuery and
                // reports whether one matched, so the caller can skip the other groups; a null
                // pIsHex means no position is decoded. For example, a reply for OID_MediaType(5)
                // lands in mediaTypeStrResult[4].
                bool AddMibQueryToResultByIndex(BrMIB pMIB, string pValue, BrMIB[] pMIBQuery, string[] pData, bool[] pIsHex)
                {
                    bool blnFound = false;
                    for (int iIndex = 0; iIndex < pMIBQuery.Length; ++iIndex)
                    {
                        if (Equals(pMIBQuery[iIndex], pMIB))
                        {
                            pData[iIndex] = ConvertValue(pValue, null != pIsHex && pIsHex[iIndex]);
                            blnFound = true;
                            break;
                        }
                    }
                    return blnFound;
                }

                string strMachinePageCountInfo = null;

                string strMachineReplaceCountInfo = null;

                string strMachineJamsCountInfo = null;

                string strMachineCoverageInfo = null;

                string strMachineNextCareInfo = null;

                string strMachineMaintenceInfo = null;

                List<ScanCountInformation> lstScanCountInfo = null;

                errorHistoryDesInternal = null == objMIBErrorHistoryDes ? null : Enumerable.Repeat(true, objMIBErrorHistoryDes.Length).ToArray();

                //Some effect value index is base on 1.
                //It must to subtract 1 when parse.
                foreach (var r in responseBody)
                {
                    var objMIB = r.Item1;
                    var value = r.Item2;
                    // Each reply entry goes to the first group containing its object; result
                    // arrays are created on the first reply entry, so an empty reply leaves them
                    // null and their cache entries null.
                    if (null != objMachineInfoMIB)
                    {
                        // The seven flags follow the order of objMachineInfoMIB: the six text
                        // fields are hex-decoded and memory size, last, stays raw, matching
                        // QueryMachineInfo.
                        bool[] machineInfoIsHex = new bool[] { true, true, true, true, true, true, false };
                        if (null == machineInfoStrResult)
                        {
                            machineInfoStrResult = new string[machineInfoIsHex.Length];
                        }
                        if (AddMibQueryToResultByIndex(objMIB, value, objMachineInfoMIB, machineInfoStrResult, machineInfoIsHex))
                        {
                            continue;
                        }
                    }

                    if (null != objPaperTypeMIB)
                    {
                        if (null == paperTypeStrResult)
                        {
                            paperTypeStrResult = new string[objPaperTypeMIB.Length];
                        }
                        if (AddMibQueryToResultByIndex(objMIB, value, objPaperTypeMIB, paperTypeStrResult, null))
                        {
                            continue;
                        }
                    }

                    if (null != objMediaTypeMIB)
                    {
                        if (null == mediaTypeStrResult)
                        {
                            mediaTypeStrResult = new string[objMediaTypeMIB.Length];
                        }
                        if (AddMibQueryToResultByIndex(objMIB, value, objMediaTypeMIB, mediaTypeStrResult, null))
                        {
                            continue;
                        }
                    }

                    if (null != objSupplyStatusMib)
                    {
                        if (null == lstScanCountInfo)
                        {
                            lstScanCountInfo = new List<ScanCountInformation>();
                        }
                        bool blnResult = false;
                        // Position i in the counter array gives source type i+1; a value that is
                        // not an integer is left out of the list and traced only when non-empty,
                        // but still counts as matched so later groups are not tested.
                        for (int i = 0; i < objSupplyStatusMib.Length; ++i)
                        {
                            if (Equals(objSupplyStatusMib[i], objMIB))
                            {
                                if (false == int.TryParse(value, out var iScanCount))
                                {
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        Trace.WriteLine("Data type isn't int.Data" + value);
                                    }
                                }
                                else
                                {
                                    lstScanCountInfo.Add(new ScanCountInformation((ScanSourceType)(i + 1), iScanCount));
                                }

                                blnResult = true;
                            }
                        }
                        if (blnResult)
                        {
                            continue;
                        }
                    }

                    if (null != objMIBQPageFuncType)
                    {
                        if (null == functionTypeStrResult)
                        {
                            functionTypeStrResult = new string[objMIBQPageFuncType.Length];
                        }
                        if (AddMibQueryToResultByIndex(objMIB, value, objMIBQPageFuncType, functionTypeStrResult, null))
                        {
                            continue;
                        }
                    }

                    if (null != objMIBQPageFunc)
                    {
                        if (null == functionStrResult)
                        {
                            functionStrResult = new string[objMIBQPageFunc.Length];
                        }
                        if (AddMibQueryToResultByIndex(objMIB, value, objMIBQPageFunc, functionStrResult, null))
                        {
                            continue;
                        }
                    }

                    if (null != objMIBErrorHistoryDes)
                    {
                        if (null == errorHistoryDesStrResult)
                        {
                            errorHistoryDesStrResult = new string[objMIBErrorHistoryDes.Length];
                        }
                        if (AddMibQueryToResultByIndex(objMIB, value, objMIBErrorHistoryDes, errorHistoryDesStrResult, errorHistoryDesInternal))
                        {
                            continue;
                        }
                    }

                    if (null != objMIBErrorHistoryPage)
                    {
                        if (null == errorHistoryPageStrResult)
                        {
                            errorHistoryPageStrResult = new string[objMIBErrorHistoryPage.Length];
                        }
                        if (AddMibQueryToResultByIndex(objMIB, value, objMIBErrorHistoryPage, errorHistoryPageStrResult, null))
                        {
                            continue;
                        }
                    }

                    // Remaining single objects are matched last; for one not requested its
                    // variable is null, and Equals(null, objMIB) is false for a non-null reply
                    // object, so nothing is assigned. The localization entry also reaches here and
                    // matches nothing.
                    if ( Equals(objMIBMachinePageCount, objMIB))
                    {
                        strMachinePageCountInfo = value;
                    }
                    else if (Equals(objMIBMachineReplaceCount, objMIB))
                    {
                        strMachineReplaceCountInfo = value;
                    }
                    else if (Equals(objMIBMachineJamsCount, objMIB))
                    {
                        strMachineJamsCountInfo = value;
                    }
                    else if (Equals(objMIBMachineCoverageInfo, objMIB))
                    {
                        strMachineCoverageInfo = value;
                    }
                    else if (Equals(objMIBMachineNextCareInfo, objMIB))
                    {
                        strMachineNextCareInfo = value;
                    }
                    else if (Equals(objMIBMachineMaintenceInfo, objMIB))
                    {
                        strMachineMaintenceInfo = value;
                    }
                }

                // The cache is replaced as a whole: joined strings for machine info, paper and
                // media types, raw strings for single objects, the scan count list, and arrays for
                // the four indexed parameters, which their query methods index with pIndex minus
                // one.
                lstQueryCache = new List<(QueryParam, object)>{
                    (QueryParam.GetMachineInfo , JoinValues(machineInfoStrResult)),
                    (QueryParam.GetPageCountInfo , strMachinePageCountInfo),
                    (QueryParam.GetReplaceCountInfo , strMachineReplaceCountInfo),
                    (QueryParam.GetJamsCountInfo , strMachineJamsCountInfo),
                    (QueryParam.GetCoverageInfo , strMachineCoverageInfo),
                    (QueryParam.GetNextCareInfo , strMachineNextCareInfo),
                    (QueryParam.GetMaintenceInfo , strMachineMaintenceInfo),
                    (QueryParam.GetPaperType , JoinValues(paperTypeStrResult)),
                    (QueryParam.GetMediaType , JoinValues(mediaTypeStrResult)),
                    (QueryParam.GetScanCount , lstScanCountInfo),
                    (QueryParam.GetPageFuncType , functionTypeStrResult),
                    (QueryParam.GetPageFuncCount , functionStrResult),
                    (QueryParam.GetErrorHistoryDescription , errorHistoryDesStrResult),
                    (QueryParam.GetErrorHistoryPageCount , errorHistoryPageStrResult),
                };

                return true;
            }
        }

        /// <summary>
        /// Reads the localization country object and returns its value as received, without hex
        /// decoding or cache lookup; null when the URL is empty, the reply is not OK or the object
        /// is absent. The bridge result code is not checked.
        /// </summary>
        public async Task<string> QueryLocalizationCountry(CancellationToken? token = null)
        {
            var objMIBLocalizationCountry = new OID_PrtLocalizationCountry().Mib;

            var result = HttpOverUsbUtils.GetDeviceUrlViaHttpOverUsbBridge(deviceInfo.ConnectionInfo.VendorID, deviceInfo.ConnectionInfo.ProductID);
            string url = result.Item2;
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            List<BrMIB> mibList = new List<BrMIB>
            {
                objMIBLocalizationCountry
            };

            token?.ThrowIfCancellationRequested();

            var response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
            IEnumerable<(BrMIB, string)> responseBody = response.Item1;

            if (response.Item2 != HttpStatusCode.OK)
            {
                return null;
            }

            foreach (var r in responseBody)
            {
                BrMIB objMIB = r.Item1;
                string strResult = r.Item2;
                if (Equals(objMIBLocalizationCountry, objMIB))
                {
                    return strResult;
                }
            }
            return null;
        }
        #endregion

        #region Private method
        /// <summary>
        /// Finds the first cache entry whose key equals pItemID and returns its value cast to the
        /// requested type, or one element of it when pValueIndex has a value. A null or empty
        /// cache, a missing key (FirstOrDefault then gives a tuple with a null Item2) or a null
        /// value returns default. For example, with GetPageFuncCount mapped to a 22-element string
        /// array, index 4 returns the value of OID_PagesInfo(5).
        /// </summary>
        private TemplateDataType QueryDataInTupleCollection<TemplateDataType, TemplateIDMatch>(IEnumerable<(TemplateIDMatch, object)> pData, TemplateIDMatch pItemID, uint? pValueIndex)
        {
            if (null == pData || 0 == pData.Count())
            {
                return default(TemplateDataType);
            }

            var objItem = pData.FirstOrDefault(pItem =>
            {
                return pItem.Item1.Equals(pItemID);
            });
            if (null == objItem.Item2)
            {
                return default(TemplateDataType);
            }

            if (pValueIndex.HasValue)
            {
                // A value that is not a sequence of the requested type gives default instead of an
                // element; a plain string asked for as strings falls here, since a string is a
                // sequence of characters.
                var lstValue = objItem.Item2 as IEnumerable<TemplateDataType>;
                if (null == lstValue)
                {
                    return default(TemplateDataType);
                }
                return lstValue.ElementAt((int)pValueIndex.Value);
            }
            // Without an index the value is cast directly, so a type mismatch throws
            // InvalidCastException; QueryGeneralType asks for object and applies as string to
            // avoid that.
            return (TemplateDataType)objItem.Item2;
        }

        /// <summary>
        /// Returns the cached charset when set; otherwise sends two requests, first for the current
        /// localization index and then for the character set object at that index, and maps the
        /// number with DeviceCharsetHelper.Change. A non-OK reply to either returns Unknown without
        /// caching, so the next call tries again.
        /// </summary>
        private async Task<DeviceCharset> QueryCharacterSet(string url)
        {
            if (objLastDeviceCharset.HasValue)
            {
                return objLastDeviceCharset.Value;
            }

            var objMIBCurrentLocalization = new OID_PrtGeneralCurrentLocalization().Mib;
            List<BrMIB> mibList = new List<BrMIB>
            {
                objMIBCurrentLocalization
            };

            var response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
            var responseBody = response.Item1;
            if (response.Item2 != HttpStatusCode.OK)
            {
                return DeviceCharset.Unknown;
            }

            // Text that is not an integer leaves the index at 0, which is still used to build the
            // character set object.
            int.TryParse(responseBody.First(r => { return r.Item1.Equals(objMIBCurrentLocalization); }).Item2, out var iCurrentLocalization);

            var objCharacterSetMib = new OID_PrtLocalizationCharacterSet(iCurrentLocalization).Mib;
            mibList = new List<BrMIB>
            {
                objCharacterSetMib
            };

            response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
            responseBody = response.Item1;
            if (response.Item2 != HttpStatusCode.OK)
            {
                return DeviceCharset.Unknown;
            }

            int.TryParse(responseBody.First(r => { return r.Item1.Equals(objCharacterSetMib); }).Item2, out var iCharSetResult);
            // Cached even when the value did not parse and 0 was mapped, so that result is reused
            // from then on.
            objLastDeviceCharset = DeviceCharsetHelper.Change(iCharSetResult);
            return objLastDeviceCharset.Value;
        }

        /// <summary>
        /// True only when the decoded function capability list contains LifePageCountFunction and
        /// the life page count function object reads exactly 1; a non-numeric value reads as 0 and
        /// gives false. Both objects are found by equality in the reply GetSupplyInfoViaHttp gets,
        /// which always requests them.
        /// </summary>
        private bool IsEnableDisplayLifePageCount(IEnumerable<(BrMIB, string)> statusResult)
        {
            var objFuncCapability = statusResult.First(r => { return r.Item1.Equals(new OID_BrFuncCapability().Mib); });
            var arrCapabilities = new DeviceFunctionCapabilitiesParser().Parse(ConvertUTF8StringFromHEXString(objFuncCapability.Item2)).ToArray();
            if (!arrCapabilities.Any(f => f == DeviceFunctionCapability.LifePageCountFunction))
            {
                return false;
            }

            int.TryParse(statusResult.First(r => { return r.Item1.Equals(new OID_BrLifePagecntFunction().Mib); }).Item2, out var iLifePageCount);
            return 1 == iLifePageCount;
        }

        /// <summary>
        /// Requests five maintenance objects and, while _orderList is empty, twelve supply objects,
        /// then reads the reply by position. Returns null for an Unknown supply method, a non-OK
        /// reply or a reply with fewer entries than requested; only a reply with exactly as many
        /// entries as requested is parsed.
        /// </summary>
        private async Task<List<ISupplyStatus>> GetSupplyInfoViaHttp(string url, SuppliesMethodType supplyType)
        {
            if (SuppliesMethodType.Unknown == supplyType)
            {
                return null;
            }

            List<BrMIB> mibList = new List<BrMIB>
            {
                new OID_BrInfoManintenance().Mib,
                new OID_BrInfoManintenance2().Mib,
                new OID_BrFuncCapability().Mib,
                new OID_BrInfoMaintenance3().Mib,
                new OID_BrLifePagecntFunction().Mib
            };
            // Five: the supply objects start at this offset in the reply, with names at positions
            // 5 to 8, colors at 9 to 12 and colorants at 13 to 16.
            int maintenanceInfoNumber = mibList.Count;

            if (null != _orderList && 0 == _orderList.Count)
            {
                // Three groups for indexes 1 to 4, appended in the order names, colors, colorants
                // that the fixed offsets below rely on.
                mibList.AddRange(Enumerable.Range(1, 4).Select(index => new OID_SupplyCartridgeNumber(index).Mib));
                mibList.AddRange(Enumerable.Range(1, 4).Select(index => new OID_SupplyCartridgeColor(index).Mib));
                mibList.AddRange(Enumerable.Range(1, 4).Select(index => new OID_PrtMarkerColorant(index).Mib));
            }

            var response = await MibViaHttpClient.GetMibsAsync(url.Replace("http://", ""), mibList, ',').ConfigureAwait(false);
            var responseBody = response.Item1;
            if (response.Item2 != HttpStatusCode.OK)
            {
                return null;
            }

            // A short reply means some object is missing, and the positions read below would no
            // longer line up with the request.
            if (responseBody?.Count() < mibList?.Count)
            {
                return null;
            }

            var arrResult = responseBody.ToArray();
            if (0 == _orderList.Count)
            {
                List<SuppliesBaseInformation> lstSupplies = new List<SuppliesBaseInformation>();
                // i runs from 5 to 8, and each name is paired with the color four positions later,
                // so the name at position 6 uses the color at 10. Colors 1 to 4 map to black,
                // cyan, magenta and yellow; any other or non-numeric color drops that cartridge.
                for (int i = maintenanceInfoNumber; i - maintenanceInfoNumber < 4; ++i)
                {
                    // Names are decoded as UTF-8 and trailing NUL characters are removed.
                    string strName = ConvertUTF8StringFromHEXString(arrResult[i].Item2).TrimEnd('\0');
                    SuppliesDetailedType detailedType = SuppliesDetailedType.Unknown;
                    if (int.TryParse(arrResult[i + 4].Item2, out var iColor))
                    {
                        switch (iColor)
                        {
                            case 1:
                                detailedType = SuppliesDetailedType.Black;
                                break;
                            case 2:
                                detailedType = SuppliesDetailedType.Cyan;
                                break;
                            case 3:
                                detailedType = SuppliesDetailedType.Magenta;
                                break;
                            case 4:
                                detailedType = SuppliesDetailedType.Yellow;
                                break;
                            default:
                                detailedType = SuppliesDetailedType.Unknown;
                                break;
                        }
                    }
                    if (SuppliesDetailedType.Unknown != detailedType)
                    {
                        lstSupplies.Add(new SuppliesBaseInformation(SuppliesType.Ink_Toner, detailedType, supplyType, strName));
                    }
                }

                // Colorants at positions 13 to 16 set the final order: each adds the cartridge
                // whose color matches it, and the first empty colorant ends the loop, so fewer
                // than four entries are possible.
                for (int i = maintenanceInfoNumber + 8; i - (maintenanceInfoNumber + 8) < 4; ++i)
                {
                    string strColorant = arrResult[i].Item2;
                    if (string.IsNullOrEmpty(strColorant))
                    {
                        break;
                    }
                    var supplyDetailedType = String2SupplyDetailedType.Change(strColorant);
                    _orderList.Add(lstSupplies.FirstOrDefault(s => s.DetailedType == supplyDetailedType));
                }
            }

            // Maintenance objects at positions 0, 1 and 3 are decoded to bytes for the parser;
            // position 2 holds the function capability and 4 the life page count, which
            // IsEnableDisplayLifePageCount reads by equality instead.
            if (responseBody.Count() == mibList.Count)
            {
                bool blnLifePageCount = IsEnableDisplayLifePageCount(responseBody);
                return new BrInfoMaintenanceParser().Parse(_orderList, blnLifePageCount, new List<byte[]>
                {
                    ConvertBytesFromHEXString(arrResult[0].Item2),
                    ConvertBytesFromHEXString(arrResult[1].Item2),
                    ConvertBytesFromHEXString(arrResult[3].Item2)
                });
            }
            return null;
        }

        /// <summary>
        /// Convert byte[] from hex string. Invalid index will return null.
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        private byte[] ConvertBytesFromHEXString(string hexString)
        {
            // Reads each pair of characters as one base-16 byte, so "0a1B" gives bytes 0x0A and
            // 0x1B. When the text contains "0x" anywhere, its first two characters are dropped.
            // Odd length, non-hex characters or a null input throw inside the try and give null.
            try
            {
                // if "0x" (hexadecimal identifier) is included, remove it.
                var trimmedString = hexString.Contains("0x") ? hexString.Substring("0x".Length) : hexString;

                return (from c in Enumerable.Range(0, trimmedString.Length) where (c % 2 == 0) select Convert.ToByte(trimmedString.Substring(c, 2), 16)).ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Convert string from hex string. Invalid index will return Empty.
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        private string ConvertUTF8StringFromHEXString(string hexString)
        {
            try
            {
                // A null byte array from bad hex makes GetString throw, so the catch returns the
                // hex text itself rather than an empty string.
                var bytes = ConvertBytesFromHEXString(hexString);
                return Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                return hexString;
            }
        }

        /// <summary>
        /// Convert string from hex string. Invalid index will return Empty.
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        private string ConvertToStringFromHEXString(string hexString, DeviceCharset charset = DeviceCharset.CHARASET_UTF8)
        {
            try
            {
                // StringConverter turns the bytes into text for the given charset; any exception,
                // including one from the byte conversion result, returns the hex text unchanged.
                var bytes = ConvertBytesFromHEXString(hexString);
                var stringConvert = new StringConverter();
                return stringConvert.ConvertToString(bytes, charset);
            }
            catch
            {
                return hexString;
            }
        }
        #endregion
    }
}
