using AppControl.Service;

namespace AppControl.InterService
{
    public abstract class ConnectionInformation
    {
        /// <summary>
        /// Compare informations of the connection if the instance is in a same connection
        /// </summary>
        /// <returns></returns>
        public abstract bool Equals(ConnectionInformation connectionInformation);
    }
}
