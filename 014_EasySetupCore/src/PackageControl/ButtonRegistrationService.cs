/*
 * Registers a found device's buttons by running the BelvaRex.exe helper from the libs folder
 * beside the executing assembly, then maps the helper's outcome to a ButtonRegistationErrorCode.
 * Register builds a positional, space-separated command line through FormatArgument and
 * QuoteArgument, starts the process, waits up to RegistrationTimeoutMilliseconds and reads the
 * exit code. Every outcome is logged before it is returned, including a missing executable and a
 * caught exception.
 */
using EasySetup.Core.DeviceSearching;
using EasySetup.Core.Log;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace EasySetup.Core.PackageControl
{
    public class ButtonRegistrationService
    {
        /// <summary>
        /// This path is relative to the libs folder; the constructor prefixes it with the
        /// assembly's directory and libs.
        /// </summary>
        private static readonly string belvaRexFileName = Path.Combine("BelvaRex", "BelvaRex.exe");
        private const string registArg = "REGISTER";
        private const string unRegistArg = "UNREGISTER";

        /// <summary>
        /// 利用可能かどうか
        /// </summary>
        public bool IsAvaiable
        {
            get
            {
                // The disk is checked on every read, so adding or removing the executable after
                // construction changes the answer.
                return File.Exists(this.registerExePath);
            }
        }
        private string registerExePath;
        /// <summary>
        /// ExeProcessのタイムアウト時間(ms)
        /// </summary>
        public int RegistrationTimeoutMilliseconds { get; } = 60 * 1000;

        public ButtonRegistrationService()
        {
            this.registerExePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "libs", belvaRexFileName);
        }

        /// <summary>
        /// The parameterless constructor runs first, so the executable path is set before the
        /// default 60-second timeout is replaced.
        /// </summary>
        public ButtonRegistrationService(int registrationTimeoutMilliseconds) : this()
        {
            this.RegistrationTimeoutMilliseconds = registrationTimeoutMilliseconds;
        }

        /// <summary>
        /// デバイスのボタンリグレーション(登録)を実施する
        /// </summary>
        public ButtonRegistationErrorCode Register(FoundDeviceInfo deviceInfo)
        {
            // The result stays IsNotAvaiable when the executable is missing, and no process is
            // started.
            var result = ButtonRegistationErrorCode.IsNotAvaiable;
            if (this.IsAvaiable == true)
            {
                try
                {
                    string arg = FormatArgument(deviceInfo);
                    using (Process process = Process.Start(registerExePath, arg))
                    {
                        // WaitForExit returns after the timeout even if the process is still
                        // running, so HasExited decides which result applies.
                        process.WaitForExit(this.RegistrationTimeoutMilliseconds);
                        if (!process.HasExited)
                        {
                            result = ButtonRegistationErrorCode.ProcessTimeout;
                        }
                        else if (Enum.IsDefined(typeof(ButtonRegistationErrorCode), process.ExitCode))
                        {
                            // Exit codes with a defined enum member are cast directly; any other
                            // code becomes InvalidReturn.
                            result = (ButtonRegistationErrorCode)process.ExitCode;
                        }
                        else
                        {
                            result = ButtonRegistationErrorCode.InvalidReturn;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from building the arguments or starting the process end up here
                    // instead of reaching the caller.
                    result = ButtonRegistationErrorCode.FunctionError;
                    DebugLog.WriteLog("Failed to regist for Button Registration.", DebugLog.LogTypeCritical, e);
                }
            }
            DebugLog.WriteLog("ButtonRegistration Result : " + result.ToString(), DebugLog.LogTypeCritical);
            return result;
        }

        /// <param name="isRegist">true 登録</param>
        private string FormatArgument(FoundDeviceInfo deviceInfo, bool isRegist = true)
        {
            // Quoting gives a null or empty value the slot "", so the positional order of the
            // arguments never shifts.
            string modelName = QuoteArgument(deviceInfo.ModelNameWithoutVendorName);
            string serialNumber = QuoteArgument(deviceInfo.SerialNumber);
            // Network devices send "" for VendorID and ProductID; other connection types send the
            // numbers unquoted.
            string vendorID = (deviceInfo.ConnectionType != ConnectionTypes.Network) ? (deviceInfo.VendorID.ToString() ?? "\"\"") : "\"\"";
            string productID = (deviceInfo.ConnectionType != ConnectionTypes.Network) ? (deviceInfo.ProductID.ToString() ?? "\"\"") : "\"\"";
            string ip = QuoteArgument(deviceInfo.IpAddress);
            string isNetwork = (deviceInfo.ConnectionType == ConnectionTypes.Network) ? "TRUE" : "FALSE";
            // Register calls this without the flag, so its command line ends in REGISTER.
            string is_regist = (isRegist) ? registArg : unRegistArg;

            // Example: model A1, serial S 2, vendor 1234, product 56, no IP, non-network gives
            // "A1" "S 2" 1234 56 "" FALSE REGISTER.
            return modelName + " " + serialNumber + " " + vendorID + " " + productID + " " + ip + " " + isNetwork + " " + is_regist;
        }

        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }
            // Backslashes directly before a quote are doubled and the quote is escaped, so a\"b
            // becomes a\\\"b, which Windows argument parsing reads back as a\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote; C:\dir\
            // becomes "C:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
