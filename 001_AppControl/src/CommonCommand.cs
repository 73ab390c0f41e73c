/*
 * Supplies the shared header fields and byte-reading helpers for command frames, plus JSON and
 * text-encoding helpers used to build payloads. The parsing constructor records the stream
 * position and reads Category and CommandKind, and derived constructors continue from there with
 * ReadInteger and ReadDataBlock. Each helper checks that enough bytes remain before it reads, so a
 * short frame raises InsufficientProtocolDataException rather than returning a partial value.
 * Derived constructors catch that exception and rethrow it with StreamStartPos, so the caller
 * knows where the frame began.
 */
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;

namespace AppControl
{
    public abstract class CommonCommand
    {
        public abstract byte[] ToByteArray();
        public byte Category { get; set; }
        public byte CommandKind { get; set; }
        /// <summary>
        /// Position of the first header byte; it becomes the rollback point when the frame is
        /// incomplete.
        /// </summary>
        protected int StreamStartPos { get; set; }
        protected CommonCommand(MemoryStream ms)
        {
            StreamStartPos = (int)ms.Position;
            try
            {
                Category = (byte)ReadInteger(ms, 1);
                CommandKind = (byte)ReadInteger(ms, 1);
            }
            catch (InsufficientProtocolDataException)
            {
                throw new InsufficientProtocolDataException(StreamStartPos);
            }
        }

        protected CommonCommand()
        {
        }

        /// <summary>
        /// Reads byteLength bytes as a little-endian value. Example: bytes 0x34 then 0x12 with
        /// byteLength 2 give 0x34 * 1 + 0x12 * 256 = 4660.
        /// </summary>
        protected static int ReadInteger(MemoryStream stream, int byteLength)
        {
            // The check comes first, so no bytes are consumed when the frame is short.
            if (stream.Length - stream.Position < byteLength)
            {
                throw new InsufficientProtocolDataException();
            }

            int ret = 0;
            int shift = 1;

            for (int index = 0; index < byteLength; index++)
            {
                int data = stream.ReadByte() & 0xff;
                ret += (data * shift);
                shift *= 256;
            }

            return ret;
        }

        protected static byte[] ReadDataBlock(MemoryStream stream, int length)
        {
            if (stream.Length - stream.Position < length)
            {
                throw new InsufficientProtocolDataException();
            }

            if (length > 0)
            {
                byte[] byteData = new byte[length];
                stream.Read(byteData, 0, length);
                return byteData;
            }

            // A length of zero or less returns null rather than an empty array.
            return null;
        }

        #region Static-shared methods
        /// <summary>
        /// Serializes info with DataContractJsonSerializer for the static type T and returns the
        /// JSON as a UTF-8 string.
        /// </summary>
        public static string SerializeToJson<T>(T info)
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                serializer.WriteObject(ms, info);
                byte[] json = ms.ToArray();
                return Encoding.UTF8.GetString(json, 0, json.Length);
            }
        }
        /// <summary>
        /// Returns null when the deserialized object is not a T.
        /// </summary>
        public static T DeserializeFromJson<T>(string jsonStr) where T : class
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                return serializer.ReadObject(ms) as T;
            }
        }

        public static byte[] ConvertStringToByteArray(string str, CodePage codePage = CodePage.UTF_8)
        {
            // The CodePage enum value is passed as the numeric code page identifier.
            Encoding enc = Encoding.GetEncoding((ushort)codePage);
            if (enc == null)
                enc = Encoding.UTF8;
            return enc.GetBytes(str);
        }

        public static string ConvertByteArrayToString(byte[] bytes, CodePage codePage = CodePage.UTF_8)
        {
            Encoding enc = Encoding.GetEncoding((ushort)codePage);
            if (enc == null)
                enc = Encoding.UTF8;
            return enc.GetString(bytes);
        }

        #endregion Static-shared methods
    }
}
