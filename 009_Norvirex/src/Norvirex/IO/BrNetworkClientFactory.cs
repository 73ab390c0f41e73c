/*
 * Implements IBrNetworkClientFactory. It constructs the Br TCP and UDP client wrappers, the plain
 * and UDP socket wrappers, and the DNS implementation. Br-prefixed enum values are translated to
 * System.Net.Sockets values through three instance dictionaries. Field initializers fill these
 * before any method runs, and each factory instance holds its own copies. A value missing from a
 * dictionary makes the lookup throw KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Norvirex.IO
{
    internal class BrNetworkClientFactory : IBrNetworkClientFactory
    {
        /// <summary>
        /// Host name and port pass unchanged to the client wrapper.
        /// </summary>
        public BrTcpClient CreateTcpClient(string hostName, int port)
        {
            return new BrImplementedTcpClient(hostName, port);
        }

        public BrUdpClient CreateUdpClient(string hostName, int port)
        {
            return new BrImplementedUdpClient(hostName, port);
        }

        /// <summary>
        /// The socket is always IPv4, and its type follows the protocol: Dgram for Udp and Stream
        /// for every other protocol. For example, Tcp gives a Stream socket with protocol Tcp.
        /// </summary>
        public IBrSocket CreateSocket(BrProtocolType protocol)
        {
            ProtocolType protocolType;
            SocketType socketType = SocketType.Stream;

            // The indexer throws KeyNotFoundException for a BrProtocolType with no entry.
            protocolType = ProtocolTypeDic[protocol];

            if (protocolType == System.Net.Sockets.ProtocolType.Udp)
            {
                socketType = SocketType.Dgram;
            }

            return new BrSocket(new System.Net.Sockets.Socket(AddressFamily.InterNetwork, socketType, protocolType));
        }

        /// <summary>
        /// Unlike CreateSocket, this maps address family, socket type and protocol independently
        /// from the caller's values. It applies no defaulting and checks no combination here.
        /// </summary>
        public IBrUdpSocket CreateUdpSocket(BrAddressFamily addressFamily, BrSocketType socketType, BrProtocolType protocolType)
        {
            ProtocolType protocol = ProtocolTypeDic[protocolType];
            SocketType type = SocketTypeDic[socketType];
            return new BrUdpSocket(AddressFamilyDic[addressFamily], type, protocol);
        }

        /// <summary>
        /// A new DNS object is returned on each call.
        /// </summary>
        public BrDns CreateDns()
        {
            return new BrImplementedDns();
        }

        /// <summary>
        /// Ipx maps to NS and Osi maps to Iso, because System.Net.Sockets gives each of these pairs
        /// the same value while the Br enum keeps them as separate keys.
        /// </summary>
        private Dictionary<BrAddressFamily, AddressFamily> AddressFamilyDic = new Dictionary<BrAddressFamily, AddressFamily>()
        {
            {BrAddressFamily.Unknown, System.Net.Sockets.AddressFamily.Unknown},
            {BrAddressFamily.Unspecified, System.Net.Sockets.AddressFamily.Unspecified},
            {BrAddressFamily.Unix, System.Net.Sockets.AddressFamily.Unix},
            {BrAddressFamily.InterNetwork, System.Net.Sockets.AddressFamily.InterNetwork},
            {BrAddressFamily.ImpLink, System.Net.Sockets.AddressFamily.ImpLink},
            {BrAddressFamily.Pup, System.Net.Sockets.AddressFamily.Pup},
            {BrAddressFamily.Chaos, System.Net.Sockets.AddressFamily.Chaos},
            {BrAddressFamily.Ipx, System.Net.Sockets.AddressFamily.NS},
            {BrAddressFamily.NS, System.Net.Sockets.AddressFamily.NS},
            {BrAddressFamily.Osi, System.Net.Sockets.AddressFamily.Iso},
            {BrAddressFamily.Iso, System.Net.Sockets.AddressFamily.Iso},
            {BrAddressFamily.Ecma, System.Net.Sockets.AddressFamily.Ecma},
            {BrAddressFamily.DataKit, System.Net.Sockets.AddressFamily.DataKit},
            {BrAddressFamily.Ccitt, System.Net.Sockets.AddressFamily.Ccitt},
            {BrAddressFamily.Sna, System.Net.Sockets.AddressFamily.Sna},
            {BrAddressFamily.DecNet, System.Net.Sockets.AddressFamily.DecNet},
            {BrAddressFamily.DataLink, System.Net.Sockets.AddressFamily.DataLink},
            {BrAddressFamily.Lat, System.Net.Sockets.AddressFamily.Lat},
            {BrAddressFamily.HyperChannel, System.Net.Sockets.AddressFamily.HyperChannel},
            {BrAddressFamily.AppleTalk, System.Net.Sockets.AddressFamily.AppleTalk},
            {BrAddressFamily.NetBios, System.Net.Sockets.AddressFamily.NetBios},
            {BrAddressFamily.VoiceView, System.Net.Sockets.AddressFamily.VoiceView},
            {BrAddressFamily.FireFox, System.Net.Sockets.AddressFamily.FireFox},
            {BrAddressFamily.Banyan, System.Net.Sockets.AddressFamily.Banyan},
            {BrAddressFamily.Atm, System.Net.Sockets.AddressFamily.Atm},
            {BrAddressFamily.InterNetworkV6, System.Net.Sockets.AddressFamily.InterNetworkV6},
            {BrAddressFamily.Cluster, System.Net.Sockets.AddressFamily.Cluster},
            {BrAddressFamily.Ieee12844, System.Net.Sockets.AddressFamily.Ieee12844},
            {BrAddressFamily.Irda, System.Net.Sockets.AddressFamily.Irda},
            {BrAddressFamily.NetworkDesigners, System.Net.Sockets.AddressFamily.NetworkDesigners},
            {BrAddressFamily.Max, System.Net.Sockets.AddressFamily.Max}
        };

        /// <summary>
        /// Shared by CreateSocket and CreateUdpSocket; a protocol not listed here cannot be used by
        /// either method.
        /// </summary>
        private Dictionary<BrProtocolType, ProtocolType> ProtocolTypeDic = new Dictionary<BrProtocolType, ProtocolType>()
        {
            {BrProtocolType.Unknown, System.Net.Sockets.ProtocolType.Unknown},
            {BrProtocolType.IP, System.Net.Sockets.ProtocolType.IP},
            {BrProtocolType.Icmp, System.Net.Sockets.ProtocolType.Icmp},
            {BrProtocolType.Igmp, System.Net.Sockets.ProtocolType.Igmp},
            {BrProtocolType.Ggp, System.Net.Sockets.ProtocolType.Ggp},
            {BrProtocolType.IPv4, System.Net.Sockets.ProtocolType.IPv4},
            {BrProtocolType.Tcp, System.Net.Sockets.ProtocolType.Tcp},
            {BrProtocolType.Pup, System.Net.Sockets.ProtocolType.Pup},
            {BrProtocolType.Udp, System.Net.Sockets.ProtocolType.Udp},
            {BrProtocolType.Idp, System.Net.Sockets.ProtocolType.Idp},
            {BrProtocolType.IPv6, System.Net.Sockets.ProtocolType.IPv6},
            {BrProtocolType.IPv6RoutingHeader, System.Net.Sockets.ProtocolType.IPv6RoutingHeader},
            {BrProtocolType.IPv6FragmentHeader, System.Net.Sockets.ProtocolType.IPv6FragmentHeader},
            {BrProtocolType.IPSecEncapsulatingSecurityPayload, System.Net.Sockets.ProtocolType.IPSecEncapsulatingSecurityPayload},
            {BrProtocolType.IPSecAuthenticationHeader, System.Net.Sockets.ProtocolType.IPSecAuthenticationHeader},
            {BrProtocolType.IcmpV6, System.Net.Sockets.ProtocolType.IcmpV6},
            {BrProtocolType.IPv6NoNextHeader, System.Net.Sockets.ProtocolType.IPv6NoNextHeader},
            {BrProtocolType.IPv6DestinationOptions, System.Net.Sockets.ProtocolType.IPv6DestinationOptions},
            {BrProtocolType.ND, System.Net.Sockets.ProtocolType.ND},
            {BrProtocolType.Raw, System.Net.Sockets.ProtocolType.Raw},
            {BrProtocolType.Ipx, System.Net.Sockets.ProtocolType.Ipx},
            {BrProtocolType.Spx, System.Net.Sockets.ProtocolType.Spx},
            {BrProtocolType.SpxII, System.Net.Sockets.ProtocolType.SpxII},            
        };

        /// <summary>
        /// Used only by CreateUdpSocket; CreateSocket derives its socket type from the protocol
        /// instead.
        /// </summary>
        private Dictionary<BrSocketType, SocketType> SocketTypeDic = new Dictionary<BrSocketType, SocketType>()
        {
            {BrSocketType.Unknown, System.Net.Sockets.SocketType.Unknown},
            {BrSocketType.Stream, System.Net.Sockets.SocketType.Stream},
            {BrSocketType.Dgram, System.Net.Sockets.SocketType.Dgram},
            {BrSocketType.Raw, System.Net.Sockets.SocketType.Raw},
            {BrSocketType.Rdm, System.Net.Sockets.SocketType.Rdm},
            {BrSocketType.Seqpacket, System.Net.Sockets.SocketType.Seqpacket},
        };        
    }
}
