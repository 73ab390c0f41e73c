// Starts the stand-in for the printer's web API (see PrinterWebApi.cs) until stdin closes:
//   mono PrinterWebApi.exe <port> <device token> [admin password]
// Each line read is the answer of the printer's panel to a link request: 2 approve, 3 refuse.
using System;

namespace PrinterWebApi
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: PrinterWebApi.exe <port> <device token> [admin password]");
                return 1;
            }
            using (var printer = new PrinterWebApi(port) { DeviceToken = args[1], AdminPassword = args.Length > 2 ? args[2] : null })
            {
                printer.Start();
                Console.WriteLine("Listening on " + printer.Host);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    printer.Panel = line.Trim();
                }
            }
            return 0;
        }
    }
}
