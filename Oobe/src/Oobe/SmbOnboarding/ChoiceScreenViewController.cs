/*
 * Runs the onboarding choice screen, where the user picks either software and driver download only
 * or cloud connection and pairing. Each appearance lays out both option boxes, fills their text
 * from resources, and subscribes to the connection view model. On the first appearance it also
 * creates that view model. Clicking a box sets isPairingChecked, which repaints the border and
 * radio images and reveals the wizard's right button. The choice is passed to the view model when
 * that button is pressed. View-model property changes are marshalled to the main thread to toggle
 * the busy state and show the cancel or lost-connection dialogs, and the subscriptions are removed
 * in ViewWillDisappear.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using CoreImage;
using Foundation;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.DataCollection;

namespace Oobe.SmbOnboarding
{
    [Register(nameof(ChoiceScreenViewController))]
    public partial class ChoiceScreenViewController : OobeViewController
    {
        static Guid _currentSession;
        bool _appeared = false;
        private OobeConnectToInternetViewModel _vm;
        private static HPResourceInstance.Abstractions.IResourceInstance _infoResourceInstance;
        bool _waitingForData;
        bool _isPairingChecked;

        #region Data Bound Properties

        /// <summary>
        /// KVO-compliant mirror of the view model's WaitingForData, exported so the nib can bind to
        /// it (for example, to drive a busy animation).
        /// </summary>
        [Export(nameof(WaitingForData))]
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set
            {
                // Will/DidChangeValue bracket the write so KVO observers see the old and new
                // values.
                WillChangeValue(nameof(WaitingForData));
                _waitingForData = value;
                DidChangeValue(nameof(WaitingForData));
            }
        }

        /// <summary>
        /// The setter repaints both boxes before storing the value, so the selected border and
        /// radio image always match the choice. KVO is raised under the key "isChecked", the key the
        /// property is exported under, not under its C# name.
        /// </summary>
        [Export("isChecked")]
        public bool isPairingChecked
        {
            get { return _isPairingChecked; }
            set
            {
                if (value)
                {
                    EnablePairingBox();
                }
                else
                {
                    EnableSoftwareDownloadBox();
                }
                WillChangeValue("isChecked");
                _isPairingChecked = value;
                DidChangeValue("isChecked");
            }
        }

        #endregion

        /// <summary>
        /// Radio-button images swapped between DownloadChoiceButton and PairingChoiceButton by
        /// EnablePairingBox and EnableSoftwareDownloadBox.
        /// </summary>
        NSImage enableImage = new NSImage("Choice_Enabled.png");
        NSImage disableImage = new NSImage("Choice_Disabled.png");

        public ChoiceScreenViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public ChoiceScreenViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public ChoiceScreenViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The content view stays hidden until VM_PropertyChanged reports WaitingForData as
            // false, which un-hides it.
            ChoiceScreenBackGView.Hidden = true;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Both boxes are styled with a clear border, so neither looks selected when the screen
            // appears.
            UpdateBoxesUI(ChoiceScreenSwDownloadBox, NSColor.Clear);
            UpdateBoxesUI(ChoiceScreenPairingBox, NSColor.Clear);

            ChoiceScreenHeader.StringValue = _resourceInstance.GetString("ChoiceScreenHeader.Text");

            //Software and driver download/setup only
            ChoiceScreenDownloadTitle.StringValue = _resourceInstance.GetString("ChoiceScreenTitleSoftwareOnly.Text");
            // Only the face changes; the point size set in the nib is kept.
            ChoiceScreenDownloadTitle.Font = NSFont.FromFontName("HPSimplified-Regular", ChoiceScreenDownloadTitle.Font.PointSize);
            ChoiceScreenSwDownloadSubTitle.StringValue = _resourceInstance.GetString("ChoiceScreenSubTitleSoftwareOnly.Text");
            ChoiceScreenSwDownloadSubTitle.Font = NSFont.FromFontName("HPSimplified-Light", ChoiceScreenSwDownloadSubTitle.Font.PointSize);
            // CreatePointerText prefixes the text with ". " and styles that leading character
            // larger and bold.
            ChoiceScreenDownloadDesc.AttributedStringValue = CreatePointerText(_resourceInstance.GetString("ChoiceScreenDescSoftwareOnly.Text"));

            //Cloud connection and pairing
            ChoiceScreenPairingTitle.StringValue = _resourceInstance.GetString("ChoiceScreenTitleCloudAndPairing.Text");
            ChoiceScreenPairingTitle.Font = NSFont.FromFontName("HPSimplified-Regular", ChoiceScreenPairingTitle.Font.PointSize);
            ChoiceScreenPairingSubTitle.StringValue = _resourceInstance.GetString("ChoiceScreenSubTitleCloudAndPairing.Text");
            ChoiceScreenPairingSubTitle.Font = NSFont.FromFontName("HPSimplified-Light", ChoiceScreenPairingSubTitle.Font.PointSize);
            ChoiceScreenPairingDesc.AttributedStringValue = CreatePointerText(_resourceInstance.GetString("ChoiceScreenDescCloudAndPairing.Text"));
            ChoiceScreenPairingDescOne.AttributedStringValue = CreatePointerText(_resourceInstance.GetString("ChoiceScreenDesc1CloudAndPairing.Text"));
            // This line uses the same resource key as ChoiceScreenDownloadDesc, so both fields
            // show the same sentence.
            ChoiceScreenPairingDescTwo.AttributedStringValue = CreatePointerText(_resourceInstance.GetString("ChoiceScreenDescSoftwareOnly.Text"));

            // OOBE Connection start
            if (_vm == null)
            {
                _vm = new OobeConnectToInternetViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
            }

            // These handlers are added on every appearance and removed in ViewWillDisappear; that
            // pairing keeps each handler attached only once.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;

            // The "view" entry in UserInfo tags each tracking area, so MouseEntered can tell which
            // box the pointer entered. Self is the owner, so this controller receives the enter
            // and exit events. The rectangle is the box's bounds at this moment.
            var myChoiceScreenSwDownloadBoxTrackingArea = new NSTrackingArea(
            ChoiceScreenSwDownloadBox.Bounds,
                    (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways),
            Self,
            new NSDictionary("view", "swBox"));
            ChoiceScreenSwDownloadBox.AddTrackingArea(myChoiceScreenSwDownloadBoxTrackingArea);

            var myChoiceScreenSwPairingBoxTrackingArea = new NSTrackingArea(
                    ChoiceScreenPairingBox.Bounds,
            (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways),
            Self,
            new NSDictionary("view", "pairingBox"));
            ChoiceScreenPairingBox.AddTrackingArea(myChoiceScreenSwPairingBoxTrackingArea);

            // A click selects download-only, which repaints the selection through the setter and
            // reveals the wizard's right button. It also resets the hover tint to white.
            ChoiceScreenSwDownloadBox.AddGestureRecognizer(new NSClickGestureRecognizer((obj) =>
            {
                isPairingChecked = false;
                Wizard.RightButtonVisible = true;

                ChoiceScreenSwDownloadBox.Layer.BackgroundColor = NSColor.White.CGColor;
            }));

            ChoiceScreenPairingBox.AddGestureRecognizer(new NSClickGestureRecognizer((obj) =>
            {
                isPairingChecked = true;
                Wizard.RightButtonVisible = true;

                ChoiceScreenPairingBox.Layer.BackgroundColor = NSColor.White.CGColor;
            }));

        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // FirstTimeInit receives the wizard's command arguments before Initialize is called on
            // the view model.
            _currentSession = Wizard.OobeSession;
            var args = Wizard.OobeCommandArgs;
            _vm.FirstTimeInit(args);
            _vm.Initialize();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            WaitingForData = false; // Stop the animation so it doesn't keep looping.
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// The property name is read on the calling thread, then handling moves to the main thread
        /// because it touches views and wizard buttons. The lambda is async so it can await the
        /// lost-connection dialog.
        /// </summary>
        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            string msg = $"Property {prop} : ";
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case nameof(_vm.WaitingForData):
                        msg += _vm.WaitingForData.ToString();

                        WaitingForData = _vm.WaitingForData;

                        // While the view model is busy, the content is hidden and the right button
                        // is disabled; both return when WaitingForData turns false.
                        ChoiceScreenBackGView.Hidden = WaitingForData;

                        Wizard.WizardRightButton.Enabled = !WaitingForData;

                        break;
                    case nameof(_vm.ShowCancelConfirmation):
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    case nameof(_vm.ShowLostConnectionError):
                        msg += _vm.ShowLostConnectionError.ToString();
                        if (_vm.ShowLostConnectionError) // this is an event fire, not a toggle
                        {
                            // The user's answer from the dialog is handed back to the view model,
                            // which decides what happens next.
                            var response = await ShowLostConnectionDialog();
                            _vm.LostConnectionHandler(response);
                        }
                        break;
                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// The current choice goes to the view model first. If that awaited call throws, the
        /// telemetry event below is not sent. The event records the choice as ContinuePairing=True
        /// or ContinuePairing=False.
        /// </summary>
        public override async void HandleRightButtonClick(object sender, EventArgs args)
        {
            await _vm.RightButtonHandler(isPairingChecked);
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.Dialog, "OobeChoiceScreen", "HardwareSetup-v01", "/", null, "Continue", null, $"ContinuePairing={isPairingChecked.ToString()}");
        }

        public override async void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            // The Learn More alert offers Connect (id 1) and Skip Internet (id 2). A null result,
            // or any other id, does nothing.
            Gotham_Common.AlertArguments alertArgsLearnMore = new Gotham_Common.AlertArguments(Gotham_CustomControls.AlertStyle.Information,
            _resourceInstance.GetString("LearnMoreTitle.Text"),
            _resourceInstance.GetString("LearnMoreText.Text"));

            alertArgsLearnMore.AddButton(Gotham_CustomControls.AlertButtonStyle.Primary, _resourceInstance.GetString("Connect.Content"), 1);
            alertArgsLearnMore.AddButton(Gotham_CustomControls.AlertButtonStyle.Secondary, _resourceInstance.GetString("SkipInternet.Content"), 2);

            var result = await DisplayAlert(alertArgsLearnMore);
            if (result != null)
            {
                switch (result.Value)
                {
                    case 1:
                        await _vm.SetInternetConnectionOptin(true);
                        break;
                    case 2:
                        await _vm.HandleSkip();
                        break;
                }
            }
        }

        /// <summary>
        /// Maps the cancel-confirmation answer: Ok confirms the cancel, Install starts the manual
        /// install, and Cancel hides the dialog. Any other value is ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
                return;
            }
            if (args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
                return;
            }
            if (args.Value == ConfirmCancelResponse.Cancel)
            {
                _vm.HideCancelDialog();
                return;
            }
        }

        private void UpdateBoxesUI(NSView customBox, NSColor color)
        {
            // WantsLayer must be set before Layer is used, because only a layer-backed view has a
            // layer to style.
            customBox.WantsLayer = true;
            // Clipping to bounds keeps the content inside the 10-point rounded corners.
            customBox.Layer.MasksToBounds = true;
            customBox.Layer.BackgroundColor = NSColor.White.CGColor;
            customBox.Layer.BorderWidth = (nfloat)2.0;
            customBox.Layer.CornerRadius = (nfloat)10.0;
            customBox.Layer.BorderColor = color.CGColor;
            customBox.Shadow = CreateShadow();
        }

        /// <summary>
        /// A zero offset with a 4-point blur gives an even glow on all sides of the box rather than
        /// a drop shadow in one direction.
        /// </summary>
        NSShadow CreateShadow()
        {
            return new NSShadow
            {
                ShadowColor = HpGray,
                ShadowOffset = new CGSize(0, 0),
                ShadowBlurRadius = 4.0f,
            };
        }

        /// <summary>
        /// The selected box gets the HpBlue border and the enabled radio image, and the other box's
        /// border is cleared. MouseEntered compares against this border colour.
        /// </summary>
        private void EnableSoftwareDownloadBox()
        {
            PairingChoiceButton.Image = disableImage;
            DownloadChoiceButton.Image = enableImage;
            ChoiceScreenSwDownloadBox.Layer.BorderColor = HpBlue.CGColor;
            ChoiceScreenPairingBox.Layer.BorderColor = NSColor.Clear.CGColor;
        }

        private void EnablePairingBox()
        {
            PairingChoiceButton.Image = enableImage;
            DownloadChoiceButton.Image = disableImage;
            ChoiceScreenSwDownloadBox.Layer.BorderColor = NSColor.Clear.CGColor;
            ChoiceScreenPairingBox.Layer.BorderColor = HpBlue.CGColor;
        }

        /// <summary>
        /// Builds ". " + text with the leading dot in 18-point bold and the rest in 14-point light.
        /// For "Drivers", the result ". Drivers" has length 9, so first is (0,1) and rest is (1,8).
        /// A null or empty text still yields ". ", giving rest (1,1).
        /// </summary>
        private NSMutableAttributedString CreatePointerText(string text)
        {
            var result = new NSMutableAttributedString(". " + text);

            var totalLength = result.Length;
            var totalRange = new NSRange(0, totalLength);
            var first = new NSRange(0, 1);
            var rest = new NSRange(1, totalLength - 1);

            // Unbold is applied across the whole string first, and the explicit fonts below then
            // override each range.
            result.ApplyFontTraits(NSFontTraitMask.Unbold, totalRange);
            result.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Bold", 18), first);
            result.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Light", 14), rest);

            NSMutableParagraphStyle myMutableParagraphStyle = new NSMutableParagraphStyle();
            myMutableParagraphStyle.Alignment = NSTextAlignment.Natural;
            result.AddAttribute(NSStringAttributeKey.ParagraphStyle, myMutableParagraphStyle, totalRange);

            return result;
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent.TrackingArea?.UserInfo != null)
            {
                // Any tracking area whose tag is not "swBox" falls to the else branch and is
                // treated as the pairing box.
                if (theEvent.TrackingArea.UserInfo.ValueForKey((NSString)"view") as NSString == "swBox")
                {
                    // The box is tinted light blue only when its border does not compare equal to
                    // HpBlue.CGColor, the colour the selection methods give the chosen box.
                    if (ChoiceScreenSwDownloadBox.Layer.BorderColor != HpBlue.CGColor)
                    {
                        ChoiceScreenSwDownloadBox.Layer.BackgroundColor = NSColor.FromRgba(226, 246, 255, 255).CGColor;
                    }
                }
                else
                {
                    if (ChoiceScreenPairingBox.Layer.BorderColor != HpBlue.CGColor)
                    {
                        ChoiceScreenPairingBox.Layer.BackgroundColor = NSColor.FromRgba(226, 246, 255, 255).CGColor;
                    }
                }
            }

            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            // Both boxes are reset to white whichever area was exited, which also clears a tint
            // left by the other box.
            ChoiceScreenSwDownloadBox.Layer.BackgroundColor = NSColor.White.CGColor;
            ChoiceScreenPairingBox.Layer.BackgroundColor = NSColor.White.CGColor;

            base.MouseExited(theEvent);
        }
    }
}
