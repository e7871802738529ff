/*
 * Shows a white dialog saying no printer was found, with a grey overlay while it is visible. It
 * gives Wi-Fi steps rendered as HTML, a button that opens the macOS Network preferences, and Exit
 * Setup and Try Again buttons that only raise events for the owner to handle. All text and button
 * wiring happen on the first ViewWillAppear, so the owner must set ResourceInstance before the
 * view appears.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using HPResourceInstance.Abstractions;
using ObjCRuntime;


namespace Oobe.ConnectClient
{
    [Register("NoOnlinePrinterDialogViewController")]
    public partial class NoOnlinePrinterDialogViewController : BaseViewController
    {
        /// <summary>
        /// This must be assigned before the view first appears, because ViewWillAppear reads every
        /// string from it.
        /// </summary>
        public IResourceInstance ResourceInstance;
        bool _appeared;
        NSView _overlay;
        /// <summary>
        /// Both events start with an empty delegate, so raising them with no subscribers does
        /// nothing instead of throwing.
        /// </summary>
        public event EventHandler<EventArgs> ExitSetupEvent = delegate { };
        public event EventHandler<EventArgs> TryAgainEvent = delegate { };
        public NoOnlinePrinterDialogViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public NoOnlinePrinterDialogViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        public NoOnlinePrinterDialogViewController() : base("NSView", NSBundle.MainBundle)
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

            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The guard keeps the Activated handlers from being added again on later appearances,
            // which would raise each event more than once per click.
            if (!_appeared)
            {
                _appeared = true;

                NoOnlineTitle.StringValue = ResourceInstance.GetString("NoPrinterFound.Text");
                NoOnlineDesc.StringValue = ResourceInstance.GetString("MobileToWifiDesc.Text");

                Step1.SetWebViewContent(ResourceInstance.GetString("NoNetworkToWifiStep1_Mac"), true, false, "HPSimplified-Light", 15, 1.7);

                NetworkButton.Title = ResourceInstance.GetString("Network_Mac");

                OtherSteps.SetWebViewContent(ResourceInstance.GetString("NoNetworkToWifiOtherStepsTryAgain_Mac"), true, false, "HPSimplified-Light", 15, 1.7);
             
                ExitSetupButton.Title = ResourceInstance.GetString("ExitButton.Content");

                ExitSetupButton.Activated += (sender, e) =>
                {
                    ExitSetupEvent(this, EventArgs.Empty);
                };

                TryAgainButton.Title = ResourceInstance.GetString("TryAgainButton.Content");

                TryAgainButton.Activated += (sender, e) =>
                {
                    TryAgainEvent(this, EventArgs.Empty);
                };

                // The dialog's preferred size is taken from the layout after the text is set.
                this.PreferredContentSize = this.View.Frame.Size;

				// The overlay reference is kept so ViewWillDisappear can remove the same view.
				_overlay = AddGreyOverlay(null);
            }
        }

		public override void ViewWillDisappear()
		{
			base.ViewWillDisappear();

			RemoveGreyOverlay(_overlay);
		}

        partial void OnNetworkButton_Click(NSObject sender)
        {
            SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
        }
    }
}
