/*
 * Acts as the tracker that TrackerSingleton hands out and that wraps a Pdsmq API set by
 * Initialize. It reports HPC login and driver install results as named "cscr"/"gotham" summaries.
 * Login results are also sent to DataCollector as CDM telemetry. GetAppDeployedUuid reads the
 * deployed-app UUID from the local Pdsmq settings XML, running a brief startup cycle first if the
 * file is absent. ToBiid turns a GUID into a keyed hex hash. The tracking methods catch every
 * exception, so callers never see failures; only an attached debugger breaks on them.
 */
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using Pdsmq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.ExtensionsVm.VirtualAlerts;
using IXVEVO.DataCollection;
using IXVEVO.Jarvis.DeviceSvcs.CdmTelemetryTypes;

namespace IXVEVO.AppTracking
{
    public class Tracker_Base
    {
        private static object _lockThis = new Object();

        private Api _api;
       
        private string _appFlow;

        private IDictionary<string, string> _localContext;

        /// <summary>
        /// Static, so every Tracker_Base instance shares one opt-in flag, guarded by the static
        /// _lockThis.
        /// </summary>
        private static bool _isOptin;

        /// <summary>
        /// Any use before Initialize throws NotSupportedException, including calls from the
        /// tracking methods below, where the catch blocks absorb the exception.
        /// </summary>
        public Api PdsmqApi
        {
            get
            {
                if (_api == null)
                {
                    throw new NotSupportedException("Please call Initialize to set the Pdsmq Interface before making any call.");
                }
                return _api;
            }
        }

        public string AppDeviceModelName { get; set; }

        /// <summary>
        /// Created on first read, so callers can add entries without a null check.
        /// </summary>
        public IDictionary<string, string> LocalContext
        {
            get
            {
                if (_localContext == null)
                {
                    _localContext = new Dictionary<string, string>();
                }
                return _localContext;
            }
        }

        /// <summary>
        /// Keeps only the text after the last '/'. "main/setup/Home" becomes "Home", and a value
        /// without '/' is kept whole because LastIndexOf returns -1. Null or empty values are
        /// stored as null.
        /// </summary>
        public string AppFlow {
            get { return _appFlow; }
            set {
                if (!string.IsNullOrEmpty(value))
                {
                    var flow = value;
                    _appFlow = flow.Substring(flow.LastIndexOf('/') + 1);
                }
                else
                {
                    _appFlow = null;
                }
            }
        }

        public bool IsOptin {
            get {
                lock (_lockThis)
                {
                    return _isOptin;
                }
            }
            set
            {
                lock(_lockThis)
                {
                    _isOptin = value;
                }
            }
        }

        public bool IsTempPauseSet { get; set; } 
        public bool IsHpcUserLogIn { get; set; }
        public bool ShouldTrackDisplayedTiles { get; set; } = false;

        /// <summary>
        /// A null api also clears TrackerSingleton.Instance before throwing, so a failed setup
        /// leaves no tracker reachable through `Instance`.
        /// </summary>
        public void Initialize(Api api)
        {
            if (api == null)
            {
                TrackerSingleton.Instance = null;
                throw new NotSupportedException("api cannot be null.");
            }
            _api = api;
        }

        /// <summary>
        /// Sends two reports: a legacy Pdsmq summary dictionary, then a CDM HpcLoginSummary event.
        /// </summary>
        public async Task TrackHpcLogin(GenericTaskResult loginResult, LoginAction loginAction, LoginMethod loginMethod, string appFlow = null)
        {
            try
            {
                // Get current global AppFlow
                if (appFlow == null)
                {
                    // `Instance` is null when the user has not opted in. The member access then
                    // throws, and the catch below ends the method without reporting anything.
                    appFlow = TrackerSingleton.Instance.AppFlow;
                }

                // Started here and awaited inside the dictionary initializer, so the file read
                // overlaps with the logon lookups.
                Task<string> appDeployedUuidTask = TrackerSingleton.Instance.GetAppDeployedUuid();
                // When no logon service is active, the literal text "null" is reported for the
                // subject and tenant.
                string hpidSub = LogonServiceActive.Instance != null ? LogonServiceActive.Instance.Sub : "null";
                string fqTenantId = LogonServiceActive.Instance != null ? LogonServiceActive.Instance.FqTenantId : "null";

                // Create hashmap for legacy Pdsmq tracking
                var pdsmqSummarydict = new Dictionary<string, string>
                {
                    { "login_action", loginAction.ToString() },
                    { "login_method", loginMethod.ToString() },
                    { "app_flow", appFlow },
                    { "result", loginResult.ToString() },
                    { "app_deployed_uuid", await appDeployedUuidTask },
                    { "hpid_sub", hpidSub },
                    { "fq_tenant_id", fqTenantId }
                };

                await PdsmqApi.ReportGeneratedAsync("cscr",
                    "gotham", "hpclogin_summary",
                    "1.0", pdsmqSummarydict);
                IXVEVO.Jarvis.DeviceSvcs.CdmTelemetryTypes.HpcLoginSummary hpcLoginSummaryCdm = new IXVEVO.Jarvis.DeviceSvcs.CdmTelemetryTypes.HpcLoginSummary()
                {
                    AppFlowScreenName = DataCollector.Instance.CurrentScreen,
                    LoginAction = loginAction == LoginAction.Login ? HpcLoginSummaryLoginAction.login : HpcLoginSummaryLoginAction.logout,
                    LoginMethod = loginMethod == LoginMethod.Auto ? HpcLoginSummaryLoginMethod.auto : HpcLoginSummaryLoginMethod.manual,
                    Result = loginResult.ToString()
                };

                DataCollector.Instance.SendCDMTelemetryEventDetails(hpcLoginSummaryCdm, CDMTelemetryEventCategory.hpcLoginSummary);
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

            }
        }

		public async Task TrackDriverInstall(string result, string duration, IDictionary<string, string> installDetails, bool driverUpdate = false)
        {
            try
            {
                // Copies installDetails so the caller's dictionary is not changed. A null
                // installDetails makes the copy throw, and the catch absorbs it.
                var dict = new Dictionary<string, string>(installDetails);
                dict[InstallDetails.duration.ToString()] = duration;
                // These entries overwrite any "duration" or "result" keys in the details. A null
                // result is reported as "unknown".
                dict[InstallDetails.result.ToString()] = result ?? GenericTaskResult.unknown.ToString();

                if (driverUpdate)
                {
                    await PdsmqApi.ReportGeneratedAsync("cscr", "gotham",
                        "driverupdate_summary", "1.0", dict);
                }
                else
                {
                    await PdsmqApi.ReportGeneratedAsync("cscr", "gotham",
                        "driverinstall_summary", "1.0", dict);
                }
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }
        /// <summary>
        /// Reads the AppDeployedUuid element under the root of PdsmqLocalSettings.xml in the user's
        /// local application data folder. Returns null if the element is missing or if any step
        /// throws.
        /// </summary>
        public async Task<string> GetAppDeployedUuid()
        {
            string appDeployedUuid = null;
            string pdsmqSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVEVO", "PDSMQ", "PdsmqLocalSettings.xml");
            try
            {
                // When the file does not exist yet, the API is paused, started with
                // TrackerSingleton's on-ramp data, shut down with a 500 ms timeout and resumed
                // before the file is loaded.
                if (!File.Exists(pdsmqSettingsPath))
                {
                    await PdsmqApi.PauseAsync();
                    await PdsmqApi.StartupAsync(TrackerSingleton.OnRampData.AppName, TrackerSingleton.OnRampData.Why, TrackerSingleton.OnRampData.How);
                    PdsmqApi.ShutdownAsync(500);
                    await PdsmqApi.ResumeAsync();
                }

                // If the file is still absent or unreadable, Load throws and the empty catch
                // leaves the result null.
                XDocument myDoc = XDocument.Load(pdsmqSettingsPath);
                var rootXElement = myDoc.Root;
                XElement uuidElement = rootXElement.Element("AppDeployedUuid");
                if (uuidElement != null)
                {
                    appDeployedUuid = uuidElement.Value;
                }
            }
            catch (Exception)
            {

            }
            return appDeployedUuid;
        }

        /// <summary>
        /// Computes HMAC-SHA256 over the UTF-8 bytes of the GUID's default hyphenated string, keyed
        /// with the UTF-8 bytes of a constant string.
        /// </summary>
        public string ToBiid(Guid guid)
        {
            var lastTwelveBytesOfMagic = "<BIID_HMAC_KEY>";

            using (var sha256 = new HMACSHA256(Encoding.UTF8.GetBytes(lastTwelveBytesOfMagic)))
            {
                var biid = sha256.ComputeHash(Encoding.UTF8.GetBytes(guid.ToString()));
                // BitConverter gives "AB-CD-..." form; removing the dashes and lowering case
                // yields 64 lowercase hex characters for the 32-byte hash.
                return BitConverter.ToString(biid).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
