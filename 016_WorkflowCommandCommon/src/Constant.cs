using System.Runtime.Serialization;

namespace WorkflowCommand.Common
{
    /// <summary>
    /// These values are shared by every service part. Ports, pipe names and the mutex name must
    /// match on both ends of a connection. WorkflowServicePort is not readonly, so it can be
    /// reassigned at runtime.
    /// </summary>
    public static class Definition
    {
        /// <summary>
        /// Device service plugin number;
        /// </summary>
        public static readonly byte DeviceServicePluginNumber = 0x1;

        /// <summary>
        /// USBControl service plugin number
        /// </summary>
        public static readonly byte USBControlServicePluginNumber = 0x80;

        /// <summary>
        /// AppControl service plugin number
        /// </summary>
        public static readonly byte AppControlServicePluginNumber = 0x81;

        /// <summary>
        /// Workflow service plugin number
        /// </summary>
        public static readonly byte WorkflowServicePluginNumber = 0x82;


        /// <summary>
        /// Workflow service port
        /// </summary>
        public static int WorkflowServicePort = 54950;

        /// <summary>
        /// Workflow polling time - 分単位
        /// </summary>
        public static readonly int WorkflowPollingTime = 360;

        /// <summary>
        /// Workflow polling interval time - 秒単位
        /// </summary>
        public static readonly int WorkflowPollingIntervalTime = 60;

        /// <summary>
        /// USB Control pipe name
        /// </summary>
        public static readonly string USBControlPipeName = "USBControlServicePipe";

        /// <summary>
        /// USB Control pipe tcp port for Mac
        /// </summary>
        public static readonly int USBControlPipeTcpPortForMac = 60110;

        /// <summary>
        /// USB Control pipe service name
        /// </summary>
        public static readonly string USBControlPipeServiceName = ".";

        /// <summary>
        /// USBControl pipe timeout - millisecond
        /// </summary>
        public static readonly int USBControlPipeTimeout = 30000;

        /// <summary>
        /// AppControl pipe name
        /// </summary>
        public static readonly string AppControlPipeName = "AppControlServicePipe";

        /// <summary>
        /// AppControl pipe tcp port for Mac
        /// </summary>
        public static readonly int AppControlPipeTcpPortForMac = 60120;

        /// <summary>
        /// AppControl pipe service name
        /// </summary>
        public static readonly string AppControlPipeServiceName = ".";

        /// <summary>
        /// AppControl pipe timeout - millisecond
        /// </summary>
        public static readonly int AppControlPipeTimeout = 30000;

        /// <summary>
        /// Workflow pipe name
        /// </summary>
        public static readonly string WorkflowPipeName = "WorkflowServicePipe";

        /// <summary>
        /// Workflow pipe tcp port for Mac
        /// </summary>
        public static readonly int WorkflowPipeTcpPortForMac = 60130;

        /// <summary>
        /// Workflow pipe service name
        /// </summary>
        public static readonly string WorkflowPipeServiceName = ".";

        /// <summary>
        ///  Workflow pipe timeout - millisecond
        /// </summary>
        public static readonly int WorkflowPipeTimeout = 30000;

        /// <summary>
        /// Workflow mutex name.
        /// </summary>
        public static readonly string PushWorkflowMutexName = "PushWorkflowMutexName";

        /// <summary>
        /// Command kind
        /// </summary>
        public enum CommandKind : byte
        {
            /// <summary>
            /// The enum is byte-based, so every code must fit in 0x00–0xFF. The codes travel
            /// between the service parts, so existing values must not change.
            /// </summary>
            ListWorkflows = 0x00,
            GetWorkflowDetail,
            ExecuteWorkflow,
            ListWorkflowsForNetwork,
            ExecuteButtonWorkflow,
            ExecuteButtonWorkflowViaNetwork,
            /// <summary>
            /// Codes from 0x80 onward are set explicitly, apart from the implicitly numbered
            /// workflow commands. A new workflow command added after
            /// ExecuteButtonWorkflowViaNetwork takes 0x06; never insert one above it, or the codes
            /// already in use would shift.
            /// </summary>
            RegisterDevice = 0x80,
            UnregisterDevice = 0x81,
            ChangeNetworkServerInfo = 0x82,
            /// <summary>
            /// 0xFF is the top of the byte range and is reserved for the unknown case.
            /// </summary>
            UnknownCommand = 0xFF,
        }
    }

    /// <summary>
    /// Network connection information
    /// </summary>
    [DataContract]
    public class NetworkConnectionInformation
    {
        /// <summary>
        /// "NetworkType_IPAddress" string.
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// IP Address.
        /// </summary>
        [DataMember]
        public string IPAddress { get; set; }

        /// <summary>
        /// Display PC name.
        /// </summary>
        [DataMember]
        public string DisplayPCName { get; set; }

        /// <summary>
        /// Equals and GetHashCode are overridden together so instances behave consistently as
        /// dictionary keys and in set lookups.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Comparing exact runtime types means a derived instance never equals a base instance,
            // even when the fields match.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            NetworkConnectionInformation target = (NetworkConnectionInformation)obj;
            // Only ID and IPAddress decide equality; DisplayPCName is ignored, so two entries that
            // differ only in display name count as the same connection. GetHashCode must keep
            // using the same two fields.
            return (ID == target.ID && IPAddress == target.IPAddress);
        }

        public override int GetHashCode()
        {
            int? hashCode = ID?.GetHashCode() ^ IPAddress?.GetHashCode();
            return hashCode ?? 0;
        }
    }

    /// <summary>
    /// USB connection information
    /// </summary>
    [DataContract]
    public class USBConnectionInformation
    {
        /// <summary>
        /// "USBType_ProductID_SerialNumber" string.
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// Vendor ID from device descriptor.
        /// </summary>
        [DataMember]
        public int VendorID { get; set; }

        /// <summary>
        /// Product ID from device descriptor.
        /// </summary>
        [DataMember]
        public int ProductID { get; set; }

        /// <summary>
        /// Serial Number from device descriptor.
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }
    }
}
