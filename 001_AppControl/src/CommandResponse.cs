/*
 * Holds one server-to-client reply frame: the two CommonCommand header bytes, a 1-byte Status, a
 * 4-byte Length and that many Content bytes. Create parses it from a stream and reports a short
 * frame through InsufficientProtocolDataException, which carries the frame's start; ToByteArray
 * writes it back. Unlike CommandRequest, Length is not stored but worked out from Content, so the
 * length written always matches the payload.
 */
using System;
using System.IO;

namespace AppControl
{
    public class CommandResponse : CommonCommand
    {
        private CommandResponse(MemoryStream ms)
            : base(ms)
        {
            try
            {
                Status = (byte)ReadInteger(ms, 1);
                // The parsed length only sizes the Content read; Length is then recomputed from
                // Content.
                uint length = (uint)ReadInteger(ms, 4);
                Content = ReadDataBlock(ms, (int)length);
            }
            catch (InsufficientProtocolDataException)
            {
                throw new InsufficientProtocolDataException(StreamStartPos);
            }
        }

        public CommandResponse()
        {
        }

        public static CommandResponse Create(MemoryStream ms)
        {
            return new CommandResponse(ms);
        }

        public override byte[] ToByteArray()
        {
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    memoryStream.WriteByte(Category);
                    memoryStream.WriteByte(CommandKind);
                    memoryStream.WriteByte(Status);

                    byte[] bByte = BitConverter.GetBytes(Length);
                    memoryStream.Write(bByte, 0, bByte.Length);

                    // Null or empty Content writes a length of 0 and no payload.
                    if (Length > 0)
                    {
                        bByte = Content;
                        memoryStream.Write(bByte, 0, bByte.Length);
                    }

                    return memoryStream.ToArray();
                }
            }
            catch (Exception)
            {
                // Any failure while building the bytes returns null.
                return null;
            }
        }


        public byte Status
        {
            get;
            set;
        }

        public UInt32 Length
        {
            get
            {
                // Example: a 17-byte Content gives 17, and null gives 0.
                return (Content == null) ? 0 : (UInt32)Content.Length;
            }
        }

        public byte[] Content
        {
            get;
            set;
        }
    }
}
