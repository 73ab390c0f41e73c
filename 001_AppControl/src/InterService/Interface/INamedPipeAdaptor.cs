/*
 * Hides named-pipe client and server streams behind interfaces, so the socket classes obtain them
 * from factories resolved through DIContainer. Clients connect with a timeout, while servers wait
 * for a connection that a CancellationToken can abandon.
 */
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace AppControl.InterService.Interface
{
    public interface IPipeStreamAdaptor : System.IDisposable
    {
        bool IsConnected { get; }

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);

        int ReadTimeout
        {
            get;
            set;
        }

        int WriteTimeout
        {
            get;
            set;
        }
    }


    public interface INamedPipeClientStreamFactory
    {
        INamedPipeClientStreamAdaptor CreateClient(string serverName, string pipeName, PipeDirection direction, PipeOptions options);
    }

    public interface INamedPipeClientStreamAdaptor : IPipeStreamAdaptor
    {
        void Connect(int timeout);
    }

    public interface INamedPipeServerStreamFactory
    {
        INamedPipeServerStreamAdaptor CreateServer(string pipeName, PipeDirection direction, int maxNumber, PipeTransmissionMode mode, PipeOptions option);
    }

    public interface INamedPipeServerStreamAdaptor : IPipeStreamAdaptor
    {
        /// <summary>
        /// The token passed here is the one StopServer cancels, so the listening thread can stop
        /// while no client has connected.
        /// </summary>
        Task WaitForConnection(CancellationToken cancellationToken);
    }

}
