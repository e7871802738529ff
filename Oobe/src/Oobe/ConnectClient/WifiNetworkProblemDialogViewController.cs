/*
 * Shows a dialog about a Wi-Fi network problem that offers three routes: open the system Network
 * settings, change the connection through the view model, or continue. The presenter must set
 * ResourceInstance before the view appears and VM before Change connection is clicked, because
 * neither is assigned here. Continue dismisses the dialog and raises ChangeNetworkEvent only if
 * the settings button was clicked earlier in this dialog's life, so a listener can react to a
 * possible network change.
 */
using System;
using System.Text;
using Foundation;
using AppKit;
using IXVEVO.ExtensionViewModels.CommonUi;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using Gotham_Mac;
using HPResourceInstance.Abstractions;

namespace Oobe.ConnectClient
{
    [Register("WifiNetworkProblemDialogViewController")]
    public partial class WifiNetworkProblemDialogViewController : BaseViewController
    {
        public OobePrinterNetworkViewModel VM;
        public OobeWizardViewController Wizard;

        public IResourceInstance ResourceInstance;

        /// <summary>
        /// It starts with an empty delegate so it can be raised without a null check, even when
        /// nothing has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> ChangeNetworkEvent = delegate { };

        private bool _appeared;
        /// <summary>
        /// OpenSettingsButton_Clicked sets this and nothing clears it, so once settings have been
        /// opened, every later Continue raises ChangeNetworkEvent.
        /// </summary>
        private bool _changeNetworkClicked;
        private NSView _overlay;

        public WifiNetworkProblemDialogViewController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public WifiNetworkProblemDialogViewController(NSCoder coder) : base(coder)
		{
            Initialize();
		}

        public WifiNetworkProblemDialogViewController() : base("WifiNetworkProblemDialogView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize ()
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The returned overlay is kept so ViewWillDisappear removes exactly this one.
            _overlay = AddGreyOverlay();

            // The view must be layer-backed before Layer can take a background colour.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Texts and size are set only on the first appearance; later appearances keep them.
            if(!_appeared)
            {
                _appeared = true;

                SGHzWiFiIssueTitleText.StringValue = ResourceInstance.GetString("5GHzWiFiIssueTitle.Text");
                SGHzWiFiIssueDescText.StringValue = ResourceInstance.GetString("5GHzWiFiIssueDesc.Text");
                SGHzWiFiIssueMainText.StringValue = ResourceInstance.GetString("5GHzWiFiIssueMain.Text");

                SGHzWiFiIssueDesc1Text.SetWebViewContent(ResourceInstance.GetString("5GHzWiFiIssueDesc1_Mac"),true);
                OpenSettingsButton.Title = ResourceInstance.GetString("Network_Mac");


                SGHzWiFiIssueOrText.StringValue = ResourceInstance.GetString("5GHzWiFiIssueOr.Text");
                
                SGHzWiFiIssueDesc2Text.SetWebViewContent(ResourceInstance.GetString("5GHzWiFiIssueDesc2_Mac"),true);
                ChangeConnectionButton.Title = ResourceInstance.GetString("ChangeConnection.Content");

                PCWifiToWifiContinueText.SetWebViewContent(ResourceInstance.GetString("PCWifiToWifiContinue.Text"),true);
                ContinueButton.Title = ResourceInstance.GetString("Continue.Content");

                // This is taken after the texts are filled, so the presented dialog uses the
                // view's frame size at that point.
                PreferredContentSize = View.Frame.Size;
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            RemoveGreyOverlay(_overlay);
        }


        partial void ChangeConnectionButton_Clicked(NSObject sender)
        {
            // The dialog is dismissed first and the view model is told second, so the dialog is
            // already gone before any step the handler starts.
            PresentingViewController.DismissViewController(this);
            VM.ChangeConnectionButtonHandler();
        }

        partial void ContinueButton_Clicked(NSObject sender)
        {
            PresentingViewController.DismissViewController(this);
            if(_changeNetworkClicked)
            {
                ChangeNetworkEvent(this, EventArgs.Empty);
            }
        }

        partial void OpenSettingsButton_Clicked(NSObject sender)
        {
            _changeNetworkClicked = true;
            SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
        }
    }
}
