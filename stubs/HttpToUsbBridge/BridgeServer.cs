// Stand-in for the HTTP-to-USB bridge (the local program that maps a USB device to an HTTP URL).
// It listens on 127.0.0.1 at the first free port of 50000, 50010, ... 50990 (the ports
// HttpToUsbBridgeClient scans) and answers the client's two requests from a device list file:
//   GET / ApiVersion/1.0 / CheckConnection              -> 200
//   GET / ApiVersion/1.0 / GetDeviceUrl/VID_xxxx&PID_xxxx -> 200 and the device's URL, or 404
// List file: one device a line, "vid pid serial url" (vid/pid 4 hex digits), '#' starts a comment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace HttpToUsbBridge
{
    public class BridgeServer : IDisposable
    {
        private readonly List<string[]> devices;
        private TcpListener listener;

        public int Port { get; private set; }

        public BridgeServer(string listFile)
        {
            devices = File.ReadAllLines(listFile)
                .Select(l => l.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length >= 4)
                .ToList();
        }

        public void Start()
        {
            for (int port = 50000; port <= 50990; port += 10)
            {
                try
                {
                    listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    Port = port;
                    new Thread(Serve) { IsBackground = true }.Start();
                    return;
                }
                catch (SocketException)
                {
                    listener = null;
                }
            }
            throw new InvalidOperationException("No free port between 50000 and 50990.");
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var request = new StringBuilder();
                        var buffer = new byte[1024];
                        int n;
                        while (!request.ToString().Contains("\r\n\r\n") && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            request.Append(Encoding.UTF8.GetString(buffer, 0, n));
                        }
                        var reply = Encoding.UTF8.GetBytes(Answer(request.ToString()));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception) when (listener == null)
            {
                // stopped
            }
        }

        public string Answer(string request)
        {
            if (request.Contains("/ CheckConnection"))
            {
                return "HTTP/1.1 200 OK\r\n\r\n";
            }
            var m = Regex.Match(request, @"/ GetDeviceUrl/VID_([0-9A-Fa-f]{4})&PID_([0-9A-Fa-f]{4})");
            if (!m.Success)
            {
                return "HTTP/1.1 400 Bad Request\r\n\r\n";
            }
            var device = devices.FirstOrDefault(d =>
                string.Equals(d[0], m.Groups[1].Value, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(d[1], m.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
            return device == null
                ? "HTTP/1.1 404 Not Found\r\n\r\n"
                : "HTTP/1.1 200 OK\r\n\r\n" + device[3] + "\r\n";
        }

        public void Dispose()
        {
            var l = listener;
            listener = null;
            l?.Stop();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: HttpToUsbBridge.exe <device list file>");
                return 1;
            }
            using (var server = new BridgeServer(args[0]))
            {
                server.Start();
                Console.WriteLine("HttpToUsbBridge listening on 127.0.0.1:" + server.Port + " (Enter stops)");
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
