using System.Linq;

namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// Result exception for a failed token step, reported with location id 6 and converted to its
    /// initialization counterpart on request.
    /// </summary>
    public class OnlineConfigGetBocTokenException : OnlineConfigJobResultException
    {
        /// <summary>
        /// Constructor For OnlineConfigGetBocTokenException.
        /// </summary>
        public OnlineConfigGetBocTokenException(JobResult result) : base(result, 6, "Registration failure")
        {
            // Nothing to do.
        }

        /// <summary>
        /// Simple converter from exception to derived class.
        /// </summary>
        /// <returns>Converted exception instance.</returns>
        public override InitializationException ToInitialization()
        {
            // Carries the same job result over so the converted exception keeps the original code.
            return new InitializationGetBocTokenException(Result);
        }
    }
}
