/*
 * Runs a TCP command server that accepts device connections and hands each one to a
 * CommandDispatcher built over the services table from the base class. StartServer starts the
 * listener and a background thread whose loop polls for pending clients every 100 ms; StopServer
 * clears the shared run flag, stops the listener and joins that thread. Each accepted client runs
 * on its own thread-pool task, wrapped in a NetworkCommandSocket that adapts the TcpClient to
 * ICommandSocket and closes the connection when disposed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Interface = AppControl.Interface;

namespace AppControl.Service
{
    public class NetworkCommandServiceServer : CommandServiceServer
    {
        #region Set of properties
        private int CommandPort { get; set; }
        #endregion Set of properties

        #region Override Methods

        /// <summary>
        /// Does nothing while a thread exists, so a second call before StopServer opens no second
        /// listener.
        /// </summary>
        public override void StartServer()
        {
            if (_thread == null)
            {
                // The flag is set before the thread starts, so the loop does not exit on its first
                // check.
                _threadStarted = true;
                // The listener starts before the thread, so the first Pending call runs on a
                // started listener; ClientAcceptLimit is the backlog of connections queued but not
                // yet accepted.
                _listener.Start(ClientAcceptLimit);
                _thread = new Thread(new ParameterizedThreadStart(ListenClient));
                _thread.Start();

                logger.OutputLog("Start Server...", "StartServer");
            }
        }

        public override void StopServer()
        {
            if (_thread != null)
            {
                _threadStarted = false;
                try
                {
                    // Stopping the listener also ends the loop if it is inside Pending or an
                    // accept, because the resulting exception reaches the outer catch.
                    _listener.Stop();
                    _thread.Join();
                }
                finally
                {
                    // Cleared in finally so StartServer can run again even if Stop or Join threw.
                    _thread = null;
                    logger.OutputLog("Stop Server", "StopServer");
                }
            }
        }
        #endregion Override Methods

        #region Common Methods

        public NetworkCommandServiceServer(int commandPort) : base()
        {
            CommandPort = commandPort;
            // Binds to every local interface, but listening begins only in StartServer.
            _listener = new TcpListener(IPAddress.Any, CommandPort);
        }

        private void ListenClient(object state)
        {
            try
            {
                while (_threadStarted)
                {
                    if (_listener.Pending())
                    {
                        TcpClient client = null;
                        try
                        {
                            // Pending was true, so this blocking wait returns promptly; failures
                            // from Result arrive as an AggregateException.
                            client = _listener.AcceptTcpClientAsync().Result;

                            logger.OutputLog("Connection is established from " + client.Client.RemoteEndPoint.ToString() + ".", "ListenClient");
                        }
                        catch (Exception e)
                        {
                            // A client that resets right after connecting ends only its own connection.
                            logger.OutputLog(e.Message, "ListenClient");
                            // Client is null when the accept itself failed, and set when only the
                            // endpoint logging failed.
                            client?.Close();
                            continue;
                        }

                        // The loop does not wait for this task, so several clients are served at
                        // once; client is declared inside the loop, so each task holds its own
                        // connection.
                        Task.Run(() =>
                        {
                            try
                            {
                                // Disposing the socket disposes the stream and the TcpClient,
                                // closing the connection when the dispatcher returns or throws.
                                using (NetworkCommandSocket socket = new NetworkCommandSocket(client))
                                using (CommandDispatcher dispatcher = new CommandDispatcher(_dictServices))
                                {
                                    if (socket.Connected)
                                    {
                                        logger.OutputLog("Wait Workflow Commands request from device.", "ListenClient");
                                        dispatcher.ProcessCommandSocket(socket);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                logger.OutputLog(e.Message, "ListenClient");
                            }

                            // Logged whether the dispatcher finished or threw.
                            logger.OutputLog("Connection is closed", "ListenClient");
                            // The old value is compared, so with countNumForGC at 30 the collect
                            // runs when it is 31, on the 32nd closed connection after each reset.
                            if (countForRequest++ > countNumForGC)
                            {
                                // Clean memory once every 30 times.
                                countForRequest = 0;
                                GC.Collect();
                            }
                        });
                    }

                    // Runs whether or not a client was accepted, so the loop takes at most one
                    // client per 100 ms.
                    Thread.Sleep(SERVER_WAIT_TIME);
                }
            }
            catch (Exception e)
            {
                logger.OutputLog(e.Message, "ListenClient");
            }
        }
        #endregion Common Methods

        #region set of variables
        private static readonly int ClientAcceptLimit = 10;
        private static readonly int SERVER_WAIT_TIME = 100;  // 100miri-byou = 0.1byou
        private static readonly int countNumForGC = 30;
        private int countForRequest = 0;
        private Thread _thread = null;
        /// <summary>
        /// Read by the listening thread on each pass; false ends the loop after its current sleep.
        /// </summary>
        private bool _threadStarted = false;
        private TcpListener _listener;

        private class NetworkCommandSocket : ICommandSocket, IDisposable
        {
            private TcpClient _tcpClient;
            private System.Net.Sockets.NetworkStream _networkStream;
            public NetworkCommandSocket(TcpClient client)
            {
                if (client == null)
                    throw new ArgumentNullException();

                _tcpClient = client;
                _networkStream = client.GetStream();
            }
            public bool Connected
            {
                get
                {
                    return _tcpClient.Connected;
                }
            }
            public int Receive(byte[] buffer, int offset, int count)
            {
                // Returns 0 when the peer has closed the stream, and -1 only after Disconnect has
                // cleared the stream.
                return _networkStream?.Read(buffer, offset, count) ?? -1;
            }

            public int Send(byte[] buffer, int offset, int count)
            {
                if (_networkStream != null)
                {
                    _networkStream?.Write(buffer, offset, count);
                    // Write either sends every byte or throws, so count is returned as the number
                    // sent.
                    return count;
                }
                else
                    return -1;
            }

            /// <summary>
            /// Values are in milliseconds; a direction outside the three cases leaves both timeouts
            /// unchanged.
            /// </summary>
            public void SetTimeout(int milisec, ConnectionDirection connection)
            {
                switch (connection)
                {
                    case ConnectionDirection.Both:
                        _tcpClient.SendTimeout = milisec;
                        _tcpClient.ReceiveTimeout = milisec;
                        break;
                    case ConnectionDirection.Output:
                        _tcpClient.SendTimeout = milisec;
                        break;
                    case ConnectionDirection.Input:
                        _tcpClient.ReceiveTimeout = milisec;
                        break;
                }
            }

            /// <summary>
            /// Every direction disposes the whole stream, so Input or Output alone also ends both
            /// ways.
            /// </summary>
            public void Shutdown(ConnectionDirection connection)
            {
                switch (connection)
                {
                    case ConnectionDirection.Both:
                    case ConnectionDirection.Input:
                    case ConnectionDirection.Output:
                        _networkStream?.Dispose();
                        break;
                }
            }

            /// <summary>
            /// Fields are nulled after disposal, so a second call does nothing.
            /// </summary>
            public void Disconnect()
            {
                if (_networkStream != null)
                {
                    _networkStream.Dispose();
                    _networkStream = null;
                }
                if (_tcpClient != null)
                {
                    _tcpClient.Dispose();
                    _tcpClient = null;
                }
            }

            #region IDisposable Support
            private bool disposedValue = false; // 重複する呼び出しを検出するには

            /// <summary>
            /// disposedValue makes repeated Dispose calls run Disconnect at most once.
            /// </summary>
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

            public void Dispose()
            {
                Dispose(true);
            }
            #endregion
        }
        #endregion Set of variables
    }
}
