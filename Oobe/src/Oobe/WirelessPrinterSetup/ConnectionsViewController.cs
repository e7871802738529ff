/*
 * Drives the wireless-printer connection-progress screen of the setup wizard by mirroring an
 * OobeConnectionsViewModel onto AppKit controls. The view model is held in a static field, so
 * every instance of this controller shares one model. On appear, the controller hooks the model's
 * PropertyChanged events and unhooks them on disappear. Each change is marshalled to the main
 * thread, where a switch updates a progress rectangle, dot, spinner or text, or raises an error
 * alert or segue. Button clicks, alert responses and segue dialog events feed back into the
 * model's async handlers (try again, continue, try Ethernet, check update).
 */
using AppKit;
using Foundation;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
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
        //Required MAC constructors
        public ConnectionsViewController(nint handle) : base(handle)
        {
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

		//Custom initialization.
        private void Initialize()
        {
            // The model is static, so it is built only by the first controller instance. Later
            // instances, created by any of the three constructors, reuse that same model and its
            // state.
            if (null == _vm)
            {
                _vm = new OobeConnectionsViewModel(_deviceManager, _appSettings, _devSettings, _logHelper);
            }
        }

        /// <summary>
        /// Button response codes passed to AlertArguments.AddButton; DisplayAlert hands the chosen
        /// code back in its result's Value, and the handlers compare against these constants.
        /// </summary>
        private const int PrimaryButtonResponse = 1;
        private const int SecondaryButtonResponse = 2;

        /// <summary>
        /// Static so it outlives the controller. ViewWillAppear compares it with the wizard's
        /// current session and calls FirstTimeInit only when the session differs, which is once per
        /// wizard session no matter how many times the view appears.
        /// </summary>
        private static Guid _currentSession;
        private static OobeConnectionsViewModel _vm;
        /// <summary>
        /// Taken from _deviceManager in ViewDidLoad and left null when there is no device manager;
        /// ViewWillAppear wires BLE state changes only when it is set.
        /// </summary>
        private IDeviceOperation _deviceOperationService;
        /// <summary>
        /// Set in PrepareForSegue when the reconnect overlay is shown, and cleared when
        /// DisplayReconnectErrorOverlay turns false so the dialog is dismissed only once.
        /// </summary>
        private ReconnectErrorDialogViewController _reconnectDialog;
        /// <summary>
        /// Guards ViewDidAppear so the progress animation and _vm.Initialize run at most once per
        /// controller instance.
        /// </summary>
        private bool _appeared;

		public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Registers the shared model with the wizard before anything else touches it, so the
            // wizard works against the same object this controller binds to.
            Wizard.CurrentOobeVm = _vm;

            if (null != _deviceManager)
            {
                _deviceOperationService = _deviceManager.DeviceOperationService;
            }

            // The title and subheading come from the resource table, so the text is localised
            // rather than set in the storyboard.
            ConnectionsTitle.StringValue = _resourceInstance.GetString("ConnectToWifiProgress.Text");
            ConnectionSubHead.Font = NSFont.FromFontName("HPSimplified-Light", ConnectionSubHead.Font.PointSize);
            ConnectionSubHead.StringValue = _resourceInstance.GetString("WaitToComplete.Text");

            // Every dot and spinner starts hidden; they appear only when the model raises the
            // matching Visibility property.
            Dot1.Hidden = true;
            Dot2.Hidden = true;
            Dot3.Hidden = true;
            Dot4.Hidden = true;
            Spinner1.Hidden = true;
            Spinner2.Hidden = true;
            Spinner3.Hidden = true;
            Spinner4.Hidden = true;

            // The three progress rectangles need NSBoxCustom, or FillColor and BorderColor are not
            // drawn. They start in a neutral RGB(214,214,214) until the model sends RectNFill
            // colours.
            NSColor whiteColor = NSColor.FromRgb(214, 214, 214);
            Rect1.BoxType = NSBoxType.NSBoxCustom;
            Rect1.FillColor = whiteColor;
            Rect1.BorderColor = whiteColor;
            Rect2.BoxType = NSBoxType.NSBoxCustom;
            Rect2.FillColor = whiteColor;
            Rect2.BorderColor = whiteColor;
            Rect3.BoxType = NSBoxType.NSBoxCustom;
            Rect3.FillColor = whiteColor;
            Rect3.BorderColor = whiteColor;

            // The labels are cleared so storyboard placeholder text never shows before the model
            // supplies TextNString values.
            Text1.StringValue = string.Empty;
            Text2.StringValue = string.Empty;
            Text3.StringValue = string.Empty;
            Text4.StringValue = string.Empty;

            TextDesc1.StringValue = string.Empty;
            TextDesc2.StringValue = string.Empty;
            TextDesc3.StringValue = string.Empty;
            TextDesc4.StringValue = string.Empty;

            // The description lines start hidden and share one fixed blue; only their text and
            // visibility change later, through TextDescN properties.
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

            // First returns true if a OOBE-session does not exist, otherwise - false.
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                // The new session id is stored before FirstTimeInit runs, so a second
                // ViewWillAppear in the same session skips the re-initialisation even if the view
                // is shown again.
                _currentSession = Wizard.OobeSession;
                OobeExtCommandEventArgs args = Wizard?.OobeCommandArgs;
                _vm.FirstTimeInit(args);
            }

            // The helper is cast to the concrete OobeSetupHelper; when the cast fails (or any link
            // in the chain is null), the flow flag and the password-prompt suppression are left
            // untouched.
            var setupHelper = Wizard?.OobeCommandArgs?.OobeSetupHelper as OobeSetupHelper;
            if (setupHelper != null)
            {
                // The AWC flag is set on the shared helper and admin-password prompts are
                // suppressed on the authentication register while this screen runs; the log line
                // records the resulting values.
                setupHelper.IsAwcFlow = true;
                if (DeviceAuthenticationRegister.Instance != null)
                {
                    DeviceAuthenticationRegister.Instance.SuppressAdminPasswordPrompt = true;
                }
                _logHelper?.LogInfo(LogLevel.Verbose, $"[ConnectionsViewController]Setting value to IsAwcFlow={setupHelper.IsAwcFlow}--" +
                                                      $" && DeviceAuthenticationRegister.Instance.SuppressAdminPasswordPrompt = {DeviceAuthenticationRegister.Instance?.SuppressAdminPasswordPrompt}"
                                                      + $" PrinterConnection ={setupHelper.PrinterConnection}");
            }

            // Model strings may be null, and the null-coalescing keeps the labels at empty text
            // instead of passing null to StringValue.
            PrinterName.StringValue = _vm.PrinterModelName ?? string.Empty;
            ClientSsid.StringValue = _vm.ClientNetworkSsid ?? string.Empty;

            // These subscriptions are paired with the unsubscriptions in ViewWillDisappear, so
            // each appear/disappear cycle adds and removes exactly one handler.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
            if (_deviceOperationService != null)
            {
                // Removing the handler before adding it keeps exactly one BLE subscription even
                // when ViewWillAppear runs several times; this subscription is not removed on
                // disappear.
                _deviceOperationService.BleStateChanged -= _vm.BleStateChangedHandler;
                _deviceOperationService.BleStateChanged += _vm.BleStateChangedHandler;
            }
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
			
            // _appeared is set before the await, so re-entry during the async Initialize does not
            // start a second run. If the window was miniaturized at that moment, Initialize is
            // skipped, and because _appeared is already true, later appearances of this instance
            // will not call it either.
            if (!_appeared)
            {
                _appeared = true;
                InitializeProgressAndSpinners();
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize();
                }
            }
        }

		public override void ViewWillDisappear()
		{
			base.ViewWillDisappear();

            // Only the model and authentication subscriptions are removed here; the BLE handler
            // stays attached to the device service.
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

		/// <summary>
		/// Receives every model property change, possibly on a background thread, and dispatches on
		/// the property name. The UI work runs in an async lambda on the main thread, so several
		/// alerts may be in flight as separate awaits.
		/// </summary>
		private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";
            // AppKit controls must be touched on the main thread, so all reads of the model and
            // all control updates happen inside this block, after this method has returned.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "Rect1Fill":
                        msg += _vm.Rect1Fill;
                        // ColorFromHex expects "#RRGGBB" or "RRGGBB"; fill and border are set to
                        // the same colour so the box reads as one solid block.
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

                    case "Dot1SourceStream":
                        msg += _vm.Dot1SourceStream?.ToString();
                        // The stream is rewound to position 0 before NSImage reads it, because an
                        // earlier read would leave the position at the end and yield no image.
                        // This case needs a non-null stream.
                        _vm.Dot1SourceStream.Seek(0, 0);
                        Dot1.Image = NSImage.FromStream(_vm.Dot1SourceStream);
                        break;

                    case "Dot2SourceStream":
                        msg += _vm.Dot2SourceStream?.ToString();
                        _vm.Dot2SourceStream.Seek(0, 0);
                        Dot2.Image = NSImage.FromStream(_vm.Dot2SourceStream);
                        break;

                    case "Dot3SourceStream":
                        msg += _vm.Dot3SourceStream?.ToString();
                        _vm.Dot3SourceStream.Seek(0, 0);
                        Dot3.Image = NSImage.FromStream(_vm.Dot3SourceStream);
                        break;

                    case "Dot4SourceStream":
                        msg += _vm.Dot4SourceStream?.ToString();
                        _vm.Dot4SourceStream.Seek(0, 0);
                        Dot4.Image = NSImage.FromStream(_vm.Dot4SourceStream);
                        break;

                    case "Dot1Visibility":
                        msg += _vm.Dot1Visibility.ToString();
                        // The model exposes visibility as true-means-shown, while AppKit uses
                        // Hidden, so each visibility flag is negated.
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

                    case "DisplayError":
                        msg += _vm.DisplayError.ToString();
                        // When the error flag rises, the Back button and the progress animation
                        // are hidden. One alert is built, the user acknowledges it, and the retry
                        // starts. When the flag falls, only the progress view comes back.
                        if (_vm.DisplayError)
                        {
                            Wizard.LeftButtonVisible = false;
                            ConnectionsProgress.Hidden = true;

                            string body = "";
                            string title = "";
                            // The first true flag in this chain picks the message, so 5 GHz wins
                            // over unsupported network, then 802.1X not supported, 802.1X cannot
                            // configure, and unknown security. If none is set, the generic
                            // unable-to-connect text is used.
                            if (_vm.Display5GhzErrorText)
                            {
                                title = _resourceInstance.GetString("UnableToConnectTitle.Text");
                                body = _resourceInstance.GetString("UnableToConnect5GHz.Text") + Environment.NewLine + Environment.NewLine +
                                       _resourceInstance.GetString("TryAgain5GhzHelp.Text");

                            }
                            else if (_vm.DisplayUnsupportedErrorText)
                            {
                                title = _resourceInstance.GetString("UnsupportedNetworkTitle.Text");
                                body = _resourceInstance.GetString("UnsupportedNetworkBody1.Text") + Environment.NewLine + Environment.NewLine +
                                       _resourceInstance.GetString("UnsupportedNetworkBody2.Text");
                            }
                            else if (_vm.Display802Dot1XNotSupportedErrorText)
                            {
                                title = _resourceInstance.GetString("802Dot1XAuthTitle.Text");
                                body = _resourceInstance.GetString("802Dot1XAuthBody1.Text");
                                body += Environment.NewLine + Environment.NewLine;
                                body += _resourceInstance.GetString("802Dot1XAuthBody2.Text");
                            }
                            else if (_vm.Display802Dot1XCannotConfigureErrorText)
                            {
                                title = _resourceInstance.GetString("802Dot1XConfigTitle.Text");
                                body = _resourceInstance.GetString("802Dot1XConfigBody1.Text");
                                body += Environment.NewLine + Environment.NewLine;
                                body += _resourceInstance.GetString("802Dot1XAuthBody2.Text");
                            }
                            else if (_vm.DisplaySecurityNotSupportedErrorText)
                            {
                                title = _resourceInstance.GetString("UnknownAuthTitle.Text");
                                body = _resourceInstance.GetString("UnknownAuthBody1.Text");
                                body += Environment.NewLine + Environment.NewLine;
                                body += _resourceInstance.GetString("802Dot1XAuthBody2.Text");
                            }
                            else
                            {
                                title = _resourceInstance.GetString("UnableToConnectTitle.Text");
                                body = _resourceInstance.GetString("UnableToConnectBody1.Text") +
                                       Environment.NewLine + Environment.NewLine + _resourceInstance.GetString("UnableToConnectBody2.Text");
                            }

                            // The error code is appended last, after a blank line, so it follows
                            // whichever message body was chosen.
                            if (_vm.ShowErrorCode)
                            {
                                body += Environment.NewLine + Environment.NewLine;
                                body += _vm.LastError;
                            }

                            AlertArguments alertArgs = new AlertArguments(AlertStyle.Error,
                                title, body, null);
                            alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("TryAgainButton.Content"), PrimaryButtonResponse, true, true);
                            // The alert has a single Try Again button, so its result is ignored
                            // and TryAgainHandler runs once the alert closes, however it was
                            // dismissed.
                            await DisplayAlert(alertArgs);

                            await _vm.TryAgainHandler();
                        }
                        else
                        {
                            ConnectionsProgress.Hidden = false;
                        }
                        break;

                    case "DisplayConnectError":
                        msg += _vm.DisplayConnectError.ToString();
                        // The printer-connection failure follows the same pattern: one Try Again
                        // button, and a retry once the alert is closed.
                        if (_vm.DisplayConnectError)
                        {
                            AlertArguments alertArgs = new AlertArguments(AlertStyle.Error,
                                _resourceInstance.GetString("UnableToConnectTitle.Text"),
                                _resourceInstance.GetString("UnableToConnectPrinter.Text"), null);
                            alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("TryAgainButton.Content"), PrimaryButtonResponse, true, true);
                            await DisplayAlert(alertArgs);

                            await _vm.TryAgainHandler();
                        }
                        break;

                    case "DisplaySecondError":
                        msg += _vm.DisplaySecondError.ToString();
                        if (_vm.DisplaySecondError)
                        {
                            string FallbackMessageString = _resourceInstance.GetString("UnableToConnectRetryFailed.Text");
                            // The resource text carries a NavigateUri attribute. Rewriting it to
                            // Id=hpsupport turns it into an id that the alert's web-link callback
                            // can match, and the Contains("Id=") test below then enables that
                            // callback.
                            FallbackMessageString = FallbackMessageString.Replace("NavigateUri='#hpsupport'", "Id=hpsupport");
                            AlertArguments alertArgs = new AlertArguments(AlertStyle.Error,
                                _resourceInstance.GetString("UnableToConnectTitle.Text"), FallbackMessageString, null);
                            alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"), PrimaryButtonResponse, true, true);
                            alertArgs.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("TryAgainButton.Content"), SecondaryButtonResponse, true, true);

                            if (FallbackMessageString.Contains("Id="))
                            {
                                // The callback is registered before DisplayAlert is awaited, so
                                // clicking the link opens the support page in the default browser
                                // while the alert stays up.
                                alertArgs.GetWebLink((CustomAlertViewController alert, WKLinkIdEventArgs linkArgs) =>
                                {
                                    if (linkArgs != null)
                                    {
                                        if (linkArgs.Id == "hpsupport")
                                            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://support.example/us-en/document/ish_1780623-1698506-16?openCLC=true"));
                                    }
                                });
                            }
                            var resultCommandEventArgs = await DisplayAlert(alertArgs);

                            // A null result means no button response came back, and then neither
                            // handler runs. Primary (Continue) moves past the failure, and
                            // Secondary (Try Again) retries.
                            if (resultCommandEventArgs != null)
                            {
                                int response = resultCommandEventArgs.Value;
                                if (response == PrimaryButtonResponse)
                                {
                                    await _vm.ContinueAfterFailingHandler();
                                }
                                else if (response == SecondaryButtonResponse)
                                {
                                    await _vm.TryAgainHandler();
                                }
                            }
                        }
                        break;

                    case "DisplayReconnectErrorOverlay":
                        msg += _vm.DisplayReconnectErrorOverlay.ToString();
                        // True shows the reconnect dialog through a segue, and PrepareForSegue
                        // keeps a reference to it. False dismisses that dialog only if one was
                        // kept, so a false value with no dialog on screen does nothing.
                        if (_vm.DisplayReconnectErrorOverlay)
                        {
                            PerformSegue("ReconnectDialogSegue", this);
                        }
                        else if (_reconnectDialog != null)
                        {
                            DismissViewController(_reconnectDialog);
                            _reconnectDialog = null;
                        }
                        break;

                    case "ShowTryEthernetError":
                        msg += _vm.ShowTryEthernetError.ToString();
                        if (_vm.ShowTryEthernetError)
                        {
                            // The message is assembled as description, blank line, optional
                            // Ethernet hint and blank line, then the keep-USB-plugged-in text.
                            // When ShowTryEthernetButton is false, the middle paragraph is left
                            // out.
                            StringBuilder errorMessage = new StringBuilder();
                            errorMessage.Append(_resourceInstance.GetString("ErrorConnectToWifiDesc1.Text"));
                            errorMessage.Append(Environment.NewLine + Environment.NewLine);
                            if (_vm.ShowTryEthernetButton)
                            {
                                errorMessage.Append(_resourceInstance.GetString("ErrorConnectToWifiDesc2.Text"));
                                errorMessage.Append(Environment.NewLine + Environment.NewLine);
                            }                            
                            errorMessage.Append(_resourceInstance.GetString("KeepUsbPluggedIn.Text"));

                            AlertArguments alertArgs = new AlertArguments(AlertStyle.Error,
                                _resourceInstance.GetString("ErrorConnectToNetworkTitle.Text"), errorMessage.ToString(), null);
                            alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("RetryButton.Content"), PrimaryButtonResponse, true, true);
                            
                            // The Try Ethernet button is added under the same condition as its
                            // hint text, so the message and the buttons stay consistent.
                            if (_vm.ShowTryEthernetButton)
                            {
                                alertArgs.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("TryEthernet.Content"), SecondaryButtonResponse, true, true);
                            }
                            var resultCommandEventArgs = await DisplayAlert(alertArgs);
                            // Response 1 (Retry) calls TryAgainHandler and response 2 (Try
                            // Ethernet) calls TryEthernetHandler. A null result or any other code
                            // leaves the model waiting.
                            if (resultCommandEventArgs != null)
                            {
                                int response = resultCommandEventArgs.Value;
                                if (response == PrimaryButtonResponse)
                                {
                                    await _vm.TryAgainHandler();
                                }
                                else if (response == SecondaryButtonResponse)
                                {
                                    await _vm.TryEthernetHandler();
                                }
                            }
                        }
                        break;


                    case "ShowCheckUpdateError":
                        msg += _vm.ShowCheckUpdateError.ToString();
                        // This error needs a three-button dialog, so it uses a storyboard segue
                        // instead of DisplayAlert; PrepareForSegue fills in the text and wires the
                        // buttons.
                        if (_vm.ShowCheckUpdateError)
                        {
                            PerformSegue("ConnectionErrorEthernetCheckUpdateSeque", this);
                        }
                        break;

                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        // The wizard shows its cancel dialog, and the user's choice returns
                        // through HandleConfirmCancelClick.
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    default:
                        // Properties with no UI mapping are still logged, tagged as unhandled, so
                        // unexpected notifications stay visible in the verbose log.
                        msg += "unhandled";
                        break;
                }

                // refresh the ui
                View.LayoutSubtreeIfNeeded();
            });
            // This line runs right after the main-thread block is queued, not after it finishes.
            _logHelper?.LogInfo(LogLevel.Verbose, msg);
        }
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Maps the wizard's cancel-dialog answer onto the model: Ok confirms the cancel,
            // Install switches to manual install, and Cancel just hides the dialog. Any other
            // value is ignored.
            if (args.Value == ConfirmCancelResponse.Ok)
                _vm.CancelConfirmedHandler();
            else if (args.Value == ConfirmCancelResponse.Install)
                _vm.ManualInstallHandler();
            else if (args.Value == ConfirmCancelResponse.Cancel)
                _vm.HideCancelDialog();
        }
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // The Home button does not leave directly; it asks the model to start the cancel flow,
            // which may raise ShowCancelConfirmation.
            _vm.CancelButtonHandler();
        }
        public override async void HandleRightButtonClick(object sender, EventArgs args)
        {
            // Both wizard buttons are hidden first, so they cannot be clicked again while the
            // async handler runs.
            Wizard.LeftButtonVisible = false;
            Wizard.RightButtonVisible = false;
			
            // The right button does two jobs: after the second failure it continues past the
            // error, and otherwise it retries the connection.
            if (!_vm.DisplaySecondError)
            {
                await _vm.TryAgainHandler();
            }
            else
            {
                await _vm.ContinueAfterFailingHandler();
            }
		}

		public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
		{
			base.PrepareForSegue(segue, sender);
            // Segues are matched by storyboard identifier; both names must stay in step with the
            // strings passed to PerformSegue above.
            switch (segue.Identifier)
            {
                case "ReconnectDialogSegue":
                {
                    // The reference is kept so a later false DisplayReconnectErrorOverlay can
                    // dismiss this dialog. The dialog gets the resource table to localise itself,
                    // and its Done event hands control back to the model.
                    _reconnectDialog = segue.DestinationController as ReconnectErrorDialogViewController;
                    _reconnectDialog.ResourceInstance = _resourceInstance;
                    _reconnectDialog.DoneEvent += async (object dialog, EventArgs e) =>
                    {
                        await _vm.ReconnectDoneHandler();
                    };
                    break;
                }
                case "ConnectionErrorEthernetCheckUpdateSeque":
                {
                    // display the three button alert on top
                    ConnectionsErrorViewController destinationViewController =
                        segue.DestinationController as ConnectionsErrorViewController;

                    // The dialog's description is shown in a web view, so its two paragraphs are
                    // joined with HTML line breaks instead of newlines.
                    destinationViewController.ConnectionErrorTitleText =
                        _resourceInstance.GetString("ErrorConnectToNetworkTitle.Text");

                    destinationViewController.ConnectionErrorWebViewDescText = _resourceInstance.GetString("ErrorConnectToWifiDesc1_E2E.Text") + "<br><br>"
                        + _resourceInstance.GetString("ErrorConnectToWifiDesc2_E2E.Text");


                    destinationViewController.SecondaryButtonTitleText = _resourceInstance.GetString("TryEthernet.Content");
                    // The secondary button's title is always set, but the button is shown only
                    // when the model allows Ethernet; ShowSecondaryButton is never set to false
                    // here.
                    if (_vm.ShowTryEthernetButton)
                    {
                        destinationViewController.ShowSecondaryButton = true;
                    }

                    destinationViewController.PrimaryButtonTitleText = _resourceInstance.GetString("RetryButton.Content");
                    // Each button first dismisses the dialog and then calls the model. For check
                    // update, the AlpacaId setting is copied into the wizard arguments before
                    // CheckUpdateHandler runs, so the handler can read it.
                    destinationViewController.CheckUpdateclickEvent += async (object dialog, EventArgs e) =>
                    {
                        //Close dialog first to ensure timing is right.
                        DismissViewController(destinationViewController);
                        await GetAlpacaId();
                        await _vm.CheckUpdateHandler();
                    };
                    destinationViewController.SecondaryButtonclickEvent += async (object dialog, EventArgs e) =>
                    {
                        DismissViewController(destinationViewController);
                        await _vm.TryEthernetHandler();
                    };
                    destinationViewController.PrimaryButtonclickEvent += async (object dialog, EventArgs e) =>
                    {
                        DismissViewController(destinationViewController);
                        await _vm.TryAgainHandler();
                    };

                    break;
                }
            }
        }

        internal async Task GetAlpacaId()
        {
            // Reads the AlpacaId setting as a string and stores it on the wizard's command
            // arguments, overwriting any earlier value.
            var strAlpacaId = await _settingsHelper?.GetSettingAsString("AlpacaId");
            Wizard.OobeCommandArgs.AlpacaId = strAlpacaId;
        }
        private void InitializeProgressAndSpinners()
        {
            // A 32-point margin on each side gives 64 in total. For a 400 x 200 frame, the image
            // is 336 x 136.
            var margin = 2 * 32;
            nfloat width = (ConnectionsProgress.Frame.Width - margin);
            nfloat height = ConnectionsProgress.Frame.Height - margin;

            // The animated GIF is wrapped in a small HTML page because the web view plays GIF
            // animation. Sizing it to the frame minus the margin keeps it inside the view.
            string strHtml = "<html><body><img src=\"";
            strHtml += "dots_progress.gif";
            strHtml += "\"";
            strHtml += " width=\"" + width.ToString() + "\"";
            strHtml += " height=\"" + height.ToString() + "\"";
            strHtml += " /></body></html>";
            // Scrolling is turned off so the fixed-size image never shows scroll bars. The
            // bundle's resource URL is the base URL, so the relative name of the GIF resolves to
            // the app's resources.
            ConnectionsProgress.MainFrame.FrameView.AllowsScrolling = false;
            ConnectionsProgress.MainFrame.LoadHtmlString(strHtml, NSBundle.MainBundle.ResourceUrl);
        }
        private NSColor ColorFromHex(string hex)
        {
            // An optional leading "#" is dropped, so "#0095D6" and "0095D6" give the same colour.
            if (hex.StartsWith("#", StringComparison.Ordinal))
                hex = hex.Substring(1);
            // After the optional "#" is removed, exactly six hex digits are required. Shorthand or
            // alpha forms such as "FFF" or "FF0095D6" throw here, and non-hex digits throw in
            // int.Parse below.
            if (hex.Length != 6)
                throw new Exception("Color not valid");
            // The digits are read in pairs as red, green and blue. For "0095D6", 00 → 0, 95 → 149
            // and D6 → 214, the same blue as the description labels.
            return (NSColor.FromRgb(int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber),
                                    int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber),
                                    int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber)));
        }
    }

}
