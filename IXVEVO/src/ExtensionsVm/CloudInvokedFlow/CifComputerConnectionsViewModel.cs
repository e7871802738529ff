/*
 * A view model for a page that joins the computer to a Wi-Fi network and then searches for a
 * printer. It exposes bindable flags, header text and four dot image streams for the page to bind
 * to. FirstTimeInit must run first, because it stores the command args, string resources and
 * logger that every other method uses without null checks. Initialize connects through the
 * helper's Wi-Fi adapter, then either searches for the printer, goes home, or records failure
 * telemetry and goes back. FindPrinter, shared by Initialize and TryAgainButtonHandler, sets the
 * final success or failure state, and the continue and exit handlers navigate from there.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using IXVEVO.CloudInvokedFlow.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.CloudInvokedFlow
{
    /// <summary>
    /// Every public property setter goes through SetProperty from BindableBase, with the backing
    /// field passed by ref.
    /// </summary>
    public class CifComputerConnectionsViewModel : BindableBase
    {
        /// <summary>
        /// This stays null until FirstTimeInit runs. Every handler dereferences it and its
        /// CifHelper directly, so calling one earlier throws a NullReferenceException.
        /// </summary>
        private CIFExtCommandEventArgs _cifArgs;
        private IResourceInstance _resourceInstance;
        /// <summary>
        /// This is used only in FindPrinter, for the find-printer error string; all other text
        /// comes from _resourceInstance.
        /// </summary>
        private IResourceInstance _ooberesourceInstance;
        /// <summary>
        /// This may be null, since every logging call goes through ?. and logging is optional.
        /// </summary>
        private ILogHelper _logger;

        /// <summary>
        /// FirstTimeInit sets all four flags to true, and no method in this class changes them
        /// afterwards.
        /// </summary>
        private bool _dot1Visibility;
        private bool _dot2Visibility;
        private bool _dot3Visibility;
        private bool _dot4Visibility;

        /// <summary>
        /// FirstTimeInit points all four of these at the one grey dot stream, so they share a
        /// single Stream instance.
        /// </summary>
        private Stream _dot1SourceStream;
        private Stream _dot2SourceStream;
        private Stream _dot3SourceStream;
        private Stream _dot4SourceStream;

        /// <summary>
        /// These are loaded once in FirstTimeInit from embedded manifest resources.
        /// GetManifestResourceStream returns null when no resource has the given name.
        /// </summary>
        private Stream _greyDotBitmapImageStream;
        private Stream _greenCheckBitmapImageStream;
        private Stream _greyErrorBitmapImageStream;
        private bool _isConnectionInProgess;
        private bool _isConnectionSuccess;
        private string _clientNetworkSsid;
        private string _computerConnectionHeader;
        private string _computerConnectionSubHeader;

        /// <summary>
        /// This is true while a Wi-Fi connect or printer lookup is being awaited, and it is set
        /// back to false when that work finishes.
        /// </summary>
        private bool _waitingForData;
        private bool _isConnectionFailed;

        #region Public API

        public Stream Dot1SourceStream
        {
            get => _dot1SourceStream;
            set => SetProperty(ref _dot1SourceStream, value);
        }
        public Stream Dot2SourceStream
        {
            get => _dot2SourceStream;
            set => SetProperty(ref _dot2SourceStream, value);
        }
        public Stream Dot3SourceStream
        {
            get => _dot3SourceStream;
            set => SetProperty(ref _dot3SourceStream, value);
        }
        public Stream Dot4SourceStream
        {
            get => _dot4SourceStream;
            set => SetProperty(ref _dot4SourceStream, value);
        }

        public bool Dot1Visibility
        {
            get => _dot1Visibility;
            set => SetProperty(ref _dot1Visibility, value);
        }

        public bool Dot2Visibility
        {
            get => _dot2Visibility;
            set => SetProperty(ref _dot2Visibility, value);
        }

        public bool Dot3Visibility
        {
            get => _dot3Visibility;
            set => SetProperty(ref _dot3Visibility, value);
        }

        public bool Dot4Visibility
        {
            get => _dot4Visibility; set => SetProperty(ref _dot4Visibility, value);
        }

        public bool IsConnectionInProgess
        {
            get => _isConnectionInProgess;
            set => SetProperty(ref _isConnectionInProgess, value);
        }

        public bool IsConnectionSuccess
        {
            get => _isConnectionSuccess;
            set => SetProperty(ref _isConnectionSuccess, value);
        }

        public bool IsConnectionFailed
        {
            get => _isConnectionFailed;
            set => SetProperty(ref _isConnectionFailed, value);
        }

        public string ClientNetworkSsid
        {
            get => _clientNetworkSsid;
            set => SetProperty(ref _clientNetworkSsid, value);
        }

        public string ComputerConnectionHeader
        {
            get => _computerConnectionHeader;
            set => SetProperty(ref _computerConnectionHeader, value);
        }

        public string ComputerConnectionSubHeader
        {
            get => _computerConnectionSubHeader;
            set => SetProperty(ref _computerConnectionSubHeader, value);
        }

        public bool WaitingForData
        {
            get => _waitingForData;
            set => SetProperty(ref _waitingForData, value);
        }

        /// <summary>
        /// The base receives this page's id and PageId.None. All three connection flags start false
        /// until FirstTimeInit or Initialize sets them.
        /// </summary>
        public CifComputerConnectionsViewModel() : base(PageId.CifComputerConnection, PageId.None)
        {
            IsConnectionInProgess = false;
            IsConnectionSuccess = false;
            IsConnectionFailed = false;
        }

        /// <summary>
        /// This stores its four arguments for later handlers and loads the image streams. It then
        /// puts the page into an in-progress state with all dots grey and visible, and the SSID
        /// cleared.
        /// </summary>
        public void FirstTimeInit(CIFExtCommandEventArgs cifArgs, IResourceInstance resourceInstance, IResourceInstance ooberesourceInstance, ILogHelper logger)
        {
            _cifArgs = cifArgs;
            _resourceInstance = resourceInstance;
            _logger = logger;
            _ooberesourceInstance = ooberesourceInstance;
            var assembly = GetType().GetTypeInfo().Assembly;
            // Manifest resource names take the form namespace.folder.file, so each asset must be
            // embedded under exactly these names.
            _greyDotBitmapImageStream = assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.grey_dot.png");
            _greenCheckBitmapImageStream = assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.green_check.png");
            _greyErrorBitmapImageStream = assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.grey_error.png");

            ClientNetworkSsid = "";
            IsConnectionInProgess = true;
            IsConnectionSuccess = false;

            ComputerConnectionHeader = _resourceInstance.GetString("CifComputerConnectNetwork/Text");
            ComputerConnectionSubHeader = _resourceInstance.GetString("CifConnectStayOnScreen/Text");

            Dot1SourceStream = _greyDotBitmapImageStream;
            Dot2SourceStream = _greyDotBitmapImageStream;
            Dot3SourceStream = _greyDotBitmapImageStream;
            Dot4SourceStream = _greyDotBitmapImageStream;

            Dot1Visibility = true;
            Dot2Visibility = true;
            Dot3Visibility = true;
            Dot4Visibility = true;
        }

        /// <summary>
        /// This sends the flow home through the helper and changes no state on this view model.
        /// </summary>
        public async Task ExitButtonHandler()
        {
            _logger?.LogEnter();
            _cifArgs.CifHelper.GoHome();
            _logger?.LogExit();
        }

        /// <summary>
        /// In the printerTocomputerNetwork flow this goes on to the printer connection page. If no
        /// device is known yet, it first searches by the printer UUID and navigates only when that
        /// search succeeds. Any other flow goes home.
        /// </summary>
        public async Task ContinueButtonHandler()
        {
            _logger?.LogEnter();
            if (_cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.printerTocomputerNetwork)
            {
                if (_cifArgs.CifHelper.CurrentDevice == null)
                {

                    WaitingForData = true;
                    IsConnectionInProgess = true;
                    ComputerConnectionSubHeader = _resourceInstance.GetString("CifFindingPrinter/Text");
                    // Because && short-circuits, CurrentDevice is checked only after FindPrinter
                    // returns true. Both must hold before navigation happens.
                    if (await _cifArgs.CifHelper.FindPrinter(_cifArgs.CifHelper.CifSsidDetials.PrinterUuid) && _cifArgs.CifHelper.CurrentDevice != null)
                    {
                        ComputerConnectionSubHeader = _resourceInstance.GetString("CifConnectNowConnected/Text");
                        IsConnectionInProgess = false;
                        _cifArgs.CifHelper.ShellTitleBar.NavigateTo(PageId.CifPrinterConnection, _cifArgs);
                    }
                    else
                    {
                        ComputerConnectionSubHeader = _resourceInstance.GetString("CifConnectNowConnected/Text");
                    }
                    // These resets run on both branches, including after a navigation has already
                    // been requested.
                    IsConnectionInProgess = false;
                    WaitingForData = false;
                }
                else
                {
                    _cifArgs.CifHelper.ShellTitleBar.NavigateTo(PageId.CifPrinterConnection, _cifArgs);
                }
            }
            else
            {
                _logger?.LogInfo($"Go to main gage as User selected computers ssid change request");
                _cifArgs.CifHelper.GoHome();
            }

            _logger?.LogExit();
        }

        /// <summary>
        /// This runs the Wi-Fi connection for the SSID chosen earlier and branches on the result.
        /// It marks the page as in progress and waiting before the await, so the page shows
        /// activity during the connect.
        /// </summary>
        public async Task Initialize()
        {
            _logger?.LogEnter();
            // Task.Delay(0) returns an already completed task, so execution carries on without
            // yielding.
            await Task.Delay(0);
            IsConnectionInProgess = true;
            IsConnectionSuccess = false;
            IsConnectionFailed = false;
            WaitingForData = true;
            // The password is looked up in WifiPasswordList using the chosen SSID as the key, so
            // the list must already hold an entry for that SSID.
            var connectResult = await _cifArgs.CifHelper.WifiAdapter.ConnectAsync(_cifArgs.CifHelper.ComputerConnectWifiInfo.SSID, _cifArgs.CifHelper.WifiPasswordList[_cifArgs.CifHelper.ComputerConnectWifiInfo.SSID]);
            switch (connectResult)
            {
                case WifiConnectResult.Success:
                    _logger?.LogInfo(() => $"ConnectAsync suceess SSID:{_cifArgs.CifHelper.ComputerConnectWifiInfo.SSID}");
                    // A printer search follows only in the two known flows; any other flow id ends
                    // the page by going home.
                    if (_cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.printerTocomputerNetwork
                        || _cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.computerToPrinterNetwork)
                    {
                        await FindPrinter();
                    }
                    else
                    {
                        _logger?.LogInfo($"Go to main page as theCurrentCloudInvokedFlowId is unexpected ");
                        _cifArgs.CifHelper.GoHome();
                    }
                    break;
                // The incorrect-password flag is set before GoBack so that the helper's state
                // already shows the bad credential when the previous page is reached.
                case WifiConnectResult.Failed_InvalidCredential:
                    _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
                    _cifArgs.CifHelper.SsidTelemetryData.failureContext = "WifiInvalidCredential";
                    _logger?.LogInfo(() => $"ConnectAsync failed: invalid credential, SSID:{_cifArgs.CifHelper.ComputerConnectWifiInfo.SSID}");
                    _cifArgs.CifHelper.ComputerConnectWifiIncorrectPassword = true;
                    _cifArgs.CifHelper.GoBack(_cifArgs);
                    break;
                // Any other result records its enum name in failureContext, in the form "Wifi
                // connection error: <result>", and then goes back.
                default:
                    _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
                    _cifArgs.CifHelper.SsidTelemetryData.failureContext = $"Wifi connection error: {connectResult}";
                    _logger?.LogInfo(() => $"ConnectAsync failed: result:{connectResult}, SSID:{_cifArgs.CifHelper.ComputerConnectWifiInfo.SSID}");
                    _cifArgs.CifHelper.GoBack(_cifArgs);
                    break;
            }

            _logger?.LogExit();
        }

        /// <summary>
        /// This repeats only the printer search and does not reconnect to Wi-Fi. Before searching,
        /// it restores the in-progress flags and the "stay on screen" subheader.
        /// </summary>
        public async Task TryAgainButtonHandler()
        {
            _logger?.LogEnter();
            await Task.Delay(0);
            IsConnectionInProgess = true;
            IsConnectionSuccess = false;
            IsConnectionFailed = false;
            ComputerConnectionSubHeader = _resourceInstance.GetString("CifConnectStayOnScreen/Text");
            WaitingForData = true;
            await FindPrinter();
            _logger?.LogExit();
        }

        /// <summary>
        /// This asks the helper to find the printer by its UUID, then sets the page's success or
        /// failure flags and text from the result. Both outcomes clear WaitingForData and
        /// IsConnectionInProgess.
        /// </summary>
        private async Task FindPrinter()
        {
            _logger?.LogInfo(() => "Finding Printer with SSID:" + _cifArgs.CifHelper.CifSsidDetials.PrinterUuid);
            if (await _cifArgs.CifHelper.FindPrinter(_cifArgs.CifHelper.CifSsidDetials.PrinterUuid))
            {
                _logger?.LogInfo(() => "Found Printer with SSID:" + _cifArgs.CifHelper.CifSsidDetials.PrinterUuid);
                IsConnectionInProgess = false;
                IsConnectionSuccess = true;
                WaitingForData = false;
                ComputerConnectionHeader = _resourceInstance.GetString("CifComputerConnectedToWifi/Text");
                ComputerConnectionSubHeader = _resourceInstance.GetString("CifConnectNowConnected/Text");
                // Success telemetry is written only in the computerToPrinterNetwork flow; in
                // printerTocomputerNetwork a success leaves SsidTelemetryData unchanged.
                if (_cifArgs.CifHelper.CurrentCloudInvokedFlowId == CloudInvokedFlowIds.computerToPrinterNetwork)
                {
                    _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Success";
                    _cifArgs.CifHelper.SsidTelemetryData.failureContext = "";
                    // The ?. operator stores a null ipAddress when the helper has no current
                    // device.
                    _cifArgs.CifHelper.SsidTelemetryData.ipAddress = _cifArgs.CifHelper.CurrentDevice?.IpAddress;
                    _cifArgs.CifHelper.SsidTelemetryData.finalComputerSsid = _cifArgs.CifHelper.ComputerConnectWifiInfo.SSID;
                    _cifArgs.CifHelper.SsidTelemetryData.finalPrinterSsid = _cifArgs.CifHelper.ComputerConnectWifiInfo.SSID;
                }
            }
            else
            {
                _logger?.LogInfo(() => "Unable to found Printer with SSID:" + _cifArgs.CifHelper.CifSsidDetials.PrinterUuid);
                IsConnectionInProgess = false;
                IsConnectionSuccess = false;
                IsConnectionFailed = true;
                WaitingForData = false;
                // The header reads the same as on success because the Wi-Fi connection itself
                // worked. Only the printer lookup failed, and the subheader reports that using the
                // OOBE resource string.
                ComputerConnectionHeader = _resourceInstance.GetString("CifComputerConnectedToWifi/Text");
                ComputerConnectionSubHeader = _ooberesourceInstance.GetString("FindPrinterError/Text");
                // Failure telemetry is recorded here in every flow, unlike success telemetry,
                // which is limited to one flow.
                _cifArgs.CifHelper.SsidTelemetryData.fixResult = "Failed";
                _cifArgs.CifHelper.SsidTelemetryData.failureContext = "Unable to find printer";
            }
        }

        #endregion Public API
    }
}
