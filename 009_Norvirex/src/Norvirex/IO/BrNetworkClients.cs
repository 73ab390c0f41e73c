using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Norvirex.Connection;

namespace Norvirex.IO
{
    /// <summary>
    /// Creates the network wrappers, so a replacement factory can stand in for the network.
    /// </summary>
    public interface IBrNetworkClientFactory
    {
        BrTcpClient CreateTcpClient(string hostName, int port);
        BrUdpClient CreateUdpClient(string hostName, int port);
        IBrSocket CreateSocket(BrProtocolType protocol);
        IBrUdpSocket CreateUdpSocket(BrAddressFamily addressFamily, BrSocketType socketType, BrProtocolType protocolType);
        BrDns CreateDns();
    }

    // The wrapper enums list the System.Net.Sockets names; each member has its own value.
    public enum BrAddressFamily
    {
        Unknown, Unspecified, Unix, InterNetwork, ImpLink, Pup, Chaos, Ipx, NS, Osi, Iso, Ecma, DataKit, Ccitt, Sna,
        DecNet, DataLink, Lat, HyperChannel, AppleTalk, NetBios, VoiceView, FireFox, Banyan, Atm, InterNetworkV6,
        Cluster, Ieee12844, Irda, NetworkDesigners, Max,
    }

    public enum BrProtocolType
    {
        Unknown, IP, Icmp, Igmp, Ggp, IPv4, Tcp, Pup, Udp, Idp, IPv6, IPv6RoutingHeader, IPv6FragmentHeader,
        IPSecEncapsulatingSecurityPayload, IPSecAuthenticationHeader, IcmpV6, IPv6NoNextHeader, IPv6DestinationOptions,
        ND, Raw, Ipx, Spx, SpxII,
    }

    public enum BrSocketType
    {
        Unknown, Stream, Dgram, Raw, Rdm, Seqpacket,
    }

    public enum BrSocketOptionLevel
    {
        Socket,
        IP,
    }

    public enum BrSocketOptionName
    {
        ReceiveTimeout,
        IpTimeToLive,
        Broadcast,
    }

    public abstract class BrTcpClient : IDisposable
    {
        public abstract Stream GetStream();

        public abstract void Dispose();
    }

    internal class BrImplementedTcpClient : BrTcpClient
    {
        private readonly TcpClient _client;

        public BrImplementedTcpClient(string hostName, int port)
        {
            // The TcpClient constructor resolves the host and connects at once, so a refused or
            // unreachable host throws here rather than on GetStream.
            _client = new TcpClient(hostName, port);
        }

        public override Stream GetStream() => _client.GetStream();

        /// <summary>
        /// Close also releases the stream from GetStream, so callers should stop using that stream
        /// after disposing.
        /// </summary>
        public override void Dispose() => _client.Close();
    }

    public abstract class BrUdpClient : IDisposable
    {
        public abstract int Send(byte[] data);

        public abstract byte[] Receive();

        public abstract void Dispose();
    }

    internal class BrImplementedUdpClient : BrUdpClient
    {
        private readonly UdpClient _client;

        public BrImplementedUdpClient(string hostName, int port)
        {
            // This UdpClient constructor fixes the host and port as its default remote, which lets
            // Send below pass no endpoint.
            _client = new UdpClient(hostName, port);
        }

        /// <summary>
        /// Sends the whole array as one datagram to the remote fixed in the constructor.
        /// </summary>
        public override int Send(byte[] data) => _client.Send(data, data.Length);

        public override byte[] Receive()
        {
            // Receive needs a ref endpoint to fill with the sender; the sender is discarded and
            // only the payload is returned, after blocking until a datagram arrives.
            IPEndPoint remote = null;
            return _client.Receive(ref remote);
        }

        public override void Dispose() => _client.Close();
    }

    public interface IBrSocket : IDisposable
    {
        void Connect(string host, int port);
        int Send(byte[] data);
        int Receive(byte[] buffer);
    }

    internal class BrSocket : IBrSocket
    {
        private readonly Socket _socket;

        public BrSocket(Socket socket)
        {
            _socket = socket;
        }

        public void Connect(string host, int port) => _socket.Connect(host, port);

        public int Send(byte[] data) => _socket.Send(data);

        public int Receive(byte[] buffer) => _socket.Receive(buffer);

        public void Dispose() => _socket.Close();
    }

    /// <summary>
    /// A datagram socket addressed by dotted address strings.
    /// </summary>
    public interface IBrUdpSocket : IDisposable
    {
        void SetSocketOption(BrSocketOptionLevel level, BrSocketOptionName name, int value);
        void Bind(string localAddress);
        int SendTo(byte[] data, string address, int port);
        int ReceiveFrom(byte[] buffer, ref string remoteAddress, ref int remotePort);
        void Shutdown(BrConnectionDirection direction);
    }

    internal class BrUdpSocket : IBrUdpSocket
    {
        private readonly Socket _socket;

        public BrUdpSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
        {
            _socket = new Socket(addressFamily, socketType, protocolType);
        }

        public void SetSocketOption(BrSocketOptionLevel level, BrSocketOptionName name, int value)
        {
            // Only BrSocketOptionLevel.IP maps to the IP level; among names, anything other than
            // ReceiveTimeout or IpTimeToLive becomes Broadcast. For example (Socket,
            // ReceiveTimeout, 3000) sets a 3000 ms receive timeout.
            _socket.SetSocketOption(
                level == BrSocketOptionLevel.IP ? SocketOptionLevel.IP : SocketOptionLevel.Socket,
                name == BrSocketOptionName.ReceiveTimeout ? SocketOptionName.ReceiveTimeout
                    : name == BrSocketOptionName.IpTimeToLive ? SocketOptionName.IpTimeToLive : SocketOptionName.Broadcast,
                value);
        }

        /// <summary>
        /// Binds to the address on a port the system picks.
        /// </summary>
        public void Bind(string localAddress) => _socket.Bind(new IPEndPoint(IPAddress.Parse(localAddress), 0));

        public int SendTo(byte[] data, string address, int port) => _socket.SendTo(data, new IPEndPoint(IPAddress.Parse(address), port));

        public int ReceiveFrom(byte[] buffer, ref string remoteAddress, ref int remotePort)
        {
            // ReceiveFrom requires an initialised endpoint of the socket's kind; Any:0 is only a
            // placeholder that the call replaces with the sender's address and port.
            EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            int length = _socket.ReceiveFrom(buffer, ref remote);
            remoteAddress = ((IPEndPoint)remote).Address.ToString();
            remotePort = ((IPEndPoint)remote).Port;
            return length;
        }

        public void Shutdown(BrConnectionDirection direction)
        {
            // Receive and Send map one to one; any other direction value shuts down both.
            _socket.Shutdown(direction == BrConnectionDirection.Receive ? SocketShutdown.Receive
                : direction == BrConnectionDirection.Send ? SocketShutdown.Send : SocketShutdown.Both);
        }

        public void Dispose() => _socket.Close();
    }
}
