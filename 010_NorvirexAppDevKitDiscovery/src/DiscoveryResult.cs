using System.Diagnostics;

namespace Norvirex.AppDevKit.Discovery
{
	public class DiscoveryResult
	{
		public DiscoveryState State       { get; set; }  // Outcome of the discovery operation
		public string         Detail      { get; set; }  // Additional context or descriptive information
		public StackTrace     ErrorLocation { get; set; }  // Call-stack captured at the failure point

		/// <summary>
		/// A new result reads as success with an empty detail and no call stack, so failing
		/// searches must overwrite State.
		/// </summary>
		public DiscoveryResult()
		{
			State = DiscoveryState.Success;  // Default to success
			Detail = "";
			ErrorLocation = null;
		}
	}
}
