/*
 * Builds the list of organisations (tenancies) a signed-in user can switch between, switches the
 * active one, and classifies authorization errors. GetOrgsForUser reads tenancies from the logon
 * service, reloading them when there are none or the last load is over five minutes old. It turns
 * each tenancy into a UserOrg with a display name, a selection flag and an icon, sorts them, and
 * hands the list to a callback while holding a one-slot semaphore. SwitchOrgs refreshes that list
 * through UserOrgs.Instance, then logs out or fetches a token for the target org. UserOrgHelper
 * matches an error-code header on ApiException values.
 */
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage.Credentials;
using IXVEVO.Jarvis.SwaggerSvcs.Authz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.CoreVm
{
    /// <summary>
    /// This class encapsulate logic that promotes abstraction of the API for working with Tenancies, Orgs.
    /// </summary>
    public class UserOrgsInternal : IUserOrgs
    {
        private readonly ILogonService _logonService;
        private readonly IDeveloperSettings _devSettings;
        private readonly ILogHelper _logger;
        /// <summary>
        /// Written by the CurrentSelectedOrg setter, but every read of that property overwrites it
        /// with a fresh value.
        /// </summary>
        private UserOrg _currentOrg;
        private string _personalAccName;
        /// <summary>
        /// Ticks of the last tenancy reload. It starts at 0, which is DateTime.MinValue, so the
        /// first GetOrgsForUser call always reloads.
        /// </summary>
        private long _lastUpdatedTicks;
        /// <summary>
        /// Initial count 1, so only one GetOrgsForUser body runs at a time and calls to it queue
        /// up. The finally block releases it on every path, including the early return.
        /// </summary>
        private readonly SemaphoreSlim _orgSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Set by GetOrgsForUser only when it builds a non-empty list. That last built list is
        /// reused when the cache is still valid and is also passed to the callback on failure.
        /// </summary>
        public List<UserOrg> UserOrgsList { get; set; }
        public UserOrg CurrentSelectedOrg
        {
            get
            {
                // Each read builds a new UserOrg from the logon service's current tenancy, so a
                // value assigned through the setter is replaced here. With no service instance or
                // no current tenancy, the UserOrg constructor falls back to an OrgType.NoOrg
                // entry.
                _currentOrg = new UserOrg(LogonServiceActive.Instance?.CurrentTenancy);
                return _currentOrg;
            }
            set
            {
                _currentOrg = value;
            }
        }


        /// <summary>
        /// ctor sets dependencies.
        /// </summary>
        /// <param name="logonService"></param>
        /// <param name="devSettings"></param>
        /// <param name="logger"></param>
        public UserOrgsInternal(ILogonService logonService, IDeveloperSettings devSettings, ILogHelper logger)
        {
            // Each dependency may be null; logger calls in this class go through ?. so a null
            // logger only suppresses logging.
            _logonService = logonService;
            _devSettings = devSettings;
            _logger = logger;

            if (_logonService != null)
            {
                
                // Turns on automatic tenancy updates in the logon service as soon as this object
                // is built with a service.
                _logonService.AutoUpdateTenancyEnabled = true;
            }
        }

        
        /// <summary>
        /// Returns the number of orgs handed to getOrgs, or -1 when the tenancy reload left
        /// LastError set. If an exception is caught, it returns whatever count held at that point.
        /// An empty or null personalAccName keeps the name stored by an earlier call.
        /// </summary>
        public async Task<int> GetOrgsForUser(string personalAccName, Action<List<UserOrg>> getOrgs)
        {
            _logger?.LogEnter();
            int count = 0;
            try
            {
                await _orgSemaphore.WaitAsync();
                if (!string.IsNullOrEmpty(personalAccName))
                {
                    _personalAccName = personalAccName;
                    _logger?.LogInfo(LogLevel.Info, () => $"_personalAccName:{_personalAccName}");
                }
                List<UserOrg> userOrgs = new List<UserOrg>();

                UserOrg selectedOrg = null;
                TenancyInfo currentOrg = null;
                // Short-cut: the cached list is returned unchanged only when its size equals the
                // service's tenancy count and its selected org is still among the service's
                // tenancies. Otherwise the list is rebuilt below.
                if (UserOrgsList?.Count > 0)
                {
                    selectedOrg = UserOrgsList.Where(org => org != null && org.IsSelected).FirstOrDefault();

                    currentOrg = _logonService?.Tenancies?.Where(t => t != null && t.OrgId == selectedOrg?.OrgId).FirstOrDefault();
                if (UserOrgsList?.Count == _logonService.Tenancies?.Count)
                    {
                        _logger?.LogInfo(LogLevel.Info, () => $"Selected OrgName  = {selectedOrg?.DisplayName}  id:{selectedOrg?.OrgId}");
                        if (selectedOrg != null)
                        {
                            if (selectedOrg?.OrgId == currentOrg?.OrgId)
                            {
                                getOrgs?.Invoke(UserOrgsList);
                                _logger?.LogExit(() => $"ret same list {UserOrgsList.Count()}");
                                return UserOrgsList.Count();
                            }
                        }
                    }
                }
                // Staleness check: if the last reload was at minute 10 and this call runs at
                // minute 14, the cached tenancies are kept; at minute 16 they are reloaded.
                DateTime d = DateTime.Now;
                DateTime dtLastUpdated = new DateTime(_lastUpdatedTicks);
                if (_logonService != null)
                {
                    if (_logonService.Tenancies == null|| _logonService.Tenancies?.Count == 0 || d > dtLastUpdated.AddMinutes(5))
                    {
                        // Reloads the tenancies. A failure surfaces through LastError rather than
                        // an exception, so LastError is inspected next.
                        await _logonService.UpdateTenancy();
                        if (_logonService.LastError != null)
                        {

                            if (TrackerSingleton.Instance != null)
                            {
                                //add analytics for last error message
                                try
                                {
                                    // The cast throws InvalidCastException when LastError is
                                    // another exception type. The catch below then stores the
                                    // plain message instead of the full ToString text.
                                    LoginException LEx = (LoginException)_logonService.LastError;
                                    if (LEx != null)
                                    {
                                        TrackerSingleton.Instance.LocalContext["LastErrMsg"] = LEx.ToString();
                                    }
                                    else
                                    {
                                        TrackerSingleton.Instance.LocalContext["LastErrMsg"] = _logonService.LastError.Message;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TrackerSingleton.Instance.LocalContext["LastErrMsg"] = _logonService.LastError.Message;
                                    _logger?.LogException($"not LoginException ", ex);
                                }
                                // Reports a screen named "TntCrrFailure" to the tracker, with the
                                // error text placed in LocalContext just above.
                                await TrackerSingleton.Instance.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, "TntCrrFailure"
                                        , "Error", TrackerSingleton.Instance.LocalContext);
                            }

                            // Marks the call as failed. Building the list still goes ahead with
                            // whatever tenancies the service holds, and the final count assignment
                            // is skipped.
                            count = -1;
                        }
                        // Stamped whether or not the reload failed, so a failed reload is not
                        // retried for five minutes unless the tenancies are empty.
                        _lastUpdatedTicks = DateTime.Now.Ticks;
                    }
                }
                if (_logonService?.Tenancies != null)
                {
                    // Copies the service's collection, so the loop below works on a snapshot.
                    var switchOrgs = _logonService.Tenancies.ToList();
                    if (switchOrgs.Count > 0)
                    {
                        userOrgs.Clear();

                        UserOrg personalOrg = null;
                        foreach (TenancyInfo o in switchOrgs)
                        {
                            UserOrg uo = new UserOrg(o);
                            // OrgName becomes the display name when present; personal orgs are
                            // renamed to the stored account name just below.
                            if (!string.IsNullOrEmpty(uo.OrgName))
                            {
                                uo.DisplayName = uo.OrgName;
                            }
                            // Compared with ==, so the match depends on how TenancyInfo defines
                            // equality.
                            if (o == _logonService.CurrentTenancy)
                            {
                                uo.IsSelected = true;
                            }
                            if (uo.TypeOfOrg == OrgType.Personal)
                            {
                                uo.DisplayName = _personalAccName;
                                _logger?.LogInfo(LogLevel.Info, () => $"DisplayName:{uo.DisplayName}");
                            }

                            // Icon depends on type and selection. NoOrg entries match none of
                            // these branches and keep a null OrgImageSource.
                            if (uo.IsSelected && uo.TypeOfOrg == OrgType.Personal)
                            {
                                uo.OrgImageSource = "ms-appx:///Assets/person_selected.png";
                            }
                            else if (!uo.IsSelected && uo.TypeOfOrg == OrgType.Personal)
                            {
                                uo.OrgImageSource = "ms-appx:///Assets/person.png";
                            }
                            else if (uo.IsSelected && uo.TypeOfOrg == OrgType.Smb)
                            {
                                uo.OrgImageSource = "ms-appx:///Assets/people_selected.png";
                            }
                            else if (!uo.IsSelected && uo.TypeOfOrg == OrgType.Smb)
                            {
                                uo.OrgImageSource = "ms-appx:///Assets/people.png";
                            }

                            // The personal org is held back from sorting. If several are personal,
                            // only the last one seen is kept and appended.
                            if (uo.TypeOfOrg == OrgType.Personal)
                            {
                                personalOrg = uo;
                            }
                            else
                            {
                                userOrgs.Add(uo);
                            }
                        }
                        // Orders the other orgs by display name under current culture, then puts
                        // the personal org last. For example, "Beta", personal and "Alpha" become
                        // Alpha, Beta, personal.
                        userOrgs.Sort((x, y) => String.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCulture));
                        if (personalOrg != null)
                        {
                            userOrgs.Add(personalOrg);
                        }
                        UserOrg newSelectedOrg = userOrgs.Where(org => org != null && org.IsSelected).FirstOrDefault();
                        _logger?.LogInfo(LogLevel.Info, () => $"Selected OrgName  = {newSelectedOrg?.DisplayName}");
                        // When the current tenancy matched no entry, the first entry is selected
                        // instead. The list is non-empty here because every tenancy either went
                        // into it or became personalOrg, which was appended.
                        if (newSelectedOrg?.IsSelected != true)
                        {
                            userOrgs[0].IsSelected = true;
                            _logger?.LogInfo(LogLevel.Info, () => $"selected 1st item OrgName  = {userOrgs[0].DisplayName}");
                        }

                        UserOrgsList = userOrgs;
                    }
                }                         
                // Runs even when no tenancies were available, in which case the callback receives
                // an empty list and UserOrgsList is left unchanged.
                getOrgs?.Invoke(userOrgs);                
                _logger?.LogExit(() => $"ret new list {userOrgs.Count()}");
                if (count != -1)
                {
                    count = userOrgs.Count();
                }

            }
            catch (Exception e)
            {
                _logger?.LogException("Something went wrong in GetOrgsForUser ", e);
                // The caller gets the list as last built.
                getOrgs?.Invoke(UserOrgsList ?? new List<UserOrg>());
            }
            finally
            {
                _orgSemaphore.Release();
            }
            return count;
        }

        /// <summary>
        /// <para>currOrg - conenctor passes in the org thinking it is current org.
        /// The callbacks below are for use depending on how connector wants to choose
        /// to perceive Orgs list operation and whether or not it can act upon orgs list changes
        /// </para>
        /// </summary>
        /// <param name="newOrg">Org to be switched to</param>
        /// <param name="setStatusCode">gets the status code after switch is done </param>
        /// <param name="setOrgRemoved">whether the org was removed or not.</param>
        /// <returns></returns>
        public async Task<bool> SwitchOrgs(UserOrg newOrg, Action<int> setStatusCode, Action<bool> setOrgRemoved)
        {
           
            // Without an active logon service nothing is switched, and neither callback is
            // invoked.
            if (LogonServiceActive.Instance == null)
            {
                return false;
            }
            _logger?.LogEnter();
            bool result = false;
            int statusCode = -1;

            //refresh orgs and check current org is avail
            List<UserOrg> newlist = new List<UserOrg>();
            // Refreshes the orgs first, so a target org that the user has lost access to is
            // detected before any token request.
            await UserOrgs.Instance.GetOrgsForUser(null, (v) =>
            {
                newlist = v;
            });
            var newSelected = newlist.Where(t => t != null && t.OrgId == newOrg.OrgId).FirstOrDefault();
            // The target org is missing from the refreshed list, so the user is logged out and
            // reported as removed. The method returns false and setStatusCode is not called.
            if (newOrg.OrgId != newSelected?.OrgId)
            {
                await LogonServiceActive.Instance.Logout();
                _logger?.LogExit(() => $"newOrg {newOrg.OrgId} is missing after updateTenancy");
                setOrgRemoved?.Invoke(true);
                return result;
            }

            // Requests a token scoped to the target org id. The callback captures the status code,
            // which stays -1 if it is never invoked.
            result = await LogonServiceActive.Instance.FetchToken(new List<TokenLifetimeRequirement>(),true, newOrg.OrgId, (sc) => {
                statusCode = sc;
            });
           
            // Called without a null check, unlike setOrgRemoved, so callers pass a non-null
            // setStatusCode.
            setStatusCode.Invoke(statusCode);

            _logger?.LogInfo(LogLevel.Info, () => $"RefreshTokenWithTenancy tenantId:{newOrg.OrgId} statusCode:{statusCode} result:{result}");
            // A failed token request is handled like a removed org: log out and report removal.
            // Success reports that the org was not removed.
            if (!result)
            {
                await LogonServiceActive.Instance.Logout();                
                _logger?.LogExit("failed logging out");
                setOrgRemoved?.Invoke(true);
            }
            else
            {
                _logger?.LogExit("success");
                setOrgRemoved?.Invoke(false);
            }

            return result;
        }


    }
    /// <summary>
    /// This class is used to set the current tenancy info
    /// </summary>
    public class UserOrg:BindableBase, IUserOrg
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="orgName"></param>
        /// <param name="orgType"></param>
        /// <param name="orgId"></param>
        /// <param name="fqOrgId"></param>
        public UserOrg(string orgName, string orgType, string orgId, string fqOrgId)
        {
            // Type is taken from substrings of orgType, case-insensitive. "personal" is checked
            // before "NoOrg", and any other value counts as Smb, so "SmallBusiness" yields
            // OrgType.Smb.
            OrgName = orgName;
            OrgTypeName = orgType;
            if (orgType.Contains("personal", StringComparison.OrdinalIgnoreCase))
            {
                TypeOfOrg = OrgType.Personal;
            }
            else if (orgType.Contains("NoOrg", StringComparison.OrdinalIgnoreCase))
            {
                TypeOfOrg = OrgType.NoOrg;
            }
            else
            {
                TypeOfOrg = OrgType.Smb;
            }
            OrgId = orgId;
            FqOrgId = fqOrgId;
        }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="info"></param>
        public UserOrg(TenancyInfo info)
        {
            // A null tenancy becomes a placeholder whose type text is "NoOrg", giving
            // OrgType.NoOrg with null name and ids.
            if (info == null)
            {
                info = new TenancyInfo() { OrgType = "NoOrg" };
            }
            OrgName = info.OrgName;
            OrgTypeName = info.OrgType;
            OrgId = info.OrgId;
            // Same classification as the string constructor, except a null OrgType is tolerated
            // and falls through to Smb.
            if (OrgTypeName?.Contains("personal", StringComparison.OrdinalIgnoreCase) ?? false)
            {
                TypeOfOrg = OrgType.Personal;
            }
            else if (OrgTypeName?.Contains("NoOrg", StringComparison.OrdinalIgnoreCase) ?? false)
            {
                TypeOfOrg = OrgType.NoOrg;
            }
            else
            {
                TypeOfOrg = OrgType.Smb;
            }
            FqOrgId = info.FqOrgId;
        }

        /// <summary>
        /// used to get Tenant FQDN or "realm"
        /// </summary>        
        public string OrgName { get; set; }
        /// <summary>
        /// org type
        /// </summary>
        public string OrgTypeName { get; set; }
        /// <summary>
        /// org type enum
        /// </summary>
        public OrgType TypeOfOrg { get; set; }
        /// <summary>
        /// org id - which in turn is tenant id
        /// </summary>
        public string OrgId { get; set; }
        /// <summary>
        /// fully qualified org id
        /// </summary>
        public string FqOrgId { get; set; }

        /// <summary>
        /// Raises change notification through SetProperty, so UI bound to selection and icon
        /// updates. DisplayName does not notify.
        /// </summary>
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
        public string DisplayName { get; set; }

        /// <summary>
        /// display selected org
        /// </summary>
        public string OrgImageSource { get => _orgImageSource; set => SetProperty(ref _orgImageSource, value); }

        private bool _isSelected = false;
        private string _orgImageSource;
        /// <summary>
        /// to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"UserOrg is OrgId:{OrgId} OrgType:{TypeOfOrg} OrgName:{OrgName} IsSelected:{IsSelected} DisplayName:{DisplayName}";
        }
    }

    public static class UserOrgHelper
    {
        /// <summary>
        /// if user is removed from tenant
        /// </summary>
        /// <param name="error"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static bool IsUserRemovedFromTenancy(Exception error, ILogHelper logger)
        {
            logger?.LogEnter("check SAZ024003");

            // Matches when the error carries exactly this code in its authorization error header.
            bool errFound = internalCheckError(error, new string[] { "SAZ024003" }, logger);

            logger?.LogExit(() => $"ret {errFound}");
            return errFound;
        }
        /// <summary>
        /// check if session is expired
        /// </summary>
        /// <param name="error"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        public static bool IsSessionExpiredFromTenancy(Exception error, ILogHelper logger)
        {
            logger?.LogEnter("check SAZ090004");

            // Same header check as the method above, with its own code.
            bool errFound = internalCheckError(error, new string[] { "SAZ090004" }, logger);

            logger?.LogExit(() => $"ret {errFound}");
            return errFound;
        }

        /// <summary>
        /// Returns true only when error is an ApiException whose header named x-hp-authz-error-code
        /// equals one of the compare values exactly. Null error, other exception types, a missing
        /// header and an empty value all give false.
        /// </summary>
        internal static bool internalCheckError(Exception error, string[] compare, ILogHelper logger)
        {
            string res;
            bool blnRet = false;
            if (error != null)
            {
                res = String.Empty;
                ApiException apiEx = null;
                try
                {
                    // A non-ApiException makes this cast throw, and the catch below logs it, so
                    // the result stays false.
                    apiEx = (ApiException)error;


                    if (apiEx != null)
                    {
                        // FirstOrDefault yields a default pair when the header is absent. Its
                        // Value is then null, which fails the empty check below.
                        var foundkv = apiEx.Headers.FirstOrDefault(d => d.Key == "x-hp-authz-error-code");

                        res = foundkv.Value;

                        if (!String.IsNullOrEmpty(res))
                        {
                            if (compare != null)
                            {
                                foreach (var s in compare)
                                {
                                    // Ordinal, case-sensitive comparison; the first match ends the
                                    // loop.
                                    if (res == s)
                                    {
                                        blnRet = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        logger?.LogInfo(LogLevel.Error, () => $"different err:{error} res:{res}");
                    }
                }
                catch (Exception ex)
                {
                    logger?.LogException($"not Authz.ApiException err code not found ", ex);
                }
                // Logged at error level on every non-null error, matched or not, along with the
                // header value that was found.
                logger?.LogInfo(LogLevel.Error, () => $"err:{error} res:{res}");
            }
            else
            {
                logger?.LogInfo(LogLevel.Error, "no LastError");
            }
            return blnRet;
        }
    }        
   
}
