// Stand-in for the printer's PJL/PML port (raw TCP 9100), which this machine lacks. It answers, from
// an OID table file in the SNMP agent's format (<oid> <int|str|hex|raw> <value>; '#' comments):
//   @PJL DMINFO ASCIIHEX="<PML get>"  -> the PML reply as bare ASCII hex (int: signed integer,
//                                         str: string, hex/raw: binary; unknown OID: error 0x83)
//   @PJL DINQUIRE <oid> / @PJL INQUIRE <name> -> the echoed line, then the value (str quoted), or "?"
//   @PJL INFO <category>             -> the echoed line, then the entry "INFO.<category>" ('|' starts a
//                                         new line), or "?"
// Each reply ends with CR LF FF. Binds 127.0.0.1 only.
// Start: mono stubs/PjlPort/bin/Debug/net48/PjlPort.exe <table> [port=9100]  (prints "ready", stops on Enter/EOF)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PjlPort
{
    public sealed class PjlPort : IDisposable
    {
        private readonly Dictionary<string, KeyValuePair<string, string>> _table = new Dictionary<string, KeyValuePair<string, string>>();
        private readonly TcpListener _listener;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public PjlPort(string tablePath, int port = 9100)
        {
            foreach (string raw in File.ReadAllLines(tablePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] parts = line.Split(new[] { ' ' }, 3);
                _table[parts[0]] = new KeyValuePair<string, string>(parts[1], parts.Length > 2 ? parts[2] : "");
            }
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // listener stopped
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var pending = new StringBuilder();
                    var buffer = new byte[4096];
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        pending.Append(Encoding.ASCII.GetString(buffer, 0, n).Replace("\x1b%-12345X", "\n"));
                        string text = pending.ToString();
                        int end = text.LastIndexOf('\n');
                        if (end < 0)
                            continue;
                        pending.Remove(0, end + 1);
                        foreach (string line in text.Substring(0, end).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
                        {
                            string reply = Answer(line);
                            if (reply != null)
                            {
                                byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n\f");
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                }
                catch (IOException) { } // peer closed
            }
        }

        private string Answer(string line)
        {
            const string dminfo = "@PJL DMINFO ASCIIHEX=";
            if (line.StartsWith(dminfo, StringComparison.OrdinalIgnoreCase))
                return Pml(line.Substring(dminfo.Length).Trim('"'));
            foreach (string command in new[] { "@PJL DINQUIRE ", "@PJL INQUIRE " })
            {
                if (line.StartsWith(command, StringComparison.OrdinalIgnoreCase))
                {
                    string name = line.Substring(command.Length).Trim();
                    if (!_table.TryGetValue(name, out var entry))
                        return line + "\r\n?";
                    return line + "\r\n" + (entry.Key == "str" ? "\"" + entry.Value + "\"" : entry.Value);
                }
            }
            if (line.StartsWith("@PJL INFO ", StringComparison.OrdinalIgnoreCase))
            {
                return _table.TryGetValue("INFO." + line.Substring(10).Trim().ToUpperInvariant(), out var info)
                    ? line + "\r\n" + info.Value.Replace("|", "\r\n") : line + "\r\n?";
            }
            return null;
        }

        // PML get: 00 <flag> <count> <sub-identifiers, 4 hex digits each>; flag 0 = 1.3.6.1.4.1.2435.,
        // 1 = 1.3.6.1.2.1., 2 = 1.3.6.1.4.1.1240., 3 = 1.3.6.1.4.1.11.
        private static readonly string[] Prefixes = { "1.3.6.1.4.1.2435.", "1.3.6.1.2.1.", "1.3.6.1.4.1.1240.", "1.3.6.1.4.1.11." };

        private string Pml(string hex)
        {
            if (hex.Length < 6 || hex.Substring(0, 2) != "00")
                return null;
            int flag = Convert.ToInt32(hex.Substring(2, 2), 16);
            int count = Convert.ToInt32(hex.Substring(4, 2), 16);
            if (flag >= Prefixes.Length || hex.Length < 6 + count * 4)
                return null;
            string oidHex = hex.Substring(2, 4 + count * 4);
            string oid = Prefixes[flag] + string.Join(".", Enumerable.Range(0, count).Select(i => Convert.ToInt32(hex.Substring(6 + i * 4, 4), 16)));
            if (!_table.TryGetValue(oid, out var entry))
                return "8083" + oidHex + "1000";
            byte[] value;
            int type;
            switch (entry.Key)
            {
                case "int":
                    type = 0x08;
                    int number = int.Parse(entry.Value);
                    value = new[] { (byte)(number >> 24), (byte)(number >> 16), (byte)(number >> 8), (byte)number };
                    break;
                case "str":
                    type = 0x14;
                    value = Encoding.UTF8.GetBytes(entry.Value);
                    break;
                default:
                    type = 0x10;
                    string digits = entry.Value.Replace(" ", "");
                    value = Enumerable.Range(0, digits.Length / 2).Select(i => Convert.ToByte(digits.Substring(i * 2, 2), 16)).ToArray();
                    break;
            }
            return "8000" + oidHex + type.ToString("X2") + value.Length.ToString("X2") + string.Concat(value.Select(b => b.ToString("X2")));
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PjlPort.exe <table> [port=9100]");
                System.Environment.Exit(2);
            }
            using (new PjlPort(args[0], args.Length > 1 ? int.Parse(args[1]) : 9100))
            {
                Console.WriteLine("ready");
                Console.ReadLine();
            }
        }
    }
}
