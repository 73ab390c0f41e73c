/*
 * Holds one printer's name, driver name and resolved port as GetWindowsPrinterInformation builds
 * them. All three values are fixed at construction.
 */
using Norvirex.AppDevKit.Query2.ETC.OS.Win.Port;

namespace Norvirex.AppDevKit.Query2.ETC.OS.Win
{
    public class WindowsPrinterInformation
    {
        public WindowsPrinterInformation(string printerName, string driverName, IPort port)
        {
            this.PrinterName = printerName;
            this.DriverName = driverName;
            this.Port = port;
        }

        public string PrinterName { get; }
        public string DriverName { get; }
        public IPort Port { get; }
    }
}
