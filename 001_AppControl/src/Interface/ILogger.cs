using System.Runtime.CompilerServices;

namespace AppControl.Interface
{
    /// <summary>
    /// logger interface
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Output the log.
        /// </summary>
        /// <param name="log">The string of the log.</param>
        void OutputLog(string log, [CallerMemberName] string callerName = "");

    }
}
