/*
 * Prepares and drives an embedded web page for an activity view, and answers callbacks from that
 * page. Init checks that a logon service and a connected service exist. If the internet is
 * reachable, it fetches an access token and builds a navigation URI tagged with a fresh nonce. If
 * not, it fills and shows an error modal. JsParamScript turns the token, nonce, language and an
 * optional job id into a script for the page's setData function. HandleCallbackUrl parses action
 * queries from the page, and some actions re-navigate with a new nonce. Init must run first so the
 * token, nonce and language fields are set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using HPResourceInstance.Abstractions;
using System.Collections.Generic;
using System.Diagnostics;
using IXVEVO.Jarvis.Auth;
using System.Net.Http;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.SmartTasks;
using IXVEVO.Jarvis.Storage;
using Newtonsoft.Json;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.SmartTasksAC
{
    public class SmartTasksACViewModel : BindableBase
    {
        /// <summary>
        /// Throws for a null deviceManager, systemInfo or systemUtils, but stores fileSystem and
        /// logHelper as given. logHelper goes into the static Logger, so the most recently
        /// constructed instance sets it for all instances.
        /// </summary>
        public SmartTasksACViewModel ( IDeviceManager deviceManager,
                                     IHPFileSystem fileSystem,
                                     ISystemInfo systemInfo,
                                     IHPSystemUtilities systemUtils,
                                     ILogHelper logHelper)
            : base ( PageId.SmartTasksActivityCenter )
        {
            if ( deviceManager == null )
            {
                throw new ArgumentNullException ( "deviceManager" );
            }
            _deviceManager = deviceManager;

            if ( systemInfo == null )
            {
                throw new ArgumentNullException ( "systemInfo" );
            }

            _systemInfo = systemInfo;

            if ( systemUtils == null )
            {
                throw new ArgumentNullException ( "systemUtils" );
            }

            _systemUtils = systemUtils;

            _fileSystem = fileSystem;
            Logger = logHelper;
        }

        /// <summary>
        /// Returns false when there is no active logon service, no connected service, or the token
        /// fetch fails. It returns true otherwise, including the offline path that only shows the
        /// error modal. Only a string launch argument is kept, and any non-null argument is logged.
        /// </summary>
        public async Task<bool> Init ( ICommonUiHelper commonUiHelper, IResourceInstance resourceInstance, object optionalLaunchArg = null )
        {
            if ( LogonServiceActive.Instance == null )
            {
                return false;
            }

            // Must come before the token fetch, which reads _logonService.CurrentTenancy to get
            // the org id.
            LogonService = LogonServiceActive.Instance;

            if ( _deviceManager == null || _deviceManager.ConnectedService == null )
            {
                return false;
            }
            if ( Logger != null ) Logger.LogEnter ();

            _connectedService = _deviceManager.ConnectedService;
            _resourceInstance = resourceInstance;
            _commonUiHelper = commonUiHelper;

            string optionalArg= string.Empty;

            if ( optionalLaunchArg != null)
            {
                if ( optionalLaunchArg is bool )
                {
                    bool startNewScan = (bool)optionalLaunchArg;
                }
                else if ( optionalLaunchArg is string) 
                { 
                    optionalArg = (string)optionalLaunchArg; 
                }
                if ( Logger != null) Logger.LogInfo ( message: () => "SmartTasksACViewModel.Init optionalLaunchArg: " + optionalLaunchArg.ToString () );
            }
            else
            {
                if ( Logger != null ) Logger.LogInfo ( "SmartTasksACViewModel.Init optionalLaunchArg: null" );
            }

            if ( _deviceManager.DeviceDiscoveryService.ConnectionHelper.IsInternetAvailable () )
            {
                ShowErrorModal = false;
                WaitingForData = true;
                var gotToken = false;
                if ( LogonServiceActive.Instance != null )
                {
                    // Passes an empty lifetime-requirement list, and passes a null org id when
                    // there is no current tenancy.
                    gotToken = await LogonServiceActive.Instance.FetchToken ( new List<TokenLifetimeRequirement> (), false, _logonService.CurrentTenancy?.OrgId );
                }

                if ( gotToken )
                {
                    _token = LogonServiceActive.Instance?.AccessCode;
                    // The "N" format gives 32 hex digits with no hyphens, so the nonce can be
                    // appended to the query as is.
                    _nonce = Guid.NewGuid ().ToString ( "N" );
                    _langId = GetLangId ();

                    NavigateUri = new Uri ( CommonConventionsPerServer.Singleton.JSS_BASE_URL + "?nonce=" + _nonce );

                }
                else
                {
                    if ( Logger != null ) Logger.LogExit ( "return false" );
                    return false;
                }

                // Looked up only once. StVm stays null if Navigation is null or the page is not a
                // SmartTasksMainViewModel, and then the ReAuthorize callbacks do nothing.
                if ( StVm == null )
                    StVm = Navigation?.GetViewModel ( PageId.SmartTasks ) as SmartTasksMainViewModel;

            }
            else
            {
                // Falls back to the resource ids themselves when no string is found.
                ErrorBodyText = GetLocalizedString ( "InternetDisconnectedNoRetryMsg" );
                ErrorTitleText = GetLocalizedString ( "InternetDisconnected_Title" );
                ShowErrorModal = true;
            }
            if ( Logger != null ) Logger.LogExit ( "return true" );
            return true;
        }

        /// <summary>
        /// Returns resourceId unchanged when there is no resource instance or GetString yields
        /// null.
        /// </summary>
        private string GetLocalizedString ( string resourceId )
        {
            return _resourceInstance?.GetString ( resourceId ) ?? resourceId;
        }

        #region properties

        /// <summary>
        /// Static and shared by every instance, so each use checks it for null.
        /// </summary>
        public static ILogHelper Logger { get; set; }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty ( ref _waitingForData, value ); }
        }

        public bool ShowWebView
        {
            get { return _showWebView; }
            set { SetProperty ( ref _showWebView, value ); }
        }

        public bool ShowErrorModal
        {
            get { return _showErrorModal; }
            set { SetProperty ( ref _showErrorModal, value ); }
        }

        public string WindowTitleText
        {
            get { return _windowTitleText; }
            set { SetProperty ( ref _windowTitleText, value ); }
        }
        public string ErrorTitleText
        {
            get { return _errorTitleText; }
            set { SetProperty ( ref _errorTitleText, value ); }
        }
        public string ErrorBodyText
        {
            get { return _errorBodyText; }
            set { SetProperty ( ref _errorBodyText, value ); }
        }

        public Uri NavigateUri
        {
            get
            {
                return _navigateString;
            }

            set
            {
                // The message is built lazily, only when debug logging runs.
                if ( Logger != null ) Logger.LogInfo ( LogLevel.Debug, () => string.Format ( "setting NavigateUri:{0}", value ) );
                SetProperty ( ref _navigateString, value );
            }
        }

        public ILogonService LogonService
        {
            get { return _logonService; }
            private set { _logonService = value; }
        }

        public SmartTasksMainViewModel StVm { get; private set; } = null;

        /// <summary>
        /// Rebuilt on every read, so a value given to the setter is replaced at the next get.
        /// </summary>
        public string JsParamScript
        {
            get
            {
                // action is "alljobs" when _jobId is null and "resumejob" otherwise. An
                // empty-string _jobId still counts as resume.
                var param = new
                {
                    token = this._token,
                    nonce = this._nonce,
                    lang_id = this._langId,
                    action = (_jobId == null) ? "alljobs" : "resumejob",
                    job_id = this._jobId,
                    redirect_url= _redirectURL,
                    jarvis_cloud_url = CommonConventionsPerServer.Singleton.JEES_BASE_URL
                };
                // reset jobId so if we get repagenated, we go back to all jobs
                _jobId = null;

                _jsParamScript = string.Empty;
                var paramScript = JsonConvert.SerializeObject( param );
                if (!string.IsNullOrEmpty(paramScript))
                {
                    // Makes the JSON fit inside a single-quoted JavaScript literal. Backslashes
                    // are doubled first, so the backslash added before each quote is not doubled
                    // again. For example, JSON {"a":"x\"y"} becomes {"a":"x\\"y"}, which the
                    // literal decodes back to the original JSON.
                    paramScript = paramScript.Replace ( "\\", "\\\\" ).Replace ( "'", "\\'" );
                    var setDataFunc = "if (typeof setData == 'function')\n{ setData ('" + paramScript + "'); }";
                    _jsParamScript = setDataFunc;
                }
                return _jsParamScript;
            }
            set { SetProperty ( ref _jsParamScript, value ); }
        }



        #endregion

        /// <summary>
        /// Runs on the UI thread and gives NavigateUri a new nonce, so the URI differs from the
        /// previous one.
        /// </summary>
        public async void RefreshUri ()
        {
            await AsyncUiContext.Default.ExecuteOnUiThread ( () =>
             {
                 _nonce = Guid.NewGuid ().ToString ( "N" );
                 NavigateUri = new Uri ( CommonConventionsPerServer.Singleton.JSS_BASE_URL + "?nonce=" + _nonce );

             } ).ConfigureAwait ( false );
        }

        /// <summary>
        /// Handles the query from the e-print console. The application can use
        /// this hook to take control over the operation.
        /// 
        /// Return true if platform need to take any actions
        /// </summary>
        /// <param name="uri">The callback URL</param>
        public bool HandleCallbackUrl ( Uri uri )
        {
            if ( Logger != null ) Logger.LogEnter ();
            bool returnValue = false;
            // Splitting on ?, = and & yields alternating names and values. For example,
            // "?action=ReAuthorizeCR&repo=abc&jobid=42" gives [action, ReAuthorizeCR, repo, abc,
            // jobid, 42]. Because empty entries are removed, an empty value such as "repo=&" drops
            // out and shifts the pairs after it. The action must be the first pair.
            string[] parameters = uri.Query.Split ( new char[] { '?', '=', '&' }, StringSplitOptions.RemoveEmptyEntries );

            if ( parameters.Length > 1 && parameters [ 0 ] == "action" )
            {
                string action = parameters [ 1 ];
                switch ( action )
                {
                    // This is the only action that makes the method return true.
                    case "CloseWV":
                        returnValue = true;
                        break;

                    case "ReAuthorize":
                        //_connectedService doesn't provide a synchronous ReAuthorize
                        if ( StVm != null )
                        {
                            // Scheduled and not awaited, so the method returns false before the
                            // relogin and re-navigation finish.
                            AsyncUiContext.Default.ExecuteOnUiThread ( async () =>
                            {
                                if ( Logger != null ) Logger.LogInfo ( LogLevel.Debug, "reauth" );
                                await StVm.ReloginUser ();
                                if ( Logger != null ) Logger.LogInfo ( LogLevel.Debug, "reauth refreshed user cred -- is this needed" );
                                _nonce = Guid.NewGuid ().ToString ( "N" );
                                NavigateUri = new Uri ( CommonConventionsPerServer.Singleton.JSS_BASE_URL + "?nonce=" + _nonce );

                            } ).ConfigureAwait ( false );
                        }
                        break;

                    case "ReAuthorizeCR":
                        var repo = string.Empty;
                        var jobId = string.Empty;

                        // Reads name/value pairs after the action. The bound i + 1 < Length skips
                        // a trailing name with no value. Unknown names are ignored, and a later
                        // duplicate overwrites an earlier one.
                        for ( int i = 2; i + 1 < parameters.Length; i += 2 )
                        {
                            if ( parameters [ i ] == "repo" )
                            {
                                repo = parameters [ i + 1 ];
                            }
                            else if ( parameters [ i ] == "jobid" )
                            {
                                jobId = parameters [ i + 1 ];
                            }
                        }
                        if ( StVm != null )
                        {
                            AsyncUiContext.Default.ExecuteOnUiThread ( async () =>
                            {
                                await StVm.ConnectRepositoryDestinationAsync ( repo );

                                // Set only after the repository connect completes. The next
                                // JsParamScript read sends "resumejob" with this id, then clears
                                // it. If no jobid was sent, this is an empty string, not null.
                                _jobId = jobId;
                                _nonce = Guid.NewGuid ().ToString ( "N" );
                                NavigateUri = new Uri ( CommonConventionsPerServer.Singleton.JSS_BASE_URL + "?nonce=" + _nonce );

                            } ).ConfigureAwait ( false );

                        }

                        break;
                    default:
                        break;
                }
            }
            if ( Logger != null ) Logger.LogExit ();
            return returnValue;
        }

        /// <summary>
        /// Upper-cases the region before matching, and compares the language as returned. Examples:
        /// region GB gives "en-BR" for any language. US with "en" gives "en-US". TW with "zh" gives
        /// "zh-Hant". TW with "fr" falls through to the list and gives "fr". An unlisted language
        /// such as "xx" gives "en".
        /// </summary>
        private string GetLangId ()
        {

            // Reads from a newly created SystemInfo, not the injected _systemInfo.
            var sysInfo = new SystemInfo ();
            var language = sysInfo.GetCurrentLanguage ();
            var country = sysInfo.GetCurrentRegion ().ToUpper ();
            switch ( country )
            {
                case "GB":
                    return "en-BR";
                case "US":
                case "BR":
                    return language + "-" + country;
                case "TW":
                case "HK":
                case "MO":
                    if ( language == "zh" )
                        return "zh-Hant";
                    break;
                case "CN":
                case "SG":
                    if ( language == "zh" )
                        return "zh-Hans";
                    break;
            }
            if ( !SupportedLangCodes.Contains ( language ) )
                return "en";
            return language;
        }

        #region Private members

        /// <summary>
        /// Matched by exact, case-sensitive comparison in GetLangId.
        /// </summary>
        static string[] SupportedLangCodes = new string[]
        { 
          "ar", "pt", "bg", "ca", "zh", "hr", "cs", "da", "nl", "en", "fi", "fr",
         "de", "el", "he", "hu", "id", "it", "ja", "ko", "nb", "pl", "ro", "ru",
         "sk", "sl", "es", "sv", "tr", "th", "et", "lv", "lt"
        };

        /// <summary>
        /// Sent to the page as redirect_url in JsParamScript.
        /// </summary>
        const string _redirectURL = "hpsmart://callback";

        readonly IDeviceManager _deviceManager;

        readonly IHPFileSystem _fileSystem;

        IResourceInstance _resourceInstance;
        ICommonUiHelper _commonUiHelper;
        ISystemInfo _systemInfo;
        IHPSystemUtilities _systemUtils;
        IConnectedService _connectedService;

        bool _waitingForData = false;

        bool _showWebView = false;
        bool _showErrorModal = false;

        string _windowTitleText = string.Empty;
        string _errorTitleText = string.Empty;
        string _errorBodyText = string.Empty;

        private Uri _navigateString;

        ILogonService _logonService;

        /// <summary>
        /// Filled by Init after a successful token fetch, and read by JsParamScript.
        /// </summary>
        string _token;
        /// <summary>
        /// Replaced by Init, RefreshUri and the ReAuthorize callbacks each time the URI is rebuilt.
        /// </summary>
        string _nonce;
        string _langId;
        /// <summary>
        /// Set only by the ReAuthorizeCR callback, and cleared by each JsParamScript read.
        /// </summary>
        string _jobId;

        string _jsParamScript;

        #endregion
    }
}
