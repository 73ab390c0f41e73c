using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Norvirex.Common.DeviceControl
{
    /// <summary>
    /// An SNMP object identifier in dotted form; two are equal when their numbers are.
    /// </summary>
    public class BrMIB
    {
        public BrMIB(string oid)
        {
            Original = (oid ?? "").Trim().Trim('.');
        }

        public string Original { get; }

        public override bool Equals(object obj) => obj is BrMIB other && other.Original == Original;

        public override int GetHashCode() => Original.GetHashCode();

        public override string ToString() => Original;
    }

    /// <summary>
    /// One SNMP v1/v2c message: version, community and a PDU with its varbinds.
    /// </summary>
    public class BrSnmpPacket
    {
        private readonly bool _valid = true;

        /// <summary>
        /// A v1 GetRequest with community "public" for the given objects.
        /// </summary>
        public BrSnmpPacket(int requestId, List<BrMIB> mibs)
            : this(BrAsn1ProtocolDataUnit.Function.GetRequest, requestId, 0, "public")
        {
            foreach (var mib in mibs)
            {
                Varbinds.Add(new KeyValuePair<BrMIB, BrAsn1Node>(mib, new BrAsn1Null()));
            }
        }

        public BrSnmpPacket(BrAsn1ProtocolDataUnit.Function function, int requestId, int version, string community)
        {
            Function = function;
            RequestId = requestId;
            Version = version;
            Community = community;
        }

        /// <summary>
        /// Decodes a received message; IsValidPacket tells whether it was well formed.
        /// </summary>
        public BrSnmpPacket(byte[] data)
        {
            try
            {
                int pos = 0;
                var message = BrAsn1.Read(data, ref pos, BrAsn1.SEQUENCE);
                pos = 0;
                Version = BrAsn1.ToInteger(BrAsn1.Read(message, ref pos, BrAsn1.INTEGER));
                Community = System.Text.Encoding.ASCII.GetString(BrAsn1.Read(message, ref pos, BrAsn1.OCTET_STRING));
                var pdu = BrAsn1.Read(message, ref pos, out byte pduTag);
                Function = (BrAsn1ProtocolDataUnit.Function)pduTag;
                pos = 0;
                RequestId = BrAsn1.ToInteger(BrAsn1.Read(pdu, ref pos, BrAsn1.INTEGER));
                ErrorStatus = BrAsn1.ToInteger(BrAsn1.Read(pdu, ref pos, BrAsn1.INTEGER));
                ErrorIndex = BrAsn1.ToInteger(BrAsn1.Read(pdu, ref pos, BrAsn1.INTEGER));
                var list = BrAsn1.Read(pdu, ref pos, BrAsn1.SEQUENCE);
                for (pos = 0; pos < list.Length;)
                {
                    var varbind = BrAsn1.Read(list, ref pos, BrAsn1.SEQUENCE);
                    int vpos = 0;
                    var mib = new BrMIB(BrAsn1.ToOid(BrAsn1.Read(varbind, ref vpos, BrAsn1.OBJECT_IDENTIFIER)));
                    var value = BrAsn1.Read(varbind, ref vpos, out byte valueTag);
                    Varbinds.Add(new KeyValuePair<BrMIB, BrAsn1Node>(mib, BrAsn1Node.Decode(valueTag, value)));
                }
            }
            catch (Exception)
            {
                _valid = false;
            }
        }

        public int Version { get; set; }

        public string Community { get; set; }

        public BrAsn1ProtocolDataUnit.Function Function { get; set; }

        public int RequestId { get; set; }

        public int ErrorStatus { get; set; }

        public int ErrorIndex { get; set; }

        public List<KeyValuePair<BrMIB, BrAsn1Node>> Varbinds { get; } = new List<KeyValuePair<BrMIB, BrAsn1Node>>();

        public bool IsValidPacket() => _valid;

        /// <summary>
        /// The error status as a state: 0 Success, 2 NoSuchName, any other error ErrResponse;
        /// a v2c exception value (noSuchObject/noSuchInstance) also gives NoSuchName.
        /// </summary>
        public BrSnmpResult.SnmpState GetError()
        {
            if (ErrorStatus == (int)BrSnmpResult.SnmpState.NoSuchName
                || (ErrorStatus == 0 && Varbinds.Any(v => v.Value is BrAsn1Null n && n.IsException)))
            {
                return BrSnmpResult.SnmpState.NoSuchName;
            }
            return ErrorStatus == 0 ? BrSnmpResult.SnmpState.Success : BrSnmpResult.SnmpState.ErrResponse;
        }

        public List<KeyValuePair<BrMIB, BrAsn1Node>> GetResults() => Varbinds;

        /// <summary>
        /// The encoded message, ready to send.
        /// </summary>
        public byte[] ReadPacket()
        {
            var varbinds = Varbinds.Select(v => BrAsn1.Sequence(BrAsn1.SEQUENCE,
                BrAsn1.Tlv(BrAsn1.OBJECT_IDENTIFIER, BrAsn1.FromOid(v.Key.Original)),
                (v.Value ?? new BrAsn1Null()).Encode())).ToArray();
            var pdu = BrAsn1.Sequence((byte)Function,
                BrAsn1.Tlv(BrAsn1.INTEGER, BrAsn1.FromInteger(RequestId)),
                BrAsn1.Tlv(BrAsn1.INTEGER, BrAsn1.FromInteger(ErrorStatus)),
                BrAsn1.Tlv(BrAsn1.INTEGER, BrAsn1.FromInteger(ErrorIndex)),
                BrAsn1.Sequence(BrAsn1.SEQUENCE, varbinds));
            return BrAsn1.Sequence(BrAsn1.SEQUENCE,
                BrAsn1.Tlv(BrAsn1.INTEGER, BrAsn1.FromInteger(Version)),
                BrAsn1.Tlv(BrAsn1.OCTET_STRING, System.Text.Encoding.ASCII.GetBytes(Community ?? "")),
                pdu);
        }
    }

    /// <summary>
    /// A request to send: function, request ID, SNMP version (0 = v1, 1 = v2c) and community.
    /// </summary>
    public class BrSnmpRequest
    {
        public BrSnmpRequest(BrAsn1ProtocolDataUnit.Function function, int requestId, int version, string community)
        {
            Packet = new BrSnmpPacket(function, requestId, version, community);
        }

        public BrSnmpPacket Packet { get; }

        public void AddVarbind(BrMIB mib)
        {
            AddVarbind(mib, new BrAsn1Null());
        }

        public void AddVarbind(BrMIB mib, BrAsn1Node value)
        {
            Packet.Varbinds.Add(new KeyValuePair<BrMIB, BrAsn1Node>(mib, value));
        }
    }

    public class BrSnmpResult
    {
        /// <summary>
        /// The outcome of a request. Non-negative values are the SNMP error status of the reply;
        /// the negative ones are failures before a usable reply.
        /// </summary>
        public enum SnmpState
        {
            Success = 0,
            OK = Success,
            SUCCESS = Success,
            BrSNMP_NO_ERROR = Success,
            NoSuchName = 2,
            /// <summary>The device answered with an error status other than noSuchName.</summary>
            ErrResponse = 5,
            /// <summary>No reply within the tries.</summary>
            ConnectionError = -1,
            /// <summary>No connection to the device was made.</summary>
            BrSNMP_BAD_INSTANCE = -2,
        }

        public BrSnmpResult(SnmpState state, List<KeyValuePair<BrMIB, BrAsn1Node>> results = null)
        {
            State = state;
            Results = results ?? new List<KeyValuePair<BrMIB, BrAsn1Node>>();
        }

        public SnmpState State { get; }

        public List<KeyValuePair<BrMIB, BrAsn1Node>> Results { get; }
    }

    /// <summary>
    /// A channel to one SNMP agent.
    /// </summary>
    public abstract class BrSnmpClient : IDisposable
    {
        public abstract bool Connect(string ipAddress);

        public abstract BrSnmpResult RequestGet(BrSnmpRequest request, int timeout, int tryCount);

        public abstract BrSnmpResult RequestSet(BrSnmpRequest request, int timeout, int tryCount);

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// SNMP over UDP to the device's port 161.
    /// </summary>
    public class BrNetworkSnmpClient : BrSnmpClient
    {
        private const int PORT_SNMP = 161;
        // sysObjectID.0 (MIB-II), asked by Connect to see that an agent answers.
        private const string PROBE_OID = "1.3.6.1.2.1.1.2.0";
        private static int _probeRequestId = new Random().Next(1, 0x7FFF);
        private UdpClient _udp;

        /// <summary>
        /// True when an SNMP agent at the address answers a GET (with any error status).
        /// </summary>
        public override bool Connect(string ipAddress)
        {
            Dispose();
            if (!IPAddress.TryParse(ipAddress, out IPAddress address))
            {
                return false;
            }
            try
            {
                _udp = new UdpClient(address.AddressFamily);
                _udp.Connect(address, PORT_SNMP);
                var probe = new BrSnmpRequest(BrAsn1ProtocolDataUnit.Function.GetRequest, _probeRequestId++, 0, "public");
                probe.AddVarbind(new BrMIB(PROBE_OID));
                if (Send(probe, 1000, 2).State != BrSnmpResult.SnmpState.ConnectionError)
                {
                    return true;
                }
            }
            catch (SocketException)
            {
            }
            Dispose();
            return false;
        }

        public override BrSnmpResult RequestGet(BrSnmpRequest request, int timeout, int tryCount) => Send(request, timeout, tryCount);

        public override BrSnmpResult RequestSet(BrSnmpRequest request, int timeout, int tryCount) => Send(request, timeout, tryCount);

        /// <summary>
        /// Sends the request up to tryCount times, each waiting timeout ms for the reply with
        /// the same request ID.
        /// </summary>
        private BrSnmpResult Send(BrSnmpRequest request, int timeout, int tryCount)
        {
            if (_udp == null)
            {
                return new BrSnmpResult(BrSnmpResult.SnmpState.BrSNMP_BAD_INSTANCE);
            }
            byte[] data = request.Packet.ReadPacket();
            for (int i = 0; i < Math.Max(1, tryCount); i++)
            {
                try
                {
                    _udp.Send(data, data.Length);
                    var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                    while (DateTime.UtcNow < deadline)
                    {
                        _udp.Client.ReceiveTimeout = Math.Max(1, (int)(deadline - DateTime.UtcNow).TotalMilliseconds);
                        IPEndPoint remote = null;
                        var reply = new BrSnmpPacket(_udp.Receive(ref remote));
                        if (reply.IsValidPacket() && reply.RequestId == request.Packet.RequestId
                            && reply.Function == BrAsn1ProtocolDataUnit.Function.GetResponse)
                        {
                            return new BrSnmpResult(reply.GetError(), reply.GetResults());
                        }
                    }
                }
                catch (SocketException)
                {
                    // A timeout, or the port unreachable: try again.
                }
            }
            return new BrSnmpResult(BrSnmpResult.SnmpState.ConnectionError);
        }

        public override void Dispose()
        {
            _udp?.Close();
            _udp = null;
        }
    }
}
