/*
 * Sends one command over a named pipe per call. Each ProcessCommandRequest opens a fresh
 * NamedPipeClientSocket, serializes the request to UTF-8 JSON inside a CommandRequest, hands it to
 * a Requestor, and turns the CommandResponse into a CommandResult. A non-success status is raised
 * as an exception carrying the server's ErrorMessage text, and the catch block turns that and any
 * other exception into a failed result, so failures reach callers as a result rather than an
 * exception. NamedPipeClientSocket adapts a pipe stream from the DI-registered factory to
 * ICommandSocket. Disposing it at the end of the using block closes the pipe, so no connection
 * outlives a single request.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO.Pipes;
using AppControl;
using AppControl.Service;
using AppControl.InterService.Interface;
using AppControl.Interface;

namespace AppControl.InterService
{
    public class AppControlNamedPipeClient : Service.CommandServiceClient
    {
        string _pipeName;
        string _serverName;
        /// <summary>
        /// Passed unchanged to the adaptor's Connect; the constructor default is 30 * 1000 = 30000.
        /// </summary>
        int _timeOut;

        /// <summary>
        /// UTF_8 is passed to the base constructor, and the CodePage property later written into
        /// the CharSet header is read back from the base.
        /// </summary>
        public AppControlNamedPipeClient(byte commandCategory,  string pipeName, string serverName=".", int timeOut=30 * 1000): base(commandCategory, CodePage.UTF_8)
        {
            this._timeOut = timeOut;
            this._pipeName = pipeName;
            this._serverName = serverName;
        }

        /// <summary>
        /// Round trip that expects a typed body: when the status is Success, the response content
        /// is decoded as UTF-8 JSON into RESPONSE.
        /// </summary>
        public override CommandResult<RESPONSE> ProcessCommandRequest<REQUEST,RESPONSE>(byte commandKind, REQUEST request)
        {
            // Starts as Error so that a failure before any response arrives is reported as Error
            // (0x80).
            CommandStatus status = CommandStatus.Error;

            try
            {
                logger.OutputLog("Start connecting to pipe (" + _pipeName + ")...", nameof(ProcessCommandRequest));

                using (var client = new NamedPipeClientSocket())
                {
                    if (client.Connect(this._serverName, this._pipeName, this._timeOut))
                    {
                        logger.OutputLog("Connection is established.", nameof(ProcessCommandRequest));
                        CommandRequest commandRequest = new CommandRequest();

                        commandRequest.Category = CommandCategory;
                        commandRequest.CommandKind = commandKind;
                        commandRequest.CharSet = ((ushort)this.CodePage);
                        // Content is encoded with UTF_8 directly rather than through the CodePage
                        // property.
                        commandRequest.Content = CommonCommand.ConvertStringToByteArray(CommonCommand.SerializeToJson(request), CodePage.UTF_8);

                        // Length counts encoded bytes, not characters: the JSON {"a":"é"} is 9
                        // characters but 10 UTF-8 bytes, so Length is 10.
                        commandRequest.Length = (uint)commandRequest.Content.Length;

                        var requestor = new Requestor();
                        CommandResponse commandResponse = requestor.ProcessCommand(client, commandRequest);
                        // The raw status byte is cast straight to CommandStatus; a byte with no
                        // named member, such as 0x41, still casts and simply fails the Success
                        // test below.
                        status = (CommandStatus)commandResponse.Status;

                        if((status != CommandStatus.Success))
                        {
                            // On failure the content is read as an ErrorMessage JSON object and
                            // its Message becomes the exception text; for example, status 0xc1
                            // throws here and the catch returns ErrorServiceNotFound with that
                            // message.
                            throw new Exception(CommonCommand.DeserializeFromJson<ErrorMessage>(CommonCommand.ConvertByteArrayToString(commandResponse.Content, CodePage.UTF_8)).Message);
                        }

                        var body = CommonCommand.DeserializeFromJson<RESPONSE>(CommonCommand.ConvertByteArrayToString(commandResponse.Content, CodePage.UTF_8));
                        return new CommandResult<RESPONSE>()
                        {
                            Status = status,
                            Result = body,
                        };
                    }
                    else
                    {
                        logger.OutputLog("Connection has failed.", nameof(ProcessCommandRequest));
                        // Setting the status before throwing lets the catch report
                        // ErrorConnectionFailure (0xc2) instead of the initial Error (0x80).
                        status = CommandStatus.ErrorConnectionFailure;
                        throw new Exception("Connection has failed.");
                    }
                }
            }
            catch (Exception e)
            {
                logger.OutputLog(e.Message, nameof(ProcessCommandRequest));

                // A status still at Success means the exception came after a successful response,
                // such as while deserializing RESPONSE, so it is downgraded to Error; any other
                // status, including the server's own error code, is passed through.
                return new CommandResult<RESPONSE>()
                {
                    Status = status == CommandStatus.Success ? CommandStatus.Error : status,
                    ErrorMessage = e.Message,
                };
            }
            finally
            {
                // Runs on every path, including the returns from inside the try and the catch.
                logger.OutputLog("Request processing from device is terminated.", nameof(ProcessCommandRequest));
            }
        }

        /// <summary>
        /// Same exchange for commands with no response body: the content of a successful response
        /// is never read, and a Success result carries no value.
        /// </summary>
        public override CommandResult ProcessCommandRequest<REQUEST>(byte commandKind, REQUEST request)
        {
            CommandStatus status = CommandStatus.Error;

            try
            {
                logger.OutputLog("Start connecting to pipe (" + _pipeName + ")...", nameof(ProcessCommandRequest));

                using (var client = new NamedPipeClientSocket())
                {
                    if (client.Connect(this._serverName, this._pipeName, this._timeOut))
                    {
                        logger.OutputLog("Connection is established.", nameof(ProcessCommandRequest));
                        CommandRequest commandRequest = new CommandRequest();

                        commandRequest.Category = CommandCategory;
                        commandRequest.CommandKind = commandKind;
                        commandRequest.CharSet = ((ushort)this.CodePage);
                        commandRequest.Content = CommonCommand.ConvertStringToByteArray(CommonCommand.SerializeToJson(request), CodePage.UTF_8);

                        commandRequest.Length = (uint)commandRequest.Content.Length;

                        var requestor = new Requestor();
                        CommandResponse commandResponse = requestor.ProcessCommand(client, commandRequest);
                        status = (CommandStatus)commandResponse.Status;

                        if ((status != CommandStatus.Success))
                        {
                            throw new Exception(CommonCommand.DeserializeFromJson<ErrorMessage>(CommonCommand.ConvertByteArrayToString(commandResponse.Content, CodePage.UTF_8)).Message);
                        }

                        return new CommandResult()
                        {
                            Status = CommandStatus.Success
                        };
                    }
                    else
                    {
                        logger.OutputLog("Connection has failed.", nameof(ProcessCommandRequest));
                        status = CommandStatus.ErrorConnectionFailure;
                        throw new Exception("Connection has failed.");
                    }
                }
            }
            catch (Exception e)
            {
                logger.OutputLog(e.Message, nameof(ProcessCommandRequest));

                // Returns the status as recorded: Error if no response arrived,
                // ErrorConnectionFailure if the connect failed, or the server's non-success code.
                return new CommandResult()
                {
                    Status = status,
                    ErrorMessage = e.Message,
                };
            }
            finally
            {
                logger.OutputLog("Request processing from device is terminated.", nameof(ProcessCommandRequest));
            }
        }

        /// <summary>
        /// Holds no connection until Connect succeeds; until then Connected is false, Receive and
        /// Send return -1, and the other methods do nothing.
        /// </summary>
        public class NamedPipeClientSocket : ICommandSocket
        {
            private readonly INamedPipeClientStreamFactory _factory;
            private INamedPipeClientStreamAdaptor _socket;

            public NamedPipeClientSocket()
            {
                // Resolved once at construction, so the stream type used is whatever DIContainer
                // returns for INamedPipeClientStreamFactory.
                _factory = DIContainer.GetInstance<INamedPipeClientStreamFactory>();
            }

            /// <summary>
            /// Returns false instead of throwing on any failure. The adaptor created for a failed
            /// attempt is disposed, and _socket is assigned only after Connect returns, so it never
            /// holds a stream whose Connect failed.
            /// </summary>
            public bool Connect(string serverName, string pipeName, int timeout)
            {
                INamedPipeClientStreamAdaptor clientStream = null;  
                try
                {
                    clientStream = CreateClient(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    clientStream.Connect(timeout);
                    _socket = clientStream;
                    return true;
                }
                catch (Exception)
                {
                    if (clientStream != null)
                    {
                        clientStream.Dispose();
                    }
                    return false;
                }
            }

            public bool Connected
            {
                get
                {
                    return _socket?.IsConnected ?? false;
                }
            }

            public void Disconnect()
            {
                if (_socket != null)
                {
                    _socket.Dispose();
                    _socket = null;
                }
            }

            public int Receive(byte[] buffer, int offset, int count)
            {
                // Returns -1 when no stream is held, so callers can tell a missing connection
                // apart from a zero-byte read.
                return _socket?.Read(buffer, offset, count) ?? -1;
            }

            public int Send(byte[] buffer, int offset, int count)
            {
                if (_socket != null)
                {
                    _socket.Write(buffer, offset, count);
                    // Write returns nothing, so the full count is reported as sent once Write
                    // returns without throwing.
                    return count;
                }

                return -1;
            }

            /// <summary>
            /// Both sets the read and write timeouts to the same value; a call made before Connect
            /// succeeds is ignored.
            /// </summary>
            public void SetTimeout(int milisec, ConnectionDirection connection)
            {
                if (_socket != null)
                {
                    switch (connection)
                    {
                        case ConnectionDirection.Both:
                            {
                                _socket.WriteTimeout = milisec;
                                _socket.ReadTimeout = milisec; ;
                            }
                            break;

                        case ConnectionDirection.Input:
                            {
                                _socket.ReadTimeout = milisec;
                            }
                            break;

                        case ConnectionDirection.Output:
                            {
                                _socket.WriteTimeout = milisec;
                            }
                            break;
                    }
                }
            }

            public void Shutdown(ConnectionDirection connection)
            {
                // The test accepts all three named ConnectionDirection values, so any named
                // direction disposes the whole stream rather than one half, and _socket is not
                // cleared.
                if (connection == ConnectionDirection.Input || connection == ConnectionDirection.Output || connection == ConnectionDirection.Both)
                {
                    _socket?.Dispose();
                }
            }

            INamedPipeClientStreamAdaptor CreateClient(string serverName, string pipeName, PipeDirection direction, PipeOptions options)
            {
                return _factory.CreateClient(serverName, pipeName, direction, options);
            }


            #region IDisplose

            // 重複する呼び出しを検出するには
            private bool disposedValue = false;

            // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
            protected virtual void Dispose(bool disposing)
            {
                // disposedValue turns repeated Dispose calls into no-ops; the pipe is released
                // through Disconnect.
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
    }
}
