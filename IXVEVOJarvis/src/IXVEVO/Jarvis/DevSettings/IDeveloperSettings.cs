/*
 * Contract for reading and changing developer settings: flags and values kept in the settings
 * file, lookups of features and strings, and updates that return tasks. In DeveloperSettings, each
 * Update method changes the settings in memory and writes the file before its task is returned.
 * Reads there see the last update at once, without a reload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.DevSettings
{
    /// <summary>
    /// Developer settings: logging, test modes, the server stack, custom features and strings,
    /// read from the settings file in the developer settings folder.
    /// </summary>
    public interface IDeveloperSettings
    {
        /// <summary>
        /// In DeveloperSettings this is the folder the program's Default settings give, when those
        /// are another kind of settings; otherwise it is the application data folder joined with
        /// the app name.
        /// </summary>
        Func<string> GetLocalStorageFolder { get; }

        Func<string> GetDeveloperSettingsFolder { get; }

        bool IsLoggingEnabled { get; }

        bool IsDebugOutputEnabled { get; }

        int MaxLogLevel { get; }

        bool IsTestMode { get; }

        bool IsOfficeModeOn { get; }

        bool IsPhoneMode { get; }

        bool IsPrototypeMode { get; }

        bool IsMnsTestServerMode { get; }

        bool IsArsTestServerMode { get; }

        bool IsAwcByBleOnlyMode { get; }

        bool IsCloudFeatureCheckingEnabled { get; }

        bool IsOobeLoggingEnabled { get; }

        bool IsSkipOwsCompleted { get; }

        string[] EnabledCustomFeatures { get; }

        stackTypes StackSetting { get; }

        /// <summary>
        /// While this is true, DeveloperSettings leaves the file untouched in CreateSettingsXml and
        /// CreateSettingsXmlFromDevSettings.
        /// </summary>
        bool IsProduction { get; set; }

        Func<stackTypes, string> LDKeyLookup { get; set; }

        bool IsMiscFeatureEnabled(MiscFeature feature);

        bool IsCustomFeatureEnabled(string feature);

        /// <summary>
        /// The answer comes from the settings only when cloud feature checking is on and the stored
        /// value parses as a boolean; "yes" or a missing flag gives defaultValue.
        /// </summary>
        bool IsCloudFeatureEnabled(string feature, bool defaultValue = false);

        bool IsCloudFeatureEnabled(string feature, bool defaultValue, Action<bool> isSuccessResult,
            Action<bool> isDefaultResult, Action<string> reasonResult);

        /// <summary>
        /// Gives null when checking is off or the name (matched without case) is not set.
        /// </summary>
        string GetCloudFeatureJson(string feature, Action<bool> isSuccessResult = null, Action<bool> isDefaultResult = null,
            Action<string> reasonResult = null);

        string GetCustomString(string feature);

        Task EnableCloudFeatureChecking(bool bEnable);

        Task Initialize(string appName, object context = null);

        Task InitializeWithPolling(string appName, object context);

        Task UpdateCloudFeatureContext(string contextKey, Dictionary<string, string> ldAttributes);

        Task UpdateMaxLogLevelValue(int value);

        Task UpdateLoggingEnabledValue(bool isEnabled);

        Task UpdateDebugOutputEnabledValue(bool isEnabled);

        Task UpdateTestModeEnabledValue(bool isEnabled);

        Task UpdateOfficeModeEnabledValue(bool isEnabled);

        Task UpdatePhoneModeEnabledValue(bool isEnabled);

        Task UpdatePrototypeModeEnabledValue(bool isEnabled);

        Task UpdateMnsTestServerModeEnabledValue(bool isEnabled);

        Task UpdateArsTestServerModeEnabledValue(bool isEnabled);

        Task UpdateAwcByBleOnlyModeEnabledValue(bool isEnabled);

        Task UpdateStackSettingValue(stackTypes value);

        Task UpdateMiscFeatureValue(MiscFeature feature, bool isEnabled);

        /// <summary>
        /// Matching ignores case, and any copies are removed first: enabling "Foo" when "foo" is
        /// listed leaves only "Foo".
        /// </summary>
        Task UpdateCustomFeatureValue(string feature, bool isEnabled);

        /// <summary>
        /// A null val removes the string.
        /// </summary>
        Task UpdateCustomString(string feature, string val);

        Task CreateSettingsXml();

        /// <summary>
        /// Lists that are null in the given settings keep their current values.
        /// </summary>
        Task CreateSettingsXmlFromDevSettings(DevSettings devSettings);

        Task ResetDefaults();
    }
}
