/*
 * Turns two device status OIDs into a DeviceInitialSetupState, each readable over SNMP by IP
 * address or through an HTTP-to-USB bridge. The completed check reads the overall setup status,
 * and the started check reads the setup app's start state. Both share one result enum, with
 * Completed and NotCompleted reused to mean started and not started. The transports treat
 * unexpected values differently: the network path reports ConnectionFailed and the USB path
 * NotSupported.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Norvirex.Common.DeviceControl;
using MIBCommunication.Lib;

namespace EasySetup.Core.MIB
{
    public class DeviceInitialSetupStateService
    {
        // 初期設定ToDoの最新値（初期設定処理中や完了直後にこの値を参照)
        private static readonly string OID_BR_INITIAL_INSTALLATION_EXECSTATUS_ALL = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.98.0";
        // 初期設定アプリの起動状態
        private static readonly string OID_BR_INITIAL_INSTALLATION_START = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.90.0";
        /// <summary>
        /// Start-state codes: 0 means not started, and 1, 2 and 3 each mean started; the checks
        /// treat all three started codes alike.
        /// </summary>
        private static readonly int notStartedValue = 0;
        private static readonly int startWithMobileValue = 1;
        private static readonly int startWithDesktopValue = 2;
        private static readonly int startWithStandAloneValue = 3;
        // 初期設定アプリから初期設定の全項目ができていること
        private static readonly int setupCompletedValue = 1;
        /// <summary>
        /// A status value other than 0 or 1 falls to each method's own fallback result.
        /// </summary>
        private static readonly int setupNotCompletedValue = 0;

        /// <summary>
        /// ErrResponse maps to NotSupported and every other non-OK state to ConnectionFailed; these
        /// two checks must stay in this order, or every error response would be reported as
        /// ConnectionFailed.
        /// </summary>
        public static DeviceInitialSetupState IsDeviceSetupCompletedWithNetwork(string ipAddress)
        {
            var resultFromDevice = MIBConnectionService.GetRequestInt(ipAddress, OID_BR_INITIAL_INSTALLATION_EXECSTATUS_ALL);

            if (resultFromDevice.State == BrSnmpResult.SnmpState.ErrResponse)
            {
                return DeviceInitialSetupState.NotSupported;
            }

            if (resultFromDevice.State != BrSnmpResult.SnmpState.OK)
            {
                return DeviceInitialSetupState.ConnectionFailed;
            }

            if (resultFromDevice.Value == setupCompletedValue)
            {
                return DeviceInitialSetupState.Completed;
            }

            if (resultFromDevice.Value == setupNotCompletedValue)
            {
                return DeviceInitialSetupState.NotCompleted;
            }

            // A read that succeeds with a value such as 2 still yields ConnectionFailed here.
            return DeviceInitialSetupState.ConnectionFailed;
        }

        /// <summary>
        /// Only the HTTP status is checked for failure: any non-200 status gives ConnectionFailed,
        /// and a 200 reply whose value is neither 0 nor 1 gives NotSupported.
        /// </summary>
        public static async Task<DeviceInitialSetupState> IsDeviceSetupCompletedWithUSB(string bridgeUrl)
        {
            var resultFromDevice = await MIBviaHttpToUsbService.GetRequestIntAsync(bridgeUrl, OID_BR_INITIAL_INSTALLATION_EXECSTATUS_ALL).ConfigureAwait(false);

            if (resultFromDevice.StatusCode != HttpStatusCode.OK)
            {
                return DeviceInitialSetupState.ConnectionFailed;
            }
            if (resultFromDevice.Value == setupCompletedValue)
            {
                return DeviceInitialSetupState.Completed;
            }
            if (resultFromDevice.Value == setupNotCompletedValue)
            {
                return DeviceInitialSetupState.NotCompleted;
            }

            return DeviceInitialSetupState.NotSupported;
        }

        /// <summary>
        /// Example: a value of 2 returns Completed, 0 returns NotCompleted, and 5 returns
        /// ConnectionFailed.
        /// </summary>
        public static DeviceInitialSetupState IsDeviceSetupStartedWithNetwork(string ipAddress)
        {
            var resultFromDevice = MIBConnectionService.GetRequestInt(ipAddress, OID_BR_INITIAL_INSTALLATION_START);

            if (resultFromDevice.State == BrSnmpResult.SnmpState.ErrResponse)
            {
                return DeviceInitialSetupState.NotSupported;
            }

            if (resultFromDevice.State != BrSnmpResult.SnmpState.OK)
            {
                return DeviceInitialSetupState.ConnectionFailed;
            }

            if (resultFromDevice.Value == startWithMobileValue ||
                resultFromDevice.Value == startWithDesktopValue ||
                resultFromDevice.Value == startWithStandAloneValue)
            {
                return DeviceInitialSetupState.Completed;
            }

            if (resultFromDevice.Value == notStartedValue)
            {
                return DeviceInitialSetupState.NotCompleted;
            }

            // Unlike the USB variant, an unlisted value on the network path counts as
            // ConnectionFailed rather than NotSupported.
            return DeviceInitialSetupState.ConnectionFailed;
        }

        /// <summary>
        /// Uses the same value mapping as the network variant, except that a non-200 HTTP status
        /// gives ConnectionFailed and an unlisted value gives NotSupported.
        /// </summary>
        public static async Task<DeviceInitialSetupState> IsDeviceSetupStartedWithUSB(string bridgeUrl)
        {
            var resultFromDevice = await MIBviaHttpToUsbService.GetRequestIntAsync(bridgeUrl, OID_BR_INITIAL_INSTALLATION_START).ConfigureAwait(false);

            if (resultFromDevice.StatusCode != HttpStatusCode.OK)
            {
                return DeviceInitialSetupState.ConnectionFailed;
            }
            if (resultFromDevice.Value == startWithMobileValue ||
                resultFromDevice.Value == startWithDesktopValue ||
                resultFromDevice.Value == startWithStandAloneValue)
            {
                return DeviceInitialSetupState.Completed;
            }

            if (resultFromDevice.Value == notStartedValue)
            {
                return DeviceInitialSetupState.NotCompleted;
            }

            return DeviceInitialSetupState.NotSupported;
        }
    }
}
