/*
 * Builds Windows named-pipe client streams and wraps each in a NamedPipeClientStreamAdaptor, so
 * callers depend only on the InterService interfaces. The two factories differ only in whether the
 * client allows the server Impersonation level on its identity. Callers then call Connect with a
 * timeout before reading or writing.
 */
using AppControl.InterService.Interface;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Security.Principal;

namespace AppControl.WinDesktop.Impl
{
    public class NamedPipeClientFactoryWithImpersonationOnWindows : INamedPipeClientStreamFactory
    {
        public INamedPipeClientStreamAdaptor CreateClient(string serverName, string pipeName, PipeDirection direction, PipeOptions options)
        {
            // Impersonation level lets the connected server act under this client's security
            // context on the local machine.
            return new NamedPipeClientStreamAdaptor(new NamedPipeClientStream(serverName, pipeName, direction, options, TokenImpersonationLevel.Impersonation));
        }
    }

    public class NamedPipeClientFactoryOnWindows : INamedPipeClientStreamFactory
    {
        public INamedPipeClientStreamAdaptor CreateClient(string serverName, string pipeName, PipeDirection direction, PipeOptions options)
        {
            return new NamedPipeClientStreamAdaptor(new NamedPipeClientStream(serverName, pipeName, direction, options));
        }
    }

    public class NamedPipeClientStreamAdaptor : PipeStreamAdaptor<NamedPipeClientStream>, INamedPipeClientStreamAdaptor
    {
        public NamedPipeClientStreamAdaptor(NamedPipeClientStream namedPipeClientStream) : base(namedPipeClientStream)
        {

        }

        public void Connect(int timeout)
        {
            // The timeout is in milliseconds; NamedPipeClientStream throws TimeoutException if no
            // server accepts within it.
            pipeStream.Connect(timeout);
        }
    }
}
