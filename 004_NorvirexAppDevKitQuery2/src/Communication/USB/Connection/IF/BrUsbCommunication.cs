using System;
using System.Threading.Tasks;

namespace Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF
{
    /// <summary>
    /// Open must return NoError before SendPjl or ReceiveData is used; IsOpened reports that state.
    /// </summary>
    public interface IBrUsbCommunication : IDisposable
    {
        /// <summary>
        /// To open a communication port.
        /// </summary>
        /// <returns>Communication result of a communication port opening</returns>
        BrCommunicationResult Open();

        bool IsOpened
        {
            get;
        }
        /// <summary>
        /// To close a communication port.
        /// </summary>
        void Close();

        /// <summary>
        /// Send PJL command
        /// </summary>
        /// <param name="pjl">PJL command</param>
        /// <returns>Communication result of PJL command sending</returns>
        BrCommunicationResult SendPjl(string pjl);
        /// <summary>
        /// Returns a result object rather than throwing, so callers check its outcome after each
        /// send.
        /// </summary>
        BrCommunicationReceiveResult ReceiveData();
    }

    public interface ICommunicationByPJL : IDisposable
    {
        TimeSpan CommunicationTimeout { get; }

        /// <summary>
        /// The token is nullable, so null means the query cannot be cancelled; CommunicationTimeout
        /// bounds the wait instead.
        /// </summary>
        System.Threading.Tasks.Task<BrCommunicationReceiveResult> QueryAsync(Command.PJLCommand.Common.PJLCommandBaseString pjlBaseString, System.Threading.CancellationToken? token = null);
    }




    /// <summary>
    /// Communication results
    /// </summary>
    public enum BrCommunicationResult : int
    {
        /// <summary>
        /// Positive codes and negative codes both mean failure; only zero is success, so test for
        /// NoError rather than for a sign.
        /// </summary>
        NoError = 0,
        ErrorExcludedByOtherCommunication = 1,
        Error_FailedCommunication = 2,
        ErrorExcludedByForcedClose = 3,
        ErrorOutOfResources = 4,
        ErrorInvalidParam = 5,
        OtherError = -1,
        ErrorClosedState = -2,
        ErrorTimeout = -3,
        Error_Qustion = -4,
    };
}
