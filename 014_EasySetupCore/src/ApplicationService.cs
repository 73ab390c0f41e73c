/*
 * Keeps one shared ApplicationService whose Initialize loads the settings, makes two
 * DirectoryManager start-up calls and configures debug logging before writing the initial log
 * information. Settings come from the first source that yields a result: a settings.json in a
 * customization folder under Program Files (x86), then one beside the executing assembly, then a
 * new ApplicationSettings with its own defaults. A file that exists but fails to deserialize is
 * logged and treated as absent, so the next source is tried.
 */
using EasySetup.Core.Log;
using EasySetup.Core.SettingInformation;
using System;
using System.IO;

namespace EasySetup.Core
{
    public class ApplicationService
    {
        private const string SETTING_FILE_NAME = "settings.json";
        private const string CUSTOM_SETTING_PATH_VENDOR_NAME = "Rendatix";
        private const string CUSTOM_SETTING_PATH_APP_NAME = @"EasySetup\Customize";

        private static ApplicationService instance = null;
        /// <summary>
        /// Created on first access and cached in the static field, so later reads return the same
        /// object.
        /// </summary>
        public static ApplicationService Instance
        {
            get
            {
                var instance = ApplicationService.instance ?? new ApplicationService();
                ApplicationService.instance = instance;

                return instance;
            }
        }

        public ApplicationSettings Settings { get; internal set; }

        /// <summary>
        /// Settings is assigned here; reading it before Initialize gives null unless another
        /// internal caller has set it.
        /// </summary>
        public void Initialize(bool forcedLogMode)
        {
            Settings = LoadApplicationSettings();

            // The returned user name is not kept here.
            DirectoryManager.GetCurrentUserName();

            DirectoryManager.CleanEBWebView();

            // Forced log mode takes precedence, and the settings' own flags are not applied in
            // that case. Otherwise the flags from the loaded settings are set again, after
            // LoadApplicationSettings has already applied them.
            if (forcedLogMode == true)
            {
                DebugLog.SetForcedLogMode();
            }
            else
            {
                // Set log flag
                if (Settings.DebugLogInformation != null)
                {
                    var debugLogInformation = Settings.DebugLogInformation;

                    DebugLog.SetLogFlag(debugLogInformation.Trace, debugLogInformation.Debug, debugLogInformation.Critical);
                }
            }

            // Runs last so that it is written under whatever log mode or flags were just chosen.
            DebugLog.WriteInitialInformation();
        }

        internal static ApplicationSettings LoadApplicationSettings()
        {
            // A custom settings file that can specify values that differ from the settings available on ProgramFiles(x86).
            var customSettingFileDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                CUSTOM_SETTING_PATH_VENDOR_NAME,
                CUSTOM_SETTING_PATH_APP_NAME);
            var customSettingsFilePath = Path.Combine(customSettingFileDirectoryPath, SETTING_FILE_NAME);
            var customeSettings = LoadSettingsFromPath(customSettingsFilePath);
            if (customeSettings != null)
            {
                // The safety check runs only for the custom file and receives its directory; the
                // file beside the executable gets no such check.
                customeSettings.CheckSettingsSafty(customSettingFileDirectoryPath);
                // Flags are applied before the log line, so this trace message already follows the
                // loaded file's own settings.
                SetLogFlagIfNeeded(customeSettings);
                DebugLog.WriteLog("Setting file is loaded. #Custom Settings ", DebugLog.LogTypeTrace);
                return customeSettings;
            }

            // A default settings file that can specify values that differ from the settings available inside the exe.
            var baseSettingsFilePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), SETTING_FILE_NAME);
            var settings = LoadSettingsFromPath(baseSettingsFilePath);
            if (settings != null)
            {
                SetLogFlagIfNeeded(settings);
                DebugLog.WriteLog("Setting file is loaded.", DebugLog.LogTypeTrace);
                return settings;
            }

            DebugLog.WriteLog("Setting file is not found.", DebugLog.LogTypeCritical);

            // No usable file was found, so the defaults come from ApplicationSettings' own
            // constructor.
            return new ApplicationSettings();
        }

        private static ApplicationSettings LoadSettingsFromPath(string path)
        {
            // A missing file gives null without logging. An existing file is logged as loaded
            // before deserialization is attempted, so that message appears even when loading then
            // fails.
            if (File.Exists(path))
            {
                DebugLog.WriteLog("Setting file loaded.", DebugLog.LogTypeTrace);

                try
                {
                    return ApplicationSettings.Deserialize(path);
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLog($"Failed to load settings from {path}. Exception: {ex.Message}", DebugLog.LogTypeCritical);
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing when the settings carry no DebugLogInformation, leaving the current log
        /// flags unchanged.
        /// </summary>
        private static void SetLogFlagIfNeeded(ApplicationSettings settings)
        {
            if (settings.DebugLogInformation != null)
            {
                var debugLogInformation = settings.DebugLogInformation;

                DebugLog.SetLogFlag(debugLogInformation.Trace, debugLogInformation.Debug, debugLogInformation.Critical);
            }
        }
    }
}
