/*
 * Carries the connection types and addresses for one discovery run; the constructor makes both
 * lists empty rather than null.
 */
using Norvirex.AppDevKit.Common;
using System.Collections.Generic;

namespace Norvirex.AppDevKit.Discovery
{
	public class DiscoverCondition
	{
		public List<ConnectionType> ConnectionTypes { get; set; }
		public List<DiscoveryAddress> SearchAddresses { get; set; }

		public DiscoverCondition()
		{
			ConnectionTypes = new List<ConnectionType>();
			SearchAddresses = new List<DiscoveryAddress>();
		}
	}
}
