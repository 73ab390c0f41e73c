namespace Norvirex.AppDevKit.Discovery
{
	/// <summary>
	/// Success is the first member and has value zero, so an unset state reads as success.
	/// </summary>
	public enum DiscoveryState
	{
		Success,                     // Discovery operation completed as expected without error
		SuccessDeviceStatusUpdated,  // Discovery succeeded and the device status has been updated
		ErrorDeviceNotFound,         // The target device could not be located
		ErrorConnectionInterfaceNotFound, // The required discovery interface was not available
		ErrorSystemInterfaceAccessFailure, // An access to a system interface failed
	}
}
