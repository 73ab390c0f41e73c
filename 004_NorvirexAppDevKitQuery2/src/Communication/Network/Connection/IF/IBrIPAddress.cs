namespace Norvirex.AppDevKit.Query2.Communication.Network.Connection.IF
{
    /// <summary>
    /// IPAddress Abstract Class
    /// </summary>
    public interface IBrIPAddress
    {
        /// <summary>
        /// Indicates whether the specified IP address is the loopback address.
        /// </summary>
        bool IsLoopback();

        /// <summary>
        /// Sits beside IsLoopback as another address classification query.
        /// </summary>
        bool IsInternetwork();

        string GetIPAddressString();
    }
}
