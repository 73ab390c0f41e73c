/*
 * Sets a device's admin password by posting a single string MIB item through a Phoenix client. One
 * overload logs in with fixed default credentials, and the other logs in as admin with the current
 * password. Both report success only when the reply holds an item with the same key and a status
 * of "0"; any exception, a missing item or any other status gives false.
 */
using EasySetup.Core.Log;
using Norvirex.Phoenix;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EasySetup.Core.MIB.Phoenix
{
    public class SetAdminPasswordCommand
    {
        private readonly string OID_BR_ADMIN_PASSWORD_DUMMY = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.2.1.0";

        public async Task<bool> SetAdminPasswordViaPhoenixAsync(string ipAddress, string new_password)
        {
            var setPasswordKey = OID_BR_ADMIN_PASSWORD_DUMMY;

            try
            {
                // The client is disposed when the block exits, whether by return or by exception.
                using (var phoenixClient = new MIBviaPhoenix("Public", "0000"))
                {
                    DebugLog.WriteLog("=== password set ===", DebugLog.LogTypeDebug);
                    // Routes the client's own log lines into the debug log for this request.
                    phoenixClient.LoggerInjector(log => DebugLog.WriteLog(log, DebugLog.LogTypeDebug));

                    var request = new Request()
                    {
                        Items = new System.Collections.Generic.List<Mib>
                        {
                            new StringMib {Key = setPasswordKey, value = new_password},
                        }
                    };
                    var result = await phoenixClient.PostMibAsync(ipAddress, request).ConfigureAwait(false);


                    // If the reply has no item for this key, status stays null, which is unequal
                    // to "0", so the method returns false.
                    var response_item = result.Items.FirstOrDefault(i => i.Key == setPasswordKey);
                    var status = response_item?.Status;
                    return status == "0";
                }
            }
            catch (Exception e)
            {
                // The exception is logged with its full text and turned into false, so callers
                // only ever see a bool.
                DebugLog.WriteLog($"Exception within password set: {e.ToString()}", DebugLog.LogTypeDebug);
                return false;
            }
        }


        /// <summary>
        /// Sends the same request as the two-argument overload, but authenticated with
        /// current_password and without logging. Exceptions are swallowed and give false.
        /// </summary>
        public async Task<bool> SetAdminPasswordViaPhoenixAsync(string ipAddress, string new_password, string current_password)
        {
            var setAdminPasswordKey = OID_BR_ADMIN_PASSWORD_DUMMY;

            try
            {
                using (var phoenixClient = new MIBviaPhoenix("admin", current_password))
                {
                    var request = new Request()
                    {
                        Items = new System.Collections.Generic.List<Mib>
                        {
                            new StringMib {Key = setAdminPasswordKey, value = new_password},
                        }
                    };
                    var result = await phoenixClient.PostMibAsync(ipAddress, request).ConfigureAwait(false);

                    var response_item = result.Items.FirstOrDefault(i => i.Key == setAdminPasswordKey);
                    var status = response_item?.Status;
                    return status == "0";
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
