// Starts the stand-in for the vendor's web servers (see WebServer.cs) until it is stopped (Ctrl-C):
//   mono VendorWebServer.exe <port> <data folder>
using System;
using System.Threading;

namespace VendorWebServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: VendorWebServer.exe <port> <data folder>");
                return 1;
            }
            using (var server = new WebServer(port, args[1]))
            {
                server.Start();
                Console.WriteLine("Listening on " + server.ServerUrl);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
