/*
 * Talks to the OWS web service through one shared IHttpProvider. It loads and caches the service
 * config, creates an install or user session, resolves the session URL, and long-polls that
 * session for batches of actions. It reports each action's result with a PUT to the action's own
 * result URL, and can also patch the session or download a first-print document. A usual run is
 * GetOWSConfig or InitializeLogonService, then CreateOwsSession, GetSessionUrl, repeated
 * GetSetupCommands and one SetActionCompletion per action. GetSetupCommands waits on
 * _getCommandsLock, which only GetSessionUrl and CreateUserSession create, so one of them must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Threading;
using System.Net.NetworkInformation;
using System.Collections;
using System.Runtime.InteropServices;
using TelteTor;
using System.IO;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.DataCollection;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Logger;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.OwsCommunication.Abstractions;

namespace IXVEVO.OwsCommunication
{
  public class OwsCommunications : IOwsCommunication
  {
    #region delegates

    /// <summary>
    /// Parameterless handler type for OnUserOnboardingCompleted, raised through
    /// InvokeUserOnboardingCompleteEvent.
    /// </summary>
    public delegate void UserOnboardingCompletedEventHandler();

    #endregion

    #region fields

    /// <summary>
    /// Static, so all instances share one count of consecutive poll failures in GetSetupCommands. A
    /// successful status resets it to 0, and once it has reached 3 each further failure returns
    /// CreateStopCommand instead of null.
    /// </summary>
    static int _number404 = 0;
    /// <summary>
    /// Static with one slot, so completion reports from every instance go one at a time: both
    /// internal SetActionCompletion overloads wait on it before building their PUT and release it
    /// in finally.
    /// </summary>
    static SemaphoreSlim _setCompletionLock = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Compared with responseMessage.LastError?.HResult in GetSetupCommands; a match for either
    /// constant counts toward _number404 the same way as a 404 or 500 status.
    /// </summary>
    private const int NitoTcpHResult = -2147012889;
    private const int NitoContentWireHResult = -2146233088;

    private readonly IHttpProvider _httpProvider;
    private readonly IConnectionHelper _connectionHelper;
    private readonly IHPSystemUtilities _sysUtils;
    private readonly IAppSettings _appSettings;
    private readonly ILogHelper _logger;

    private readonly IDeveloperSettings _developerSettings;

    /// <summary>
    /// Not created by the constructor. GetSessionUrl and CreateUserSession each assign a new
    /// SemaphoreSlim(1, 1), so GetSetupCommands cannot run until one of them has done so, and each
    /// new session starts with a free lock.
    /// </summary>
    private SemaphoreSlim _getCommandsLock;

    /// <summary>
    /// Cached logon service. It is filled from LogonServiceActive.Instance by the
    /// Initialize*SessionData methods or by the two internal initializers, and cleared by
    /// InitializeLogonService when bForce is true.
    /// </summary>
    private ILogonService _logonService;

    /// <summary>
    /// Only the first element is used by either initializer, and a null sequence makes
    /// InitializeLogonService return null. This is the one constructor argument that is not
    /// null-checked.
    /// </summary>
    private readonly IEnumerable<ILogonService> _logonServices;

    /// <summary>
    /// Static, so each new instance overwrites it for all instances; it is a separate value from
    /// _platformOs.
    /// </summary>
    private static HP_Platform Platform;
    /// <summary>
    /// Config cache. GetOWSConfig returns it without a request once it is set, and
    /// InitializeLogonService treats a cached service as ready only when this is also set.
    /// </summary>
    private OwsDefaultSettings _owsDefaultSettings;

    /// <summary>
    /// Guards the one-time InitializeProtocolCapability call: whichever request method runs first
    /// passes its own URI, and every later method skips the call.
    /// </summary>
    private bool _initializedHttp;
    /// <summary>
    /// Starts invalid and only InitializeLogonService fills it. Until then the windows_UWP checks
    /// in the session and browser methods are false, so no text/plain content type is set and no
    /// redirect URL is chosen.
    /// </summary>
    private HP_Platform _platformOs = HP_Platform.invalid;
    /// <summary>
    /// Location header from the last CreateOwsSession call that got an id. GetSessionUrl uses it as
    /// a fallback when its GET fails, and clears it whenever a response arrives.
    /// </summary>
    private string _sessionUrlLocationHeader = string.Empty;
    private readonly IHPFileSystem _hpFileSystem;

    /// <summary>
    /// Starts with an empty handler so InvokeServiceEventReceived can invoke it without a null
    /// check; handlers added later run after it.
    /// </summary>
    public event EventHandler<object> ServiceEventReceived = (a, c) =>
    {

    };
    #endregion



    /// <summary>
    /// Every dependency except logonServices is required, and a null one throws
    /// ArgumentNullException. developerSettings must also be non-null even though its parameter
    /// defaults to null.
    /// </summary>
    public OwsCommunications(IHttpProvider httpProvider, IEnumerable<ILogonService> logonServices, IConnectionHelper connectionHelper,
      IHPSystemUtilities sysUtils, IAppSettings appSettings, IHPFileSystem hpFileSystem, ILogHelper loghelper, IDeveloperSettings developerSettings = null)
    {
      if (httpProvider == null)
      {
        throw new ArgumentNullException(nameof(httpProvider));
      }
      _httpProvider = httpProvider;

      if (connectionHelper == null)
      {
        throw new ArgumentNullException(nameof(connectionHelper));
      }
      _connectionHelper = connectionHelper;

      if (sysUtils == null)
      {
        throw new ArgumentNullException(nameof(sysUtils));
      }
      _sysUtils = sysUtils;

      if (appSettings == null)
      {
        throw new ArgumentNullException(nameof(appSettings));
      }
      _appSettings = appSettings;

      if (hpFileSystem == null)
      {
        throw new ArgumentNullException(nameof(hpFileSystem));
      }
      _hpFileSystem = hpFileSystem;

      if (loghelper == null)
      {
        throw new ArgumentNullException(nameof(loghelper));
      }
      _logger = loghelper;

      if (developerSettings == null)
      {
        throw new ArgumentNullException(nameof(developerSettings));
      }
      _developerSettings = developerSettings;
      _logonServices = logonServices;
      // Reads the platform into the static field at construction; _platformOs is left invalid
      // here.
      Platform = _sysUtils.SystemInfo.GetPlatform();
      _initializedHttp = false;
    }

    #region IOwsCommunication

    public event UserOnboardingCompletedEventHandler OnUserOnboardingCompleted;

    public DeviceDataContract CurrentDevice
    {
      get; set;
    }

    public OwsSessionData SessionData
    {
      get; set;
    }

    public bool IsPhone
    {
      get; set;
    }

    /// <summary>
    /// This property is separate from the injected _connectionHelper field. InitializeSessionData
    /// and InitializeUserSessionData read the property, so while it is null they skip the internet
    /// check and start no logon service.
    /// </summary>
    public IConnectionHelper ConnectionHelper
    {
      get; set;
    }

    /// <summary>
    /// initialized cached logonservice vlaue
    /// </summary>
    public ILogonService LogonService
    {
      get
      {
        return _logonService;
      }
    }

    /// <summary>
    /// Exposes the cached config, which stays null until a fetch returns a non-blank
    /// accountService.
    /// </summary>
    public OwsDefaultSettings OwsDefaultSettings
    {
      get
      {
        return _owsDefaultSettings;
      }
    }

    public long StartTime
    {
      get; set;
    }
    /// <summary>
    /// Set by CreateOwsSession or CreateUserSession when the response has a non-blank
    /// first_print_url; otherwise it keeps its previous value.
    /// </summary>
    public string FirstPrintUrl
    {
      get; set;
    }

    /// <summary>
    /// Set from a non-blank user_url in the CreateOwsSession or CreateUserSession response and
    /// never cleared here.
    /// </summary>
    public string UserUrlForPatch
    {
      get; set;
    }

    /// <summary>
    /// Overwritten by CreateUserSession on each attempt that returns a response.
    /// </summary>
    public string UserSessionUrl
    {
      get; set;
    }
    /// <summary>
    /// Overwritten by every GetSessionUrl call, including with null when that call fails.
    /// </summary>
    public string InstallSessionUrl
    {
      get; set;
    }

    public OwsUserSessionData UserSessionData
    {
      get; set;
    }

    public IXVEVO.Jarvis.ServiceRouting.ServiceInstance NtvYetiServiceInstance
    {
      get; set;
    }
    public IXVEVO.Jarvis.ServiceRouting.ServiceInstance NtvExitOobeInstance
    {
      get; set;
    }
    public IXVEVO.Jarvis.ServiceRouting.ServiceInstance BootstrapController
    {
      get; set;
    }
    /// <summary>
    /// Task queue that GetSetupCommands and both SetActionCompletion overloads update. It must be
    /// assigned before a non-empty batch is polled or a completion is reported.
    /// </summary>
    public IActionCommands SaveActionCommands
    {
      get; set;
    }

    /// <summary>
    /// Returns null for default(T) (null for references, 0 or false for value types) and for
    /// serialized text of two characters or fewer. Null properties are dropped first, so an object
    /// whose properties are all null becomes {} with length 2 and yields null, while {"a":1} is
    /// returned as is.
    /// </summary>
    public string GetJsonString<T>(T data)
    {
      if (EqualityComparer<T>.Default.Equals(data, default(T)))
        return null;

      var s = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
      _logger?.LogInfo(LogLevel.Verbose, () => "GetJsonString json:[" + s + "]");
      if (!string.IsNullOrWhiteSpace(s))
      {
        if (s?.Length > 2)
        {
          return s;
        }
      }
      return null;

    }
    /// <summary>
    /// Replaces SessionData with an empty object, then reuses a logon service already registered
    /// with LogonServiceActive. Otherwise it builds one, fetching config as well, only when
    /// ConnectionHelper is set and reports internet; if neither holds, _logonService keeps its old
    /// value.
    /// </summary>
    public async Task InitializeSessionData()
    {

      SessionData = new OwsSessionData();
      if (LogonServiceActive.Instance != null)
      {
        _logonService = LogonServiceActive.Instance;
      }
      else
      {

        if (ConnectionHelper !=null && ConnectionHelper.IsInternetAvailable(""))
          await InitializeLogonService();
      }
    }

    /// <summary>
    /// Same flow as InitializeSessionData, but it resets UserSessionData and leaves SessionData
    /// untouched.
    /// </summary>
    public async Task InitializeUserSessionData()
    {
      UserSessionData = new OwsUserSessionData();
      if (LogonServiceActive.Instance != null)
      {
        _logonService = LogonServiceActive.Instance;
      }
      else
      {
        if (ConnectionHelper != null && ConnectionHelper.IsInternetAvailable(""))
          await InitializeLogonService();

      }
    }
    /// <summary>
    /// POSTs the install JSON to v9/installs and returns the id the server assigns. Blank input
    /// returns null, and an empty string is returned if no attempt yields an id. A successful
    /// attempt also stores the Location header for GetSessionUrl and sets FirstPrintUrl and
    /// UserUrlForPatch when those keys hold non-blank values.
    /// </summary>
    public async Task<string> CreateOwsSession(String json)
    {
      _logger?.LogEnter();
      if (string.IsNullOrWhiteSpace(json))
      {
        _logger?.LogError("Null or empty session data from CreateSessionData");
        return null;
      }
      string id = String.Empty;
      string firstPrintUrl = String.Empty;
      string userUrl = string.Empty;
      string sessionUrl = string.Empty;
      // Called for its caching side effect: the returned settings are not used here, but
      // GetSetupCommands later reads the cached poll timeout.
      await GetOWSConfig();
      Uri hpcOwsSessionUri = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.OWS_ROOT + "v9/installs");

      OwsCommunications.EncodeAuthClientId(IsPhone);
      if (!this._initializedHttp)
      {
        _httpProvider.InitializeProtocolCapability(hpcOwsSessionUri, true);
        _initializedHttp = true;
      }

      // The provider is shared, so the timeout (300 seconds) and the Accept header are set again
      // here before this request.
      _httpProvider.Timeout = new TimeSpan(0, 0, 300);
      _httpProvider.ExpectContinueHeader = false;
      _httpProvider.ClearAcceptHeader();
      _httpProvider.AddAcceptHeader("*/*");
      using (var content = _httpProvider.CreateContent(json))
      {
        // Only true after InitializeLogonService has set _platformOs.
        if (this._platformOs == HP_Platform.windows_UWP)
        {
          content.ContentTypeHeader = "text/plain; charset=UTF-8";
        }

        var retries = 5;
        var done = false;
        // The decrement comes first, so retries goes 4, 3, 2, 1, 0 and the body runs at most five
        // times; the loop ends early as soon as an id is found.
        while (!done && --retries >= 0)
        {
          try
          {

            using (var responseMessage = await _httpProvider.PostAsync(hpcOwsSessionUri, content))
            {
              // The Location header is captured before the body is read, but it is kept in
              // _sessionUrlLocationHeader only once the body yields an id.
              if (!string.IsNullOrEmpty(responseMessage?.LocationHeader?.AbsoluteUri))
              {
                sessionUrl = responseMessage.LocationHeader.AbsoluteUri;
              }
              var responseJson = await responseMessage.Content.ReadAsStringAsync();
              _logger?.LogInfo(LogLevel.Verbose, () => "StartOwsLoop CreateSessionData returned json Response:[" + responseJson + "]");
              if (!string.IsNullOrWhiteSpace(responseJson))
              {
                var jsonObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseJson);
                if (jsonObject != null)
                {
                  // Dictionary's indexer throws KeyNotFoundException when the body has no id key,
                  // and a body that is not a flat string map fails to deserialize; the catch below
                  // logs either case and the loop tries again.
                  var returnedId = jsonObject["id"];
                  if (returnedId != null)
                  {
                    id = returnedId;
                    done = true;
                    _sessionUrlLocationHeader = sessionUrl;
                    // "first_print_url" and "user_url" may be absent. A missing key leaves the
                    // related field unset.
                    string returnedFirstPrintUrl;
                    jsonObject.TryGetValue("first_print_url", out returnedFirstPrintUrl);
                    if (returnedFirstPrintUrl != null)
                    {
                      firstPrintUrl = returnedFirstPrintUrl;
                      if (!String.IsNullOrWhiteSpace(firstPrintUrl))
                      {
                        FirstPrintUrl = firstPrintUrl;
                      }
                    }
                    string returnedUserUrl;
                    jsonObject.TryGetValue("user_url", out returnedUserUrl);
                    if (returnedUserUrl != null)
                    {
                      userUrl = returnedUserUrl;
                      if (!string.IsNullOrWhiteSpace(userUrl))
                        UserUrlForPatch = userUrl;
                    }
                  }
                }
                // Skips the empty-response handling; if no id was found, done is still false and
                // the next attempt runs.
                continue;
              }
              _logger?.LogError("CreateOwsSession Null or empty response from the server ");
              // An empty body discards the captured Location header, so it cannot be kept by a
              // later attempt that lacks one.
              sessionUrl = string.Empty;
            }
          }
          catch (Exception e)
          {
            _logger?.LogException("CreateOwsSession exception", e);
          }
        }
        _logger?.LogExit();
        return id;
      }
    }


    /// <summary>
    /// GETs v9/installs/{id} and expects a JSON object keyed by that same id, whose value is the
    /// session URL. The result is null on a blank id, a failure or a missing key, and it is also
    /// stored in InstallSessionUrl. A failed status and a found key each create a fresh
    /// _getCommandsLock for GetSetupCommands.
    /// </summary>
    public async Task<string> GetSessionUrl(String id)
    {
      _logger?.LogEnter("GetSessionUrl : " + id);
      string sessionUrl = null;
      if (String.IsNullOrWhiteSpace(id))
        return null;

      try
      {
        var requestUri = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.OWS_ROOT + "v9/installs/" + id);
        OwsCommunications.EncodeAuthClientId(IsPhone);
        if (!this._initializedHttp)
        {
          _httpProvider.InitializeProtocolCapability(requestUri, true);
          _initializedHttp = true;
        }
        _httpProvider.Timeout = new TimeSpan(0, 0, 300);
        _httpProvider.ExpectContinueHeader = false;
        using (var responseMessage = await _httpProvider.GetAsync(requestUri))
        {
          if (responseMessage != null)
          {
            #region TR337GB3-6119
            // On a failed status, the Location header saved by CreateOwsSession becomes the answer
            // and is consumed. EnsureSuccessStatusCode then runs; if it throws, the catch leaves
            // that fallback as the returned URL.
            if (!responseMessage.IsSuccessStatusCode)
            {
              sessionUrl = _sessionUrlLocationHeader;
              _sessionUrlLocationHeader = string.Empty;
              _getCommandsLock = new SemaphoreSlim(1, 1);
            }
            else
            {
              // A good status also clears the saved header, so the fallback can serve at most once
              // after each CreateOwsSession.
              _sessionUrlLocationHeader = string.Empty;
            }
             #endregion
            responseMessage.EnsureSuccessStatusCode();
            if (responseMessage.Content != null)
            {
              var responseJson = await responseMessage.Content.ReadAsStringAsync();
              _logger?.LogInfo(LogLevel.Verbose, () => "CreateSessionData responseJson:[" + responseJson + "]");
              if (!String.IsNullOrWhiteSpace(responseJson))
              {
                var jsonObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseJson);
                if (jsonObject != null)
                {
                  // Throws KeyNotFoundException if the map lacks the id; the catch then leaves the
                  // result null.
                  var returnedUrl = jsonObject[id];
                  if (returnedUrl != null)
                  {
                    sessionUrl = returnedUrl;
                    _getCommandsLock = new SemaphoreSlim(1, 1);
                  }
                }
              }
              else
              {
                this._logger?.LogError("GetSessionUrl Null or empty response from the server ");
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        _logger?.LogException("GetSessionUrl exception", e);
      }

      // Runs after the catch, so a failure also overwrites InstallSessionUrl, with null or with
      // the fallback.
      InstallSessionUrl = sessionUrl;
      _logger?.LogExit();
      return sessionUrl;
    }

    /// <summary>
    /// Long-polls the session's actions/next endpoint, sorts the returned actions with Comparison
    /// and reconciles them with the task queue in SaveActionCommands. It returns null for a blank
    /// URL, a body that deserializes to null, or a failure still under the limit. After repeated
    /// failures it returns the synthetic StopWebFrame batch. Calls wait on _getCommandsLock, which
    /// must already exist.
    /// </summary>
    public async Task<OwsActions> GetSetupCommands(String sessionUrl)
    {
      _logger?.LogEnter();
      if (String.IsNullOrWhiteSpace(sessionUrl))
        return null;

      OwsActions result = null;
      IHttpResponseMessage responseMessage = null;
      await _getCommandsLock.WaitAsync();
      try
      {
        var actionsGetTimeoutDefault = "/actions/next?timeout=180";
        // The query defaults to timeout=180. A non-blank actionsGetTimeoutDefault from the cached
        // config replaces the number verbatim, so it must already be a valid query value.
        if (_owsDefaultSettings != null && !string.IsNullOrWhiteSpace(_owsDefaultSettings.actionsGetTimeoutDefault))
        {
          actionsGetTimeoutDefault = "/actions/next?timeout=" + _owsDefaultSettings.actionsGetTimeoutDefault;
        }

        // sessionUrl is concatenated as is, so it must not end with a slash for the path to come
        // out as a single segment join.
        var requestUri = new Uri(sessionUrl + actionsGetTimeoutDefault);
        OwsCommunications.EncodeAuthClientId(IsPhone);
        if (!this._initializedHttp)
        {
          _httpProvider.InitializeProtocolCapability(requestUri, true);
          _initializedHttp = true;
        }
        // The client timeout here is 200 seconds, unlike the 300 used by the other requests.
        _httpProvider.Timeout = new TimeSpan(0, 0, 200);
        _httpProvider.ExpectContinueHeader = false;
        responseMessage = await _httpProvider.GetAsync(requestUri);
        using (responseMessage)
        {
          if (responseMessage != null)
          {
            responseMessage.EnsureSuccessStatusCode();
            // Any successful status resets the shared count, so the limit in the catch blocks
            // applies only to consecutive failures.
            _number404 = 0;
            if (responseMessage.Content != null)
            {
              var jsonResponse = await responseMessage.Content.ReadAsStringAsync();
              _logger?.LogInfo(LogLevel.Verbose, () => "GetSetupCommands returnedjsonResponse:[" + jsonResponse + "]");
              result = JsonConvert.DeserializeObject<OwsActions>(jsonResponse);
              if (result == null)
              {
                _logger?.LogInfo(LogLevel.Info, "GetSetupCommands returned null actions");
              }
              else if (result.actions.Count == 0)
              {
                _logger?.LogInfo(LogLevel.Info, "GetSetupCommands returned 0 actions");
              }
              else
              {
                // Orders the batch as Comparison defines before the queue is reconciled and the
                // batch is returned.
                result.actions.Sort(Comparison);
                _logger?.LogInfo(LogLevel.Verbose, () => "--- StartOwsLoop Sorted GetSetupCommands " + result.actions.Aggregate(string.Empty, (current, action) => current + action.command.ToString() + ","));

                // Queue entries marked continued by an earlier batch but absent from this one lose
                // that mark. Contains relies on OwsAction's equality to match them.
                var remained = SaveActionCommands.QueueTaskDetails.Where(t => t.nextStatus == TaskContinueEnum.continued && !result.actions.Contains(t.action)).ToList();
                SaveActionCommands.ClearNextStatus(remained);

                foreach (var action in result.actions)
                {
                  // Every action in the new batch is then marked continued.
                  SaveActionCommands.UpdateNextStatus(action, TaskContinueEnum.continued);
                }

                if (SaveActionCommands.QueueTaskDetails?.Count > 0)
                {
                  _logger?.LogInfo(LogLevel.Verbose, () => "--- StartOwsLoop Aggregate GetSetupCommands " + SaveActionCommands.QueueTaskDetails.Aggregate(string.Empty, (current, t) => current + $"{t.action.command} {t.task?.Id} {t.currentStatus}-{t.nextStatus},"));
                }
                else
                {
                  _logger?.LogInfo(LogLevel.Verbose, "no items Aggregate in QueueTaskDetails");
                }

                // Any entry that is neither continued nor stopped after those two passes is marked
                // stopped, so only the current batch remains continued.
                var remaining = SaveActionCommands.QueueTaskDetails.Where(t => t.nextStatus != TaskContinueEnum.continued && t.nextStatus != TaskContinueEnum.stopped).ToList();

                if (remaining?.Count > 0)
                {
                  _logger?.LogInfo(LogLevel.Verbose, () => $"--- StartOwsLoop dequeue actions count:{remaining?.Count} nextStatus to stopped");
                  foreach (var td in remaining)
                  {
                    SaveActionCommands.UpdateNextStatus(td.action, TaskContinueEnum.stopped);
                    _logger?.LogInfo(LogLevel.Verbose, () => $"--- StartOwsLoop update nextStatus to stopped for {td.action.command} {td.task?.Id}");
                  }
                }
                else
                {
                  _logger?.LogInfo(LogLevel.Verbose, "--- StartOwsLoop no dequeued actions");
                }
              }
            }
          }
        }
      }
      catch (COMException ce)
      {
        // COM failures count toward the same limit. Starting from 0, three failures raise the
        // count to 3; the fourth and every later one return CreateStopCommand until a success
        // resets it.
        _logger?.LogException("GetSetupCommands COMexception", ce);
        _logger?.LogInfo(LogLevel.Verbose, () => $"--- StartOwsLoop GetSetupCommands COMexception {ce.HResult}");
        if (_number404 < 3)
        {
          _number404++;
        }
        else
        {
          result = CreateStopCommand();
        }
      }
      catch (Exception e)
      {
        _logger?.LogException("GetSetupCommands exception", e);

        // Other exceptions count only when a response object exists and shows 404, 500 or one of
        // the two HResults. An exception thrown before GetAsync returns leaves responseMessage
        // null and is only logged.
        if (responseMessage != null)
        {
          if (responseMessage.StatusCode == 404 || responseMessage.LastError?.HResult == NitoTcpHResult ||
              responseMessage.LastError?.HResult == NitoContentWireHResult || responseMessage.StatusCode == 500)
          {
            _logger?.LogInfo(LogLevel.Verbose, () => $"--- StartOwsLoop GetSetupCommands responseMessage.StatusCode:404 {_number404}");
            if (_number404 < 3)
            {
              _number404++;
            }
            else
            {
              result = CreateStopCommand();
            }
          }
        }
      }
      finally
      {
        // Releases only while the semaphore has no free slot, so a second release cannot push it
        // past its maximum of 1 and throw SemaphoreFullException.
        if (_getCommandsLock.CurrentCount < 1)
          _getCommandsLock.Release();
      }

      _logger?.LogExit();
      return result;
    }

    /// <summary>
    /// Builds the batch returned after repeated poll failures: a single StopWebFrame action with
    /// the literal resultUrl ServerIssue, and noRemainingActions set to true.
    /// </summary>
    private static OwsActions CreateStopCommand()
    {
      var response = new OwsActions();
      var actions = new List<OwsAction>();
      var owsAction = new OwsAction();
      owsAction.command = OwsSupportedActionsEnum.StopWebFrame;
      owsAction.resultUrl = "ServerIssue";
      response.noRemainingActions = true;
      actions.Add(owsAction);
      response.actions = actions;
      return response;
    }


    /// <summary>
    /// If the ILogonService object has not been intialized this function will intialize it
    /// and send it back to the caller.
    /// Returns the current ILogonService object intialized with OWSDEfaults.
    /// Should be used by clients that needs this object.
    /// </summary>
    /// <param name="noOwsConfig"></param>
    /// <param name="bForce"></param>
    /// <returns></returns>
    public async Task<ILogonService> InitializeLogonService(bool noOwsConfig = false, bool bForce = false)
    {
      if (bForce)
      {
        _logonService = null;
      }
      // With noOwsConfig, any cached service is enough. Otherwise the cached service is returned
      // only once the config is cached too, so a service built without config gets its config on a
      // later normal call.
      if (noOwsConfig && _logonService != null)
      {
        return _logonService;
      }
      if (!noOwsConfig && _logonService != null && _owsDefaultSettings != null)
      {
        return _logonService;
      }
      if (_logonServices == null)
      {
        return null;
      }
      // Filled lazily by the first call that gets this far; the UWP and macOS branches below
      // depend on it.
      if (_platformOs == HP_Platform.invalid)
      {
        _platformOs = _sysUtils.SystemInfo.GetPlatform();
      }

      if (noOwsConfig)
      {
        InternalInitializeLogonServiceWithoutOwsConfig();
      }
      else
      {
        await InternalInitializeLogonService();
      }
      return _logonService;
    }
    /// <summary>
    /// Starts the config fetch on a non-UI thread, builds the logon service on the calling thread
    /// while that runs, then awaits the fetch, so both are done on return. The fetch keeps the
    /// config only if accountService is non-blank; a value other than HPID is logged but still
    /// kept. Kept config also sets the SupportedRegions lists from hpConnectedCountries and
    /// inkSubscriptionCountries.
    /// </summary>
    private async Task InternalInitializeLogonService()
    {
      {
        if (_logonService != null && _owsDefaultSettings != null)
        {
          return;
        }
        var task = AsyncUiContext.Default.ExecuteOnNonUiThread(async () =>
        {
          if (_owsDefaultSettings == null)
          {
            bool noService = false;
            OwsDefaultSettings owsSettings = await GetOWSConfig();
            if (owsSettings != null)
            {
              if (string.IsNullOrWhiteSpace(owsSettings.accountService))
              {
                noService = true;
              }
              else
              {

                if (!string.Equals(owsSettings.accountService, "HPID", StringComparison.OrdinalIgnoreCase))
                {
                  _logger?.LogError(() => $"Account service type {owsSettings.accountService} unsupported");
                }
              }
            }
            else
            {
              noService = true;
            }
            if (!noService)
            {
              _owsDefaultSettings = owsSettings;
              SupportedRegions.SetHpcRegions(_owsDefaultSettings.hpConnectedCountries);
              SupportedRegions.SetIIRegions(_owsDefaultSettings.inkSubscriptionCountries);
            }
          }
        });
        // Only UWP and macOS assign redirectUrl. On UWP the per-server landing-page URL is used,
        // and LogonServiceHpid.StateFormatter is set to build the landing-page state.
        if (_logonService == null)
        {
          var logonService = _logonServices.FirstOrDefault();
          var authService = logonService.AuthService;
          Uri redirectUrl = null;
          if (_platformOs == HP_Platform.windows_UWP)
          {
            redirectUrl =
              new Uri(
                IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton
                  .AUTHZ_BROWSERAUTH_LANDINGPAGE_URL);
            LogonServiceHpid.StateFormatter =
              () =>
                IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.GenerateLandingPageState(null);
          }
          else if (_platformOs == HP_Platform.mac_OSX)
          {
            redirectUrl = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventions.MAC_HPID_WEBAUTH_REDIRECT_URL);
          }

          // The two lookup delegates are handed to the auth service to resolve the client id and
          // secret; both ignore the stack setting they receive.
          authService.Init(redirectUrl.OriginalString, null, null, LookupAuthzClientId, LookupAuthzClientSecret);

          _logger?.LogInfo(LogLevel.Info, () => "InitializeLogonService to HPID");

          _logonService = logonService;
          _logonService.AutoUpdateTenancyEnabled = true;
          _logonService.ClientAppInstanceId = DataCollector.Instance.AlpacaId;
          _logonService.ClientAppVersion = this._sysUtils?.SystemInfo.GetAppVersion(true);

          // Registering makes this service visible through LogonServiceActive.Instance, which the
          // Initialize*SessionData methods check first, including on other instances.
          LogonServiceActive.Register(logonService);
        }
        await task;
      }
    }
    /// <summary>
    /// Same setup with no config request. On UWP it uses HPID_WEBAUTH_REDIRECT_URL instead of the
    /// landing-page URL and leaves StateFormatter as it was. It returns at once if a service is
    /// already cached.
    /// </summary>
    private void InternalInitializeLogonServiceWithoutOwsConfig()
    {
      if (_logonService != null)
      {
        return;
      }
      var logonService = _logonServices.FirstOrDefault();
      var authService = logonService.AuthService;
      Uri redirectUrl = null;
      if (_platformOs == HP_Platform.windows_UWP)
      {
        redirectUrl = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventions.HPID_WEBAUTH_REDIRECT_URL);
      }
      else if (_platformOs == HP_Platform.mac_OSX)
      {
        redirectUrl = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventions.MAC_HPID_WEBAUTH_REDIRECT_URL);
      }

      authService.Init(redirectUrl.OriginalString, null, null, LookupAuthzClientId, LookupAuthzClientSecret);

      _logger?.LogInfo(LogLevel.Info, () => "InitializeLogonService to HPID");

      _logonService = logonService;
      _logonService.AutoUpdateTenancyEnabled = true;
      _logonService.ClientAppInstanceId = DataCollector.Instance.AlpacaId;
      _logonService.ClientAppVersion = this._sysUtils?.SystemInfo.GetAppVersion(true);

      LogonServiceActive.Register(logonService);

    }
    /// <summary>
    /// Returns the per-server client id whatever stackSetting holds.
    /// </summary>
    private string LookupAuthzClientId(stackTypes stackSetting)
    {
      return IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.HPC_CLIENT_ID;
    }
    /// <summary>
    /// Same for the per-server client secret.
    /// </summary>
    private string LookupAuthzClientSecret(stackTypes stackSetting)
    {
      return IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.HPC_CLIENT_SECRET;
    }
    /// <summary>
    /// GETs v9/config, also setting the User-Agent header, and returns the parsed settings. Only
    /// settings with a non-blank accountService are cached; others are still returned, so the next
    /// call requests again. Any exception, including the one raised when the body parses to null,
    /// is logged and yields null.
    /// </summary>
    public async Task<OwsDefaultSettings> GetOWSConfig()
    {
      _logger?.LogEnter();
      if (_owsDefaultSettings != null)
      {
        return _owsDefaultSettings;
      }
      OwsDefaultSettings owsDefaultSettings = null;
      try
      {
        var hpcOwsConfigUri = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.OWS_ROOT + "v9/config");

        OwsCommunications.EncodeAuthClientId(IsPhone);
        if (!this._initializedHttp)
        {
          _httpProvider.InitializeProtocolCapability(hpcOwsConfigUri, true);
          _initializedHttp = true;
        }
        _httpProvider.Timeout = new TimeSpan(0, 0, 300);
        _httpProvider.ExpectContinueHeader = false;
        _httpProvider.UserAgentHeader = await Utilities.GetUserAgent(_sysUtils?.SystemInfo, _logger);
        using (var responseMessage = await _httpProvider.GetAsync(hpcOwsConfigUri))
        {
          if (responseMessage != null)
          {
            responseMessage.EnsureSuccessStatusCode();
            if (responseMessage.Content != null)
            {
              var responseJson = await responseMessage.Content.ReadAsStringAsync();
              _logger?.LogInfo(LogLevel.Verbose, () => "GetOWSConfig responseJson:[" + responseJson + "]");
              if (!string.IsNullOrWhiteSpace(responseJson))
              {
                owsDefaultSettings = JsonConvert.DeserializeObject<OwsDefaultSettings>(responseJson);
                if (!string.IsNullOrWhiteSpace(owsDefaultSettings.accountService))
                {
                  _owsDefaultSettings = owsDefaultSettings;
                }
              }
              else
              {
                this._logger?.LogError("GetOWSConfig owsDefaultSettings or empty response from the server ");
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        _logger?.LogException("GetOWSConfig exception", e);
      }
      _logger?.LogExit();
      return owsDefaultSettings;
    }

    /// <summary>
    /// POSTs the JSON to v9/accountFeatures and returns the parsed OwsAccountCreation. It returns
    /// null on blank input, an empty body or any failure. The content type is set to text/plain
    /// here on every platform.
    /// </summary>
    public async Task<OwsAccountCreation> CheckAccountCreation(string json)
    {
      _logger?.LogEnter(() => "CheckAccountCreation " + json);
      if (string.IsNullOrWhiteSpace(json))
      {
        _logger?.LogError("Null or empty session data from CheckAccountCreation");
        return null;
      }
      string id = String.Empty;
      var hpcOwsSessionUri = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.OWS_ROOT + "v9/accountFeatures");

      OwsCommunications.EncodeAuthClientId(IsPhone);
      if (!this._initializedHttp)
      {
        _httpProvider.InitializeProtocolCapability(hpcOwsSessionUri, true);
        _initializedHttp = true;
      }

      _httpProvider.Timeout = new TimeSpan(0, 0, 300);
      _httpProvider.ExpectContinueHeader = false;
      _httpProvider.ClearAcceptHeader();
      _httpProvider.AddAcceptHeader("*/*");
      OwsAccountCreation owsAccountResponse = null;
      using (var content = _httpProvider.CreateContent(json))
      {
        content.ContentTypeHeader = "text/plain; charset=UTF-8";

        // Starting at 1 with the decrement first gives exactly one attempt; done is never set, so
        // the loop always ends by count.
        var retries = 1;
        var done = false;
        while (!done && --retries >= 0)
        {
          try
          {
            using (var responseMessage = await _httpProvider.PostAsync(hpcOwsSessionUri, content))
            {
              responseMessage.EnsureSuccessStatusCode();
              if (responseMessage.Content != null)
              {
                var responseJson = await responseMessage.Content.ReadAsStringAsync();
                _logger?.LogInfo(LogLevel.Verbose, () => "CheckAccountCreation responseJson:[" + responseJson + "]");
                if (!string.IsNullOrWhiteSpace(responseJson))
                {
                  owsAccountResponse = JsonConvert.DeserializeObject<OwsAccountCreation>(responseJson);
                }
                else
                {
                  this._logger?.LogError("CheckAccountCreation owsDefaultSettings or empty response from the server ");
                }
              }
              else
              {
                this._logger?.LogError("CheckAccountCreation Null or empty response from the server ");
              }
            }
          }
          catch (Exception e)
          {
            this._logger?.LogException("CheckAccountCreation exception", e);
          }
        }
        _logger?.LogExit(() => $"CheckAccountCreation {owsAccountResponse}");
        return owsAccountResponse;
      }
    }

    #region EndOwsSession

    /// <summary>
    /// start the shutdown process
    /// </summary>
    public void EndOwsSession()
    {
      // Only the two session data objects are dropped. The URLs, logon service, config cache and
      // _getCommandsLock all stay as they were.
      SessionData = null;
      UserSessionData = null;
    }
    /// <summary>
    /// Returns an already completed task and does nothing else.
    /// </summary>
    public Task DisplayError()
    {
      return Task.FromResult(0);
    }
    #endregion
    /// <summary>
    /// Routes a completion to the overload that matches the session kind. For user sessions,
    /// owsSession may be an OwsUserSessionData, a boxed int status code or null. For example, 201
    /// becomes a new OwsUserSessionData with nonData.statusCode 201, while a negative number or
    /// null gives a blank one. Any other type fails the unboxing cast, and the method returns
    /// false.
    /// </summary>
    public async Task<bool> SetActionCompletion( OwsAction owsAction, CompletionCodeEnum result, object owsSession = null, bool fromUserSession = false, IXVEVO.Ows.OwsEvent[] events = null)
    {
      if (fromUserSession)
      {
        var session = owsSession as OwsUserSessionData;
        try
        {
          if (session != null)
          {
            return await this.SetActionCompletion(owsAction, result, session, events);
          }
          var statusCode = -1;
          if (owsSession != null)
          {
            // Unboxing accepts only a boxed int; a boxed long or a string throws
            // InvalidCastException, which the catch below turns into false.
            statusCode = (int)owsSession;
          }
          if (statusCode >= 0)
          {
            var sessionData = new OwsUserSessionData();
            sessionData.nonData.statusCode = statusCode;
            return await this.SetActionCompletion(owsAction, result, sessionData, events);
          }
          return await this.SetActionCompletion(owsAction, result, new OwsUserSessionData(), events);
        }
        catch (Exception e)
        {
          this._logger?.LogException("error parsing ", e);
          return false;
        }
      }
      {
        var session = owsSession as OwsSessionData;
        if (session != null)
        {
          return await this.SetActionCompletion(owsAction, result, session, events);
        }
        return await this.SetActionCompletion(owsAction, result, new OwsSessionData(), events);
      }
    }

    /// <summary>
    /// Builds an ActionCompletion whose value depends on the command and the result, serializes it
    /// without nulls and PUTs it to the action's resultUrl. It returns true only when a PUT
    /// succeeded with content, after which the action's queue entry is marked completed. A null
    /// session is replaced by a blank one.
    /// </summary>
    internal async Task<bool> SetActionCompletion(OwsAction owsAction, CompletionCodeEnum result, OwsSessionData owsSession, IXVEVO.Ows.OwsEvent[] events)
    {
      _logger?.LogEnter(() => $"--StartOwsLoop SetActionCompletion {owsAction}");
      var ret = false;
      if (owsSession == null)
      {
        owsSession = new OwsSessionData();
      }

      await OwsCommunications._setCompletionLock.WaitAsync();
      try
      {
        try
        {
          // An invalid resultUrl throws here and lands in the outer catch; the method then returns
          // false once finally has released the lock.
          var resultUri = new Uri(owsAction.resultUrl);

          OwsCommunications.EncodeAuthClientId(IsPhone);
          if (!this._initializedHttp)
          {
            _httpProvider.InitializeProtocolCapability(resultUri, true);
            _initializedHttp = true;
          }

          _httpProvider.Timeout = new TimeSpan(0, 0, 300);
          _httpProvider.ExpectContinueHeader = false;

          var comp = new ActionCompletion { completionCode = result, events = events };
          switch (owsAction.command)
          {
            case OwsSupportedActionsEnum.EnableWebServices:
            case OwsSupportedActionsEnum.RetryableEnableWebServices:
              if (owsSession != null)
              {
                  // On Success, or on already-performed when a claim postcard, CDM claim postcard
                  // or cloud id exists, Gen2/UCDE printers send cdmAvatarRegistration if CDM cloud
                  // services are supported and it is present, and otherwise a non-blank
                  // ePrintConfigDyn. Other printers send a non-blank cloudID. For any other
                  // result, only a Gen2/UCDE avatar registration is sent.
                  if ((result == CompletionCodeEnum.Success) ||
                    (result == CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed &&
                   (!string.IsNullOrWhiteSpace(owsSession.device.claimPostcard) || !string.IsNullOrWhiteSpace(owsSession.nonData.cloudID) ||
                    !string.IsNullOrWhiteSpace(owsSession.device.cdmClaimPostcard))))
                {
                  this._logger?.LogInfo(LogLevel.Verbose, () => $"result:{result} isGen2:{owsSession.nonData.isGen2orUcdePrinter} avatarReg:{owsSession.device.cdmAvatarRegistration}");

                  if (owsSession.nonData.isGen2orUcdePrinter)
                  {
                    if (((owsSession.nonData.isCdmCloudServicesSupported && owsSession.device.cdmAvatarRegistration != null)))
                    {
                      comp.value = owsSession.device.cdmAvatarRegistration;
                      this._logger?.LogInfo(LogLevel.Verbose, () => $"sending cdmAvatarRegistration:{owsSession.device.cdmAvatarRegistration}");
                    }
                    else if (!string.IsNullOrWhiteSpace(owsSession.device.ePrintConfigDyn))
                    {
                      comp.value = owsSession.device.ePrintConfigDyn;
                      this._logger?.LogInfo(LogLevel.Verbose, () => $"sending ePrintDyn:{owsSession.device.ePrintConfigDyn}");
                    }
                  }
                  else
                  {
                    this._logger?.LogInfo(LogLevel.Verbose, () => $"non gen2 sending cloudID:{owsSession.nonData.cloudID}");
                    if (!string.IsNullOrWhiteSpace(owsSession.nonData.cloudID))
                    {
                      comp.value = owsSession.nonData.cloudID;
                    }
                  }
                }
                else if (owsSession.nonData.isGen2orUcdePrinter && owsSession.device.cdmAvatarRegistration!=null)
                {
                  comp.value = owsSession.device.cdmAvatarRegistration;
                  this._logger?.LogInfo(LogLevel.Verbose, () => $"sending err case cdmAvatarRegistration:{owsSession.device.cdmAvatarRegistration}");
                }
              }
              break;
            case OwsSupportedActionsEnum.GetClaimPostcard:
                  // The value is sent only on Success; claimPostcard may still be null, and a null
                  // value is then left out of the JSON.
                  if (owsSession.device != null && result==CompletionCodeEnum.Success)
              {
                comp.value = owsSession.device.claimPostcard;
              }
              break;
            case OwsSupportedActionsEnum.GetOobeStatus:
              if (owsSession.device != null)
              {
                // The status is also sent when the action was already performed, not only on
                // Success.
                if (result == CompletionCodeEnum.Success || result == CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed)
                {
                  comp.value = owsSession.device.oobeStatus;
                }
              }
              break;
            case OwsSupportedActionsEnum.GetInstantInkSuppliesInfo:
                if (owsSession.device != null && result == CompletionCodeEnum.Success)
              {
                // Only non-empty fields are copied, so a null or empty device list is never
                // assigned onto the new SuppliesInfo.
                var suppliesInfo = new SuppliesInfo();
                if (!string.IsNullOrWhiteSpace(owsSession.device.initialInkSubscriptionDeclaration))
                {
                  suppliesInfo.initialInkSubscriptionDeclaration = owsSession.device.initialInkSubscriptionDeclaration;
                }
                if (owsSession.device.isSETUP != null && owsSession.device.isSETUP.Count > 0)
                {
                  suppliesInfo.isSETUP = owsSession.device.isSETUP;
                }
                if (owsSession.device.isTrial != null && owsSession.device.isTrial.Count > 0)
                {
                  suppliesInfo.isTrial = owsSession.device.isTrial;
                }
                if (owsSession.device.supplyLevels != null && owsSession.device.supplyLevels.Count > 0)
                {
                  suppliesInfo.supplyLevels = owsSession.device.supplyLevels;
                }
                if (owsSession.device.supplyStates != null && owsSession.device.supplyStates.Count > 0)
                {
                  suppliesInfo.supplyStates = owsSession.device.supplyStates;
                }
                comp.value = suppliesInfo;
              }
              break;
            case OwsSupportedActionsEnum.GetSupportedLocales:
                if (owsSession.device != null && result == CompletionCodeEnum.Success)
              {
                // Countries come from device data and languages from nonData; empty or null lists
                // are not copied.
                var locales = new SupportedLocalesInfo();
                if (owsSession.device.supportedCountries != null && owsSession.device.supportedCountries.Count > 0)
                {
                  locales.supportedCountries = owsSession.device.supportedCountries;
                }
                if (owsSession.nonData.supportedLanguages != null && owsSession.nonData.supportedLanguages.Count > 0)
                {
                  locales.supportedLanguages = owsSession.nonData.supportedLanguages;
                }
                comp.value = locales;
              }
              break;
            case OwsSupportedActionsEnum.GetProductStatus:
              if (owsSession.device != null)
              {
                if (result == CompletionCodeEnum.Success || result == CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed)
                {
                  comp.value = owsSession.device.productStatus;
                }
              }
              break;
            case OwsSupportedActionsEnum.TriggerFwUpdate:
              // Sent whatever the result code, base64-encoded through Converters.ToBase64String
              // when non-blank.
              if (!String.IsNullOrWhiteSpace(owsSession.nonData.base64Result))
              {
                comp.value = IXVEVO.ExtensionsVm.Conventions.Converters.ToBase64String(owsSession.nonData.base64Result);
              }
              this._logger?.LogInfo(LogLevel.Verbose, () => $"sending base64 result {owsAction.command}:{owsSession.nonData.base64Result}");
              break;
            case OwsSupportedActionsEnum.SignInHp:
            case OwsSupportedActionsEnum.ForceSignInHp:
              // The JSON result is sent whatever the result code, when it is non-blank.
              if (!String.IsNullOrWhiteSpace(owsSession.nonData.jsonResult))
              {
                comp.value = owsSession.nonData.jsonResult;
              }
              this._logger?.LogInfo(LogLevel.Verbose, () => $"sending json result {owsAction.command}:{owsSession.nonData.jsonResult}");
              break;
            case OwsSupportedActionsEnum.GetProductConfigDyn:
              if (owsSession.device != null)
              {
                if (result == CompletionCodeEnum.Success || result == CompletionCodeEnum.CannotBeDoneAgainAlreadyPerformed)
                {
                  comp.value = owsSession.device.productConfigDyn;
                }
              }
              break;

            case OwsSupportedActionsEnum.SetSetupOOBEStage:
            case OwsSupportedActionsEnum.LaunchAuthBrowser:
            case OwsSupportedActionsEnum.StartWebFrame:
            case OwsSupportedActionsEnum.ConfigAutoFWUpdate:
            case OwsSupportedActionsEnum.ConfigDeviceAnalytics:
            case OwsSupportedActionsEnum.SetInkSubscriptionDeclare:
            case OwsSupportedActionsEnum.DiscoverPrinter:
            case OwsSupportedActionsEnum.CalibratePrinter:
            case OwsSupportedActionsEnum.SkipCalibration:
            case OwsSupportedActionsEnum.SetLocale:
            case OwsSupportedActionsEnum.SetOWSSetupCompletedFlag:
            case OwsSupportedActionsEnum.ExitPostFwUpdate:
            case OwsSupportedActionsEnum.SetUserOnboardingCompleted:
            case OwsSupportedActionsEnum.StopWebFrame:
            // The listed commands and any unlisted one send no value, so with
            // NullValueHandling.Ignore the value key is left out of the JSON.
            default:
              comp.value = null;
              break;
          }

          var json = string.Empty;
          //make sure the method exit
          try
          {
            json = JsonConvert.SerializeObject(comp, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
          }
          catch (Exception e)
          {
            // On failure json stays empty, and that empty body is still PUT below.
            this._logger?.LogException(() => $"serializing comp threw exception {comp}", e);
          }
          this._logger?.LogInfo(LogLevel.Info, () => "StartOwsLoop SetActionCompletion json=" + json);

          var retries = 5;
          var done = false;
          // The condition is > 0, not >= 0, so retries goes 4, 3, 2, 1: four PUT attempts, one
          // fewer than the session calls make.
          while (!done && --retries > 0)
          {
            try
            {
              // New content is created for each attempt; the session methods instead reuse one
              // content object across their retries.
              using (var content = _httpProvider.CreateContent(json))
              {
                using (var responseMessage = await _httpProvider.PutAsync(resultUri, content))
                {
                  // An attempt counts as done only when it gets past EnsureSuccessStatusCode and
                  // has non-null Content. A good status with null Content leaves done false, and
                  // the loop retries.
                  responseMessage.EnsureSuccessStatusCode();
                  if (responseMessage.Content != null)
                  {
                    done = true;
                    ret = true;
                    var contentString = string.Empty;
                    try
                    {
                      contentString = await responseMessage.Content.ReadAsStringAsync();
                      this._logger?.LogInfo(LogLevel.Info, () => "SetActionCompletion response.Content=" + contentString);
                    }
                    catch (Exception e)
                    {
                        this._logger?.LogInfo(LogLevel.Info, () => "SetActionCompletion response.Content is not null but could not be converted to string " + e.Message);
                    }
                    // UpdateCurrentStatus runs inside the retry try, so if it throws, that attempt
                    // is treated as failed and the PUT is repeated.
                    var td = this.SaveActionCommands.UpdateCurrentStatus(owsAction, TaskStatusEnum.completed);
                    if (td != null)
                    {
                      this._logger?.LogInfo(LogLevel.Info, () => $"SetActionCompletion  {owsAction.command} {td.currentStatus}-{td.nextStatus}");
                    }
                    else
                    {
                      this._logger?.LogInfo(LogLevel.Info, "td is null");
                    }
                  }
                }
              }
            }
            catch (Exception e)
            {
              done = false;
              ret = false;
              this._logger?.LogException(() => "SetActionCompletion::PutAsync " + owsAction.command, e);
            }
          }
        }
        catch (Exception e)
        {
          this._logger?.LogException(() => "SetActionCompletion " + owsAction.command, e);
        }
      }
      finally
      {
       OwsCommunications._setCompletionLock.Release();
      }
      this._logger?.LogExit(() => "SetActionCompletion " + owsAction.command);
      return ret;
    }

    /// <summary>
    /// User-session variant with the same lock, attempt count and PUT, but only
    /// SetUserOnboardingCompleted and the two sign-in commands carry a value. A serialization error
    /// here falls straight to the outer catch, and no PUT is made.
    /// </summary>
    internal async Task<bool> SetActionCompletion(OwsAction owsAction, CompletionCodeEnum result, OwsUserSessionData owsSession = null, IXVEVO.Ows.OwsEvent[] events = null)
    {
      _logger?.LogEnter(() => $"--StartOwsLoop SetActionCompletion {owsAction}");
      var ret = false;

      await OwsCommunications._setCompletionLock.WaitAsync();
      try
      {
        var resultUri = new Uri(owsAction.resultUrl);

        OwsCommunications.EncodeAuthClientId(IsPhone);
        if (!this._initializedHttp)
        {
          _httpProvider.InitializeProtocolCapability(resultUri, true);
          _initializedHttp = true;
        }

        _httpProvider.Timeout = new TimeSpan(0, 0, 300);
        _httpProvider.ExpectContinueHeader = false;

        var comp = new ActionCompletion { completionCode = result, events = events };
        switch (owsAction.command)
        {
          case OwsSupportedActionsEnum.SetUserOnboardingCompleted:
            if (owsSession != null)
            {
              // This is a lifted comparison: a null nonData makes it false. The status code is
              // sent only when it is present and non-negative and the result is Success; for
              // example, 201 with Success sends value 201.
              if (owsSession.nonData?.statusCode >= 0 && result == CompletionCodeEnum.Success)
              {
                comp.value = owsSession.nonData.statusCode;
              }
            }
            break;
          case OwsSupportedActionsEnum.SignInHp:
          case OwsSupportedActionsEnum.ForceSignInHp:
            if (!String.IsNullOrWhiteSpace(owsSession.nonData.jsonResult))
            {
              comp.value = owsSession.nonData.jsonResult;
            }
            _logger?.LogInfo(LogLevel.Verbose, () => $"sending json result {owsAction.command}:{owsSession.nonData.jsonResult}");
            break;

          case OwsSupportedActionsEnum.GetClaimPostcard:
          case OwsSupportedActionsEnum.GetOobeStatus:
          case OwsSupportedActionsEnum.GetInstantInkSuppliesInfo:
          case OwsSupportedActionsEnum.GetSupportedLocales:
          case OwsSupportedActionsEnum.GetProductStatus:
          case OwsSupportedActionsEnum.GetProductConfigDyn:
          case OwsSupportedActionsEnum.StartWebFrame:
          case OwsSupportedActionsEnum.LaunchWebBrowser:
          case OwsSupportedActionsEnum.SetLocale:
          case OwsSupportedActionsEnum.SetOWSSetupCompletedFlag:
          case OwsSupportedActionsEnum.TriggerFwUpdate:
          case OwsSupportedActionsEnum.ExitPostFwUpdate:
          case OwsSupportedActionsEnum.PerformPostOwsActivities:
          case OwsSupportedActionsEnum.LaunchAuthBrowser:
          case OwsSupportedActionsEnum.StopWebFrame:
            comp.value = null;
            break;
          default:
            comp.value = null;
            break;
        }

        var json = JsonConvert.SerializeObject(comp, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        _logger?.LogInfo(LogLevel.Info, () => "StartOwsLoop SetActionCompletion json=" + json);

        var retries = 5;
        var done = false;
        // Same count as the other overload: four attempts.
        while (!done && --retries > 0)
        {
          try
          {
            using (var content = _httpProvider.CreateContent(json))
            {
              using (var responseMessage = await _httpProvider.PutAsync(resultUri, content))
              {
                responseMessage.EnsureSuccessStatusCode();
                if (responseMessage.Content != null)
                {
                  done = true;
                  ret = true;
                  try
                  {
                    var contentString = await responseMessage.Content.ReadAsStringAsync();
                    _logger?.LogInfo(LogLevel.Info, () => "SetActionCompletion response.Content=" + contentString);
                  }
                  catch (Exception e)
                  {
                    _logger?.LogException(() => "SetActionCompletion response.Content is not null but could not be converted to string ", e);
                  }
                  var td = this.SaveActionCommands.UpdateCurrentStatus(owsAction, TaskStatusEnum.completed);
                  if (td != null)
                  {
                    this._logger?.LogInfo(LogLevel.Info, () => $"SetActionCompletion  {owsAction.command} {td.currentStatus}-{td.nextStatus}");
                  }
                  else
                  {
                    this._logger?.LogInfo(LogLevel.Info, "td is null");
                  }
                }
              }
            }
          }
          catch (Exception e)
          {
            done = false;
            ret = false;
            this._logger?.LogException(() => "SetActionCompletion::PutAsync " + owsAction.command, e);
          }
        }
      }
      catch (Exception e)
      {
        this._logger?.LogException(() => "SetActionCompletion " + owsAction.command, e);
      }
      finally
      {
        OwsCommunications._setCompletionLock.Release();
        // LogExit sits in finally here, so it also runs after the outer catch has handled an
        // error.
        this._logger?.LogExit(() => "SetActionCompletion " + owsAction.command + " ");
      }
      return ret;
    }

    public async Task CancelSession()
    {
      // no op
      await Task.Delay(1);
    }

    #region DownloadOfDocuments
    //-----------------------------
    public async Task StartDownloadOfFirstPrintDoc(string firstPrintUrl)
    {
      // Downloads the first-print document and writes it to HpSmart_print.pdf in local storage,
      // replacing any earlier file. A blank URL, an empty body or any failure is only logged, and
      // nothing is thrown. Unlike the other requests, it neither resets the Accept header nor
      // calls EncodeAuthClientId.
      _logger?.LogEnter(() => $"Thr:{Environment.CurrentManagedThreadId} firstPrintUrl:{firstPrintUrl} ");
      if (!string.IsNullOrWhiteSpace(firstPrintUrl))
      {
        try
        {
          var firstPrintUri = new Uri(firstPrintUrl);
          if (!_initializedHttp)
          {
            _httpProvider.InitializeProtocolCapability(firstPrintUri, true);
            _initializedHttp = true;
          }
          // Sets a cache period of 30 for GETs of this URI before it is requested.
          await _httpProvider.SetCachePeriodForUri(firstPrintUri, 30, "GET");
          _httpProvider.Timeout = new TimeSpan(0, 0, 300);
          _httpProvider.ExpectContinueHeader = false;
          // ConfigureAwait(false) lets the rest of the method continue off the caller's
          // synchronization context.
          var localFolder = await _hpFileSystem.GetLocalStorageFolderAsync().ConfigureAwait(false);
          using (var responseMessage = await _httpProvider.GetAsync(firstPrintUri))
          {
            if (responseMessage != null)
            {
              responseMessage.EnsureSuccessStatusCode();
              if (responseMessage.Content != null)
              {
                var byteArrayResponse = await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                // An empty body creates no file, so an older file with that name stays in place.
                if (byteArrayResponse.Length > 0)
                {
                  var file = await localFolder.CreateFileAsync("HpSmart_print.pdf", JStorageCreationCollisionOption.ReplaceExisting, default(CancellationToken)).ConfigureAwait(false);
                  if (file != null)
                  {
                    this._logger?.LogInfo(LogLevel.Info, () => "StartDownloadOfFirstPrintDoc: file created HpSmart_print.pdf");
                    using (var fs = await file.OpenAsync(JStorageFileAccess.Write, default(CancellationToken)).ConfigureAwait(false))
                    {
                      if (fs != null)
                      {
                        await fs.WriteAsync(byteArrayResponse, 0, byteArrayResponse.Length).ConfigureAwait(false);
                        await fs.FlushAsync();
                      }
                    }
                    // The stream is disposed by its using block before the file itself is closed.
                    await file.CloseAsync(CancellationToken.None);
                    this._logger?.LogExit(() => "StartDownloadOfFirstPrintDoc: file written/closed " + file.Path);
                  }
                  else
                  {
                    this._logger?.LogError(() => "StartDownloadOfFirstPrintDoc: failed to create file " + Path.Combine(localFolder.FullPath, "HpSmart_print.pdf"));
                  }
                }
                else
                {
                  this._logger?.LogError("StartDownloadOfFirstPrintDoc: response.Length is <= 0");
                }
              }
              else
              {
                this._logger?.LogError("StartDownloadOfFirstPrintDoc: response.Content = null");
              }
            }
          }
        }
        catch (Exception e)
        {
          this._logger?.LogException("StartDownloadOfFirstPrintDoc exception", e);
        }
      }
      this._logger?.LogExit("");
    }

    /// <summary>
    /// PATCHes the JSON to sessionUrl with up to five attempts and returns true if one got past
    /// EnsureSuccessStatusCode. Blank json or an empty sessionUrl returns false with no request. A
    /// whitespace-only sessionUrl passes that check and makes the Uri constructor throw to the
    /// caller.
    /// </summary>
    public async Task<bool> UpdateOwsSession(string sessionUrl, String json)
    {
      _logger?.LogEnter();
      if (string.IsNullOrWhiteSpace(json) || string.IsNullOrEmpty(sessionUrl))
      {
        _logger?.LogError("Null or empty session data from UpdateOwsSession");
        return false;
      }
      var succeeded = false;
      var hpcOwsSessionUri = new Uri(sessionUrl);

      OwsCommunications.EncodeAuthClientId(IsPhone);
      if (!this._initializedHttp)
      {
        _httpProvider.InitializeProtocolCapability(hpcOwsSessionUri, true);
        _initializedHttp = true;
      }

      _httpProvider.Timeout = new TimeSpan(0, 0, 300);
      _httpProvider.ExpectContinueHeader = false;
      _httpProvider.ClearAcceptHeader();
      _httpProvider.AddAcceptHeader("*/*");

      using (var content = _httpProvider.CreateContent(json))
      {
        if (this._platformOs == HP_Platform.windows_UWP)
        {
          content.ContentTypeHeader = "text/plain; charset=UTF-8";
        }

        var retries = 5;
        var done = false;
        // Same five-attempt count as CreateOwsSession; an attempt fails only when PatchAsync or
        // EnsureSuccessStatusCode throws.
        while (!done && --retries >= 0)
        {
          try
          {
            using (var responseMessage = await _httpProvider.PatchAsync(hpcOwsSessionUri, content))
            {
              responseMessage.EnsureSuccessStatusCode();
              this._logger?.LogInfo(LogLevel.Verbose, () => "UpdateOwsSession succeeded");
              done = true;
            }
          }
          catch (Exception e)
          {
            this._logger?.LogException("UpdateOwsSession exception", e);
          }
        }
        if (done)
        {
          succeeded = done;
        }
      }
      _logger?.LogExit(() => $"UpdateOwsSession ret {succeeded}");
      return succeeded;
    }
    #endregion

    #region Browser
    /// <summary>
    /// Opens the auth flow at oobeLoadUrl, with its query set to appRedirectUrl= followed by the
    /// escaped redirect, which is chosen by _platformOs and empty on other platforms. Any completed
    /// CustomAuthRedirect counts as Success, whatever lastUri holds. Only
    /// OperationCanceledException is caught; other exceptions, and a malformed oobeLoadUrl in the
    /// UriBuilder constructor, reach the caller.
    /// </summary>
    public async Task<CompletionCodeEnum> LaunchAuthBrowser(string oobeLoadUrl)
    {
      _logger?.LogEnter(() => "LaunchAuthBrowser " + oobeLoadUrl);
      var uriBuilder = new UriBuilder(oobeLoadUrl);
      String appRedirectUrl = String.Empty;
      // InvalidParameter is the default result. Success means the browser flow finished,
      // LostCommunication means no logon service was available, and UserCancelled means the flow
      // was cancelled.
      CompletionCodeEnum result = CompletionCodeEnum.InvalidParameter;
      if (_platformOs == HP_Platform.windows_UWP)
      {
        appRedirectUrl = IXVEVO.ExtensionsVm.Conventions.CommonConventions.HPID_WEBAUTH_REDIRECT_URL;
      }
      else if (_platformOs == HP_Platform.mac_OSX)
      {
        appRedirectUrl = IXVEVO.ExtensionsVm.Conventions.CommonConventions.MAC_HPID_WEBAUTH_REDIRECT_URL;
      }
      // Setting Query replaces any query already in oobeLoadUrl rather than appending to it.
      uriBuilder.Query = "appRedirectUrl=" + Uri.EscapeDataString(appRedirectUrl);
      String requestUri = uriBuilder.ToString();
      this._logger?.LogInfo(LogLevel.Debug, () => "calling AuthenticationBroker: " + requestUri);
      try
      {
        var authStatus = false;
        if (this._logonService != null)
        {
          String lastUri = await _logonService.AuthService.CustomAuthRedirect(requestUri);
          authStatus = true;
          result = CompletionCodeEnum.Success;
          this._logger?.LogInfo(LogLevel.Info, () => "lastUri:" + lastUri);
        }
        if (!authStatus)
        {
          result = CompletionCodeEnum.LostCommunication;
        }
      }

      catch (OperationCanceledException e)
      {
        this._logger?.LogException("PerformLaunchAuthBrowser", e);
        result = CompletionCodeEnum.UserCancelled;
      }
      this._logger?.LogExit(() => $"ret {result}");
      return result;
    }
    //--------------------------
    #endregion

    #region User

    public async Task<string> CreateUserSession(String json)
    {
      // POSTs the user JSON to v9/ucdeUser and returns the assigned id. It returns an empty string
      // after five failed attempts and null for blank input. Unlike CreateOwsSession, it writes
      // the Location header straight into UserSessionUrl on every attempt, and it creates a fresh
      // _getCommandsLock only when user_url is non-blank.
      _logger?.LogEnter();
      if (string.IsNullOrWhiteSpace(json))
      {
        _logger?.LogError("Null or empty session data from CreateUserSession");
        return null;
      }
      string id = String.Empty;
      string firstPrintUrl = String.Empty;
      string userUrl = string.Empty;
      await GetOWSConfig();
      var hpcOwsSessionUri = new Uri(IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.OWS_ROOT + "v9/ucdeUser");

      OwsCommunications.EncodeAuthClientId(IsPhone);
      if (!this._initializedHttp)
      {
        _httpProvider.InitializeProtocolCapability(hpcOwsSessionUri, true);
        _initializedHttp = true;
      }

      _httpProvider.Timeout = new TimeSpan(0, 0, 300);
      _httpProvider.ExpectContinueHeader = false;
      _httpProvider.ClearAcceptHeader();
      _httpProvider.AddAcceptHeader("*/*");
      using (var content = _httpProvider.CreateContent(json))
      {
        if (this._platformOs == HP_Platform.windows_UWP)
        {
          content.ContentTypeHeader = "text/plain; charset=UTF-8";
        }
        var retries = 5;
        var done = false;
        while (!done && --retries >= 0)
        {
          try
          {
            using (var responseMessage = await _httpProvider.PostAsync(hpcOwsSessionUri, content))
            {
              if (responseMessage != null)
              {
                var uri = responseMessage.LocationHeader;
                // Overwritten on each attempt, so a later attempt without a Location header sets
                // it to null.
                this.UserSessionUrl = uri?.AbsoluteUri;
              }
              var responseJson = await responseMessage.Content.ReadAsStringAsync();
              _logger?.LogInfo(LogLevel.Verbose, () => "StartOwsLoop CreateUserSession returned json Response:[" + responseJson + "]");
              if (!String.IsNullOrWhiteSpace(responseJson))
              {
                var jsonObject = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseJson);
                if (jsonObject != null)
                {
                  // A missing id key throws KeyNotFoundException; the catch below logs it and the
                  // loop retries.
                  var returnedId = jsonObject["id"];
                  if (returnedId != null)
                  {
                    id = returnedId;
                    done = true;
                    string returnedFirstPrintUrl;
                    jsonObject.TryGetValue("first_print_url", out returnedFirstPrintUrl);
                    if (returnedFirstPrintUrl != null)
                    {
                      firstPrintUrl = returnedFirstPrintUrl;
                      if (!String.IsNullOrWhiteSpace(firstPrintUrl))
                      {
                        FirstPrintUrl = firstPrintUrl;
                      }
                    }
                    string returnedUserUrl;
                    jsonObject.TryGetValue("user_url", out returnedUserUrl);
                    if (returnedUserUrl != null)
                    {
                      userUrl = returnedUserUrl;
                      if (!string.IsNullOrWhiteSpace(userUrl))
                      {
                        UserUrlForPatch = userUrl;
                        // Gives GetSetupCommands a fresh semaphore with its single slot free.
                        _getCommandsLock = new SemaphoreSlim(1, 1);
                      }
                    }
                  }
                }
                continue;
              }
              else
              {
                this._logger?.LogError("CreateUserSession Null or empty response from the server ");
              }
            }
          }
          catch (Exception e)
          {
            this._logger?.LogException("CreateUserSession exception", e);
          }
        }
      }
      _logger?.LogExit();
      return id;
    }
    #endregion
    #region Account creation url

    /// <summary>
    /// Raises OnUserOnboardingCompleted only when a handler is attached; the handlers run
    /// synchronously on the caller's thread.
    /// </summary>
    public void InvokeUserOnboardingCompleteEvent()
    {
      if (OnUserOnboardingCompleted != null)
      {
        OnUserOnboardingCompleted();
      }
    }

    /// <summary>
    /// serviceId is passed as the sender argument and data as the event payload.
    /// </summary>
    public void InvokeServiceEventReceived(string serviceId, object data)
    {
      ServiceEventReceived(serviceId, data);
    }
    #endregion

    #region Support
    /// <summary>
    /// Base64 of the UTF-8 bytes of OWS_CID, a colon and OWS_CONST. For a phone, no bytes are
    /// encoded.
    /// </summary>
    static private String EncodeAuthClientId(Boolean isPhone = false)
    {
      var t = new System.Text.UTF8Encoding();
      var data = string.Empty;
      if (!isPhone)
      {
        data =IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.OWS_CID + ":" + IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.OWS_CONST;
      }
      return Convert.ToBase64String(t.GetBytes(data));
    }

    /// <summary>
    /// Sort comparer over the numeric command values. A 0 sorts before any positive value; then 26,
    /// then 7, then 9 are each placed after any smaller value, checked in that order, and every
    /// other pair compares equal. For example, (26, 5) gives 1, (7, 9) gives -1 and (3, 5) gives 0.
    /// List.Sort is not stable, so pairs that compare equal may end up in any order.
    /// </summary>
    private int Comparison(OwsAction owsAction, OwsAction action)
    {
      var commandValue = (int)owsAction.command;
      var otherValue = (int)action.command;
      if (commandValue == 0 && otherValue > 0)
      {
        return -1;
      }
      if (commandValue > 0 && otherValue == 0)
      {
        return 1;
      }
      if (commandValue == 26 && otherValue < commandValue)
      {
        return 1;
      }
      if (otherValue == 26 && commandValue < otherValue)
      {
        return -1;
      }
      if (commandValue == 7 && otherValue < commandValue)
      {
        return 1;
      }
      if (otherValue == 7 && commandValue < otherValue)
      {
        return -1;
      }
      if (commandValue == 9 && otherValue < commandValue)
      {
        return 1;
      }
      if (otherValue == 9 && commandValue < otherValue)
      {
        return -1;
      }
      return 0;
    }

    #endregion
    #endregion

  }
}
