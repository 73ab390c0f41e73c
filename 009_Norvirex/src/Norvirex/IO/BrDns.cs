/*
 * Defines a DNS and local-address abstraction and its implementation over System.Net.Dns and
 * NetworkInterface. Each System.Net address is wrapped in BrImplementedIPAddress, so callers only
 * ever see BrIPAddress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Norvirex.Common.Util;

namespace Norvirex.IO
{
    public abstract class BrDns
    {
        public abstract string GetHostName();

        public abstract BrIPAddress[] GetHostAddresses(string HostNameOrAddress);

        public abstract IList<BrIPAddress> GetLocalHostAddresses();
    }

    internal class BrImplementedDns : BrDns
    {
        public override string GetHostName()
        {
            return Dns.GetHostName();
        }

        /// <summary>
        /// Any resolution failure is swallowed. An unknown host and a network error both yield an
        /// empty array rather than an exception, so callers cannot tell them apart from a host with
        /// no addresses.
        /// </summary>
        public override BrIPAddress[] GetHostAddresses(string HostNameOrAddress)
        {
            List<BrIPAddress> BrAddresses = new List<BrIPAddress>();
            try
            {
                IPAddress[] Addresses = Dns.GetHostAddresses(HostNameOrAddress);
                foreach (IPAddress Address in Addresses)
                {
                    BrAddresses.Add(new BrImplementedIPAddress(Address));
                }
            }
            catch(Exception ex)
            {
            }
            return BrAddresses.ToArray();
        }

        /// <summary>
        /// Collects IPv4, non-loopback addresses of interfaces whose status is Up, in the order
        /// interfaces and their unicast entries are enumerated. A machine with only loopback and
        /// IPv6 addresses gets an empty list.
        /// </summary>
        public override IList<BrIPAddress> GetLocalHostAddresses()
        {
            List<BrIPAddress> addresslist = new List<BrIPAddress>();

            foreach (NetworkInterface device in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (device.OperationalStatus == OperationalStatus.Up)
                {
                    // The null-conditional read lets an interface without IP properties be skipped
                    // instead of throwing.
                    UnicastIPAddressInformationCollection uniCast = device.GetIPProperties()?.UnicastAddresses;

                    if (uniCast != null)
                    {
                        foreach (UnicastIPAddressInformation address in uniCast)
                        {
                            if ((address.Address.AddressFamily == AddressFamily.InterNetwork) && (!IPAddress.IsLoopback(address.Address)))
                            {
                                addresslist.Add(new BrImplementedIPAddress(address.Address));
                            }
                        }
                    }
                }
            }

            return addresslist;
        }
    }
}
