/*
 * Reads one integer over SNMP from a device at a given IP address and maps it to an
 * AuthorizationPatternType. Any non-OK result, a zero, or a value outside 1 to 6 yields Undefined,
 * so a caller cannot tell a failed read from an unknown panel type.
 */
using Norvirex.Common.DeviceControl;
using MIBCommunication.Lib;

namespace EasySetup.Core.MIB
{
    internal class DeviceAuthPatternService
    {
        // OID for BR-zaldeno user defined panel type
        private static readonly string OID_BR_ZALDENO_AUTH_PANELTYPE = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.101.0";
        /// <summary>
        /// Device codes compared one by one in GetDeviceAuthPatternWithNetwork; each of 1 to 6 maps
        /// to its own pattern, and 0 maps to Undefined.
        /// </summary>
        private static readonly int VALUE_UNKNOWN    = 0;
        private static readonly int VALUE_TP         = 1;
        private static readonly int VALUE_1_8_CUR    = 2;
        private static readonly int VALUE_1_LINE     = 3;
        private static readonly int VALUE_LED_MONOCOLORBUTTON = 4;
        private static readonly int VALUE_LED_COLORBUTTON = 5;
        private static readonly int VALUE_LED_WIFIBUTTON = 6;

        /// <summary>
        /// Runs synchronously and blocks on the SNMP request. Example: a read of 4 returns
        /// Led_color_mono, while a read of 7 passes every check and reaches the final Undefined.
        /// </summary>
        public static AuthorizationPatternType GetDeviceAuthPatternWithNetwork(string ipAddress)
        {
            var result = MIBConnectionService.GetRequestInt(ipAddress, OID_BR_ZALDENO_AUTH_PANELTYPE);

            // An error response and every other non-OK state both return Undefined, so these two
            // checks give the same outcome.
            if(result.State == BrSnmpResult.SnmpState.ErrResponse)
            {
                return AuthorizationPatternType.Undefined;
            }

            if(result.State != BrSnmpResult.SnmpState.OK)
            {
                return AuthorizationPatternType.Undefined;
            }

            var value = result.Value;

            if(value == VALUE_UNKNOWN)
            {
                return AuthorizationPatternType.Undefined;
            }

            if(value == VALUE_TP)
            {
                return AuthorizationPatternType.TP;
            }

            if(value == VALUE_1_8_CUR)
            {
                return AuthorizationPatternType.Cursol_1_8;
            }

            if(value == VALUE_1_LINE)
            {
                return AuthorizationPatternType.Line_1;
            }

            if(value == VALUE_LED_MONOCOLORBUTTON)
            {
                return AuthorizationPatternType.Led_color_mono;
            }

            if(value == VALUE_LED_COLORBUTTON)
            {
                return AuthorizationPatternType.Led_color_only;
            }

            if(value == VALUE_LED_WIFIBUTTON)
            {
                return AuthorizationPatternType.Led_wifi_only;
            }

            return AuthorizationPatternType.Undefined;
        }
    }
}
