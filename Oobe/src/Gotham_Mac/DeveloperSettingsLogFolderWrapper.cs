/*
 * Wraps another IDeveloperSettings and changes only where the developer-settings folder comes
 * from, plus the local storage folder when one is given. Every other property, setter and method
 * hands the call straight to the wrapped object and returns its result unchanged. Flags, modes and
 * cloud feature answers therefore live only in the inner instance. The wrapper holds nothing but
 * the two folder paths. Construction needs a non-null inner object and a non-null forced folder;
 * the local storage override is optional.
 */
using IXVEVO.Jarvis.DevSettings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gotham_Mac
{
    /// <summary>
    /// Thin wrapper over mac (DeveloperSettings) that forces a specific folder
    /// (and optionally a specific local storage folder).
    /// Forward calls to _inner.
    /// </summary>
    internal sealed class DeveloperSettingsLogFolderWrapper : IDeveloperSettings
    {
        /// <summary>
        /// All state other than the folder overrides is read from and written to this instance.
        /// </summary>
        private readonly IDeveloperSettings _inner;
        private readonly string _forcedFolder;
        private readonly string _forcedLocalStorageFolder;

        public DeveloperSettingsLogFolderWrapper(IDeveloperSettings inner, string forcedFolder, string forcedLocalStorageFolder = null)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            // A null forced folder throws just like a null inner object. A null local storage
            // folder is allowed and means there is no override.
            _forcedFolder = forcedFolder ?? throw new ArgumentNullException(nameof(forcedFolder));
            _forcedLocalStorageFolder = forcedLocalStorageFolder;
        }

        /// <summary>
        /// Without a local storage override, the inner object's own delegate is returned as is, so
        /// callers get whatever it computes. With an override, a new lambda returning the fixed
        /// path is built on every read of this property.
        /// </summary>
        public Func<string> GetLocalStorageFolder =>
            _forcedLocalStorageFolder != null
                ? new Func<string>(() => _forcedLocalStorageFolder)
                : _inner.GetLocalStorageFolder;

        /// <summary>
        /// The inner folder is never consulted. Each read builds a delegate that returns the folder
        /// fixed at construction, so the path cannot change afterwards.
        /// </summary>
        public Func<string> GetDeveloperSettingsFolder =>
            new Func<string>(() => _forcedFolder);

        /// <summary>
        /// These read-only flags are evaluated on the inner object at each access, so changes made
        /// through the Update methods below show up here immediately.
        /// </summary>
        public bool IsLoggingEnabled => _inner.IsLoggingEnabled;

        public bool IsDebugOutputEnabled => _inner.IsDebugOutputEnabled;

        public int MaxLogLevel => _inner.MaxLogLevel;

        public bool IsTestMode => _inner.IsTestMode;

        public bool IsOfficeModeOn => _inner.IsOfficeModeOn;

        public bool IsPhoneMode => _inner.IsPhoneMode;

        public bool IsPrototypeMode => _inner.IsPrototypeMode;

        public bool IsMnsTestServerMode => _inner.IsMnsTestServerMode;

        public bool IsArsTestServerMode => _inner.IsArsTestServerMode;

        public bool IsAwcByBleOnlyMode => _inner.IsAwcByBleOnlyMode;

        public bool IsCloudFeatureCheckingEnabled => _inner.IsCloudFeatureCheckingEnabled;

        public bool IsOobeLoggingEnabled => _inner.IsOobeLoggingEnabled;

        public bool IsSkipOwsCompleted => _inner.IsSkipOwsCompleted;

        public string[] EnabledCustomFeatures => _inner.EnabledCustomFeatures;

        public stackTypes StackSetting => _inner.StackSetting;

        /// <summary>
        /// Both setters write through to the inner object, so a change made through the wrapper is
        /// seen by anything else holding the inner instance.
        /// </summary>
        public bool IsProduction { get => _inner.IsProduction; set => _inner.IsProduction = value; }

        /// <summary>
        /// The lookup delegate is stored only in the inner object; the wrapper keeps no copy.
        /// </summary>
        public Func<stackTypes, string> LDKeyLookup { get => _inner.LDKeyLookup; set => _inner.LDKeyLookup = value; }

        public bool IsMiscFeatureEnabled(MiscFeature feature) => _inner.IsMiscFeatureEnabled(feature);

        public bool IsCustomFeatureEnabled(string feature) => _inner.IsCustomFeatureEnabled(feature);

        public bool IsCloudFeatureEnabled(string feature, bool defaultValue = false) =>
            _inner.IsCloudFeatureEnabled(feature, defaultValue);

        public bool IsCloudFeatureEnabled(string feature, bool defaultValue, Action<bool> isSuccessResult,
            Action<bool> isDefaultResult, Action<string> reasonResult) =>
            _inner.IsCloudFeatureEnabled(feature, defaultValue, isSuccessResult, isDefaultResult, reasonResult);

        public string GetCloudFeatureJson(string feature, Action<bool> isSuccessResult = null, Action<bool> isDefaultResult = null,
            Action<string> reasonResult = null) => _inner.GetCloudFeatureJson(feature, isSuccessResult, isDefaultResult, reasonResult);

        public string GetCustomString(string feature) => _inner.GetCustomString(feature);

        /// <summary>
        /// Async operations return the inner Task itself without awaiting it, so completion and any
        /// exception come directly from the inner implementation.
        /// </summary>
        public Task EnableCloudFeatureChecking(bool bEnable) => _inner.EnableCloudFeatureChecking(bEnable);

        public Task Initialize(string appName, object context) => _inner.Initialize(appName, context);

        public Task InitializeWithPolling(string appName, object context) => _inner.InitializeWithPolling(appName, context);

        public Task UpdateCloudFeatureContext(string contextKey, Dictionary<string, string> ldAttributes) =>
            _inner.UpdateCloudFeatureContext(contextKey, ldAttributes);

        public Task UpdateMaxLogLevelValue(int value) => _inner.UpdateMaxLogLevelValue(value);

        public Task UpdateLoggingEnabledValue(bool isEnabled) => _inner.UpdateLoggingEnabledValue(isEnabled);

        public Task UpdateDebugOutputEnabledValue(bool isEnabled) => _inner.UpdateDebugOutputEnabledValue(isEnabled);

        public Task UpdateTestModeEnabledValue(bool isEnabled) => _inner.UpdateTestModeEnabledValue(isEnabled);

        public Task UpdateOfficeModeEnabledValue(bool isEnabled) => _inner.UpdateOfficeModeEnabledValue(isEnabled);

        public Task UpdatePhoneModeEnabledValue(bool isEnabled) => _inner.UpdatePhoneModeEnabledValue(isEnabled);

        public Task UpdatePrototypeModeEnabledValue(bool isEnabled) => _inner.UpdatePrototypeModeEnabledValue(isEnabled);

        public Task UpdateMnsTestServerModeEnabledValue(bool isEnabled) => _inner.UpdateMnsTestServerModeEnabledValue(isEnabled);

        public Task UpdateArsTestServerModeEnabledValue(bool isEnabled) => _inner.UpdateArsTestServerModeEnabledValue(isEnabled);

        public Task UpdateAwcByBleOnlyModeEnabledValue(bool isEnabled) => _inner.UpdateAwcByBleOnlyModeEnabledValue(isEnabled);

        public Task UpdateStackSettingValue(stackTypes value) => _inner.UpdateStackSettingValue(value);

        public Task UpdateMiscFeatureValue(MiscFeature feature, bool isEnabled) =>
            _inner.UpdateMiscFeatureValue(feature, isEnabled);

        public Task UpdateCustomFeatureValue(string feature, bool isEnabled) =>
            _inner.UpdateCustomFeatureValue(feature, isEnabled);

        public Task UpdateCustomString(string feature, string val) => _inner.UpdateCustomString(feature, val);

        /// <summary>
        /// Nothing here passes the forced folder to the inner object. It is exposed only through
        /// this wrapper's own GetDeveloperSettingsFolder.
        /// </summary>
        public Task CreateSettingsXml() => _inner.CreateSettingsXml();

        public Task CreateSettingsXmlFromDevSettings(DevSettings devSettings) => _inner.CreateSettingsXmlFromDevSettings(devSettings);

        public Task ResetDefaults() => _inner.ResetDefaults();
    }
}
