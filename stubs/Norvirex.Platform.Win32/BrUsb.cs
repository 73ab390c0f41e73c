// Stand-in for the maker's Norvirex.Platform.Win32 USB layer (Windows SetupAPI/USB enumeration), which
// this machine lacks: the "bus" is a device-list file. The file is named by the environment variable
// NORVIREX_USB_DEVICES, else usb-devices.csv beside this assembly; no file means an empty bus.
// Format: comma-separated; the first line names UsbDeviceInfo properties (e.g.
// VendorID,ProductID,SerialNumber,ButtonNumForButtonRegistration,VendorName,ModelName), each further line
// is one device; blank lines and lines starting with '#' are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Norvirex.Platform.Win32
{
    public enum UsbDeviceVendor
    {
        Rendatix,
        FujiXerox,
        Lenovo,
        All,
    }

    public enum BrUsbDeviceType
    {
        Unknown,
        Printer,
        Scanner,
        MFDevice,
        Label,
    }

    public class UsbDeviceInfo
    {
        public int VendorID { get; set; }
        public int ProductID { get; set; }
        public string SerialNumber { get; set; }
        public int ButtonNumForButtonRegistration { get; set; }
        public string ModelName { get; set; }
        public string VendorName { get; set; }
        public string Location { get; set; }
        public BrUsbDeviceType DeviceType { get; set; }
        public bool PrintSupport { get; set; }
        public bool ScanSupport { get; set; }
        public bool PrinterDriverInstalled { get; set; }
        public bool ScannerDriverInstalled { get; set; }
        public bool WorkflowSupport { get; set; }
        public bool HttpOverUsbSupport { get; set; }
        public bool USBStatusByPJL { get; set; }
        public bool PossiblyMultiFunctionDevice { get; set; }
        public bool DocumentScanner { get; set; }
        public string PrinterFriendlyName { get; set; }
        public string ScannerFriendlyName { get; set; }
        public string VirtualPrinterPort { get; set; }
    }

    public class BrUsb
    {
        public const string DeviceListVariable = "NORVIREX_USB_DEVICES";

        /// <summary>
        /// The listed devices of the given vendors (matched on VendorName; All matches every device).
        /// </summary>
        public IEnumerable<UsbDeviceInfo> EnumerateDevices(UsbDeviceVendor[] vendors)
        {
            return ReadDeviceList().Where(d => vendors.Any(v => v == UsbDeviceVendor.All ||
                string.Equals(d.VendorName, v.ToString(), StringComparison.OrdinalIgnoreCase))).ToList();
        }

        /// <summary>True when a device with this vendor ID, product ID and serial is on the bus.</summary>
        public static bool ValidateDeviceConnection(int vendorId, int productId, string serial)
        {
            return ReadDeviceList().Any(d => d.VendorID == vendorId && d.ProductID == productId && d.SerialNumber == serial);
        }

        internal static List<UsbDeviceInfo> ReadDeviceList()
        {
            string path = Environment.GetEnvironmentVariable(DeviceListVariable);
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Path.GetDirectoryName(typeof(BrUsb).Assembly.Location), "usb-devices.csv");
            var devices = new List<UsbDeviceInfo>();
            if (!File.Exists(path))
                return devices;
            var lines = File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#")).ToList();
            if (lines.Count == 0)
                return devices;
            var columns = lines[0].Split(',').Select(c => typeof(UsbDeviceInfo).GetProperty(c.Trim())
                ?? throw new InvalidDataException($"{path}: unknown column '{c.Trim()}'")).ToArray();
            foreach (string line in lines.Skip(1))
            {
                var device = new UsbDeviceInfo();
                string[] values = line.Split(',');
                for (int i = 0; i < columns.Length && i < values.Length; i++)
                {
                    Type type = columns[i].PropertyType;
                    string value = values[i].Trim();
                    columns[i].SetValue(device, type.IsEnum ? Enum.Parse(type, value, true)
                        : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
                }
                devices.Add(device);
            }
            return devices;
        }
    }
}
