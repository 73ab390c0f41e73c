/*
 * Adds extension-method forms of SerializableObject's static XML serialize and deserialize calls,
 * passing each argument through unchanged.
 */
using Norvirex.AppDevKit.Common;

namespace Norvirex.AppDevKit.Query2.ETC.Serialize
{
    public static class SerializableExtension
    {
        public static string SerializeToXmlString(this SerializableObject obj)
        {
            return SerializableObject.SerializeToXmlString((object)obj);
        }

        public static T DeserializeFrom<T>(this string  data) where T : class
        {
            return SerializableObject.DeserializeFrom<T>(data);
        }
    }
}
