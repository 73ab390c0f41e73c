/*
 * Lists API results: only Success is good, and every other value is Undefined or a failure.
 */
namespace TorvoVia.ZALDENO.WebCallback
{
	public enum BpssApiState
	{
		Undefined,
		Failed_Listening,
		Failed_InvalidResponse_Success,
		Failed_Success_Null,
		Failed_NotSuccess,
		Success,
	}
}
