/*
 * Shows a network troubleshooting page in the wizard. It fills in the title and instruction texts,
 * sets their fonts, and loads two HTML blocks; the first block's text depends on whether the app
 * is SMB or the SeahawkMode feature is on. Like the Wi-Fi page, it keeps a static view model and
 * the last session Guid, runs FirstTimeInit only on a new session, and is subscribed to
 * PropertyChanged only while visible. The Ethernet link opens a show-how dialog through a segue;
 * that dialog's search button and the right wizard button both call NextButtonHandler.
 */
using System;
using AppKit;
using Foundation;
using System.ComponentModel;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using CoreGraphics;
using StandardStyles;

namespace Oobe.ManualPrinterSetup
{
    [Register("NetworkSetupHelpViewController")]
    public partial class NetworkSetupHelpViewController : OobeViewController
    {
        /// <summary>
        /// Compared with the wizard's session in ViewWillAppear, so the shared model is reset only
        /// once per session.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// One model shared by every instance of this page; it is created by the first constructor
        /// call only.
        /// </summary>
        static OobeNetworkSetupHelpViewModel _vm;
        bool _appeared;
        /// <summary>
        /// Font sizes in points: 20 for the title, 16 for body text, and 18 for the instruction
        /// heading, which uses the title font face.
        /// </summary>
        readonly nfloat titleFontSize = 20;
        readonly string titleFont = @"HPSimplified-Regular";
        readonly nfloat bodyFontSize = 16;
        readonly string bodyFont = @"HPSimplified-Light";
        readonly nfloat instructionHeadFontSize = 18;

        public NetworkSetupHelpViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public NetworkSetupHelpViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public NetworkSetupHelpViewController() : base("NetworkSetupHelpView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            if (_vm is null)
                _vm = new OobeNetworkSetupHelpViewModel(_deviceManager, _logHelper);
        }


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Wizard.CurrentOobeVm = _vm;
           
            // Strings and fonts are set once when the view loads, not on each appearance.
            LoadStringValues();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (!this.Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = this.Wizard.OobeSession;
                OobeExtCommandEventArgs args = this.Wizard?.OobeCommandArgs;

                _vm.FirstTimeInit(args);
            }

            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;

                // _appeared is already true here, so a miniaturized window skips _vm.Initialize
                // for this instance.
                if (LastNSWinState == LAST_NSWIN_STATE.Did_Miniaturize)
                    return;

                _vm.Initialize();
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        private void LoadStringValues()
        {
            // Only the label of the right wizard button changes; clicking it still goes to
            // NextButtonHandler.
            Wizard.RightButtonText = _resourceInstance.GetString("SearchAgain.Content");
          
            //intro text
            TitleText.StringValue = _resourceInstance.GetString("NetworkTroubleshootHdr.Text");
            SetTitleFont(TitleText);

            InstructionTitleText.StringValue = _resourceInstance.GetString("TroubleshootSubtitle.Text");
            SetInstructionHeadFont(InstructionTitleText);

            InstructionOneText.StringValue = _resourceInstance.GetString("TroubleshootPluggedIn.Text");
            SetBodyFont(InstructionOneText);

            InstructionTwoText.StringValue = _resourceInstance.GetString("TroubleshootVpn.Text");
            SetBodyFont(InstructionTwoText);

            InstructionThreeText.StringValue = _resourceInstance.GetString("NetworkTroubleshootSearchIp.Text");
            SetBodyFont(InstructionThreeText);

            var args = this.Wizard?.OobeCommandArgs;
            // True when the app is SMB or the developer setting turns on SeahawkMode; comparing
            // with == true treats null developer settings as false.
            var isSmbOrSeahawk = args.IsAppSmb
                                 || args.OobeSetupHelper.DeveloperSettings?.IsCustomFeatureEnabled("SeahawkMode") == true;

            string webStr = string.Empty;
            if (isSmbOrSeahawk)
            {
                webStr = _resourceInstance.GetString("TroubleshootIssuesAnotherComputer.Text");
            }
            else
            {
                webStr = _resourceInstance.GetString("TroubleshootIssuesMobile.Text");
            }
               
            BodyOneCustom.SetWebViewContent(webStr, true, false, @"HPSimplified-Light", 16, 1.2);
            BodyOneCustom.DisableScrolling = true;
            webStr = _resourceInstance.GetString("NetworkTroubleshootEthernet.Text");
            // Turns the link into an Id, so LinkIdEvent can match EthernetConnect and perform the
            // segue instead of following the link.
            webStr = webStr.Replace("NavigateUri='#EthernetConnect'", "Id=EthernetConnect");
            InstructionFourCustom.SetWebViewContent(webStr, true, false, @"HPSimplified-Light", 16, 1.2);
            // Turned off so that the height constraint set below controls this view's height,
            // rather than its autoresizing mask.
            InstructionFourCustom.TranslatesAutoresizingMaskIntoConstraints = false;
            InstructionFourCustom.DisableScrolling = true;

            InstructionFourCustom.LinkIdEvent += (sender,e) => {
                if (e.Id.Equals("EthernetConnect"))
                    PerformSegue("NetworkShowHowSegue", this);
            };
            // Once the HTML finishes loading, the height constraint takes the content height (for
            // a content height of 120, the constraint becomes 120), so the block fits its text
            // with scrolling off.
            InstructionFourCustom.WebViewFinishedLoadEvent += (sender, e) => {
                InstructionFourHeightConstraint.Constant = (nfloat)e.ContentHeight;
                InstructionFourCustom.UpdateConstraints();
            };
        }

        private void SetTitleFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(titleFont, titleFontSize);
        }

        private void SetBodyFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(bodyFont, bodyFontSize);
        }

        private void SetInstructionHeadFont(NSTextField text)
        {
            text.Font = NSFont.FromFontName(titleFont, instructionHeadFontSize);
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            string msg = $"Property {prop} : ";
            // Only ShowCancelConfirmation is acted on; every other property falls to the default
            // case.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();

                        if (_vm.ShowCancelConfirmation)
                            Wizard.DisplayCancelConfirmation(_vm);
                        break;
                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        #region cancel and back button handlers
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
            _vm.CancelButtonHandler();
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
                _vm.CancelConfirmedHandler();
            else if (args.Value == ConfirmCancelResponse.Install)
                _vm.ManualInstallHandler();
            else if (args.Value == ConfirmCancelResponse.Back)
                _vm.HideCancelDialog();
        }
#endregion

#region segues
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            // Hands the dialog the wizard, the network help type and the resource strings, and
            // routes its search button to the same handler the right button uses.
            if (segue.Identifier == "NetworkShowHowSegue")
            {
                SetupHelpShowHowDialogueViewController dialog = segue.DestinationController as SetupHelpShowHowDialogueViewController;
                dialog.Wizard = this.Wizard;
                dialog.helpType = SetupHelpShowHowDialogueViewController.HelpType.HelpTypeNetwork;
                dialog.ResourceInstance = _resourceInstance;
                dialog.OnSearchButtonClickEvent += (s, e) => {
                    _vm.NextButtonHandler();
                };
            }
        }
        #endregion

    }
}
