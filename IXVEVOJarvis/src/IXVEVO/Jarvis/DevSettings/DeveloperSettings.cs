using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace IXVEVO.Jarvis.DevSettings
{
    /// <summary>
    /// Developer settings read from LoggingData.xml in the developer settings folder
    /// (&lt;application data&gt;/&lt;app name&gt;/Logs, or the folder that the program's settings
    /// name when the program wraps these). A missing file gives the defaults; a malformed one
    /// gives a FileLoadException. Every update is written back to the file.
    /// </summary>
    public class DeveloperSettings : IDeveloperSettings
    {
        #region Constants

        public const string SettingsFileName = "LoggingData.xml";

        /// <summary>
        /// Custom string holding the base address of the cloud services (e.g. http://127.0.0.1:5000);
        /// empty means the address of the server stack.
        /// </summary>
        public const string CloudServiceBaseUrlKey = "CloudServiceBaseUrl";

        /// <summary>
        /// Custom string holding the base address of the sign-in service; empty means the address
        /// of the server stack.
        /// </summary>
        public const string SignInServiceBaseUrlKey = "SignInServiceBaseUrl";

        #endregion

        #region Private Member Variables

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(DevSettings));
        private readonly object _lock = new object();
        private string _appName;
        private DevSettings _settings;
        private string _cloudFeatureContextKey;
        [ThreadStatic]
        private static bool _askingProgram;

        #endregion

        #region Constructor

        public DeveloperSettings()
        {
            _appName = Assembly.GetEntryAssembly()?.GetName().Name ?? "IXVEVO";
            GetLocalStorageFolder = () => FolderOfProgram(s => s.GetLocalStorageFolder)
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _appName);
            GetDeveloperSettingsFolder = () => FolderOfProgram(s => s.GetDeveloperSettingsFolder) ?? Path.Combine(GetLocalStorageFolder(), "Logs");
            Load();
            if (Default == null)
            {
                Default = this;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The settings of the program: the first instance created, or the one the program sets.
        /// </summary>
        public static IDeveloperSettings Default { get; set; }

        public Func<string> GetLocalStorageFolder { get; }

        public Func<string> GetDeveloperSettingsFolder { get; }

        public bool IsLoggingEnabled => _settings.Logging.Enabled;

        public bool IsDebugOutputEnabled => _settings.DebugOutput;

        public int MaxLogLevel => _settings.Logging.MaxLogLevel;

        public bool IsTestMode => _settings.Misc.TestMode;

        public bool IsOfficeModeOn => _settings.Misc.OfficeMode;

        public bool IsPhoneMode => _settings.Misc.PhoneMode;

        public bool IsPrototypeMode => _settings.Misc.PrototypeMode;

        public bool IsMnsTestServerMode => _settings.Misc.MnsTestServerMode;

        public bool IsArsTestServerMode => _settings.Misc.ArsTestServerMode;

        public bool IsAwcByBleOnlyMode => _settings.Misc.AwcByBleOnlyMode;

        public bool IsCloudFeatureCheckingEnabled => _settings.Misc.CloudFeatureChecking;

        public bool IsOobeLoggingEnabled => _settings.Logging.OobeLogging;

        public bool IsSkipOwsCompleted => _settings.Misc.SkipOwsCompleted;

        public string[] EnabledCustomFeatures => _settings.Misc.CustomFeatures;

        public stackTypes StackSetting => _settings.Servers.ServerStack;

        /// <summary>
        /// While set, the settings file is not created from the settings (CreateSettingsXml).
        /// </summary>
        public bool IsProduction { get; set; } = true;

        public Func<stackTypes, string> LDKeyLookup { get; set; }

        private string SettingsFilePath => Path.Combine(GetDeveloperSettingsFolder(), SettingsFileName);

        #endregion

        #region Public Methods

        public bool IsMiscFeatureEnabled(MiscFeature feature) =>
            _settings.Misc.MiscFeatures.Contains(feature.ToString(), StringComparer.OrdinalIgnoreCase);

        public bool IsCustomFeatureEnabled(string feature) =>
            feature != null && _settings.Misc.CustomFeatures.Contains(feature, StringComparer.OrdinalIgnoreCase);

        public bool IsCloudFeatureEnabled(string feature, bool defaultValue = false) =>
            IsCloudFeatureEnabled(feature, defaultValue, null, null, null);

        /// <summary>
        /// A flag set in the settings file (while cloud feature checking is on) gives its value;
        /// otherwise the default is given and the callbacks say so.
        /// </summary>
        public bool IsCloudFeatureEnabled(string feature, bool defaultValue, Action<bool> isSuccessResult,
            Action<bool> isDefaultResult, Action<string> reasonResult)
        {
            string json = GetCloudFeatureJson(feature, null, null, reasonResult);
            bool value;
            bool found = bool.TryParse(json, out value);
            if (!found && json != null)
            {
                reasonResult?.Invoke($"{feature} is not a boolean");
            }
            isSuccessResult?.Invoke(found);
            isDefaultResult?.Invoke(!found);
            return found ? value : defaultValue;
        }

        public string GetCloudFeatureJson(string feature, Action<bool> isSuccessResult = null, Action<bool> isDefaultResult = null,
            Action<string> reasonResult = null)
        {
            string value = null;
            if (!IsCloudFeatureCheckingEnabled)
            {
                reasonResult?.Invoke("cloud feature checking is off");
            }
            else
            {
                value = FindValue(_settings.Misc.CloudFeatures, feature);
                reasonResult?.Invoke(value != null ? "from settings" : $"{feature} is not set");
            }
            isSuccessResult?.Invoke(value != null);
            isDefaultResult?.Invoke(value == null);
            return value;
        }

        public string GetCustomString(string feature) => FindValue(_settings.Misc.CustomStrings, feature);

        public Task EnableCloudFeatureChecking(bool bEnable) => Update(s => s.Misc.CloudFeatureChecking = bEnable);

        /// <summary>
        /// Takes the folders from the app name and reads the settings file there.
        /// </summary>
        public Task Initialize(string appName, object context = null)
        {
            if (!string.IsNullOrWhiteSpace(appName))
            {
                _appName = appName;
            }
            Load();
            return Task.CompletedTask;
        }

        public async Task InitializeWithPolling(string appName, object context)
        {
            await Initialize(appName, context);
            await EnableCloudFeatureChecking(true);
        }

        public Task UpdateCloudFeatureContext(string contextKey, Dictionary<string, string> ldAttributes)
        {
            _cloudFeatureContextKey = contextKey;
            return Task.CompletedTask;
        }

        public Task UpdateMaxLogLevelValue(int value) => Update(s => s.Logging.MaxLogLevel = value);

        public Task UpdateLoggingEnabledValue(bool isEnabled) => Update(s => s.Logging.Enabled = isEnabled);

        public Task UpdateDebugOutputEnabledValue(bool isEnabled) => Update(s => s.DebugOutput = isEnabled);

        public Task UpdateTestModeEnabledValue(bool isEnabled) => Update(s => s.Misc.TestMode = isEnabled);

        public Task UpdateOfficeModeEnabledValue(bool isEnabled) => Update(s => s.Misc.OfficeMode = isEnabled);

        public Task UpdatePhoneModeEnabledValue(bool isEnabled) => Update(s => s.Misc.PhoneMode = isEnabled);

        public Task UpdatePrototypeModeEnabledValue(bool isEnabled) => Update(s => s.Misc.PrototypeMode = isEnabled);

        public Task UpdateMnsTestServerModeEnabledValue(bool isEnabled) => Update(s => s.Misc.MnsTestServerMode = isEnabled);

        public Task UpdateArsTestServerModeEnabledValue(bool isEnabled) => Update(s => s.Misc.ArsTestServerMode = isEnabled);

        public Task UpdateAwcByBleOnlyModeEnabledValue(bool isEnabled) => Update(s => s.Misc.AwcByBleOnlyMode = isEnabled);

        public Task UpdateStackSettingValue(stackTypes value) => Update(s => s.Servers.ServerStack = value);

        public Task UpdateMiscFeatureValue(MiscFeature feature, bool isEnabled) =>
            Update(s => s.Misc.MiscFeatures = Toggle(s.Misc.MiscFeatures, feature.ToString(), isEnabled));

        public Task UpdateCustomFeatureValue(string feature, bool isEnabled) =>
            Update(s => s.Misc.CustomFeatures = Toggle(s.Misc.CustomFeatures, feature, isEnabled));

        public Task UpdateCustomString(string feature, string val) =>
            Update(s => s.Misc.CustomStrings = SetValue(s.Misc.CustomStrings, feature, val));

        public Task CreateSettingsXml()
        {
            if (!IsProduction)
            {
                Save();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the given settings as the settings file; lists the given settings leave out
        /// keep their current values.
        /// </summary>
        public Task CreateSettingsXmlFromDevSettings(DevSettings devSettings)
        {
            if (!IsProduction && devSettings != null)
            {
                lock (_lock)
                {
                    var current = _settings;
                    _settings = Complete(devSettings);
                    _settings.Misc.CustomFeatures = devSettings.Misc?.CustomFeatures ?? current.Misc.CustomFeatures;
                    _settings.Misc.MiscFeatures = devSettings.Misc?.MiscFeatures ?? current.Misc.MiscFeatures;
                    _settings.Misc.CustomStrings = devSettings.Misc?.CustomStrings ?? current.Misc.CustomStrings;
                    _settings.Misc.CloudFeatures = devSettings.Misc?.CloudFeatures ?? current.Misc.CloudFeatures;
                    Save();
                }
            }
            return Task.CompletedTask;
        }

        public Task ResetDefaults()
        {
            lock (_lock)
            {
                _settings = Complete(null);
                Save();
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the settings file; a file that is not a valid settings file gives a
        /// FileLoadException naming it.
        /// </summary>
        private void Load()
        {
            string path = SettingsFilePath;
            DevSettings settings = null;
            if (File.Exists(path))
            {
                try
                {
                    using (var stream = File.OpenRead(path))
                    {
                        settings = (DevSettings)_serializer.Deserialize(stream);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    throw new FileLoadException($"{path} is not a valid settings file: {(ex.InnerException ?? ex).Message}", path, ex);
                }
            }
            lock (_lock)
            {
                _settings = Complete(settings);
            }
        }

        private void Save()
        {
            lock (_lock)
            {
                Directory.CreateDirectory(GetDeveloperSettingsFolder());
                using (var stream = File.Create(SettingsFilePath))
                {
                    _serializer.Serialize(stream, _settings);
                }
            }
        }

        private Task Update(Action<DevSettings> change)
        {
            lock (_lock)
            {
                change(_settings);
                Save();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fills what the settings leave out with the defaults: logging on up to the Info level,
        /// OOBE logging on, no console output, no test modes, the production stack.
        /// </summary>
        private static DevSettings Complete(DevSettings settings)
        {
            settings = settings ?? new DevSettings();
            settings.Logging = settings.Logging ?? new DevSettingsLogging { Enabled = true, MaxLogLevel = 2, OobeLogging = true };
            settings.Misc = settings.Misc ?? new DevSettingsMisc();
            settings.Misc.CustomFeatures = settings.Misc.CustomFeatures ?? new string[0];
            settings.Misc.MiscFeatures = settings.Misc.MiscFeatures ?? new string[0];
            settings.Misc.CustomStrings = settings.Misc.CustomStrings ?? new DevSettingsValue[0];
            settings.Misc.CloudFeatures = settings.Misc.CloudFeatures ?? new DevSettingsValue[0];
            settings.Servers = settings.Servers ?? new DevSettingsServers { ServerStack = stackTypes.Production };
            return settings;
        }

        /// <summary>
        /// The folder that the program's settings name, when they are not a DeveloperSettings but
        /// settings that pass to one, such as the program's wrapper that forces the folders; null
        /// otherwise, or when they ask these settings for it again.
        /// </summary>
        private string FolderOfProgram(Func<IDeveloperSettings, Func<string>> folder)
        {
            var program = Default;
            if (program == null || program is DeveloperSettings || _askingProgram)
            {
                return null;
            }
            _askingProgram = true;
            try
            {
                return folder(program)?.Invoke();
            }
            finally
            {
                _askingProgram = false;
            }
        }

        private static string FindValue(DevSettingsValue[] values, string name) =>
            values.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

        private static string[] Toggle(string[] names, string name, bool isEnabled)
        {
            var rest = names.Where(n => !string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return (isEnabled ? rest.Append(name) : rest).ToArray();
        }

        private static DevSettingsValue[] SetValue(DevSettingsValue[] values, string name, string value)
        {
            var rest = values.Where(v => !string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
            return (value != null ? rest.Append(new DevSettingsValue { Name = name, Value = value }) : rest).ToArray();
        }

        #endregion
    }
}
