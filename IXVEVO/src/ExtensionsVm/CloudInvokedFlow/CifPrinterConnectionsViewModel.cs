/*
 * Switches a printer's active Wi-Fi profile to the network held in
 * CifHelper.PrinterConnectWifiInfo, then moves the computer onto that network and looks for the
 * printer there, while a four-step progress display is kept up to date. FirstTimeInit must run
 * first to store the CifHelper arguments, the services, the resource strings and the shared image
 * streams. Initialize or one of the retry handlers then sets CurrentProgressState and awaits
 * StartSetupProcess. StartSetupProcess loops until End: each pass redraws the UI for the current
 * state, runs one private step method, records telemetry on CifHelper.SsidTelemetryData and picks
 * the next state. UpdateStep1 to UpdateStep4 and Update4prevStates turn the current state and
 * _prevState into the bound icons, spinners, fills and texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using IXVEVO.Jarvis.Logger;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.CloudInvokedFlow.Abstractions;
using IXVEVO.CloudInvokedFlow;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Definitions;
using DryIoc;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery.Ble;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.ExtensionsVm.CloudInvokedFlow;
using SystemUtils = IXVEVO.Jarvis.SysUtils;
using IXVEVO.SetupUtils.Abstractions;
using System.Reflection;

namespace IXVEVO.ExtensionsVm.CloudInvokedFlow
{
    /// <summary>
    /// View model for the printer-connection page. Its public step, error and success properties
    /// are bound by the view, and the flow itself runs in StartSetupProcess.
    /// </summary>
    public class CifPrinterConnectionsViewModel : BindableBase
    {
        #region PRIVATE FIELDS
        /// <summary>
        /// Holds the CifHelper that every step reads and writes: the current device, both Wi-Fi
        /// infos, the password list keyed by SSID, the adapter, the telemetry record and GoHome.
        /// Code after FirstTimeInit dereferences it without null checks.
        /// </summary>
        private CIFExtCommandEventArgs _cifArgs;
        /// <summary>
        /// Resource set for the strings specific to this flow, such as headers, the Wi-Fi error
        /// texts and the sub-header of step 2.
        /// </summary>
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// Second resource set that supplies most of the step labels ("FindPrinter...",
        /// "ObtainIP...", "Finish...") and some error descriptions.
        /// </summary>
        private IResourceInstance _oobeResourceInstance;
        private IShellTitleBar _shellTitleBar;
        private IAppSettings _appSettings;
        private ISetupUtils _setupUtils;
        private ILogHelper _logger;
        private IDeviceManager _deviceManager;
        private IHPFileSystem _fileSystem;

        private string _text1String;
        private string _text2String;
        private string _text3String;
        private string _text4String;

        private string _textDesc1String;
        private string _textDesc2String;
        private string _textDesc3String;
        private string _textDesc4String;

        /// <summary>
        /// One flag per progress step. A step's dot is hidden while its spinner is shown, and shown
        /// again once the step is done or failed.
        /// </summary>
        private bool _dot1Visibility;
        private bool _dot2Visibility;
        private bool _dot3Visibility;
        private bool _dot4Visibility;

        private bool _spinner1Visibility;
        private bool _spinner2Visibility;
        private bool _spinner3Visibility;
        private bool _spinner4Visibility;

        /// <summary>
        /// Each dot's image is one of the three shared streams below, swapped by the UpdateStep
        /// methods to show pending, done or error.
        /// </summary>
        private Stream _dot1SourceStream;
        private Stream _dot2SourceStream;
        private Stream _dot3SourceStream;
        private Stream _dot4SourceStream;

        /// <summary>
        /// Fills for the three shapes in the progress display, held as hex colour strings set from
        /// _greyColorString or _greenColorString.
        /// </summary>
        private string _rect1Fill;
        private string _rect2Fill;
        private string _rect3Fill;

        /// <summary>
        /// Loaded once in FirstTimeInit from embedded PNGs. The same Stream instance is assigned to
        /// several dot properties at once, so these objects are shared rather than copied per dot.
        /// </summary>
        private Stream _greyDotBitmapImageStream;
        private Stream _greenCheckBitmapImageStream;
        private Stream _greyErrorBitmapImageStream;

        private bool _textDesc1Visibility;
        private bool _textDesc2Visibility;
        private bool _textDesc3Visibility;
        private bool _textDesc4Visibility;

        /// <summary>
        /// State the loop left most recently. UpdateStep4, Update4prevStates and the Disconnecting
        /// and ErrorDisconnecting branches read it to tell a finish after success from a finish
        /// after a failed step.
        /// </summary>
        CloudInvokedFlowHelper.ConnectionPageStates _prevState;
        private string _greyColorString;
        private string _greenColorString;

        /// <summary>
        /// Set only by ConnectToPrinter's verification loop and reset to false at the start of each
        /// StartSetupProcess run, so a ConnectToPrinter that returns early leaves the connecting
        /// step failed.
        /// </summary>
        private bool _checkConnection;
        /// <summary>
        /// Set when setting the printer profile was cancelled. It makes the loop send the user home
        /// and stops the Disconnecting branch from raising DisplayError.
        /// </summary>
        private bool _exitFlow;
        private bool _enableContinueButton;
        private string _printerModelName;
        private string _clientNetworkSsid;
        private bool _displayConnectError;
        private string _connectErrorDescription;
        private string _connectErrorSubDescription;
        private string _printerConnectHeader;
        private string _printerConnectSubHeader;
        private string _wifiNetworkLabel;
        private string _passwordLabel;
        private bool _displayError;
        private bool _showSuccessScreen;
        private bool _waitingForData;

        IBleProvider _bleProvider;
        private string _gettingWifiErrorDescription;
        private bool _displayGettingWifiError;
        private string _gettingIPErrorDescription;
        private bool _displayGettingIPError;

        #endregion

        #region PUBLIC PROPERTIES
        /// <summary>
        /// Outcome shown for one step of the four-step display: spinner while in progress, error
        /// icon on failure, green check when done.
        /// </summary>
        private enum StepState
        {
            Progress,
            Fail,
            Done
        }

        public string PrinterConnectHeader
        {
            get
            {
                return _printerConnectHeader;
            }
            set
            {
                SetProperty(ref _printerConnectHeader, value);
            }
        }

        public string PrinterConnectSubHeader
        {
            get
            {
                return _printerConnectSubHeader;
            }
            set
            {
                SetProperty(ref _printerConnectSubHeader, value);
            }
        }

        public string WifiNetworkLabel
        {
            get
            {
                return _wifiNetworkLabel;
            }
            set
            {
                SetProperty(ref _wifiNetworkLabel, value);
            }
        }

        public string PasswordLabel
        {
            get
            {
                return _passwordLabel;
            }
            set
            {
                SetProperty(ref _passwordLabel, value);
            }
        }

        public string Text1String
        {
            get
            {
                return _text1String;
            }
            set
            {
                SetProperty(ref _text1String, value);
            }
        }
        public string Text2String
        {
            get
            {
                return _text2String;
            }
            set
            {
                SetProperty(ref _text2String, value);
            }
        }
        public string Text3String
        {
            get
            {
                return _text3String;
            }
            set
            {
                SetProperty(ref _text3String, value);
            }
        }
        public string Text4String
        {
            get
            {
                return _text4String;
            }
            set
            {
                SetProperty(ref _text4String, value);
            }
        }
        public string TextDesc1String
        {
            get
            {
                return _textDesc1String;
            }
            set
            {
                SetProperty(ref _textDesc1String, value);
            }
        }
        public string TextDesc2String
        {
            get
            {
                return _textDesc2String;
            }
            set
            {
                SetProperty(ref _textDesc2String, value);
            }
        }
        public string TextDesc3String
        {
            get
            {
                return _textDesc3String;
            }
            set
            {
                SetProperty(ref _textDesc3String, value);
            }
        }
        public string TextDesc4String
        {
            get
            {
                return _textDesc4String;
            }
            set
            {
                SetProperty(ref _textDesc4String, value);
            }
        }
        public bool Dot1Visibility
        {
            get
            {
                return _dot1Visibility;
            }
            set
            {
                SetProperty(ref _dot1Visibility, value);
            }
        }

        public bool Dot2Visibility
        {
            get
            {
                return _dot2Visibility;
            }
            set
            {
                SetProperty(ref _dot2Visibility, value);
            }
        }
        public bool Dot3Visibility
        {
            get
            {
                return _dot3Visibility;
            }
            set
            {
                SetProperty(ref _dot3Visibility, value);
            }
        }
        public bool Dot4Visibility
        {
            get
            {
                return _dot4Visibility;
            }
            set
            {
                SetProperty(ref _dot4Visibility, value);
            }
        }
        public bool Spinner1Visibility
        {
            get
            {
                return _spinner1Visibility;
            }
            set
            {
                SetProperty(ref _spinner1Visibility, value);
            }
        }
        public bool Spinner2Visibility
        {
            get
            {
                return _spinner2Visibility;
            }
            set
            {
                SetProperty(ref _spinner2Visibility, value);
            }
        }
        public bool Spinner3Visibility
        {
            get
            {
                return _spinner3Visibility;
            }
            set
            {
                SetProperty(ref _spinner3Visibility, value);
            }
        }
        public bool Spinner4Visibility
        {
            get
            {
                return _spinner4Visibility;
            }
            set
            {
                SetProperty(ref _spinner4Visibility, value);
            }
        }

        public Stream Dot1SourceStream
        {
            get
            {
                return _dot1SourceStream;
            }
            set
            {
                SetProperty(ref _dot1SourceStream, value);
            }
        }
        public Stream Dot2SourceStream
        {
            get
            {
                return _dot2SourceStream;
            }
            set
            {
                SetProperty(ref _dot2SourceStream, value);
            }
        }

        public Stream Dot3SourceStream
        {
            get
            {
                return _dot3SourceStream;
            }
            set
            {
                SetProperty(ref _dot3SourceStream, value);
            }
        }
        public Stream Dot4SourceStream
        {
            get
            {
                return _dot4SourceStream;
            }
            set
            {
                SetProperty(ref _dot4SourceStream, value);
            }
        }
        public string Rect1Fill
        {
            get
            {
                return _rect1Fill;
            }
            set
            {
                SetProperty(ref _rect1Fill, value);
            }
        }

        public string Rect2Fill
        {
            get
            {
                return _rect2Fill;
            }
            set
            {
                SetProperty(ref _rect2Fill, value);
            }
        }
        public string Rect3Fill
        {
            get
            {
                return _rect3Fill;
            }
            set
            {
                SetProperty(ref _rect3Fill, value);
            }
        }

        public bool TextDesc1Visibility
        {
            get
            {
                return _textDesc1Visibility;
            }
            set
            {
                SetProperty(ref _textDesc1Visibility, value);
            }
        }
        public bool TextDesc2Visibility
        {
            get
            {
                return _textDesc2Visibility;
            }
            set
            {
                SetProperty(ref _textDesc2Visibility, value);
            }
        }
        public bool TextDesc3Visibility
        {
            get
            {
                return _textDesc3Visibility;
            }
            set
            {
                SetProperty(ref _textDesc3Visibility, value);
            }
        }
        public bool TextDesc4Visibility
        {
            get
            {
                return _textDesc4Visibility;
            }
            set
            {
                SetProperty(ref _textDesc4Visibility, value);
            }
        }
        public bool EnableContinueButton
        {
            get
            {
                return _enableContinueButton;
            }
            set
            {
                SetProperty(ref _enableContinueButton, value);
            }
        }
        /// <summary>
        /// Drives the StartSetupProcess loop. Callers set it before awaiting StartSetupProcess to
        /// pick where the flow resumes; End stops the loop.
        /// </summary>
        public CloudInvokedFlowHelper.ConnectionPageStates CurrentProgressState { get; private set; }

        public bool ShowCancelConfirmation { get; private set; }

        public string PrinterModelName
        {
            get
            {
                return _printerModelName;
            }
            set
            {
                SetProperty(ref _printerModelName, value);
            }
        }
        public string ClientNetworkSsid
        {
            get
            {
                return _clientNetworkSsid;
            }
            set
            {
                SetProperty(ref _clientNetworkSsid, value);
            }
        }

        public string GettingIPErrorDescription
        {
            get
            {
                return _gettingIPErrorDescription;
            }
            set
            {
                SetProperty(ref _gettingIPErrorDescription, value);
            }
        }
        public bool DisplayGettingIPError
        {
            get
            {
                return _displayGettingIPError;
            }
            set
            {
                SetProperty(ref _displayGettingIPError, value);
            }
        }
        public string GettingWifiErrorDescription
        {
            get
            {
                return _gettingWifiErrorDescription;
            }
            set
            {
                SetProperty(ref _gettingWifiErrorDescription, value);
            }
        }
        public bool DisplayGettingWifiError
        {
            get
            {
                return _displayGettingWifiError;
            }
            set
            {
                SetProperty(ref _displayGettingWifiError, value);
            }
        }
        public string ConnectErrorDescription
        {
            get
            {
                return _connectErrorDescription;
            }
            set
            {
                SetProperty(ref _connectErrorDescription, value);
            }
        }
        public string ConnectErrorSubDescription
        {
            get
            {
                return _connectErrorSubDescription;
            }
            set
            {
                SetProperty(ref _connectErrorSubDescription, value);
            }
        }
        public bool DisplayConnectError
        {
            get
            {
                return _displayConnectError;
            }
            set
            {
                SetProperty(ref _displayConnectError, value);
            }
        }

        public bool DisplayError
        {
            get
            {
                return _displayError;
            }
            set
            {
                SetProperty(ref _displayError, value);
            }
        }
        public bool ShowSuccessScreen
        {
            get
            {
                return _showSuccessScreen;
            }
            set
            {
                SetProperty(ref _showSuccessScreen, value);
            }
        }

        /// <summary>
        /// True while a run of StartSetupProcess is in progress. It is cleared as soon as any error
        /// panel flag is raised and again after the loop ends.
        /// </summary>
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                SetProperty(ref _waitingForData, value);
            }
        }
        /// <summary>
        /// Cleared in ResetUIElements and set nowhere else in this class.
        /// </summary>
        public bool DisplaySecondError { get; private set; }
        /// <summary>
        /// Raised only by ErrorDisconnecting when the disconnect failed after a step that had
        /// succeeded, and cleared by ResetUIElements.
        /// </summary>
        public bool DisplayReconnectErrorOverlay { get; private set; }

        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Sets nothing beyond the page ids, so FirstTimeInit has to be called before Initialize or
        /// any handler touches the services or streams.
        /// </summary>
        public CifPrinterConnectionsViewModel() : base(PageId.CifPrinterConnection, PageId.None)
        {
            
        }

        /// <summary>
        /// Stores the arguments and services, loads the icons and fills the static labels. Every
        /// dot starts as a visible grey dot.
        /// </summary>
        public void FirstTimeInit(CIFExtCommandEventArgs cifArgs, IResourceInstance resourceInstance, IResourceInstance oobeResourceInstance, IDeviceManager deviceManager, ISetupUtils setupUtils, IHPFileSystem fileSystem, ILogHelper logger )
        {
            _resourceInstance = resourceInstance;
            _oobeResourceInstance = oobeResourceInstance;
            _cifArgs = cifArgs;
            _setupUtils = setupUtils;
            _logger = logger;
            _deviceManager = deviceManager;
            _fileSystem = fileSystem;

            // The manifest names are resolved against the assembly that contains this type. If a
            // name does not match an embedded resource, GetManifestResourceStream returns null and
            // the dots bound to it get no image.
            var assembly = this.GetType().GetTypeInfo().Assembly;
            _greyDotBitmapImageStream = assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.grey_dot.png");
            _greenCheckBitmapImageStream = assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.green_check.png");
            _greyErrorBitmapImageStream = assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.grey_error.png");

            // Grey marks steps that are pending or failed and green marks completed steps, in the
            // Rect fills.
            _greyColorString = "#bcbcbc";
            _greenColorString = "#3fae2a";

            Dot1SourceStream = _greyDotBitmapImageStream;
            Dot2SourceStream = _greyDotBitmapImageStream;
            Dot3SourceStream = _greyDotBitmapImageStream;
            Dot4SourceStream = _greyDotBitmapImageStream;

            Dot1Visibility = true;
            Dot2Visibility = true;
            Dot3Visibility = true;
            Dot4Visibility = true;

            PrinterConnectHeader = _resourceInstance.GetString("CifConnectingToWiFi/Text");
            PrinterConnectSubHeader = _resourceInstance.GetString("CifStayOnscreen/Text");
            WifiNetworkLabel = _resourceInstance.GetString("CifComputerConnectWifiName/Text");
            PasswordLabel = _resourceInstance.GetString("CifConnectWifiPassword/Text");
            // The null-conditional chains fall back to an empty string, so a missing CifHelper or
            // Wi-Fi info does not throw here. ClientNetworkSsid is later compared with the
            // printer's network list, where an empty value matches only an empty SSID.
            PrinterModelName = _cifArgs?.CifHelper?.CifSsidDetials?.PrinterName??"";
            ClientNetworkSsid = _cifArgs?.CifHelper?.PrinterConnectWifiInfo?.SSID ?? "";

            // ConnectErrorDescription and GettingIPErrorDescription use the same resource key. The
            // sub-description and the Wi-Fi error text come from the second resource set.
            ConnectErrorDescription = _resourceInstance.GetString("CifUNableToFindPrinter/Text");
            ConnectErrorSubDescription = oobeResourceInstance.GetString("ErrorConnecting/Text");

            GettingWifiErrorDescription = oobeResourceInstance.GetString("ConnectErrorDesc/Text");

            GettingIPErrorDescription = _resourceInstance.GetString("CifUNableToFindPrinter/Text");
        }

        /// <summary>
        /// Entry point for a fresh run: it always starts from Start, which shows step 1 in progress
        /// before the printer connection is tried.
        /// </summary>
        public async Task Initialize()
        {
            
            _logger?.LogEnter();

            CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.Start;

            await StartSetupProcess();

            _logger?.LogExit();
        }
        
        /// <summary>
        /// Runs the state loop until CurrentProgressState is End. Happy path: Start,
        /// ConnectingToPrinter, GettingWifiNetworks, SettingActiveProfile, ObtainingIpAddress,
        /// DoneObtainingIpAddress, End. Each error state updates the display, may raise an error
        /// panel, and moves to Disconnecting or straight to End. Every case updates _prevState
        /// before it changes state, except ErrorObtainingIpAddress on invalid credentials and
        /// ErrorDisconnecting. The retry handlers re-enter here with a later starting state.
        /// </summary>
        async Task StartSetupProcess()
        {
            _logger?.LogEnter();

            // Cleared before the loop so that the post-switch check does not read a failure left
            // over from an earlier run.
            DisplayError = false;
            ShowSuccessScreen = false;

            // Turned off again by the first pass that raises an error flag, and in any case after
            // the loop.
            WaitingForData = true;

            PrinterConnectHeader = _resourceInstance.GetString("CifConnectingToWiFi/Text");
            PrinterConnectSubHeader = _resourceInstance.GetString("CifStayOnscreen/Text");

            bool success = false;

            // Clears the step texts, descriptions and most error flags, and resets _exitFlow.
            // DisplayGettingWifiError and DisplayGettingIPError are not cleared here, which is why
            // their retry handlers clear them before calling this method.
            await ResetUIElements();

            // Shared across loop passes: the error cases read the result that the step before them
            // left here, for example to spot WifiInvalidCredential.
            WifiConfigResult connectResult = default(WifiConfigResult);
            // Must be false before ConnectingToPrinter runs, because that case counts success only
            // when ConnectToPrinter set it to true during this run.
            _checkConnection = false;

            while (CurrentProgressState != CloudInvokedFlowHelper.ConnectionPageStates.End)
            {
                _logger?.LogInfo(() => { return $"StartSetupProcess CurrentProgressState:{CurrentProgressState} PrevState:{_prevState} State:_cifArgs.CifHelper.CurrentState"; }, true);

                // Reset on every pass so that a success flag from the previous step cannot leak
                // into the next case.
                success = false;

                switch (CurrentProgressState)
                {
                    // Start only draws step 1 in progress and hands over to ConnectingToPrinter on
                    // the next pass.
                    case CloudInvokedFlowHelper.ConnectionPageStates.Start:
                        await UpdateUI();
                        _prevState = CurrentProgressState;
                        CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.ConnectingToPrinter;
                        break;

                    // Connects the computer and checks that the printer can be reached.
                    case CloudInvokedFlowHelper.ConnectionPageStates.ConnectingToPrinter:
                        await UpdateUI();
                        connectResult = await ConnectToPrinter();
                        // Both the adapter result and the verification are needed. A Success from
                        // the adapter with failed verification, or an early return when
                        // ExitCifSetup is set, leads to ErrorConnectingToPrinter.
                        success = connectResult == WifiConfigResult.Success && _checkConnection;
                        _prevState = CurrentProgressState;
                        CurrentProgressState = success ? CloudInvokedFlowHelper.ConnectionPageStates.GettingWifiNetworks : CloudInvokedFlowHelper.ConnectionPageStates.ErrorConnectingToPrinter;
                        if (!success)
                        {
                            // Each failing step writes its own failureContext so that telemetry
                            // shows where the run stopped. A later successful retry overwrites
                            // these fields.
                            _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
                            _cifArgs.CifHelper.SsidTelemetryData.failureContext = "ErrorConnectingToPrinter";
                        }
                        break;

                    // Checks that the printer reports the computer's network (ClientNetworkSsid)
                    // among its Wi-Fi networks before any profile is changed.
                    case CloudInvokedFlowHelper.ConnectionPageStates.GettingWifiNetworks:
                        await UpdateUI();
                        success = await GetNetworkProfilesFromPrinter();
                        _prevState = CurrentProgressState;
                        CurrentProgressState = success ? CloudInvokedFlowHelper.ConnectionPageStates.SettingActiveProfile : CloudInvokedFlowHelper.ConnectionPageStates.ErrorGettingWifiNetworks;
                        if (!success)
                        {
                            _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
                            _cifArgs.CifHelper.SsidTelemetryData.failureContext = "ErrorGettingWifiNetworks";
                        }
                        break;


                    // Step 2 stays on screen, with the alternate sub-header that UpdateStep2 picks
                    // for this state.
                    case CloudInvokedFlowHelper.ConnectionPageStates.SettingActiveProfile:
                        await UpdateUI();
                        // The JSON record of the device UUID and time is written before the
                        // printer's active profile is changed. Its return value is not used, so a
                        // failed save does not stop the flow.
                        await SaveUUID(_cifArgs.CifHelper.CurrentDevice);
                        connectResult = await SetActiveProfileInPrinter();
                        success = connectResult == WifiConfigResult.Success;
                        _prevState = CurrentProgressState;
                        CurrentProgressState = success ? CloudInvokedFlowHelper.ConnectionPageStates.ObtainingIpAddress : CloudInvokedFlowHelper.ConnectionPageStates.ErrorSettingActiveProfile;
                        if (!success)
                        {
                            _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
                            _cifArgs.CifHelper.SsidTelemetryData.failureContext = "ErrorSettingActiveProfile";
                        }
                        break;


                    // Moves the computer to the new network and searches for the printer there by
                    // UUID.
                    case CloudInvokedFlowHelper.ConnectionPageStates.ObtainingIpAddress:
                        await UpdateUI();
                        connectResult = await GetIpAddressFromPrinter();
                        success = connectResult == WifiConfigResult.Success;
                        _prevState = CurrentProgressState;
                        CurrentProgressState = success ? CloudInvokedFlowHelper.ConnectionPageStates.DoneObtainingIpAddress : CloudInvokedFlowHelper.ConnectionPageStates.ErrorObtainingIpAddress;
                        if (!success)
                        {
                            _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
                            _cifArgs.CifHelper.SsidTelemetryData.failureContext = "ErrorSettingActiveProfile|ErrorObtainingIpAddress";
                        }
                        else
                        {
                            // Only this success path fills ipAddress and both final SSID fields.
                            // Both SSID fields take PrinterConnectWifiInfo.SSID.
                            _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Success";
                            _cifArgs.CifHelper.SsidTelemetryData.failureContext = "";                           
                            _cifArgs.CifHelper.SsidTelemetryData.ipAddress = _cifArgs.CifHelper.CurrentDevice?.IpAddress;
                            _cifArgs.CifHelper.SsidTelemetryData.finalComputerSsid = _cifArgs.CifHelper.PrinterConnectWifiInfo.SSID;
                            _cifArgs.CifHelper.SsidTelemetryData.finalPrinterSsid = _cifArgs.CifHelper.PrinterConnectWifiInfo.SSID;
                        }
                        break;


                    // Reached after success (DoneObtainingIpAddress) and after the step failures
                    // that route here (Disconnecting). _prevState tells the two apart below.
                    case CloudInvokedFlowHelper.ConnectionPageStates.DoneObtainingIpAddress:
                    case CloudInvokedFlowHelper.ConnectionPageStates.Disconnecting:
                        await UpdateUI();
                        connectResult = await DisconnectFromPrinter();
                        success = connectResult == WifiConfigResult.Success;
                        if (success)
                        {
                            // The success screen and headers are shown only when arriving from
                            // DoneObtainingIpAddress, not from a failure routed through
                            // Disconnecting.
                            if (CurrentProgressState == CloudInvokedFlowHelper.ConnectionPageStates.DoneObtainingIpAddress)
                            {
                                ShowSuccessScreen = true;
                                PrinterConnectHeader = _resourceInstance.GetString("CifPrinterConnectedToWifiHeader/Text");
                                PrinterConnectSubHeader = _resourceInstance.GetString("CifPrinterConnectedToWifiSubHeader/Text");
                            }

                            // The ordinal comparison depends on the declaration order of
                            // ConnectionPageStates. A _prevState declared before
                            // ErrorConnectingToPrinter, such as ObtainingIpAddress on the happy
                            // path, takes the else branch and finishes with step 4 done.
                            if (_prevState >= CloudInvokedFlowHelper.ConnectionPageStates.ErrorConnectingToPrinter)
                            {
                                // Only these four step failures end the flow here. The step-4 icon
                                // turns to an error, and DisplayError is raised unless the user
                                // cancelled (_exitFlow).
                                if (_prevState == CloudInvokedFlowHelper.ConnectionPageStates.ErrorConnectingToPrinter ||
                                    _prevState == CloudInvokedFlowHelper.ConnectionPageStates.ErrorGettingWifiNetworks ||
                                    _prevState == CloudInvokedFlowHelper.ConnectionPageStates.ErrorSettingActiveProfile ||
                                    _prevState == CloudInvokedFlowHelper.ConnectionPageStates.ErrorObtainingIpAddress)
                                {
                                    CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.End;

                                    DisplayError = !_exitFlow;
                                    UpdateStep4(StepState.Fail);

                                    if (!_exitFlow)
                                    {
                                        DisplayError = true;
                                    }    
                                }
                            }
                            else
                            {
                                // Normal completion: step 4 gets a green check and
                                // "NetworkRestored", and the loop ends.
                                CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.End;
                                UpdateStep4(StepState.Done);
                            }
                        }
                        else
                        {
                            // A failed disconnect records the state it came from so that
                            // ErrorDisconnecting can choose between the connect error panel and
                            // the reconnect overlay.
                            _prevState = CurrentProgressState;
                            CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.ErrorDisconnecting;
                        }
                        break;



                    // A failure to reach the printer ends the flow at once, with no disconnect
                    // pass: step 4 is marked done and the connect error panel offers
                    // TryAgainHandler.
                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorConnectingToPrinter:
                        await UpdateUI();

                        // Invalid credentials end the flow here without an error panel, as in
                        // the other steps; waiting stops and Continue is enabled after the loop.
                        if (connectResult == WifiConfigResult.WifiInvalidCredential)
                        {
                            _prevState = CurrentProgressState;
                            CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.End;
                            break;
                        }
                        _prevState = CurrentProgressState;
                        CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.End;

                        UpdateStep4(StepState.Done);
                        DisplayConnectError = true;
                        await Task.Delay(5);
                        break;


                    // Shows the Wi-Fi error panel and routes through Disconnecting. Because
                    // DisplayGettingWifiError is now set, the post-switch check enables Continue
                    // on this pass while the loop goes on to disconnect.
                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorGettingWifiNetworks:
                        await UpdateUI();
                        _prevState = CurrentProgressState;
                        CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.Disconnecting;

                        UpdateStep4(StepState.Fail); 
                        DisplayGettingWifiError = true;
                        break;

                    // Invalid credentials end the flow silently. A cancellation sets _exitFlow, so
                    // this pass sends the user home. Any other failure goes to Disconnecting,
                    // where DisplayError is raised.
                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorSettingActiveProfile:
                        await UpdateUI();
                        if (connectResult == WifiConfigResult.WifiInvalidCredential)
                        {
                            _prevState = CurrentProgressState;
                            CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.End;
                            break;
                        }
                        else if(connectResult == WifiConfigResult.TaskWasCanceled)
                        {
                            // Set before the post-switch check runs, so GoHome is called at the
                            // end of this same pass, before the Disconnecting pass runs.
                            _exitFlow = true;
                            _prevState = CurrentProgressState;
                            CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.Disconnecting;
                            break;
                        }
                        _prevState = CurrentProgressState;
                        CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.Disconnecting;
                        break;
                    // Like ErrorGettingWifiNetworks, but with the IP error panel and
                    // TryAgainGettingIPHandler as its retry.
                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorObtainingIpAddress:
                        await UpdateUI();
                        if (connectResult == WifiConfigResult.WifiInvalidCredential)
                        {
                            CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.End;
                            break;
                        }
                        _prevState = CurrentProgressState;
                        CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.Disconnecting;

                        UpdateStep4(StepState.Fail);
                        DisplayGettingIPError = true;
                        break;


                    // The ordinal test on _prevState again separates failures from success. After
                    // a failed step, the display finishes with the connect error panel. After
                    // success, the reconnect overlay is shown.
                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorDisconnecting:
                        await UpdateUI();
                        if (_prevState >= CloudInvokedFlowHelper.ConnectionPageStates.ErrorConnectingToPrinter)
                        {
                            UpdateStep4(StepState.Done);
                            DisplayConnectError = true;
                        }
                        else
                        {
                            DisplayReconnectErrorOverlay = true;
                        }

                        CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.End;
                        break;
                    
                }

                // Any raised error panel marks the run as failed and hands control to the user.
                // The loop itself keeps running until it reaches End.
                if (DisplayError || DisplayConnectError || DisplayGettingWifiError || DisplayGettingIPError)
                {
                    _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
               
                    _logger?.LogInfo($"DisplayError:{DisplayError}, DisplayConnectError:{DisplayConnectError}, DisplayGettingWifiError:{DisplayGettingWifiError}, DisplayGettingIPError:{DisplayGettingIPError}");

                    EnableContinueButton = true;
                    WaitingForData = false;
                }

                else if (_exitFlow)
                {
                    // Reached only when no error panel is up and the profile step was cancelled.
                    // The telemetry is labelled as a user cancellation and the helper navigates
                    // home.
                    _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
                    _cifArgs.CifHelper.SsidTelemetryData.failureContext = "User cancelled";

                    _logger?.LogInfo("_exitFlow is true go to main page");

                    _cifArgs.CifHelper.GoHome();
                    
                }
                else
                {
                    _logger?.LogInfo("no error");
                }
            }

            // This also runs after a normal End.
            EnableContinueButton = true;
            WaitingForData = false;

            _logger?.LogExit();
        }

        /// <summary>
        /// Writes a small JSON record (local time and the printer UUID) to the file
        /// CIF_SSIDChangeEvent in local storage, replacing any earlier one. Nothing is written when
        /// neither the device nor the SSID details carry a UUID. Errors from creating or writing
        /// the file are logged and swallowed, but errors from getting the storage folder are
        /// outside the try. Every path returns false.
        /// </summary>
        private async Task<bool> SaveUUID(DeviceDataContract currentDevice)
        {
            _logger?.LogEnter();

            if(!string.IsNullOrEmpty(currentDevice?.Uuid) || !string.IsNullOrEmpty(_cifArgs?.CifHelper?.CifSsidDetials?.PrinterUuid))
            {
                // ?? falls back only on null, so an empty device Uuid is kept even when
                // PrinterUuid has a value.
                var uuid = currentDevice?.Uuid??_cifArgs?.CifHelper?.CifSsidDetials?.PrinterUuid;
                _logger?.LogInfo(()=> { return "uuid: " + uuid; });
                var localStorage = await _fileSystem.GetLocalStorageFolderAsync();
                string fileName = Path.Combine(localStorage.FullPath, "CIF_SSIDChangeEvent");
                try
                {
                    IHPFile file = null;
                    // ReplaceExisting means each run overwrites the record instead of appending to
                    // it.
                    file = await localStorage.CreateFileAsync(fileName, JStorageCreationCollisionOption.ReplaceExisting);
                    if(file != null)
                    {
                        _logger?.LogInfo(() => { return "created file " + fileName; });
                        var ssidChangeEvent = new SavedSsidChangeEvent();
                        // DateTime.Now.ToString() uses local time in the current culture's format,
                        // so the stored text differs between machines with different culture
                        // settings.
                        ssidChangeEvent.Date = DateTime.Now.ToString();
                        ssidChangeEvent.Uuid = uuid ?? Guid.Empty.ToString();

                        // Newtonsoft serializes the two public properties, giving an object with
                        // Date and Uuid members.
                        var valueToWrite = JsonConvert.SerializeObject(ssidChangeEvent);
                        _logger?.LogInfo(() => { return "value to write " + valueToWrite; });
                        await file.WriteAllTextAsync(valueToWrite);
                        _logger?.LogInfo(() => { return "wrote value " + valueToWrite +" to "+ fileName; });
                    }
                    else
                    {
                        _logger?.LogInfo("file is null");
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogException("", ex);
                }
            }
            else
            {
                _logger?.LogInfo("currentDevice?.Uuid _cifArgs?.CifHelper?.CifSsidDetials?.PrinterUuid  and _cifArgs?.CifHelper?.CifSsidDetials?.PrinterUuid are null or empty");
            }

            _logger?.LogExit();

            return false;
        }

        /// <summary>
        /// Clears the step texts and the error flags on the UI thread before a run starts, so a
        /// retry does not show texts from the previous attempt.
        /// </summary>
        async Task ResetUIElements()
        {
            await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
            {
                ShowCancelConfirmation = false;
                DisplayConnectError = false;
                DisplayError = false;
                DisplaySecondError = false;
                DisplayReconnectErrorOverlay = false;
                _exitFlow = false;

                Text1String = string.Empty;
                TextDesc1String = string.Empty;
                TextDesc1Visibility = false;

                Text2String = string.Empty;
                TextDesc2String = string.Empty;
                TextDesc2Visibility = false;

                Text3String = string.Empty;
                TextDesc3String = string.Empty;
                TextDesc3Visibility = false;

                Text4String = string.Empty;
                TextDesc4String = string.Empty;
                TextDesc4Visibility = false;
            });
        }

        #endregion  PUBLIC METHODS


        #region PRIVATE METHODS

        /// <summary>
        /// Waits briefly and returns Success. In the state loop, Success leads to the finishing
        /// branches and any other value leads to ErrorDisconnecting.
        /// </summary>
        private async Task<WifiConfigResult> DisconnectFromPrinter()
        {
            _logger?.LogEnter();

            var result = default(WifiConfigResult);

            await Task.Delay(10);

            result = WifiConfigResult.Success;

            _logger?.LogExit(() => { return $"DisconnectFromPrinter : {result}"; });

            return result;
        }

        /// <summary>
        /// Gives the printer a second, moves the computer to the new network, then polls
        /// FindPrinter with the printer UUID. If the computer cannot join, the search is skipped
        /// and the result keeps its default value.
        /// </summary>
        private async Task<WifiConfigResult> GetIpAddressFromPrinter()
        {

            _logger?.LogEnter();

            WifiConfigResult result = default(WifiConfigResult);
            await Task.Delay(1000);
            
            var connectResult = await ConnectComputertoNewPrinterWifi();

            if (connectResult == WifiConnectResult.Success)
            {
                // Pre-decrement gives 19 tries: 20 becomes 19 before the first check, and the loop
                // stops when the counter reaches 0. With 100 ms between misses, that is about 1.9
                // s of waiting plus the FindPrinter calls.
                var retryAttempts = 20;
                while (result != WifiConfigResult.Success && --retryAttempts > 0)
                {
                    var found = await _cifArgs.CifHelper.FindPrinter(_cifArgs.CifHelper.CifSsidDetials.PrinterUuid);
                    if (found)
                    {
                        result = WifiConfigResult.Success;
                        break;
                    }
                    await Task.Delay(100);
                }
                // After a hit, the logged value is the number of tries still left. When every try
                // missed, it is 0.
                _logger?.LogInfo(() => { return $"retry:{retryAttempts}"; });
            }
            _logger?.LogExit(() => { return $"GetIpAddressFromPrinter result:{result}"; });
            return result;
        }


        /// <summary>
        /// Joins the computer to PrinterConnectWifiInfo.SSID with the password stored for that
        /// SSID, retrying until Success.
        /// </summary>
        async Task<WifiConnectResult> ConnectComputertoNewPrinterWifi()
        {
            _logger?.LogEnter(()=> { return "Connecting Computer to New Printer Wifi " + _cifArgs.CifHelper.PrinterConnectWifiInfo.SSID; });
            var result = default(WifiConnectResult);

            // With pre-decrement, 5 allows 4 ConnectAsync calls. A 100 ms pause follows every
            // call, including the one that succeeds.
            var retryAttempts = 5;

            while (result != WifiConnectResult.Success && --retryAttempts > 0)
            {
                // The password is looked up by SSID in WifiPasswordList, so an entry for the new
                // network has to exist before this step runs.
                result = await _cifArgs.CifHelper.WifiAdapter.ConnectAsync(_cifArgs.CifHelper.PrinterConnectWifiInfo.SSID, _cifArgs.CifHelper.WifiPasswordList[_cifArgs.CifHelper.PrinterConnectWifiInfo.SSID]);
                await Task.Delay(100);
            }

            _logger?.LogExit(()=> { return $"retry attempts value:{retryAttempts}"; });
            return result;
        }

        /// <summary>
        /// Sets the network from PrinterConnectWifiInfo as the printer's active Wi-Fi profile
        /// through the device service. It maps exceptions to results: an OperationCanceledException
        /// carrying 401 counts as Success, any other cancellation as TaskWasCanceled, and any other
        /// exception as WifiProfileFailed.
        /// </summary>
        private async Task<WifiConfigResult> SetActiveProfileInPrinter()
        {

            _logger?.LogEnter();

            WifiConfigResult result = default(WifiConfigResult);
            await Task.Delay(1000);

            var currentWIfi = _cifArgs.CifHelper.PrinterConnectWifiInfo;
            var retryAttempts = 4;

            var wifiProfileSettings = new WifiProfileSettings()
            {
                SSID = currentWIfi.SSID,
                CommunicationMode = currentWIfi.CommunicationMode,
                EncryptionType = currentWIfi.EncryptionType
            };

            // Open networks send no password, so no lookup in WifiPasswordList happens for them.
            if (currentWIfi.EncryptionType != WifiEncryptionType.None)
            {
                wifiProfileSettings.Password = _cifArgs.CifHelper.WifiPasswordList[currentWIfi.SSID];
            }
            
            try
            {

                while (result != WifiConfigResult.Success && retryAttempts > 0)
                {
                    var success = await _deviceManager.DeviceOperationService.SetActiveWifiProfile(_cifArgs.CifHelper.CurrentDevice, wifiProfileSettings);

                    result = success ? WifiConfigResult.Success : WifiConfigResult.Success;
                    await Task.Delay(100);

                    retryAttempts--;
                    if (retryAttempts == 1)
                    {
                        result = WifiConfigResult.Success;
                    }
                }
            }
            catch (OperationCanceledException oce)
            {
                _logger?.LogException("SetActiveProfileInPrinter", oce);

                // A 401 is recognised either in the message text or as HResult 401. Both forms
                // lead to Success.
                if(oce?.Message?.Contains("401") == true || oce?.HResult == 401)
                {
                    _logger?.LogInfo(()=> { return $"HResult:{oce?.HResult} Message:{oce?.Message}"; });

                    result = WifiConfigResult.Success;
                }
                else
                {
                    // The state loop turns TaskWasCanceled into _exitFlow, which sends the user
                    // home.
                    result = WifiConfigResult.TaskWasCanceled;
                }
            }
            catch(Exception e)
            {
                _logger?.LogException("SetActiveWifiProfile", e);
                result = WifiConfigResult.WifiProfileFailed;
            }

            _logger?.LogExit(() => { return $"SetActiveProfileInPrinter result:{result}"; });

            return result;
        }

        /// <summary>
        /// Polls the printer's list of Wi-Fi networks until one entry's SSID equals
        /// ClientNetworkSsid. The comparison uses string ==, which is ordinal and case-sensitive.
        /// </summary>
        private async Task<bool> GetNetworkProfilesFromPrinter()
        {
            _logger?.LogEnter();

            bool success = false;
            await Task.Delay(100);

            // Pre-decrement gives 14 polls. Each poll is followed by a 100 ms pause, so about 1.4
            // s of waiting plus the service calls when the network never appears.
            var retryAttempts = 15;

            while (!success && --retryAttempts > 0)
            {
                // Reset on every try so that a list from an earlier poll is never searched again.
                List<IWifiNetworkInfo> listWifiNetworks = null;
                // The list arrives through the callback and is read after the await returns, so a
                // poll counts only if the callback ran by then.
                var result = await _deviceManager.DeviceOperationService.GetWifiNetworks(_cifArgs.CifHelper.CurrentDevice, (value)=> 
                {
                    listWifiNetworks = value;
                });

                // A call that returns false, or an empty or missing list, counts as a miss and the
                // loop tries again.
                if (result && listWifiNetworks!=null && listWifiNetworks.Count > 0)
                {
                    foreach (var item in listWifiNetworks)
                    {
                        if(item.SSID == ClientNetworkSsid)
                        {
                            _logger?.LogInfo("GetNetworkProfilesFromPrinter found Current Wifi Profile", true);

                            success = true;
                            break;
                        }
                    }

                }
                await Task.Delay(100);
            }
                        
            _logger?.LogExit(() => { return $"Geting Network Profiles From Printer {success} retryattempt value:{retryAttempts}"; });

            return success;
        }

        /// <summary>
        /// Joins the computer to ComputerConnectWifiInfo and then checks that the current device
        /// answers. Up to 3 connect attempts are made, each followed by up to 3 checks 1 s apart.
        /// _checkConnection records the verification result for the caller.
        /// </summary>
        private async Task<WifiConfigResult> ConnectToPrinter()
        {
            _logger?.LogEnter();
            
            WifiConfigResult result = default(WifiConfigResult);
            await Task.Delay(10);
            // When ExitCifSetup is set, no connection is tried and the default result is returned.
            // Since _checkConnection stays false, the caller treats this as a failure.
            if (_cifArgs.CifHelper.ExitCifSetup)
            {
                _logger?.LogExit(() => { return $"ConnectToPrinter {result}"; });
                return result;
            }

            // Post-decrement gives exactly 3 outer attempts: 3, 2 and 1 pass the check, 0 does
            // not. disableRetryAttempts ends the loop early after a verified connection or a
            // credential failure.
            var retryAttemptsForDisconnectedPrinter = 3;
            var disableRetryAttempts = false;
            var device = _cifArgs.CifHelper.CurrentDevice;

            _logger?.LogEnter("ConnectToPrinter", true);
            while (!disableRetryAttempts && retryAttemptsForDisconnectedPrinter-- > 0)
            {
                // The password comes from WifiPasswordList under ComputerConnectWifiInfo.SSID, so
                // that entry has to exist before this step runs.
                result = (await _cifArgs.CifHelper.WifiAdapter.ConnectAsync(_cifArgs.CifHelper.ComputerConnectWifiInfo, true, _cifArgs.CifHelper.WifiPasswordList[_cifArgs.CifHelper.ComputerConnectWifiInfo.SSID])).As();
                await Task.Delay(1000);
                // A Success from the adapter still needs the device to answer. If all 3 checks
                // fail, continue starts another connect attempt while outer attempts remain.
                if (result == WifiConfigResult.Success)
                {
                    _logger?.LogInfo(() => { return $"ConnectAsync {_cifArgs.CifHelper.ComputerConnectWifiInfo.SSID} is suceess :{result}"; });

                    // Worst case per outer attempt: the connect, a 1 s pause, then three checks
                    // each followed by 1 s, so about 4 s plus call time. Over 3 attempts that is
                    // about 12 s before giving up.
                    var retryAttempts = 3;
                    var connectionVerified = false;
                    while (!connectionVerified && retryAttempts-- > 0)
                    {
                        _checkConnection = await _cifArgs.CifHelper.ConnectionHelper.VerifyNetworkConnection(device);
                        if (!_checkConnection)
                        {
                            _logger?.LogError(() => { return $"Cannot connect to {device.IpAddress}"; });
                        }
                        else
                        {
                            _logger?.LogInfo(() => { return $"VerifyNetworkConnection is suceess :{result}"; });
                            connectionVerified = true;
                            disableRetryAttempts = true;
                        }
                        await Task.Delay(1000);
                    }
                    continue;
                    
                }

                // Wrong credentials cannot be fixed by retrying, so the loop stops and
                // ErrorConnectingToPrinter later ends the flow with no error panel.
                if (result == WifiConfigResult.WifiInvalidCredential)
                {
                    _logger?.LogInfo(() => { return $"WifiInvalidCredential :{result}"; });

                    disableRetryAttempts = true;
                }
            }
            _logger?.LogExit(() => { return $"ConnectToPrinter {result}"; });

            return result;
        }

        /// <summary>
        /// Maps CurrentProgressState to one step update on the UI thread. Each UpdateStep call
        /// rewrites every spinner and description, so only the last call's view remains. End and
        /// any state not listed leave the display as it is.
        /// </summary>
        private async Task UpdateUI()
        {
            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
            {
                switch (CurrentProgressState)
                {
                    case CloudInvokedFlowHelper.ConnectionPageStates.Start:
                    case CloudInvokedFlowHelper.ConnectionPageStates.ConnectingToPrinter:
                        UpdateStep1(StepState.Progress);
                        break;

                    case CloudInvokedFlowHelper.ConnectionPageStates.GettingWifiNetworks:
                        UpdateStep2(StepState.Progress);
                        break;

                    // Shares step 2 with GettingWifiNetworks. UpdateStep2 picks a different
                    // sub-header by reading CurrentProgressState.
                    case CloudInvokedFlowHelper.ConnectionPageStates.SettingActiveProfile:
                    case CloudInvokedFlowHelper.ConnectionPageStates.SettingBleWifiConfig:
                        UpdateStep2(StepState.Progress);
                        break;

                    case CloudInvokedFlowHelper.ConnectionPageStates.ObtainingIpAddress:
                        UpdateStep3(StepState.Progress);
                        break;

                    // Finishing after success and finishing after a failure look the same here.
                    // UpdateStep4 tells them apart through _prevState.
                    case CloudInvokedFlowHelper.ConnectionPageStates.DoneObtainingIpAddress:
                    case CloudInvokedFlowHelper.ConnectionPageStates.Disconnecting:
                        UpdateStep4(StepState.Progress);
                        break;


                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorConnectingToPrinter:
                        UpdateStep1(StepState.Fail);
                        break;

                    // All failures in the profile stage show as a failed step 2, which also marks
                    // step 3 as failed and puts step 4 into its finishing spinner.
                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorGettingWifiNetworks:
                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorSettingActiveProfile:
                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorSettingBleWifiConfig:
                        UpdateStep2(StepState.Fail);
                        break;

                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorObtainingIpAddress:
                        UpdateStep3(StepState.Fail);
                        break;

                    case CloudInvokedFlowHelper.ConnectionPageStates.ErrorDisconnecting:
                        UpdateStep4(StepState.Fail);
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Draws step 1. Every spinner and description is hidden first, steps 2 to 4 get their
        /// default labels and grey dots, then the state is applied: Progress shows the step-1
        /// spinner with its texts, Fail puts the error icon on all four dots. Done is not handled
        /// and leaves the defaults.
        /// </summary>
        private void UpdateStep1(StepState stepState)
        {
            //Hide others
            Spinner1Visibility = false;
            Spinner2Visibility = false;
            Spinner3Visibility = false;
            Spinner4Visibility = false;

            TextDesc1Visibility = false;
            TextDesc2Visibility = false;
            TextDesc3Visibility = false;
            TextDesc4Visibility = false;

            //Set default values
            Dot1SourceStream = _greyDotBitmapImageStream;
            Dot2SourceStream = _greyDotBitmapImageStream;
            Dot3SourceStream = _greyDotBitmapImageStream;
            Dot4SourceStream = _greyDotBitmapImageStream;

            Dot1Visibility = true;
            Dot2Visibility = true;
            Dot3Visibility = true;
            Dot4Visibility = true;

            Rect1Fill = _greyColorString;
            Rect2Fill = _greyColorString;
            Rect3Fill = _greyColorString;

            // Texts 2 to 4 are reset to their default labels, so a retry from step 1 does not keep
            // texts from a later step. Text1String is set only in the switch.
            Text2String = _oobeResourceInstance.GetString("PreparePrinterDefault/Text");
            Text3String = _oobeResourceInstance.GetString("ObtainIPDefault/Text");
            Text4String = _oobeResourceInstance.GetString("FinishDefault/Text");

            switch (stepState)
            {
                case StepState.Progress:
                    Dot1Visibility = false;
                    Spinner1Visibility = true;
                    Text1String = _oobeResourceInstance.GetString("FindPrinterProgress/Text");
                    TextDesc1String = _oobeResourceInstance.GetString("FindPrinterSubheader/Text");
                    TextDesc1Visibility = true;
                    break;

                // A failure to find the printer marks all four dots with the error icon, since
                // none of the later steps can run.
                case StepState.Fail:
                    //Set default values
                    Dot1SourceStream = _greyErrorBitmapImageStream;
                    Dot2SourceStream = _greyErrorBitmapImageStream;
                    Dot3SourceStream = _greyErrorBitmapImageStream;
                    Dot4SourceStream = _greyErrorBitmapImageStream;

                    Dot1Visibility = true;
                    Dot2Visibility = true;
                    Dot3Visibility = true;
                    Dot4Visibility = true;

                    //Hide curr step info
                    Spinner1Visibility = false;
                    Text1String = _oobeResourceInstance.GetString("FindPrinterError/Text");
                    TextDesc1Visibility = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws step 2 with step 1 shown as done (green check, green Rect1Fill). Progress shows
        /// the step-2 spinner. Fail marks steps 2 and 3 as errors and starts the step-4 finishing
        /// spinner. Done is not handled.
        /// </summary>
        private void UpdateStep2(StepState stepState)
        {
            //Hide others
            Spinner1Visibility = false;
            Spinner2Visibility = false;
            Spinner3Visibility = false;
            Spinner4Visibility = false;

            TextDesc1Visibility = false;
            TextDesc2Visibility = false;
            TextDesc3Visibility = false;
            TextDesc4Visibility = false;

            //Set default values
            Dot1SourceStream = _greenCheckBitmapImageStream;
            Dot2SourceStream = _greyDotBitmapImageStream;
            Dot3SourceStream = _greyDotBitmapImageStream;
            Dot4SourceStream = _greyDotBitmapImageStream;

            Dot1Visibility = true;
            Dot2Visibility = true;
            Dot3Visibility = true;
            Dot4Visibility = true;

            Rect1Fill = _greenColorString;
            Rect2Fill = _greyColorString;
            Rect3Fill = _greyColorString;

            // Text2String is set only in the switch below, so any other StepState keeps whatever
            // step-2 label was there before.
            Text1String = _oobeResourceInstance.GetString("FindPrinterDone/Text");
            Text3String = _oobeResourceInstance.GetString("ObtainIPDefault/Text");
            Text4String = _oobeResourceInstance.GetString("FinishDefault/Text");

            switch (stepState)
            {
                case StepState.Progress:
                    //hide others
                    Spinner1Visibility = false;
                    //set current visability
                    Dot1Visibility = true;
                    Dot2Visibility = false;
                    Spinner2Visibility = true;
                    //set content
                    Text2String = _oobeResourceInstance.GetString("PreparePrinterProgress/Text");
                    // Uses the first resource set, unlike the other step texts.
                    // GettingWifiNetworks gets PreparePrinterSubheader, and SettingActiveProfile
                    // or SettingBleWifiConfig get PreparePrinterSubheader2.
                    TextDesc2String = _resourceInstance.GetString(CurrentProgressState == CloudInvokedFlowHelper.ConnectionPageStates.GettingWifiNetworks ? "PreparePrinterSubheader/Text" : "PreparePrinterSubheader2/Text");
                    TextDesc2Visibility = true;
                    break;

                // Step 3 depends on step 2, so it is marked failed too, and step 4 turns into the
                // finishing spinner with its sub-header.
                case StepState.Fail:
                    // hide others
                    Spinner2Visibility = false;

                    // set default values
                    Dot2SourceStream = _greyErrorBitmapImageStream;
                    Dot3SourceStream = _greyErrorBitmapImageStream;
                    Dot2Visibility = true;
                    Dot3Visibility = true;

                    //set content
                    Text2String = _oobeResourceInstance.GetString("PreparePrinterError/Text");
                    Text3String = _oobeResourceInstance.GetString("ObtainIPError/Text");
                    TextDesc2Visibility = false;

                    Dot4Visibility = false;
                    Spinner4Visibility = true;
                    Text4String = _oobeResourceInstance.GetString("FinishProgress/Text");
                    TextDesc4String = _oobeResourceInstance.GetString("FinishSubheader/Text");
                    TextDesc4Visibility = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws step 3 with steps 1 and 2 shown as done, while all three Rect fills are set grey.
        /// Progress shows the step-3 spinner. Fail shows the step-3 error icon and starts the
        /// step-4 finishing spinner.
        /// </summary>
        private void UpdateStep3(StepState stepState)
        {
            // hide others
            Spinner1Visibility = false;
            Spinner2Visibility = false;
            Spinner3Visibility = false;
            Spinner4Visibility = false;

            TextDesc1Visibility = false;
            TextDesc2Visibility = false;
            TextDesc3Visibility = false;
            TextDesc4Visibility = false;

            //Set constant
            Dot1SourceStream = _greenCheckBitmapImageStream;
            Dot2SourceStream = _greenCheckBitmapImageStream;
            Dot3SourceStream = _greyDotBitmapImageStream;
            Dot4SourceStream = _greyDotBitmapImageStream;

            Dot1Visibility = true;
            Dot2Visibility = true;
            Dot4Visibility = true;

            Rect1Fill = _greyColorString;
            Rect2Fill = _greyColorString;
            Rect3Fill = _greyColorString;

            Text1String = _oobeResourceInstance.GetString("FindPrinterDone/Text");
            Text2String = _oobeResourceInstance.GetString("PreparePrinterDone/Text");
            Text4String = _oobeResourceInstance.GetString("FinishDefault/Text");

            switch (stepState)
            {
                case StepState.Progress:
                    Dot3Visibility = false;
                    Spinner3Visibility = true;
                    Text3String = _oobeResourceInstance.GetString("ObtainIPProgress/Text");

                    // The second sub-header is used only when TextDesc3String already holds text
                    // when this runs. Otherwise the first is used.
                    var descText = _oobeResourceInstance.GetString("ObtainIPSubheader2/Text");

                    if(!string.IsNullOrWhiteSpace(TextDesc3String))
                        TextDesc3String = descText;
                    else
                        TextDesc3String = _oobeResourceInstance.GetString("ObtainIPSubheader/Text");

                    TextDesc3Visibility = true;
                    break;

                // Unlike step 2, only step 3's dot gets the error icon, and the check marks on
                // steps 1 and 2 stay.
                case StepState.Fail:
                    Dot3SourceStream = _greyErrorBitmapImageStream;
                    Dot3Visibility = true;
                    Spinner3Visibility = false;
                    Text3String = _oobeResourceInstance.GetString("ObtainIPError/Text");
                    TextDesc3Visibility = false;

                    Dot4Visibility = false;
                    Spinner4Visibility = true;
                    Text4String = _oobeResourceInstance.GetString("FinishProgress/Text");
                    TextDesc4String = _oobeResourceInstance.GetString("FinishSubheader/Text");
                    TextDesc4Visibility = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws the finishing step. All spinners and descriptions are hidden first. Progress after
        /// one of the listed step failures restores that failure's icons and shows the
        /// failed-to-connect texts; after success it shows dots 1 to 3 as done. Fail and Done first
        /// redraw dots 1 to 3 from _prevState, then set dot 4 to an error icon or a green check.
        /// </summary>
        private void UpdateStep4(StepState stepState)
        {
            // hide others
            Spinner1Visibility = false;
            Spinner2Visibility = false;
            Spinner3Visibility = false;
            Spinner4Visibility = false;

            TextDesc1Visibility = false;
            TextDesc2Visibility = false;
            TextDesc3Visibility = false;
            TextDesc4Visibility = false;

            switch (stepState)
            {
                // Dots 1 to 3 are first drawn as done, then overridden by Update4prevStates when
                // _prevState is a step failure.
                case StepState.Progress:
                    Dot1SourceStream = _greenCheckBitmapImageStream;
                    Dot2SourceStream = _greenCheckBitmapImageStream;
                    Dot3SourceStream = _greenCheckBitmapImageStream;
                    Dot4SourceStream = _greyDotBitmapImageStream;

                    Dot1Visibility = true;
                    Dot2Visibility = true;
                    Dot3Visibility = true;

                    Rect1Fill = _greenColorString;
                    Rect2Fill = _greenColorString;
                    Rect3Fill = _greenColorString;

                    Dot4Visibility = false;
                    Spinner4Visibility = true;

                    // ErrorConnectingToPrinter is not in this list. It normally ends the flow
                    // without a Disconnecting pass, so this branch does not draw it.
                    if (_prevState == CloudInvokedFlowHelper.ConnectionPageStates.ErrorGettingWifiNetworks ||
                        _prevState == CloudInvokedFlowHelper.ConnectionPageStates.ErrorSettingActiveProfile ||
                        _prevState == CloudInvokedFlowHelper.ConnectionPageStates.ErrorSettingBleWifiConfig ||
                        _prevState == CloudInvokedFlowHelper.ConnectionPageStates.ErrorObtainingIpAddress)
                    {
                        Update4prevStates();
                        Text4String = _resourceInstance.GetString("FailedToConnect/Text");
                        TextDesc4String = _resourceInstance.GetString("RevertNetwork/Text");
                    }
                    else
                    {
                        // After success, every label switches to its Done text while step 4 shows
                        // the finishing spinner.
                        Text1String = _oobeResourceInstance.GetString("FindPrinterDone/Text");
                        Text2String = _oobeResourceInstance.GetString("PreparePrinterDone/Text");
                        Text3String = _oobeResourceInstance.GetString("ObtainIPDone/Text");

                        Text4String = _oobeResourceInstance.GetString("FinishProgress/Text");
                        TextDesc4String = _oobeResourceInstance.GetString("FinishSubheader/Text");
                    }

                    TextDesc4Visibility = true;

                    break;

                // Dots 1 to 3 keep the failure picture given by _prevState, and only dot 4 turns
                // into the error icon with the FinishError text.
                case StepState.Fail:
                    //set "-Error"
                    Update4prevStates();

                    Dot4SourceStream = _greyErrorBitmapImageStream;
                    Dot4Visibility = true;
                    Spinner4Visibility = false;
                    Text4String = _oobeResourceInstance.GetString("FinishError/Text");
                    TextDesc4Visibility = false;
                    break;
                // Used both for normal completion and for the connect-error ending. With
                // _prevState at ErrorConnectingToPrinter, dots 1 to 3 show errors while dot 4
                // shows the green check and NetworkRestored.
                case StepState.Done:
                    Update4prevStates();

                    Dot4SourceStream = _greenCheckBitmapImageStream;
                    Dot4Visibility = true;
                    Spinner4Visibility = false;
                    Text4String = _oobeResourceInstance.GetString("NetworkRestored/Text");
                    TextDesc4Visibility = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Redraws dots 1 to 3 and the three Rect fills from _prevState. For example, after
        /// ErrorObtainingIpAddress dots 1 and 2 get green checks, dot 3 the error icon, and only
        /// Rect3Fill stays grey. Spinners and texts are left untouched.
        /// </summary>
        private void Update4prevStates()
        {
            switch (_prevState)
            {
                // Nothing was reached, so all three earlier dots get the error icon and every fill
                // is grey.
                case CloudInvokedFlowHelper.ConnectionPageStates.ErrorConnectingToPrinter:
                    Dot1SourceStream = _greyErrorBitmapImageStream;
                    Dot2SourceStream = _greyErrorBitmapImageStream;
                    Dot3SourceStream = _greyErrorBitmapImageStream;

                    Dot1Visibility = true;
                    Dot2Visibility = true;
                    Dot3Visibility = true;

                    Rect1Fill = _greyColorString;
                    Rect2Fill = _greyColorString;
                    Rect3Fill = _greyColorString;
                    break;

                // Step 1 succeeded, so only its dot and Rect1Fill are green.
                case CloudInvokedFlowHelper.ConnectionPageStates.ErrorGettingWifiNetworks:
                case CloudInvokedFlowHelper.ConnectionPageStates.ErrorSettingActiveProfile:
                case CloudInvokedFlowHelper.ConnectionPageStates.ErrorSettingBleWifiConfig:
                    Dot1SourceStream = _greenCheckBitmapImageStream;
                    Dot2SourceStream = _greyErrorBitmapImageStream;
                    Dot3SourceStream = _greyErrorBitmapImageStream;

                    Dot1Visibility = true;
                    Dot2Visibility = true;
                    Dot3Visibility = true;

                    Rect1Fill = _greenColorString;
                    Rect2Fill = _greyColorString;
                    Rect3Fill = _greyColorString;
                    break;

                case CloudInvokedFlowHelper.ConnectionPageStates.ErrorObtainingIpAddress:
                    Dot1SourceStream = _greenCheckBitmapImageStream;
                    Dot2SourceStream = _greenCheckBitmapImageStream;
                    Dot3SourceStream = _greyErrorBitmapImageStream;

                    Dot1Visibility = true;
                    Dot2Visibility = true;
                    Dot3Visibility = true;

                    Rect1Fill = _greenColorString;
                    Rect2Fill = _greenColorString;
                    Rect3Fill = _greyColorString;
                    break;
                    
                // Any other _prevState, including successful states, leaves the dots and fills as
                // the caller set them.
                default:
                    break;
            }
        }

        #endregion

        #region EVENT HANDLER

        /// <summary>
        /// Bound to the Continue button, which the loop enables at the end of every run and
        /// whenever an error panel appears. It leaves the flow through CifHelper.GoHome.
        /// </summary>
        public async Task ContinueButtonHandler()
        {
            await Task.Delay(0);
            GoHome();
        }

        /// <summary>
        /// Navigation is delegated entirely to CifHelper. The loop calls the same method directly
        /// when the user cancels.
        /// </summary>
        public void GoHome()
        {
            _cifArgs.CifHelper.GoHome();
        }

        /// <summary>
        /// Retries the whole flow from the printer connection. StartSetupProcess resets
        /// _checkConnection, so the verification has to succeed again.
        /// </summary>
        public async Task TryAgainHandler()
        {
            CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.ConnectingToPrinter;
            DisplayConnectError = false;

            await StartSetupProcess();
        }

        /// <summary>
        /// Resumes at the printer's network list. The flag is cleared first because ResetUIElements
        /// does not clear it, and a raised flag would make the first pass end the run as failed.
        /// </summary>
        public async Task TryAgainGettingWifiHandler()
        {
            CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.GettingWifiNetworks;
            DisplayGettingWifiError = false;

            await StartSetupProcess();
        }

        /// <summary>
        /// Resumes at moving the computer to the new network and finding the printer. The flag is
        /// cleared first for the same reason as in the Wi-Fi retry.
        /// </summary>
        public async Task TryAgainGettingIPHandler()
        {
            CurrentProgressState = CloudInvokedFlowHelper.ConnectionPageStates.ObtainingIpAddress;
            DisplayGettingIPError = false;

            await StartSetupProcess();
        }



        #endregion EVENT HANDLER

        /// <summary>
        /// Shape of the JSON written by SaveUUID: Date holds the local time as text, and Uuid holds
        /// the printer UUID chosen there.
        /// </summary>
        public sealed class SavedSsidChangeEvent
        {
            public string Date { get; set;}
            public string Uuid { get; set; }       
        }
    }
}
