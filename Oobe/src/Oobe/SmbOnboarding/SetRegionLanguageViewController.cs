/*
 * Runs a wizard page where the user picks the printer's country/region and language from two
 * popups. ViewWillAppear looks up the shared resource instances, creates the view model once,
 * attaches property-change handlers and runs first-time init. The first ViewDidAppear fills the
 * labels and, unless the window was last minimized, starts the signaling service and view-model
 * initialization. The handlers turn view-model flags into KVO-exported properties, popup state and
 * dialogs. PopupItem_Selected writes each pick back to the settings view model, which can raise
 * the save prompt shown by ShowSaveDialog. ViewWillDisappear removes the view-model handlers.
 */
using System;
using System.Linq;

using Foundation;
using AppKit;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using System.ComponentModel;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using Gotham_Common;
using HPResourceInstance.Abstractions;
using IXVEVO.DataCollection;
using Newtonsoft.Json;
using StandardStyles;

namespace Oobe.SmbOnboarding
{
	[Register ("SetRegionLanguageViewController")]
	public class SetRegionLanguageViewController : OobeViewController
	{
        /// <summary>
        /// Static, so one value is shared by every instance of this page; it is reset from
        /// Wizard.OobeSession each time the page is about to appear.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Makes the label setup and view-model initialization in ViewDidAppear run only on the
        /// first appearance.
        /// </summary>
        private bool _appeared;
        private OobeSetRegionLanguageViewModel _vm;
        /// <summary>
        /// Positions of the current region and language in their source lists, set from the user's
        /// pick or from where the selected value sits in the list.
        /// </summary>
        private int _regionNdx;
        private int _languageNdx;
        private bool _nonICCShowed;
        /// <summary>
        /// Static and looked up lazily, so the first appearance of any instance resolves these and
        /// later instances reuse them.
        /// </summary>
        private static IResourceInstance _settingsResourceInstance;
        private static IResourceInstance _infoResourceInstance;

        /// <summary>
        /// Filled by PopupItem_Selected with the region or the language wording, depending on which
        /// popup changed, and shown by ShowSaveDialog; empty until a pick is made.
        /// </summary>
        private string _alertTitle = string.Empty;
        private string _alertText = string.Empty;

        private bool _detailsLoaded;
        /// <summary>
        /// Each exported property wraps its write in WillChangeValue/DidChangeValue so that
        /// bindings observing the key are told of the change.
        /// </summary>
        [Export("DetailsLoaded")]
        public bool DetailsLoaded
        {
            get
            {
                return _detailsLoaded;
            }
            set
            {
                WillChangeValue("DetailsLoaded");
                _detailsLoaded = value;
                DidChangeValue("DetailsLoaded");
            }
        }

        private bool _showEditor;
        [Export("ShowEditor")]
        public bool ShowEditor
        {
            get
            {
                return _showEditor;
            }
            set
            {
                WillChangeValue("ShowEditor");
                _showEditor = value;
                DidChangeValue("ShowEditor");
            }
        }

        private bool _waitingForDataProgress;
        [Export("WaitingForDataProgress")]
        public bool WaitingForDataProgress
        {
            get
            {
                return _waitingForDataProgress;
            }
            set
            {
                WillChangeValue("WaitingForDataProgress");
                _waitingForDataProgress = value;
                DidChangeValue("WaitingForDataProgress");
            }
        }

        private bool _waitingForPreferences;
        /// <summary>
        /// Besides notifying observers, this setter locks both popups while a save is pending, then
        /// restores their enabled state from the settings view model; _vm and both outlets must
        /// already exist when it is set.
        /// </summary>
        [Export("WaitingForPreferences")]
        public bool WaitingForPreferences
        {
            get
            {
                return _waitingForPreferences;
            }
            set
            {
                WillChangeValue("WaitingForPreferences");
                _waitingForPreferences = value;
                DidChangeValue("WaitingForPreferences");
                if(_waitingForPreferences)
                {
                    RegionPopup.Enabled = false;
                    LanguagePopup.Enabled = false;
                }
                else
                {
                    RegionPopup.Enabled = _vm.SettingsVm.SetCountryEnabled;
                    LanguagePopup.Enabled = _vm.SettingsVm.SetLanguageEnabled;
                }
            }
        }

        private bool _preferencesLoaded;
        [Export("PreferencesLoaded")]
        public bool PreferencesLoaded
        {
            get
            {
                return _preferencesLoaded;
            }
            set
            {
                WillChangeValue("PreferencesLoaded");
                _preferencesLoaded = value;
                DidChangeValue("PreferencesLoaded");
            }
        }

        private string _preferencesTitleText;
        [Export("PreferencesTitleText")]
        public string PreferencesTitleText
        {
            get
            {
                return _preferencesTitleText;
            }
            set
            {
                WillChangeValue("PreferencesTitleText");
                _preferencesTitleText = value;
                DidChangeValue("PreferencesTitleText");
            }
        }

        private string _printerLanguageText;
        [Export("PrinterLanguageText")]
        public string PrinterLanguageText
        {
            get
            {
                return _printerLanguageText;
            }
            set
            {
                WillChangeValue("PrinterLanguageText");
                _printerLanguageText = value;
                DidChangeValue("PrinterLanguageText");
            }
        }

        private string _countryRegionText;
        [Export("CountryRegionText")]
        public string CountryRegionText
        {
            get
            {
                return _countryRegionText;
            }
            set
            {
                WillChangeValue("CountryRegionText");
                _countryRegionText = value;
                DidChangeValue("CountryRegionText");
            }
        }

        /// <summary>
        /// Outlets wired from the XIB; they are null until the view is loaded.
        /// </summary>
        [Outlet]
        NSTextField LanguageLabel { get; set; }

        [Outlet]
        PopupButtonWithBorder LanguagePopup { get; set; }

        [Outlet]
        NSTextField MessageLabel { get; set; }

        [Outlet]
        NSTextField RegionLabel { get; set; }

        [Outlet]
        TitleText RegionLanguageTitle { get; set; }

        [Outlet]
        PopupButtonWithBorder RegionPopup { get; set; }

		#region Constructors
	
		// Called when created from unmanaged code
		public SetRegionLanguageViewController(IntPtr handle) : base(handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public SetRegionLanguageViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public SetRegionLanguageViewController () : base ("NSView", NSBundle.MainBundle)
		{
			Initialize ();
		}
		#endregion

		// Shared initialization code
		void Initialize ()
		{
		}

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Resource lookups happen only on the first appearance of any instance, because the
            // fields are static.
            if (_settingsResourceInstance == null)
                _settingsResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterSettings);
            if (_infoResourceInstance == null)
                _infoResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterInformation);
            // The view model is built once and kept, so its state survives the page hiding and
            // showing again.
            if (_vm == null)
                _vm = new OobeSetRegionLanguageViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);

            // Cleared before the handlers are attached, so resetting the flag cannot raise an
            // error dialog.
            _vm.SettingsVm.ShowErrorDialog = false;
            // Handlers are added on every appearance; without the matching removal in
            // ViewWillDisappear each return to the page would add another subscription and every
            // change would be handled more than once.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.SettingsVm.PropertyChanged += SettingsVm_PropertyChanged;
            _vm.SettingsVm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
            _currentSession = Wizard.OobeSession;

            OobeExtCommandEventArgs args = Wizard.OobeCommandArgs;
            // The wizard's command arguments seed the view model before the view has appeared.
            _vm.FirstTimeInit(args);
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                //setup the text box labels based on resouce descriptors
                //set the group box label
                RegionLanguageTitle.StringValue = _resourceInstance.GetString("LanguageRegionTitle.Text");
                MessageLabel.StringValue = _resourceInstance.GetString("LanguageRegionText.Text");

                //set the country/region label
                RegionLabel.StringValue = _resourceInstance.GetString("CountryRegionLbl.Text");
                // Each label and its popup share one visibility, driven by the settings view
                // model's Show flags.
                RegionLabel.Hidden = !_vm.SettingsVm.ShowSetCountry;
                RegionPopup.Hidden = RegionLabel.Hidden; ;
                RegionPopup.ToolTip = _resourceInstance.GetString("CountryRegionHint.Text");

                //set the language label
                LanguageLabel.StringValue = _resourceInstance.GetString("LanguageLbl.Text");
                LanguageLabel.Hidden = !_vm.SettingsVm.ShowSetLanguage;
                LanguagePopup.Hidden = LanguageLabel.Hidden;
                LanguagePopup.ToolTip = _resourceInstance.GetString("LanguageHint.Text");

                // The initial enabled state comes from the settings view model; later changes
                // arrive through SettingsVm_PropertyChanged.
                RegionPopup.Enabled = _vm.SettingsVm.SetCountryEnabled;
                LanguagePopup.Enabled = _vm.SettingsVm.SetLanguageEnabled;

                // When the last window state was Did_Miniaturize, both awaited setup steps are
                // skipped.
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.SetupSignalingService();
                    await _vm.Initialize();
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.SettingsVm.PropertyChanged -= SettingsVm_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        #region Event Handlers

        /// <summary>
        /// The property name is read here, but the UI work is marshalled to the main thread because
        /// view-model events may be raised on other threads. Names are matched with nameof against
        /// _vm members, so any property not listed only falls into default.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            var msg = $"Property {prop} : ";

            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case nameof(_vm.WaitingForData):
                        msg += _vm.WaitingForData.ToString();
                        WaitingForDataProgress = _vm.WaitingForData;

                        // The Next button is made visible once loading finishes and is not hidden
                        // again here.
                        if (!_vm.WaitingForData)
                            Wizard.RightButtonVisible = true;
                        break;
                    case nameof(_vm.ShowSavePopup):
                        msg += _vm.ShowSavePopup.ToString();
                        if (_vm.ShowSavePopup)
                            ShowSaveDialog();
                        break;
                    case nameof(_vm.WaitingForSaveProgress):
                        msg += _vm.WaitingForSaveProgress.ToString();
                        WaitingForPreferences = _vm.WaitingForSaveProgress;
                        break;
                    case nameof(_vm.ShowEditor):
                        msg += _vm.ShowEditor.ToString();
                        ShowEditor = _vm.ShowEditor;

                        break;
                    case nameof(_vm.ShowCancelConfirmation):
                        // The flag is read through CancelPageViewModel; a true value hands the
                        // view model to the wizard's cancel dialog, whose answer returns through
                        // HandleConfirmCancelClick.
                        msg += ((CancelPageViewModel)_vm).ShowCancelConfirmation.ToString();
                        if (((CancelPageViewModel)_vm).ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }

                        break;
                    case nameof(_vm.ShowNonIccFail):
                        msg += _vm.ShowNonIccFail.ToString();
                        if (_vm.ShowNonIccFail)
                        {
                            // A display event is recorded for analytics before the modal is shown.
                            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.Display, "RegionLangNonIccModal", "HardwareSetup-v01", 
                               "/OobeSetRegionLanguage/");
                            // Waits for the user's answer in the unsupported-printer dialog and
                            // passes the resulting PageSubId to PrinterFailureHandler with false;
                            // the lost-connection case passes true.
                            PageSubId PrinterFailure = await ShowNonIccDialog(null, null, false);
                            _vm.PrinterFailureHandler(PrinterFailure, false);
                        }
                        break;
                    case nameof(_vm.ShowLostConnectionError):
                        msg += _vm.ShowLostConnectionError.ToString();
                        if (_vm.ShowLostConnectionError)
                        {
                            PageSubId LostConnection = await ShowLostConnectionDialog(null, null, PageId.OobeSetRegionLanguage);
                            _vm.PrinterFailureHandler(LostConnection, true);
                        }
                        break;
                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// Turns settings view-model changes into popup, label and dialog state. It runs on the
        /// thread that raised the event, and the message it builds is written to debug output after
        /// the switch.
        /// </summary>
        private async void SettingsVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A local copy of _vm is checked for null, so events that arrive with no view model
            // are dropped.
            var vm = _vm;
            if (vm == null)
                return;

            var settings = vm.SettingsVm;

            var msg = $"{nameof(SettingsVm_PropertyChanged)}: {e.PropertyName}= ";
            switch (e.PropertyName)
            {
                case nameof(settings.ShowPreference):
                    msg += settings.ShowPreference.ToString();
                    // ShowPreference and ShowSetLanguage both write PreferencesLoaded, so
                    // whichever of them changes last decides its value.
                    PreferencesLoaded = settings.ShowPreference;

                    break;
                case nameof(settings.ShowSystemSettingsNotSupported):
                    msg += settings.ShowSystemSettingsNotSupported.ToString();
                    // A change to true raises the unsupported-printer dialog; any change unlocks
                    // the popups.
                    if (settings.ShowSystemSettingsNotSupported)
                        _vm.ShowNonIccFail = true;
                    WaitingForPreferences = false;

                    break;
                case nameof(settings.SetCountryEnabled):
                    msg += settings.SetCountryEnabled.ToString();
                    RegionPopup.Enabled = settings.SetCountryEnabled;

                    break;
                case nameof(settings.SetLanguageEnabled):
                    msg += settings.SetLanguageEnabled.ToString();
                    LanguagePopup.Enabled = settings.SetLanguageEnabled;

                    break;
                case nameof(settings.ShowSetCountry):
                    msg += settings.ShowSetCountry.ToString();
                    RegionLabel.Hidden = !settings.ShowSetCountry;
                    RegionPopup.Hidden = RegionLabel.Hidden; 
                    break;
                case nameof(settings.ShowSetLanguage):
                    msg += settings.ShowSetLanguage.ToString();
                    PreferencesLoaded = settings.ShowSetLanguage;
                    LanguageLabel.Hidden = !settings.ShowSetLanguage;
                    LanguagePopup.Hidden = LanguageLabel.Hidden;
                    break;
                // Empty or null selections are ignored, so clearing a value does not rebuild the
                // popup.
                case nameof(settings.SelectedCountryAndRegion):
                    if (!String.IsNullOrEmpty(settings.SelectedCountryAndRegion))
                    {
                        msg += settings.SelectedCountryAndRegion;
                        UpdateRegionCombo();
                    }
                    break;
                case nameof(settings.SelectedLang):
                    if (!String.IsNullOrEmpty(settings.SelectedLang))
                    {
                        msg += settings.SelectedLang;
                        UpdateLanguageCombo();
                    }
                    break;
                case nameof(settings.ShowErrorDialog):
                    msg += settings.ShowErrorDialog.ToString();
                    if(settings.ShowErrorDialog)
                    {
                        // The error alert has only a Close button; when its Ok result comes back,
                        // the view model is told the dialog is closed. A null result skips that
                        // call.
                        var errorAlert = new AlertArguments(AlertStyle.Error, settings.ErrorTitle, settings.ErrorMessage);
                        errorAlert.AddButton(AlertButtonStyle.Primary, _infoResourceInstance.GetString("Close.Content"), (int)AlertResult.Ok, true);
                        var result = await DisplayAlert(errorAlert);
                        if (result != null && (AlertResult)result.Value == AlertResult.Ok)
                            _vm.CloseErrorDialogHandler();
                    }
                    break;
                default:
                    msg += "not handled";
                    break;
            }
            System.Diagnostics.Debug.WriteLine(msg);
        }

        /// <summary>
        /// Asks whether to save the region or language change to the printer, using the wording
        /// stored by PopupItem_Selected. Yes clears the popup and error flags, re-enables both
        /// popups and then awaits the save. Cancel goes to HandleCloseButtonClick. A null result
        /// does nothing.
        /// </summary>
        private async void ShowSaveDialog()
        {
            //we need to prompt the customer to save to the printer
            var alert = new AlertArguments(AlertStyle.Question, _alertTitle, _alertText);
            alert.AddButton(AlertButtonStyle.Primary, _infoResourceInstance.GetString("Save.Content"), (int)AlertResult.Yes, true);
            alert.AddButton(AlertButtonStyle.Secondary, _infoResourceInstance.GetString("Cancel.Content"), (int)AlertResult.Cancel, true);
            var result = await DisplayAlert(alert);

            if (result != null)
            {
                switch ((AlertResult)result.Value)
                {
                    case AlertResult.Yes:
                        _vm.ShowSavePopup = false;
                        _vm.SettingsVm.ShowErrorDialog = false;
                        _vm.SettingsVm.SetCountryEnabled = true;
                        _vm.SettingsVm.SetLanguageEnabled = true;
                        await _vm.SaveComboBoxChange();
                        break;
                    case AlertResult.Cancel:
                        _vm.HandleCloseButtonClick();
                        break;
                    case AlertResult.Ok:
                        _vm.CloseErrorDialogHandler();
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the region popup from CountriesSource, then swaps the last entry for the
        /// localized hint text. For example, sources [A, B, C] give items A, B, C, then A, B, and
        /// finally A, B, hint. The last source slot therefore shows as the hint. An empty source
        /// list raises the unsupported-printer flag instead.
        /// </summary>
        private void UpdateRegionCombo()
        {
            if (_vm != null && _vm.SettingsVm.CountriesSource.Any())
            {
                RegionPopup.RemoveAllItems();
                foreach (var countryItem in _vm.SettingsVm.CountriesSource)
                {
                    RegionPopup.AddItem(new NSString(countryItem));
                }
                RegionPopup.RemoveItem(RegionPopup.ItemCount - 1);
                RegionPopup.AddItem(_resourceInstance.GetString("CountryRegionHint.Text"));

                // The popup is moved to the selected value only when that value exists in the
                // list, and the Next button is re-evaluated then.
                if (_vm.SettingsVm.CountriesSource.Contains(_vm.SettingsVm.SelectedCountryAndRegion))
                {
                    _regionNdx = _vm.SettingsVm.CountriesSource.IndexOf(_vm.SettingsVm.SelectedCountryAndRegion);
                    RegionPopup.SelectItem(_regionNdx);
                    UpdateContinueButton();
                }
            }
            else
            {
                _vm.ShowNonIccFail = true;
            }
        }

        /// <summary>
        /// Does the same for languages: rebuild from LanguagesSource, put the hint text in the last
        /// slot, and select the current language if it is in the list.
        /// </summary>
        private void UpdateLanguageCombo()
        {
            if (_vm != null && _vm.SettingsVm.LanguagesSource.Any())
            {
                LanguagePopup.RemoveAllItems();
                foreach (var langItem in _vm.SettingsVm.LanguagesSource)
                {
                    LanguagePopup.AddItem(new NSString(langItem));
                }
                LanguagePopup.RemoveItem(LanguagePopup.ItemCount - 1);
                LanguagePopup.AddItem(_resourceInstance.GetString("LanguageHint.Text"));

                if (_vm.SettingsVm.LanguagesSource.Contains(_vm.SettingsVm.SelectedLang))
                {
                    _languageNdx = _vm.SettingsVm.LanguagesSource.IndexOf(_vm.SettingsVm.SelectedLang);
                    LanguagePopup.SelectItem(_languageNdx);
                    UpdateContinueButton();
                }
            }
            else
            {
                _vm.ShowNonIccFail = true;
            }
        }

        /// <summary>
        /// Next is enabled only when neither selection sits at the last index, which is the hint
        /// slot. For example, with three languages and SelectedLang at index 2, lang equals langMax
        /// and Next is disabled. A value not in the list gives an IndexOf of -1, which does not
        /// equal the max and counts as a valid choice.
        /// </summary>
        private void UpdateContinueButton()
        {
            var lang = _vm.SettingsVm.LanguagesSource.IndexOf(_vm.SettingsVm.SelectedLang);
            var langMax = _vm.SettingsVm.LanguagesSource.Count - 1;
            var countryMax = _vm.SettingsVm.CountriesSource.Count - 1;
            var country = _vm.SettingsVm.CountriesSource.IndexOf(_vm.SettingsVm.SelectedCountryAndRegion);
            Wizard.WizardRightButton.Enabled = (country != countryMax && lang != langMax);
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Exceptions from the Next handler are logged with their message and not rethrown.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            try
            {
                _vm.NextButtonHandler();
            }
            catch (Exception x) { _logHelper?.LogException(() => { return $"SetRegionLanguageViewController-HandleRightButtonClick" + x.Message; }, x); }
        }
        
        /// <summary>
        /// Maps the wizard's cancel-confirmation answer to the view model: Ok confirms the cancel,
        /// Install starts a manual install and Cancel hides the dialog; other values are ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            switch (args.Value)
            {
                case ConfirmCancelResponse.Ok:
                    _vm.CancelConfirmedHandler();
                    break;
                case ConfirmCancelResponse.Install:
                    _vm.ManualInstallHandler();
                    break;
                case ConfirmCancelResponse.Cancel:
                    _vm.HideCancelDialog();
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Tells the two popups apart by their Identifier and records the pick. The save-prompt
        /// wording is chosen first, so a prompt raised by the change shows the right text.
        /// </summary>
        [Action("PopupItem_Selected:")]
        void PopupItem_Selected(NSObject sender)
        {
            if(sender is NSPopUpButton popup)
            {
                var id = popup.Identifier;
                var itemNdx = (int)popup.IndexOfSelectedItem;
                if(id.Equals("LanguagePopupId"))
                {
                    _alertTitle = _infoResourceInstance.GetString("SetLanguage_Title");
                    _alertText = _infoResourceInstance.GetString("SetLanguage_Body");

                    // The range check stops -1 or out-of-range indexes from reaching the list. The
                    // hint item at the last index is still in range, so picking it selects the
                    // last source entry, which UpdateContinueButton treats as no choice.
                    if (itemNdx >= 0 && _vm.SettingsVm.LanguagesSource.Count > itemNdx)
                        _vm.SettingsVm.SelectedLang = _vm.SettingsVm.LanguagesSource[itemNdx];

                    // The stored index and the view-model calls receive itemNdx even when the
                    // range check above skipped the write, so they can see -1.
                    _languageNdx = itemNdx;
                    _vm.HandleLanguageChanged(itemNdx);
                    _vm.Handle_Lang_DropDownClosed();
                    
                }
                else if(id.Equals("RegionPopupId"))
                {
                    _alertTitle = _infoResourceInstance.GetString("SetCountry_Title");
                    _alertText = _infoResourceInstance.GetString("SetCountry_Body");

                    if (itemNdx >= 0 && _vm.SettingsVm.CountriesSource.Count > itemNdx)
                        _vm.SettingsVm.SelectedCountryAndRegion = _vm.SettingsVm.CountriesSource[itemNdx];

                    _regionNdx = itemNdx;
                    _vm.HandleCountryChanged(itemNdx);
                    _vm.Handle_CountryRegion_DropDownClosed();
                }
            }
        }

        /// <summary>
        /// Disposes each designer outlet that is set and nulls it, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (RegionLanguageTitle != null)
            {
                RegionLanguageTitle.Dispose();
                RegionLanguageTitle = null;
            }

            if (LanguageLabel != null)
            {
                LanguageLabel.Dispose();
                LanguageLabel = null;
            }

            if (LanguagePopup != null)
            {
                LanguagePopup.Dispose();
                LanguagePopup = null;
            }

            if (MessageLabel != null)
            {
                MessageLabel.Dispose();
                MessageLabel = null;
            }

            if (RegionLabel != null)
            {
                RegionLabel.Dispose();
                RegionLabel = null;
            }

            if (RegionPopup != null)
            {
                RegionPopup.Dispose();
                RegionPopup = null;
            }
        }
    }
}
