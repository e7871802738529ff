/*
 * Drives the Wi-Fi troubleshooting help page. It fills three instruction labels and two embedded
 * web views from resource strings, and passes footer buttons and cancel-dialog answers to a view
 * model. The view model and session marker are static and shared by every instance. The view model
 * is first-time initialized when the wizard session changes, and its events are handled only
 * between ViewWillAppear and ViewWillDisappear. ShowCancelConfirmation is the only property
 * handled; it brings up the wizard's shared cancel dialog.
 */
using System;
using CoreAnimation;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using StandardStyles;
using WebKit;

namespace Oobe.ManualPrinterSetup
{
    [Register("WifiSetupHelpViewController")]
    public class WifiSetupHelpViewController : OobeViewController
    {
        /// <summary>
        /// Holds Guid.Empty until the first appearance; it is compared with the wizard's session to
        /// decide whether FirstTimeInit is due.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Created by the first constructor to run and reused by all later instances.
        /// </summary>
        static OobeWifiSetupHelpViewModel _vm;

        /// <summary>
        /// Kept per instance, so Initialize runs at most once per controller. A miniaturized window
        /// on the first appearance skips it for good.
        /// </summary>
        bool _appeared;

        readonly nfloat titleFontSize = 20;
        readonly string titleFont = "HPSimplified-Regular";
        readonly nfloat bodyFontSize = 16;
        readonly string bodyFont = "HPSimplified-Light";

        public WifiSetupHelpViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public WifiSetupHelpViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public WifiSetupHelpViewController() : base("WifiSetupHelpView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobeWifiSetupHelpViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
            }
        }


        #region Lifecycle events
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Registers this page's view model with the wizard before the strings are filled.
            Wizard.CurrentOobeVm = _vm;
            LoadStringValues();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            //
            // The view model is probably going to be shared between multiple
            // XIBs, so a session cookie is used to determine if we are
            // coming into the page fresh - and we hear about
            // an outside session change. If this happens
            // do first time initialization of the VM.
            //
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                _vm.FirstTimeInit(Wizard?.OobeCommandArgs);
            }
            // Removed again in ViewWillDisappear, which keeps at most one handler from this page
            // on the static view model.
            _vm.PropertyChanged += VM_PropertyChanged;

        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;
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
        #endregion

        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            String prop = e.PropertyName;

            String msg = "Property " + prop + " : ";

            // Runs on the main thread because the cancel dialog is UI; the dialog appears only
            // when ShowCancelConfirmation turns true.
            InvokeOnMainThread(async () =>
            {
                if (prop == "ShowCancelConfirmation")
                {
                    msg += _vm.ShowCancelConfirmation;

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

        /// <summary>
        /// Runs once from ViewDidLoad. The right footer button reads as search again, and the event
        /// handlers attached here stay for the life of the view.
        /// </summary>
        void LoadStringValues()
        {
            Wizard.RightButtonText = _resourceInstance.GetString("SearchAgain.Content");

            TitleText.StringValue = _resourceInstance.GetString("SetupTroubleshootHdr.Text");
            this.SetTitleFont(TitleText);

            InstructionOneText.StringValue = _resourceInstance.GetString("TroubleshootPluggedIn.Text");
            SetBodyFont(InstructionOneText);

            InstructionTwoText.StringValue = _resourceInstance.GetString("TroubleshootFarAway.Text");
            SetBodyFont(InstructionTwoText);

            InstructionThreeText.StringValue = _resourceInstance.GetString("TroubleshootVpn.Text");
            SetBodyFont(InstructionThreeText);

            string htmlText = _resourceInstance.GetString("TroubleshootCloseEasyStart.Text");
            // Both web views get the body font and size plus an extra 1.7 argument. Scrolling is
            // disabled, so the content must fit the view.
            BodyOneCustom.SetWebViewContent(htmlText, true, false, bodyFont, (int)bodyFontSize, 1.7);
            BodyOneCustom.DisableScrolling = true;

            htmlText = _resourceInstance.GetString("TroubleshootIssuesSupport_Mac.Text");
            BodyTwoCustom.SetWebViewContent(htmlText, true, false, bodyFont, (int)bodyFontSize, 1.7);
            BodyTwoCustom.TranslatesAutoresizingMaskIntoConstraints = false;
            BodyTwoCustom.DisableScrolling = true;
            // Only re-lays out the constraints after the page loads; unlike the USB page, no
            // height is set from the content.
            BodyTwoCustom.WebViewFinishedLoadEvent += (object sender, EmbeddedLinksWkWebViewDelegate.WKWebViewLoadedEventArgs e) => {
                BodyTwoCustom.UpdateConstraints();
            };
            // Any link id in this view opens the same support page through NSWorkspace; the id is
            // not checked.
            BodyTwoCustom.LinkIdEvent += (object sender, WKLinkIdEventArgs e) =>
            {
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://support.example/document/ish_3967769-3956733-16?openCLC=true"));
            };
        }


        #region helperFunctions
        void SetTitleFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(titleFont, titleFontSize);
        }

        void SetBodyFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(bodyFont, bodyFontSize);
        }
        #endregion
        #region Footer Events
        /// <summary>
        /// Search again in the footer goes to the view model's next handler.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            _vm.NextButtonHandler();
        }

        public override void HandleLeftButtonClick(object sender, EventArgs args)
        {
            _vm.BackButtonHandler();
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            //
            // The user has clicked the common cancel button that can
            // be used at any point during OOBE.
            //
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Ok confirms cancelling, Install switches to manual install and Cancel hides the dialog;
        /// any other value does nothing.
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
        #endregion

        #region Outlets
        [Outlet]
        EmbeddedLinksWKWebView BodyOneCustom { get; set; }

        [Outlet]
        EmbeddedLinksWKWebView BodyTwoCustom { get; set; }

        [Outlet]
        NSTextField InstructionOneText { get; set; }

        [Outlet]
        NSTextField InstructionThreeText { get; set; }

        [Outlet]
        NSTextField InstructionTwoText { get; set; }

        [Outlet]
        StandardStyles.TitleText TitleText { get; set; }

        /// <summary>
        /// Disposes and clears each outlet; the null checks make a repeat call do nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BodyOneCustom != null)
            {
                BodyOneCustom.Dispose();
                BodyOneCustom = null;
            }

            if (BodyTwoCustom != null)
            {
                BodyTwoCustom.Dispose();
                BodyTwoCustom = null;
            }

            if (InstructionOneText != null)
            {
                InstructionOneText.Dispose();
                InstructionOneText = null;
            }

            if (InstructionThreeText != null)
            {
                InstructionThreeText.Dispose();
                InstructionThreeText = null;
            }

            if (InstructionTwoText != null)
            {
                InstructionTwoText.Dispose();
                InstructionTwoText = null;
            }

            if (TitleText != null)
            {
                TitleText.Dispose();
                TitleText = null;
            }
        }
        #endregion
    }
}
