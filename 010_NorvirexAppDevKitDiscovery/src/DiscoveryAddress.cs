/*
 * Holds a discovery target as an IP address or, when the string does not parse as one, as a host
 * name.
 */
using System.Net;

namespace Norvirex.AppDevKit.Discovery
{
	public class DiscoveryAddress
	{
		//Address information.
		internal string HostName { get; set; }
		internal IPAddress HostAddress { get; set; }

		public DiscoveryAddress(IPAddress address)
		{
			HostAddress = address;
		}

		public DiscoveryAddress(string address)
		{
			IPAddress tmp;
			if (IPAddress.TryParse(address, out tmp))
			{
				this.HostAddress = tmp;
			}
			else
			{
				this.HostName = address;
			}
		}
	}
}
