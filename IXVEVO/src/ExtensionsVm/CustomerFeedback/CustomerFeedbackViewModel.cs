using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.ExtensionsVm.CustomerFeedback
{
    /// <summary>
    /// The customer feedback page: the two ratings the user must give, an optional comment, and
    /// what describes the user's set-up. Feedback is sent once per app version; it goes with the
    /// app's usage reports.
    /// </summary>
    public class CustomerFeedbackViewModel : BindableBase
    {
        /// <summary>
        /// The settings file that keeps whether feedback was given.
        /// </summary>
        public const string SETTINGS_XML = "HPSmartSettings.xml";

        public const string FEEDBACK_REPORT = "CustomerFeedback";

        private readonly IDeviceManager _deviceManager;
        private readonly IConnectionHelper _connectionHelper;
        private readonly ISystemInfo _systemInfo;
        private readonly ILogHelper _logHelper;
        private readonly ContentCommonHelper _settingsHelper;
        private bool _feedbackComplete;
        private bool _easeOfUseSelected;
        private bool _npsSelected;
        private bool _showThankYou;
        private string _language;
        private string _country;

        public CustomerFeedbackViewModel(IDeviceManager deviceManager, IConnectionHelper connectionHelper, ISystemInfo systemInfo, IHPSystemUtilities utilities)
            : base(PageId.CustomerFeedback, PageId.None)
        {
            _deviceManager = deviceManager;
            _connectionHelper = connectionHelper;
            _systemInfo = systemInfo ?? utilities?.SystemInfo;
            _logHelper = deviceManager?.Logger;
            _settingsHelper = new ContentCommonHelper(new AppSettings(new AppStorage(new HPFileSystem(DeveloperSettings.Default, _logHelper), _logHelper)),
                _systemInfo?.GetAppVersion(), _logHelper) { AppSettingsXml = SETTINGS_XML };
        }

        #region Ratings and comment
        /// <summary>
        /// The longest comment that is sent.
        /// </summary>
        public int MaxCharacterCount => 400;

        public int NPSValue { get; set; }

        public bool NPSSelected
        {
            get { return _npsSelected; }
            set
            {
                SetProperty(ref _npsSelected, value);
                OnPropertyChanged(nameof(EnableSendFeedback));
            }
        }

        public string EaseOfUseValue { get; set; }

        public bool EaseOfUseSelected
        {
            get { return _easeOfUseSelected; }
            set
            {
                SetProperty(ref _easeOfUseSelected, value);
                OnPropertyChanged(nameof(EnableSendFeedback));
            }
        }

        /// <summary>
        /// Both ratings given, and no feedback sent yet for this version.
        /// </summary>
        public bool EnableSendFeedback => NPSSelected && EaseOfUseSelected && !_feedbackComplete;

        public bool ShowThankYou
        {
            get { return _showThankYou; }
            set { SetProperty(ref _showThankYou, value); }
        }

        /// <summary>
        /// Raised (with PropertyChanged) each time feedback cannot be sent for want of the internet.
        /// </summary>
        public bool ShowInternetError { get; private set; }
        #endregion

        #region The user's set-up
        public string PrinterName { get; private set; }

        public string OperatingSystem { get; private set; }

        public string Language
        {
            get { return _language; }
            private set { SetProperty(ref _language, value); }
        }

        public string Country
        {
            get { return _country; }
            private set { SetProperty(ref _country, value); }
        }

        public string AppVersion { get; private set; }

        public string ConnectionType { get; private set; }

        /// <summary>
        /// The selected printer, how it is reached, and the computer's system, language, country and
        /// app version.
        /// </summary>
        public async Task GetPrinterInformation()
        {
            var device = _deviceManager?.SelectedItem;
            PrinterName = string.IsNullOrEmpty(device?.DisplayName) ? device?.ModelName ?? string.Empty : device.DisplayName;
            ConnectionType = device == null ? string.Empty
                : device.IsRemoteOnly ? "Cloud"
                : device.IsUsbConnected ? "USB"
                : device.IsNetworkConnected ? "Network" : string.Empty;
            AppVersion = _systemInfo?.GetAppVersion();
            OperatingSystem = _systemInfo != null ? await _systemInfo.GetOsVersion() : string.Empty;
            Language = _systemInfo?.GetCurrentLanguage();
            Country = _systemInfo?.GetCurrentRegion();
        }
        #endregion

        /// <summary>
        /// Whether feedback was already given for this version; sending is then no longer offered.
        /// </summary>
        public async Task<bool> IsFeedbackAlreadyComplete()
        {
            _feedbackComplete = await _settingsHelper.GetFeedbackQuestionsComplete();
            OnPropertyChanged(nameof(EnableSendFeedback));
            return _feedbackComplete;
        }

        /// <summary>
        /// Sends the ratings and the comment (cut to MaxCharacterCount) with the user's set-up,
        /// keeps that feedback was given, and thanks the user. Without the internet nothing is sent
        /// and ShowInternetError is raised.
        /// </summary>
        public async void SendFeedback(string comment)
        {
            if (!EnableSendFeedback)
            {
                return;
            }
            if (_connectionHelper != null && !_connectionHelper.IsInternetAvailable())
            {
                ShowInternetError = true;
                OnPropertyChanged(nameof(ShowInternetError));
                return;
            }
            try
            {
                if (PrinterName == null)
                {
                    await GetPrinterInformation();
                }
                comment = comment ?? string.Empty;
                var values = new Dictionary<string, string>
                {
                    { "Nps", NPSValue.ToString() },
                    { "EaseOfUse", EaseOfUseValue ?? string.Empty },
                    { "Comment", comment.Length > MaxCharacterCount ? comment.Substring(0, MaxCharacterCount) : comment },
                    { "Printer", PrinterName },
                    { "ConnectionType", ConnectionType },
                    { "OperatingSystem", OperatingSystem },
                    { "Language", Language },
                    { "Country", Country },
                };
                var pdsmq = TrackerSingleton.Instance?.PdsmqApi;
                if (pdsmq != null)
                {
                    await pdsmq.ReportGeneratedAsync(_systemInfo?.GetAppName(), _systemInfo?.GetAppName(), FEEDBACK_REPORT, AppVersion, values);
                }
                _feedbackComplete = await _settingsHelper.SetFeedbackQuestionsComplete();
                OnPropertyChanged(nameof(EnableSendFeedback));
                ShowThankYou = true;
            }
            catch (Exception e)
            {
                _logHelper?.LogException("SendFeedback", e);
            }
        }
    }
}
