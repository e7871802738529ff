/*
 * Shows the wizard page reporting that the printer is connected: a title, an icon for the
 * connection type, the model name, the network name and a bottom line of text, all bound through
 * key-value-observable properties. Like the other wizard pages, it shares one static view model of
 * type OobePrinterConnectedViewModel across instances. It resets that view model with
 * FirstTimeInit once per wizard session and subscribes to its change events while visible. The
 * first appearance of each instance starts Initialize unless the window was miniaturized.
 * View-model changes update the bound properties, swap the title and icon between Wi-Fi and
 * non-Wi-Fi forms, show or hide the wizard's right button and its progress, and open an "unable to
 * connect" dialog through a storyboard segue over a grey overlay. The dialog's Try Again and Exit
 * Setup events remove the overlay and call back into the view model.
 */
using System;
using AppKit;
using Foundation;
using StandardStyles;
using IXVEVO.ExtensionsVm.OobeSetup;
using System.ComponentModel;
using IXVEVO.ExtensionViewModels.CommonUi;
using DryIoc;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DevSettings;
using Gotham_Common;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.CoreVm;
using Gotham_Mac.Oobe.ConnectClient;

namespace Oobe.ConnectClient
{
    [Register("PrinterConnectedViewController")]
    public class PrinterConnectedViewController : OobeViewController
    {        
        /// <summary>
        /// Static, so the session last handled by any instance decides whether FirstTimeInit runs
        /// again.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Created by the first constructor and shared by all later instances, together with its
        /// subscribers and state.
        /// </summary>
        private static OobePrinterConnectedViewModel _vm = null;
        
        private string _productModelName;
        /// <summary>
        /// Each exported property raises WillChangeValue/DidChangeValue around its assignment, so
        /// nib bindings on the same key name refresh; the exported name and the string passed must
        /// both match the binding key path.
        /// </summary>
        [Export("ProductModelName")]
        public string ProductModelName
        {
            get { return _productModelName; }
            set
            {
                this.WillChangeValue("ProductModelName");
                this._productModelName = value;
                this.DidChangeValue("ProductModelName");
            }
        }

        /// <summary>
        /// Set to "wifi_icon_lg" or "devices" depending on the view model's IsNotWifi.
        /// </summary>
        private NSImage _connectionTypeIcon;
        [Export("ConnectionTypeIcon")]
        public NSImage ConnectionTypeIcon
        {
            get { return _connectionTypeIcon; }
            set
            {
                this.WillChangeValue("ConnectionTypeIcon");
                this._connectionTypeIcon = value;
                this.DidChangeValue("ConnectionTypeIcon");
            }
        }

        private string _clientNetworkSsid;
        [Export("ClientNetworkSsid")]
        public string ClientNetworkSsid
        {
            get { return _clientNetworkSsid; }
            set
            {
                this.WillChangeValue("ClientNetworkSsid");
                this._clientNetworkSsid = value;
                this.DidChangeValue("ClientNetworkSsid");
            }
        }

        private string _bottomLineString;
        [Export("BottomLineString")]
        public string BottomLineString
        {
            get { return _bottomLineString; }
            set
            {
                this.WillChangeValue("BottomLineString");
                this._bottomLineString = value;
                this.DidChangeValue("BottomLineString");
            }
        }

        /// <summary>
        /// Filled in PrepareForSegue when the unable-to-connect dialog opens; the controller
        /// subscribes to its two events there.
        /// </summary>
        UnableToConnectPrinterDialogViewController _unableToConnectVC = null;
        /// <summary>
        /// Holds the grey overlay behind the dialog; a non-null value means an overlay is already
        /// shown, so a repeated error does not stack a second one.
        /// </summary>
        NSView _unableToConnectDialogOverlay = null;

        #region Constructors
        
        /// <summary>
        /// Per instance; lets the asynchronous Initialize start only on the first ViewDidAppear of
        /// this controller.
        /// </summary>
        private bool _appeared = false;

        public PrinterConnectedViewController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public PrinterConnectedViewController (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        public PrinterConnectedViewController () : base ("PrinterConnectedView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Every constructor calls this; the null check keeps the shared view model. Building it
        /// resolves IDeveloperSettings from BaseViewController.TheContainer, so the container must
        /// be set up before the first construction.
        /// </summary>
        private void Initialize()
        {
            if (_vm == null)
            {
                _vm = new OobePrinterConnectedViewModel(BaseViewController._deviceManager, BaseViewController._appSettings, 
                    BaseViewController._logHelper, BaseViewController.TheContainer.Resolve<IDeveloperSettings>());
            }
        }
        #endregion

        #region Events and Event handlers

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Fills the localized texts when the view loads; ViewWillAppear and the IsNotWifi case
            // may later replace the title.
            this.ConnectionDoneTitle.StringValue = _resourceInstance.GetString("ConnectionDoneTitle.Text");
            this.ConnectionDoneDesc.StringValue = _resourceInstance.GetString("ConnectionDoneDesc.Text");
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // FirstTimeInit runs only when the wizard has started a new session since this page
            // last reset the view model.
            if (Wizard.OobeSession != _currentSession)
            {
                _currentSession = Wizard.OobeSession;

                // need to pass in OobeExtCommandEventArgs to FirstTimeInit()
                var ea = Wizard.OobeCommandArgs;

                _vm.FirstTimeInit(ea);
            }

            // Resets the title and icon to the Wi-Fi form on each appearance; an IsNotWifi change
            // from the view model can then switch them.
            this.ConnectionDoneTitle.StringValue = _resourceInstance.GetString("ConnectionDoneTitle.Text");
            this.ConnectionTypeIcon = NSImage.ImageNamed("wifi_icon_lg");

            // Added on every appearance and removed in ViewWillDisappear; since the view model is
            // shared, the two must stay paired or handlers pile up.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            // _appeared is set before the window-state check, so a first appearance while
            // miniaturized means this instance never starts Initialize.
            if (!_appeared)
            {
                _appeared = true;
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize();
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// The property name is captured before the handler moves to the main thread, where every
        /// UI update happens.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            string msg = $"Property {prop} : ";

            InvokeOnMainThread(() =>
            {

                switch (prop)
                {

                    // Only recorded in the local description; opt-in state changes nothing on this
                    // page.
                    case "IsOptedIn":
                        msg += _vm.IsOptedIn.ToString();
                        break;
                    case "PrinterModelName":
                        msg += _vm.PrinterModelName;
                        this.ProductModelName = _vm.PrinterModelName;
                        break;
                    case "ClientNetworkSsid":
                        msg += _vm.ClientNetworkSsid;
                        this.ClientNetworkSsid = _vm.ClientNetworkSsid;
                        break;
                    case "IsNotWifi":
                        msg += _vm.IsNotWifi.ToString();
                        // False selects the Wi-Fi title and icon; true selects the non-Wi-Fi title
                        // and the "devices" image.
                        if (!_vm.IsNotWifi)
                        {
                            this.ConnectionDoneTitle.StringValue = _resourceInstance.GetString("ConnectionDoneTitle.Text");
                            this.ConnectionTypeIcon = NSImage.ImageNamed("wifi_icon_lg");
                        }
                        else
                        {
                            this.ConnectionDoneTitle.StringValue = _resourceInstance.GetString("ConnectedNotWifiTitle.Text");
                            this.ConnectionTypeIcon = NSImage.ImageNamed("devices");
                        }
                        break;
                    case "BottomLineString":
                        msg += _vm.BottomLineString;
                        this.BottomLineString = _vm.BottomLineString;
                        break;
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }                        
                        break;
                    case "ShowDeviceConnectionError":
                        msg += _vm.ShowDeviceConnectionError.ToString();
                        BaseViewController._logHelper?.LogInfo(LogLevel.Info, () => "ShowDeviceConnectionError :" + _vm.ShowDeviceConnectionError.ToString());
                        // Only a true value shows the dialog; the overlay is created only when
                        // none is shown, so a second error in a row reuses it before the segue
                        // opens the dialog again.
                        if (_vm.ShowDeviceConnectionError)
                        {
                            if (_unableToConnectDialogOverlay == null)
                            {
                                _unableToConnectDialogOverlay = AddGreyOverlay();
                            }

                            PerformSegue("UnableToConnectSegue", this);
                        }
                        break;
                    case "WaitingForData":
                        msg += _vm.WaitingForData.ToString();
                        BaseViewController._logHelper?.LogInfo(LogLevel.Info, () => "WaitingForData :" + _vm.WaitingForData.ToString());
                        // While data is pending, the right button is hidden and the wizard shows
                        // progress in its place; both follow the same flag, so they switch
                        // together.
                        this.Wizard.WizardRightButton.Hidden = _vm.WaitingForData;
                        Wizard.RightButtonProgress = _vm.WaitingForData;
                        break;
                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// Runs before the unable-to-connect dialog is shown; it hands the dialog this controller
        /// as presenter, the window frame, and the printer's network name and IP address from the
        /// view model.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            if (segue.Identifier == "UnableToConnectSegue")
            {
                _unableToConnectVC = segue.DestinationController as UnableToConnectPrinterDialogViewController;
                // Both event handlers clear the overlay before calling the view model, so closing
                // the dialog either way removes the grey layer.
                _unableToConnectVC.TryAgainEvent += TryAgainEvent;
                _unableToConnectVC.ExitSetUPEvent += ExitSetUPEvent;
                _unableToConnectVC.Presentor = this;
                _unableToConnectVC.WindowFrame = this.View.Window.Frame;
                // The dialog's ClientNetworkSsid receives the printer's network name
                // (PrinterSsidString), not the client network name used by this page's own
                // ClientNetworkSsid.
                _unableToConnectVC.ClientNetworkSsid = _vm.PrinterSsidString;
                _unableToConnectVC.PrinterIpString = _vm.PrinterIpString;
            }
        }

        #region SegueEvent
        /// <summary>
        /// Removes the overlay, then lets the view model leave setup; an exception from either step
        /// is logged and not rethrown.
        /// </summary>
        void ExitSetUPEvent(object sender, EventArgs e)
        {
            BaseViewController._logHelper?.LogEnter("Enter ExitSetUPEvent");
            try
            {                
                if (_unableToConnectDialogOverlay != null)
                {
                    RemoveGreyOverlay(_unableToConnectDialogOverlay);
                    _unableToConnectDialogOverlay = null;
                }

                _vm.ExitSetupButtonHandler();
            }
            catch (Exception ex)
            {
                BaseViewController._logHelper?.LogException("Exception in ExitSetUPEvent", ex);
            }
            BaseViewController._logHelper?.LogExit("Enter ExitSetUPEvent");
        }

        /// <summary>
        /// Removes the overlay first so the page is usable during the retry, then awaits the view
        /// model's retry. A new failure brings the dialog back through ShowDeviceConnectionError.
        /// Exceptions are caught and logged.
        /// </summary>
        async void TryAgainEvent(object sender, EventArgs e)
        {
            BaseViewController._logHelper?.LogEnter("Enter TryAgainEvent");
            try
            {

                if (_unableToConnectDialogOverlay != null)
                {
                    RemoveGreyOverlay(_unableToConnectDialogOverlay);
                    _unableToConnectDialogOverlay = null;
                }
                await _vm.TryAgainButtonHandler();
            }
            catch (Exception ex)
            {
                BaseViewController._logHelper?.LogException("Exception in TryAgainEvent", ex);
            }
            BaseViewController._logHelper?.LogExit("Enter TryAgainEvent");

        }
        #endregion

        /// <summary>
        /// Only asks the view model to cancel; a confirmation it requests reaches the wizard
        /// through the ShowCancelConfirmation case.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }
        /// <summary>
        /// Awaits the view model's next-step handler and logs any exception it throws instead of
        /// letting it escape the async void method.
        /// </summary>
        public override async void HandleRightButtonClick(object sender, EventArgs args)
        {
            try
            {
                await _vm.NextButtonHandler();
            }
            catch (Exception ex)
            {
                BaseViewController._logHelper?.LogException(() => "PrinterConnectedViewController-HandleRightButtonClick" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Maps the three known confirmation responses to view-model handlers; any other value does
        /// nothing.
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
            else if (args.Value == ConfirmCancelResponse.Close)
            {
                _vm.HideCancelDialog();
            }
        }
        #endregion

        #region Outlets

        [Outlet]
        private BodyText ConnectionDoneDesc { get; set; }

        [Outlet]
        private TitleText ConnectionDoneTitle { get; set; }

        [Outlet]
        private NSView FirstLinecustomView { get; set; }

        [Outlet]
        private NSView FirstProgressLine { get; set; }

        [Outlet]
        private NSTextField FirstProgressText { get; set; }

        [Outlet]
        private NSTextField FourthProgressText { get; set; }

        [Outlet]
        private NSView SecondProgressLine { get; set; }

        [Outlet]
        private NSTextField SecondProgressText { get; set; }

        [Outlet]
        private NSView ThirdProgressLine { get; set; }

        [Outlet]
        private NSTextField ThirdProgressText { get; set; }

        /// <summary>
        /// Disposes each designer outlet that is set and clears the reference; null outlets are
        /// skipped.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ConnectionDoneDesc != null)
            {
                ConnectionDoneDesc.Dispose();
                ConnectionDoneDesc = null;
            }

            if (ConnectionDoneTitle != null)
            {
                ConnectionDoneTitle.Dispose();
                ConnectionDoneTitle = null;
            }

            if (FirstLinecustomView != null)
            {
                FirstLinecustomView.Dispose();
                FirstLinecustomView = null;
            }

            if (FirstProgressLine != null)
            {
                FirstProgressLine.Dispose();
                FirstProgressLine = null;
            }

            if (SecondProgressLine != null)
            {
                SecondProgressLine.Dispose();
                SecondProgressLine = null;
            }

            if (ThirdProgressLine != null)
            {
                ThirdProgressLine.Dispose();
                ThirdProgressLine = null;
            }

            if (FirstProgressText != null)
            {
                FirstProgressText.Dispose();
                FirstProgressText = null;
            }

            if (SecondProgressText != null)
            {
                SecondProgressText.Dispose();
                SecondProgressText = null;
            }

            if (ThirdProgressText != null)
            {
                ThirdProgressText.Dispose();
                ThirdProgressText = null;
            }

            if (FourthProgressText != null)
            {
                FourthProgressText.Dispose();
                FourthProgressText = null;
            }
        }

        #endregion
    }
}
