/*
 * Signals that a stream ended before a whole frame could be read, and carries the stream position
 * readers should resume from.
 */
using System;

namespace AppControl
{
    public class InsufficientProtocolDataException : Exception
    {
        public int RollbackPosition
        {
            get;
            private set;
        }

        public InsufficientProtocolDataException()
        {
            RollbackPosition = 0;
        }

        public InsufficientProtocolDataException(int rollbackPos)
        {
            RollbackPosition = rollbackPos;
        }
    }
}
