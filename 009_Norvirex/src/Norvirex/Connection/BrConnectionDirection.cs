namespace Norvirex.Connection
{
    /// <summary>
    /// Which direction of a connection to shut down or time.
    /// </summary>
    public enum BrConnectionDirection
    {
        Receive,
        Send,
        Both,
        Read = Receive,
        Write = Send,
    }

    /// <summary>
    /// A raw byte connection to a device (TCP 9100 or the USB printer port). Read and Write give
    /// the count moved, 0 when nothing moved before the timeout, below 0 on error.
    /// </summary>
    public interface IBrConnection
    {
        int Read(byte[] buffer, int offset, int length);
        int Write(byte[] buffer, int offset, int length);
        void Close();
        void Shutdown(BrConnectionDirection direction);
        void SetTimeout(int milliseconds, BrConnectionDirection direction);
    }
}
