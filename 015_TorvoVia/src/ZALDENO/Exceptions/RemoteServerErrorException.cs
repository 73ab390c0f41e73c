using System;

namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// Exception type of server bad status.
    /// </summary>
    public class RemoteServerErrorException : RemoteException
    {
        /// <summary>
        /// Constructor For RemoteServerErrorException.
        /// </summary>
        /// <param name="value">HttpStatusCode</param>
        public RemoteServerErrorException(int value) : base(19, value, "server error")
        {
            // nothing to do.
        }
    }
}
