/*
 * Implements the client side over TCP: each ProcessCommandRequest call opens a new IPv4 connection
 * to the configured address and port, sends one request, and closes the socket when done. The
 * request object is serialized to JSON and placed in a CommandRequest with this client's category,
 * the caller's command kind and the code page. That request goes to Requestor, which returns
 * either the parsed reply or its own error reply. A non-success Status becomes an exception whose
 * message comes from the reply's JSON error body; failures are logged and returned as a
 * CommandResult with an error status.
 */
using System;
using Interface = AppControl.Interface;

namespace AppControl.Service
{
    public class NetworkCommandServiceClient : CommandServiceClient
    {
        #region Properties
        private string ServiceAddress { get; set; }
        private int CommandPort { get; set; }
        #endregion Properties
        public NetworkCommandServiceClient(string serviceAddress, int port, byte commandCategory, CodePage codePage)
            : base(commandCategory, codePage)
        {
            ServiceAddress = serviceAddress;
            CommandPort = port;
        }

        /// <summary>
        /// Returns Status Success with the deserialized body. Connection, reply-status and JSON
        /// failures are caught and come back as an error status with the exception message, not as
        /// an exception.
        /// </summary>
        public override CommandResult<RESPONSE> ProcessCommandRequest<REQUEST, RESPONSE>(byte commandKind, REQUEST request)
        {
            // Starts as Error, so any failure before a reply is read reports Error. It is later
            // replaced by the reply's Status or by ErrorConnectionFailure.
            CommandStatus status = CommandStatus.Error;
            try
            {
                logger.OutputLog("Start connecting to device (" + ServiceAddress + ")...", "ProcessCommandRequest");

                // The socket is disposed when the block exits, including when one of the
                // exceptions inside it is thrown.
                using (NetworkCommandSocket socket = new NetworkCommandSocket())
                {
                    if (socket.Connect(ServiceAddress, CommandPort))
                    {
                        logger.OutputLog("Connection is established.", "ProcessCommandRequest");

                        CommandRequest commandRequest = new CommandRequest();

                        commandRequest.Category = CommandCategory;
                        commandRequest.CommandKind = commandKind;
                        commandRequest.CharSet = (ushort)CodePage;
                        // Length is set by hand below because CommandRequest.ToByteArray writes
                        // the stored Length, not Content.Length, as the frame length.
                        commandRequest.Content = CommonCommand.ConvertStringToByteArray(CommonCommand.SerializeToJson<REQUEST>(request));
                        commandRequest.Length = (uint)commandRequest.Content.Length;
                        Requestor requester = new Requestor();
                        // ProcessCommand blocks until a full reply arrives or its empty-read
                        // retries run out.
                        CommandResponse commandResponse = requester.ProcessCommand(socket, commandRequest);

                        status = (CommandStatus)commandResponse.Status;
                        // A non-success reply is turned into an exception whose message is read
                        // from the reply's ErrorMessage JSON. The catch then returns that text
                        // along with the reply's own status.
                        if (status != CommandStatus.Success)
                        {
                            throw new Exception(CommonCommand.DeserializeFromJson<ErrorMessage>(
                                CommonCommand.ConvertByteArrayToString(commandResponse.Content)).Message);
                        }
                        // Decodes with the default UTF-8 code page argument; a malformed body
                        // throws and is reported by the catch.
                        var body = CommonCommand.DeserializeFromJson<RESPONSE>(
                            CommonCommand.ConvertByteArrayToString(commandResponse.Content));
                        return new CommandResult<RESPONSE>
                        {
                            Status = status,
                            Result = body
                        };
                    }
                    else
                    {
                        logger.OutputLog("Connection has failed.", "ProcessCommandRequest");
                        status = CommandStatus.ErrorConnectionFailure;
                        // Thrown so the catch builds its result with ErrorConnectionFailure
                        // already in status.
                        throw new Exception("Connection has failed.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.OutputLog(ex.Message, "ProcessCommandRequest");
                // status is already Success when deserializing the body fails. Mapping it to Error
                // stops that failure from being reported as Success along with an error message.
                return new CommandResult<RESPONSE>
                {
                    Status = status == CommandStatus.Success ? CommandStatus.Error : status,
                    ErrorMessage = ex.Message
                };
            }
            finally
            {
                // Logged on every path, after the return value has been chosen.
                logger.OutputLog("Request processing from device is terminated.", "ProcessCommandRequest");
            }
        }
        /// <summary>
        /// Same flow as the generic overload but with no body to deserialize, so its catch passes
        /// status through without mapping Success to Error.
        /// </summary>
        public override CommandResult ProcessCommandRequest<REQUEST>(byte commandKind, REQUEST request)
        {
            CommandStatus status = CommandStatus.Error;
            try
            {
                logger.OutputLog("Start connecting to device (" + ServiceAddress + ")...", "ProcessCommandRequest");

                using (NetworkCommandSocket socket = new NetworkCommandSocket())
                {
                    if (socket.Connect(ServiceAddress, CommandPort))
                    {
                        logger.OutputLog("Connection is established.", "ProcessCommandRequest");

                        CommandRequest commandRequest = new CommandRequest();

                        commandRequest.Category = CommandCategory;
                        commandRequest.CommandKind = commandKind;
                        commandRequest.CharSet = (ushort)CodePage;
                        commandRequest.Content = CommonCommand.ConvertStringToByteArray(CommonCommand.SerializeToJson<REQUEST>(request));
                        commandRequest.Length = (uint)commandRequest.Content.Length;
                        Requestor requester = new Requestor();
                        CommandResponse commandResponse = requester.ProcessCommand(socket, commandRequest);

                        status = (CommandStatus)commandResponse.Status;
                        if (status != CommandStatus.Success)
                        {
                            throw new Exception(CommonCommand.DeserializeFromJson<ErrorMessage>(
                                CommonCommand.ConvertByteArrayToString(commandResponse.Content)).Message);
                        }
                        return new CommandResult
                        {
                            Status = CommandStatus.Success
                        };
                    }
                    else
                    {
                        logger.OutputLog("Connection has failed.", "ProcessCommandRequest");
                        status = CommandStatus.ErrorConnectionFailure;
                        throw new Exception("Connection has failed.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.OutputLog(ex.Message, "ProcessCommandRequest");
                return new CommandResult
                {
                    Status = status,
                    ErrorMessage = ex.Message
                };
            }
            finally
            {
                logger.OutputLog("Request processing from device is terminated.", "ProcessCommandRequest");
            }
        }

        /// <summary>
        /// Wraps one socket. Send and Receive return -1 while no connection has been made, so
        /// Requestor's receive loop ends instead of waiting.
        /// </summary>
        public class NetworkCommandSocket : ICommandSocket, IDisposable
        {
            private System.Net.Sockets.Socket _socket;

            /// <summary>
            /// Uses IPv4 TCP. On any failure the partly created socket is disposed and false is
            /// returned, and _socket keeps its earlier value.
            /// </summary>
            public bool Connect(string ipAddress, int port)
            {
                System.Net.Sockets.Socket socket = null;
                try
                {
                    socket = new System.Net.Sockets.Socket(
                        System.Net.Sockets.AddressFamily.InterNetwork,
                        System.Net.Sockets.SocketType.Stream,
                        System.Net.Sockets.ProtocolType.Tcp);

                    socket.Connect(ipAddress, port);

                    _socket = socket;
                    return true;
                }
                catch (Exception)
                {
                    if (socket != null) socket.Dispose();
                    return false;
                }
            }

            public bool Connected
            {
                get
                {
                    return _socket?.Connected ?? false;
                }
            }

            /// <summary>
            /// Does nothing when no connection was made.
            /// </summary>
            public void Disconnect()
            {
                _socket?.Dispose();
            }

            /// <summary>
            /// Socket.Receive waits until data arrives or the peer closes, which returns 0; if a
            /// receive timeout set through SetTimeout expires first, it throws.
            /// </summary>
            public int Receive(byte[] buffer, int offset, int count)
            {
                return (_socket != null) ?
                    _socket.Receive(buffer, offset, count, System.Net.Sockets.SocketFlags.None) :
                    -1;
            }

            public int Send(byte[] buffer, int offset, int count)
            {
                return (_socket != null) ?
                    _socket.Send(buffer, offset, count, System.Net.Sockets.SocketFlags.None) :
                    -1;
            }

            /// <summary>
            /// milisec goes straight into the SendTimeout and ReceiveTimeout socket options, in
            /// milliseconds; with no socket the call does nothing.
            /// </summary>
            public void SetTimeout(int milisec, ConnectionDirection connection)
            {
                switch (connection)
                {
                    case ConnectionDirection.Both:
                        _socket?.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                            System.Net.Sockets.SocketOptionName.SendTimeout, milisec);
                        _socket?.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                            System.Net.Sockets.SocketOptionName.ReceiveTimeout, milisec);
                        break;
                    case ConnectionDirection.Output:
                        _socket?.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                            System.Net.Sockets.SocketOptionName.SendTimeout, milisec);
                        break;
                    case ConnectionDirection.Input:
                        _socket?.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                            System.Net.Sockets.SocketOptionName.ReceiveTimeout, milisec);
                        break;
                }
            }

            /// <summary>
            /// Input stops receiving, Output stops sending and Both stops both; with no socket
            /// nothing happens.
            /// </summary>
            public void Shutdown(ConnectionDirection connection)
            {
                switch (connection)
                {
                    case ConnectionDirection.Both:
                        _socket?.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                        break;
                    case ConnectionDirection.Input:
                        _socket?.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
                        break;
                    case ConnectionDirection.Output:
                        _socket?.Shutdown(System.Net.Sockets.SocketShutdown.Send);
                        break;
                }
            }

            #region IDisposable Support
            private bool disposedValue = false; // 重複する呼び出しを検出するには

            /// <summary>
            /// Only the first call disconnects; later calls do nothing.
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
    }
}
