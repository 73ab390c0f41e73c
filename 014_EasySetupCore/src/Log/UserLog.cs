/*
 * Builds flat string-to-string dictionaries for setup, device, software, service-setup and error
 * events, and passes each one to the platform logging library through WriteLog. WriteLog adds the
 * fixed terminal model and app name entries to every dictionary. Initialize registers that library
 * type and configures it with rotation limits, app identity, version, server URL, log directory,
 * system proxy and upload permission. The Resolve calls in WriteLog and ForceUpload look up this
 * registration. The service writers share the same event-ID, device-name and serial-number keys,
 * so their entries can be matched through service.event.id. ConvertIntToChar turns small enum
 * values into the single characters used by the fixed-position log strings.
 */
using System.Linq;

namespace EasySetup.Core.Log
{
    public class UserLog
    {
        /// <summary>
        /// These five constants are used only in Initialize, where they go to the library's
        /// Initialize call together with the product version and server URL.
        /// </summary>
        private static readonly int BFIRST_ROTATE_LINES = 1000;
        private static readonly int BFIRST_REMAINING_HOURS = 24;
        private static readonly string BFIRST_APP_ID = "ESWin";
        private static readonly string BFIRST_APP_NAME = "EasySetup Windows";
        private static readonly string BFIRST_LOG_VERSION = "1.00";

        public static async System.Threading.Tasks.Task WriteLog(System.Collections.Generic.Dictionary<string, string> log)
        {
            // Fixed Value
            log.Add("common.terminal.modelName", "Windows");
            // These keys are added to the caller's dictionary itself. Dictionary.Add throws
            // ArgumentException if the caller has already put in either fixed key.
            log.Add("common.appName", BFIRST_APP_NAME);
            await BfLogger.BDI.Resolve<BfLogger.IBfPlatformLib>()?.WriteLog(log);
        }

        /// <summary>
        /// DeviceName is the first entry of the product's device list, or null when that list is
        /// empty.
        /// </summary>
        public static async System.Threading.Tasks.Task WriteModelInformation(EasySetup.Core.CooperationSystem.Product product)
        {
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "BSWDisplayName", product.Name },
                { "BSWProductCode", product.Code },
                { "DeviceName", product.DeviceList.FirstOrDefault() },
            };
            await UserLog.WriteLog(log);
        }

        private static readonly string LOG_KEY_DEVICE_NAME = "device.name";
        private static readonly string LOG_KEY_DEVICE_DISPLAYNAME = "device.display.name";
        private static readonly string LOG_KEY_DEVICE_SERIALNO = "device.serialno";

        public static async System.Threading.Tasks.Task WriteDeviceInformation(DeviceSearching.FoundDeviceInfo deviceInfo)
        {
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>();
            // ConnectionType is written as the enum name. The IP, node name and MAC entries follow
            // only for network connections, so a USB record has only the type, serial number and
            // location flag.
            log.Add("ConnectionType", deviceInfo.ConnectionType.ToString());
            if (deviceInfo.ConnectionType == DeviceSearching.ConnectionTypes.Network)
            {
                log.Add("IPAddress", deviceInfo.IpAddress);
                log.Add("NodeName", deviceInfo.NodeName);
                log.Add("MACAddress", deviceInfo.MACAddress);
            }
            log.Add("SerialNumber", deviceInfo.SerialNumber);
            // Only whether a location is set is logged, as bool.ToString() text ("True" or
            // "False"), never the location itself.
            log.Add("HasLocationName", (!string.IsNullOrEmpty(deviceInfo.Location)).ToString());
            await UserLog.WriteLog(log);
        }

        public static async System.Threading.Tasks.Task WriteSoftwareInformation(InstallType installType, PackageControl.PackageControlContainer packageControlContainer)
        {
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>();
            log.Add("InstallType", installType.ToString());
            // Each package adds one entry keyed by its SoftwareID text. Two packages with the same
            // SoftwareID text, or one whose text equals "InstallType", make Add throw.
            foreach (System.Collections.Generic.KeyValuePair<EasySetup.Core.PackageControl.PackageControlBaseService, bool> kvp in packageControlContainer.PackageControlTable)
            {
                log.Add(kvp.Key.SoftwareID.ToString(), kvp.Value == true ? "Checked" : "Unchecked");
            }
            await UserLog.WriteLog(log);
        }

        private static readonly string LOG_KEY_SERVICE_EVENTID = "service.event.id";

        /// <summary>
        /// ServiceSetupLogInformation.WriteServiceLog calls this with its two encoded strings, for
        /// example a 20-character operation string starting with '1' and an 8-character condition
        /// string. deviceInfo is dereferenced, so it must not be null.
        /// </summary>
        public static async System.Threading.Tasks.Task WriteServiceSetupLog(string serviceOperationLog, string serviceConditionLog, string eventID, EasySetup.Core.DeviceSearching.FoundDeviceInfo deviceInfo)
        {
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "service.operation", serviceOperationLog },
                { "service.condition", serviceConditionLog },
                { LOG_KEY_SERVICE_EVENTID, eventID },
                { LOG_KEY_DEVICE_NAME, deviceInfo.ModelNameWithoutVendorName },
                { LOG_KEY_DEVICE_SERIALNO, deviceInfo.SerialNumber },
            };
            await UserLog.WriteLog(log);
        }

        internal static async System.Threading.Tasks.Task WriteBplusServiceSetupLog(string serviceFunnelLog, string servicetimeLog, string serviceStatus, string loadTime, string serviceinfo, string eventID, EasySetup.Core.DeviceSearching.FoundDeviceInfo deviceInfo, string modelName)
        {
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "setup.service.funnel", serviceFunnelLog },
                { "setup.service.time", servicetimeLog },
            };

            // Status and load time are added only when non-empty, so the key set of this record
            // changes from call to call. The info and event ID are always added, even when null.
            if (!string.IsNullOrEmpty(serviceStatus))
            {
                log.Add("app.status.service", serviceStatus);
            }

            if (!string.IsNullOrEmpty(loadTime))
            {
                log.Add("setup.service.load_time", loadTime);
            }

            log.Add("setup.service.info", serviceinfo);
            log.Add(LOG_KEY_SERVICE_EVENTID, eventID);

            if (!string.IsNullOrEmpty(modelName))
            {
                log.Add(LOG_KEY_DEVICE_DISPLAYNAME, modelName);
            }

            // The device name is skipped when empty, but the serial number after it is always
            // written.
            if (!string.IsNullOrEmpty(deviceInfo.ModelNameWithoutVendorName))
            {
                log.Add(LOG_KEY_DEVICE_NAME, deviceInfo.ModelNameWithoutVendorName);
            }

            log.Add(LOG_KEY_DEVICE_SERIALNO, deviceInfo.SerialNumber);

            await UserLog.WriteLog(log);
        }

        /// <summary>
        /// This writes the account string and event ID, plus the display name only when one is
        /// given. It never touches device information.
        /// </summary>
        internal static async System.Threading.Tasks.Task WriteAccountLoginSetupLog(string accountLog, string eventID, string modelName)
        {
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "setup.service.account", accountLog },
                { LOG_KEY_SERVICE_EVENTID, eventID },

            };

            if (!string.IsNullOrEmpty(modelName))
            {
                log.Add(LOG_KEY_DEVICE_DISPLAYNAME, modelName);
            }


            await UserLog.WriteLog(log);
        }

        /// <summary>
        /// SetupLogInformation.WriteSetupLog calls this with its 12-character setup string and the
        /// ID of the view where setup ended.
        /// </summary>
        public static async System.Threading.Tasks.Task WriteSetupLog(string setupLog, string exitViewID, string modelName = null, string deviceName = null)
        {
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "setup.condition", setupLog },
                { "setup.exit.view", exitViewID },
            };
            // The model goes under the display-name key and the device under the device-name key.
            // Empty values are left out instead of being logged as blank.
            if (!string.IsNullOrEmpty(modelName))
            {
                log.Add(LOG_KEY_DEVICE_DISPLAYNAME, modelName);
            }
            if (!string.IsNullOrEmpty(deviceName))
            {
                log.Add(LOG_KEY_DEVICE_NAME, deviceName);
            }
            await UserLog.WriteLog(log);
        }

        /// <summary>
        /// Setupの各画面遷移を記録する
        /// </summary>
        /// <param name="setupLog">画面遷移情報</param>
        /// <param name="displayName">ユーザーが設定した画面タイトル/param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task WriteSectionSetupLog(string setupLog, string displayName)
        {
            // This records one screen-transition entry. The user-set title reuses the device
            // display-name key.
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "setup.section.funnel", setupLog },
            };

            if (!string.IsNullOrEmpty(displayName))
            {
                log.Add(LOG_KEY_DEVICE_DISPLAYNAME, displayName);
            }

            await UserLog.WriteLog(log);
        }

        /// <summary>
        /// Setup(HWSetup)の各画面遷移を記録する
        /// </summary>
        /// <param name="setupLog">画面遷移情報</param>
        /// <param name="modelName">モデル名</param>
        /// <param name="deviceName">デバイス名</param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task WriteHWSetupSetupLog(string setupLog, string modelName, string deviceName)
        {
            // This is the same pattern as WriteSetupLog, with the funnel string under its own
            // hwsetup key.
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "setup.hwsetup.funnel", setupLog },
            };

            if (!string.IsNullOrEmpty(modelName))
            {
                log.Add(LOG_KEY_DEVICE_DISPLAYNAME, modelName);
            }

            if (!string.IsNullOrEmpty(deviceName))
            {
                log.Add(LOG_KEY_DEVICE_NAME, deviceName);
            }

            await UserLog.WriteLog(log);
        }

        public static char ConvertIntToChar(int value)
        {
            // The conversion works only for 0 to 9: 3 becomes "3" and then '3', while 10 becomes
            // "10" and char.Parse throws FormatException. All enum values encoded through this
            // method are within that range.
            return char.Parse(value.ToString());
        }

        /// <summary>Write Error Code Log</summary>
        /// <param name="deviceInfo">Not Null when need write device information</param>
        /// <param name="eventID">Not Null when need write event id logkey</param>
        /// <returns>Task</returns>
        public static async System.Threading.Tasks.Task WriteErrorCodeLog(string errorCode, DeviceSearching.FoundDeviceInfo deviceInfo = null, string eventID = null)
        {
            System.Collections.Generic.Dictionary<string, string> log = new System.Collections.Generic.Dictionary<string, string>();
            log.Add("error.code", errorCode);
            // Device name and serial are added only when deviceInfo is passed. The event ID is
            // added only when non-empty, which lets the same method log errors outside a
            // service-setup run.
            if (deviceInfo != null)
            {
                log.Add(LOG_KEY_DEVICE_NAME, deviceInfo.ModelNameWithoutVendorName);
                log.Add(LOG_KEY_DEVICE_SERIALNO, deviceInfo.SerialNumber);
            }

            if (!string.IsNullOrEmpty(eventID))
            {
                log.Add(LOG_KEY_SERVICE_EVENTID, eventID);
            }

            await UserLog.WriteLog(log);
        }

        public static async System.Threading.Tasks.Task ForceUpload()
        {
            // This calls the library's ForceUpload on the instance resolved from the registration
            // made in Initialize.
            await BfLogger.BDI.Resolve<BfLogger.IBfPlatformLib>()?.ForceUpload();
        }

        public static void Initialize(bool useDevelopmentLogServer, bool isPermitted = false)
        {
            // This registration is what the Resolve calls below and in WriteLog and ForceUpload
            // look up.
            BfLogger.BDI.RegisterType<BfLogger.IBfPlatformLib, BfPlatformLib.BfPlatformLibrary>();

            // Read constant values
            BfLogger.IBfPlatformLib platformLib = BfLogger.BDI.Resolve<BfLogger.IBfPlatformLib>();
            // A new GUID is generated on every Initialize call. The version is the executing
            // assembly's ProductVersion. The base URL is the development or release constant
            // chosen by useDevelopmentLogServer, passed through ApplyServerUrlOverwrite before
            // use.
            platformLib.Initialize(System.Guid.NewGuid().ToString(),
                               BFIRST_ROTATE_LINES,
                               BFIRST_REMAINING_HOURS,
                               BFIRST_APP_ID,
                               System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion,
                               BFIRST_LOG_VERSION,
                               SettingInformation.ApplicationSettings.ServerInformationData.ApplyServerUrlOverwrite(useDevelopmentLogServer ? BfLogger.BfConstParam.BFIRST_SERVER_BASE_URL_FOR_DEVELOPMENT : BfLogger.BfConstParam.BFIRST_SERVER_BASE_URL_FOR_RELEASE),
                               DirectoryManager.UserLogDirectoryPath);

            // The system proxy gets the current user's default credentials before it is handed to
            // the library. When no proxy object is returned, none is set.
            System.Net.IWebProxy proxy = System.Net.WebRequest.GetSystemWebProxy();
            if (proxy != null)
            {
                proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                platformLib.SetProxy(proxy);
            }

            // The permission is applied last and defaults to false when the caller omits it.
            platformLib.SetPermission(isPermitted);
        }
    }
}
