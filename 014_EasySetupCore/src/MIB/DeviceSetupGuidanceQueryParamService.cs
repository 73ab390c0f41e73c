/*
 * Queries a device for the capabilities that shape setup guidance: panel type, fax, cordless
 * phone, cartridge shake and scan support. Each value has a network reader using SNMP by IP
 * address and a USB reader sending the same OID through an HTTP-to-USB bridge URL. The two public
 * entry points call the five readers one after another and pack the results into a
 * DeviceSetupGuideCapability. Each reader turns a missing OID, a failed request or an unknown
 * value into a default (Undefined, NO or false) and logs it instead of throwing, so a device that
 * answers only partly still yields a full capability object.
 */
using EasySetup.Core.Log;
using MIBCommunication.Lib;
using System;
using System.Threading.Tasks;

namespace EasySetup.Core.MIB
{
    public class DeviceSetupGuidanceQueryParamService
    {
        private static readonly string OID_BR_CORDLESSPHONE_SUPPORTED = "1.3.6.1.4.1.2435.2.3.9.2.101.2.1.5.0";
        private static readonly string OID_BR_INSTALL_PANEL_TYPE = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.99.0";
        private static readonly string OID_BR_FAX_SUPPORTED = "1.3.6.1.4.1.2435.2.3.9.2.101.2.1.1.0";
        private static readonly string OID_BR_CTG_SHAKE = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.102.0";
        private static readonly string OID_BR_SCAN_SUPPORTED = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.1.2.69.1.30.0";

        /// <summary>
        /// These are the panel type codes returned by the install-panel OID, and
        /// ParseInstallPanelTypeFromMib maps them to InstallPanelType.
        /// </summary>
        private static readonly int VALUE_UNKNOWN = 0;
        private static readonly int VALUE_LED = 1;
        private static readonly int VALUE_1_LINE = 2;
        private static readonly int VALUE_1_8_CUR = 3;
        private static readonly int VALUE_2_7_TP = 4;
        private static readonly int VALUE_3_5_TP = 5;
        private static readonly int VALUE_4_3_TP = 6;
        /// <summary>
        /// Fax and cordless phone count as supported only when their OID returns exactly this
        /// value.
        /// </summary>
        private static readonly int VALUE_PROTOCOL_SUPPORTED = 1;
        private static readonly int VALUE_SCAN_SUPPORTED = 0;
        /// <summary>
        /// Cartridge shake codes, which ParseCTGSharTypeFromMib maps from 0 to 3 onto CTGShakeType.
        /// </summary>
        private static readonly int VALUE_BR_CTG_SHAKE_NO = 0;
        private static readonly int VALUE_BR_CTG_SHAKE_BK = 1;
        private static readonly int VALUE_BR_CTG_SHAKE_CL = 2;
        private static readonly int VALUE_BR_CTG_SHAKE_ALL = 3;

        /// <summary>
        /// Five synchronous requests run in turn, because arguments are evaluated left to right:
        /// panel, fax, cordless phone, shake, scan. The argument order must match the constructor's
        /// parameters.
        /// </summary>
        public static DeviceSetupGuideCapability GetDeviceSetupGuideCapabilityWithNetwork(string ipAdress)
        {
            return new DeviceSetupGuideCapability(GetInstallPanelTypeWithNetwork(ipAdress), GetFaxSupportedWithNetwork(ipAdress), GetCordressPhoneSupportedWithNetwork(ipAdress), GetCTGShakeTypeWithNetwork(ipAdress), GetScanSupportedWithNetwork(ipAdress));
        }

        public static async Task<DeviceSetupGuideCapability> GetDeviceSetupGuideCapabilityWithUSB(string bridgeUrl)
        {
            // Each request is awaited before the next one starts, so the five bridge calls run one
            // at a time rather than in parallel.
            return new DeviceSetupGuideCapability(await GetInstallPanelTypeWithUSB(bridgeUrl), await GetFaxSupportedWithUSB(bridgeUrl), await GetCordressPhoneSupportedWithUSB(bridgeUrl), await GetCTGShakeTypeWithUSB(bridgeUrl), await GetScanSupportedWithUSB(bridgeUrl));
        }

        /* ===================== For DeviceSetupGuide ===================== */

        private static InstallPanelType GetInstallPanelTypeWithNetwork(string ipAddress)
        {
            // NoSuchName is checked before the general failure test, so a device lacking the OID
            // is logged at debug level while other failures are logged as critical.
            var result = MIBConnectionService.GetRequestInt(ipAddress, OID_BR_INSTALL_PANEL_TYPE, 1000, 3);
            if (result.State == Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.NoSuchName)
            {
                DebugLog.WriteLog("NoSuchName (GetInstallPanelTypeWithNetwork).", DebugLog.LogTypeDebug);
                return InstallPanelType.Undefined;
            }
            if (result.State != Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.Success)
            {
                DebugLog.WriteLog("ConnectionFailed (GetInstallPanelTypeWithNetwork).", DebugLog.LogTypeCritical);
                return InstallPanelType.Undefined;
            }
            return ParseInstallPanelTypeFromMib(result.Value);
        }

        private static bool GetScanSupportedWithNetwork(string ipAddress)
        {
            // Follows the same pattern as the other network readers, against the scan OID.
            var result = MIBConnectionService.GetRequestInt(ipAddress, OID_BR_SCAN_SUPPORTED, 1000, 3);
            if (result.State == Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.NoSuchName)
            {
                DebugLog.WriteLog("NoSuchName (GetFaxSupportedWithNetwork).", DebugLog.LogTypeDebug);
                return false;
            }
            if (result.State != Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.Success)
            {
                DebugLog.WriteLog("ConnectionFailed (GetFaxSupportedWithNetwork).", DebugLog.LogTypeCritical);
                return false;
            }
            // Any value of zero or more counts as supported, and only a negative value yields
            // false.
            if (result.Value >= VALUE_SCAN_SUPPORTED)
            {
                return true;
            }
            return false;
        }

        private static async Task<bool> GetScanSupportedWithUSB(string bridgeUrl)
        {
            var result = await MIBviaHttpToUsbService.GetRequestIntAsync(bridgeUrl, OID_BR_SCAN_SUPPORTED).ConfigureAwait(false);
            // The USB path checks only the HTTP status, and any status other than OK gives false.
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                DebugLog.WriteLog("ConnectionFailed (GetFaxSupportedWithUSB).", DebugLog.LogTypeCritical);
                return false;
            }
            if (result.Value >= VALUE_SCAN_SUPPORTED)
            {
                return true;
            }
            return false;
        }

        private static async Task<InstallPanelType> GetInstallPanelTypeWithUSB(string bridgeUrl)
        {
            var result = await MIBviaHttpToUsbService.GetRequestIntAsync(bridgeUrl, OID_BR_INSTALL_PANEL_TYPE).ConfigureAwait(false);
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                DebugLog.WriteLog("ConnectionFailed (GetInstallPanelTypeWithUSB).", DebugLog.LogTypeCritical);
                return InstallPanelType.Undefined;
            }
            var type = ParseInstallPanelTypeFromMib(result.Value);
            // The bridge result has no NoSuchName state, so an Undefined parse result, whether
            // from code 0 or from an unlisted code, is what gets logged here as NoSuchName.
            if (type == InstallPanelType.Undefined)
            {
                DebugLog.WriteLog("NoSuchName (GetInstallPanelTypeWithUSB).", DebugLog.LogTypeDebug);
            }
            return type;
        }

        /// <summary>
        /// Maps the panel code to its type: 1 is Led, 2 is Line_1, 3 is Cursol_1_8, and 4 to 6 are
        /// the touch panel sizes. Code 0 and any other code, such as 7 or -1, give Undefined.
        /// </summary>
        private static InstallPanelType ParseInstallPanelTypeFromMib(int value)
        {
            if (value == VALUE_UNKNOWN)
            {
                return InstallPanelType.Undefined;
            }
            if (value == VALUE_1_8_CUR)
            {
                return InstallPanelType.Cursol_1_8;
            }
            if (value == VALUE_1_LINE)
            {
                return InstallPanelType.Line_1;
            }
            if (value == VALUE_LED)
            {
                return InstallPanelType.Led;
            }
            if (value == VALUE_2_7_TP)
            {
                return InstallPanelType.TP_2_7;
            }
            if (value == VALUE_3_5_TP)
            {
                return InstallPanelType.TP_3_5;
            }
            if (value == VALUE_4_3_TP)
            {
                return InstallPanelType.TP_4_3;
            }
            return InstallPanelType.Undefined;
        }

        private static CTGShakeType GetCTGShakeTypeWithNetwork(string ipAddress)
        {
            var result = MIBConnectionService.GetRequestInt(ipAddress, OID_BR_CTG_SHAKE, 1000, 3);
            if (result.State == Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.NoSuchName)
            {
                // A missing shake OID is logged only at trace level, lower than the debug level
                // the other readers use.
                DebugLog.WriteLog("NoSuchName (GetCTGShakeTypeWithNetwork).", DebugLog.LogTypeTrace);
                return CTGShakeType.NO;
            }
            if (result.State != Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.Success)
            {
                DebugLog.WriteLog("ConnectionFailed (GetCTGShakeTypeWithNetwork).", DebugLog.LogTypeCritical);
                return CTGShakeType.NO;
            }
            return ParseCTGSharTypeFromMib(result.Value);
        }

        private static async Task<CTGShakeType> GetCTGShakeTypeWithUSB(string bridgeUrl)
        {
            var result = await MIBviaHttpToUsbService.GetRequestIntAsync(bridgeUrl, OID_BR_CTG_SHAKE).ConfigureAwait(false);
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                DebugLog.WriteLog("ConnectionFailed (GetCTGShakeTypeWithUSB).", DebugLog.LogTypeCritical);
                return CTGShakeType.NO;
            }
            var type = ParseCTGSharTypeFromMib(result.Value);
            // As with the panel type, a NO result is logged as NoSuchName, although NO also covers
            // a device that reports 0.
            if (type == CTGShakeType.NO)
            {
                DebugLog.WriteLog("NoSuchName (GetCTGShakeTypeWithUSB).", DebugLog.LogTypeDebug);
            }
            return type;
        }

        /// <summary>
        /// Values outside 0 to 3 fall back to NO, the same result as a device that reports no
        /// shake.
        /// </summary>
        private static CTGShakeType ParseCTGSharTypeFromMib(int value)
        {
            if (value == VALUE_BR_CTG_SHAKE_NO)
            {
                return CTGShakeType.NO;
            }
            else if (value == VALUE_BR_CTG_SHAKE_BK)
            {
                return CTGShakeType.BK;
            }
            else if (value == VALUE_BR_CTG_SHAKE_CL)
            {
                return CTGShakeType.CL;
            }
            else if (value == VALUE_BR_CTG_SHAKE_ALL)
            {
                return CTGShakeType.ALL;
            }
            else
            {
                return CTGShakeType.NO;
            }
        }

        private static bool GetFaxSupportedWithNetwork(string ipAddress)
        {
            var result = MIBConnectionService.GetRequestInt(ipAddress, OID_BR_FAX_SUPPORTED, 1000, 3);
            if (result.State == Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.NoSuchName)
            {
                DebugLog.WriteLog("NoSuchName (GetFaxSupportedWithNetwork).", DebugLog.LogTypeDebug);
                return false;
            }
            if (result.State != Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.Success)
            {
                DebugLog.WriteLog("ConnectionFailed (GetFaxSupportedWithNetwork).", DebugLog.LogTypeCritical);
                return false;
            }
            // Only exactly 1 means supported, and 0, 2 or any other value gives false.
            if (result.Value == VALUE_PROTOCOL_SUPPORTED)
            {
                return true;
            }
            return false;
        }

        private static async Task<bool> GetFaxSupportedWithUSB(string bridgeUrl)
        {
            var result = await MIBviaHttpToUsbService.GetRequestIntAsync(bridgeUrl, OID_BR_FAX_SUPPORTED).ConfigureAwait(false);
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                DebugLog.WriteLog("ConnectionFailed (GetFaxSupportedWithUSB).", DebugLog.LogTypeCritical);
                return false;
            }
            if (result.Value == VALUE_PROTOCOL_SUPPORTED)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Has the same shape as the fax reader, against the cordless phone OID.
        /// </summary>
        private static bool GetCordressPhoneSupportedWithNetwork(string ipAddress)
        {
            var result = MIBConnectionService.GetRequestInt(ipAddress, OID_BR_CORDLESSPHONE_SUPPORTED, 1000, 3);
            if (result.State == Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.NoSuchName)
            {
                DebugLog.WriteLog("NoSuchName (GetCordressPhoneSupportedWithNetwork).", DebugLog.LogTypeDebug);
                return false;
            }
            if (result.State != Norvirex.Common.DeviceControl.BrSnmpResult.SnmpState.Success)
            {
                DebugLog.WriteLog("ConnectionFailed (GetCordressPhoneSupportedWithNetwork).", DebugLog.LogTypeCritical);
                return false;
            }
            if (result.Value == VALUE_PROTOCOL_SUPPORTED)
            {
                return true;
            }
            return false;
        }

        private static async Task<bool> GetCordressPhoneSupportedWithUSB(string bridgeUrl)
        {
            var result = await MIBviaHttpToUsbService.GetRequestIntAsync(bridgeUrl, OID_BR_CORDLESSPHONE_SUPPORTED).ConfigureAwait(false);
            if (result.StatusCode != System.Net.HttpStatusCode.OK)
            {
                DebugLog.WriteLog("ConnectionFailed (GetCordressPhoneSupportedWithUSB).", DebugLog.LogTypeCritical);
                return false;
            }
            if (result.Value == VALUE_PROTOCOL_SUPPORTED)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A plain result holder: the parameterless constructor leaves every flag false and both enums
    /// at their default values.
    /// </summary>
    public class DeviceSetupGuideCapability
    {
        public bool IsFaxSupported { get; set; }
        public bool IsCordlessPhoneSupported { get; set; }
        public bool IsScanSupported { get; set; }
        public InstallPanelType InstallPanelType { get; set; }
        public CTGShakeType CTGShakeType { get; set; }

        public DeviceSetupGuideCapability()
        {
        }

        /// <summary>
        /// The parameter order differs from the property order, and both entry points pass their
        /// arguments in this parameter order.
        /// </summary>
        public DeviceSetupGuideCapability(InstallPanelType installPanelType, bool faxSupported, bool cordlessPhoneSupported, CTGShakeType ctgShakeType, bool scanSupported)
        {
            IsCordlessPhoneSupported = cordlessPhoneSupported;
            IsFaxSupported = faxSupported;
            this.InstallPanelType = installPanelType;
            this.CTGShakeType = ctgShakeType;
            this.IsScanSupported = scanSupported;
        }
    }
}
