/*
 * Wraps what is needed to rebuild print state later: the device's persistent info plus
 * capabilities and an extra object, each stored as a serialized string under format version 1. The
 * parameterless constructor serves deserialization, and the internal one fills all three fields.
 */
using Norvirex.AppDevKit.Common;
using System.Security;
using System.Runtime.Serialization;

namespace Norvirex.AppDevKit.Print
{
    [DataContract]
    class PrintSerializableObject : SerializableObject
    {
        #region MEMBER_CONST_VARIABLES

        private const int VERSION = 1;
        #endregion

        #region INSTANCE_MEMBERS

        [DataMember]
        public string DevicePersistentInfo { get; set; }
        [DataMember]
        public string Capabilities { get; set; }
        [DataMember]
        public string ExtraData { get; set; }

        public PrintSerializableObject()
        {}

        internal PrintSerializableObject(DeviceInfo devInfo, PrintCapabilities caps, object extraData) : base(VERSION)
        {
            DevicePersistentInfo = devInfo.GetPersistentInfo();
            Capabilities = SerializeToXmlString(caps);
            ExtraData = SerializeToXmlString(extraData);
        }

        #endregion
    }
}
