/*
 * Describes a discovered device and its connection as data contracts, and round-trips it through
 * an XML string. GetPersistentInfo serializes the whole object with SerializableObject. The string
 * constructor deserializes that text into a temporary instance and copies each member back.
 * Collections and the connection object start non-null and are reset to new empty ones when
 * restored data lacks them, so readers need no null checks on them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norvirex.AppDevKit.Common
{
    /// <summary>
    /// A device found by discovery; GetPersistentInfo/ctor(string) store and restore it as XML.
    /// </summary>
    [DataContract]
    public class DeviceInfo
    {
        /// <summary>
        /// Available is the first member (0), so an unset State reads as Available.
        /// </summary>
        public enum DeviceState
        {
            Available,
            Driverless,
        }

        [DataMember] public string ModelName { get; set; }
        [DataMember] public string VendorName { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public DeviceConnectionInfo ConnectionInfo { get; set; } = new DeviceConnectionInfo();
        [DataMember] public DeviceCategory Category { get; set; } = DeviceCategory.Unclassified;
        [DataMember] public List<SupportFunction> SupportedFunctions { get; set; } = new List<SupportFunction>();
        [DataMember] public PanelType PanelType { get; set; }
        [DataMember] public DeviceState State { get; set; }
        [DataMember] public int NumberOfButtonsForButtonRegistration { get; set; }
        [DataMember] public ZaldenoAuthPanelType ZaldenoAuthPanelType { get; set; }

        /// <summary>The same device over the same interface gives the same ID.</summary>
        public string UniqueID => ConnectionInfo?.Interface + "_" + SerialNumber;

        public DeviceInfo() { }

        /// <summary>
        /// persistentInfo must be a string from GetPersistentInfo. Null or empty makes
        /// DeserializeFrom return null, and the first copy below then throws
        /// NullReferenceException. Malformed XML throws from the serializer.
        /// </summary>
        public DeviceInfo(string persistentInfo)
        {
            var stored = SerializableObject.DeserializeFrom<DeviceInfo>(persistentInfo);
            ModelName = stored.ModelName;
            VendorName = stored.VendorName;
            SerialNumber = stored.SerialNumber;
            // DataContractSerializer runs no constructors or field initializers, so members
            // missing from the XML come back null. These fallbacks restore the empty defaults.
            ConnectionInfo = stored.ConnectionInfo ?? new DeviceConnectionInfo();
            Category = stored.Category;
            SupportedFunctions = stored.SupportedFunctions ?? new List<SupportFunction>();
            PanelType = stored.PanelType;
            State = stored.State;
            NumberOfButtonsForButtonRegistration = stored.NumberOfButtonsForButtonRegistration;
            ZaldenoAuthPanelType = stored.ZaldenoAuthPanelType;
        }

        /// <summary>
        /// The XML holds every DataMember, including ConnectionInfo's nested members. UniqueID has
        /// no DataMember, so it is not stored and is computed again after restoring.
        /// </summary>
        public string GetPersistentInfo()
        {
            return SerializableObject.SerializeToXmlString(this);
        }
    }

    /// <summary>
    /// Serialized as part of DeviceInfo. AllNICMACAddresses starts as an empty list, while the
    /// string members start null.
    /// </summary>
    [DataContract]
    public class DeviceConnectionInfo
    {
        [DataMember] public ConnectionType Interface { get; set; }
        [DataMember] public string IPAddress { get; set; }
        [DataMember] public string NodeName { get; set; }
        [DataMember] public string MACAddress { get; set; }
        [DataMember] public string Location { get; set; }
        [DataMember] public List<string> AllNICMACAddresses { get; set; } = new List<string>();
        [DataMember] public bool IsWiredLanConnection { get; set; }
        [DataMember] public int VendorID { get; set; }
        [DataMember] public int ProductID { get; set; }
    }
}
