/*
 * Encodes a get or set request into an ASCII-hex string and decodes an ASCII-hex reply back into
 * an instance. ToAsciiHex writes the command byte and then the OID part from GenerateOidString: a
 * flag, a segment count and four-digit segments. For Set only, it then adds the value part from
 * GenerateValueString: a type code, a byte count and the value bytes. FromAsciiHex walks the same
 * layout with a running position, reading an extra error byte when the command is a reply, and
 * maps wire error codes to ErrorType through ErrorDic. Both directions share the OID prefix and
 * flag constants, so each prefix and its flag must stay paired in both chains of checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Norvirex.AppDevKit.Print
{
    /**
    <summary>DMInfo Class(build Ascii-Hex request from parameters or parse Ascii-Hex to get parameter)</summary>
    <code>
    // Request message : 04018223000004819100000001
    // Command : Set Command
    // Target Object : .1.3.6.1.4.1.2435.2.3.9.1.2.1.1.18.4.0
    // Send Buffer Data Type : int
    // Send Buffer Length : 4
    // Send Buffer Message : 1

    // Response message : 8400
    // Command : Reply Set Command
    // Error Code : No Error

    // Response message : 843001000600020518610000018C8508623BD9F10508623BD9F72300000000
    // Command : Reply Get Command
    // Error Code : No Error
    // Response Received Object : .1.3.6.1.4.1.2435.2.3.9.1.2.1.1.0
    // Received Buffer Data Type : String
    // Received Buffer Length : 48
    // Received Buffer Message : 2018/04/30 18:16:19(5086 23BD9F1) 2018/04/30 18:16:19(5087 23BD9F7)
    <code>
    **/
    class DmInfoParam
    {
        /// <summary>Error Type enum</summary>
        public enum ErrorType
        {
            /// <summary>No error</summary>
            None = 0x00,
            /// <summary>Unknown command specified</summary>
            UnknownCommand = 0x01,
            /// <summary>Data length out of range</summary>
            BufferOverflow = 0x02,
            /// <summary>Processing error on device</summary>
            ExecutionError = 0x03,
            /// <summary>Unknown object specified</summary>
            UnknownOid = 0x04,
            /// <summary>Unsupported object specified</summary>
            UnsupportedOperation = 0x05,
            /// <summary>Value out of required range specified</summary>
            InvalidValue = 0x06,
            /// <summary>Request message syntax error</summary>
            InvalidSyntax = 0x07
        }

        /// <summary>Command type enum</summary>
        public enum PMLCommandType
        {
            /// <summary>Get</summary>
            Get = 0x00,
            /// <summary>Set</summary>
            Set = 0x04,
            /// <summary>Get response</summary>
            ReplyGet = 0x80,
            /// <summary>Set response</summary>
            ReplySet = 0x84
        }

        /// <summary>Type of value to be set/by gotten</summary>
        public enum PMLValueType
        {
            /// <summary>Signed Integer</summary>
            SignedInteger = 0x08,
            /// <summary>Binary</summary>
            Binary = 0x10,
            /// <summary>String</summary>
            String = 0x14
        }

        /// <summary>
        /// Maps the error byte of a reply to ErrorType; the wire codes differ from the enum values,
        /// e.g. 0x83 becomes UnknownOid (4). A byte that is not a key here, such as 0x86, makes the
        /// lookup in FromAsciiHex throw, and that call then returns null.
        /// </summary>
        static readonly Dictionary<byte, ErrorType> ErrorDic = new Dictionary<byte, ErrorType>() {
            {0x00,ErrorType.None},
            {0x80,ErrorType.UnknownCommand},
            {0x81,ErrorType.BufferOverflow},
            {0x82,ErrorType.ExecutionError},
            {0x83,ErrorType.UnknownOid},
            {0x84,ErrorType.UnsupportedOperation},
            {0x85,ErrorType.InvalidValue},
            {0x88,ErrorType.InvalidSyntax}
        };

        /// <summary>
        /// Same byte values as PMLCommandType.Get and Set; these are the bytes written as the first
        /// two hex digits of a request.
        /// </summary>
        static readonly byte COMMAND_GET = 0x00;
        static readonly byte COMMAND_SET = 0x04;

        /// <summary>
        /// Flag byte written before the OID segments to say which prefix was stripped; FromAsciiHex
        /// reverses it with the same constants.
        /// </summary>
        static readonly byte OIDFLAG_BR_MIB = 0x00;
        static readonly byte OIDFLAG_STANDARD_MIB = 0x01;
        static readonly byte OIDFLAG_XCD_MIB = 0x02;
        static readonly byte OIDFLAG_HP_MIB = 0x03;

        /// <summary>
        /// Each prefix ends with a dot, so removing it leaves the bare segments (e.g.
        /// "1.3.6.1.2.1.25.3" becomes "25.3"), and appending it on parse needs no extra separator.
        /// </summary>
        static readonly String OID_BR_MIB = "1.3.6.1.4.1.2435.";
        static readonly String OID_STANDARD_MIB = "1.3.6.1.2.1.";
        static readonly String OID_XCD_MIB = "1.3.6.1.4.1.1240.";
        static readonly String OID_HP_MIB = "1.3.6.1.4.1.11.";

        /// <summary>Object Identifier</summary>
        public string Oid { get; set; }
        /// <summary>Command type</summary>
        public PMLCommandType PMLCommand { get; set; }
        /// <summary>Value type of value to set/by gotten</summary>
        public PMLValueType ValueType { get; set; }
        /// <summary>Value to set/by gotten</summary>
        public object Value { get; set; }
        /// <summary>Error code</summary>
        public ErrorType Error { get; set; }

        /**
        <summary>Constructor</summary>
        <param name="type">Command type</param>
        **/
        public DmInfoParam(PMLCommandType type)
        {
            // Only the command is fixed here; Oid, ValueType and Value are set afterwards by the
            // caller or by FromAsciiHex.
            PMLCommand = type;
        }

        /**
        <summary>Generate ASCII-HEX format string from member parameters</summary>
        **/
        public String ToAsciiHex()
        {
            // Checked before anything is built, so a Set never goes out without its value part; a
            // Get ignores Value entirely.
            if (PMLCommand == PMLCommandType.Set && Value == null)
            {
                throw new Exception("Set request with no parameter!");
            }
            StringBuilder builder = new StringBuilder();
            builder.Append(GenerateCommandString(PMLCommand));
            builder.Append(GenerateOidString(Oid));
            // Get requests end after the OID part; only Set carries a value block.
            if (PMLCommand == PMLCommandType.Set)
            {
                builder.Append(GenerateValueString(ValueType, Value));
            }
            return builder.ToString();
        }

        /**
        <summary>Generates command bytes ASCII-HEX format string</summary>
        **/
        static string GenerateCommandString(PMLCommandType type)
        {
            // Every command other than Set, including both reply types, encodes as the Get byte
            // "00".
            if (PMLCommandType.Set.Equals(type))
            {
                return COMMAND_SET.ToString("X2");
            }
            else
            {
                return COMMAND_GET.ToString("X2");
            }
        }

        /**
        <summary>Generate OID-related ASCII-HEX format stirng</summary>
        <param name="Oid">Request OID</param>
        **/
        static String GenerateOidString(String Oid)
        {
            StringBuilder builder = new StringBuilder();
            String oidflag = null;
            String oidLength = null;
            String oidValues = null;
            String oidValuesToArray = null;
            // Prefixes are tested in this order and the first match wins; an OID under none of
            // them throws, and ToAsciiHex passes that exception on to its caller.
            if (Oid.StartsWith(OID_BR_MIB))
            {
                oidflag = OIDFLAG_BR_MIB.ToString("X2");
                oidValues = Oid.Replace(OID_BR_MIB, "");
            }
            else if (Oid.StartsWith(OID_STANDARD_MIB))
            {
                oidflag = OIDFLAG_STANDARD_MIB.ToString("X2");
                oidValues = Oid.Replace(OID_STANDARD_MIB, "");
            }
            else if (Oid.StartsWith(OID_XCD_MIB))
            {
                oidflag = OIDFLAG_XCD_MIB.ToString("X2");
                oidValues = Oid.Replace(OID_XCD_MIB, "");
            }
            else if (Oid.StartsWith(OID_HP_MIB))
            {
                oidflag = OIDFLAG_HP_MIB.ToString("X2");
                oidValues = Oid.Replace(OID_HP_MIB, "");
            }
            else
            {
                throw new Exception("Invalid OID was specified.");
            }

            // Segment count written as at least two hex digits, e.g. "25.3" gives "02";
            // FromAsciiHex reads this byte as the number of four-digit groups that follow.
            oidLength = oidValues.Split('.').Length.ToString("X2");
            // Each segment becomes exactly four hex digits, matching the fixed four-character
            // reads in FromAsciiHex; "25.3" yields "0019" and "0003", so the whole OID part is
            // "010200190003". int.Parse throws on an empty or non-numeric segment.
            var oidKV = oidValues.Split('.').ToList().Select(item => int.Parse(item).ToString("X4"));
            oidValuesToArray = string.Join("", oidKV.ToArray());

            builder.Append(oidflag).Append(oidLength).Append(oidValuesToArray);
            return builder.ToString();
        }

        /**
        <summary>Convert set buffer value into ASCII-HEX format string</summary>
        <param name="valueType">Value type</param>
        <param name="input">Value to set</param>
        **/
        static String GenerateValueString(PMLValueType valueType, object input)
        {
            // Integers are written big-endian in the fewest whole bytes: 300 gives hex "12C",
            // padded to "012C" with length 2, so the block is "0802012C"; 1 gives "080101".
            if (valueType == PMLValueType.SignedInteger)
            {
                StringBuilder builder = new StringBuilder();
                byte keyCode = (byte)valueType;
                int num = Convert.ToInt32(input);
                string hex = num.ToString("X");
                string hexInASCII;
                if ((hex.Length % 2) == 1)
                {
                    hexInASCII = ("0" + hex);
                }
                else
                {
                    hexInASCII = hex;
                }
                // The length counts bytes, which is half the number of hex digits.
                string bufferSizeInHex = (hexInASCII.Length / 2).ToString("X2");

                builder.Append(keyCode.ToString("X2")).Append(bufferSizeInHex).Append(hexInASCII);
                return builder.ToString();
            }
            else if (valueType == PMLValueType.Binary)
            {
                StringBuilder builder = new StringBuilder();
                byte keyCode = (byte)valueType;
                // Binary input is taken as a byte array; {0x0A, 0xFF} gives "10020AFF".
                byte[] array = input as byte[];
                string values = string.Join("", array.Select(e => e.ToString("X02").ToUpper()).ToArray());
                string bufferSizeInHex = (values.Length / 2).ToString("X2");
                builder.Append(keyCode.ToString("X2")).Append(bufferSizeInHex).Append(values);
                return builder.ToString();
            }
            else
            {
                // String values are sent as their bytes in hex, after the type code and length.
                StringBuilder builder = new StringBuilder();
                byte keyCode = (byte)valueType;
                // Text is encoded as UTF-8, so the length counts bytes, not characters: "AB" gives
                // "14024142".
                byte[] array = Encoding.UTF8.GetBytes(input.ToString());
                string values = string.Join("", array.Select(e => e.ToString("X2")).ToArray());
                string bufferSizeInHex = array.Length.ToString("X2");
                builder.Append(keyCode.ToString("X2")).Append(bufferSizeInHex).Append(values);
                return builder.ToString();
            }
        }

        /**
        <summary>Generate DMInfo class from ASCII-HEX format string</summary>
        <param name="asciihex">ASCII-HEX representation string of responce message</param>
        **/
        public static DmInfoParam FromAsciiHex(String asciihex)
        {
            try
            {
                // Fewer than four digits cannot hold a command and an error byte; the exception
                // goes to the catch below, which returns null.
                if (asciihex.Length < 4)
                {
                    throw new ArgumentException();
                }

                int pos = 0;
                byte tempbyte = Convert.ToByte(asciihex.Substring(pos, 2), 0x10);
                PMLCommandType command = (PMLCommandType)tempbyte;
                // Only replies carry an error byte after the command; for other commands pos stays
                // at 0, and the OID flag is read right after the command byte.
                bool IsGetSetResponse = command == PMLCommandType.ReplyGet || command == PMLCommandType.ReplySet;

                ErrorType error = ErrorType.None;
                if (IsGetSetResponse)
                {
                    pos += 2;
                    tempbyte = Convert.ToByte(asciihex.Substring(pos, 2), 0x10);
                    // An error byte missing from ErrorDic throws here, ending the parse with null.
                    error = ErrorDic[tempbyte];
                }

                String Oid = null;
                {
                    // Messages of 8 or more hex digits are parsed as carrying an OID; "8400" (a
                    // Set reply) stops before this and is returned without a value.
                    if (asciihex.Length >= 8)
                    {
                        // Steps past the previous byte (the error byte for replies, the command
                        // byte otherwise) to reach the OID flag.
                        pos += 2;
                        byte oidflag = Convert.ToByte(asciihex.Substring(pos, 2), 0x10);
                        pos += 2;
                        int oidLength = Convert.ToByte(asciihex.Substring(pos, 2), 0x10);
                        StringBuilder oidBuilder = new StringBuilder();
                        // A flag outside the four known values appends no prefix, so the OID is
                        // built from the segments alone.
                        if (oidflag == OIDFLAG_BR_MIB)
                        {
                            oidBuilder.Append(OID_BR_MIB);
                        }
                        else if (oidflag == OIDFLAG_STANDARD_MIB)
                        {
                            oidBuilder.Append(OID_STANDARD_MIB);
                        }
                        else if (oidflag == OIDFLAG_XCD_MIB)
                        {
                            oidBuilder.Append(OID_XCD_MIB);
                        }
                        else if (oidflag == OIDFLAG_HP_MIB)
                        {
                            oidBuilder.Append(OID_HP_MIB);
                        }
                        pos += 2;
                        // Reads oidLength groups of four digits as decimal segments joined by
                        // dots; after flag 01 and count 02, the groups 0019 and 0003 yield
                        // "1.3.6.1.2.1.25.3". Too few digits make Substring throw, and the method
                        // returns null.
                        for (int i = 0; i < oidLength; ++i)
                        {
                            int tempintel = Convert.ToInt32(asciihex.Substring(pos, 0x04), 0x10);
                            pos += 4;
                            oidBuilder.Append(tempintel);
                            // Breaks before appending a dot on the last segment, so the OID has no
                            // trailing separator.
                            if (i == oidLength - 1)
                            {
                                break;
                            }
                            oidBuilder.Append(".");
                        }
                        Oid = oidBuilder.ToString();
                    }
                }

                // Messages of four to seven digits end here with only the command and error; Oid,
                // ValueType and Value keep their defaults.
                if (asciihex.Length < 8)
                {
                    DmInfoParam shortResult = new DmInfoParam(command);
                    shortResult.Error = error;
                    return shortResult;
                }

                // pos now points just past the last OID group; the value type code comes next,
                // followed by a one-byte length.
                tempbyte = Convert.ToByte(asciihex.Substring(pos, 2), 0x10);
                PMLValueType valueType = (PMLValueType)tempbyte;
                pos += 2;
                int valueLength = Convert.ToByte(asciihex.Substring(pos, 2), 0x10);
                pos += 2;
                // Everything after the length byte is taken as the value content.
                String content = asciihex.Substring(pos);
                object value = null;
                // A type code other than the three known ones leaves Value null, but a result is
                // still returned.
                if (valueType == PMLValueType.String)
                {
                    // String values are stored as the received hex-digit string itself.
                    value = content;
                }
                else if (valueType == PMLValueType.SignedInteger)
                {
                    int contentLength = content.Length;
                    int tempVal = 0;
                    int j = 0;
                    for (int i = 0; i < contentLength; i += 2)
                    {
                        String hexByte = content.Substring(i, 2);
                        byte convByte = Convert.ToByte(hexByte, 0x10);
                        // Builds a big-endian integer: for "012C", 0x01 * 256 + 0x2C = 300. An odd
                        // digit count makes the last Substring throw, and the parse returns null.
                        tempVal += convByte * (int)Math.Pow(0x100, contentLength / 2 - 1 - j);
                        ++j;
                    }
                    value = tempVal;
                }
                else if (valueType == PMLValueType.Binary)
                {
                    int contentLength = content.Length;
                    List<byte> valueList = new List<byte>();
                    for (int i = 0; i < contentLength; i += 2)
                    {
                        String hexByte = content.Substring(i, 2);
                        byte convByte = Convert.ToByte(hexByte, 0x10);
                        valueList.Add(convByte);
                    }
                    // Binary content becomes one byte per two hex digits, e.g. "0AFF" gives {0x0A,
                    // 0xFF}.
                    value = valueList.ToArray();
                }

                DmInfoParam result = new DmInfoParam(command);
                result.Error = error;
                result.Oid = Oid;
                result.ValueType = valueType;
                result.Value = value;
                return result;
            }
            catch (Exception)
            {
                // Any failure while parsing (short input, bad hex, an unknown error code, or a
                // truncated OID or value) returns null instead of throwing, so callers must check
                // for null.
                return null;
            }
        }
    }
}
