/*
 * Abstracts a direct connection with buffer reads and writes, closing, and shutdown and timeout
 * per direction, where BrConnectionDirection picks input, output or both.
 */
namespace Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF
{
    public enum BrConnectionDirection
    {
        Both = 0,
        Input = 1,
        Output = 2
    }

    /// <summary>
    /// Direct接続を抽象化するインタフェース
    /// </summary>
    public interface IBrConnection
    {
        int Write(byte[] buffer, int offset, int count);
        int Read(byte[] buffer, int byteOffset, int byteCount);
        void Close();
        void Shutdown(BrConnectionDirection connection);
        void SetTimeout(int milisec, BrConnectionDirection connection);
    }
}
