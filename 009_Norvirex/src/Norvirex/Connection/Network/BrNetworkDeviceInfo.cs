/*
 * A plain property bag with no checks or logic. Every flag starts false, each number at 0 and each
 * string at null until a caller sets it.
 */
using System.Collections.Generic;
using Norvirex.Common.Device;

namespace Norvirex.Connection.Network
{
    /// <summary>
    /// What a network device told about itself over SNMP.
    /// </summary>
    public class BrNetworkDeviceInfo
    {
        public string IPAddress { get; set; }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string MACAddress { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is not null unless a caller assigns null.
        /// </summary>
        public List<string> AllNICMacAddresses { get; set; } = new List<string>();
        public string VendorName { get; set; }
        public string NodeName { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// UNDEFINED stays until a caller sets the printer type.
        /// </summary>
        public BrPrinterModelType PrinterType { get; set; } = BrPrinterModelType.UNDEFINED;
        public bool PrintSupport { get; set; }
        public bool ScanSupport { get; set; }
        public bool FaxSupport { get; set; }
        public bool DataControlSupport { get; set; }
        public bool StatusViaHttpSupport { get; set; }
        public bool RemoteCopySupport { get; set; }
        public bool MIBSetViaPhoenixSupport { get; set; }
        public bool FirmwareUpdateViaPhoenixSupport { get; set; }
        public bool PjlViaPhoenixSupport { get; set; }
        public bool QueryControlSupport { get; set; }
        public bool WorkflowSupport { get; set; }
        public bool BOCLogSupport { get; set; }
        public bool IsWiredLanConnection { get; set; }
        public int NumberOfButtonsForButtonRegistration { get; set; }
        public int ZaldenoAuthPanelType { get; set; }
        public bool SupportIPS { get; set; }
    }
}
