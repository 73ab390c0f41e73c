/*
 * Creates network connection objects: raw sockets, TCP clients bound to a connection timeout fixed
 * at construction, and the local machine's address. The local address is the first IPv4 address
 * the host name resolves to. If none exists, First() throws InvalidOperationException.
 */
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.Network.Connection.Real;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Norvirex.AppDevKit.Query2.Communication.Common.Factory.Network;

/// <summary>
/// <see cref="IBrNetworkClientFactory"/>の実装．
/// </summary>
public class BrNetworkClientFactory : IBrNetworkClientFactory
{
    #region 定数
    /// <summary>
    /// Used when the constructor receives null; for example, new BrNetworkClientFactory() gives a
    /// 3-second timeout.
    /// </summary>
    private TimeSpan DefaultConnectionTimeout { get; } = TimeSpan.FromSeconds(3);
    #endregion

    #region IBrNetworkClientFactoryの実装

    public BrNetworkClientFactory(TimeSpan? connectionTimeout = null)
    {
        ConnectionTimeout = connectionTimeout ?? DefaultConnectionTimeout;
    }

    /// <summary>
    /// Read-only after construction, so every TCP client from this factory shares the same timeout.
    /// </summary>
    public TimeSpan ConnectionTimeout { get; }

    /// <inheritdoc/>
    public IBrIPAddress GetMyBrIPAddress() => BrIPAddress.Create(GetMyIPAddress());

    /// <inheritdoc/>
    public IPAddress GetMyIPAddress()
        => Dns.GetHostAddresses(Dns.GetHostName()).Where(a => a.AddressFamily == AddressFamily.InterNetwork).First();

    /// <inheritdoc/>
    public IBrSocket CreateSocket() => new BrSocket();

    /// <inheritdoc/>
    public IBrTcpClient CreateTcpClient() => new BrTcpClient(ConnectionTimeout, true);
    #endregion    
}
