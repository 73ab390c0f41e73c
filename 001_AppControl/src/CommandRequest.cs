/*
 * Holds one client-to-server command frame and converts it to and from bytes. After the two header
 * bytes read by CommonCommand, the frame has a 2-byte CharSet, a 4-byte Length and Length bytes of
 * Content, with integers read little-endian. Create parses a frame and rethrows any shortfall with
 * the frame's starting position, so callers can keep the partial bytes. To build a frame, use the
 * public constructor and the property setters, then call ToByteArray.
 */
using System;
using System.IO;

namespace AppControl
{
    public class CommandRequest : CommonCommand
    {
        private CommandRequest(MemoryStream ms)
            : base(ms)
        {
            try
            {
                CharSet = (ushort)ReadInteger(ms, 2);
                Length = (uint)ReadInteger(ms, 4);
                // A Length of 0 leaves Content null, because ReadDataBlock returns null for an
                // empty block.
                Content = ReadDataBlock(ms, (int)Length);
            }
            catch (InsufficientProtocolDataException)
            {
                // Replaces the exception's rollback position of 0 with the position where this
                // frame began.
                throw new InsufficientProtocolDataException(StreamStartPos);
            }
        }

        public CommandRequest()
        {
        }

        public static CommandRequest Create(MemoryStream ms)
        {
            return new CommandRequest(ms);
        }

        public override byte[] ToByteArray()
        {
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    memoryStream.WriteByte(Category);
                    memoryStream.WriteByte(CommandKind);

                    byte[] bByte = BitConverter.GetBytes(CharSet);
                    memoryStream.Write(bByte, 0, bByte.Length);

                    bByte = BitConverter.GetBytes(Length);
                    memoryStream.Write(bByte, 0, bByte.Length);

                    // Length alone decides whether Content is written, so it must equal
                    // Content.Length. A positive Length with null Content throws here, and the
                    // method returns null.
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
                // Any failure while building the bytes returns null instead of throwing.
                return null;
            }
        }

        public UInt16 CharSet
        {
            get;
            set;
        }

        public UInt32 Length
        {
            get;
            set;
        }

        public byte[] Content
        {
            get;
            set;
        }
    }
}
