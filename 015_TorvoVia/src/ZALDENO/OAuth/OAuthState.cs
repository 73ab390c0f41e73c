/*
 * Outcome codes for an OAuth sign-in: 0 is success, 2 is a user cancellation, and every other
 * value names a kind of failure.
 */
namespace TorvoVia.ZALDENO.OAuth
{
    public enum OAuthState
    {
        Success = 0,
        Failed = 1,
        Cancel_AuthenticationCancel = 2,
        Failed_NotOAuth2 = 3,
        Failed_CannotListenRedirect = 4,
        Failed_TimeoutRedirect = 5,
        Failed_InvalidRedirect = 6,
        Failed_TimeoutHttpRequest = 7,
        Failed_CannotGetAccessToken = 8,
        Failed_Internal = 9,
        Failed_AuthenticationError = 10,
        Failed_ServerError = 11,
        Failed_UseProxy = 12,
        Failed_ProxyAuthenticationRequired = 13
    }
}
