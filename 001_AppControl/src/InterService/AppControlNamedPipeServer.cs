/*
 * Runs a named-pipe command server on a dedicated thread. While _threadStarted is true, the loop
 * started by StartServer creates a pipe server stream, awaits one client, and hands the connection
 * to a CommandDispatcher built from the base class's _dictServices. Clients are served one after
 * another, and each connection is disposed before the next stream is created. StopServer clears
 * the flag, cancels the token that the pending WaitForConnection observes, and joins the thread. A
 * second StartServer while running, or StopServer while stopped, does nothing, and a stopped
 * server can be started again.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using AppControl.Service;
using AppControl.InterService.Interface;
using AppControl.Interface;

namespace AppControl.InterService
{

    public class AppControlNamedPipeServer : CommandServiceServer
    {
        private static readonly int READ_WAIT_TIME = 10000;
        private static readonly int WRITE_WAIT_TIME = 10000;


        /// <summary>
        /// Pause in milliseconds after every loop iteration, so a loop whose iterations keep
        /// failing still waits between attempts.
        /// </summary>
        private static readonly int SERVER_WAIT_TIME = 100;

        public int ReadWaitTime { get; set; } = READ_WAIT_TIME;
        public int WriteWaitTime { get; set; } = WRITE_WAIT_TIME;

        private Thread _thread;
        private CancellationTokenSource pipeConnectCancellationTokenSource;

        //Also, You can abolish ManualResetEvent and manage the state of the thread with _threadStarted. 
        private ManualResetEvent _mre = new ManualResetEvent(false);
        /// <summary>
        /// Loop condition for ListenClient; StartServer and StopServer write it on the calling
        /// thread, and the server thread reads it.
        /// </summary>
        private bool _threadStarted = false;
        private string _pipeName;
        private readonly INamedPipeServerStreamFactory _factory;

        public AppControlNamedPipeServer(string pipeName)
        {
            this._pipeName = pipeName;
            _factory = DIContainer.GetInstance<INamedPipeServerStreamFactory>();
        }

        /// <summary>
        /// Does nothing while a thread exists. The flag is set and a fresh CancellationTokenSource
        /// is created before the thread starts, because the loop reads both as soon as it runs.
        /// </summary>
        public override void StartServer()
        {
            if (_thread == null)
            {
                _threadStarted = true;

                pipeConnectCancellationTokenSource?.Dispose();
                pipeConnectCancellationTokenSource = new CancellationTokenSource();
                // The thread blocks until the listening loop has finished, so Join in StopServer
                // waits for the loop to finish.
                _thread = new Thread(state =>
                {
                    ListenClient(state).GetAwaiter().GetResult();
                });
                _thread.Start();
                logger.OutputLog("Start Server...", nameof(StartServer));
            }
        }

        public override void StopServer()
        {
            if (_thread != null)
            {
                // Clearing the flag before cancelling means the loop exits after the cancelled
                // wait instead of creating another stream, and Cancel releases a pending wait that
                // observes the token, so Join can return.
                _threadStarted = false;
                _mre.Set();

                try
                {
                    pipeConnectCancellationTokenSource.Cancel();
                    _thread.Join();
                }
                finally
                {
                    // The finally clears _thread even if Join throws, so StartServer can run
                    // again.
                    pipeConnectCancellationTokenSource.Dispose();
                    _thread = null;
                    logger.OutputLog("Stop Server", nameof(StopServer));
                }
            }
        }

        /// <summary>
        /// Exceptions from one connection, including any raised when StopServer cancels the wait,
        /// are caught inside the loop and written to the console; the loop then sleeps and rechecks
        /// _threadStarted.
        /// </summary>
        async Task ListenClient(Object state)
        {
            try
            {
                logger.OutputLog("Wait Workflow Commands request from device.", nameof(ListenClient));
                //This loop is designed only for one client. You should fix this loop if you want more clients.
                while (_threadStarted)
                {
                    try
                    {
                        // A new server stream is created per client with maxNumber 10, InOut
                        // direction and asynchronous options; it is disposed when that client is
                        // done, so the next iteration listens on a fresh instance.
                        using (var serverStream = CreateServer(_pipeName, PipeDirection.InOut, 10, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                        {
                            await serverStream.WaitForConnection(pipeConnectCancellationTokenSource.Token).ConfigureAwait(false);
                            using (var socket = new NamedPipeServerSocket(serverStream))
                            using (var commandDispatcher = new CommandDispatcher(_dictServices))
                            {
                                if (socket.Connected)
                                {
                                    logger.OutputLog("Wait Workflow Commands request from device.", nameof(ListenClient));
                                    // The call is not awaited and blocks this loop until it
                                    // returns, so no other client is accepted meanwhile.
                                    commandDispatcher.ProcessCommandSocket(socket);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine(e.Message);
                    }

                    Thread.Sleep(SERVER_WAIT_TIME);
                }
            }
            catch (Exception e)
            {
                logger.OutputLog(e.Message, nameof(ListenClient));
            }
        }

        /// <summary>
        /// Wraps an already connected server adaptor; disposing the wrapper disposes the stream
        /// through Disconnect.
        /// </summary>
        private class NamedPipeServerSocket : ICommandSocket
        {
            INamedPipeServerStreamAdaptor _pipeStream;

            public NamedPipeServerSocket(INamedPipeServerStreamAdaptor stream)
            {
                if (stream == null)
                {
                    // A null stream is rejected because Connected reads it without a null check.
                    throw new ArgumentNullException();
                }

                this._pipeStream = stream;
            }

            public bool Connected
            {
                get
                {
                    return _pipeStream.IsConnected;
                }
            }


            public int Receive(byte[] buffer, int offset, int count)
            {
                // Returns -1 once Disconnect has cleared the stream.
                return _pipeStream?.Read(buffer, offset, count) ?? -1;
            }

            public int Send(byte[] buffer, int offset, int count)
            {
                _pipeStream?.Write(buffer, offset, count);
                return count;
            }

            public void SetTimeout(int milisec, ConnectionDirection connection)
            {
                if (_pipeStream != null)
                {
                    switch (connection)
                    {
                        case ConnectionDirection.Both:
                            {
                                _pipeStream.WriteTimeout = milisec;
                                _pipeStream.ReadTimeout = milisec; ;
                            }
                            break;

                        case ConnectionDirection.Input:
                            {
                                _pipeStream.ReadTimeout = milisec;
                            }
                            break;

                        case ConnectionDirection.Output:
                            {
                                _pipeStream.WriteTimeout = milisec;
                            }
                            break;
                    }
                }
            }

            /// <summary>
            /// Any named direction disposes the whole stream, and the field stays set.
            /// </summary>
            public void Shutdown(ConnectionDirection connection)
            {
                if (connection == ConnectionDirection.Input || connection == ConnectionDirection.Output || connection == ConnectionDirection.Both)
                {
                    _pipeStream?.Dispose();
                }
            }

            public void Disconnect()
            {
                if (_pipeStream != null)
                {
                    _pipeStream.Dispose();
                    _pipeStream = null;
                }
            }

            #region IDisplose

            // 重複する呼び出しを検出するには
            private bool disposedValue = false;

            // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        Disconnect();
                    }

                    disposedValue = true;
                }
            }

            // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
            public void Dispose()
            {
                // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
                Dispose(true);
            }
            #endregion // IDisplose

        }

        /// <summary>
        /// Virtual so that a subclass can supply server streams without the factory; ListenClient
        /// calls it once per client.
        /// </summary>
        protected virtual INamedPipeServerStreamAdaptor CreateServer(String pipeName, PipeDirection direction, Int32 maxNumber, PipeTransmissionMode mode, PipeOptions option)
        {
            return _factory.CreateServer(pipeName, direction, maxNumber, mode, option);
        }
    }
}
