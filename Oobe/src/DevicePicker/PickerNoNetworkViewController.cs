/*
 * Drives the screen shown when the computer has no network connection. It fills its labels from a
 * shared resource instance and lets the user open network settings, continue, or go back.
 * OnNavigatedTo must run first: it supplies the DevicePickerVm, subscribes to its property changes
 * and captures the title bar. ViewDidAppear then attaches the title bar's navigation handler, and
 * ViewDidDisappear detaches both handlers unless the window was only miniaturized. A
 * ShowContinueButton change swaps the enabled and disabled Continue buttons, and the button and
 * Back actions delegate to the picker view model.
 */
using System;
using IXVEVO.CoreVm;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using Gotham_Common;
using System.ComponentModel;
using HPResourceInstance.Abstractions;
using Gotham_CustomControls;
using Gotham_Mac;

namespace DevicePicker
{
	[Register("PickerNoNetworkViewController")]
    public partial class PickerNoNetworkViewController : BaseViewController
    {
        DevicePickerVm _pickerVm;
        /// <summary>
        /// Static, so every instance shares one lookup, done by the first Initialize; ViewDidLoad
        /// depends on it being set.
        /// </summary>
        static IResourceInstance _resourceInstance;
        private MacShellTitleBar _shellTitleBar;
        public PickerNoNetworkViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PickerNoNetworkViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(ResourceModuleId.DevicePicker);
            }
            // The toolbar for this screen shows only the navigation and title items.
            ToolbarItems = new System.Collections.Generic.List<ToolbarItem>
            {
                ToolbarItem.Navigation,
                ToolbarItem.Title
            };
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            HeaderText.StringValue = _resourceInstance.GetString("ConnectComputerToNetwork.Text");
            InformationText.StringValue = _resourceInstance.GetString("ConnectComputerToWifi.Text");
            InformationText.Font = NSFont.FromFontName("HPSimplified-Light", InformationText.Font.PointSize);
            // The numbered step labels hold code points drawn with the glyph font; each font is
            // rebuilt at the field's existing point size so only the typeface changes.
            BoxOneLabel.StringValue = "\uE86D";
            BoxOneLabel.Font = NSFont.FromFontName("HPGlyph-Regular", BoxOneLabel.Font.PointSize);
            string boxOneString = _resourceInstance.GetString("SelectOpenNetworkSettings_Mac.Text");
            // The text goes through the attributed-string helper at the field's current size
            // rather than being assigned as plain text.
            BoxOneInfoText.AttributedStringValue = Gotham_CustomControls.StringHelper.GetBoldedAttributedString(boxOneString, BoxOneInfoText.Font.PointSize, true, true);
            BoxOneNetworkButton.Title = _resourceInstance.GetString("OpenNetworkSettingsButton_Mac.Content");
            BoxTwoLabel.StringValue = "\uE86E";
            BoxTwoLabel.Font = NSFont.FromFontName("HPGlyph-Regular", BoxTwoLabel.Font.PointSize);
            BoxTwoInfoText.StringValue = _resourceInstance.GetString("SelectShowAvailableNetworks_Mac.Text");
            BoxTwoInfoText.Font = NSFont.FromFontName("HPSimplified-Light", BoxTwoInfoText.Font.PointSize);
            BoxThreeLabel.StringValue = "\uE86F";
            BoxThreeLabel.Font = NSFont.FromFontName("HPGlyph-Regular", BoxThreeLabel.Font.PointSize);
            BoxThreeInfoText.StringValue = _resourceInstance.GetString("ChooseWifiToConnect.Text");
            BoxThreeInfoText.Font = NSFont.FromFontName("HPSimplified-Light", BoxThreeInfoText.Font.PointSize);
            string bottomContinueString = _resourceInstance.GetString("AfterConnectingToWifi.Text");
            BottomContinueText.Font = NSFont.FromFontName("HPSimplified-Light", BottomContinueText.Font.PointSize);
            BottomContinueText.AttributedStringValue = Gotham_CustomControls.StringHelper.GetBoldedAttributedString(bottomContinueString, BottomContinueText.Font.PointSize, false, true);
            BottomNoteText.StringValue = _resourceInstance.GetString("Ethernet_note.Text");
            BottomNoteText.Font = NSFont.FromFontName("HPSimplified-Light", BottomNoteText.Font.PointSize);
            ContinueButton.Title = _resourceInstance.GetString("ContinueButton.Content");
            // Both buttons carry the same title because only one is visible at a time, toggled by
            // PickerNoNetwork_PropertyChanged.
            ContinueButtonDisabled.Title = _resourceInstance.GetString("ContinueButton.Content");
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            // Handlers stay attached while the window is merely miniaturized so they still work
            // when it is restored; _pickerVm must already be set by OnNavigatedTo.
            if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
            {
                if (_shellTitleBar != null)
                {
                    _shellTitleBar.NavigationEvent -= VmNavigationHandler;
                }
                _pickerVm.PropertyChanged -= PickerNoNetwork_PropertyChanged;
            }
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if(_shellTitleBar != null)
            {
                // Removing before adding keeps exactly one subscription across repeated
                // appearances; the title bar is null until OnNavigatedTo has run.
                _shellTitleBar.NavigationEvent -= VmNavigationHandler;
                _shellTitleBar.NavigationEvent += VmNavigationHandler;
            }
        }

        public void OnNavigatedTo(object args)
		{
			if (args != null)
			{
				// Expects a DevicePickerVm; a null args leaves the earlier state untouched.
				_pickerVm = args as DevicePickerVm;
				_pickerVm.PropertyChanged += PickerNoNetwork_PropertyChanged;
                _shellTitleBar = (MacShellTitleBar)_pickerVm.ShellTitleBar;
			}
		}

		public async override Task<bool> HandleToolbarNavigation(NavDirection direction)
		{
			// Back first signals a back override, then resumes picking with false. The method
			// reports true for every direction.
			if (direction == NavDirection.Back)
			{
                _pickerVm.BackOverideHandler(new IXVEVO.ExtensionViewModels.CommonUi.BackEventOverrideArgs());
                await _pickerVm.ResumePicking(false);
			}
			return true;
		}

        void PickerNoNetwork_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowContinueButton")
            {
                // Keeps exactly one of the two Continue buttons visible, matching the view model
                // flag.
                if (_pickerVm.ShowContinueButton)
                {
                    ContinueButtonDisabled.Hidden = true;
                    ContinueButton.Hidden = false;
                }
                else
                {
                    ContinueButtonDisabled.Hidden = false;
                    ContinueButton.Hidden = true;
                }
            }
        }

        private void VmNavigationHandler(object sender, MacShellTitleBar.NavigationEventArgs e)
        {
            // Forwards the title bar's page and parameter as a navigation command.
            RaiseNavigationCommandEvent(e.Page, new NavigationCommandArgs(e.Page, param: e.Param));
        }

        #region Toolbar Action
        async partial void ContinueButtonAction(PrimaryButton sender) 
        {
            await _pickerVm.NoNetworkContinueHandler();
        }

        partial void BoxOneNetworkButtonAction(SecondaryButton sender)
        {
            // Opens the Network pane of System Preferences, then lets the view model record that
            // settings were opened.
            Gotham_Mac.SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(Gotham_Mac.SysPrefsAppUtils.SysPrefsPanes.Network);
            _pickerVm.OpenNetworkSettings();
        }
        #endregion
    }
}
