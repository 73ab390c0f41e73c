/*
 * Appends timestamped lines, each tagged with the caller's name, to a debug log file, but only
 * when a fixed debug directory already exists. OutputLog serializes callers on the logger
 * instance, and DebugOut opens the file, appends one line and closes it for every message.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using AppControl.Interface;

namespace WorkflowServiceRegistManager
{
    class Logger : ILogger
    {
        /// <summary>
        /// The compiler fills callerName with the calling member's name, and it is passed on
        /// explicitly so that DebugOut does not record its own name instead.
        /// </summary>
        public void OutputLog(string log, [CallerMemberName] string callerName = "")
        {
            lock (this)
            {
                DebugOut(log, callerName);
            }
        }

        private static void DebugOut(string data, [CallerMemberName] string callerName = "")
        {
            DirectoryInfo outputDir;

            FileInfo outputFile;
            outputDir = new DirectoryInfo(@"C:\DebugWorkflowServiceRegistManager");
            // The directory is never created here, so logging is turned on by creating it by hand,
            // and without it every call quietly does nothing.
            if (!outputDir.Exists)
            {
                return;
            }
            outputFile = new FileInfo(Path.Combine(outputDir.FullName, "DebugWorkflowServiceRegistManager.log"));

            using (FileStream fs = outputFile.Open(FileMode.Append, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(fs))
            {
                // Each line reads "[timestamp] : message (caller)", and the invariant culture
                // keeps the timestamp layout the same whatever the machine's regional settings
                // are.
                DateTime date = DateTime.Now;
                StringBuilder builder = new StringBuilder();
                builder.Append("[");
                builder.Append(date.ToString(CultureInfo.InvariantCulture));
                builder.Append("] : ");
                builder.Append(data);
                builder.Append(" (");
                builder.Append(callerName);
                builder.Append(")");
                writer.WriteLine(builder.ToString());
                writer.Flush();
            }
        }
    }
}
