/*
 * Creates the socket and TCP client used to reach devices, and supplies the local address and the
 * connection timeout.
 */
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using System;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network
{
    public interface IBrNetworkClientFactory
    {
        IBrSocket CreateSocket();
        IBrTcpClient CreateTcpClient();
        IBrIPAddress GetMyBrIPAddress();
        TimeSpan ConnectionTimeout { get; }
    }
}
