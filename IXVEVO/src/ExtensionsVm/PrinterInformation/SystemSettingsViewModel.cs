/*
 * Shows and changes the selected printer's language and country/region. Initialize asks the device
 * operation service for the values the printer offers and whether each can be written, then for
 * its current settings, and maps every printer value to a display string kept in a dictionary. The
 * view binds to the display strings, while writes use the printer's own values. The saved display
 * strings hold what the printer was last known to hold, and SaveSettings sends only the choices
 * that differ from them. Initialize must run first: until it fills the dictionaries, SaveSettings
 * finds no value to write and returns without calling the printer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.PrinterInformation
{
    /// <summary>
    /// The selected printer's language and country/region: the choices it offers and the values it
    /// holds, read from it, and the user's choice written back to it. Each list ends with an empty
    /// entry, the slot a view fills with its hint; it is selected while the printer holds no value.
    /// </summary>
    public class SystemSettingsViewModel : BindableBase
    {
        #region Declarations

        private readonly IDeviceManager _deviceManager;
        private readonly IResourceInstance _resourceInstance;
        private readonly ILogHelper _logger;

        /// <summary>
        /// The printer's value of each shown entry.
        /// </summary>
        private readonly Dictionary<string, string> _languageValues = new Dictionary<string, string>();
        /// <summary>
        /// Same mapping for the country list. Keys are display strings, so when two printer values
        /// share one display name only the first is kept.
        /// </summary>
        private readonly Dictionary<string, string> _countryValues = new Dictionary<string, string>();

        private ObservableCollection<string> _languagesSource = new ObservableCollection<string>();
        private ObservableCollection<string> _countriesSource = new ObservableCollection<string>();
        private string _selectedLang;
        private string _selectedCountryAndRegion;
        /// <summary>
        /// Display string of the value the printer holds, as read by Initialize or written by
        /// SaveSettings; an empty string selects the empty entry. SaveSettings compares the
        /// selection with it to decide what to send.
        /// </summary>
        private string _savedLang;
        private string _savedCountryAndRegion;
        private bool _showPreference;
        private bool _showSystemSettingsNotSupported;
        private bool _showSetLanguage;
        private bool _showSetCountry;
        private bool _setLanguageEnabled;
        private bool _setCountryEnabled;
        /// <summary>
        /// Set through callbacks while the capabilities are read; they gate the Set buttons
        /// together with the Show flags.
        /// </summary>
        private bool _languageWriteAccess;
        private bool _countryWriteAccess;
        private bool _showErrorDialog;
        private string _errorTitle;
        private string _errorMessage;

        #endregion

        public SystemSettingsViewModel(IDeviceManager deviceManager, IResourceInstance resourceInstance, ILogHelper logger)
            : base(PageId.SystemSettings, PageId.PrinterInfoMaster)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            _deviceManager = deviceManager;
            _resourceInstance = resourceInstance;
            // Without a logger of its own the view model logs through the device manager's logger.
            _logger = logger ?? deviceManager.Logger;
        }

        #region Properties

        public ObservableCollection<string> LanguagesSource
        {
            get { return _languagesSource; }
            private set { SetProperty(ref _languagesSource, value); }
        }

        public ObservableCollection<string> CountriesSource
        {
            get { return _countriesSource; }
            private set { SetProperty(ref _countriesSource, value); }
        }

        public string SelectedLang
        {
            get { return _selectedLang; }
            set { SetProperty(ref _selectedLang, value); }
        }

        public string SelectedCountryAndRegion
        {
            get { return _selectedCountryAndRegion; }
            set { SetProperty(ref _selectedCountryAndRegion, value); }
        }

        /// <summary>
        /// The settings were read and can be shown.
        /// </summary>
        public bool ShowPreference
        {
            get { return _showPreference; }
            set { SetProperty(ref _showPreference, value); }
        }

        /// <summary>
        /// The printer could not be asked for its settings, or offers neither.
        /// </summary>
        public bool ShowSystemSettingsNotSupported
        {
            get { return _showSystemSettingsNotSupported; }
            set { SetProperty(ref _showSystemSettingsNotSupported, value); }
        }

        public bool ShowSetLanguage
        {
            get { return _showSetLanguage; }
            set { SetProperty(ref _showSetLanguage, value); }
        }

        public bool ShowSetCountry
        {
            get { return _showSetCountry; }
            set { SetProperty(ref _showSetCountry, value); }
        }

        public bool SetLanguageEnabled
        {
            get { return _setLanguageEnabled; }
            set { SetProperty(ref _setLanguageEnabled, value); }
        }

        public bool SetCountryEnabled
        {
            get { return _setCountryEnabled; }
            set { SetProperty(ref _setCountryEnabled, value); }
        }

        public bool ShowErrorDialog
        {
            get { return _showErrorDialog; }
            set { SetProperty(ref _showErrorDialog, value); }
        }

        public string ErrorTitle
        {
            get { return _errorTitle; }
            set { SetProperty(ref _errorTitle, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the languages and countries the selected printer offers, whether it lets them be
        /// written, and the values it holds. False when the printer could not be asked.
        /// </summary>
        public async Task<bool> Initialize()
        {
            _logger?.LogEnter();
            var device = _deviceManager.SelectedItem;
            List<string> languages = null;
            List<string> countries = null;
            ProductSettingsContainer settings = null;
            bool read = false;
            try
            {
                // The && chain stops at the first failure: with no device nothing is asked, and
                // failed capabilities skip the settings read. An exception leaves read false as
                // well.
                read = device != null
                    && await _deviceManager.DeviceOperationService.GetProductSettingsCapabilities(device, l => languages = l, c => countries = c, null,
                        w => _languageWriteAccess = w, w => _countryWriteAccess = w)
                    && await _deviceManager.DeviceOperationService.GetProductSettings(device, s => settings = s);
            }
            catch (Exception ex)
            {
                _logger?.LogException("SystemSettingsViewModel Initialize", ex);
            }

            // A null list makes Count > 0 evaluate to false, so a missing list counts as empty.
            // With both lists empty or missing the page shows the not-supported state.
            if (!read || (!(languages?.Count > 0) && !(countries?.Count > 0)))
            {
                ShowPreference = false;
                ShowSetLanguage = false;
                ShowSetCountry = false;
                SetLanguageEnabled = false;
                SetCountryEnabled = false;
                ShowSystemSettingsNotSupported = true;
                _logger?.LogExit("settings not read");
                return false;
            }

            // Fill also rebuilds the dictionaries that DisplayOf and ValueOf use later, so it must
            // run before the saved values are computed.
            LanguagesSource = Fill(_languageValues, languages, LanguageDisplayName);
            CountriesSource = Fill(_countryValues, countries, c => CountryRegion.GetDisplayStrFromIsoOrDeviceCountry(c) ?? c);
            // A printer value not among the offered ones yields the empty string, which selects
            // the trailing empty entry.
            _savedLang = DisplayOf(_languageValues, settings?.DeviceLanguage);
            _savedCountryAndRegion = DisplayOf(_countryValues, settings?.CountryAndRegionName);
            ShowSetLanguage = languages?.Count > 0;
            ShowSetCountry = countries?.Count > 0;
            // A setting is enabled only when it is shown and the printer reported write access for
            // it.
            SetLanguageEnabled = ShowSetLanguage && _languageWriteAccess;
            SetCountryEnabled = ShowSetCountry && _countryWriteAccess;
            SelectedLang = _savedLang;
            SelectedCountryAndRegion = _savedCountryAndRegion;
            ShowSystemSettingsNotSupported = false;
            ShowPreference = true;
            _logger?.LogExit(() => $"language:{settings?.DeviceLanguage} country:{settings?.CountryAndRegionName}");
            return true;
        }

        /// <summary>
        /// Writes the language and country chosen since the printer was read (the empty entry is no
        /// choice). On failure the error dialog tells which could not be set; true when there was
        /// nothing to write.
        /// </summary>
        public async Task<bool> SaveSettings()
        {
            var device = _deviceManager.SelectedItem;
            // An unchanged selection gives null, meaning not to write it. A changed selection maps
            // back to the printer's value, and the empty entry or an unknown string also gives
            // null. Example: the saved value is "English" and the user picks "Deutsch", so
            // language becomes the printer value stored under "Deutsch".
            string language = SelectedLang != _savedLang ? ValueOf(_languageValues, SelectedLang) : null;
            string country = SelectedCountryAndRegion != _savedCountryAndRegion ? ValueOf(_countryValues, SelectedCountryAndRegion) : null;
            if (device == null || (language == null && country == null))
            {
                // No device gives false. A device with nothing to write gives true without calling
                // the printer.
                return device != null;
            }

            // The Set buttons are turned off while the write runs and then restored to their
            // previous state, whatever the outcome.
            var languageEnabled = SetLanguageEnabled;
            var countryEnabled = SetCountryEnabled;
            SetLanguageEnabled = false;
            SetCountryEnabled = false;
            bool saved = false;
            try
            {
                saved = await _deviceManager.DeviceOperationService.SetDeviceLanguageAndCountryRegionName(device, language, country);
            }
            catch (Exception ex)
            {
                _logger?.LogException("SystemSettingsViewModel SaveSettings", ex);
            }
            SetLanguageEnabled = languageEnabled;
            SetCountryEnabled = countryEnabled;

            if (saved)
            {
                // Only the settings that were actually sent move forward. A setting that was left
                // alone keeps its old saved value, so the next save still compares against it.
                _savedLang = language != null ? SelectedLang : _savedLang;
                _savedCountryAndRegion = country != null ? SelectedCountryAndRegion : _savedCountryAndRegion;
                if (device.ProductSettings != null)
                {
                    // The device's product settings copy are given the language and country values
                    // that the device object itself holds after the write.
                    device.ProductSettings.DeviceLanguage = device.DeviceLanguage;
                    device.ProductSettings.CountryAndRegionName = device.CountryAndRegionName;
                }
            }
            else
            {
                var resources = _resourceInstance ?? ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterInformation);
                // When a language change was part of the failed write, the language title is used,
                // even if the country was sent too; otherwise the country title is used.
                ErrorTitle = resources?.GetString(language != null ? "SetLanguage_Title" : "SetCountry_Title");
                ErrorMessage = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterSettings)?.GetString("CheckConnection");
                ShowErrorDialog = true;
            }
            _logger?.LogInfo(LogLevel.Info, () => $"SystemSettingsViewModel SaveSettings language:{language} country:{country} saved:{saved}");
            return saved;
        }

        /// <summary>
        /// Builds the display list for one setting and refills its dictionary at the same time. The
        /// empty string is appended last, after the printer's values, as the slot that represents
        /// no value. A null list gives a list holding only that empty entry.
        /// </summary>
        private static ObservableCollection<string> Fill(Dictionary<string, string> values, List<string> deviceValues, Func<string, string> displayName)
        {
            values.Clear();
            foreach (var value in deviceValues ?? new List<string>())
            {
                var display = displayName(value);
                if (!values.ContainsKey(display))
                {
                    values[display] = value;
                }
            }
            var source = new ObservableCollection<string>(values.Keys);
            source.Add(string.Empty);
            return source;
        }

        private static string DisplayOf(Dictionary<string, string> values, string deviceValue)
        {
            // Matches printer values without regard to case. With no match, FirstOrDefault returns
            // a default pair whose Key is null, and that becomes the empty string.
            return values.FirstOrDefault(v => string.Equals(v.Value, deviceValue, StringComparison.OrdinalIgnoreCase)).Key ?? string.Empty;
        }

        private static string ValueOf(Dictionary<string, string> values, string display)
        {
            // The empty entry and display strings that are not in the dictionary both give null,
            // which SaveSettings reads as nothing to write.
            return !string.IsNullOrEmpty(display) && values.TryGetValue(display, out var value) ? value : null;
        }

        private static string LanguageDisplayName(string language)
        {
            try
            {
                // Printer codes with underscores are turned into culture names; for example
                // "de_DE" becomes "de-DE" and is shown by its native name.
                var culture = CultureInfo.GetCultureInfo(language.Replace('_', '-'));
                // The invariant culture has an empty Name, so in that case the raw code is shown
                // rather than the invariant culture's name.
                return string.IsNullOrEmpty(culture.Name) ? language : culture.NativeName;
            }
            catch (CultureNotFoundException)
            {
                // Codes that .NET does not recognize as cultures are shown as they are.
                return language;
            }
        }

        #endregion
    }
}
