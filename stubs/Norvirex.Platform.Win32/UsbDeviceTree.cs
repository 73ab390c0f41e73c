// Stand-in for what Windows' SetupAPI / configuration manager (device nodes, their properties) and the
// devices' "Device Parameters" registry keys show of the USB bus, which this machine lacks. It answers
// from the same device-list file as BrUsb. Each listed device is a root node "USB\VID_xxxx&PID_yyyy\<serial>";
// a device with only PrintSupport is bound to usbprint itself, any other is a composite device (usbccgp)
// whose interface nodes are MI_00 (usbprint, if PrintSupport), MI_01 (usbscan, if ScanSupport, described
// by "<VendorName> <ModelName>") and MI_02 (WinUSB with the HTTP-to-USB bridge's interface GUID, if
// HttpOverUsbSupport). A usbprint node's child is "USBPRINT\<VendorName><ModelName>\..." whose PortName
// parameter is VirtualPrinterPort (default USB001).
using System.Collections.Generic;
using System.Linq;

namespace Norvirex.Platform.Win32
{
    public static class UsbDeviceTree
    {
        /// <summary>Device property codes (the CM_DRP_ values) GetProperty answers.</summary>
        public const uint DeviceDescription = 1, Service = 5;

        private const string BridgeInterfaceGuid = "{1f3c350a-9158-4e2b-942a-34476689d778}";

        private class Node
        {
            public uint Handle, Parent;
            public string Id, Service, Description;
            public Dictionary<string, object> Parameters = new Dictionary<string, object>();
        }

        /// <summary>The root nodes of the present devices.</summary>
        public static List<uint> PresentDevices() => Nodes().Where(n => n.Parent == 0).Select(n => n.Handle).ToList();

        /// <summary>The node's device instance ID; null when there is no such node.</summary>
        public static string GetDeviceID(uint devInst) => Find(devInst)?.Id;

        public static bool GetChild(uint devInst, out uint child) => Found(Nodes().FirstOrDefault(n => n.Parent == devInst && devInst != 0), out child);

        public static bool GetSibling(uint devInst, out uint sibling)
        {
            var node = Find(devInst);
            return Found(node == null ? null : Nodes().FirstOrDefault(n => n.Parent == node.Parent && n.Handle > devInst), out sibling);
        }

        public static bool GetParent(uint devInst, out uint parent)
        {
            parent = Find(devInst)?.Parent ?? 0;
            return parent != 0;
        }

        /// <summary>A device property (DeviceDescription or Service); null when the node has none.</summary>
        public static string GetProperty(uint devInst, uint property)
        {
            var node = Find(devInst);
            return property == Service ? node?.Service : property == DeviceDescription ? node?.Description : null;
        }

        /// <summary>A value of the device's "Device Parameters" key, by device instance ID; null when absent.</summary>
        public static object GetDeviceParameter(string deviceInstanceId, string valueName)
        {
            var node = Nodes().FirstOrDefault(n => string.Equals(n.Id, deviceInstanceId, System.StringComparison.OrdinalIgnoreCase));
            return node != null && node.Parameters.TryGetValue(valueName, out object value) ? value : null;
        }

        private static Node Find(uint devInst) => Nodes().FirstOrDefault(n => n.Handle == devInst);

        private static bool Found(Node node, out uint handle)
        {
            handle = node?.Handle ?? 0;
            return node != null;
        }

        // Handles: device i's root is (i + 1) * 16, its interfaces and printer nodes follow it.
        private static List<Node> Nodes()
        {
            var nodes = new List<Node>();
            var devices = BrUsb.ReadDeviceList();
            for (int i = 0; i < devices.Count; i++)
            {
                var d = devices[i];
                string ids = $"VID_{d.VendorID:X4}&PID_{d.ProductID:X4}";
                var root = new Node { Handle = (uint)(i + 1) * 16, Id = $@"USB\{ids}\{d.SerialNumber}" };
                nodes.Add(root);
                uint next = root.Handle + 1;
                Node Add(Node parent, string id, string service, string description = null)
                {
                    var node = new Node { Handle = next++, Parent = parent.Handle, Id = id, Service = service, Description = description };
                    nodes.Add(node);
                    return node;
                }
                void AddPrinter(Node parent)
                {
                    var printer = Add(parent, $@"USBPRINT\{d.VendorName}{d.ModelName?.Replace(' ', '_')}\7&{d.SerialNumber}&0&USB001", null);
                    printer.Parameters["PortName"] = string.IsNullOrEmpty(d.VirtualPrinterPort) ? "USB001" : d.VirtualPrinterPort;
                }
                if (d.PrintSupport && !d.ScanSupport && !d.HttpOverUsbSupport)
                {
                    root.Service = "usbprint";
                    AddPrinter(root);
                    continue;
                }
                root.Service = "usbccgp";
                if (d.PrintSupport)
                    AddPrinter(Add(root, $@"USB\{ids}&MI_00\6&{d.SerialNumber}&0&0000", "usbprint"));
                if (d.ScanSupport)
                    Add(root, $@"USB\{ids}&MI_01\6&{d.SerialNumber}&0&0001", "usbscan", $"{d.VendorName} {d.ModelName}");
                if (d.HttpOverUsbSupport)
                    Add(root, $@"USB\{ids}&MI_02\6&{d.SerialNumber}&0&0002", "WinUSB", "HTTP-to-USB interface")
                        .Parameters["DeviceInterfaceGUID"] = BridgeInterfaceGuid;
            }
            return nodes;
        }
    }
}
