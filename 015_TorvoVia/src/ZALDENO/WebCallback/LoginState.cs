/*
 * Lists login callback results: Login, Cancel, Undefined or a Failed_ cause.
 */
namespace TorvoVia.ZALDENO.WebCallback
{
	public enum LoginState
	{
		Undefined,
		Failed_Listening,
		Failed_InvalidResponse_Cancel,
		Failed_Cancel_Null,
		Login,
		Cancel,
	}
}
