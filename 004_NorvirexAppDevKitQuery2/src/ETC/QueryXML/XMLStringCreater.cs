/*
 * Serializes any object to an XML string with XmlSerializer, using the object's runtime type so
 * that members of derived types are included. A null argument throws at GetType.
 */
using System.IO;
using System.Xml.Serialization;

namespace Norvirex.AppDevKit.Query2.ETC.QueryXML
{
    public class XMLStringCreater
    {
        public static string Create(object obj)
        {
            using (var stringWriter = new StringWriter())
            {
                var serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(stringWriter, obj);
                return stringWriter.ToString();
            }
        }
    }
}
