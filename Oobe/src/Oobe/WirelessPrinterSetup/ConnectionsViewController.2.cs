/*
 * Drives the screen that shows progress while a printer joins a wireless network, by mirroring a
 * view model shared by every instance of this controller onto four step indicators, three
 * connector bars and their labels. The constructors create the shared model once, ViewWillAppear
 * re-initializes it for each new wizard session and subscribes to its change events, and
 * ViewDidAppear starts the model's work once per instance. VM_PropertyChanged maps each named
 * property change to control updates or to error dialogs, and the user's choice in those dialogs
 * is passed back to a model handler. Storyboard segues open the reconnect and check-update
 * dialogs, which PrepareForSegue wires to the same handlers.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery.Ble;
using IXVEVO.Jarvis.Logger;
using StandardStyles;
using WebKit;

namespace Oobe.WirelessPrinterSetup
{
    [Register("ConnectionsViewController")]
    public partial class ConnectionsViewController : OobeViewController
    {
        /// <summary>
        /// Static, so it outlives each controller instance; ViewWillAppear compares it with the
        /// wizard's session id so that FirstTimeInit runs only when a new session starts, not on
        /// every re-creation of the view.
        /// </summary>
        private static Guid _currentSession;

        // this viewModel can be compared to an argument for a dialog.
        // Since a view is constructed and deconstructed for each step,
        // the viewmodel must be persistent such that it can provide information
        // to the constructed/reconstructed steps, as well as some popups
        private static OobeConnectionsViewModel _vm;
        /// <summary>
        /// Stays null when no device manager exists, and ViewWillAppear then skips the BLE
        /// subscription.
        /// </summary>
        private IDeviceOperation _deviceOperationService;
        /// <summary>
        /// Set in PrepareForSegue when the reconnect dialog opens and cleared when the model hides
        /// the overlay, so the dialog can be dismissed from code.
        /// </summary>
        private ReconnectErrorDialogViewController _reconnectDialog;
        /// <summary>
        /// Per instance, unlike the static model, so each newly built view starts the progress
        /// animation and model initialization again.
        /// </summary>
        private bool _appeared;

        // Called when created from unmanaged code
        public ConnectionsViewController(nint handle) : base(handle)
        {
            // All three constructors end in Initialize, so the shared model exists however the
            // controller is built.
            Initialize();
        }

        [Export("initWithCoder:")]
        public ConnectionsViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public ConnectionsViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Creates the static model from the base controller's shared services only on first use;
        /// later instances reuse it, so any state it holds carries across steps.
        /// </summary>
        private void Initialize()
        {
            // only do this once per singleton
            if (_vm == null)
            {
                _vm = new OobeConnectionsViewModel(BaseViewController._deviceManager, 
                                                    BaseViewController._appSettings, 
                                                    BaseViewController._devSettings, 
                                                    BaseViewController._logHelper); 
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // This only works well if the view loads last
            Wizard.CurrentOobeVm = _vm;

            if (BaseViewController._deviceManager != null)
            {
               
                // Cached here because ViewWillAppear needs it to attach the model's BLE state
                // handler.
                _deviceOperationService = BaseViewController._deviceManager.DeviceOperationService;
            }

            // this should stay constant
            ConnectionsTitle.StringValue = _resourceInstance.GetString("ConnectToWifiProgress.Text");
            // Keeps the label's existing point size and only changes the typeface.
            ConnectionSubHead.Font = NSFont.FromFontName("HPSimplified-Light", ConnectionSubHead.Font.PointSize);
            ConnectionSubHead.StringValue = _resourceInstance.GetString("WaitToComplete.Text");

            //Initialize the dots and visibles
            Dot1.Hidden = true;
            // All four step dots and spinners start hidden; the model reveals them through
            // Dot*Visibility and Spinner*Visibility changes.
            Dot2.Hidden = true;
            Dot3.Hidden = true;
            Dot4.Hidden = true;

            Spinner1.Hidden = true;
            Spinner2.Hidden = true;
            Spinner3.Hidden = true;
            Spinner4.Hidden = true;

            // One colour used for both fill and border of every connector bar until the model
            // sends a Rect*Fill value.
            var color = NSColor.FromRgb(214, 214, 214);

            // A custom box type is needed for FillColor and BorderColor to take effect; the height
            // is forced to 3 points while the designer width is kept.
            Rect1.BoxType = NSBoxType.Custom;
            Rect1.SetFrameSize(new CGSize(Rect1.Frame.Width, 3));
            Rect1.FillColor = color;
            Rect1.BorderColor = color;

            Rect2.BoxType = NSBoxType.Custom;
            Rect2.SetFrameSize(new CGSize(Rect2.Frame.Width, 3));
            Rect2.FillColor = color;
            Rect2.BorderColor = color;

            Rect3.BoxType = NSBoxType.Custom;
            Rect3.SetFrameSize(new CGSize(Rect3.Frame.Width, 3));
            Rect3.FillColor = color;
            Rect3.BorderColor = color;

            // Labels start empty so nothing stale shows before the model pushes Text*String
            // values.
            Text1.StringValue = String.Empty;
            Text2.StringValue = String.Empty;
            Text3.StringValue = String.Empty;
            Text4.StringValue = String.Empty;

            // text shown under some objects during the process
            TextDesc1.StringValue = String.Empty;
            TextDesc2.StringValue = String.Empty;
            TextDesc3.StringValue = String.Empty;
            TextDesc4.StringValue = String.Empty;

            // Descriptions start hidden and get a shared text colour; the model shows them through
            // TextDesc*Visibility.
            TextDesc1.Hidden = true;
            TextDesc2.Hidden = true;
            TextDesc3.Hidden = true;
            TextDesc4.Hidden = true;

            TextDesc1.TextColor = NSColor.FromRgb(0, 149, 214);
            TextDesc2.TextColor = NSColor.FromRgb(0, 149, 214);
            TextDesc3.TextColor = NSColor.FromRgb(0, 149, 214);
            TextDesc4.TextColor = NSColor.FromRgb(0, 149, 214);

        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The model is static, so without this check a re-created view would re-run
            // FirstTimeInit and reset the model in mid-session.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                // The command arguments from the wizard are handed to the model to seed it for the
                // new session.
                var cmdArgs = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(cmdArgs);
            }

            // right now this is an update label
            PrinterName.StringValue = _vm.PrinterModelName ?? string.Empty;
            ClientSsid.StringValue = _vm.ClientNetworkSsid ?? string.Empty;

            // Subscribed here and removed in ViewWillDisappear, so every appear/disappear pair
            // leaves exactly one subscription; skipping the removal would run VM_PropertyChanged
            // once per extra subscription.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;

            if (_deviceOperationService != null)
            {
                // This handler is never removed on disappear, so it is removed first and then
                // added, which keeps a single subscription however often the view appears.
                _deviceOperationService.BleStateChanged -= _vm.BleStateChangedHandler;
                _deviceOperationService.BleStateChanged += _vm.BleStateChangedHandler;
            }
        
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            // The first appearance of this instance starts the progress animation and, unless the
            // window was last miniaturized, runs the model's Initialize; later appearances do
            // neither.
            if(!_appeared)
            {
                _appeared = true;
                InitializeProgressAndSpinners();
                // Restoring from a miniaturized window raises ViewDidAppear as well, and this
                // check keeps that from starting the model's work.
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize();
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            // Detaches both handlers so a hidden view no longer updates controls or opens dialogs
            // when the shared model changes.
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// Runs on whatever thread raises the event, so all control work is moved to the main
        /// thread; msg collects the property name and its new value for the log line at the end.
        /// </summary>
        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var propertyChanged = e.PropertyName;
            string msg = "Property " + propertyChanged + " : ";

            // InvokeOnMainThread waits for the delegate, and the async delegate returns at its
            // first await; each case appends to msg before awaiting, so the logged text already
            // holds the value.
            InvokeOnMainThread(async () =>
            {
                switch (propertyChanged)
                {
                    case "Rect1Fill":
                        msg += _vm.Rect1Fill;
                        // Fill and border get the same parsed colour; a value that is not six hex
                        // digits after an optional '#' makes ColorFromHex throw.
                        Rect1.FillColor = ColorFromHex(_vm.Rect1Fill);
                        Rect1.BorderColor = ColorFromHex(_vm.Rect1Fill);
                        break;
                    case "Rect2Fill":
                        msg += _vm.Rect2Fill;
                        Rect2.FillColor = ColorFromHex(_vm.Rect2Fill);
                        Rect2.BorderColor = ColorFromHex(_vm.Rect2Fill);
                        break;
                    case "Rect3Fill":
                        msg += _vm.Rect3Fill;
                        Rect3.FillColor = ColorFromHex(_vm.Rect3Fill);
                        Rect3.BorderColor = ColorFromHex(_vm.Rect3Fill);
                        break;

                    // Dot "Checkmarks"
                    case "Dot1SourceStream":
                        msg += _vm.Dot1SourceStream?.ToString();
                        // The stream is rewound because NSImage.FromStream reads from the current
                        // position; a stream already read to its end would yield no image.
                        _vm.Dot1SourceStream.Seek(0, SeekOrigin.Begin);
                        Dot1.Image = NSImage.FromStream(_vm.Dot1SourceStream);
                        break;
                    case "Dot2SourceStream":
                        msg += _vm.Dot2SourceStream?.ToString();
                        _vm.Dot2SourceStream.Seek(0, SeekOrigin.Begin);
                        Dot2.Image = NSImage.FromStream(_vm.Dot2SourceStream);
                        break;
                    case "Dot3SourceStream":
                        msg += _vm.Dot3SourceStream?.ToString();
                        _vm.Dot3SourceStream.Seek(0, SeekOrigin.Begin);
                        Dot3.Image = NSImage.FromStream(_vm.Dot3SourceStream);
                        break;
                    case "Dot4SourceStream":
                        msg += _vm.Dot4SourceStream?.ToString();
                        _vm.Dot4SourceStream.Seek(0, SeekOrigin.Begin);
                        Dot4.Image = NSImage.FromStream(_vm.Dot4SourceStream);
                        break;
                    case "Dot1Visibility":
                        msg += _vm.Dot1Visibility.ToString();
                        // The model exposes visibility as true-means-shown while AppKit uses
                        // Hidden, so each value is inverted.
                        Dot1.Hidden = !_vm.Dot1Visibility;
                        break;
                    case "Dot2Visibility":
                        msg += _vm.Dot2Visibility.ToString();
                        Dot2.Hidden = !_vm.Dot2Visibility;
                        break;
                    case "Dot3Visibility":
                        msg += _vm.Dot3Visibility.ToString();
                        Dot3.Hidden = !_vm.Dot3Visibility;
                        break;
                    case "Dot4Visibility":
                        msg += _vm.Dot4Visibility.ToString();
                        Dot4.Hidden = !_vm.Dot4Visibility;
                        break;
                    case "Text1String":
                        msg += _vm.Text1String;
                        Text1.StringValue = _vm.Text1String;
                        break;
                    case "Text2String":
                        msg += _vm.Text2String;
                        Text2.StringValue = _vm.Text2String;
                        break;
                    case "Text3String":
                        msg += _vm.Text3String;
                        Text3.StringValue = _vm.Text3String;
                        break;
                    case "Text4String":
                        msg += _vm.Text4String;
                        Text4.StringValue = _vm.Text4String;
                        break;

                    // Spinners
                    case "Spinner1Visibility":
                        msg += _vm.Spinner1Visibility.ToString();
                        Spinner1.Hidden = !_vm.Spinner1Visibility;
                        break;
                    case "Spinner2Visibility":
                        msg += _vm.Spinner2Visibility.ToString();
                        Spinner2.Hidden = !_vm.Spinner2Visibility;
                        break;
                    case "Spinner3Visibility":
                        msg += _vm.Spinner3Visibility.ToString();
                        Spinner3.Hidden = !_vm.Spinner3Visibility;
                        break;
                    case "Spinner4Visibility":
                        msg += _vm.Spinner4Visibility.ToString();
                        Spinner4.Hidden = !_vm.Spinner4Visibility;
                        break;

                    // Text under the things
                    case "TextDesc1String":
                        msg += _vm.TextDesc1String;
                        TextDesc1.StringValue = _vm.TextDesc1String;
                        break;
                    case "TextDesc1Visibility":
                        msg += _vm.TextDesc1Visibility.ToString();
                        TextDesc1.Hidden = !_vm.TextDesc1Visibility;
                        break;
                    case "TextDesc2String":
                        msg += _vm.TextDesc2String;
                        TextDesc2.StringValue = _vm.TextDesc2String;
                        break;
                    case "TextDesc2Visibility":
                        msg += _vm.TextDesc2Visibility.ToString();
                        TextDesc2.Hidden = !_vm.TextDesc2Visibility;
                        break;
                    case "TextDesc3String":
                        msg += _vm.TextDesc3String;
                        TextDesc3.StringValue = _vm.TextDesc3String;
                        break;
                    case "TextDesc3Visibility":
                        msg += _vm.TextDesc3Visibility.ToString();
                        TextDesc3.Hidden = !_vm.TextDesc3Visibility;
                        break;
                    case "TextDesc4String":
                        msg += _vm.TextDesc4String;
                        TextDesc4.StringValue = _vm.TextDesc4String;
                        break;
                    case "TextDesc4Visibility":
                        msg += _vm.TextDesc4Visibility.ToString();
                        TextDesc4.Hidden = !_vm.TextDesc4Visibility;
                        break;

                    // Display an error/retry popup
                    case "DisplayError":
                        msg += _vm.DisplayError.ToString();
                        // A false value only restores the progress animation; a true one hides it
                        // and the back button and opens a single-button alert.
                        if (_vm.DisplayError)
                        {
                           
                            Wizard.LeftButtonVisible = false;
                            ConnectionsProgress.Hidden = true;

                            string desc = "";
                            string title = "";
                            // The first matching flag picks the message in this order: 5 GHz,
                            // unsupported network, 802.1X not supported, 802.1X cannot be
                            // configured, unsupported security, then the generic text; if several
                            // are set, only the earliest one is shown.
                            if (_vm.Display5GhzErrorText)
                            {
                                title = _resourceInstance.GetString("UnableToConnectTitle.Text");
                                desc = _resourceInstance.GetString("UnableToConnect5GHz.Text") + Environment.NewLine + 
                                        Environment.NewLine + _resourceInstance.GetString("TryAgain5GhzHelp.Text");
                            }
                            else if (_vm.DisplayUnsupportedErrorText)
                            {
                                title = _resourceInstance.GetString("UnsupportedNetworkTitle.Text");
                                desc = _resourceInstance.GetString("UnsupportedNetworkBody1.Text") + Environment.NewLine +
                                    Environment.NewLine + _resourceInstance.GetString("UnsupportedNetworkBody2.Text");
                            }
                            else if (_vm.Display802Dot1XNotSupportedErrorText)
                            {
                                title = _resourceInstance.GetString("802Dot1XAuthTitle.Text");
                                desc = _resourceInstance.GetString("802Dot1XAuthBody1.Text");
                                desc += Environment.NewLine + Environment.NewLine;
                                desc += _resourceInstance.GetString("802Dot1XAuthBody2.Text"); //"press continue." (available elsewhere)
                            }
                            else if (_vm.Display802Dot1XCannotConfigureErrorText)
                            {
                                title = _resourceInstance.GetString("802Dot1XConfigTitle.Text");
                                desc = _resourceInstance.GetString("802Dot1XConfigBody1.Text");
                                desc += Environment.NewLine + Environment.NewLine;
                                desc += _resourceInstance.GetString("802Dot1XAuthBody2.Text");
                            }
                            else if (_vm.DisplaySecurityNotSupportedErrorText)
                            {
                                title = _resourceInstance.GetString("UnknownAuthTitle.Text");
                                desc = _resourceInstance.GetString("UnknownAuthBody1.Text");
                                desc += Environment.NewLine + Environment.NewLine;
                                desc += _resourceInstance.GetString("802Dot1XAuthBody2.Text");
                            }
                            else
                            {
                                title = _resourceInstance.GetString("UnableToConnectTitle.Text");
                                desc = _resourceInstance.GetString("UnableToConnectBody1.Text") +
                                        Environment.NewLine + Environment.NewLine +
                                        _resourceInstance.GetString("UnableToConnectBody2.Text");
                            }

                            // When enabled, the model's LastError text is appended after a blank
                            // line below the chosen message.
                            if (_vm.ShowErrorCode)
                            {
                                desc = desc + Environment.NewLine + Environment.NewLine;
                                desc += _vm.LastError;
                            }

                            AlertArguments alertArgs = new AlertArguments(AlertStyle.Error, title, desc);
                                alertArgs.AddButton(AlertButtonStyle.Primary,
                                    _resourceInstance.GetString("TryAgainButton.Content"), 1);

                            // Whatever the alert returns, the model's retry handler runs once the
                            // alert closes, since the only button offered is Try Again.
                            await DisplayAlert(alertArgs);
                            await _vm.TryAgainHandler();

                        }
                        else
                        {
                            ConnectionsProgress.Hidden = false;
                        }

                        break;

                    case "DisplayConnectError":
                        {
                            msg += _vm.DisplayConnectError.ToString();
                            // A false value is only logged; no dialog is closed here.
                            if (!_vm.DisplayConnectError)
                            {
                                break;
                            }

                            var args = new AlertArguments(AlertStyle.Error,
                                                            _resourceInstance.GetString("UnableToConnectTitle.Text"),
                                                            _resourceInstance.GetString("UnableToConnectPrinter.Text"));
                            args.AddButton(AlertButtonStyle.Primary,
                                            _resourceInstance.GetString("TryAgainButton.Content"), 1);

                            await DisplayAlert(args);
                            await _vm.TryAgainHandler();
                        }
                        break;

                    case "DisplaySecondError":
                        {
                            msg += _vm.DisplaySecondError.ToString();
                            if (!_vm.DisplaySecondError)
                            {
                                break;
                            }

                            // Find the id keyword and replace with how
                            // the parser handles id
                            string desc = _resourceInstance.GetString("UnableToConnectRetryFailed.Text");
                            // The resource's link markup is rewritten into the Id= form that the
                            // alert's text parser recognizes, so the link becomes clickable with
                            // that id.
                            desc = desc.Replace("NavigateUri='#hpsupport'", "Id=hpsupport");

                            
                            AlertArguments args2 = new AlertArguments(AlertStyle.Error,
                                _resourceInstance.GetString("UnableToConnectTitle.Text"), desc);
                            args2.AddButton(AlertButtonStyle.Primary,
                                _resourceInstance.GetString("Continue.Content"), 1);
                            // Button values are 1 for Continue and 2 for Try Again, matched by the
                            // switch after the alert closes.
                            args2.AddButton(AlertButtonStyle.Secondary,
                                _resourceInstance.GetString("TryAgainButton.Content"), 2);

                            // Check to see if there is an id tag embedded with the link
                            // not that we should have a switch statement here...if we did
                            // add more that would involve the web part this could be greatly
                            // expanded
                            if(desc.Contains("Id="))
                            {
                                // The link handler is attached only when the rewritten text
                                // carries an id; a click on a link with the matching id opens the
                                // help page in the default browser, and other links do nothing.
                                args2.GetWebLink((alert, linkArgs) =>
                                {
                                    if(linkArgs != null && linkArgs.Id == "hpsupport")
                                    {
                                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(@"https://support.example/document/printer-connection-help"));
                                    }
                                });
                            }
                            
                            AlertResultCommandArgs result = await DisplayAlert(args2);

                            // A null result means no button value came back, and neither handler
                            // runs.
                            if (result == null)
                            {
                                break;
                            }

                            switch (result.Value)
                            {
                                case 1:
                                    await _vm.ContinueAfterFailingHandler();
                                    break;

                                case 2:
                                    await _vm.TryAgainHandler();
                                    break;
                            }
                        }
                        break;

                    case "DisplayReconnectErrorOverlay":
                        msg += _vm.DisplayReconnectErrorOverlay.ToString();
                        // True opens the overlay by segue, and PrepareForSegue keeps the dialog;
                        // false dismisses it only if one is open.
                        if (_vm.DisplayReconnectErrorOverlay)
                        {
                            PerformSegue("ReconnectDialogSegue", this);
                        }
                        else
                        {
                            if (_reconnectDialog != null)
                            {
                                DismissViewController(_reconnectDialog);
                                _reconnectDialog = null;
                            }
                        }

                        break;

                    case "ShowTryEthernetError":
                        msg += _vm.ShowTryEthernetError.ToString();
                        if (_vm.ShowTryEthernetError)
                        {
                            string desc = _resourceInstance.GetString("ErrorConnectToWifiDesc1.Text");
                            desc = desc + Environment.NewLine + Environment.NewLine;
                            // Example: with ShowTryEthernetButton false the text is Desc1, a blank
                            // line and the USB note, and only Retry (value 1) is offered; with it
                            // true the Ethernet paragraph and a Try Ethernet button (value 2) are
                            // added.
                            if(_vm.ShowTryEthernetButton)
                            {
                                desc += _resourceInstance.GetString("ErrorConnectToWifiDesc2.Text");
                                desc = desc + Environment.NewLine + Environment.NewLine;
                            }
                            desc += _resourceInstance.GetString("KeepUsbPluggedIn.Text");

                            AlertArguments args2 = new AlertArguments(AlertStyle.Error,
                                _resourceInstance.GetString("ErrorConnectToNetworkTitle.Text"), desc);
                            args2.AddButton(AlertButtonStyle.Primary,
                                _resourceInstance.GetString("RetryButton.Content"), 1);
                            if(_vm.ShowTryEthernetButton)
                            {
                                args2.AddButton(AlertButtonStyle.Secondary,
                                    _resourceInstance.GetString("TryEthernet.Content"), 2);
                            }

                            AlertResultCommandArgs result = await DisplayAlert(args2);
                            if (result == null)
                            {
                                break;
                            }

                            switch (result.Value)
                            {
                                case 1:
                                    await _vm.TryAgainHandler();
                                    break;

                                case 2:
                                    await _vm.TryEthernetHandler();
                                    break;
                            }
                        }
                        break;

                    case "ShowCheckUpdateError":
                        msg += _vm.ShowCheckUpdateError.ToString();
                        if (_vm.ShowCheckUpdateError)
                        {
                            // The dialog's buttons are wired in PrepareForSegue; a false value
                            // does nothing.
                            PerformSegue("ConnectionErrorEthernetCheckUpdateSeque", this);
                        }
                        break;

                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if(_vm.ShowCancelConfirmation == true)
                        {
                            // The wizard shows the confirmation, and the user's choice comes back
                            // through HandleConfirmCancelClick.
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;

                    default:
                        // Names without a case are only logged, marked unhandled.
                        msg += "unhandled";
                        break;
                }

                // Hidden states, text and images may have changed, so layout is redone after every
                // handled change.
                View.LayoutSubtreeIfNeeded();

            });

            // The conditional call skips logging when no log helper is set.
            BaseViewController._logHelper?.LogInfo(LogLevel.Information, msg);
        }

        #region IOobeSectionInterface implementation

        /// <summary>
        /// Ok confirms the cancel, Install switches to manual install and Cancel closes the dialog;
        /// any other response is ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if(args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if(args.Value == ConfirmCancelResponse.Cancel)
            {
                _vm.HideCancelDialog();
            }
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Both wizard buttons are hidden before the awaited call so a second click cannot start a
        /// second handler while the first runs.
        /// </summary>
        public override async void HandleRightButtonClick(object sender, EventArgs args)
        {
            Wizard.LeftButtonVisible = false;
            Wizard.RightButtonVisible = false;
            // After a second failure the right button continues past the failure; otherwise it
            // retries.
            if (!_vm.DisplaySecondError)
            {
                await _vm.TryAgainHandler();
            }
            else
            {
                await _vm.ContinueAfterFailingHandler();
            }
        }

        #endregion IOobeSectionInterface implementation

        #region Overrides

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            switch (segue.Identifier)
            {
                case "ReconnectDialogSegue":
                    // The dialog is kept so the DisplayReconnectErrorOverlay case can dismiss it,
                    // and its Done event hands control to the model's reconnect handler.
                    _reconnectDialog = segue.DestinationController as ReconnectErrorDialogViewController;
                    _reconnectDialog.ResourceInstance = _resourceInstance;
                    _reconnectDialog.DoneEvent += async (dialog, e) =>
                    {
                        await _vm.ReconnectDoneHandler();
                    };
                    break;

                case "ConnectionErrorEthernetCheckUpdateSeque":
                    // The texts are set before the dialog is shown; the description joins two
                    // resource strings with HTML line breaks, as it is shown in a web view.
                    var connectionErrorViewController = segue.DestinationController as ConnectionsErrorViewController;

                    //Setting up Ui elements
                    connectionErrorViewController.ConnectionErrorTitleText=_resourceInstance.GetString("ErrorConnectToNetworkTitle.Text");                   
                    connectionErrorViewController.ConnectionErrorWebViewDescText = _resourceInstance.GetString("ErrorConnectToWifiDesc1_E2E.Text") + "<br><br>" +
                                            _resourceInstance.GetString("ErrorConnectToWifiDesc2_E2E.Text");
                    connectionErrorViewController.SecondaryButtonTitleText = _resourceInstance.GetString("TryEthernet.Content");
                    // The secondary button is shown only when the model allows Ethernet; it is
                    // never set false here, so the dialog's default decides otherwise.
                    if(_vm.ShowTryEthernetButton)
                        connectionErrorViewController.ShowSecondaryButton = true;
                    connectionErrorViewController.PrimaryButtonTitleText = _resourceInstance.GetString("RetryButton.Content");
                    // Each button first dismisses the dialog and then calls one model handler; the
                    // check-update path loads the AlpacaId setting into the wizard's command
                    // arguments before CheckUpdateHandler runs.
                    connectionErrorViewController.CheckUpdateclickEvent += async (dialog, e) =>
                    {
                        DismissViewController(connectionErrorViewController);
                        await GetAlpacaId();
                        await _vm.CheckUpdateHandler();

                    };
                    connectionErrorViewController.SecondaryButtonclickEvent += async (dialog, e) =>
                    {
                        DismissViewController(connectionErrorViewController);
                        await _vm.TryEthernetHandler();

                    };
                    connectionErrorViewController.PrimaryButtonclickEvent += async (dialog, e) =>
                    {
                        DismissViewController(connectionErrorViewController);
                        await _vm.TryAgainHandler();

                    };
                    break;
            }
        }

        #endregion Overrides


        /// <summary>
        /// Reads the stored AlpacaId setting and writes it into the wizard's command arguments,
        /// replacing any value there.
        /// </summary>
        internal async Task GetAlpacaId()
        {
            string alpacaId = await BaseViewController._settingsHelper?.GetSettingAsString("AlpacaId");
            Wizard.OobeCommandArgs.AlpacaId = alpacaId;
        }

        /// <summary>
        /// Shows an animated GIF in the web view, sized to the view's frame less 64 points on each
        /// axis; for a 400 by 100 frame the image is 336 by 36.
        /// </summary>
        private void InitializeProgressAndSpinners()
        {
            var borderPixels = 64;
            var width = ConnectionsProgress.Frame.Width - borderPixels;
            var height = ConnectionsProgress.Frame.Height - borderPixels;

            var html = "<html><body>" +
                            "<img src=\"";
            html += "dots_progress.gif";
            html += "\"";
            html += " width=\"" + width.ToString() + "\"";
            html += " height=\"" + height.ToString() + "\"";
            html += " /></body></html>";

            // disable scroll bar
            ConnectionsProgress.MainFrame.FrameView.AllowsScrolling = false;
            // The bundle's resource URL serves as the base URL so the relative GIF name resolves
            // to the file in the app's resources.
            ConnectionsProgress.MainFrame.LoadHtmlString(html, NSBundle.MainBundle.ResourceUrl);
        }

        /// <summary>
        /// Parses an "RRGGBB" string with an optional leading '#', e.g. "#1A2B3C" gives red 26,
        /// green 43 and blue 60; any other length throws, and non-hex digits make int.Parse throw.
        /// </summary>
        private NSColor ColorFromHex(string hex)
        {
            if (hex.StartsWith("#", StringComparison.Ordinal))
            {
                hex = hex.Substring(1);
            }

            if (hex.Length != 6)
            {
                throw new Exception("Color not valid");
            }

            return NSColor.FromRgb(
                int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber),
                int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber),
                int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber));
        }
    }
}
