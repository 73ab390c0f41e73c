/*
 * Reads one framed command request from a socket, passes it to the ServicePlugin registered for
 * the request's Category byte, and writes the plugin's reply back. ProcessCommandSocket pulls
 * chunks into a fixed buffer. CreateCurrentResponseStream puts any bytes kept in _commandBuffer
 * from earlier chunks in front of the new chunk. CommandRequest.Create then either parses a whole
 * frame or throws InsufficientProtocolDataException, after which StoreUnprocessedBuffer keeps the
 * incomplete bytes for the next Receive. The plugin dictionary comes from the caller and is held
 * by reference, so plugins added to it later are seen here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Interface = AppControl.Interface;
using Service = AppControl.Service;

namespace AppControl
{
    public class CommandDispatcher : IDisposable
    {
        public bool ShouldConnectionAlive { get; set; }
        private readonly Interface.ILogger logger;

        /// <summary>
        /// Resolving ILogger throws InvalidOperationException if nothing is registered for it in
        /// DIContainer.
        /// </summary>
        public CommandDispatcher(Dictionary<byte, ServicePlugin> services)
        {
            _dictServices = services;
            logger = DIContainer.GetInstance<Interface.ILogger>();
        }

        /// <summary>
        /// Returns null when the request is null or no plugin is registered for its Category.
        /// </summary>
        private ServicePlugin GetServicePlugin(CommandRequest request)
        {
            ServicePlugin svr = null;

            if ((request != null) && _dictServices.ContainsKey(request.Category))
            {
                svr = _dictServices[request.Category];
            }

            return svr;
        }

        public bool ProcessCommandSocket(Service.ICommandSocket sock)
        {
            // Stream buffer for Command
            byte[] responseBuffer = new byte[8192];

            int bytesRead = 0;
            CommandRequest request = null;

            // Loops until a full request is parsed or Receive returns 0 or less. If the peer
            // closes before a whole frame arrives, request stays null and the method returns false
            // without logging.
            while ((bytesRead = sock.Receive(responseBuffer, 0, responseBuffer.Length)) > 0)
            {
                MemoryStream currentResponseStream = null;
                try
                {
                    currentResponseStream = CreateCurrentResponseStream(responseBuffer, 0, bytesRead);
                    request = CommandRequest.Create(currentResponseStream);
                }
                catch (InsufficientProtocolDataException ipdex)
                {
                    // RollbackPosition is where the incomplete frame began, which is 0 because the
                    // stream is built from its start. Example: 5 bytes arrive, so category, kind
                    // and charset parse, but the 4-byte length finds only 1 byte left. All 5 bytes
                    // are kept and placed in front of the next chunk.
                    if (currentResponseStream.Length > ipdex.RollbackPosition)
                    {
                        byte[] array = currentResponseStream.ToArray();

                        StoreUnprocessedBuffer(array, ipdex.RollbackPosition,
                            array.Length - ipdex.RollbackPosition);

                        continue;
                    }
                    else
                    {
                        // Nothing lies past the rollback point, so any kept bytes are dropped.
                        DisposeUnprocessedBuffer();
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    logger.OutputLog(ex.Message, "ProcessCommandSocket");
                    return false;
                }

                // Stops after the first complete request, so one call handles one request.
                break;
            }
            if ((request != null) && (_dictServices.ContainsKey(request.Category)))
            {
                // 当該コマンドクラスの実行
                CommandResponse response = _dictServices[request.Category].ProcessCommandResponse(request);

                // A null response sends nothing, and the method still returns true.
                if (response != null)
                {
                    var buffer = response.ToByteArray();

                    // True only when Send reports at least one byte written.
                    return (sock.Send(buffer, 0, buffer.Length) > 0);
                }
            }
            else
            {
                if (request != null)
                {
                    logger.OutputLog("Request is not supported.", "ProcessCommandSocket");
                }
                return false;
            }

            return true;
        }

        private MemoryStream CreateCurrentResponseStream(byte[] responseBuffer,
            int bufferOffset, int bufferCount)
        {
            MemoryStream retMemoryStream = new MemoryStream();

            if ((_commandBuffer != null) &&
                (_commandBuffer.Length > 0))
            {
                _commandBuffer.WriteTo(retMemoryStream);
            }

            retMemoryStream.Write(responseBuffer, bufferOffset, bufferCount);
            retMemoryStream.Seek(0, SeekOrigin.Begin);

            return retMemoryStream;
        }

        private void StoreUnprocessedBuffer(byte[] residueBuffer,
            int bufferOffset, int bufferCount)
        {
            Dispose();

            _commandBuffer = new MemoryStream();
            _commandBuffer.Write(residueBuffer, bufferOffset, bufferCount);
        }

        private void DisposeUnprocessedBuffer()
        {
            if (_commandBuffer != null)
            {
                _commandBuffer.Dispose();
                _commandBuffer = null;
            }
        }

        #region set of variables
        /// <summary>
        /// Bytes of an incomplete request kept between Receive calls; null when nothing is pending.
        /// </summary>
        private MemoryStream _commandBuffer;
        private Dictionary<byte, ServicePlugin> _dictServices;
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DisposeUnprocessedBuffer();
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
