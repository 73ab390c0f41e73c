/*
 * Builds PJL command objects that send a command string through a PJL communication interface and
 * wrap the reply, raising PJLCommandException when the transport result is not Success or when the
 * device answers with a bare "?". It also frames ASCII PJL text in [ESC]%-12345X escape sequences
 * and runs single SNMP MIB reads and writes. Date-time synchronisation and status-information
 * queries are built on those SNMP calls. Each SNMP call opens its own SnmpCommunication, so no
 * connection state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvirex.AppDevKit.Query2.Communication.Network.Snmp.MIB;

namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.Common
{
    /// <summary>
    /// Subclasses pass in their command text. The resulting PJLCommandBaseString is the only state,
    /// and it is handed unchanged to the communication object on every query.
    /// </summary>
    public abstract class PJLCommandCommon : IPJLCommand
    {
        /// <summary>
        /// Supplying a response ID produces a base string with IsNeedResponce set to true.
        /// </summary>
        public PJLCommandCommon(string sendPJLCommanString, string responcePJLCommanID)
        {
            PjlCommandBaseString = new PJLCommandBaseString(sendPJLCommanString, responcePJLCommanID);
        }

        /// <summary>
        /// Without a response ID, the base string has a null ID and IsNeedResponce set to false.
        /// </summary>
        public PJLCommandCommon(string sendPJLCommanString)
        {
            PjlCommandBaseString = new PJLCommandBaseString(sendPJLCommanString);
        }

        public PJLCommandBaseString PjlCommandBaseString { get; }

        /// <summary>
        /// Returns only the decoded text of QueryAsyncRawData and drops the raw bytes. Any
        /// PJLCommandException from that method propagates to the caller unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task<string> QueryAsyncRawString(Communication.USB.Connection.IF.ICommunicationByPJL communication, System.Threading.CancellationToken? token = null)
        {
            var responceString = await QueryAsyncRawData(communication, token).ConfigureAwait(false);
            return responceString.DataString;
        }

        /// <summary>
        /// The transport result is checked before the text. A failed send raises an exception
        /// carrying that exact BrCommunicationResult, so ReceivedData is never inspected on
        /// failure. A successful send whose reply is a "?" line is turned into Error_Qustion.
        /// </summary>
        public async System.Threading.Tasks.Task<PJLResponceData> QueryAsyncRawData(Communication.USB.Connection.IF.ICommunicationByPJL communication, System.Threading.CancellationToken? token = null)
        {
            var result = await communication.QueryAsync(PjlCommandBaseString, token).ConfigureAwait(false);
            if (result.Result != Communication.USB.Connection.IF.BrCommunicationResult.Success)
            {
                throw new PJLCommandException(result.Result);
            }
            // Even with a Success result, a reply whose first or second line is a lone question
            // mark is treated as an error rather than as data.
            if (IsResponceQuestion(result.ReceivedData))
            {
                throw new PJLCommandException(Communication.USB.Connection.IF.BrCommunicationResult.Error_Qustion);
            }
            return new PJLResponceData(result.ReceivedData, result.ReceivedRawData);
        }



        /// <summary>
        /// Applies the same two checks as QueryAsyncRawData, in the same order, but returns nothing
        /// and only throws.
        /// </summary>
        private void CheckResult(Communication.USB.Connection.IF.BrCommunicationReceiveResult result)
        {
            if (result.Result != Communication.USB.Connection.IF.BrCommunicationResult.Success)
            {
                throw new PJLCommandException(result.Result);
            }
            if (IsResponceQuestion(result.ReceivedData))
            {
                throw new PJLCommandException(Communication.USB.Connection.IF.BrCommunicationResult.Error_Qustion);
            }
        }

        private bool IsResponceQuestion(string responce)
        {
            return responce.Split(new char[] { '\n' })
                .Take(2)
                .Select(line => line.Trim(new char[] { '\r' }))
                .Select(line => line.Trim())
                .Select(line => line.Trim(new char[] { '"' }))
                .Where(line => line == "?")
                .Count()
                > 0;
        }
    }

    public class PJLResponceData
    {
        public string DataString { get; }
        public string DataStringWithoutPjlCommand
        {
            get
            {
                // Text that does not start with "@PJL " (case and trailing space matter) is
                // returned untouched.
                if (!DataString.StartsWith("@PJL "))
                {
                    return DataString;
                }
                // A "@PJL " line with no CRLF after it has no body to separate, so the whole
                // string is kept.
                var endPjlCommandLineIndex = DataString.IndexOf("\r\n");
                if (endPjlCommandLineIndex == -1)
                {
                    return DataString;
                }
                // The substring still begins with the CRLF itself. The trim removes it, along with
                // any trailing CR, LF or form feed.
                return DataString.Substring(endPjlCommandLineIndex).Trim(new char[] { '\r', '\n', '\f' });
            }
        }
        public byte[] RawData { get; }

        public PJLResponceData(string receivedData, byte[] receivedRawData)
        {
            this.DataString = receivedData;
            RawData = receivedRawData;
        }
    }

    /// <summary>
    /// An immutable description of one command. Which constructor is used decides whether a reply
    /// is expected.
    /// </summary>
    public class PJLCommandBaseString
    {
        public string SendPJLCommanString { get; }
        public string ResponcePJLCommanID { get; }
        public bool IsNeedResponce { get; }

        public PJLCommandBaseString(string sendPJLCommanString, string responcePJLCommanID)
        {
            SendPJLCommanString = sendPJLCommanString;
            ResponcePJLCommanID = responcePJLCommanID;
            IsNeedResponce = true;
        }

        public PJLCommandBaseString(string sendPJLCommanString)
        {
            SendPJLCommanString = sendPJLCommanString;
            ResponcePJLCommanID = null;
            IsNeedResponce = false;
        }
    }

    /// <summary>
    /// Carries the BrCommunicationResult so catchers can tell a transport failure from a "?" reply
    /// (Error_Qustion). The one-argument form leaves the base exception's default message.
    /// </summary>
    public class PJLCommandException : System.Exception
    {
        public PJLCommandException(Communication.USB.Connection.IF.BrCommunicationResult result)
        {
            Result = result;
        }

        public PJLCommandException(Communication.USB.Connection.IF.BrCommunicationResult result, string message) : base(message)
        {
            Result = result;
        }

        public Communication.USB.Connection.IF.BrCommunicationResult Result { get; }
    }
}
namespace Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.Common
{
    /// <summary>
    /// PJLコマンド用共通データ
    /// </summary>
    public static class PJLByteDataConverter
    {
        public static byte[] ConvertToByteCommand(this string pjl)
        {
            return PjlFirstrData.Concat(ToByte(pjl)).Concat(PjlEndData).ToArray();
        }

        /// <summary>
        /// ASCII decoding turns any byte above 0x7F into '?', so non-ASCII replies lose those
        /// characters.
        /// </summary>
        public static string ConvertToString(this byte[] pjlResponse)
        {
            return System.Text.Encoding.ASCII.GetString(pjlResponse);
        }

        static byte[] ToByte(string str)
        {
            // Characters outside ASCII are encoded as '?' bytes.
            return System.Text.Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// An expression-bodied property builds a fresh array on every access, so no caller can
        /// alter the framing bytes used by later calls.
        /// </summary>
        static byte[] PjlFirstrData => new byte[] { 0x1B }.Concat(ToByte("%-12345X")).ToArray();   // [ESC]%-12345X

        static byte[] PjlEndData => PjlReturnCode.Concat(PjlFirstrData).Concat(PjlReturnCode).ToArray(); // [CR][LF][ESC]%-12345X[CR][LF]

        static byte[] PjlReturnCode => new byte[] { 0x0d, 0x0a };
    }
}
namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.Utility
{
    /// <summary>
    /// Overloads are chosen at compile time by the MIB object's type. Each one creates a new
    /// SnmpCommunication with the same factory and 1024 argument, runs one request, and lets the
    /// MIB object interpret the result.
    /// </summary>
    public class SingleMibCommand
    {
        /// <summary>
        /// The MIB object extracts its own typed value from the request result. A missing value is
        /// left to the GetValue implementation.
        /// </summary>
        public async System.Threading.Tasks.Task<string> SendAsync(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, Communication.Network.Snmp.MIB.BrOIDs.StringMIBQueryObject mib, System.Threading.CancellationToken? token = null)
        {
            var communication = new Communication.Network.Snmp.SnmpCore.SnmpCommunication(factory, 1024);
            var requestResult = await communication.QueryMIBAsync(ipAddress, mib, token).ConfigureAwait(false);
            return mib.GetValue(requestResult);

        }

        public async System.Threading.Tasks.Task<int?> SendAsync(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, Communication.Network.Snmp.MIB.BrOIDs.IntegerMIBQueryObject mib, System.Threading.CancellationToken? token = null)
        {
            var communication = new Communication.Network.Snmp.SnmpCore.SnmpCommunication(factory, 1024);
            var requestResult = await communication.QueryMIBAsync(ipAddress, mib, token).ConfigureAwait(false);
            return mib.GetValue(requestResult);
        }

        public async System.Threading.Tasks.Task<bool?> SendAsync(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, Communication.Network.Snmp.MIB.BrOIDs.BooleanMIBQueryObject mib, System.Threading.CancellationToken? token = null)
        {
            var communication = new Communication.Network.Snmp.SnmpCore.SnmpCommunication(factory, 1024);
            var requestResult = await communication.QueryMIBAsync(ipAddress, mib, token).ConfigureAwait(false);
            return mib.GetValue(requestResult);
        }

        public async System.Threading.Tasks.Task<byte[]> SendAsync(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, Communication.Network.Snmp.MIB.BrOIDs.ByteArraysMIBQueryObject mib, System.Threading.CancellationToken? token = null)
        {
            var communication = new Communication.Network.Snmp.SnmpCore.SnmpCommunication(factory, 1024);
            var requestResult = await communication.QueryMIBAsync(ipAddress, mib, token).ConfigureAwait(false);
            return mib.GetValue(requestResult);
        }

        /// <summary>
        /// A write also goes through QueryMIBAsync. Success means only that the result is non-null;
        /// its content is not examined.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SendAsync(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, Communication.Network.Snmp.MIB.BrOIDSetter.StringMIBSetObject mib, System.Threading.CancellationToken? token = null)
        {
            var communication = new Communication.Network.Snmp.SnmpCore.SnmpCommunication(factory, 1024);
            var requestResult = await communication.QueryMIBAsync(ipAddress, mib, token).ConfigureAwait(false);
            return requestResult != null;
        }

        public async System.Threading.Tasks.Task<bool> SendAsync(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, Communication.Network.Snmp.MIB.BrOIDSetter.IntegerMIBSetObject mib, System.Threading.CancellationToken? token = null)
        {
            var communication = new Communication.Network.Snmp.SnmpCore.SnmpCommunication(factory, 1024);
            var requestResult = await communication.QueryMIBAsync(ipAddress, mib, token).ConfigureAwait(false);
            return requestResult != null;
        }
    }
}
namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.SyncDeviceDateTimeMIB
{
    /// <summary>
    /// Steps run in a fixed order: capability check, read of the current device time, then a write.
    /// A false from either of the first two stops the sequence before anything is sent to the
    /// device.
    /// </summary>
    public class SyncDeviceDateTimeMibCommand
    {
        public async System.Threading.Tasks.Task<bool> SyncDateAsync(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, System.Threading.CancellationToken? token = null)
        {
            // 時刻同期に対応していない場合は設定しない
            var deviceCapabilitys = await new DeviceFunctionCapabilityMIB.DeviceFucntionCapabilityMibCommand().QueryAsync(factory, ipAddress, token).ConfigureAwait(false);
            // If the capability list lacks TimeSync, no read or write is attempted.
            if (deviceCapabilitys.Contains(Communication.Common.Parser.FunctionCapability.DeviceFunctionCapability.TimeSync) == false)
            {
                return false;
            }

            // The value read here is used only as a probe: a null result, meaning the device date
            // could not be decoded, ends the sync with false.
            var currentTime = await new DeviceDateTimeMibCommand().QueryAsync(factory, ipAddress, token).ConfigureAwait(false);
            if(!currentTime.HasValue)
            {
                return false;
            }
            // The host's local time is written, not UTC. The time zone is sent first inside
            // SetAsync.
            return await new DeviceDateTimeMibCommand().SetAsync(System.DateTime.Now, factory, ipAddress, token).ConfigureAwait(false);
        }
    }

    public class DeviceDateTimeMibCommand
    {
        /// <summary>
        /// Reads OID_HrSystemDate as bytes and decodes them with the byte-array overload of
        /// ConvertToDateTime, which yields null for short or invalid data.
        /// </summary>
        public async System.Threading.Tasks.Task<System.DateTime?> QueryAsync(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, System.Threading.CancellationToken? token = null)
        {
            var mib = new Communication.Network.Snmp.MIB.BrOIDs.OID_HrSystemDate();
            var responseData = await new Utility.SingleMibCommand().SendAsync(factory, ipAddress, mib, token).ConfigureAwait(false);
            return ConvertToDateTime(responseData);
        }

        /// <summary>
        /// The time zone write comes first and cannot fail this method. The returned bool reflects
        /// only the date write.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetAsync(System.DateTime date, Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, System.Threading.CancellationToken? token = null)
        {
            await SetTimeZone(factory, ipAddress, token).ConfigureAwait(false);
            var mib = new Communication.Network.Snmp.MIB.BrOIDSetter.OID_BrSyncStstemDate(ConvertToDateTime(date));
            return await new Utility.SingleMibCommand().SendAsync(factory, ipAddress, mib, token).ConfigureAwait(false);
        }

        /// <summary>
        /// The layout is a big-endian year in bytes 0 and 1, then month, day, hour, minute and
        /// second. Example: year bytes 0x07 and 0xD0 give 7*16*16 + 208 = 2000.
        /// </summary>
        System.DateTime? ConvertToDateTime(byte[] resoponseData)
        {
            // Seven bytes are read, so arrays of 5 or 6 bytes pass this check but fail an index
            // read inside the try, and the catch returns null. A null array throws here, outside
            // the try.
            if (resoponseData.Count() < 5)
            {
                return null;
            }
            try
            {
                int i = 0;
                int year = resoponseData[i++] * 16 * 16;
                var value = resoponseData[i++];
                year = year + value;
                var month = resoponseData[i++];
                var day = resoponseData[i++];
                var hour = resoponseData[i++];
                var minute = resoponseData[i++];
                var second = resoponseData[i++];

                // A month of 0, a day of 31 in a 30-day month, an hour of 24 and similar values
                // make this constructor throw, which the catch also turns into null.
                var date = new DateTime(year, month, day, hour, minute, second);
                return date;
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// Mirrors the decoder: the year is split into high and low bytes (2000 gives 0x07, 0xD0),
        /// the next five fields take one byte each, and a zero byte pads the array to eight bytes.
        /// </summary>
        byte[] ConvertToDateTime(System.DateTime date)
        {
            return new byte[] {
                (byte)(date.Year >> 8),
                (byte)(date.Year),
                (byte)(date.Month),
                (byte)(date.Day),
                (byte)(date.Hour),
                (byte)(date.Minute),
                (byte)(date.Second),
                (byte)0x00,
            };
        }

        /// <summary>
        /// Sends the host's UTC offset in whole minutes; UTC+09:00 gives 540 and UTC-05:30 gives
        /// -330. Every exception is swallowed and the send result ignored, so the date write that
        /// follows still runs.
        /// </summary>
        async System.Threading.Tasks.Task SetTimeZone(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, System.Threading.CancellationToken? token = null)
        {
            try
            {
                System.DateTimeOffset currentTimeOffset = System.DateTimeOffset.Now;
                var mib = new Communication.Network.Snmp.MIB.BrOIDSetter.OID_BrClockFuncTimeZone(Convert.ToInt32(currentTimeOffset.Offset.TotalMinutes));
                await new Utility.SingleMibCommand().SendAsync(factory, ipAddress, mib, token).ConfigureAwait(false);
            }
            catch { }

        }
    }
}
namespace Norvirex.AppDevKit.Query2.Communication.Command.MIBCommand.StatusInformationMIB
{
    /// <summary>
    /// Assembles status information from three sources: status code and type in one SNMP request,
    /// the status message, and optionally supply data from the injected maintenance command, which
    /// may be null.
    /// </summary>
    public class StatusInformationMibCommand_V3 : IStatusInformationMibCommand
    {
        public StatusInformationMibCommand_V3(StatusInformationMIB.BrInfoMaintenanceMIB.IBrInfoMaintenancePrinterMibCommand brInfoMaintenancePrinterMibCommand)
        {
            BrInfoMaintenancePrinterMibCommand = brInfoMaintenancePrinterMibCommand;
        }

        public Communication.Command.MIBCommand.StatusInformationMIB.BrInfoMaintenanceMIB.IBrInfoMaintenancePrinterMibCommand GetBrInfoMaintenancePrinterMibCommand()
        {
            return BrInfoMaintenancePrinterMibCommand;
        }

        public StatusMessageResourceLib.StatusMessage.ILocalStatusMessage GetLocalStatusMessage()
        {
            return null;
        }

        /// <summary>
        /// The three requests run one after another. A missing status code becomes 0, and the
        /// supply method falls back to -1 when no maintenance command was given.
        /// </summary>
        public async System.Threading.Tasks.Task<Device.StatusInfo.StatusInformation> QueryAsync(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, System.Threading.CancellationToken? token = null)
        {
            var statusCodeAndType = await QueryStatusCodeAndType(factory, ipAddress, token).ConfigureAwait(false);
            var statusMessage = await new StatusMessageMIB.StatusMessageMibCommand().QueryAsync(factory, ipAddress, token).ConfigureAwait(false);

            List<Device.DeviceInfo.Supply.ISupplyStatus> supplies;
            if (BrInfoMaintenancePrinterMibCommand != null)
            {
                supplies = await BrInfoMaintenancePrinterMibCommand.QueryAsync(factory, ipAddress, token).ConfigureAwait(false);
            }
            else
            {
                supplies = null;
            }
            // The nullable enum is cast through int? so that a missing command produces -1 instead
            // of the enum's zero value.
            var suppliesMethodType = (Device.DeviceInfo.Supply.SuppliesMethodType)((int?)BrInfoMaintenancePrinterMibCommand?.SuppiesMethod ?? -1);
            // For the Tank method, supply data is replaced by null even though it was already
            // queried above.
            if (suppliesMethodType == Device.DeviceInfo.Supply.SuppliesMethodType.Tank)
            {
                return new Device.StatusInfo.StatusInformation(statusCodeAndType.StatusCode.HasValue ? statusCodeAndType.StatusCode.Value : 0, statusMessage, statusCodeAndType.StatusType, suppliesMethodType, null, "", false);
            }
            return new Device.StatusInfo.StatusInformation(statusCodeAndType.StatusCode.HasValue ? statusCodeAndType.StatusCode.Value : 0, statusMessage, statusCodeAndType.StatusType, suppliesMethodType, supplies, "", false);
        }

        /// <summary>
        /// Runs a full QueryAsync, so support is judged from a real response. An empty message or a
        /// status type of -1 means unsupported, and network exceptions propagate rather than
        /// returning false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> IsSupported(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, System.Threading.CancellationToken? token = null)
        {
            var statusInformation = await QueryAsync(factory, ipAddress, token).ConfigureAwait(false);
            if (string.IsNullOrEmpty(statusInformation.StatusMessage))
            {
                return false;
            }
            if ((int)statusInformation.StatusType == -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both OIDs are placed in one request list, and each MIB object then extracts its own
        /// value from the shared result. The raw status type is mapped to StatusType by
        /// RawDataToStatusType.Change.
        /// </summary>
        async System.Threading.Tasks.Task<StatusCodeAndType> QueryStatusCodeAndType(Communication.Common.Factory.Network.IBrNetworkClientFactory factory, Communication.Network.Connection.IF.IBrIPAddress ipAddress, System.Threading.CancellationToken? token = null)
        {
            var statusCodeMib = new Communication.Network.Snmp.MIB.BrOIDs.OID_DeviceStatusCode();
            var statusTypeMib = new Communication.Network.Snmp.MIB.BrOIDs.OID_DeviceStatusType();
            List<Communication.Network.Snmp.MIB.BrOIDs.MIBQueryObject> mibs = new List<Communication.Network.Snmp.MIB.BrOIDs.MIBQueryObject>() { statusCodeMib, statusTypeMib };

            var communication = new Communication.Network.Snmp.SnmpCore.SnmpCommunication(factory, 1024);
            var requestResult = await communication.QueryMIBAsync(ipAddress, mibs, token).ConfigureAwait(false);
            var statusCode = statusCodeMib.GetValue(requestResult);
            var statusType = statusTypeMib.GetValue(requestResult);
            return new StatusCodeAndType()
            {
                StatusCode = statusCode,
                StatusType = Communication.Common.Parser.Common.RawDataToStatusType.Change(statusType)
            };
        }

        Communication.Command.MIBCommand.StatusInformationMIB.BrInfoMaintenanceMIB.IBrInfoMaintenancePrinterMibCommand BrInfoMaintenancePrinterMibCommand { get; }


        /// <summary>
        /// A private holder that lets both values from one request be returned together.
        /// </summary>
        class StatusCodeAndType
        {
            public int? StatusCode;
            public BRDevKitQueryCommonDataLib.CommonData.StatusType StatusType;
        }
    }
}
