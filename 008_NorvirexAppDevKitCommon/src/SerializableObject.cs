/*
 * Converts data-contract objects to and from XML strings with DataContractSerializer. Null in
 * gives null out in both directions. Version is a DataMember, so derived contracts store it with
 * their own members.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Norvirex.AppDevKit.Common
{
    /// <summary>
    /// Base of the kit's data contracts: stores a version and turns objects into XML strings and back.
    /// </summary>
    [DataContract]
    public class SerializableObject
    {
        [DataMember]
        public int Version { get; set; }

        public SerializableObject() { }

        public SerializableObject(int version)
        {
            Version = version;
        }

        public static string SerializeToXmlString(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb))
            {
                // The serializer is built for the runtime type, not for the declared object type,
                // so a derived object writes its own members too.
                new DataContractSerializer(obj.GetType()).WriteObject(writer, obj);
            }
            return sb.ToString();
        }

        public static T DeserializeFrom<T>(string xml) where T : class
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                // Malformed XML, or a root element that does not match T's contract, makes
                // ReadObject throw. Nothing here catches it.
                return new DataContractSerializer(typeof(T)).ReadObject(reader) as T;
            }
        }

        /// <summary>
        /// No conversion happens. This overload is only a type check, giving null when obj is not a
        /// T.
        /// </summary>
        public static T DeserializeFrom<T>(SerializableObject obj) where T : class
        {
            return obj as T;
        }
    }
}
