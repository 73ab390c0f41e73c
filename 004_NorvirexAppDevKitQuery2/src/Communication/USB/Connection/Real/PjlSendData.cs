/*
 * Carries one PJL command between the code that sends it and the code waiting for its answer,
 * together with an optional cancellation token, a state and a result slot. The sender moves State
 * with SetState and finishes with NotifySuccess or NotifyCancel, which store the result and raise
 * a flag. The waiter calls QueryResultAsync, which polls that flag every 100 ms until it is set or
 * the timeout passes.
 */
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using System;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.Common;

namespace Norvirex.AppDevKit.Query2.Communication.USB.Connection.Real
{
    class PjlSendData
    {
        public enum Statement
        {
            Ready,
            Sended,
            Successed,
            Canceled_or_Error,
        }
        public PjlSendData(PJLCommandBaseString commandString, CancellationToken? token = null)
        {
            CommandString = commandString;
            CancellationToken = token;
        }

        public PJLCommandBaseString CommandString { get; }
        public CancellationToken? CancellationToken { get; }
        public Statement State { get; private set; }

        /// <summary>
        /// Example: with a 1-second timeout and no notification, the loop checks about ten times
        /// and then returns ErrorTimeout; a notification that arrives earlier is returned on the
        /// next check.
        /// </summary>
        public async Task<BrCommunicationReceiveResult> QueryResultAsync(TimeSpan timeout)
        {
            var startTime = DateTime.Now;
            while (DateTime.Now - startTime < timeout)
            {
                if (IsReceivedResult == true)
                {
                    return Result;
                }
                await Task.Delay(100).ConfigureAwait(false);
            }

            return new BrCommunicationReceiveResult(BrCommunicationResult.ErrorTimeout);
        }

        public void SetState(Statement state)
        {
            State = state;
        }

        public void NotifySuccess(BrCommunicationReceiveResult result)
        {
            NotifyResult(Statement.Successed, result);
        }

        /// <summary>
        /// Shorthand for a success that carries no received data, only the NoError code.
        /// </summary>
        public void NotifySuccess()
        {
            NotifySuccess(new BrCommunicationReceiveResult(BrCommunicationResult.NoError));
        }

        /// <summary>
        /// Cancellation and errors share the Canceled_or_Error state; only the given result code
        /// tells them apart.
        /// </summary>
        public void NotifyCancel(BrCommunicationResult result)
        {
            NotifyResult(Statement.Canceled_or_Error, new BrCommunicationReceiveResult(result));
        }

        private void NotifyResult(Statement state, BrCommunicationReceiveResult result)
        {
            SetState(state);
            // Result is assigned before the flag so that QueryResultAsync, which reads the flag
            // first, finds the result already stored.
            Result = result;
            IsReceivedResult = true;
        }

        private BrCommunicationReceiveResult Result { get; set; }

        private bool IsReceivedResult { get; set; }



    }
}
