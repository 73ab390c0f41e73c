using System;

namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// Exception type of remote errors.
    /// </summary>
    public abstract class RemoteException : DeviceException
    {
        /// <summary>
        /// Location id of define error code.
        /// </summary>
        private const byte RemoteId = 1;

        /// <summary>
        /// Constructor For RemoteException.
        /// </summary>
        protected RemoteException(byte locationId, int value, string message) : base(RemoteId, locationId, value, message)
        {
            // nothing to do.
        }
    }
}
