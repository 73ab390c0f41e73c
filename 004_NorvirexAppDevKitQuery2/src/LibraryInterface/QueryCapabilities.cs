/*
 * Describes which query parameters a device supports and carries a serializable snapshot.
 * QueryCapabilities holds the supported QueryParam list and an internal QuerySerializableObject,
 * which GetSerializableObject returns typed as its base class. QuerySerializableObject stores the
 * device class name and the extra data converted to an XML string, and tags itself with version 1.
 */
namespace Norvirex.AppDevKit.Query2.LibraryInterface
{
    using Norvirex.AppDevKit.Common;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// どの種類の情報が取得されたかを表すクラス
    /// </summary>
    public class QueryCapabilities
    {
        public List<QueryParam> SupportParams { get; set; }

        /// <summary>
        /// This is assigned only internally and stays null until then, so GetSerializableObject can
        /// return null.
        /// </summary>
        internal QuerySerializableObject SerializedData { get; set; }

        public QueryCapabilities(List<QueryParam> supportParams = null)
        {
            this.SupportParams = supportParams;
        }

        public SerializableObject GetSerializableObject()
        {
            return this.SerializedData;
        }
    }

    /// <summary>
    /// シリアライズ可能なデータの記述方法を定義する
    /// </summary>
    internal class QuerySerializableObject : SerializableObject
    {
        private const int VERSION = 1;

        [DataMember]
        public string ExtraData { get; set; }
        [DataMember]
        public string DeviceClassName { get; set; }

        public QuerySerializableObject() : base() { }

        internal QuerySerializableObject(string deviceClassName, object extraData)
            : base(VERSION)
        {
            // The extra data is serialized at construction time, so later changes to the passed
            // object are not reflected in ExtraData.
            ExtraData = SerializableObject.SerializeToXmlString(extraData);
            DeviceClassName = deviceClassName;
        }
    }
}
