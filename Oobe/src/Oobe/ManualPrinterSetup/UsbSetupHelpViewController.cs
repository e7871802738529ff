/*
 * Drives the USB troubleshooting help page of the manual printer setup wizard. It fills the page's
 * labels and two embedded web views from resource strings, and passes footer buttons and
 * cancel-dialog answers to a view model. The view model and the session marker are static, so
 * every instance of this controller shares them. ViewWillAppear reruns the view model's first-time
 * setup only when the wizard's session differs from the stored one. View model events are handled
 * only between ViewWillAppear and ViewWillDisappear, and a link in the second instruction opens a
 * show-how dialog through a storyboard segue.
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
    [Register("UsbSetupHelpViewController")]
    public class UsbSetupHelpViewController : OobeViewController
    {
        /// <summary>
        /// Starts as Guid.Empty, so the first appearance under any other session value triggers
        /// FirstTimeInit. After that it holds the session last initialized for the shared view
        /// model.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Shared by all instances and created lazily by the first constructor that runs; later
        /// instances reuse it, so its state carries across page visits.
        /// </summary>
        static OobeUsbSetupHelpViewModel _vm;

        /// <summary>
        /// Kept per instance, so view model Initialize runs at most once for each controller, on
        /// its first ViewDidAppear.
        /// </summary>
        bool _appeared;
        
        readonly nfloat titleFontSize = 20;
        readonly string titleFont = "HPSimplified-Regular";
        readonly nfloat bodyFontSize = 16;
        readonly string bodyFont = "HPSimplified-Light";
        /// <summary>
        /// Instruction headings reuse the title face at this smaller size; see
        /// SetInstructionHeadFont.
        /// </summary>
        readonly nfloat instructionHeadFontSize = 18;

        public UsbSetupHelpViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        
        [Export("initWithCoder:")]
        public UsbSetupHelpViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public UsbSetupHelpViewController() : base("UsbSetupHelpView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// All three constructors end here, so the shared view model exists before any lifecycle
        /// method reads it, whichever way the controller is created.
        /// </summary>
        void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobeUsbSetupHelpViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
            }
        }

        #region Lifecycle events
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Registers this page's view model as the wizard's current one before the strings
            // load.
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

                var cmd = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(cmd);
            }
            // Paired with the removal in ViewWillDisappear. Without that removal, each
            // reappearance would add another handler to the static view model, and a hidden page
            // would still react to its events.
            _vm.PropertyChanged += VM_PropertyChanged;
                
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // The flag is set even when the window was miniaturized and Initialize is skipped, so
            // that instance never runs Initialize later.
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

        /// <summary>
        /// Called once from ViewDidLoad. It fills the footer's right button, the headings and the
        /// instructions, and wires the web view events, so the handlers attached here live as long
        /// as the view.
        /// </summary>
        void LoadStringValues()
        {
            Wizard.RightButtonText = _resourceInstance.GetString("SearchAgain.Content");

            TitleText.StringValue = _resourceInstance.GetString("UsbTroubleshootHdr.Text");
            this.SetTitleFont(TitleText);
            InstructionTitleText.StringValue = _resourceInstance.GetString("TroubleshootSubtitle.Text");
            SetInstructionHeadFont(InstructionTitleText);
            InstructionOneText.StringValue = _resourceInstance.GetString("TroubleshootPluggedIn.Text");
            SetBodyFont(InstructionOneText);
            InstructionThreeText.StringValue = _resourceInstance.GetString("TroubleshootReconnCable.Text");
            SetBodyFont(InstructionThreeText);

            var cmd = Wizard?.OobeCommandArgs;

            // Comparing with true turns a null developer settings object into false. With IsAppSmb
            // false and no settings, the flag is false and the mobile text is chosen; IsAppSmb
            // true alone selects the another-computer text.
            bool seahawk = (cmd.IsAppSmb || cmd.OobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode") == true);
                              
            string body_one_resid = string.Empty;

            if (seahawk)
            { 
                body_one_resid = _resourceInstance.GetString("TroubleshootIssuesAnotherComputer.Text");
            }
            else
            {
                body_one_resid = _resourceInstance.GetString("TroubleshootIssuesMobile.Text");
            }

            this.BodyOneCustom.SetWebViewContent(body_one_resid, true, false, bodyFont, (int)bodyFontSize);

            BodyOneCustom.DisableScrolling = true;

            string htmlText = _resourceInstance.GetString("TroubleshootUsbCable.Text");
            // Rewrites the markup's link so it carries the id UsbConnect, which the LinkIdEvent
            // handler below matches. If the resource text lacks this exact substring, Replace
            // returns it unchanged and the handler never sees that id.
            htmlText = htmlText.Replace("NavigateUri='#UsbConnect'", "Id=UsbConnect");
            InstructionTwoCustom.SetWebViewContent( htmlText, true, false, bodyFont, (int)bodyFontSize);
            InstructionTwoCustom.TranslatesAutoresizingMaskIntoConstraints = false;
            InstructionTwoCustom.DisableScrolling = true;
            InstructionTwoCustom.LinkIdEvent += (object sender, WKLinkIdEventArgs e) =>
            {
                if (e.Id.Equals("UsbConnect"))
                {
                    // Opens the show-how dialog; PrepareForSegue configures it before it appears.
                    PerformSegue("UsbShowHowSegue", this);
                }
            };
            // Scrolling is off, so once the page loads, the height constraint is set to the
            // reported content height. This lets the view grow to show all of the text.
            InstructionTwoCustom.WebViewFinishedLoadEvent += (object sender, EmbeddedLinksWkWebViewDelegate.WKWebViewLoadedEventArgs e) =>
            {
                 InstructionTwoHeightConstraint.Constant = (nfloat)e.ContentHeight;
                 InstructionTwoCustom.UpdateConstraints();
            };
        }

        /// <summary>
        /// The change is handled on the main thread because the response is UI work. Only
        /// ShowCancelConfirmation is acted on, and only when it turns true; other properties leave
        /// the page unchanged.
        /// </summary>
        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            String prop = e.PropertyName;

            String msg = "Property " + prop + " : ";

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

#region helperFunctions
        void SetTitleFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(titleFont, titleFontSize);
        }

        void SetBodyFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(bodyFont, bodyFontSize);
        }

        void SetInstructionHeadFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(titleFont, instructionHeadFontSize);
        }
#endregion
        #region Footer Events
        /// <summary>
        /// The right button shows the search-again text set in LoadStringValues.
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
        /// Maps the three answers of the shared cancel dialog to view model handlers; any other
        /// value does nothing.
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

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            if (segue.Identifier == "UsbShowHowSegue")
            {
                // Gives the dialog the wizard, the USB help variant and the resource set it
                // renders from.
                var vc = segue.DestinationController as SetupHelpShowHowDialogueViewController;
                vc.Wizard = Wizard;
                vc.helpType = SetupHelpShowHowDialogueViewController.HelpType.HelpTypeUsb;
                vc.ResourceInstance = _resourceInstance;
                // The dialog's search button does the same as the footer's right button.
                vc.OnSearchButtonClickEvent += (object dialog, EventArgs e) =>
                {
                    _vm.NextButtonHandler();
                    
                };
             }

        }

        #region Outlets
        [Outlet]
        EmbeddedLinksWKWebView BodyOneCustom { get; set; }

        [Outlet]
        NSTextField InstructionOneText { get; set; }

        [Outlet]
        NSTextField InstructionThreeText { get; set; }

        [Outlet]
        NSTextField InstructionTitleText { get; set; }

        [Outlet]
        EmbeddedLinksWKWebView InstructionTwoCustom { get; set; }

        [Outlet]
        NSLayoutConstraint InstructionTwoHeightConstraint { get; set; }

        [Outlet]
        StandardStyles.TitleText TitleText { get; set; }

        /// <summary>
        /// Disposes each outlet and clears it; the null checks make a second call do nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BodyOneCustom != null)
            {
                BodyOneCustom.Dispose();
                BodyOneCustom = null;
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

            if (InstructionTitleText != null)
            {
                InstructionTitleText.Dispose();
                InstructionTitleText = null;
            }

            if (InstructionTwoCustom != null)
            {
                InstructionTwoCustom.Dispose();
                InstructionTwoCustom = null;
            }

            if (TitleText != null)
            {
                TitleText.Dispose();
                TitleText = null;
            }

            if (InstructionTwoHeightConstraint != null)
            {
                InstructionTwoHeightConstraint.Dispose();
                InstructionTwoHeightConstraint = null;
            }
        }
        #endregion

    }
}
