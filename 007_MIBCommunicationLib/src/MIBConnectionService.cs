/*
 * Reads a single SNMP value from a networked device, with one method per expected type: integer,
 * raw octet bytes, or octet string as text. Each call opens a fresh client in a using block,
 * connects, and sends a GetRequest with one varbind for the OID under the "public" community. It
 * then waits using the given timeout and retry count, which default to 1000 and 3. The value comes
 * back paired with the SNMP state. If Connect fails, the state is ConnectionError and no request
 * is sent. If the reply is not Success or its first value has another ASN.1 type, the value keeps
 * its default.
 */
using Norvirex.Common.DeviceControl;
using Norvirex.Connection.Network;
using System;

namespace MIBCommunication.Lib
{
    public class MIBConnectionService
    {
        private const int timeout = 1000;
        private const int tryCount = 3;
        /// <summary>
        /// Shared by all three methods and post-incremented, so the first request goes out with ID
        /// 0 and each later request takes the next number.
        /// </summary>
        private static int RequestID;
        
        public static MibResult<int> GetRequestInt(string ipAddress, string oid, int timeout = timeout, int tryCount = tryCount)
        {
            using (var client = new BrNetworkSnmpClient())
            {
                // -1 is only a default and cannot be told apart from a real -1 reading, so callers
                // must check State.
                int value = -1;
                if (client.Connect(ipAddress))
                {
                    var brMib = new BrMIB(oid);
                    var getReq = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetRequest, RequestID++, 0, "public");
                    getReq.AddVarbind(brMib);

                    var result = client.RequestGet(getReq, timeout, tryCount);
                    if (result.State == BrSnmpResult.SnmpState.Success)
                    {
                        // Only the first varbind is read because only one was added; a Success
                        // reply holding a non-integer type leaves value at -1 while State still
                        // says Success.
                        if (result.Results[0].Value is BrAsn1Integer int1)
                            value = int1.GetValue();
                    }
                    return new MibResult<int>(value, result.State);
                }
                return new MibResult<int>(value, BrSnmpResult.SnmpState.ConnectionError);
            }
        }

        public static MibResult<byte[]> GetRequestByteArrays(string ipAddress, string oid, int timeout = timeout, int tryCount = tryCount)
        {
            using (var client = new BrNetworkSnmpClient())
            {
                // Starts as an empty array rather than null, so callers can read Length even on
                // failure.
                byte[] ret = new byte[0];
                if (client.Connect(ipAddress))
                {
                    var brMib = new BrMIB(oid);
                    var getReq = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetRequest, RequestID++, 0, "public");
                    getReq.AddVarbind(brMib);

                    var result = client.RequestGet(getReq, timeout, tryCount);
                    if (result.State == BrSnmpResult.SnmpState.Success)
                    {
                        if (result.Results[0].Value is BrAsn1OctetString _mib)
                        {
                            ret = _mib.GetValue();
                        }
                    }
                    return new MibResult<byte[]>(ret, result.State);
                }
                return new MibResult<byte[]>(ret, BrSnmpResult.SnmpState.ConnectionError);
            }
        }

        public static MibResult<string> GetRequestString(string ipAddress, string oid, int timeout = timeout, int tryCount = tryCount)
        {
            using (var client = new BrNetworkSnmpClient())
            {
                // Unlike the byte-array method, the failure default is null, so callers must
                // null-check Value.
                string ret = null;
                if (client.Connect(ipAddress))
                {
                    var brMib = new BrMIB(oid);
                    var getReq = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetRequest, RequestID++, 0, "public");
                    getReq.AddVarbind(brMib);

                    var result = client.RequestGet(getReq, timeout, tryCount);
                    if (result.State == BrSnmpResult.SnmpState.Success)
                    {
                        if (result.Results[0].Value is BrAsn1OctetString _mib)
                        {
                            ret = _mib.GetStringValue();
                        }
                    }
                    return new MibResult<string>(ret, result.State);
                }
                return new MibResult<string>(ret, BrSnmpResult.SnmpState.ConnectionError);
            }
        }
    }

    /// <summary>
    /// Dispose forwards to Value only when it implements IDisposable; for the int, byte[] and
    /// string results produced here it does nothing.
    /// </summary>
    public struct MibResult<T> : IDisposable
    {
        public BrSnmpResult.SnmpState State { get; private set; }
        public T Value { get; private set; }
        public MibResult(T value, BrSnmpResult.SnmpState state)
        {
            this.Value = value;
            this.State = state;
        }
        public void Dispose()
        {
            (this.Value as IDisposable)?.Dispose();
        }
    }
}
