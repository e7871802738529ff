/*
 * Backs a page that shows a cloud print queue and a roam queue setup flow. Initialize resolves
 * three URIs, either from the connected service's link list or from fixed defaults. It then loads
 * the error-modal strings and either invokes the caller's setUri callback or raises the
 * no-internet modal. The setup handlers move the installing, installed and error flags through
 * InstallRoamQueue, using the CancellationTokenSource kept in CancelSource. The error handlers
 * retry through the stored callback or navigate home. Every public property writes its field
 * through SetProperty.
 */
using System.Threading.Tasks;
using System.Threading;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.Diagnostics;
using IXVEVO.HpConnected;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Diagnostics.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Auth;
using IXVEVO.ExtensionsVm.Conventions;
using HPResourceInstance.Abstractions;
using System;

namespace IXVEVO.ExtensionsVm.CloudQueue
{
    public class CloudQueueViewModel : BindableBase
    {
        /// <summary>
        /// Cast to ConnectedService in Initialize to fetch the link list.
        /// </summary>
        private IConnectedService _connectedSevice;
        #region private variables
        private string _cloudQueueUri = string.Empty;
        private string _cloudQueueSettingsUri = string.Empty;
        private string _privatePickupUrii = string.Empty;
        private bool _showQueueDashBoard = false;
        private bool _showRoamQueueSetup = false;
        private bool _showRoamQueueGetStarted = false;
        private bool _roamQueueInstalling = false;
        private bool _roamQueueInstalled = false;
        private bool _roamQueueInsatllError = false;
        private bool _showErrorModal = false;
        private bool _showOKBtn = false;
        private bool _showPrivatePickup = false;
        private string _errorTitleText = string.Empty;
        private string _errorBodyText = string.Empty;
        private bool _showRetryBtn = false;
        private bool _showCancelBtn = false;
        private bool _showTryAgainBtn = false;
        private bool _showChangeNetworkBtn = false;
        private string _changeNetworkBtn = string.Empty;
        private string _cancelBtn = string.Empty;
        private string _tryAgainBtn = string.Empty;




        #endregion

        /// <summary>
        /// Always completes with true; it awaits nothing, so it runs synchronously.
        /// </summary>
        public async Task<bool> IsRoamQueInstalled()
        {
            Debug.WriteLine("CloudQueueViewModel IsRoamQueInstalled");
            return true;
        }

        private async Task<bool> InstallRoamQueue(CancellationToken? token)
        {
            await Task.Delay(10);
            Debug.WriteLine("InstallRoamQueue called");

            // A null token makes the ?. chain null, and ?? turns that into true. A cancelled token
            // gives !true, which is false. A live token gives true.
            return (!token?.IsCancellationRequested) ?? true;
        }

        #region public variables
        /// <summary>
        /// Looks up two resource instances once; the JWebViews one supplies the error modal strings
        /// in Initialize.
        /// </summary>
        public CloudQueueViewModel(IShellTitleBar shellTitlebar, IDeviceManager deviceManager, IConnectedService connectedSevice, IHPDiagnostics diagnostics, ILogHelper logger) : base(PageId.PrivatePickup)
        {
            ShellTitleBar = shellTitlebar;
            _deviceManager = deviceManager;
            _connectedSevice = connectedSevice;
            _logger = logger;
            _diagnostics = diagnostics;
            _resouceInstanceCloudQueue = ResourceModule.GetRegisteredInstance(ResourceModuleId.CloudQueue);
            _resouceInstanceJwebView = ResourceModule.GetRegisteredInstance(ResourceModuleId.JWebViews);
        }
        private IExtensionCommand ShareTargetCmd { get; set; }
        private IShellTitleBar ShellTitleBar { get; set; }

        IDeviceManager _deviceManager { get; set; }
        ILogHelper _logger { get; set; }
        IHPDiagnostics _diagnostics { get; set; }

        private IResourceInstance _resouceInstanceJwebView { get; set; }
        private IResourceInstance _resouceInstanceCloudQueue { get; set; }



        public string CloudQueueUri
        {
            get => _cloudQueueUri;
            set => SetProperty(ref _cloudQueueUri, value);
        }
        public string CloudQueueSettingsUri
        {
            get => _cloudQueueSettingsUri;
            set => SetProperty(ref _cloudQueueSettingsUri, value);
        }

        public string PrivatePickupUri
        {
            get => _privatePickupUrii;
            set => SetProperty(ref _privatePickupUrii, value);
        }

        public bool ShowQueueDashBoard
        {
            get => _showQueueDashBoard;
            set => SetProperty(ref _showQueueDashBoard, value);
        }
        public bool ShowRoamQueueSetup
        {
            get => _showRoamQueueSetup;
            set => SetProperty(ref _showRoamQueueSetup, value);
        }
        public bool ShowRoamQueueGetStarted
        {
            get => _showRoamQueueGetStarted;
            set => SetProperty(ref _showRoamQueueGetStarted, value);
        }
        public bool RoamQueueInstalling
        {
            get => _roamQueueInstalling;
            set => SetProperty(ref _roamQueueInstalling, value);
        }
        public bool RoamQueueInstalled
        {
            get => _roamQueueInstalled;
            set => SetProperty(ref _roamQueueInstalled, value);
        }

        public bool RoamQueueInsatllError
        {
            get => _roamQueueInsatllError;
            set => SetProperty(ref _roamQueueInsatllError, value);
        }
        public bool ShowErrorModal
        {
            get => _showErrorModal;
            set => SetProperty(ref _showErrorModal, value);
        }
        public string ErrorTitleText
        {
            get => _errorTitleText;
            set => SetProperty(ref _errorTitleText, value);
        }
        public string ErrorBodyText
        {
            get => _errorBodyText;
            set => SetProperty(ref _errorBodyText, value);
        }
        public string ChangeNetworkBtn
        {
            get => _changeNetworkBtn;
            set => SetProperty(ref _changeNetworkBtn, value);
        }
        public string CancelBtn
        {
            get => _cancelBtn;
            set => SetProperty(ref _cancelBtn, value);
        }
        public string TryAgainBtn
        {
            get => _tryAgainBtn;
            set => SetProperty(ref _tryAgainBtn, value);
        }
        public bool ShowOKBtn
        {
            get => _showOKBtn;
            set => SetProperty(ref _showOKBtn, value);
        }
        public bool ShowPrivatePickup
        {
            get => _showPrivatePickup;
            set => SetProperty(ref _showPrivatePickup, value);
        }
        public bool ShowRetryBtn
        {
            get => _showRetryBtn;
            set => SetProperty(ref _showRetryBtn, value);
        }
        public bool ShowCancelBtn
        {
            get => _showCancelBtn;
            set => SetProperty(ref _showCancelBtn, value);
        }
        public bool ShowTryAgainBtn
        {
            get => _showTryAgainBtn;
            set => SetProperty(ref _showTryAgainBtn, value);
        }
        public bool ShowChangeNetworkBtn
        {
            get => _showChangeNetworkBtn;
            set => SetProperty(ref _showChangeNetworkBtn, value);
        }
        /// <summary>
        /// Replaced on each SetupGetStartedHandler call, so SetupCancelButtonHandler cancels only
        /// the latest attempt.
        /// </summary>
        public CancellationTokenSource CancelSource { get; set; }
        /// <summary>
        /// Stored by Initialize and null until then. Every invoke is null-conditional, so handlers
        /// called earlier load nothing.
        /// </summary>
        private Action _setUri { get; set; }
        #endregion
        #region public functions
        /// <summary>
        /// async void: the caller resumes at the first await, so the URIs, strings and callback are
        /// set afterwards.
        /// </summary>
        public async void Initialize(Action setUri = null)
        {
            var links = await (_connectedSevice as ConnectedService).GetApV2Links(LogonServiceActive.Instance);
            // Fixed defaults apply only when the response or its list is null. A non-null list
            // with no matching rel leaves the URIs as they were, which is empty on a first call.
            if (links != null && links.links != null)
            {
                foreach (var link in links.links)
                {
                    // manage_printers feeds both the settings and the queue URI, and job_queue
                    // feeds the private pickup URI. If a rel repeats, the last link wins.
                    if (link.rel == "manage_printers")
                    {
                        _cloudQueueSettingsUri = link.href;
                        _cloudQueueUri = link.href;
                    }
                    else if (link.rel == "job_queue")
                    {
                        PrivatePickupUri = link.href;
                    }
                }
            }
            else
            {
                _cloudQueueSettingsUri =
                    CommonConventionsPerServer.Singleton.HP_SMART_PRINTONTHEGO_PRINTERS_URL;
                _cloudQueueUri =
                    CommonConventionsPerServer.Singleton.HP_SMART_PRINTONTHEGO_PRINTERS_URL;
                PrivatePickupUri = CommonConventionsPerServer.Singleton.HP_SMART_PRINTONTHEGO_JOBQUEUE_URL;
            }

            ErrorTitleText = _resouceInstanceJwebView.GetString("InternetErrorTitle");
            ErrorBodyText = _resouceInstanceJwebView.GetString("InternetDisconnectedWithRetryMsg");
            ChangeNetworkBtn = _resouceInstanceJwebView.GetString("ChangeNetworkBtn/Content");
            CancelBtn = _resouceInstanceJwebView.GetString("CancelBtn/Content");
            TryAgainBtn = _resouceInstanceJwebView.GetString("TryAgainBtn/Content");
            _setUri = setUri;

            // Comparing with == true makes a null DeviceManager or DeviceDiscoveryService count as
            // offline, so the error branch runs.
            if (_deviceManager?.DeviceDiscoveryService?.ConnectionHelper.IsInternetAvailable() == true)
            {
                ShowQueueDashBoard = true;
                _setUri?.Invoke();
            }
            else
            {
                // The dashboard shows in both branches; offline, it sits under the error modal. No
                // URI is loaded until TryAgainHandler finds a connection.
                ShowQueueDashBoard = true;
                ShowErrorModal = true;
                ShowTryAgainBtn = true;
                ShowCancelBtn = true;
                ShowChangeNetworkBtn = true;

            }
        }

        /// <summary>
        /// RoamQueueInstalling is true only while awaiting the install. Afterwards either
        /// RoamQueueInstalled or RoamQueueInsatllError is set to true, and neither is cleared here.
        /// </summary>
        public async Task SetupGetStartedHandler()
        {
            RoamQueueInstalling = true;
            // A fresh source per attempt keeps a retry from starting with an already cancelled
            // token.
            CancelSource = new CancellationTokenSource();
            var result = await InstallRoamQueue(CancelSource?.Token);

            RoamQueueInstalling = false;
            if (result)
            {
                RoamQueueInstalled = true;
            }
            else
            {
                RoamQueueInsatllError = true;

            }

        }
        /// <summary>
        /// Clearing RoamQueueInstalled lets a later setup start from the not-installed state.
        /// </summary>
        public void SetupOKButtonHandler()
        {
            ShowRoamQueueSetup = false;
            RoamQueueInstalled = false;
            //call webview to load in disconnected context
            _setUri?.Invoke();
        }

        /// <summary>
        /// The error flag is cleared first because SetupGetStartedHandler only ever sets the flags
        /// to true.
        /// </summary>
        public async Task SetupTryAgainButtonHandler()
        {
            RoamQueueInsatllError = false;
            await SetupGetStartedHandler();
        }
        /// <summary>
        /// Cancelling matters only while an install is in its 10 ms wait. That install then returns
        /// false and sets RoamQueueInsatllError after navigation home has been requested.
        /// </summary>
        public void SetupCancelButtonHandler()
        {
            CancelSource?.Cancel();
            ShellTitleBar?.GoHome();
        }
        public void SetupDoneButtonHandler()
        {
            RoamQueueInsatllError = false;
            ShellTitleBar?.GoHome();
        }

        public void CancelHandler()
        {
            ShellTitleBar?.GoHome();
        }
        /// <summary>
        /// Without a connection nothing changes and the modal stays up. With one, the modal and its
        /// buttons are hidden and the URI is loaded.
        /// </summary>
        public void TryAgainHandler()
        {
            if (_deviceManager?.DeviceDiscoveryService?.ConnectionHelper.IsInternetAvailable() == true)
            {
                ShowErrorModal = false;
                ShowTryAgainBtn = false;
                ShowCancelBtn = false;
                ShowChangeNetworkBtn = false;
                _setUri?.Invoke();
            }

        }
        #endregion
    }

}
