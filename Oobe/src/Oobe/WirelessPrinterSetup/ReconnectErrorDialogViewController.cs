/*
 * Builds a dialog on a white layer, covered by a grey overlay while shown, that fills localized
 * text and step lists into its labels and two web views. The settings button opens the Network
 * pane and records a button-click event. The done button raises DoneEvent for the caller. The
 * second web view's height constraint follows its loaded content.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using IXVEVO.DataCollection;
using Gotham_Common;
using Gotham_Mac;
using HPResourceInstance.Abstractions;
using DryIoc;
using CoreGraphics;
using static Gotham_CustomControls.EmbeddedLinksWkWebViewDelegate;
using Gotham_CustomControls;

namespace Oobe.WirelessPrinterSetup
{
    /// <summary>
    /// Dialog to display when reconnecting the printer to the wifi network has failed.
    /// </summary>
    public partial class ReconnectErrorDialogViewController : BaseViewController
    {
        #region Public Methods and Properties

        /// <summary>
        /// Must be assigned before the view loads; when it is null, ViewDidLoad skips all
        /// localization and wires neither button.
        /// </summary>
        public IResourceInstance ResourceInstance;
        /// <summary>
        /// Starts with an empty handler, so the event is never null even without subscribers.
        /// </summary>
        public event EventHandler<EventArgs> DoneEvent = delegate { };

        #endregion
        #region Private Attributes

        /// <summary>
        /// Guards the one-time setup in ViewDidLoad, so texts and handlers are applied once per
        /// instance.
        /// </summary>
        private bool  _appeared;
        /// <summary>
        /// Kept so ViewWillDisappear removes the same overlay view that ViewDidLoad added.
        /// </summary>
        private NSView _overlay;

        #endregion
        #region Constructors

        // Called when created from unmanaged code
        public ReconnectErrorDialogViewController (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public ReconnectErrorDialogViewController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        // Call to load from the XIB/NIB file
        public ReconnectErrorDialogViewController () : base ("NSView", NSBundle.MainBundle)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }

        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;

            if (!_appeared)
            {
                _appeared = true;

                // Localize everything if we can
                if (ResourceInstance != null)
                {
                    DialogTitle.StringValue = ResourceInstance.GetString("ReconnectFailure.Text");
                    DialogDesc1.StringValue = ResourceInstance.GetString("ReconnectFailureDesc1.Text");
                    // Both step lists are loaded as web content with the same font arguments, so
                    // they look alike.
                    DialogSteps1.SetWebViewContent(ResourceInstance.GetString("NoNetworkToWifiSteps1_Mac"), true, false, "HPSimplified-Light", 15, 1.7);
                    SettingsButton.Title = ResourceInstance.GetString("Network_Mac");

                    DialogSteps2.SetWebViewContent(ResourceInstance.GetString("NoNetworkToWifiSteps2_Mac"), true, false, "HPSimplified-Light", 15, 1.7);
                    DoneButton.Title = ResourceInstance.GetString("Continue.Content");

                    SettingsButton.Activated += (object sender, EventArgs e) =>
                    {
                        SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
                        // After opening the pane, a button-click UI event is recorded with this
                        // dialog's identifiers and the action name OpenNetworkSettings.
                        DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked,
                                                                       "PcWifiReconnectErrorModal",
                                                                       "HardwareSetup-v01",
                                                                       "/OobeConnectionWifi/",
                                                                       null,
                                                                       "OpenNetworkSettings");
                    };

                    DoneButton.Activated += (object sender, EventArgs e) =>
                    {
                        DoneEvent?.Invoke(this, EventArgs.Empty);
                    };
                }

                // Update dialog_desc_2 height depends on the height of the webview
                DialogSteps2.WebViewFinishedLoadEvent += (object sender, WKWebViewLoadedEventArgs e) =>
                {
                    // Sets the constraint to the loaded content height plus 2 points: content 180
                    // high gives 182. This runs whenever loading finishes, which can be after the
                    // preferred size below was taken.
                    DialogDesc2HeightConstraint.Constant = (nfloat)e.ContentHeight + 2;
                    DialogSteps2.UpdateConstraints();
                };
                // Forces layout now so View.Frame has its settled size before it is copied to
                // PreferredContentSize.
                View.LayoutSubtreeIfNeeded();

                // Set the Preferred Size based on the final height
                PreferredContentSize = View.Frame.Size;
            }

            // Added outside the one-time guard and stored in _overlay so ViewWillDisappear can
            // remove it.
            _overlay = AddGreyOverlay(null);
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Removes the overlay added in ViewDidLoad so it does not remain after the dialog
            // goes.
            RemoveGreyOverlay(_overlay);
        }

    }
}
