/*
 * Drives a wizard screen where the user picks one of two boxes, software download only or cloud
 * and pairing, and passes that choice to OobeConnectToInternetViewModel. ViewWillAppear fills in
 * the localized text, styles both boxes, subscribes to view-model events and adds hover tracking
 * and click recognizers. A click sets isPairingChecked, which swaps the choice images and the
 * highlighted border. ViewDidAppear then initializes the view model from the wizard's command
 * arguments, and ViewWillDisappear unsubscribes. View-model changes are handled on the main
 * thread, and the right button sends the choice to the view model and reports it as a UI event.
 */
using System;
using Gotham_CustomControls;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.WebView;
using HPResourceInstance.Abstractions;
using Gotham_Common.Extensions;

using SystemColors = AppKit.NSColor;

namespace Oobe.SmbOnboarding
{
    public partial class ChoiceScreenViewController : OobeViewController
    {
        /// <summary>
        /// Static, so every instance shares the session last copied from the wizard in
        /// ViewDidAppear.
        /// </summary>
        private static Guid _currentSession;
        private bool _appeared = false;
        private OobeConnectToInternetViewModel _vm;
        private static IResourceInstance _infoResourceInstance;
        /// <summary>
        /// Radio-style indicators: EnableSoftwareDownloadBox and EnablePairingBox give the enabled
        /// image to the selected box's button and the disabled image to the other.
        /// </summary>
        NSImage enableImage = new NSImage("Choice_Enabled.png");
        NSImage disableImage = new NSImage("Choice_Disabled.png");
        bool _waitingForData = false;

        /// <summary>
        /// Exported so Cocoa bindings can observe it by key; VM_PropertyChanged mirrors the view
        /// model's WaitingForData into it.
        /// </summary>
        [Export("WaitingForData")]
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                // The Will/DidChangeValue pair around the assignment is what notifies key-value
                // observers; a plain field write would not update bound views.
                this.WillChangeValue("WaitingForData");
                _waitingForData = value;
                this.DidChangeValue("WaitingForData");
            }
        }

        bool _isPairingChecked = false;
        /// <summary>
        /// Any set, even to the same value, restyles the boxes: true highlights the pairing box and
        /// false the software download box. The default is false, but neither box is highlighted
        /// until the first click, because ViewWillAppear clears both borders.
        /// </summary>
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

                this.WillChangeValue("isChecked");
                _isPairingChecked = value;
                this.DidChangeValue("isChecked");
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public ChoiceScreenViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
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
        #endregion
        /// <summary>
        /// The background view starts hidden; VM_PropertyChanged later ties its visibility to
        /// WaitingForData.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            ChoiceScreenBackGView.Hidden = true;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Both borders start clear, so neither option looks selected when the screen appears.
            UpdateBoxesUI(ChoiceScreenSwDownloadBox, SystemColors.Clear);
            UpdateBoxesUI(ChoiceScreenPairingBox, SystemColors.Clear);
            //******** Setting the moved loc strings*********
            ChoiceScreenHeader.StringValue = _resourceInstance.GetString("ChoiceScreenHeader.Text");
           
            ChoiceScreenDownloadTitle.StringValue = _resourceInstance.GetString("ChoiceScreenTitleSoftwareOnly.Text");
            // font in storyboard doesn't work, so we have to hardcode.
            ChoiceScreenDownloadTitle.Font = NSFont.FromFontName("HPSimplified-Regular", ChoiceScreenDownloadTitle.Font.PointSize);
            ChoiceScreenSwDownloadSubTitle.StringValue = _resourceInstance.GetString("ChoiceScreenSubTitleSoftwareOnly.Text");
            ChoiceScreenSwDownloadSubTitle.Font = NSFont.FromFontName("HPSimplified-Light", ChoiceScreenSwDownloadSubTitle.Font.PointSize);
            // set the bullet and font
            ChoiceScreenDownloadDesc.AttributedStringValue = CreatePointerText(_resourceInstance.GetString("ChoiceScreenDescSoftwareOnly.Text"));

            ChoiceScreenPairingTitle.StringValue = _resourceInstance.GetString("ChoiceScreenTitleCloudAndPairing.Text");
            ChoiceScreenPairingTitle.Font = NSFont.FromFontName("HPSimplified-Regular", ChoiceScreenPairingTitle.Font.PointSize);
            ChoiceScreenPairingSubTitle.StringValue = _resourceInstance.GetString("ChoiceScreenSubTitleCloudAndPairing.Text");
            ChoiceScreenPairingSubTitle.Font = NSFont.FromFontName("HPSimplified-Light", ChoiceScreenPairingSubTitle.Font.PointSize);
            ChoiceScreenPairingDesc.AttributedStringValue = CreatePointerText(_resourceInstance.GetString("ChoiceScreenDescCloudAndPairing.Text"));
            ChoiceScreenPairingDescOne.AttributedStringValue = CreatePointerText(_resourceInstance.GetString("ChoiceScreenDesc1CloudAndPairing.Text"));
            // Reuses the software-only description text as this pairing point, so that line reads
            // the same in both boxes.
            ChoiceScreenPairingDescTwo.AttributedStringValue = CreatePointerText(_resourceInstance.GetString("ChoiceScreenDescSoftwareOnly.Text"));

            // Created once and kept across appearances, so later appearances reuse the same view
            // model and its state.
            if (_vm == null)
            {
                _vm = new OobeConnectToInternetViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
            }

            // These subscriptions are removed in ViewWillDisappear; the two must stay paired, or
            // handlers would pile up and fire more than once per change.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;

            // The controller is the owner, so AppKit calls this class's MouseEntered and
            // MouseExited. The "view" entry in each userInfo dictionary tags which box the area
            // belongs to.
            var trackingOption = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways;
            var tracking = new NSTrackingArea(ChoiceScreenSwDownloadBox.Bounds, trackingOption, this.Self, new NSDictionary("view", "swBox"));
            ChoiceScreenSwDownloadBox.AddTrackingArea(tracking);

            var tracking1 = new NSTrackingArea(ChoiceScreenPairingBox.Bounds, trackingOption, this.Self, new NSDictionary("view", "pairingBox"));
            ChoiceScreenPairingBox.AddTrackingArea(tracking1);

            // Picking the software box records the choice, shows the wizard's Continue button and
            // resets the background to white, clearing any hover tint.
            ChoiceScreenSwDownloadBox.AddGestureRecognizer(new NSClickGestureRecognizer((obj) =>
            {
                isPairingChecked = false;
                Wizard.RightButtonVisible = true;

                ChoiceScreenSwDownloadBox.Layer.BackgroundColor = NSColor.White.CGColor;
            }));

            // handel pairing box click
            ChoiceScreenPairingBox.AddGestureRecognizer(new NSClickGestureRecognizer((obj) =>
            {
                isPairingChecked = true;
                Wizard.RightButtonVisible = true;

                ChoiceScreenPairingBox.Layer.BackgroundColor = NSColor.White.CGColor;
            }));
        }

        /// <summary>
        /// FirstTimeInit receives the wizard's command arguments before Initialize runs; keep that
        /// order.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            _currentSession = Wizard.OobeSession;

            OobeExtCommandEventArgs args = Wizard.OobeCommandArgs;
            _vm.FirstTimeInit(args);
            _vm.Initialize();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            // Clears the waiting state so the screen does not reappear in a busy state.
            WaitingForData = false;
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// The property name is read before the hop to the main thread, where all UI work runs.
        /// Properties other than the three handled ones change nothing.
        /// </summary>
        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = $"Property {prop} : ";
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case nameof(_vm.WaitingForData):
                        msg += _vm.WaitingForData.ToString();
                        WaitingForData = _vm.WaitingForData;
                        // While data is awaited, the background view is hidden and the right
                        // button is disabled; both come back when WaitingForData turns false.
                        ChoiceScreenBackGView.Hidden = WaitingForData;
                        Wizard.WizardRightButton.Enabled = !WaitingForData;
                        break;
                    case nameof(_vm.ShowCancelConfirmation):
                        msg += _vm.ShowCancelConfirmation.ToString();
                        // Only a change to true opens the dialog; a change back to false does
                        // nothing here.
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    case nameof(_vm.ShowLostConnectionError):
                        msg += _vm.ShowLostConnectionError.ToString();
                        if (_vm.ShowLostConnectionError)
                        {
                            // Waits for the user's choice in the lost-connection dialog, then
                            // hands the resulting PageSubId to the view model.
                            PageSubId subId = await ShowLostConnectionDialog(null, null, PageId.Pairing);
                            _vm.LostConnectionHandler(subId);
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
        /// The view model's handler is awaited before the analytics event is sent. With pairing
        /// chosen, the last field reads "ContinuePairing=True"; otherwise it reads
        /// "ContinuePairing=False".
        /// </summary>
        public override async void HandleRightButtonClick(object sender, EventArgs args)
        {
            await _vm.RightButtonHandler(isPairingChecked);
            DataCollector.Instance.SendSimpleUiEventAction(
                    SimpleUiAction.Clicked,
                    "OobeChoiceScreen",
                    "HardwareSetup-v01",
                    "/",
                    null,
                    "Continue",
                    null,
                    $"ContinuePairing={isPairingChecked}"
                   );
        }

        /// <summary>
        /// Button values 1 and 2 map to opting in to the internet connection and to skipping. A
        /// null result or any other value does nothing.
        /// </summary>
        public override async void HandleMiddleButtonClick(object sender, System.EventArgs args)
        {
            AlertArguments alert1 = new AlertArguments(AlertStyle.Information, _resourceInstance.GetString("LearnMoreTitle.Text"), _resourceInstance.GetString("LearnMoreText.Text"), null);
            alert1.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Connect.Content"), 1);
            alert1.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("SkipInternet.Content"), 2);
            AlertResultCommandArgs result1 = await DisplayAlert(alert1);
            if (result1 != null)
            {
                switch (result1.Value)
                {
                    case 1:
                        await _vm.SetInternetConnectionOptin(optin: true);
                        break;
                    case 2:
                        await _vm.HandleSkip();
                        break;
                }
            }
        }

        /// <summary>
        /// Maps each confirm-cancel answer to its view-model handler; any other response is
        /// ignored.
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
            else if (args.Value == ConfirmCancelResponse.Cancel)
            {
                _vm.HideCancelDialog();
            }
        }

        /// <summary>
        /// A tracking area tagged "swBox" tints the software box; any other tagged area tints the
        /// pairing box. An event with no tracking area or userInfo only reaches the base call.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (theEvent.TrackingArea?.UserInfo != null)
            {
                if (theEvent.TrackingArea.UserInfo.ValueForKey((NSString)"view") as NSString == "swBox")
                {
                    // A box whose border already shows the selection colour keeps its white
                    // background, so the hover tint only appears on the unselected box.
                    if (ChoiceScreenSwDownloadBox.Layer.BorderColor != HpBlue.CGColor)
                        ChoiceScreenSwDownloadBox.Layer.BackgroundColor = NSColor.FromRgba(226, 246, 255, 255).CGColor;
                }
                else
                {
                    if (ChoiceScreenPairingBox.Layer.BorderColor != HpBlue.CGColor)
                        ChoiceScreenPairingBox.Layer.BackgroundColor = NSColor.FromRgba(226, 246, 255, 255).CGColor;
                }
            }
            base.MouseEntered(theEvent);
        }

        /// <summary>
        /// Resets both boxes to white whichever area was left, which also clears the tint on the
        /// box that was hovered.
        /// </summary>
        public override void MouseExited(NSEvent theEvent)
        {
            ChoiceScreenSwDownloadBox.Layer.BackgroundColor = NSColor.White.CGColor;
            ChoiceScreenPairingBox.Layer.BackgroundColor = NSColor.White.CGColor;
            base.MouseExited(theEvent);
        }

        //Styling for UI back ground boxes
        private void UpdateBoxesUI(NSView customBox, NSColor color)
        {
            // The view must be layer-backed before its Layer properties are set; MasksToBounds
            // clips the white background to the rounded corners.
            customBox.WantsLayer = true;
            customBox.Layer.MasksToBounds = true;
            customBox.Layer.BackgroundColor = NSColor.White.CGColor;
            customBox.Layer.BorderWidth = 2f; // Border width
            customBox.Layer.CornerRadius = 10f; // Corner radius
            customBox.Layer.BorderColor = color.CGColor;
            customBox.Shadow = CreateShadow();
        }

        /// <summary>
        /// A zero offset spreads the 4-point blur evenly around all sides of the box.
        /// </summary>
        private NSShadow CreateShadow()
        {
            var shadow = new NSShadow();
            shadow.ShadowColor = HpGray;
            shadow.ShadowOffset = new CGSize(0.0f, 0.0f);
            shadow.ShadowBlurRadius = 4f;
            return shadow;
        }

        /// <summary>
        /// Makes the software box the selected one: enabled image and highlight border on it,
        /// disabled image and clear border on pairing.
        /// </summary>
        private void EnableSoftwareDownloadBox()
        {
            PairingChoiceButton.Image = disableImage;
            DownloadChoiceButton.Image = enableImage;
            ChoiceScreenSwDownloadBox.Layer.BorderColor = HpBlue.CGColor;
            ChoiceScreenPairingBox.Layer.BorderColor = NSColor.Clear.CGColor;
        }

        /// <summary>
        /// Exact inverse of EnableSoftwareDownloadBox, so exactly one box shows as selected.
        /// </summary>
        private void EnablePairingBox()
        {
            PairingChoiceButton.Image = enableImage;
            DownloadChoiceButton.Image = disableImage;
            ChoiceScreenSwDownloadBox.Layer.BorderColor = NSColor.Clear.CGColor;
            ChoiceScreenPairingBox.Layer.BorderColor = HpBlue.CGColor;
        }

        /// <summary>
        /// Prefixes ". " and styles the first character as a bold 18-point mark and the rest as
        /// light 14-point text. For "Scan", the string is ". Scan" (length 6), so markRange is
        /// (0,1) and tailRange is (1,5). A null or empty text becomes ". " with tailRange (1,1).
        /// </summary>
        NSMutableAttributedString CreatePointerText(string text)
        {
            NSMutableAttributedString string1 = new NSMutableAttributedString(". " + text);
            nint totalLength = (nint)string1.Length;
            NSRange totalRange = new NSRange(0, totalLength);
            // Bullet string has a range of 1 character
            NSRange markRange = new NSRange(0, 1);
            // Normal string has a range of totalLength - 1, excluding bullet
            NSRange tailRange = new NSRange(1, totalLength - 1);

            // Normal weight
            string1.ApplyFontTraits(NSFontTraitMask.Unbold, totalRange);
            // Bullet size
            string1.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Bold", 18), markRange);
            // Sentence size
            string1.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Light", 14), tailRange);

            // Natural alignment follows the writing direction of the localized text.
            NSMutableParagraphStyle mutableParagraph = new NSMutableParagraphStyle();
            mutableParagraph.Alignment = NSTextAlignment.Natural;
            string1.AddAttribute(NSStringAttributeKey.ParagraphStyle, mutableParagraph, totalRange);
            return string1;
        }
    }
}
