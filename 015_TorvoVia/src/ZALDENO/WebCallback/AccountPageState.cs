/*
 * Lists outcomes of an account page callback, where the Failed_ values separate error causes from
 * Logout and Back.
 */
namespace TorvoVia.ZALDENO.WebCallback
{
	public enum AccountPageState
	{
		Undefined,
		Failed_Listening,
		Failed_TokenInvalid,
		Failed_InvalidResponse_Error,
		Failed_InvalidResponse_Logout,
		Failed_Empty_Logout,
		Failed_Error_Null,
		Logout,
		Back,
	}
}
