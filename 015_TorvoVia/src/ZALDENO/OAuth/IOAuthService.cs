using System;
using TorvoVia.Data;

namespace TorvoVia.ZALDENO.OAuth
{
    /// <summary>
    /// Interface for OAuth service.
    /// </summary>
    public interface IOAuthService
    {
        /// <summary>
        /// Event for authorization completed.
        /// </summary>
        event EventHandler<AuthorizeCompletedEventArgs> AuthorizeCompleted;

        /// <summary>
        /// Authorize OAuth and get token to ZALDENO by Code Flow method
        /// </summary>
        /// <param name="oauthLoginRequest">OAuthLoginRequest</param>
        /// <returns>Authorize accepted</returns>
        bool StartAuthorize(OauthLoginRequest oauthLoginRequest, UtmParamInfo utmInfo = null);

        /// <summary>
        /// Cancel All process for OAuth
        /// </summary>
        void CancelAuthorize();
    }
}
