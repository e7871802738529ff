/*
 * Drives the region and language set-up page: SettingsVm loads and saves the printer's settings, a
 * change to either list is remembered until its drop-down closes and then raises the save popup,
 * and the buttons and failure dialogs move on through the setup helper. FirstTimeInit must run
 * before any member that uses the helper, and Initialize reloads the lists and clears any pending
 * change.
 */
using System;
using System.Threading.Tasks;

using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;

using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionsVm.PrinterInformation;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// View model for the region and language step of setup: the printer's settings are read and
    /// written through SettingsVm; a changed choice asks to be saved when its list closes.
    /// </summary>
    public class OobeSetRegionLanguageViewModel : CancelPageViewModel
    {
        private OobeExtCommandEventArgs _oobeArgs;
        private IOobeSetupHelper _oobeSetupHelper;
        private readonly ILogHelper _logger;
        private bool _waitingForData;
        private bool _showSavePopup;
        private bool _waitingForSaveProgress;
        private bool _showEditor;
        private bool _showNonIccFail;
        private bool _showLostConnectionError;
        /// <summary>
        /// Set by either list's change handler and cleared by AskToSave or Initialize, so one
        /// change raises the save popup only once.
        /// </summary>
        private bool _changed;

        public SystemSettingsViewModel SettingsVm { get; }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        public bool ShowSavePopup
        {
            get { return _showSavePopup; }
            set { SetProperty(ref _showSavePopup, value); }
        }

        public bool WaitingForSaveProgress
        {
            get { return _waitingForSaveProgress; }
            set { SetProperty(ref _waitingForSaveProgress, value); }
        }

        public bool ShowEditor
        {
            get { return _showEditor; }
            set { SetProperty(ref _showEditor, value); }
        }

        public bool ShowNonIccFail
        {
            get { return _showNonIccFail; }
            set { SetProperty(ref _showNonIccFail, value); }
        }

        public bool ShowLostConnectionError
        {
            get { return _showLostConnectionError; }
            set { SetProperty(ref _showLostConnectionError, value); }
        }

        /// <summary>
        /// The device manager is only checked here and then handed to SettingsVm, which reads and
        /// writes the printer settings.
        /// </summary>
        public OobeSetRegionLanguageViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobeSetRegionLanguage)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            SettingsVm = new SystemSettingsViewModel(deviceManager, null, logger);
        }

        /// <summary>
        /// Stores the arguments and helper that navigation and SetupSignalingService use, and also
        /// hands them to the base page through HelperObject and ExtensionEventArgs; a null for
        /// either one throws.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            _oobeArgs = oobeArgs ?? throw new ArgumentNullException(nameof(oobeArgs));
            _oobeSetupHelper = oobeArgs.OobeSetupHelper ?? throw new ArgumentNullException("_oobeSetupHelper");
            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;
        }

        public Task<bool> SetupSignalingService()
        {
            return _oobeSetupHelper.SetupSignalingService();
        }

        /// <summary>
        /// WaitingForData stays true for the whole load, and the editor shows only when
        /// SettingsVm.Initialize returns true; clearing _changed first means a reload never leaves
        /// a stale save request behind.
        /// </summary>
        public async Task Initialize()
        {
            _logger.LogEnter();
            WaitingForData = true;
            _changed = false;
            ShowEditor = await SettingsVm.Initialize();
            WaitingForData = false;
            _logger.LogExit(() => $"ShowEditor:{ShowEditor}");
        }

        public void HandleLanguageChanged(int index)
        {
            _changed = true;
        }

        public void HandleCountryChanged(int index)
        {
            _changed = true;
        }

        public void Handle_Lang_DropDownClosed()
        {
            AskToSave();
        }

        public void Handle_CountryRegion_DropDownClosed()
        {
            AskToSave();
        }

        /// <summary>
        /// Example: the user picks a new language, so _changed is set; when the list closes the
        /// popup opens and _changed resets, so closing the list again without a new pick shows
        /// nothing.
        /// </summary>
        private void AskToSave()
        {
            if (_changed)
            {
                _changed = false;
                ShowSavePopup = true;
            }
        }

        /// <summary>
        /// WaitingForSaveProgress covers only the SettingsVm save; the result is logged and not
        /// returned.
        /// </summary>
        public async Task SaveComboBoxChange()
        {
            WaitingForSaveProgress = true;
            bool saved = await SettingsVm.SaveSettings();
            WaitingForSaveProgress = false;
            _logger.LogInfo($"OobeSetRegionLanguageViewModel saved:{saved}");
        }

        /// <summary>
        /// The save was declined: the printer's values are read back into the lists.
        /// </summary>
        public async void HandleCloseButtonClick()
        {
            ShowSavePopup = false;
            await Initialize();
        }

        public void CloseErrorDialogHandler()
        {
            SettingsVm.ShowErrorDialog = false;
        }

        /// <summary>
        /// With no sub context the helper gives the next small-business page, or the offline alert
        /// when the printer is offline.
        /// </summary>
        public void NextButtonHandler()
        {
            _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None), _oobeArgs);
        }

        /// <summary>
        /// Hides the dialog that matches the failure kind, then lets the helper pick the page for
        /// resp; for example Retry stays on this page and Restart starts set-up again.
        /// </summary>
        public void PrinterFailureHandler(PageSubId resp, bool isLostConnection)
        {
            if (isLostConnection)
            {
                ShowLostConnectionError = false;
            }
            else
            {
                ShowNonIccFail = false;
            }
            _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, resp), _oobeArgs);
        }
    }
}
