/*
 * Wraps a PipeStream subtype behind IPipeStreamAdaptor and forwards connection state, timeouts,
 * reads and writes straight to it. The client and server adaptors reach the wrapped stream through
 * the protected field to add Connect and WaitForConnection.
 */
using AppControl.InterService.Interface;
using System.IO.Pipes;

namespace AppControl.WinDesktop.Impl
{
    public class PipeStreamAdaptor<TPipeStream> : IPipeStreamAdaptor where TPipeStream : PipeStream
    {
        protected readonly TPipeStream pipeStream;
        private bool disposed;
        public PipeStreamAdaptor(TPipeStream pipeStream)
        {
            this.pipeStream = pipeStream;
        }

        public bool IsConnected => pipeStream.IsConnected;

        public int ReadTimeout { get => pipeStream.ReadTimeout; set => pipeStream.ReadTimeout = value; }
        public int WriteTimeout { get => pipeStream.WriteTimeout; set => pipeStream.WriteTimeout = value; }

        public int Read(byte[] buffer, int offset, int count)
        {
            // Returns the number of bytes read; zero means the other end has closed the pipe.
            return pipeStream.Read(buffer, offset, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            pipeStream.Write(buffer, offset, count);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls are ignored; the adaptor owns the wrapped stream and disposes
            // it only on the explicit path, as there is no finalizer.
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                pipeStream.Dispose();
            }
            disposed = true;
        }
        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
