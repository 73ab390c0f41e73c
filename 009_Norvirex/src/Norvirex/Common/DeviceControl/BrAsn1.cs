/*
 * Encodes and decodes the BER forms SNMP messages use. BrAsn1 holds the byte-level helpers. Tlv
 * wraps content in a tag and length, and Sequence joins already encoded items under one tag. The
 * integer and OID helpers convert between values and content octets, and Read walks a buffer one
 * TLV at a time. Each node class wraps one decoded value. Decode picks the class from the tag, and
 * Encode writes the node back through Tlv with the tag it was read with, so an application type
 * keeps its tag on re-encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Norvirex.Common.DeviceControl
{
    /// <summary>
    /// A BER-encoded ASN.1 value as SNMP carries it in a varbind.
    /// </summary>
    public abstract class BrAsn1Node
    {
        public abstract byte Tag { get; }

        protected abstract byte[] GetContent();

        public byte[] Encode()
        {
            return BrAsn1.Tlv(Tag, GetContent());
        }

        /// <summary>
        /// INTEGER and the unsigned application types (Counter32, Gauge32, TimeTicks) read as
        /// BrAsn1Integer, OCTET STRING and IpAddress as BrAsn1OctetString, anything else
        /// (NULL, OID, the v2c exceptions) as BrAsn1Null with its tag.
        /// </summary>
        public static BrAsn1Node Decode(byte tag, byte[] content)
        {
            switch (tag)
            {
                case BrAsn1.INTEGER:
                case 0x41:
                case 0x42:
                case 0x43:
                    // The unsigned application types go through the signed conversion, so values
                    // above int.MaxValue wrap. For example, content 00 FF FF FF FF reads as
                    // 4294967295 in the long accumulator, and the cast to int turns it into -1.
                    return new BrAsn1Integer(tag, BrAsn1.ToInteger(content));
                case BrAsn1.OCTET_STRING:
                case 0x40:
                    return new BrAsn1OctetString(tag, content);
                default:
                    // Only the tag survives here, OBJECT IDENTIFIER and SEQUENCE included. The
                    // content is dropped, so encoding such a node gives empty content.
                    return new BrAsn1Null(tag);
            }
        }
    }

    public class BrAsn1Integer : BrAsn1Node
    {
        private readonly byte _tag;
        private readonly int _value;

        /// <summary>
        /// Public construction always uses the universal INTEGER tag. The tag-taking constructor is
        /// internal and is used by Decode.
        /// </summary>
        public BrAsn1Integer(int value) : this(BrAsn1.INTEGER, value) { }

        internal BrAsn1Integer(byte tag, int value)
        {
            _tag = tag;
            _value = value;
        }

        public override byte Tag => _tag;

        public int GetValue() => _value;

        /// <summary>
        /// Encode writes the value in shortest two's-complement form, whatever tag the node
        /// carries.
        /// </summary>
        protected override byte[] GetContent() => BrAsn1.FromInteger(_value);
    }

    public class BrAsn1OctetString : BrAsn1Node
    {
        private readonly byte _tag;
        private readonly byte[] _value;

        public BrAsn1OctetString(byte[] value) : this(BrAsn1.OCTET_STRING, value) { }

        /// <summary>
        /// A null string becomes empty content.
        /// </summary>
        public BrAsn1OctetString(string value) : this(Encoding.UTF8.GetBytes(value ?? "")) { }

        internal BrAsn1OctetString(byte tag, byte[] value)
        {
            _tag = tag;
            // Null becomes an empty array, so GetValue and Encode never see null. The array passed
            // in is stored as it is, and GetValue returns that same array.
            _value = value ?? new byte[0];
        }

        public override byte Tag => _tag;

        public byte[] GetValue() => _value;

        /// <summary>
        /// The octets as UTF-8 text (ASCII included), without trailing NULs.
        /// </summary>
        public string GetStringValue() => Encoding.UTF8.GetString(_value).TrimEnd('\0');

        protected override byte[] GetContent() => _value;
    }

    /// <summary>
    /// NULL (the value of a GET varbind) and the v2c exceptions noSuchObject (0x80),
    /// noSuchInstance (0x81) and endOfMibView (0x82).
    /// </summary>
    public class BrAsn1Null : BrAsn1Node
    {
        private readonly byte _tag;

        public BrAsn1Null(byte tag = BrAsn1.NULL)
        {
            _tag = tag;
        }

        public override byte Tag => _tag;

        /// <summary>
        /// Only the three v2c exception tags count. A plain NULL (0x05), or any other tag Decode
        /// folds into this class, is not an exception.
        /// </summary>
        public bool IsException => _tag >= 0x80 && _tag <= 0x82;

        /// <summary>
        /// Content is always empty, so a plain NULL encodes as the two bytes 05 00.
        /// </summary>
        protected override byte[] GetContent() => new byte[0];
    }

    public static class BrAsn1ProtocolDataUnit
    {
        /// <summary>
        /// These values are the tags of the SNMP PDU's outer constructed element. For example, a
        /// GetRequest wraps its fields under 0xA0.
        /// </summary>
        public enum Function : byte
        {
            GetRequest = 0xA0,
            GetNextRequest = 0xA1,
            GetResponse = 0xA2,
            SetRequest = 0xA3,
        }
    }

    /// <summary>
    /// BER encoding and decoding of the few ASN.1 forms SNMP v1/v2c uses.
    /// </summary>
    internal static class BrAsn1
    {
        public const byte INTEGER = 0x02;
        public const byte OCTET_STRING = 0x04;
        public const byte NULL = 0x05;
        public const byte OBJECT_IDENTIFIER = 0x06;
        public const byte SEQUENCE = 0x30;

        /// <summary>
        /// A length below 128 uses the short form, one byte. A longer one uses 0x80 plus the count
        /// of length bytes, then the length big-endian. For example, 300 content bytes give the
        /// header tag, 82 01 2C.
        /// </summary>
        public static byte[] Tlv(byte tag, byte[] content)
        {
            var ms = new MemoryStream();
            ms.WriteByte(tag);
            int len = content.Length;
            if (len < 0x80)
            {
                ms.WriteByte((byte)len);
            }
            else
            {
                var lenBytes = new List<byte>();
                for (; len > 0; len >>= 8)
                {
                    lenBytes.Insert(0, (byte)(len & 0xFF));
                }
                ms.WriteByte((byte)(0x80 | lenBytes.Count));
                ms.Write(lenBytes.ToArray(), 0, lenBytes.Count);
            }
            ms.Write(content, 0, content.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Each item must already be a complete TLV. The items are written back to back and the
        /// total becomes one TLV, so nested structures are built from the inside out.
        /// </summary>
        public static byte[] Sequence(byte tag, params byte[][] items)
        {
            var ms = new MemoryStream();
            foreach (var item in items)
            {
                ms.Write(item, 0, item.Length);
            }
            return Tlv(tag, ms.ToArray());
        }

        /// <summary>
        /// Emits bytes from the least significant upward until what remains is pure sign extension
        /// of the leading byte. The result is the shortest two's-complement form. Examples: 127
        /// gives 7F, 128 gives 00 80 (a lone 80 would read as negative), -1 gives FF, -129 gives FF
        /// 7F and 0 gives 00.
        /// </summary>
        public static byte[] FromInteger(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)(value & 0xFF));
                value >>= 8;
            }
            while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
            return bytes.ToArray();
        }

        /// <summary>
        /// The accumulator starts at -1 when the first byte's top bit is set, so shifting the bytes
        /// in sign-extends. FF 7F reads as -129 and 00 80 as 128. Empty content reads as 0, and
        /// only the low 32 bits survive the final cast.
        /// </summary>
        public static int ToInteger(byte[] content)
        {
            if (content.Length == 0)
            {
                return 0;
            }
            long value = (content[0] & 0x80) != 0 ? -1 : 0;
            foreach (byte b in content)
            {
                value = (value << 8) | b;
            }
            return unchecked((int)value);
        }

        public static byte[] FromOid(string oid)
        {
            var parts = oid.Trim('.').Split('.');
            var ms = new MemoryStream();
            ms.WriteByte((byte)(uint.Parse(parts[0]) * 40 + (parts.Length > 1 ? uint.Parse(parts[1]) : 0)));
            for (int i = 2; i < parts.Length; i++)
            {
                uint n = uint.Parse(parts[i]);
                var groups = new List<byte> { (byte)(n & 0x7F) };
                for (n >>= 7; n > 0; n >>= 7)
                {
                    groups.Insert(0, (byte)(0x80 | (n & 0x7F)));
                }
                ms.Write(groups.ToArray(), 0, groups.Count);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Splits the first octet back by 40, then gathers 7 bits per octet until an octet with bit
        /// 7 clear ends the arc. For example, 2B 06 01 gives 1.3.6.1. Octets after the last
        /// completed arc, all with bit 7 set, add no arc. Empty content gives an empty string.
        /// </summary>
        public static string ToOid(byte[] content)
        {
            if (content.Length == 0)
            {
                return "";
            }
            var sb = new StringBuilder();
            sb.Append(content[0] / 40).Append('.').Append(content[0] % 40);
            uint n = 0;
            for (int i = 1; i < content.Length; i++)
            {
                n = (n << 7) | (uint)(content[i] & 0x7F);
                if ((content[i] & 0x80) == 0)
                {
                    sb.Append('.').Append(n);
                    n = 0;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads one TLV at pos and moves pos past it; throws on truncated input.
        /// </summary>
        public static byte[] Read(byte[] data, ref int pos, out byte tag)
        {
            tag = data[pos++];
            int len = data[pos++];
            if ((len & 0x80) != 0)
            {
                int count = len & 0x7F;
                len = 0;
                for (int i = 0; i < count; i++)
                {
                    len = (len << 8) | data[pos++];
                }
            }
            if (len < 0 || pos + len > data.Length)
            {
                throw new FormatException("BER length exceeds the data");
            }
            var content = new byte[len];
            Array.Copy(data, pos, content, 0, len);
            pos += len;
            return content;
        }

        /// <summary>
        /// Checks the structure while walking a message. pos has already moved past the TLV when a
        /// tag mismatch throws, because it is a ref argument.
        /// </summary>
        public static byte[] Read(byte[] data, ref int pos, byte expectedTag)
        {
            var content = Read(data, ref pos, out byte tag);
            if (tag != expectedTag)
            {
                throw new FormatException($"BER tag 0x{tag:X2} where 0x{expectedTag:X2} was expected");
            }
            return content;
        }
    }
}
