/*
 * Drives the screen where the user picks scan, camera or import as the source for a capture.
 * InitDevice is given the selected device. It resets state and works out scan and camera
 * availability. It then checks the connection or builds a discovered device, fills in the error
 * text, and raises change notifications for the fields it wrote directly. LaunchScanView,
 * LaunchCamera and LaunchImport record the chosen flow in _currentFlow. On the first visit each
 * shows a one-time tip and saves a visited flag through app settings under a semaphore; on later
 * visits it goes to LaunchUI, which navigates to the page for that flow. OkCommand also calls
 * LaunchUI, so _currentFlow must already be set when a tip's OK is pressed.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Chimera.Discovery.DataModel;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using System.Threading;
using HPResourceInstance.Abstractions;
using DiscoveredDevice = Chimera.Discovery.DataModel.DiscoveredDevice;


namespace IXVEVO.ExtensionsVm.ScanCapture.ViewModels
{
    public class ChooseSourceViewModel : BindableBase
    {
        private readonly IAppSettings _appSettings;
        private readonly IHPSystemUtilities _systemUtils;
        
        private readonly IHPFileSystem _fileSystem;
        private readonly IShellTitleBar _shellTitleBar;
        private readonly ILogHelper _logger;
        private readonly IResourceInstance _resourceInstance;
        private readonly string _versionString;

        private DiscoveredDevice _device;

        /// <summary>
        /// Count 1 of 1 lets only one first-launch flag save run at a time; PerformLockedTask takes
        /// and releases it around each save.
        /// </summary>
        private readonly SemaphoreSlim _firstLaunchSettingLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Only versionString, appSettings and systemUtils are required; the title bar, file system
        /// and logger default to null.
        /// </summary>
        public ChooseSourceViewModel(string versionString ,
            IAppSettings appSettings, 
            IHPSystemUtilities systemUtils, 
            IShellTitleBar shellTitleBar = null,
            IHPFileSystem fileSystem = null,
            ILogHelper logger = null)
        {
            _appSettings = appSettings;
            _versionString = versionString;
            _logger = logger;
            _systemUtils = systemUtils;
            _shellTitleBar = shellTitleBar;
            _fileSystem = fileSystem;
            // Every error and tip text in this class is looked up by key from this resource
            // instance.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SaCommon);
        }

        /// <summary>
        /// CurrentFlow enum to cycle between scan, camera, and import
        /// </summary>
        private CurrentFlowEnum _currentFlow;
        public CurrentFlowEnum CurrentFlow => _currentFlow;


        /// <summary>
        /// SetDeviceOfflineMessage reads this to choose between the generic offline text and the
        /// remote-printer text. InitDevice sets it from the device on its non-null paths, and
        /// nothing here resets it, so the null-device path reads whatever value it already holds.
        /// </summary>
        bool _isRemotePrinter;
        /// <summary>
        /// Whether or not the scan flow is available, if the device supports scan and is connected
        /// over network
        /// </summary>
        private bool _scanAvailable;
        public bool ScanAvailable
        {
            get => _scanAvailable;
            set => SetProperty(ref _scanAvailable, value);
        }

        private bool _cameraAvailable;
        public bool CameraAvailable
        {
            get => _cameraAvailable;
            set => SetProperty(ref _cameraAvailable, value);
        }

        private bool _cameraFound;
        public bool CameraFound
        {
            get => _cameraFound;
            set => SetProperty(ref _cameraFound, value);
        }

        private bool _deviceFound;
        public bool DeviceFound
        {
            get => _deviceFound;
            set => SetProperty(ref _deviceFound, value);
        }

        /// <summary>
        /// Computed, with no backing field. For example, ScanAvailable false gives true even when
        /// ShowScanError is false.
        /// </summary>
        public bool ShowErrorGrid
        {
            get { return ShowScanError || !ScanAvailable; }
        }

        /// <summary>
        /// Whether the scan flow is available, and the printer is offline/unavailable.
        /// </summary>
        private bool _showNotConnected;
        public bool ShowNotConnected
        {
            get => _showNotConnected;
            set => SetProperty(ref _showNotConnected, value);
        }

        private bool _showScanError;
        public bool ShowScanError
        {
            get { return _showScanError; }
            set { SetProperty(ref _showScanError, value); }
        }

        private bool _showScanningUnavailable;
        public bool ShowScanningUnavailableError
        {
            get { return _showScanningUnavailable; }
            set { SetProperty(ref _showScanningUnavailable, value); }
        }

        private bool _showScannerOfflineError;
        public bool ShowScannerOfflineError
        {
            get
            {
                return _showScannerOfflineError;
            }
            set
            {
                SetProperty(ref _showScannerOfflineError, value);
            }
        }

        private bool _isGetMoreHelpButtonNotReq;
        public bool IsGetMoreHelpButtonNotReq
        {
            get => _isGetMoreHelpButtonNotReq;
            set => SetProperty(ref _isGetMoreHelpButtonNotReq, value);
        }

        private bool _showReturnHomeBtn;
        public bool ShowReturnHomeBtn
        {
            get => _showReturnHomeBtn;
            set => SetProperty(ref _showReturnHomeBtn, value);

        }

        private string _errorMsgHeader;
        public string ErrorMsgHeader
        {
            get => _errorMsgHeader;
            set => SetProperty(ref _errorMsgHeader, value);
        }

        private string _errorMsgHeaderBody;
        public string ErrorMsgHeaderBody
        {
            get => _errorMsgHeaderBody;
            set => SetProperty(ref _errorMsgHeaderBody, value);
        }

        private string _errorMsgFooterBody;
        public string ErrorMsgFooterBody
        {
            get => _errorMsgFooterBody;
            set => SetProperty(ref _errorMsgFooterBody, value);
        }

        private string _errorMsgButtonHomeOk;
        public string ErrorMsgButtonHomeOk
        {
            get => _errorMsgButtonHomeOk;
            set => SetProperty(ref _errorMsgButtonHomeOk, value);

        }

        private string _errorMsgButtonGetMoreHelp;
        public string ErrorMsgButtonGetMoreHelp
        {
            get => _errorMsgButtonGetMoreHelp;
            set => SetProperty(ref _errorMsgButtonGetMoreHelp, value);

        }

        private bool _showPageLiftFirstLaunch;
        public bool ShowPageLiftFirstLaunch
        {
            get { return _showPageLiftFirstLaunch; }
            set { SetProperty(ref _showPageLiftFirstLaunch, value); }
        }

        private string _pageLiftFirstLaunchText;
        public string PageLiftFirstLaunchText
        {
            get { return _pageLiftFirstLaunchText; }
            set { SetProperty(ref _pageLiftFirstLaunchText, value); }
        }

        private bool _showCameraFirstLaunch;
        public bool ShowCameraFirstLaunch
        {
            get { return _showCameraFirstLaunch; }
            set { SetProperty(ref _showCameraFirstLaunch, value); }
        }

        private string _CameraFirstLaunchText;
        public string CameraFirstLaunchText
        {
            get { return _CameraFirstLaunchText; }
            set { SetProperty(ref _CameraFirstLaunchText, value); }
        }

        /// <summary>
        /// Set by LaunchScanAsync for the scan tip; LaunchUI clears only the camera and import
        /// tips, not this one.
        /// </summary>
        private bool _showscanFirstLaunch;
        public bool ShowScanFirstLaunch
        {
            get => _showscanFirstLaunch;
            set => SetProperty(ref _showscanFirstLaunch, value);
        }

        /// <summary>
        /// Passed unchanged into ScanCaptureNavParms by LaunchUI.
        /// </summary>
        private int? _activeViewIndex;
        public int? ActiveViewIndex
        {
            get => _activeViewIndex;
            set => SetProperty(ref _activeViewIndex, value);
        }

        /// <summary>
        /// Each command is created on its first read and cached, so later reads return the same
        /// instance.
        /// </summary>
        private BindableCommand _deviceErrorOkCommand;
        public BindableCommand DeviceErrorOkCommand
            => _deviceErrorOkCommand ?? (_deviceErrorOkCommand = new BindableCommand(() =>
            {
                ShowNotConnected = false;
            }));

        private BindableCommand _cancelCommand;
        public BindableCommand CancelCommand
            => _cancelCommand ?? (_cancelCommand = new BindableCommand(() =>
            {
                // Hides only the import tip; the camera and scan tips are left as they are.
                ShowPageLiftFirstLaunch = false;
            }));

        private BindableCommand _okCommand;
        /// <summary>
        /// Opens the page for whatever flow is in _currentFlow at the moment OK is pressed, without
        /// checking first-launch flags again.
        /// </summary>
        public BindableCommand OkCommand
            => _okCommand ?? (_okCommand = new BindableCommand(LaunchUI));

        /// <summary>
        /// Function that is called when the device is set in the scan capture modal
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public async Task InitDevice(DeviceDataContract device, IConnectionHelper helper)
        {
            // Backing fields are reset without notifications; the batch of RaisePropertyChanged
            // calls at the end publishes the final state.
            _showNotConnected = false;
            _showPageLiftFirstLaunch = false;
            _showCameraFirstLaunch = false;
            _scanAvailable = false;
            _deviceFound = false;
            _cameraAvailable = false;
            _cameraFound = false;
            _showScanError = false;

            // This call only ever turns ScanAvailable on. It also sets CameraAvailable and
            // CameraFound through their properties, so those notifications fire here as well as at
            // the end.
            await CheckFeatureAvailability(device);

            // With no device, the not-connected error is shown, yet _scanAvailable is set to true,
            // which keeps ShowErrorGrid false unless ShowScanError is set.
            if (device == null)
            {
                _logger?.LogInfo(LogLevel.Trace, "InitDevice(), device = null.");

                _showNotConnected = true;
                SetDeviceOfflineMessage();
                _scanAvailable = true;
                
            }
            else if(device != null && ScanAvailable && (!device.IsOnline || device.IsRemotePrinter) )
            {
                // Reached when scan is supported but the device is offline or is a remote printer.
                // Example: an offline USB printer with WIA scan gets VerifyUsbConnection; if that
                // returns false, the offline message is shown. DeviceFound stays false on this
                // path.
                _logger?.LogInfo(LogLevel.Trace, () => $"ScanAvailable={ScanAvailable}, device.IsOnline={device.IsOnline}");
                // Must be set before SetDeviceOfflineMessage runs below, because that method picks
                // its text from this field.
                _isRemotePrinter = device.IsRemotePrinter;

                // Network-connected devices are probed over the network; all others are probed
                // over USB.
                if (device.IsNetworkConnected)
                {
                    var connected = await helper.VerifyNetworkConnection(device, false);

                    if (!connected)
                    {
                        _showNotConnected = true;
                        SetDeviceOfflineMessage();
                    }
                }
                else
                {
                    var connected = await helper.VerifyUsbConnection(device);

                    if (!connected)
                    {
                        _showNotConnected = true;
                        SetDeviceOfflineMessage();
                    }
                }

            }
            else 
            {
                // Here the device is non-null, and either scan is unavailable or the device is
                // online and not a remote printer.
                if(device != null)
                {
                    _isRemotePrinter = device.IsRemotePrinter;
                }

                if (ScanAvailable)
                {
                    if(device.IsOnline && device.IsRemotePrinter)
                    {
                        _showNotConnected = true;
                        SetRemotePrinterScanError();
                    }
                    else
                    {
                        // Example: an online, local network printer with capture-app support gets
                        // a discovered device. If CreateDevice returns non-null, DeviceFound is
                        // true and ShowNotConnected is false, so LaunchScan can navigate.
                        _device = await DiscoveredDevice.CreateDevice(device);
                        _deviceFound = _device != null && device.IsOnline;
                        _showNotConnected = !_deviceFound;
                    }
                }
                else
                {
                    // The device may still be created here, so DeviceFound can end up true while
                    // ScanAvailable is false.
                    if(device != null && device.IsOnline && device.IsScanSupported)
                    {
                        _device = await DiscoveredDevice.CreateDevice(device);
                        _deviceFound = _device != null && device.IsOnline;
                    }
                    
                    SetSacnNotAvailableErrorMessage();
                    _showNotConnected = true;
                    _scanAvailable = false;
                }
            }

            // Publishes every flag and message field that was written directly above.
            RaisePropertyChanged(() => ShowNotConnected);
            RaisePropertyChanged(() => ScanAvailable);
            RaisePropertyChanged(() => DeviceFound);
            RaisePropertyChanged(() => CameraAvailable);
            RaisePropertyChanged(() => CameraFound);
            RaiseErrorMessageProperties();
        }

        /// <summary>
        /// Must follow any of the three message setters, since they write backing fields without
        /// notifying the view.
        /// </summary>
        private void RaiseErrorMessageProperties()
        {
            RaisePropertyChanged(() => ErrorMsgHeader);
            RaisePropertyChanged(() => ErrorMsgHeaderBody);
            RaisePropertyChanged(() => ErrorMsgFooterBody);
            RaisePropertyChanged(() => ErrorMsgButtonHomeOk);
            RaisePropertyChanged(() => ErrorMsgButtonGetMoreHelp);
            RaisePropertyChanged(() => ShowReturnHomeBtn);
            RaisePropertyChanged(() => IsGetMoreHelpButtonNotReq);
        }

        /// <summary>
        /// Writes backing fields only, so callers must follow it with RaiseErrorMessageProperties
        /// for the view to update; InitDevice does this at its end. Both branches re-enable shell
        /// navigation.
        /// </summary>
        public void SetDeviceOfflineMessage()
        { 
            if(!_isRemotePrinter)
            {
                _errorMsgHeader = _resourceInstance.GetString("NoScan/Text");
                _errorMsgHeaderBody = _resourceInstance.GetString("SelectReturnHome/Text");
                _errorMsgButtonHomeOk = _resourceInstance.GetString("ReturnHomeButton/Text");
                _errorMsgButtonGetMoreHelp = _resourceInstance.GetString("GetMoreHelpButton/Text");
                _errorMsgFooterBody = _resourceInstance.GetString("UseImportAndCamera/Text");
                _showReturnHomeBtn=true;
                _isGetMoreHelpButtonNotReq=true;
            }
            else
            {
                SetRemotePrinterScanError();
            }
            _shellTitleBar?.DisableNavigation(false);
        }

        /// <summary>
        /// Uses the scanner-offline text and sets both button flags to true, as the generic offline
        /// branch does.
        /// </summary>
        private void SetRemotePrinterScanError()
        {
            _errorMsgHeader = _resourceInstance.GetString("NoScanMessageTitle/Text");
            _errorMsgHeaderBody = _resourceInstance.GetString("ScannerOfflineMessage/Text");
            _errorMsgButtonGetMoreHelp = _resourceInstance.GetString("GetMoreHelpButton/Text");
            _errorMsgButtonHomeOk = _resourceInstance.GetString("ReturnHomeButton/Text");
            _showReturnHomeBtn = true;
            _isGetMoreHelpButtonNotReq = true;
            _errorMsgFooterBody = _resourceInstance.GetString("UseImportAndCamera/Text");
            _shellTitleBar?.DisableNavigation(false);
        }

        /// <summary>
        /// Sets both button flags to false and leaves the button texts as they were before.
        /// </summary>
        private void SetSacnNotAvailableErrorMessage()
        {
            _showReturnHomeBtn = false;
            _isGetMoreHelpButtonNotReq = false;
            _errorMsgHeader = _resourceInstance.GetString("NoScanMessageTitle/Text");
            _errorMsgHeaderBody = _resourceInstance.GetString("NoScanMessageDesc/Text");
            _errorMsgFooterBody = _resourceInstance.GetString("NoScanMessageTip/Text");
            _shellTitleBar?.DisableNavigation(false);
        }

        /// <summary>
        /// Set the current flow to scanning, and call LaunchUI.
        /// Called from the Scan option being clicked
        /// </summary>
        public void LaunchScan()
        {
            // Set before the DeviceFound check, so _currentFlow holds the scan choice whichever
            // branch runs.
            _currentFlow = CurrentFlowEnum.Scan;

            if(DeviceFound)
            {
                LaunchUI();
            }
            else
            {
                
                _logger?.LogInfo(LogLevel.Trace,"LaunchScan() DeviceFound was false.");
                // This setter notifies at once; the message fields only reach the view through the
                // explicit raise below.
                ShowNotConnected = true;
                SetSacnNotAvailableErrorMessage();
                RaiseErrorMessageProperties();
            }
        }

        /// <summary>
        /// Called when the scan modal is clicked, used for consistency and to
        /// limit code in xamls
        /// </summary>
        public void LaunchScanView()
        {
            // The task is started and not awaited, so this method returns before the first-launch
            // flag has been read.
            LaunchScanAsync().ConfigureAwait(false);
        }

        private async Task LaunchScanAsync()
        {
            // On the first visit only the tip is shown and the flag is saved; the scan page opens
            // later through OkCommand. This method sets _currentFlow to scan first, so the tip's OK
            // opens the scan flow.
            _currentFlow = CurrentFlowEnum.Scan;
            if (!await GetFirstScanLaunchComplete())
            {
                CameraFirstLaunchText = _resourceInstance.GetString("CameraFirstLaunchText/Text");
                ShowScanFirstLaunch = true;
                // The flag is saved as soon as the tip is shown, not when OK is pressed, so
                // dismissing the tip any other way still counts as the first visit.
                await SetFirstScanLaunchComplete();
            }
            else
            {
                // Later visits go through LaunchScan, which checks DeviceFound before navigating.
                LaunchScan();
            }
        }

        /// <summary>
        /// Set the current flow to camera capture, and call launchUI
        /// Show the modal if it hasn't been shown yet
        /// </summary>
        public void LaunchCamera()
        {
            LaunchCameraAsync().ConfigureAwait(false);
        }

        
        private async Task LaunchCameraAsync()
        {
            // Reset the error state because if the user has clicked on the camera 
            // to fix errors we dont want to show the error grid
            if (ShowScanError)
            {
                ShowScanError = false;
                _shellTitleBar.DisableNavigation(false);
            }
            _currentFlow = CurrentFlowEnum.Camera;
            // Same once-only pattern as scan: the first tap shows the camera tip and stores the
            // flag, and the tip's OK then opens the camera page through OkCommand.
            if (!await GetFirstCameraLaunchComplete())
            {
                CameraFirstLaunchText = _resourceInstance.GetString("CameraFirstLaunchText/Text");
                ShowCameraFirstLaunch = true;
                await SetFirstCameraLaunchComplete();
            }
            else
            {
                LaunchUI();
            }
        }

        /// <summary>
        /// Set the current flow to import, and call launchui,
        /// After showing the import modal
        /// </summary>
        public void LaunchImport()
        {
            LaunchImportAsync().ConfigureAwait(false);
        }

        private async Task LaunchImportAsync()
        {
            // Reset the error state because if the user has clicked on the import
            // to fix errors we dont want to show the error grid
            if (ShowScanError)
            {
                ShowScanError = false;
                _shellTitleBar.DisableNavigation(false);
            }
            _currentFlow = CurrentFlowEnum.Import;
            // First tap shows the import tip and stores the flag; OkCommand opens the import page,
            // while CancelCommand just hides the tip.
            if (!await GetFirstImportLaunchComplete())
            {
                PageLiftFirstLaunchText = _resourceInstance.GetString("ImportFirstLaunch/Text");
                ShowPageLiftFirstLaunch = true;
                await SetFirstImportLaunchComplete();
            }
            else
            {
                LaunchUI();
            }   
        }

        /// <summary>
        /// Launch the UI based off of the current flow, and 
        /// navigate to new full screen UI
        /// </summary>
        private void LaunchUI()
        {
            // Clearing both tips here is what makes OkCommand also dismiss the camera or import
            // tip.
            ShowPageLiftFirstLaunch = false;
            ShowCameraFirstLaunch = false;
            var navParms = new ScanCaptureNavParms(_currentFlow)
            {
                ActiveViewIndex = ActiveViewIndex,
            };

            // A flow value matching none of the three branches leads to no navigation. Only camera
            // and import send a screen-displayed UI event before navigating.
            if (_currentFlow == CurrentFlowEnum.Scan)
            {
                _shellTitleBar?.NavigateTo(PageId.ScanStart, navParms);
            }
            else if (_currentFlow == CurrentFlowEnum.Camera)
            {
                DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed, "Camera", "Scan-v01", "/");
                _shellTitleBar?.NavigateTo(PageId.CameraCapture, navParms);
            }
            else if (_currentFlow == CurrentFlowEnum.Import)
            {
                DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed, "Import", "Scan-v01", "/");
                _shellTitleBar?.NavigateTo(PageId.DocExtract, navParms);
            }

        }

        /// <summary>
        /// Determine what scan and camera capture method to use, based off of
        /// what is supported by the printer.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public async Task CheckFeatureAvailability(DeviceDataContract device)
        {
            if (device != null)
            {
                // Scan counts as available for a network device with capture-app support, or for a
                // USB device with WIA scan support. Neither check ever sets it back to false, so
                // InitDevice clears _scanAvailable before calling this.
                if ((device.IsNetworkConnected && device.IsCaptureAppSupported) ||
                   (device.IsUsbConnected && device.IsWiaScanSupported))
                {
                    ScanAvailable = true;
                }
            }

            if(device != null)
            {
                if((device.IsRemotePrinter && device.IsNetworkConnected && device.IsCaptureAppSupported) || 
                  (device.IsUsbConnected && device.IsWiaScanSupported))
                {
                    ScanAvailable = true;
                }
            }

            await CheckIfCameraAvailable();
        }

        /// <summary>
        /// Determine if the camera hardware is available, based off of
        /// the hardware, do not use the connected printer camera state
        /// </summary>
        /// <returns></returns>
        public async Task CheckIfCameraAvailable()
        {
            // CameraAvailable comes from IsCameraAvailable and CameraFound from IsCameraEnabled,
            // awaited one after the other.
            CameraAvailable = await _systemUtils.IsCameraAvailable();
            CameraFound = await _systemUtils.IsCameraEnabled();
        }

        #region AppSettings

        /// <summary>
        /// Each first-launch flag is a visited-page key in app settings; each Get reads its key and
        /// the matching Set stores it.
        /// </summary>
        public async Task<bool> GetFirstCameraLaunchComplete()
        {
            return await _appSettings.HasVisitedPage("FirstDocCaptureCameraLaunchComplete");
        }

        public async Task<bool> GetFirstImportLaunchComplete()
        {
            return await _appSettings.HasVisitedPage("FirstDocCaptureImportLaunchComplete");
        }

        public async Task<bool> GetFirstScanLaunchComplete()
        {
            return await _appSettings.HasVisitedPage("FirstScanLaunchComplete");
        }

        public async Task<bool> SetFirstCameraLaunchComplete()
        {
            // The save runs under the semaphore; an exception there comes back as false, which is
            // logged here as an error.
            var complete = await PerformLockedTask(async () => await _appSettings.SetPageVisited("FirstDocCaptureCameraLaunchComplete"));

            if (!complete)
            {
                _logger?.LogError("Failed to save doc capture camera first launch complete setting.");
            }

            return complete;
        }

        public async Task<bool> SetFirstImportLaunchComplete()
        {
            var complete = await PerformLockedTask(async () => await _appSettings.SetPageVisited("FirstDocCaptureImportLaunchComplete"));

            if (!complete)
            {
                _logger?.LogError("Failed to save doc capture camera first launch complete setting.");
            }

            return complete;
        }

        public async Task<bool> SetFirstScanLaunchComplete()
        {
            var complete = await PerformLockedTask(async () => await _appSettings.SetPageVisited("FirstScanLaunchComplete"));

            if (!complete)
            {
                _logger?.LogError("Failed to save scan first launch complete setting.");
            }

            return complete;
        }

        /// <summary>
        /// Serializes the flag saves through _firstLaunchSettingLock. An exception from the task is
        /// logged and turned into false instead of propagating, and the finally block releases the
        /// semaphore in every outcome.
        /// </summary>
        private async Task<bool> PerformLockedTask(Func<Task<bool>> task)
        {
            try
            {
                await _firstLaunchSettingLock.WaitAsync();

                return await task();
            }
            catch (Exception e)
            {
                _logger?.LogException(nameof(ChooseSourceViewModel), e);
                return false;
            }
            finally
            {
                _firstLaunchSettingLock.Release();
            }
        }

        #endregion
    }
}
