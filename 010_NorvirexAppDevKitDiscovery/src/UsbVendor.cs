/*
 * Internal table of 16-bit USB vendor identifiers used within discovery.
 */
namespace Norvirex.AppDevKit.Discovery
{
	internal enum UsbVendor : ushort
	{
		Rendatix = 0x04F9, // 1273 decimal
	}
}
