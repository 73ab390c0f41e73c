/*
 * A disposable socket that connects by host name or by address and port, sends and receives bytes,
 * and takes a timeout in milliseconds.
 */
using System;

namespace Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF
{
    public interface IBrSocket : IDisposable
    {
        void Connect(string hostName, int port);
        void Connect(IBrIPAddress localIP, int port);
        int Send(byte[] buffer);
        byte[] Receive(int buffersize);
        void Close();
        void SetTimeout(Int32 milisec);
    }
}
