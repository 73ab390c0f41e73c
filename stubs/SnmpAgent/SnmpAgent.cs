// Stand-in for the printer's SNMP agent (UDP, SNMP v1/v2c GET, GETNEXT and SET) and for the USB
// device's HTTP MIB server that MibViaHttpClient asks. Both answer from an OID table file,
// one object a line: "<oid> <int|str|hex|raw> <value>" ('#' starts a comment; str is UTF-8
// text to the end of the line, hex is octets as hex digits, may be empty).
// A SET stores its value in memory (not in the file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Norvirex.Common.DeviceControl;

namespace SnmpAgent
{
    public class OidTable
    {
        private readonly Dictionary<string, BrAsn1Node> _values = new Dictionary<string, BrAsn1Node>();
        private readonly Dictionary<string, string> _raw = new Dictionary<string, string>();

        public OidTable(string path)
        {
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                string oid = new BrMIB(parts[0]).Original;
                string value = parts.Length > 2 ? parts[2] : "";
                switch (parts[1])
                {
                    case "int": _values[oid] = new BrAsn1Integer(int.Parse(value)); break;
                    case "str": _values[oid] = new BrAsn1OctetString(value); break;
                    case "hex": _values[oid] = new BrAsn1OctetString(FromHex(value)); break;
                    case "raw": _raw[oid] = value; break;
                    default: throw new FormatException($"unknown type in: {line}");
                }
            }
        }

        public BrAsn1Node Get(string oid)
        {
            lock (_values) { return _values.TryGetValue(oid, out var v) ? v : null; }
        }

        /// <summary>
        /// The first object after oid in numeric OID order, or null at the end of the table.
        /// </summary>
        public string Next(string oid)
        {
            lock (_values) { return _values.Keys.Where(k => Compare(k, oid) > 0).OrderBy(k => k, Comparer<string>.Create(Compare)).FirstOrDefault(); }
        }

        private static int Compare(string a, string b)
        {
            var x = a.Split('.').Select(uint.Parse).ToArray();
            var y = b.Split('.').Select(uint.Parse).ToArray();
            for (int i = 0; i < Math.Min(x.Length, y.Length); i++)
            {
                if (x[i] != y[i]) return x[i].CompareTo(y[i]);
            }
            return x.Length.CompareTo(y.Length);
        }

        public void Set(string oid, BrAsn1Node value)
        {
            lock (_values) { _values[oid] = value; }
        }

        /// <summary>
        /// The value as the HTTP MIB server sends it: INTEGER in decimal, octets as "0x" and hex
        /// digits, raw entries as written.
        /// </summary>
        public string GetText(string oid)
        {
            if (_raw.TryGetValue(oid, out var raw)) return raw;
            switch (Get(oid))
            {
                case BrAsn1Integer i: return i.GetValue().ToString();
                case BrAsn1OctetString s: return "0x" + string.Concat(s.GetValue().Select(b => b.ToString("X2")));
                default: return null;
            }
        }

        private static byte[] FromHex(string hex)
        {
            hex = hex.Replace(" ", "").Replace(":", "");
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }

    /// <summary>
    /// Answers SNMP GET and SET on address:port (127.0.0.1:161 by default).
    /// </summary>
    public class SnmpAgent : IDisposable
    {
        private readonly OidTable _table;
        private readonly UdpClient _udp;
        private readonly Thread _thread;
        private volatile bool _stopped;

        public SnmpAgent(OidTable table, string address = "127.0.0.1", int port = 161)
        {
            _table = table;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), port));
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        private void Run()
        {
            while (true)
            {
                IPEndPoint remote = null;
                byte[] data;
                try { data = _udp.Receive(ref remote); }
                catch (Exception) { if (_stopped) return; continue; }
                var request = new BrSnmpPacket(data);
                if (!request.IsValidPacket()) continue;
                var reply = Answer(request).ReadPacket();
                try { _udp.Send(reply, reply.Length, remote); }
                catch (Exception) { }
            }
        }

        private BrSnmpPacket Answer(BrSnmpPacket request)
        {
            var reply = new BrSnmpPacket(BrAsn1ProtocolDataUnit.Function.GetResponse, request.RequestId, request.Version, request.Community);
            bool set = request.Function == BrAsn1ProtocolDataUnit.Function.SetRequest;
            bool next = request.Function == BrAsn1ProtocolDataUnit.Function.GetNextRequest;
            for (int i = 0; i < request.Varbinds.Count; i++)
            {
                var mib = request.Varbinds[i].Key;
                if (next)
                {
                    var nextOid = _table.Next(mib.Original);
                    mib = nextOid != null ? new BrMIB(nextOid) : mib;
                }
                var value = next && mib == request.Varbinds[i].Key ? null : _table.Get(mib.Original);
                if (value != null && set)
                {
                    _table.Set(mib.Original, request.Varbinds[i].Value);
                    value = request.Varbinds[i].Value;
                }
                if (value == null && request.Version == 0)
                {
                    // v1: the whole request fails with noSuchName at the first unknown object.
                    reply.ErrorStatus = 2;
                    reply.ErrorIndex = i + 1;
                    reply.Varbinds.Clear();
                    reply.Varbinds.AddRange(request.Varbinds);
                    return reply;
                }
                // v2c: noSuchObject, or endOfMibView past the table's end.
                reply.Varbinds.Add(new KeyValuePair<BrMIB, BrAsn1Node>(mib, value ?? new BrAsn1Null(next ? (byte)0x82 : (byte)0x80)));
            }
            return reply;
        }

        public void Dispose()
        {
            _stopped = true;
            _udp.Close();
            _thread.Join(1000);
        }
    }

    /// <summary>
    /// The USB device's HTTP MIB server: GET /mib?oids=oid1,oid2 answers one "oid=value" line
    /// for each known object in the asked order; 404 when none is known.
    /// </summary>
    public class MibHttpServer : IDisposable
    {
        private readonly OidTable _table;
        private readonly HttpListener _listener = new HttpListener();

        public MibHttpServer(OidTable table, int port)
        {
            _table = table;
            _listener.Prefixes.Add($"http://localhost:{port}/");
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Run) { IsBackground = true }.Start();
        }

        private void Run()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                var oids = (context.Request.QueryString["oids"] ?? "").Split(',').Select(o => new BrMIB(o).Original);
                var lines = oids.Select(o => (o, v: _table.GetText(o))).Where(p => p.v != null).Select(p => $"{p.o}={p.v}").ToList();
                context.Response.StatusCode = lines.Count > 0 ? 200 : 404;
                var body = Encoding.UTF8.GetBytes(string.Join("\n", lines));
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public static class Program
    {
        /// <summary>
        /// SnmpAgent.exe &lt;table&gt; [snmp-port (161)] [http-port (none)]; runs until Enter or end of input.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SnmpAgent.exe <table> [snmp-port] [http-port]");
                return 1;
            }
            var table = new OidTable(args[0]);
            using (new SnmpAgent(table, "127.0.0.1", args.Length > 1 ? int.Parse(args[1]) : 161))
            using (args.Length > 2 ? new MibHttpServer(table, int.Parse(args[2])) : null)
            {
                Console.WriteLine("ready");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
