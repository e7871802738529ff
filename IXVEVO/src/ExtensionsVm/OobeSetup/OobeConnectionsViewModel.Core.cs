/*
 * Runs the Wi-Fi set-up page. FirstTimeInit loads the images and colours, resets the session state
 * and picks the printer name and target network. Initialize then sets up the title bar and starts
 * the set-up from the Start state. UpdateUI draws each state change on the UI thread. Each of the
 * four steps has a dot or spinner, a title and an optional description, with bars between the
 * dots. The step in progress shows its spinner and description, finished steps turn green, and a
 * failed step shows error icons. The nested navigation controller moves on to the
 * printer-connected page after choosing the connection kind on the set-up helper.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// The page that puts the printer on the user's Wi-Fi network in four steps: find the printer
    /// (its set-up network, Bluetooth LE or the USB cable), prepare it (its networks, then the
    /// profile), obtain its address on the network, and finish (the computer goes back to its own
    /// network). StartSetupProcess runs the steps; UpdateUI draws them.
    /// </summary>
    public partial class OobeConnectionsViewModel : CancelPageViewModel
    {
        #region Data members
        readonly IDeviceManager _deviceManager;
        readonly IAppSettings _appSettings;
        readonly IDeveloperSettings _devSettings;
        readonly ILogHelper _logger;
        IResourceInstance _resourceInstance;
        IOobeSetupHelper _oobeSetupHelper;
        OobeExtCommandEventArgs _oobeArgs;

        /// <summary>
        /// Embedded PNG streams, loaded once in FirstTimeInit. The same stream object is given to
        /// several dots at once, so a dot's image changes only by assigning another of these three.
        /// </summary>
        Stream _greyDotBitmapImageStream;
        Stream _greenCheckBitmapImageStream;
        Stream _greyErrorBitmapImageStream;
        /// <summary>
        /// Hex colours for the three bars: grey while the step before a bar is not done, green once
        /// it is.
        /// </summary>
        string _greyColorString;
        string _greenColorString;

        /// <summary>
        /// The state the loop left last, and the result of that step.
        /// </summary>
        OobeSetupHelper.ConnectionPageStates _prevState;
        /// <summary>
        /// Reset to Success in FirstTimeInit, together with _prevState set to Start.
        /// </summary>
        WifiConfigResult _prevResult;
        /// <summary>
        /// Set when the user cancelled: the page goes home instead of showing an error.
        /// </summary>
        bool _exitFlow;
        /// <summary>
        /// Both counters are set back to zero by FirstTimeInit, so each set-up session starts
        /// counting afresh.
        /// </summary>
        int _tryAgainCount;
        int _failedCount;
        /// <summary>
        /// Ties the Wi-Fi configuration calls to one attempt; a new one after a success.
        /// </summary>
        Guid _pbSessionGuid = Guid.NewGuid();
        /// <summary>
        /// The printer at its set-up network address, kept once its model is known.
        /// </summary>
        SmartAppDeviceDataContract _fixedIpDevice;
        SmartAppDeviceDataContract _saveCurrDevPeptoPaused;

        /// <summary>
        /// One title for each step. The description under a title shows only for the step in
        /// progress, or for step 4 while the network is restored after a failure.
        /// </summary>
        string _text1String, _text2String, _text3String, _text4String;
        string _textDesc1String, _textDesc2String, _textDesc3String, _textDesc4String;
        bool _textDesc1Visibility, _textDesc2Visibility, _textDesc3Visibility, _textDesc4Visibility;
        /// <summary>
        /// A step shows either its dot or, while in progress, its spinner in the same place; the
        /// UpdateStep methods never show both.
        /// </summary>
        bool _dot1Visibility, _dot2Visibility, _dot3Visibility, _dot4Visibility;
        bool _spinner1Visibility, _spinner2Visibility, _spinner3Visibility, _spinner4Visibility;
        Stream _dot1SourceStream, _dot2SourceStream, _dot3SourceStream, _dot4SourceStream;
        /// <summary>
        /// Three bars link the four dots. Rect1 turns green once step 1 is done, and Rect2 once
        /// step 2 is done.
        /// </summary>
        string _rect1Fill, _rect2Fill, _rect3Fill;
        string _printerModelName;
        string _clientNetworkSsid;
        bool _displayError, _displayConnectError, _displaySecondError, _hideTryAgain;
        bool _displayReconnectErrorOverlay, _displayResetNetworkOverBleOverlay;
        bool _showCheckUpdateError, _showTryEthernetError, _showTryEthernetButton;
        bool _displayGenericErrorText, _display5GhzErrorText, _displayUnsupportedErrorText;
        bool _display802Dot1XNotSupportedErrorText, _display802Dot1XCannotConfigureErrorText, _displaySecurityNotSupportedErrorText;
        bool _showErrorCode;
        string _lastError;
        #endregion

        #region Construction
        public OobeConnectionsViewModel(IDeviceManager deviceManager, IAppSettings appSettings, IDeveloperSettings devSettings, ILogHelper logger)
            : base(PageId.OobeConnections)
        {
            // Only the device manager is checked. The logger is always called through ?., so a
            // null logger only silences logging.
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            _deviceManager = deviceManager;
            _appSettings = appSettings;
            _devSettings = devSettings;
            _logger = logger;
            // The controller keeps this view model so it can reach the private helper and args
            // when it navigates.
            NavigationController = new ConnectionsNavigationController(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set to Start by both FirstTimeInit and Initialize; UpdateUI draws the page from it.
        /// </summary>
        public OobeSetupHelper.ConnectionPageStates CurrentProgressState { get; set; }

        /// <summary>
        /// The printer is set up over Bluetooth LE only: a failure there is retried over Bluetooth
        /// LE instead of over the printer's set-up network.
        /// </summary>
        public bool AwcByBleModeOnly { get; set; }

        /// <summary>
        /// The printer is sold with its supplies service: a failed Wi-Fi set-up offers Ethernet or
        /// USB.
        /// </summary>
        public bool IsE2EPrinter => _oobeSetupHelper?.PrinterBizModel == BizModelEnum.E2E;

        /// <summary>
        /// True only for a Flex printer whose offer value is 1. Like IsE2EPrinter, it is false when
        /// no helper has been set yet.
        /// </summary>
        public bool IsFlexPrinterWithOffer => _oobeSetupHelper?.PrinterBizModel == BizModelEnum.Flex && _oobeSetupHelper.PrinterBizModelOffer == 1;

        public ConnectionsNavigationController NavigationController { get; }

        /// <summary>
        /// What the page is doing now: the description of the step in progress.
        /// </summary>
        public string StatusMessage => TextDesc4Visibility ? TextDesc4String : TextDesc3Visibility ? TextDesc3String : TextDesc2Visibility ? TextDesc2String : TextDesc1String;

        /// <summary>
        /// Bound to the view: the title, description and description visibility of steps 1 to 4,
        /// then each step's dot, spinner and dot image.
        /// </summary>
        public string Text1String { get { return _text1String; } set { SetProperty(ref _text1String, value); } }
        public string Text2String { get { return _text2String; } set { SetProperty(ref _text2String, value); } }
        public string Text3String { get { return _text3String; } set { SetProperty(ref _text3String, value); } }
        public string Text4String { get { return _text4String; } set { SetProperty(ref _text4String, value); } }
        public string TextDesc1String { get { return _textDesc1String; } set { SetProperty(ref _textDesc1String, value); } }
        public string TextDesc2String { get { return _textDesc2String; } set { SetProperty(ref _textDesc2String, value); } }
        public string TextDesc3String { get { return _textDesc3String; } set { SetProperty(ref _textDesc3String, value); } }
        public string TextDesc4String { get { return _textDesc4String; } set { SetProperty(ref _textDesc4String, value); } }
        public bool TextDesc1Visibility { get { return _textDesc1Visibility; } set { SetProperty(ref _textDesc1Visibility, value); } }
        public bool TextDesc2Visibility { get { return _textDesc2Visibility; } set { SetProperty(ref _textDesc2Visibility, value); } }
        public bool TextDesc3Visibility { get { return _textDesc3Visibility; } set { SetProperty(ref _textDesc3Visibility, value); } }
        public bool TextDesc4Visibility { get { return _textDesc4Visibility; } set { SetProperty(ref _textDesc4Visibility, value); } }
        public bool Dot1Visibility { get { return _dot1Visibility; } set { SetProperty(ref _dot1Visibility, value); } }
        public bool Dot2Visibility { get { return _dot2Visibility; } set { SetProperty(ref _dot2Visibility, value); } }
        public bool Dot3Visibility { get { return _dot3Visibility; } set { SetProperty(ref _dot3Visibility, value); } }
        public bool Dot4Visibility { get { return _dot4Visibility; } set { SetProperty(ref _dot4Visibility, value); } }
        public bool Spinner1Visibility { get { return _spinner1Visibility; } set { SetProperty(ref _spinner1Visibility, value); } }
        public bool Spinner2Visibility { get { return _spinner2Visibility; } set { SetProperty(ref _spinner2Visibility, value); } }
        public bool Spinner3Visibility { get { return _spinner3Visibility; } set { SetProperty(ref _spinner3Visibility, value); } }
        public bool Spinner4Visibility { get { return _spinner4Visibility; } set { SetProperty(ref _spinner4Visibility, value); } }
        public Stream Dot1SourceStream { get { return _dot1SourceStream; } set { SetProperty(ref _dot1SourceStream, value); } }
        public Stream Dot2SourceStream { get { return _dot2SourceStream; } set { SetProperty(ref _dot2SourceStream, value); } }
        public Stream Dot3SourceStream { get { return _dot3SourceStream; } set { SetProperty(ref _dot3SourceStream, value); } }
        public Stream Dot4SourceStream { get { return _dot4SourceStream; } set { SetProperty(ref _dot4SourceStream, value); } }
        /// <summary>
        /// Bar colours as hex strings, always one of _greyColorString or _greenColorString.
        /// </summary>
        public string Rect1Fill { get { return _rect1Fill; } set { SetProperty(ref _rect1Fill, value); } }
        public string Rect2Fill { get { return _rect2Fill; } set { SetProperty(ref _rect2Fill, value); } }
        public string Rect3Fill { get { return _rect3Fill; } set { SetProperty(ref _rect3Fill, value); } }
        public string PrinterModelName { get { return _printerModelName; } set { SetProperty(ref _printerModelName, value); } }

        /// <summary>
        /// The network the printer is to join; the printer's list of networks is searched for it.
        /// </summary>
        public string ClientNetworkSsid { get { return _clientNetworkSsid; } set { SetProperty(ref _clientNetworkSsid, value); } }

        public bool DisplayError { get { return _displayError; } set { SetProperty(ref _displayError, value); } }
        public bool DisplayConnectError { get { return _displayConnectError; } set { SetProperty(ref _displayConnectError, value); } }
        public bool DisplaySecondError { get { return _displaySecondError; } set { SetProperty(ref _displaySecondError, value); } }
        public bool HideTryAgain { get { return _hideTryAgain; } set { SetProperty(ref _hideTryAgain, value); } }
        public bool DisplayReconnectErrorOverlay { get { return _displayReconnectErrorOverlay; } set { SetProperty(ref _displayReconnectErrorOverlay, value); } }
        public bool DisplayResetNetworkOverBleOverlay { get { return _displayResetNetworkOverBleOverlay; } set { SetProperty(ref _displayResetNetworkOverBleOverlay, value); } }
        public bool ShowCheckUpdateError { get { return _showCheckUpdateError; } set { SetProperty(ref _showCheckUpdateError, value); } }
        public bool ShowTryEthernetError { get { return _showTryEthernetError; } set { SetProperty(ref _showTryEthernetError, value); } }
        public bool ShowTryEthernetButton { get { return _showTryEthernetButton; } set { SetProperty(ref _showTryEthernetButton, value); } }
        public bool DisplayGenericErrorText { get { return _displayGenericErrorText; } set { SetProperty(ref _displayGenericErrorText, value); } }
        public bool Display5GhzErrorText { get { return _display5GhzErrorText; } set { SetProperty(ref _display5GhzErrorText, value); } }
        public bool DisplayUnsupportedErrorText { get { return _displayUnsupportedErrorText; } set { SetProperty(ref _displayUnsupportedErrorText, value); } }
        public bool Display802Dot1XNotSupportedErrorText { get { return _display802Dot1XNotSupportedErrorText; } set { SetProperty(ref _display802Dot1XNotSupportedErrorText, value); } }
        public bool Display802Dot1XCannotConfigureErrorText { get { return _display802Dot1XCannotConfigureErrorText; } set { SetProperty(ref _display802Dot1XCannotConfigureErrorText, value); } }
        public bool DisplaySecurityNotSupportedErrorText { get { return _displaySecurityNotSupportedErrorText; } set { SetProperty(ref _displaySecurityNotSupportedErrorText, value); } }
        public bool ShowErrorCode { get { return _showErrorCode; } set { SetProperty(ref _showErrorCode, value); } }
        public string LastError { get { return _lastError; } set { SetProperty(ref _lastError, value); } }
        #endregion

        #region Methods
        /// <summary>
        /// Once for each set-up session, before Initialize: takes the set-up args and helper and
        /// starts the page over.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            // Both are checked here, so the later methods use _oobeArgs and _oobeSetupHelper
            // without null checks.
            _oobeArgs = oobeArgs ?? throw new ArgumentNullException(nameof(oobeArgs));
            _oobeSetupHelper = oobeArgs.OobeSetupHelper ?? throw new ArgumentNullException(nameof(oobeArgs.OobeSetupHelper));
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            // Supplies every step text that the UpdateStep methods read, so FirstTimeInit must run
            // before UpdateUI.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

            var assembly = GetType().GetTypeInfo().Assembly;
            // Each name is the assembly's default namespace plus the image's folder path.
            // GetManifestResourceStream returns null for a name that matches no embedded resource.
            _greyDotBitmapImageStream = assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.grey_dot.png");
            _greenCheckBitmapImageStream = assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.green_check.png");
            _greyErrorBitmapImageStream = assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.grey_error.png");
            _greyColorString = "#bcbcbc";
            _greenColorString = "#3fae2a";

            // Restarts the page for a new session. It resets both states, the last result, both
            // counters, the device at the set-up address and the Bluetooth LE-only mode. A fresh
            // Guid keeps this session's Wi-Fi calls apart from any earlier attempt.
            CurrentProgressState = OobeSetupHelper.ConnectionPageStates.Start;
            _prevState = OobeSetupHelper.ConnectionPageStates.Start;
            _prevResult = WifiConfigResult.Success;
            _tryAgainCount = 0;
            _failedCount = 0;
            _fixedIpDevice = null;
            _pbSessionGuid = Guid.NewGuid();
            AwcByBleModeOnly = false;

            // The first name found wins: the current device's model, then the printer info's
            // model, then the network display name. The result is null only if all three are null.
            PrinterModelName = _oobeSetupHelper.CurrentDevice?.ModelName ?? _oobeSetupHelper.PrinterInfo?.ModelName ?? _oobeSetupHelper.NetworkPrinterDisplayName;
            // A network the user typed in wins over the one the computer is on. For the computer's
            // network, the connected network info's SSID comes first, and ConnectedSsid is used
            // when that info or its SSID is null.
            if (!string.IsNullOrEmpty(_oobeSetupHelper.UserEnteredSsid))
            {
                ClientNetworkSsid = _oobeSetupHelper.UserEnteredSsid;
            }
            else
            {
                ClientNetworkSsid = _oobeSetupHelper.ConnectedWifiNetworkInfo?.SSID ?? _oobeSetupHelper.ConnectedSsid;
            }
        }

        /// <summary>
        /// The page is shown: the steps run from the start.
        /// </summary>
        public async Task Initialize()
        {
            _logger?.LogEnter();
            // LaunchFrom is a string, so it is compared with the enum's name. A reconnect launch
            // leaves the helper's progress state as it is.
            if (_oobeArgs.LaunchFrom != OobeLaunchFrom.SptReconnect.ToString())
            {
                _oobeSetupHelper.CurrentState = OobeProgressStates.AwcConn;
            }
            // The cancel caption is emptied, and the title bar's cancel action goes to
            // CancelButtonHandler while this page is shown.
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);

            // Reset here as well as in FirstTimeInit, so showing the page again starts at step 1
            // and not at the state where it was left.
            CurrentProgressState = OobeSetupHelper.ConnectionPageStates.Start;
            await StartSetupProcess();
            _logger?.LogExit();
        }

        /// <summary>
        /// Whether a failed set-up over Bluetooth LE is tried again over the printer's set-up
        /// network: not when the user or the printer's security stopped it.
        /// </summary>
        bool ShouldAttemptAwc(WifiConfigResult result)
        {
            // The four results caused by the user or by a PIN mismatch return false. Every other
            // result, including those not named here, returns true.
            switch (result)
            {
                case WifiConfigResult.FailedPinMatch:
                case WifiConfigResult.Cancelled:
                case WifiConfigResult.ErrorOperationCanceled:
                case WifiConfigResult.TaskWasCanceled:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The user left set-up from an error: set-up ends and the app goes home.
        /// </summary>
        Task GoBackToHomePage()
        {
            // The helper is written back to the args and to the base page, so the home navigation
            // sees the same session object.
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            return _oobeSetupHelper.GoHome(_oobeArgs);
        }

        /// <summary>
        /// Draws the four steps for the current state on the UI thread. Getting the networks and
        /// setting the profile (or the Bluetooth LE configuration) are the one step of preparing the
        /// printer.
        /// </summary>
        async Task UpdateUI()
        {
            // The bound properties are changed on the UI thread. The switch maps each state to one
            // of the four steps, shown either in progress or failed. For example,
            // ErrorSettingActiveProfile draws step 2 as failed, with step 4 showing the network
            // being restored. A state not listed leaves the page as it was.
            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                switch (CurrentProgressState)
                {
                    case OobeSetupHelper.ConnectionPageStates.Start:
                    case OobeSetupHelper.ConnectionPageStates.ConnectingToPrinter:
                        UpdateStep1(StepState.Progress);
                        break;
                    case OobeSetupHelper.ConnectionPageStates.GettingWifiNetworks:
                    case OobeSetupHelper.ConnectionPageStates.SettingActiveProfile:
                    case OobeSetupHelper.ConnectionPageStates.SettingBleWifiConfig:
                    case OobeSetupHelper.ConnectionPageStates.BleResetWifi:
                        UpdateStep2(StepState.Progress);
                        break;
                    case OobeSetupHelper.ConnectionPageStates.ObtainingIpAddress:
                        UpdateStep3(StepState.Progress);
                        break;
                    case OobeSetupHelper.ConnectionPageStates.Disconnecting:
                        UpdateStep4(StepState.Progress);
                        break;
                    case OobeSetupHelper.ConnectionPageStates.ErrorConnectingToPrinter:
                        UpdateStep1(StepState.Fail);
                        break;
                    case OobeSetupHelper.ConnectionPageStates.ErrorGettingWifiNetworks:
                    case OobeSetupHelper.ConnectionPageStates.ErrorSettingActiveProfile:
                    case OobeSetupHelper.ConnectionPageStates.ErrorSettingBleWifiConfig:
                    case OobeSetupHelper.ConnectionPageStates.ErrorBleResetWifi:
                        UpdateStep2(StepState.Fail);
                        break;
                    case OobeSetupHelper.ConnectionPageStates.ErrorObtainingIpAddress:
                        UpdateStep3(StepState.Fail);
                        break;
                    case OobeSetupHelper.ConnectionPageStates.ErrorDisconnecting:
                        UpdateStep4(StepState.Fail);
                        break;
                    default:
                        break;
                }
            });
            // StatusMessage has no setter and is computed from the description properties, so its
            // change is raised by hand after each redraw.
            OnPropertyChanged(nameof(StatusMessage));
        }

        /// <summary>
        /// Each step first hides every spinner and description, so only one step shows its
        /// spinner, then colours the dots and bars as far as the set-up has got.
        /// </summary>
        void HideSpinnersAndDescriptions()
        {
            Spinner1Visibility = Spinner2Visibility = Spinner3Visibility = Spinner4Visibility = false;
            TextDesc1Visibility = TextDesc2Visibility = TextDesc3Visibility = TextDesc4Visibility = false;
        }

        void UpdateStep1(StepState stepState)
        {
            HideSpinnersAndDescriptions();
            // Every dot and bar starts grey, and steps 2 to 4 get their default titles, because
            // nothing is done before step 1.
            Dot1SourceStream = Dot2SourceStream = Dot3SourceStream = Dot4SourceStream = _greyDotBitmapImageStream;
            Dot1Visibility = Dot2Visibility = Dot3Visibility = Dot4Visibility = true;
            Rect1Fill = Rect2Fill = Rect3Fill = _greyColorString;
            Text2String = _resourceInstance.GetString("PreparePrinterDefault/Text");
            Text3String = _resourceInstance.GetString("ObtainIPDefault/Text");
            Text4String = _resourceInstance.GetString("FinishDefault/Text");
            if (stepState == StepState.Progress)
            {
                // The spinner takes the dot's place for the step in progress, and its description
                // is the only one shown.
                Dot1Visibility = false;
                Spinner1Visibility = true;
                Text1String = _resourceInstance.GetString("FindPrinterProgress/Text");
                TextDesc1String = _resourceInstance.GetString("FindPrinterSubheader/Text");
                TextDesc1Visibility = true;
            }
            else if (stepState == StepState.Fail)
            {
                // All four dots show the error icon and no description is shown, since no later
                // step can run without finding the printer.
                Dot1SourceStream = Dot2SourceStream = Dot3SourceStream = Dot4SourceStream = _greyErrorBitmapImageStream;
                Text1String = _resourceInstance.GetString("FindPrinterError/Text");
            }
        }

        void UpdateStep2(StepState stepState)
        {
            HideSpinnersAndDescriptions();
            // Step 1 is done, so its dot is a green check and the first bar is green. Steps 3 and
            // 4 keep their default titles, and step 2's title depends on the state.
            Dot1SourceStream = _greenCheckBitmapImageStream;
            Dot2SourceStream = Dot3SourceStream = Dot4SourceStream = _greyDotBitmapImageStream;
            Dot1Visibility = Dot2Visibility = Dot3Visibility = Dot4Visibility = true;
            Rect1Fill = _greenColorString;
            Rect2Fill = Rect3Fill = _greyColorString;
            Text1String = _resourceInstance.GetString("FindPrinterDone/Text");
            Text3String = _resourceInstance.GetString("ObtainIPDefault/Text");
            Text4String = _resourceInstance.GetString("FinishDefault/Text");
            if (stepState == StepState.Progress)
            {
                Dot2Visibility = false;
                Spinner2Visibility = true;
                Text2String = _resourceInstance.GetString("PreparePrinterProgress/Text");
                // Getting the networks shows one subheader, while setting the profile and both
                // Bluetooth LE states share the second.
                TextDesc2String = _resourceInstance.GetString(CurrentProgressState == OobeSetupHelper.ConnectionPageStates.GettingWifiNetworks ? "PreparePrinterSubheader/Text" : "PreparePrinterSubheader2/Text");
                TextDesc2Visibility = true;
            }
            else if (stepState == StepState.Fail)
            {
                // The set-up network is left next, so step 4 shows the network being restored.
                Dot2SourceStream = Dot3SourceStream = _greyErrorBitmapImageStream;
                Text2String = _resourceInstance.GetString("PreparePrinterError/Text");
                Text3String = _resourceInstance.GetString("ObtainIPError/Text");
                Dot4Visibility = false;
                Spinner4Visibility = true;
                Text4String = _resourceInstance.GetString("FinishProgress/Text");
                TextDesc4String = _resourceInstance.GetString("FinishSubheader/Text");
                TextDesc4Visibility = true;
            }
        }

        void UpdateStep3(StepState stepState)
        {
            HideSpinnersAndDescriptions();
            // Steps 1 and 2 are done and the first two bars are green; only step 4 keeps its
            // default title.
            Dot1SourceStream = Dot2SourceStream = _greenCheckBitmapImageStream;
            Dot3SourceStream = Dot4SourceStream = _greyDotBitmapImageStream;
            Dot1Visibility = Dot2Visibility = Dot3Visibility = Dot4Visibility = true;
            Rect1Fill = Rect2Fill = _greenColorString;
            Rect3Fill = _greyColorString;
            Text1String = _resourceInstance.GetString("FindPrinterDone/Text");
            Text2String = _resourceInstance.GetString("PreparePrinterDone/Text");
            Text4String = _resourceInstance.GetString("FinishDefault/Text");
            if (stepState == StepState.Progress)
            {
                Dot3Visibility = false;
                Spinner3Visibility = true;
                Text3String = _resourceInstance.GetString("ObtainIPProgress/Text");
                TextDesc3String = _resourceInstance.GetString("ObtainIPSubheader/Text");
                TextDesc3Visibility = true;
            }
            else if (stepState == StepState.Fail)
            {
                // Unlike a step 2 failure, only dot 3 shows the error icon. Step 4 then shows the
                // network being restored, with its spinner and description.
                Dot3SourceStream = _greyErrorBitmapImageStream;
                Text3String = _resourceInstance.GetString("ObtainIPError/Text");
                Dot4Visibility = false;
                Spinner4Visibility = true;
                Text4String = _resourceInstance.GetString("FinishProgress/Text");
                TextDesc4String = _resourceInstance.GetString("FinishSubheader/Text");
                TextDesc4Visibility = true;
            }
        }
        #endregion

        /// <summary>
        /// The page's way on once the printer is on the network: the printer-connected page, as
        /// after the reconnect overlay.
        /// </summary>
        public class ConnectionsNavigationController
        {
            /// <summary>
            /// As a nested class it reads the view model's private helper and args directly.
            /// </summary>
            readonly OobeConnectionsViewModel _vm;

            /// <summary>
            /// Internal, so only this assembly can create it; the view model does so in its
            /// constructor.
            /// </summary>
            internal ConnectionsNavigationController(OobeConnectionsViewModel vm)
            {
                _vm = vm;
            }

            /// <summary>
            /// Navigates to the printer-connected page. For a TempUsb set-up, the selected
            /// connection becomes Wifi, and PrinterConnection is set to UsbSetupOfWireless unless
            /// it is already UsbToWifi. For any other connection type, PrinterConnection is set to
            /// BeaconingAwc. The helper is then written back to the args and the page before
            /// navigating.
            /// </summary>
            public void GoHomePage()
            {
                var helper = _vm._oobeSetupHelper;
                if (helper.ConnectionTypeSelected == ConnectionType.TempUsb)
                {
                    if (helper.PrinterConnection != PrinterConnectionType.UsbToWifi)
                    {
                        helper.PrinterConnection = PrinterConnectionType.UsbSetupOfWireless;
                    }
                    helper.ConnectionTypeSelected = ConnectionType.Wifi;
                }
                else
                {
                    helper.PrinterConnection = PrinterConnectionType.BeaconingAwc;
                }
                _vm._oobeArgs.OobeSetupHelper = helper;
                _vm.HelperObject = helper;
                helper.GoToPage(PageId.OobePrinterConnected, _vm._oobeArgs);
            }
        }
    }
}
