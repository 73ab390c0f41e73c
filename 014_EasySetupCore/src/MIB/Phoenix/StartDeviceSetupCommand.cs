/*
 * Starts a device's initial setup with two Phoenix posts: it first writes the current local time
 * to the device, then writes the start value to the initial installation OID. The second post is
 * sent only if the first reply has status "0" for the date key. A new client is opened and
 * disposed for each post, and an exception in either step is logged and returns false.
 */
using EasySetup.Core.Log;
using Norvirex.Phoenix;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EasySetup.Core.MIB.Phoenix
{
    public class StartDeviceSetupCommand
    {
        private readonly string OID_BR_SYNC_SYSTEM_DATE = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.6.0";
        private readonly string OID_BR_INITIAL_INSTALLATION_START = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.90.0";
        /// <summary>
        /// This is the value written to start initial setup, and it is the only value this command
        /// sends to that OID.
        /// </summary>
        private readonly int startWithDesktopValue = 2;

        public async Task<bool> StartDeviceSetupViaPhoenixAsync(string ipAddress)
        {
            var startDeviceSetupKey = this.OID_BR_INITIAL_INSTALLATION_START;
            var systemDateKey = this.OID_BR_SYNC_SYSTEM_DATE;
            try
            {
                using (var phoenixClient = new MIBviaPhoenix("Public", "0000"))
                {
                    DebugLog.WriteLog("=== date-time setting ===", DebugLog.LogTypeDebug);
                    phoenixClient.LoggerInjector(log => DebugLog.WriteLog(log, DebugLog.LogTypeDebug));

                    // DateTime.Now gives local time, which ConvertToDateTime packs into eight
                    // bytes that are sent as a sixteen-character hex string.
                    var request = new Request()
                    {
                        Items = new System.Collections.Generic.List<Mib>
                        {
                            new HexMib {Key = systemDateKey, value = PhoenixCommandUtils.ConvertByteToString(this.ConvertToDateTime(DateTime.Now))},
                        }
                    };
                    var result = await phoenixClient.PostMibAsync(ipAddress, request).ConfigureAwait(false);

                    var response_item = result.Items.FirstOrDefault(i => i.Key == systemDateKey);
                    var status = response_item?.Status;
                    // A failed or missing date reply stops here, so setup is never started on a
                    // device whose clock was not set.
                    if (status != "0")
                    {
                        return false;
                    }
                }

                using (var phoenixClient = new MIBviaPhoenix("Public", "0000"))
                {
                    DebugLog.WriteLog("=== initial setup start ===", DebugLog.LogTypeDebug);
                    phoenixClient.LoggerInjector(log => DebugLog.WriteLog(log, DebugLog.LogTypeDebug));

                    // Opens a fresh client for the start request, with the same default
                    // credentials and logging as the date step.
                    var request = new Request()
                    {
                        Items = new System.Collections.Generic.List<Mib>
                        {
                            new IntMib {Key = startDeviceSetupKey, value = Convert.ToInt32(this.startWithDesktopValue)},
                        }
                    };
                    var result = await phoenixClient.PostMibAsync(ipAddress, request).ConfigureAwait(false);

                    var response_item = result.Items.FirstOrDefault(i => i.Key == startDeviceSetupKey);
                    var status = response_item?.Status;
                    // Overall success depends only on this second reply, since the first one has
                    // already passed.
                    return status == "0";
                }
            }
            catch (Exception e)
            {
                DebugLog.WriteLog($"Exception within setup start: {e.ToString()}", DebugLog.LogTypeDebug);
                return false;
            }
        }

        /// <summary>
        /// Packs the date into eight bytes: the year as a high then a low byte, then month, day,
        /// hour, minute and second, and a trailing 0. For example, a time of 13:05:09 fills bytes 4
        /// to 6 with 0x0D, 0x05 and 0x09.
        /// </summary>
        private byte[] ConvertToDateTime(DateTime date)
        {
            return new byte[] { (byte)(date.Year >> 8), (byte)date.Year,
            (byte)date.Month, (byte)date.Day, (byte)date.Hour, (byte)date.Minute, (byte)date.Second, 0};
        }
    }
}
