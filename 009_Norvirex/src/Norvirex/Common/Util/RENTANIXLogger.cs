/*
 * Formats one trace line per call as level, event and message, followed by the arguments in
 * brackets. For example, Write(Debug, Info, "open", 3, null) gives "Debug Info: open [3, null]".
 * No level is filtered out.
 */
using System.Diagnostics;
using System.Linq;

namespace Norvirex.Common.Util
{
    /// <summary>
    /// The library's trace log: one line per call, written to System.Diagnostics.Trace.
    /// </summary>
    public static class RENTANIXLogger
    {
        public enum LogLevel
        {
            MethodTrace,
            Debug,
            Error,
        }

        public enum LogEvent
        {
            None,
            Start,
            Create,
            Info,
            Error,
        }

        public static void Write(LogLevel level, LogEvent logEvent, string message, params object[] args)
        {
            var details = args == null || args.Length == 0 ? "" : " [" + string.Join(", ", args.Select(a => a?.ToString() ?? "null")) + "]";
            Trace.WriteLine($"{level} {logEvent}: {message}{details}");
        }
    }
}
