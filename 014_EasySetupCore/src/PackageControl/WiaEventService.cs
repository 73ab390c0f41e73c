/*
 * Registers a scanner with the WIA event manager by running BrScanKeyEventMgr.exe from the libs
 * folder with /E and the switches for either a network or a USB device. Register starts the
 * process and waits up to RegistrationTimeoutMilliseconds, so a call blocks for at most that long.
 * The result is true only if the process started and exited in time.
 */
using EasySetup.Core.Log;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace EasySetup.Core.PackageControl
{
    public class WiaEventService
    {
        private const string BrScanKeyEventMgrFileName = "BrScanKeyEventMgr.exe";
        private const int DefaultRegistrationTimeoutMilliseconds = 60000;

        private string registerExePath;
        /// <summary>
        /// Checked on each registration, so the file can appear after construction.
        /// </summary>
        public bool IsAvaiable => File.Exists(registerExePath);

        public int RegistrationTimeoutMilliseconds { get; } = DefaultRegistrationTimeoutMilliseconds;

        public WiaEventService() : this(DefaultRegistrationTimeoutMilliseconds) { }
        public WiaEventService(int registrationTimeoutMilliseconds)
        {
            registerExePath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "libs", BrScanKeyEventMgrFileName);
            RegistrationTimeoutMilliseconds = registrationTimeoutMilliseconds;
        }
        public bool RegisterWithNetwork(string keyName, string nodeName, string ipAddress)
        {
            // Quotes are removed from each value so none can close its quoted switch early; a null
            // value becomes an empty string in the argument.
            var arguments = "/E "
                + $"/I=\"{StripQuotes(ipAddress)}\" "
                + $"/N=\"{StripQuotes(nodeName)}\" "
                + $"/A=\"{StripQuotes(keyName)}\"";
            return Register(arguments);
        }

        public bool RegisterWithUSB(string keyName, int vendorID, int productID)
        {
            // Negative IDs return false without running the tool; IDs are written in decimal.
            if (vendorID >= 0 && productID >= 0)
            {
                var arguments = "/E "
                    + $"/V=\"{vendorID}\" "
                    + $"/P=\"{productID}\" "
                    + $"/A=\"{StripQuotes(keyName)}\"";
                return Register(arguments);
            }
            return false;
        }

        private static string StripQuotes(string value)
        {
            return value?.Replace("\"", string.Empty);
        }

        private bool Register(string arguments)
        {
            if (IsAvaiable)
            {
                Process process = null;
                try
                {
                    process = Process.Start(registerExePath, arguments);
                    process.WaitForExit(RegistrationTimeoutMilliseconds);
                    // Reports only whether the process exited within the timeout, not its exit
                    // code; Close releases the handle without stopping a process that is still
                    // running.
                    return process.HasExited;
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLog("Failed to register WIA Driver.", DebugLog.LogTypeCritical, ex);
                }
                finally
                {
                    if (process != null)
                    {
                        process.Close();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Parses a hex string such as "1A" into 26 and returns -1 for null, empty or non-hex
        /// input.
        /// </summary>
        private static int ConvertHexToDec(string val)
        {
            try
            {
                return int.Parse(val, NumberStyles.HexNumber);
            }
            catch
            { }
            return -1;
        }
    }
}
