namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// Raised when no access token is stored or the server answers 401; location 32, value 0.
    /// </summary>
    public class ServiceUnauthorizedException : InitializationException
    {
        /// <summary>
        /// Constructor For ServiceUnauthorizedException.
        /// </summary>
        public ServiceUnauthorizedException() : base(32, 0, "Not authorized")
        {
            // Nothing to do.
        }
    }
}
