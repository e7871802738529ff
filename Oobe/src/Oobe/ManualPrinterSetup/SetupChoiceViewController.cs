/*
 * Shows a setup-choice screen with Wi-Fi, USB and network cards, and forwards card clicks, help
 * clicks and wizard navigation buttons to a view model that every instance shares through a static
 * field. The view model is created once. It is re-seeded with the wizard's command arguments only
 * when the wizard reports a new session. Its Initialize runs on a controller's first appearance
 * unless the window was last miniaturized. While the view is visible, the controller watches the
 * view model's ShowCancelConfirmation. Help actions record which help to show before the segue
 * passes it to the help dialog, and when the Wi-Fi option is hidden, layout constraints widen the
 * two remaining cards.
 */
using System;

using AppKit;
using CoreGraphics;

using Foundation;

using Gotham_Common;
using Gotham_CustomControls;

using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

using HPResourceInstance.Abstractions;

using DryIoc;
using System.ComponentModel;
using StandardStyles;

namespace Oobe.ManualPrinterSetup
{
    [Register("SetupChoiceViewController")]
    public class SetupChoiceViewController : OobeViewController
    {
        /// <summary>
        /// Last wizard session seen by any instance; ViewWillAppear compares against it so
        /// FirstTimeInit runs once per session rather than on every appearance.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Replaced from the wizard's command arguments each time a new session is detected.
        /// </summary>
        IOobeSetupHelper _oobeSetupHelper;
        /// <summary>
        /// Static, so every instance of this controller drives the same view model, and its state
        /// outlives any one controller.
        /// </summary>
        static OobeSetupChoiceViewModel _vm;

        // Card Styling Properties
        readonly int CardShadowRadius = 10;
        readonly int CardCornerRadius = 16;
        /// <summary>
        /// Per instance; makes the initialization in ViewDidAppear one-shot for this controller.
        /// </summary>
        bool _appeared = false;
        /// <summary>
        /// Set by the help click actions and read in PrepareForSegue, so it must be assigned before
        /// PerformSegue runs.
        /// </summary>
        SetupChoiceHelpDialogueViewController.HelpType helpType;
        readonly nfloat cardTitleFontSize = 20;
        readonly string cardTitleFont = "HPSimplified-Regular";
        readonly nfloat cardBodyFontSize = 16;
        readonly string cardBodyFont = "HPSimplified-Light";

        #region Constructors
        public SetupChoiceViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SetupChoiceViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public SetupChoiceViewController() : base("SetupChoiceView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // Only the first controller constructed creates the view model, from the base class's
            // device manager and log helper; later instances reuse it.
            if(_vm == null)
            {
                _vm = new OobeSetupChoiceViewModel(_deviceManager, _logHelper);
            }
        }
        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Publishes the shared view model to the wizard as its current OOBE view model while
            // this screen is loaded.
            Wizard.CurrentOobeVm = _vm;

            LoadStringValues();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

           // A different session means the shared view model is re-seeded with the new arguments;
           // coming back to this screen within the same session keeps its existing state.
           if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;

                var args = Wizard?.OobeCommandArgs;
                _oobeSetupHelper = args.OobeSetupHelper;

                _vm.FirstTimeInit(args);
            }


            // Paired with the unsubscribe in ViewWillDisappear, so view model changes are handled
            // only while the screen is shown.
            _vm.PropertyChanged += VM_PropertyChanged;

            // Card styling is applied again on each appearance.
            CreateCardView(WifiCardView);
            CreateCardView(USBCardView);
            CreateCardView(NetworkCardView);
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;
                // Because _appeared is set before this check, a first appearance while the last
                // window state is Did_Miniaturize marks the controller as appeared without ever
                // calling Initialize.
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    _vm.Initialize();
                    // Read once, right after Initialize, so the layout follows the view model's
                    // value at that moment; VM_PropertyChanged does not react to this property
                    // later.
                    if (_vm.HideWifiOption)
                    {
                        HideSetupModeCard(true);
                    }

                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        /// <summary>
        /// Fills every card's title, description and button from resource strings and applies the
        /// card fonts; each description is two resource strings joined by a blank line (two
        /// newlines).
        /// </summary>
        private void LoadStringValues()
        {
            SetupChoiceTitleText.StringValue = _resourceInstance.GetString("ChoiceHeader.Text");
            SetTitleFont(SetupChoiceTitleText);

            WifiCardTitleText.StringValue = _resourceInstance.GetString("ChoiceWifiHdr.Text");
            SetTitleFont(WifiCardTitleText);

            WifiCardDescText.StringValue = _resourceInstance.GetString("ChoiceWifiBody1.Text") + Environment.NewLine + Environment.NewLine + _resourceInstance.GetString("ChoiceWifiBody2.Text");
            SetBodyFont(WifiCardDescText);

            WifiCardButton.Title = _resourceInstance.GetString("Setup.Content");
            SetButtonFont(WifiCardButton);

            UsbCardTitleText.StringValue = _resourceInstance.GetString("ChoiceUsbHdr.Text");
            SetTitleFont(UsbCardTitleText);

            UsbCardDescText.StringValue = _resourceInstance.GetString("ChoiceUsbBody1.Text") + Environment.NewLine + Environment.NewLine + _resourceInstance.GetString("ChoiceUsbBody2.Text");
            SetBodyFont(UsbCardDescText);

            UsbCardButton.Title = _resourceInstance.GetString("Usb.Content");
            SetButtonFont(UsbCardButton);

            NetworkCardTitleText.StringValue = _resourceInstance.GetString("ChoiceNetworkHdr.Text");
            SetTitleFont(NetworkCardTitleText);
           
            NetworkCardDescText.StringValue = _resourceInstance.GetString("ChoiceNetworkBody1.Text") + Environment.NewLine + Environment.NewLine + _resourceInstance.GetString("ChoiceNetworkBody2.Text");
            SetBodyFont(NetworkCardDescText);

            NetworkCardButton.Title = _resourceInstance.GetString("Network.Content");
            SetButtonFont(NetworkCardButton);
        }

        /// <summary>
        /// With hide true, the network and USB cards widen from 290 to 420 points and the USB
        /// card's center-X constraint offset becomes -220; false restores 290 and 0. It also sets
        /// HideWifiOption so observers of that key see the change.
        /// </summary>
        private void HideSetupModeCard(bool hide)
        {
            if (hide)
            {
                ConstraintWidthNetworkCard.Constant = 420;
                ConstraintWidthUsbCard.Constant = 420;
                ConstraintCenterXUsbCard.Constant = -220;
                HideWifiOption = true;
            }
            else
            {
                ConstraintWidthNetworkCard.Constant = 290;
                ConstraintWidthUsbCard.Constant = 290;
                ConstraintCenterXUsbCard.Constant = 0;
                HideWifiOption = false;
            }
        }

        private void SetTitleFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(cardTitleFont, cardTitleFontSize);
        }

        private void SetBodyFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(cardBodyFont, cardBodyFontSize);
        }

        /// <summary>
        /// Buttons use the title typeface at the body size, 16.
        /// </summary>
        private void SetButtonFont(NSButton button)
        {
            button.Font = NSFont.FromFontName(cardTitleFont, cardBodyFontSize);
        }

        private void CreateCardView(NSView view)
        {
            // Must come first: a view gets a layer only once WantsLayer is true, and the lines
            // below configure that layer.
            view.WantsLayer = true;
            view.Layer.CornerRadius = CardCornerRadius;
            view.Layer.BackgroundColor = NSColor.White.CGColor;
            view.Layer.MasksToBounds = true;
            view.Shadow = new NSShadow();
            view.Layer.ShadowColor = NSColor.LightGray.CGColor;
            view.Layer.ShadowOpacity = 0.9f;
            // A zero offset spreads the shadow evenly on all sides of the card.
            view.Layer.ShadowOffset = new CGSize(0, 0);
            view.Layer.ShadowRadius = CardShadowRadius;
        }

        /// <summary>
        /// Reacts to ShowCancelConfirmation only; any other property name goes to the unhandled
        /// branch.
        /// </summary>
        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)

        {
            var prop = e.PropertyName;
            var msg = "Property " + prop + " : ";

            // AppKit UI must be updated on the main thread, and showing the wizard's confirmation
            // dialog is a UI update.
            InvokeOnMainThread(async () =>
            {
                if (prop == nameof(_vm.ShowCancelConfirmation))
                {
                    msg += _vm.ShowCancelConfirmation;
                    // Only a true value opens the dialog; a false value does nothing here, and
                    // hiding goes through HideCancelDialog in HandleConfirmCancelClick.
                    if (_vm.ShowCancelConfirmation)
                    {
                        Wizard.DisplayCancelConfirmation(_vm);
                    }
                }
                else
                {
                    msg += "unhandled";
                }
            });
        }

        #region Seque
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            // Only the help segue is configured; the destination receives the wizard, the help
            // type recorded by the last help click and the resource instance.
            if(segue.Identifier == "SetupChoiceHelpId")
            {
                var destC = segue.DestinationController as SetupChoiceHelpDialogueViewController;
                destC.Wizard = Wizard;
                destC.helpType = helpType;
                destC.ResourceInstance = _resourceInstance;
            }
        }

        #endregion

        #region Outbound events
        /// <summary>
        /// The home and left buttons route to the view model's cancel and back handlers; navigation
        /// itself is left to those handlers.
        /// </summary>
        public override void HandleHomeButtonClick (object sender, EventArgs args)
        {
			_vm.CancelButtonHandler ();
        }

		public override void HandleLeftButtonClick (object sender, EventArgs args)
        {
			_vm.BackButtonHandler ();
        }
		public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
		{
			// Maps the dialog response to the view model: Ok confirms the cancel, Install calls
			// the manual install handler, Cancel hides the dialog, and any other value is ignored.
			if (args.Value == ConfirmCancelResponse.Ok)
			{
				_vm.CancelConfirmedHandler();
			}
			else if (args.Value == ConfirmCancelResponse.Install)
			{
				_vm.ManualInstallHandler();
			}
			else if (args.Value == ConfirmCancelResponse.Cancel)
			{
				_vm.HideCancelDialog();
			}
		}
        #endregion

        #region Actions

        /// <summary>
        /// Each card button forwards to the view model's matching choice handler and does nothing
        /// else.
        /// </summary>
        [Action("WifiCardClick:")]
        void WifiCardClick(Foundation.NSObject sender)
        {
            _vm.WifiSetupChoiceHandler();
        }

        [Action("UsbCardClick:")]
        void UsbCardClick(Foundation.NSObject sender)
        {
            _vm.UsbChoiceHandler();
        }

        [Action("NetworkCardClick:")]
        void NetworkCardClick(Foundation.NSObject sender)
        {
            _vm.NetworkChoiceHandler();
        }

        [Action("WifiCardHelpClick:")]
        void WifiCardHelpClick(Foundation.NSObject sender)
        {
            // Recorded before PerformSegue because PrepareForSegue reads helpType to configure the
            // dialog.
            helpType = SetupChoiceHelpDialogueViewController.HelpType.HelpTypeSetup;
            PerformSegue("SetupChoiceHelpId", this);
        }

        [Action("NetworkCardHelpClick:")]
        void NetworkCardHelpClick(Foundation.NSObject sender)
        {
            // Uses the same segue as the Wi-Fi help; only the recorded help type differs.
            helpType = SetupChoiceHelpDialogueViewController.HelpType.HelpTypeNetwork;
            PerformSegue("SetupChoiceHelpId", this);
        }
        #endregion

        /// <summary>
        /// Exported for key-value coding; the WillChangeValue and DidChangeValue calls around the
        /// store notify observers and Cocoa bindings, which a plain field assignment would not.
        /// </summary>
        [Export("HideWifiOption")]
        public bool HideWifiOption
        {
            get
            {
                return _hideWifiOption;
            }
            set
            {
                WillChangeValue("HideWifiOption");
                _hideWifiOption = value;
                DidChangeValue("HideWifiOption");
            }
        }

        bool _hideWifiOption;

        #region Outlets

        [Outlet]
        AppKit.NSLayoutConstraint ConstraintCenterXUsbCard { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint ConstraintWidthNetworkCard { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint ConstraintWidthUsbCard { get; set; }

        [Outlet]
        SecondaryButton NetworkCardButton { get; set; }

        [Outlet]
        AppKit.NSTextField NetworkCardDescText { get; set; }

        [Outlet]
        AppKit.NSTextField NetworkCardTitleText { get; set; }

        [Outlet]
        AppKit.NSView NetworkCardView { get; set; }

        [Outlet]
        StandardStyles.TitleText SetupChoiceTitleText { get; set; }

        [Outlet]
        SecondaryButton UsbCardButton { get; set; }

        [Outlet]
        AppKit.NSTextField UsbCardDescText { get; set; }

        [Outlet]
        AppKit.NSTextField UsbCardTitleText { get; set; }

        [Outlet]
        AppKit.NSView USBCardView { get; set; }

        [Outlet]
        SecondaryButton WifiCardButton { get; set; }

        [Outlet]
        AppKit.NSTextField WifiCardDescText { get; set; }

        [Outlet]
        AppKit.NSTextField WifiCardTitleText { get; set; }

        [Outlet]
        AppKit.NSView WifiCardView { get; set; }

        /// <summary>
        /// Disposes each designer outlet and sets it to null, releasing the native references so
        /// the released objects cannot be reached through the properties.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ConstraintWidthNetworkCard != null)
            {
                ConstraintWidthNetworkCard.Dispose();
                ConstraintWidthNetworkCard = null;
            }

            if (ConstraintWidthUsbCard != null)
            {
                ConstraintWidthUsbCard.Dispose();
                ConstraintWidthUsbCard = null;
            }

            if (ConstraintCenterXUsbCard != null)
            {
                ConstraintCenterXUsbCard.Dispose();
                ConstraintCenterXUsbCard = null;
            }

            if (NetworkCardButton != null)
            {
                NetworkCardButton.Dispose();
                NetworkCardButton = null;
            }

            if (NetworkCardDescText != null)
            {
                NetworkCardDescText.Dispose();
                NetworkCardDescText = null;
            }

            if (NetworkCardTitleText != null)
            {
                NetworkCardTitleText.Dispose();
                NetworkCardTitleText = null;
            }

            if (NetworkCardView != null)
            {
                NetworkCardView.Dispose();
                NetworkCardView = null;
            }

            if (SetupChoiceTitleText != null)
            {
                SetupChoiceTitleText.Dispose();
                SetupChoiceTitleText = null;
            }

            if (UsbCardButton != null)
            {
                UsbCardButton.Dispose();
                UsbCardButton = null;
            }

            if (UsbCardDescText != null)
            {
                UsbCardDescText.Dispose();
                UsbCardDescText = null;
            }

            if (UsbCardTitleText != null)
            {
                UsbCardTitleText.Dispose();
                UsbCardTitleText = null;
            }

            if (USBCardView != null)
            {
                USBCardView.Dispose();
                USBCardView = null;
            }

            if (WifiCardButton != null)
            {
                WifiCardButton.Dispose();
                WifiCardButton = null;
            }

            if (WifiCardDescText != null)
            {
                WifiCardDescText.Dispose();
                WifiCardDescText = null;
            }

            if (WifiCardTitleText != null)
            {
                WifiCardTitleText.Dispose();
                WifiCardTitleText = null;
            }

            if (WifiCardView != null)
            {
                WifiCardView.Dispose();
                WifiCardView = null;
            }
        }

        #endregion
    }
}
