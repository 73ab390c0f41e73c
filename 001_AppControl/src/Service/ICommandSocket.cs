using System;

namespace AppControl.Service
{
    /// <summary>
    /// Direction of socket communication.
    /// </summary>
    public enum ConnectionDirection
    {
        /// <summary>
        /// Input and output direction.
        /// </summary>
        Both, 
        /// <summary>
        /// Input direction.
        /// </summary>
        Input, 
        /// <summary>
        /// Output direction.
        /// </summary>
        Output
    }

    /// <summary>
    /// The base interface for the client and the server of workflow commands(USB/ethenet).
    /// </summary>
    public interface ICommandSocket : System.IDisposable
    {
        /// <summary>
        /// Connected or not.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Receive the data from the connected destination.
        /// </summary>
        /// <param name="buffer">Receiving buffer</param>
        /// <param name="offset">the location in buffer to begin storing the data to</param>
        /// <param name="count">the number of bytes to read</param>
        /// <returns>the number that was read</returns>
        int Receive(byte[] buffer, int offset, int count);

        /// <summary>
        /// Send the data to the connected destination.
        /// </summary>
        /// <param name="buffer">Sending buffer</param>
        /// <param name="offset">the location in buffer to begin sending the data to</param>
        /// <param name="count">the number of bytes to send</param>
        /// <returns></returns>
        int Send(byte[] buffer, int offset, int count);

        /// <summary>
        /// Disconnect the connection
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Set timeout for the connection
        /// </summary>
        /// <param name="connection">specify a direction for a connection</param>
        /// <param name="milisec"></param>
        void SetTimeout(int milisec, ConnectionDirection connection);

        /// <summary>
        /// Shutdown connection
        /// </summary>
        /// <param name="connection">specify input direction or output direction for a connection</param>
        void Shutdown(ConnectionDirection connection);
    }
}
