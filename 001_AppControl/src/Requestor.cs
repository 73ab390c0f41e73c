/*
 * Sends one request over a socket that is already connected, then waits for a single complete
 * reply. Each incoming chunk is joined to any bytes kept in CommandBuffer from earlier reads and
 * handed to CommandResponse.Create; an incomplete frame keeps its bytes for the next read. Empty
 * reads are retried with a pause between them. If the retries run out, Receive returns a negative
 * value, or an exception occurs inside the loop, the caller gets a made-up error response instead
 * of an exception.
 */
using System;
using System.Threading;
using Interface = AppControl.Interface;
using Service = AppControl.Service;
using System.IO;

namespace AppControl
{
    public class Requestor
    {
        /// <summary>
        /// The counter is checked before it is increased, so the 182nd empty read in a row breaks
        /// out after 181 pauses of READ_TIME_WAIT, about 90.5 seconds.
        /// </summary>
        private static readonly int READ_RETRY_COUNT = 180;
        private static readonly int READ_TIME_WAIT = 500;
        private readonly Interface.ILogger logger;
        public Requestor()
        {
            logger = DIContainer.GetInstance<Interface.ILogger>();
        }

        public CommandResponse ProcessCommand(Service.ICommandSocket commandSocket, CommandRequest request)
        {
            try
            {
                byte[] requestBuffer = request.ToByteArray();
                commandSocket.Send(requestBuffer, 0, requestBuffer.Length);

                int retryCount = 0;
                int bytesRead = 0;
                byte[] responseBuffer = new byte[8192];

                // Loops while Receive returns 0 or more; NetworkCommandSocket returns -1 only when
                // it holds no socket.
                while ((bytesRead = commandSocket.Receive(responseBuffer, 0, responseBuffer.Length)) >= 0)
                {
                    MemoryStream currentResponseStream = null;
                    try
                    {
                        // A 0-byte read still reparses the kept bytes; they were kept only because
                        // they were incomplete, so they cannot finish a frame on their own.
                        currentResponseStream = CreateCurrentResponseStream(responseBuffer, 0, bytesRead);
                        return CommandResponse.Create(currentResponseStream);
                    }
                    catch (InsufficientProtocolDataException ipdex)
                    {
                        // The rollback position is 0 here, so all received bytes are kept.
                        if (currentResponseStream.Length > ipdex.RollbackPosition)
                        {
                            byte[] array = currentResponseStream.ToArray();

                            StoreUnprocessedBuffer(array, ipdex.RollbackPosition,
                                array.Length - ipdex.RollbackPosition);
                        }
                        else
                        {
                            DisposeUnprocessedBuffer();
                        }
                    }

                    // wait 500 ms if data is nothing and retry.
                    if (bytesRead == 0)
                    {
                        if (retryCount > READ_RETRY_COUNT) break;
                        ++retryCount;
                        Thread.Sleep(READ_TIME_WAIT);
                        continue;
                    }
                    // Any data resets the counter, so the limit counts empty reads in a row.
                    retryCount = 0;
                }
                logger.OutputLog($"{GetType().FullName}#ProcessCommand all retry failure.", "ProcessCommand");
            }
            catch (Exception ex)
            {
                logger.OutputLog(ex.ToString(), "ProcessCommand");
            }

            // Reached after the loop ends or after an exception, never after a successful parse.
            return CreateErrorResponse(request);
        }

        /// <summary>
        /// Builds a reply with Status Error that repeats the request's Category and CommandKind.
        /// Its Content is the JSON of an ErrorMessage whose message is error, encoded in the code
        /// page named by the request's CharSet.
        /// </summary>
        private CommandResponse CreateErrorResponse(CommandRequest request)
        {
            byte[] result =
                CommonCommand.ConvertStringToByteArray(
                    CommonCommand.SerializeToJson<ErrorMessage>(new ErrorMessage
                    {
                        Message = "error"
                    }),
                    (CodePage)request.CharSet);

            return new CommandResponse
            {
                Category = request.Category,
                CommandKind = request.CommandKind,
                Status = (byte)CommandStatus.Error,
                Content = result
            };
        }

        private MemoryStream CreateCurrentResponseStream(byte[] responseBuffer,
            int bufferOffset, int bufferCount)
        {
            MemoryStream retMemoryStream = new MemoryStream();

            if ((CommandBuffer != null) &&
                (CommandBuffer.Length > 0))
            {
                CommandBuffer.WriteTo(retMemoryStream);
            }

            retMemoryStream.Write(responseBuffer, bufferOffset, bufferCount);
            retMemoryStream.Seek(0, SeekOrigin.Begin);

            return retMemoryStream;
        }

        private void StoreUnprocessedBuffer(byte[] residueBuffer,
            int bufferOffset, int bufferCount)
        {
            Dispose();

            // Replaces CommandBuffer with a new stream that holds only the incomplete bytes.
            CommandBuffer = new MemoryStream();
            CommandBuffer.Write(residueBuffer, bufferOffset, bufferCount);
        }

        private void DisposeUnprocessedBuffer()
        {
            if (CommandBuffer != null)
            {
                CommandBuffer.Dispose();
                CommandBuffer = null;
            }
        }

        #region set of variables
        /// <summary>
        /// Bytes of an incomplete reply kept between reads; null when nothing is pending.
        /// </summary>
        private MemoryStream CommandBuffer;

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
