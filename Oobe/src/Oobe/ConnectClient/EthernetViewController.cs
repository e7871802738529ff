/*
 * Drives the wizard's ethernet-to-Wi-Fi step. A tab view first shows a yes/no choice and switches
 * to the connect instructions once the view model reports that Yes is selected. Radio clicks write
 * both selections into a shared view model, whose changes come back on the main thread to enable
 * the right button, relabel the middle and right buttons, or show the cancel confirmation.
 * ViewWillAppear runs first-time init only for a new wizard session and subscribes, ViewDidAppear
 * initializes the view model once, and ViewWillDisappear unsubscribes. The middle button opens the
 * Network pane of the system settings and enables the right button, which passes to the view
 * model's next handler.
 */
using System;

using Foundation;
using AppKit;

using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;



namespace Oobe.ConnectClient
{
    [Register("EthernetViewController")]
    public class EthernetViewController : OobeViewController
    {
        #region Private Constants and Variables

        /// <summary>
        /// The values double as tab indexes in WifiBottomTab: Choose is 0 and Connect is 1, so the
        /// enum order must match the tab order in the nib.
        /// </summary>
        private enum EthernetView
        {
            Choose,
            Connect  // Ethernet cable plug in instructions
        };

        private EthernetView _currView;

        /// <summary>
        /// Static, so it outlives this controller: a later instance in the same session skips
        /// FirstTimeInit and keeps the view model's state.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Created by the first instance with its device manager and log helper; every later
        /// instance shares it.
        /// </summary>
        private static OobeEthernetViewModel _vm;
        /// <summary>
        /// Makes the view-model initialization in ViewDidAppear run at most once per controller
        /// instance.
        /// </summary>
        private bool _appeared;

        #endregion Private Constants and Variables

        #region Constructors (Public & Private)

        public EthernetViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public EthernetViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public EthernetViewController() : base("EthernetView", NSBundle.MainBundle)
        {
            Initialize();
        }

        private void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobeEthernetViewModel(_deviceManager, _logHelper);
            }
        }


        #endregion Constructors (Public & Private)

        #region Event Methods (Private)

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            string ethernetToWifiTitle = _resourceInstance.GetString("EthernetToWifiTitle.Text");
            // A missing string is only logged; the null is still assigned to the label below.
            if (ethernetToWifiTitle == null)
            {
                System.Console.WriteLine("!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
            }
            EthernetToWifiTitleText1.StringValue		= ethernetToWifiTitle;

            EthernetDescText.StringValue = _resourceInstance.GetString("EthernetDesc.Text");
            EthernetDescText.Font = NSFont.FromFontName("HPSimplified-Regular", 13.0f);

            EthernetSwitchRbYes.Title = _resourceInstance.GetString("EthernetSwitchRbYes.Content");
            EthernetSwitchRbNo.Title = _resourceInstance.GetString("EthernetSwitchRbNo.Content");

            EthernetToWifiTitleText2.StringValue = _resourceInstance.GetString("MobileToWifiTitle.Text");
            string connectInstructions = _resourceInstance.GetString("NoNetworkToWifiDesc2Mac.Text");
            // Two HTML line breaks separate the joined strings, because the text is rendered by
            // the web-view control rather than a plain text field.
            connectInstructions += "<br><br>";
            connectInstructions += _resourceInstance.GetString("NoNetworkToWifiAfter.Text");

            ConnectInstructions.SetWebViewContent(connectInstructions, true, false, "HPSimplified-Light", 15, 1.7);
            
            _currView = EthernetView.Choose;
            // The double cast turns the enum into a tab index, so Choose selects tab 0.
            WifiBottomTab.SelectAt((nint)(int)_currView);

            // The right button is shown but disabled until the view model reports ShowOkButton or
            // the user presses the middle button.
            Wizard.RightButtonVisible = true;
            Wizard.WizardRightButton.Enabled = false;
        }


        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Unlike the printer-found step, nothing is re-run on return within the same session;
            // the view model keeps its state.
            if ( ! Wizard.OobeSession.Equals(_currentSession) )
            {
                _currentSession = Wizard.OobeSession;
                OobeExtCommandEventArgs e = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(e);
            }

            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                // Skipped if the window's last recorded state is Did_Miniaturize; _appeared is
                // already set, so it is not retried on a later appearance.
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    _vm.Initialize();
                }
            }
        }


        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            _vm.PropertyChanged -= VM_PropertyChanged;
	    }


        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            this.InvokeOnMainThread(() =>
            {
                switch (prop)
                {
                    case "ShowOkButton":
                        {
                            msg += _vm.ShowOkButton.ToString();
                            // Whatever the view model reports overrides the enabled state set in
                            // ViewDidLoad or by the middle button.
                            Wizard.WizardRightButton.Enabled = _vm.ShowOkButton;
                            break;
                        }
                    // Only logged; the radio buttons are not updated from this value.
                    case "YesSelection":
                        {
                            msg += _vm.YesSelection.ToString();
                            break;
                        }
                    case "NoSelection":
                        {
                            msg += _vm.NoSelection.ToString();
                            break;
                        }
                    case "IsYesSelected":
                        {
                            msg += _vm.IsYesSelected.ToString();
                            // Only a true value changes the UI; if Yes is later turned off, the
                            // Connect tab stays selected.
                            if (_vm.IsYesSelected)
                            {
                                Wizard.MiddleButtonText = _resourceInstance.GetString("OpenSettingsButton.Content");
                                Wizard.MiddleButtonVisible = true;

                                Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");
                                Wizard.RightButtonVisible = true;

                                // Disabled again until the user opens Network settings with the
                                // middle button or the view model raises ShowOkButton.
                                Wizard.WizardRightButton.Enabled = false;

                                _currView = EthernetView.Connect;
                                // Connect is index 1, so this shows the second tab with the
                                // connect instructions.
                                WifiBottomTab.SelectAt((nint)(int)_currView);
                            }
                            break;
                        }
                    case "ShowCancelConfirmation":
                        {
                            msg += _vm.ShowCancelConfirmation.ToString();
                            if (_vm.ShowCancelConfirmation) Wizard.DisplayCancelConfirmation(_vm);
                            break;
                        }

                    default:
                        {
                            msg += "unhandled";
                            break;
                        }
                }
            });
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.NextButtonHandler();
        }

        public override void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            // Opening the settings pane is taken as enough to enable the right button, whatever
            // the view model reported.
            SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
            Wizard.WizardRightButton.Enabled = true;
        }

        /// <summary>
        /// Ok confirms the cancel, Install switches to manual install and Cancel only hides the
        /// dialog; any other value does nothing.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if(args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Cancel)
            {
                _vm.HideCancelDialog();
            }
        }

        #endregion Event Methods (Private)

        #region Nib File Outlets and actions (Private)

        [Outlet]
        EmbeddedLinksWKWebView ConnectInstructions { get; set; }

        [Outlet]
        NSTextField EthernetDescText { get; set; }

        [Outlet]
        NSButton EthernetSwitchRbNo { get; set; }

        [Outlet]
        NSButton EthernetSwitchRbYes { get; set; }

        [Outlet]
        NSTextField EthernetToWifiTitleText1 { get; set; }

        [Outlet]
        NSTextField EthernetToWifiTitleText2 { get; set; }

        [Outlet]
        NSTabView WifiBottomTab { get; set; }

        [Action("OnRadio_Checked:")]
        void OnRadio_Checked(NSObject sender)
        {
            // The button's Identifier decides which selection it sets, and the other selection
            // becomes its opposite, so one of them is true; any other identifier leaves both
            // unchanged but still calls the handler.
            NSButton btn = sender as NSButton;
            if (btn.Identifier.Equals("Yes"))
            {
                _vm.YesSelection = btn.State == NSCellStateValue.On;
                _vm.NoSelection = !_vm.YesSelection;
            }
            else if (btn.Identifier.Equals("No"))
            {
                _vm.NoSelection = btn.State == NSCellStateValue.On;
                _vm.YesSelection = !_vm.NoSelection;
            }
            // Runs after both selections are written, so the handler sees a consistent pair.
            _vm.RadioButton_OnCheckedHandler();
        }

        #endregion Nib File Outlets and actions (Private)

        /// <summary>
        /// Disposes each outlet that is still set and then clears it, so a repeat call skips
        /// outlets already released.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (EthernetDescText != null)
            {
                EthernetDescText.Dispose();
                EthernetDescText = null;
            }
            if (EthernetSwitchRbNo != null)
            {
                EthernetSwitchRbNo.Dispose();
                EthernetSwitchRbNo = null;
            }
            if (EthernetSwitchRbYes != null)
            {
                EthernetSwitchRbYes.Dispose();
                EthernetSwitchRbYes = null;
            }
            if (EthernetToWifiTitleText1 != null)
            {
                EthernetToWifiTitleText1.Dispose();
                EthernetToWifiTitleText1 = null;
            }
            if (EthernetToWifiTitleText2 != null)
            {
                EthernetToWifiTitleText2.Dispose();
                EthernetToWifiTitleText2 = null;
            }
            if (ConnectInstructions != null)
            {
                ConnectInstructions.Dispose();
                ConnectInstructions = null;
            }
            if (WifiBottomTab != null)
            {
                WifiBottomTab.Dispose();
                WifiBottomTab = null;
            }

        }
    }

}
