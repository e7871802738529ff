/*
 * Presents a page offering two setup routes, USB and wifi, and passes each choice, the home button
 * and cancel-dialog answers to a view model held in a static field, so every instance of this
 * controller shares it. ViewDidLoad fills the localized texts, styles both option boxes and wires
 * the two buttons. ViewWillAppear runs the model's first-time setup once per wizard session and
 * subscribes to its property changes, and ViewWillDisappear unsubscribes. ViewDidAppear starts the
 * model once per controller instance. Changes to the error and cancel flags become alerts or the
 * wizard's cancel confirmation, shown on the main thread.
 */
using System;
using AppKit;
using CoreGraphics;
using DryIoc;
using Foundation;
using Gotham.CustomControls;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.SetupUtils.Abstractions;

namespace Oobe.UsbSetupOfWifi
{
    public partial class FlexUsbToNetworkViewController : OobeViewController
    {
        public FlexUsbToNetworkViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public FlexUsbToNetworkViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public FlexUsbToNetworkViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Holds the last wizard session this page was set up for; because it is static, a new
        /// controller in the same session skips FirstTimeInit in ViewWillAppear.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Static, so the view model outlives any single controller and keeps its state when the
        /// page is created again; Initialize builds it only while it is still null.
        /// </summary>
        static OobeFlexUsbToNetworkViewModel _vm;

        /// <summary>
        /// Resolved from the container on every read; DryIoc's IfUnresolved.Throw makes a missing
        /// registration throw rather than return null.
        /// </summary>
        private ISetupUtils _setupUtils
        {
            get { return TheContainer.Resolve<ISetupUtils>(IfUnresolved.Throw); }
        }

        void Initialize()
        {
            // Only the first controller constructed creates the model; later instances reuse it,
            // so the device manager and log helper passed here are the ones that first instance
            // had.
            if (_vm == null)
                _vm = new OobeFlexUsbToNetworkViewModel(_deviceManager, _setupUtils, _logHelper);
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Store the local ui wizard state in the global state for use in main wizard and other sub dialogs
            Wizard.CurrentOobeVm = _vm;

            //
            // Localization and initialization
            //

            //MAIN TITLE//
            string pageTitle = _resourceInstance.GetString("FlexUsb2NetworkTitle.Text");
            if (pageTitle == null) Console.WriteLine("!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
            ForceUsbTitle.StringValue = pageTitle;

            //FORCE BY USB BOX//
            UsbContentBox.BorderColor = HpGray;

            var usbContentView = UsbBox.ContentView as NSView;
            // Makes the content view layer-backed so the shadow assigned below is drawn around it.
            usbContentView.WantsLayer = true;

            var usbShadow = new NSShadow();
            usbShadow.ShadowColor = HpGray;
            // A zero offset with a 3.5-point blur spreads the shadow evenly on all sides instead
            // of casting it in one direction.
            usbShadow.ShadowOffset = new CGSize(0, 0);
            usbShadow.ShadowBlurRadius = 3.5f;
            usbContentView.Shadow = usbShadow;

            ConnectUsbBtn.Title = _resourceInstance.GetString("FlexUsb2NetworkUsbBtn.Content");
            // The click goes straight to the view model, which decides what the USB route does.
            ConnectUsbBtn.Activated += delegate
            {
                _vm.UsbSelectedHandler();
            };

            int lineSpacing = 1;
            // Changes only the typeface of the check label and keeps the point size set in the
            // XIB.
            UsbCheck1.Font = NSFont.FromFontName("HPGlyph-Regular", UsbCheck1.Font.PointSize);
            UsbText1.StringValue= _resourceInstance.GetString("FlexUsb2NetworkUsb1.Text");
            UsbText1.SetLineSpacing(lineSpacing);

            UsbCheck2.Font = NSFont.FromFontName("HPGlyph-Regular", UsbCheck2.Font.PointSize);
            UsbText2.StringValue = _resourceInstance.GetString("FlexUsb2NetworkUsb2.Text");
            UsbText2.SetLineSpacing(lineSpacing);

            //SETUP FROM WIFI BOX//
            var wifiContentView = WifiBox.ContentView as NSView;
            wifiContentView.WantsLayer = true;

            var wifiShadow = new NSShadow();
            wifiShadow.ShadowColor = HpGray;
            wifiShadow.ShadowOffset = new CGSize(0, 0);
            wifiShadow.ShadowBlurRadius = 3.5f;
            wifiContentView.Shadow = wifiShadow;

            // The wifi box gets a blue border and a banner, where the USB box above has a grey
            // border and no banner.
            WifiContentBox.BorderColor = HpBlue;
            WifiContentBox.AddBannerToBox(28f, null);
            RecommendLbl.StringValue= _resourceInstance.GetString("FlexUsb2NetworkWifiHdr.Text");

            ConnectWifiBtn.Title = _resourceInstance.GetString("FlexUsb2NetworkWifiBtn.Content");
            ConnectWifiBtn.Activated += delegate
            {
                _vm.WifiSelectedHandler();
            };

            WifiCheck1.Font = NSFont.FromFontName("HPGlyph-Regular", WifiCheck1.Font.PointSize);
            WifiText1.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifi1.Text");
            WifiText1.SetLineSpacing(lineSpacing);

            WifiCheck2.Font = NSFont.FromFontName("HPGlyph-Regular", WifiCheck2.Font.PointSize);
            WifiText2.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifi2.Text");
            WifiText2.SetLineSpacing(lineSpacing);

            WifiCheck3.Font = NSFont.FromFontName("HPGlyph-Regular", WifiCheck3.Font.PointSize);
            WifiText3.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifi3.Text");
            WifiText3.SetLineSpacing(lineSpacing);

            WifiCheck4.Font = NSFont.FromFontName("HPGlyph-Regular", WifiCheck4.Font.PointSize);
            WifiText4.StringValue= _resourceInstance.GetString("FlexUsb2NetworkWifi4.Text");
            WifiText4.SetLineSpacing(lineSpacing);

            WifiText5.StringValue = _resourceInstance.GetString("FlexUsb2NetworkWifi5.Text");
            WifiText5.SetLineSpacing(lineSpacing);

            //Adjust layout if we are in right to left environment
            if (UILayoutUtils.UILayoutIsRTL())
            {
                // Exchanging the two frames mirrors the order of the boxes for right-to-left
                // layouts; any size difference between the boxes moves with the frames.
                CGRect swap = UsbBox.Frame;
                UsbBox.Frame = WifiBox.Frame;
                WifiBox.Frame = swap;
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // FirstTimeInit runs only when the wizard session differs from the stored one, so
            // coming back to the page within one session keeps the model's state; the new session
            // id is stored before the call.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                // initialize UI on first time load
                _currentSession = Wizard.OobeSession;

                // cache a reference to the command arguments for initialization of the UI
                var oobeCommandEventArgs = Wizard.OobeCommandArgs;
                _vm.FirstTimeInit(oobeCommandEventArgs);
            }

            // Subscribed on each appearance and removed in ViewWillDisappear, so the static model
            // holds this controller's handler only while the view is shown and each change is
            // handled once.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        private bool _appeared = false;
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // _appeared belongs to the instance, so the model's Initialize runs at most once per
            // controller, on its first appearance. If the window's last state was miniaturized at
            // that moment, the flag is still set and Initialize is not run for this instance.
            if (!_appeared)
            {
                _appeared = true;
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                    _vm.Initialize();
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The property name is taken from the event before dispatching, while the model's flag
            // values are read inside the main-thread block when it runs, not when the event fired.
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";
            // The alerts and wizard calls touch the UI, so they run on the main thread whatever
            // thread raised the event; the async lambda awaits each alert.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "ShowInternetError":
                        msg += _vm.ShowInternetError.ToString();
                        // Only a change to true opens the alert; a change to false does nothing
                        // here.
                        if (_vm.ShowInternetError)
                        {
                            string subtitle = _resourceInstance.GetString("ErrorInternetDesc.Text");
                            // Joins the two description strings with two newlines, so they appear
                            // as separate paragraphs.
                            subtitle += Environment.NewLine + Environment.NewLine;
                            subtitle += _resourceInstance.GetString("ErrorInternetDesc2.Text");
                            var alert = new AlertArguments(AlertStyle.Error,
                                                       _resourceInstance.GetString("ErrorInternetTitle.Text"),
                                                       subtitle);
                            alert.AddButton(AlertButtonStyle.Primary,
                                            _resourceInstance.GetString("Continue.Content"),
                                            1, true, true);
                            await DisplayAlert(alert);
                        }
                        break;

                    case "ShowNetworkError":
                        msg += _vm.ShowNetworkError.ToString();
                        if (_vm.ShowNetworkError)
                        {
                            string subtitle = _resourceInstance.GetString("SameNetworkDesc.Text");
                            subtitle += Environment.NewLine + Environment.NewLine;
                            subtitle += _resourceInstance.GetString("SameNetworkDesc2.Text");
                            var alert = new AlertArguments(AlertStyle.Error,
                                                           _resourceInstance.GetString("SameNetworkHeader.Text"),
                                                           subtitle);
                            alert.AddButton(AlertButtonStyle.Primary,
                                            _resourceInstance.GetString("Continue.Content"),
                                            1, true, true);
                            // The secondary button's callback opens the Network pane of System
                            // Preferences.
                            alert.AddButton(AlertButtonStyle.Secondary,
                                            _resourceInstance.GetString("OpenSettingsButton.Content"),
                                            2, true, false, (alert_) =>
                                            {
                                                SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
                                            });
                            await DisplayAlert(alert);
                        }
                        break;

                    case "ShowCancelConfirmation":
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
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // The home button is handled as a cancel request passed to the model.
            _vm.CancelButtonHandler();
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Ok confirms the cancel, Install switches to manual install and Dismiss hides the
            // dialog; any other response is ignored.
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            } else if (args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            } else if (args.Value == ConfirmCancelResponse.Dismiss)
            {
                _vm.HideCancelDialog();
            }
        }

    }
}
