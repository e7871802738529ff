/*
 * Drives the no-network setup page, a tab view whose first tab asks whether to connect to a
 * network and whose second shows connection steps. A view model held in a static field is shared
 * by every instance. Radio and wizard button clicks push choices into it, and it reports back
 * through PropertyChanged, handled on the main thread to switch tabs, change the title and enable
 * wizard buttons. The subscription lasts only from ViewWillAppear to ViewWillDisappear, and the
 * view model is seeded with command arguments whenever the wizard's session Guid changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Logger;
using ObjCRuntime;

namespace Oobe.ConnectClient
{
	[Register("NoNetworkViewController")]
	public partial class NoNetworkViewController : OobeViewController
	{
		/// <summary>
		/// This field is static like _vm, so a new controller for the same session does not seed
		/// the view model again.
		/// </summary>
		static Guid _currentSession;

		static OobeNoNetworkViewModel _vm;
		bool _appeared;

		public NoNetworkViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created from unmanaged code
		[Export("initWithCoder:")]
		public NoNetworkViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		public NoNetworkViewController() : base("NoNetworkView", NSBundle.MainBundle)
		{
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
            // The view model is created once per process, and later instances reuse it and its
            // state.
            if (_vm == null)
            {
                _vm = new OobeNoNetworkViewModel(_deviceManager, _logHelper);
            }
		}

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

			NoNetworkTitleText.StringValue = _resourceInstance.GetString("ComputerNotConnected.Text");
			ChooseDescription.StringValue = _resourceInstance.GetString("PrinterSetupEasier.Text");
			YesRadio.Title = _resourceInstance.GetString("YesConnectToNetwork.Content");
			NoRadio.Title = _resourceInstance.GetString("NoContinue.Content");

			var msg = _resourceInstance.GetString("NoNetworkToWifiDesc2Mac.Text");
			// The two resource texts are joined as HTML with a blank line between them, because
			// the web view renders markup.
			msg += "<br><br>";
			msg += _resourceInstance.GetString("NoNetworkToWifiAfter.Text");
			ConnectInstructions.SetWebViewContent(msg, true, false, "HPSimplified-Light", 15, 1.7);

            foreach (NSTabViewItem tvi in TabController.Items)
            {
                // Layer backing must be turned on before Layer is used; each tab's view is then
                // painted white.
                tvi.View.WantsLayer = true;
                tvi.View.Layer.BackgroundColor = NSColor.White.CGColor;
            }

            // The page starts on the first tab, the yes/no choice; ShowConnectToNetworkPage moves
            // it to the second.
            TabController.SelectAt(0);
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;

                var oobeArgs = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(oobeArgs);
            }

            // The handler is added on every appearance and removed in ViewWillDisappear; without
            // that removal, each return to this page would add another handler.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;

                // The view model's Initialize runs only on the first appearance, and not at all if
                // the window's last state was miniaturized.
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

        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = $"Property {prop} : ";


            // InvokeOnMainThread waits for the block to finish, so msg already holds the appended
            // value when it is written to the console below.
            InvokeOnMainThread(() =>
            {
                switch (prop)
                {
                    case ("ShowOKButton"):
                        msg += _vm.ShowOKButton.ToString();
                        // The right button is enabled only while the Choose tab is showing; a
                        // false value leaves it as it was.
                        if (_vm.ShowOKButton && TabController.Selected.Label.Equals("Choose"))
                        {
                            Wizard.WizardRightButton.Enabled = _vm.ShowOKButton;
                        }
                        break;

                    case ("ShowConnectToNetworkPage"):
                        msg += _vm.ShowConnectToNetworkPage.ToString();
						if (_vm.ShowConnectToNetworkPage)
						{
							NoNetworkTitleText.StringValue = _resourceInstance.GetString("MobileToWifiTitle.Text");
							Wizard.MiddleButtonVisible = true;
							Wizard.WizardMiddleButton.Enabled = true;
							// Next stays disabled on the instructions tab until the middle button
							// opens the Network preferences.
							Wizard.WizardRightButton.Enabled = false;
							TabController.SelectAt(1);
						}
						else
						{
							NoNetworkTitleText.StringValue = _resourceInstance.GetString("ComputerNotConnected.Text");
							TabController.SelectAt(0);
						}
						break;

                    case ("ShowCancelConfirmation"):
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    default:
                        msg += "unhandled";
                        break;
                }
            });
           Console.WriteLine(msg);
        }

        /// <summary>
        /// Responses other than Ok, Install and Keep are ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Keep)
            {
                _vm.HideCancelDialog();
            }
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
			SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
			Wizard.WizardRightButton.Enabled = true;
		}

        partial void OnRadio_Click(NSObject sender)
        {
            NSButton btn = sender as NSButton;
            // Tag 0 is the yes radio and tag 1 the no radio. The two flags are always set opposite
            // to each other, so exactly one choice is recorded before RadioButtonHandler runs.
            if (btn.Tag == 0)
            {
                _vm.YesConnectToNetworkSelected = btn.State == NSCellStateValue.On;
				_vm.NoThanksSelected = !_vm.YesConnectToNetworkSelected;
            }
            else if (btn.Tag == 1)
            {
                _vm.NoThanksSelected = btn.State == NSCellStateValue.On;
                _vm.YesConnectToNetworkSelected = !_vm.NoThanksSelected;
            }

            _vm.RadioButtonHandler();
        }

		partial void OpenSettingsButton_Clicked(NSObject sender)
		{
            SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
			// Setting ShowOKButton lets VM_PropertyChanged enable the right button, if the view
			// model reports the change while the Choose tab is shown.
			_vm.ShowOKButton = true;
		}
	}
}
