/*
 * BrIPAddress is the abstract address type callers use. Each of its factories (Parse, TryParse,
 * Any, LimitedBroadcast, BroadcastAddresses) returns BrImplementedIPAddress instances that wrap a
 * System.Net IPAddress. The implementation compares and hashes by the wrapped address. It also
 * computes a broadcast address for each IPv4 unicast address of DHCP-configured interfaces by
 * setting all host bits under the subnet mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Norvirex.IO
{
    public abstract class BrIPAddress
    {
        public abstract bool IsLoopback { get; }
        public abstract bool IsInternetwork { get; }

        public static bool TryParse(string ip, out BrIPAddress address)
        {
            var ipAddress = default(BrImplementedIPAddress);
            try
            {
                ipAddress = (BrImplementedIPAddress)Parse(ip);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
                return false;
            }
            finally
            {
                address = ipAddress;
            }
        }

        public static BrIPAddress Parse(string ip)
        {
            return new BrImplementedIPAddress(IPAddress.Parse(ip));
        }

        /// <summary>
        /// Each read builds a new instance, so compare results with Equals rather than ==.
        /// </summary>
        public static BrIPAddress Any
        {
            get
            {
                return new BrImplementedIPAddress(IPAddress.Any);
            }
        }

        public static BrIPAddress LimitedBroadcast
        {
            get
            {
                return new BrImplementedIPAddress(IPAddress.Broadcast);
            }
        }

        /// <summary>
        /// The interfaces are enumerated again on every read; the result is not cached.
        /// </summary>
        public static BrIPAddress[] BroadcastAddresses
        {
            get
            {
                return BrImplementedIPAddress.GetAllOfBroadcastAddresses();
            }
        }
    }

    internal class BrImplementedIPAddress : BrIPAddress
    {
        private IPAddress _sourceAddress;

        public BrImplementedIPAddress(IPAddress address)
        {
            // A null address is refused at construction, so every instance holds a non-null
            // address for the members below.
            if (address == null)
            {
                throw new InvalidProgramException();
            }
            _sourceAddress = address;
        }

        public override bool IsLoopback
        {
            get
            {
                return IPAddress.IsLoopback(_sourceAddress);
            }
        }

        public override bool IsInternetwork
        {
            get
            {
                return (_sourceAddress.AddressFamily == AddressFamily.InterNetwork);
            }
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a BrImplementedIPAddress.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            BrImplementedIPAddress target = obj as BrImplementedIPAddress;

            return _sourceAddress.Equals(target._sourceAddress);
        }

        public override int GetHashCode()
        {
            // The hash comes from the wrapped address, so instances that are equal under Equals
            // hash alike.
            return _sourceAddress.GetHashCode();
        }

        public override string ToString()
        {
            return _sourceAddress.ToString();
        }

        public static BrIPAddress[] GetAllOfBroadcastAddresses()
        {
            List<BrIPAddress> broadcastAddresses = new List<BrIPAddress>();
            // An exception stops the scan, but the addresses collected before it are still
            // returned.
            try
            {
                foreach (NetworkInterface device in NetworkInterface.GetAllNetworkInterfaces())
                {
                    IPInterfaceProperties properties = device.GetIPProperties();

                    if (properties != null)
                    {
                        // Only interfaces reporting at least one DHCP server contribute;
                        // statically configured interfaces add nothing.
                        if (properties.DhcpServerAddresses != null && properties.DhcpServerAddresses.Count > 0)
                        {
                            foreach (UnicastIPAddressInformation unicast in properties.UnicastAddresses)
                            {
                                if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    if (!IPAddress.IsLoopback(unicast.Address))
                                    {
                                        IPAddress broadcast = GetIPAddressMaskedWithSubnetMask(unicast.Address, unicast.IPv4Mask);
                                        broadcastAddresses.Add(new BrImplementedIPAddress(broadcast));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
            }

            return broadcastAddresses.ToArray();
        }

        private static IPAddress GetIPAddressMaskedWithSubnetMask(IPAddress ipAddress, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = ipAddress.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            // Mismatched lengths, such as an IPv6 address with an IPv4 mask, throw here; inside
            // GetAllOfBroadcastAddresses the outer catch absorbs this.
            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Length of ip address and subnet mask dont match");
            }

            byte[] subnetRootBytes = new byte[ipAdressBytes.Length];

            for (int i = 0; i < ipAdressBytes.Length; i++)
            {
                subnetRootBytes[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ (byte)255));
            }

            return new IPAddress(subnetRootBytes);
        }
    }
}
