/*
 * Callback contract reporting a discovery outcome together with the device it concerns.
 */
using Norvirex.AppDevKit.Common;

namespace Norvirex.AppDevKit.Discovery
{
	public interface DeviceDiscoverCallback
	{
		void DeviceDiscoverCallback(DiscoveryResult result,
		                            DeviceInfo      device);
	}
}
