using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.ExtensionsVm.JWebVms
{
    /// <summary>
    /// Base of the view models of the pages that a JWeb view shows: Init keeps what the page needs
    /// and runs the page's Startup, which sets JWebPageUri; setting it loads the page into the web
    /// view. A page that fails to load, or a Startup that throws, activates an error modal
    /// ("ShowErrorModal" changes) that the view shows and answers through
    /// HandleErrorModalDlgResponse.
    /// </summary>
    public abstract class HpJWebVmBase : BindableBase
    {
        public enum ErrorModalDlg
        {
            None,
            NoClaimID,
            NetworkError,
            NoProductError,
            WebException,
            ExceptionReply,
            ErrorReply
        }

        public enum ErrorModalDlgResponse
        {
            OK,
            Cancel,
            Retry,
            TryAgain
        }

        protected readonly PageId _pageID;
        protected readonly string _titleResourceID;
        protected readonly IDeviceManager _deviceManager;
        protected readonly IAppSettings _appSettings;
        protected readonly IHPSystemUtilities _systemUtilities;
        protected JWebView _jWebView;
        protected IShellTitleBar _shellTitleBar;
        protected IResourceInstance _resourceInstance;
        protected IDeviceVm _deviceVm;
        protected IDeveloperSettings _developerSettings;
        protected IJWebPluginManager _pluginMgr;
        protected ILogonService _logonService;

        private string _jWebPageUri;
        private bool _waitingForData;
        private ErrorModalDlg _activeModalDlg = ErrorModalDlg.None;

        protected HpJWebVmBase(PageId pageId, PageId parentPageId, ILogHelper logHelper, IDeviceManager deviceManager, string titleResourceID,
            IAppSettings appSettings, IHPSystemUtilities sysUtils)
            : base(pageId, parentPageId)
        {
            Logger = logHelper;
            _pageID = pageId;
            _titleResourceID = titleResourceID;
            _deviceManager = deviceManager;
            _appSettings = appSettings;
            _systemUtilities = sysUtils;
        }

        #region Properties

        public ILogHelper Logger { get; }

        /// <summary>
        /// The address of the page; setting it loads the page into the web view.
        /// </summary>
        public string JWebPageUri
        {
            get { return _jWebPageUri; }
            set
            {
                _jWebPageUri = value;
                OnPropertyChanged(nameof(JWebPageUri));
                var webView = _jWebView;
                if (webView != null)
                {
                    AsyncUiContext.Default.ExecuteOnUiThread(() => webView.PageSource = value);
                }
            }
        }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        /// <summary>
        /// An address that a page shows instead of its own, when its caller gives one.
        /// </summary>
        public string ExternalUrl { get; set; }

        public ErrorModalDlg ActiveModalDlg => _activeModalDlg;

        public string ErrorTitleText { get; private set; }

        public string ErrorBodyText { get; private set; }

        /// <summary>
        /// The printer of the page: the device view model's, else the selected one.
        /// </summary>
        public DeviceDataContract CurrentDevice => (DeviceDataContract)_deviceVm?.DeviceModel ?? _deviceManager?.SelectedItem;

        #endregion

        #region Init and startup

        /// <summary>
        /// Keeps the web view, the shell, the resources, the device and the plugin manager of the
        /// page, follows the web view's navigation and runs Startup; answers Startup's result.
        /// </summary>
        public virtual async Task<bool> Init(JWebView jWebView, IShellTitleBar shellTitleBar, IResourceInstance resourceInstance, IDeviceVm deviceVm, IDeveloperSettings developerSettings, IJWebPluginManager pluginMgr = null)
        {
            Logger?.LogEnter(() => $"page:{_pageID} webView:{jWebView != null} pluginMgr:{pluginMgr != null}");
            if (_jWebView != null)
            {
                _jWebView.NavigationStarted -= OnHandleWebViewNavigationStarted;
                _jWebView.NavigationCompleted -= OnHandleWebViewNavigationCompleted;
            }
            _jWebView = jWebView;
            _shellTitleBar = shellTitleBar;
            _resourceInstance = resourceInstance;
            _deviceVm = deviceVm;
            _developerSettings = developerSettings;
            _pluginMgr = pluginMgr;
            _logonService = LogonServiceActive.Instance;
            if (_jWebView != null)
            {
                _jWebView.NavigationStarted += OnHandleWebViewNavigationStarted;
                _jWebView.NavigationCompleted += OnHandleWebViewNavigationCompleted;
            }
            bool result = await RunStartup();
            Logger?.LogExit(() => $"page:{_pageID} startup:{result}");
            return result;
        }

        /// <summary>
        /// Finds the page's address and sets JWebPageUri.
        /// </summary>
        protected abstract Task<bool> Startup();

        private async Task<bool> RunStartup()
        {
            try
            {
                return await Startup();
            }
            catch (Exception ex)
            {
                Logger?.LogException($"Startup of {_pageID}", ex);
                WaitingForData = false;
                ActivateModalDlg(ErrorModalDlg.ExceptionReply);
                return false;
            }
        }

        #endregion

        #region Navigation

        protected virtual void OnHandleWebViewNavigationStarted(IJWebView sender, JWebViewNavigationStartedEventArgs e)
        {
            Logger?.LogInfo(LogLevel.Debug, () => "Navigating Uri:" + e?.Uri);
        }

        /// <summary>
        /// A page that did not load shows the error modal: ErrorReply when the server answered
        /// with an error status, WebException when no answer came.
        /// </summary>
        protected virtual void OnHandleWebViewNavigationCompleted(IJWebView sender, JWebViewNavigationCompletedEventArgs e)
        {
            if (e == null || e.IsSuccess)
            {
                return;
            }
            Logger?.LogError($"Navigation to {e.Uri} failed: {(int)e.ErrorStatus}");
            ActivateModalDlg((int)e.ErrorStatus != 0 ? ErrorModalDlg.ErrorReply : ErrorModalDlg.WebException);
        }

        #endregion

        #region Error modal

        /// <summary>
        /// Shows (or, with None, clears) an error modal: the view follows "ShowErrorModal".
        /// </summary>
        protected void ActivateModalDlg(ErrorModalDlg dlg)
        {
            var previous = _activeModalDlg;
            _activeModalDlg = dlg;
            var resources = ResourceModule.GetRegisteredInstance(ResourceModuleId.JWebViews);
            ErrorTitleText = dlg == ErrorModalDlg.None ? null : resources?.GetString("InternetErrorTitle");
            ErrorBodyText = dlg == ErrorModalDlg.None ? null : resources?.GetString("InternetDisconnectedWithRetryMsg");
            if (previous != dlg)
            {
                OnPropertyChanged(nameof(ActiveModalDlg));
                OnPropertyChanged("ShowErrorModal");
            }
        }

        /// <summary>
        /// Retry and TryAgain run Startup again, Cancel leaves the page, OK closes the modal.
        /// </summary>
        public async Task HandleErrorModalDlgResponse(ErrorModalDlgResponse response)
        {
            Logger?.LogInfo(() => $"{_activeModalDlg}: {response}");
            ActivateModalDlg(ErrorModalDlg.None);
            switch (response)
            {
                case ErrorModalDlgResponse.Retry:
                case ErrorModalDlgResponse.TryAgain:
                    await RunStartup();
                    break;
                case ErrorModalDlgResponse.Cancel:
                    _shellTitleBar?.GoBack();
                    break;
            }
        }

        #endregion

        #region Helpers for the pages

        /// <summary>
        /// Signs the user in, with the sign-in screen when needed.
        /// </summary>
        protected async Task<bool> Login()
        {
            var logonService = _logonService ?? LogonServiceActive.Instance;
            if (logonService == null)
            {
                return false;
            }
            return await logonService.FetchToken(new List<TokenLifetimeRequirement>(), true, logonService.CurrentTenancy?.OrgId);
        }

        protected async Task Logout()
        {
            var logonService = _logonService ?? LogonServiceActive.Instance;
            if (logonService != null)
            {
                await logonService.Logout();
            }
        }

        /// <summary>
        /// The cloud id of the user's claim of the page's printer; null when the printer is not
        /// claimed.
        /// </summary>
        protected string GetCurrentPrinterClaimID()
        {
            return _deviceVm?.RemotePrinter?.Ownership?.Id;
        }

        /// <summary>
        /// The printer's security page of the claim.
        /// </summary>
        protected string ComposeURL(string claimID)
        {
            string baseUrl = GetAppropriateStack(CommonConventionsPerServer.Singleton.SECURITY_SETTINGS_URL,
                "https://dev.printportal.example/gateway/account-details/security-settings",
                "https://local.printportal.example:8443/gateway/account-details/security-settings");
            return baseUrl.TrimEnd('/') + "/" + Uri.EscapeDataString(claimID);
        }

        /// <summary>
        /// The address for the server stack of the developer settings: the production one, the
        /// one of the test stacks, or the one of a developer's own stack.
        /// </summary>
        protected string GetAppropriateStack(string production, string development, string local)
        {
            switch (_developerSettings?.StackSetting ?? stackTypes.Production)
            {
                case stackTypes.StagingCQA:
                    return development;
                case stackTypes.Development:
                    return local;
                default:
                    return production;
            }
        }

        /// <summary>
        /// The id that the app was deployed with, which the pages get as their app instance id.
        /// </summary>
        protected Task<string> GetAlpacaAppDeployedUuid()
        {
            return TrackerSingleton.GetAppDeployedUuid();
        }

        protected string GetLocalizedString(string resourceId)
        {
            return string.IsNullOrEmpty(resourceId) ? null : _resourceInstance?.GetString(resourceId);
        }

        #endregion
    }
}
