/*
 * Finds and opens printer help pages for a device by querying a remote solutions service. Each
 * GetSolutions overload builds a relative request path from the device identity
 * (GetPartialUriString), the app environment (GetEnvironmentParameters) and either a status
 * sub-issue or a request issue. It then sends the request through the injected HTTP provider,
 * parses a JSON array of solutions and filters them. The LaunchSolution overloads call
 * GetSolutions with auto-launch off and open the first result through the launcher. SfsRequestUri
 * and SfsLaunchUri keep the last built path and launched URI, and each call overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;
using System.Threading;
using System.Net.Http;

using IXVEVO.Jarvis.Logger;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.SolutionFinderService.Abstractions;

namespace IXVEVO.SolutionFinderService
{
    public class SolutionFinder : ISolutionFinderService
    {
        /// <summary>
        /// Shared HTTP client; its protocol, port and timeout are reset before every request in
        /// GetSolutions.
        /// </summary>
        readonly IHttpProvider _httpProvider;
        /// <summary>
        /// Optional logger; every use goes through ?. so a null logger just silences logging.
        /// </summary>
        readonly ILogHelper _loghelper;
        /// <summary>
        /// When set, GetPartialUriString appends "&amp;test=yes" to every request path.
        /// </summary>
        bool _isTestMode;
        /// <summary>
        /// Opens a solution URI; both launch paths end in a call on this object.
        /// </summary>
        IHPLauncher _launcher;
        /// <summary>
        /// Source of language, region, app version, platform and OS version for the request's
        /// environment parameters.
        /// </summary>
        ISystemInfo _systemInfo;

        /// <summary>
        /// Translates a device status into the PrtrSubIssue value sent to the service, and several
        /// statuses share one value. A status missing from this table is still queried, under its
        /// enum name (see GetSolutions). IsSolutionAvailable checks only for a key here and makes
        /// no network call.
        /// </summary>
        readonly Dictionary<StatusType, String> _statusMap = new Dictionary<StatusType, string>
        {{StatusType.Busy,                      "Busy"},                          // Busy
        {StatusType.PrintingIORecevedJob,       "PrintingIOReceivedJob"},         // PrintingIOReceivedJob
        {StatusType.TurningOff,                 "TurningOff"},                    // TurningOff
        {StatusType.CancelingAJob,              "CancelingAJob"},                 // CancelingAJob
        {StatusType.DryWaitTime,                "DryWaitTime"},                   // DryWaitTime
        {StatusType.PenChangeOccuring,          "PenChangeOccurring"},            // PenChangeOccurring
        {StatusType.OutOfPaper,                 "OutOfPaper"},                    // OutOfPaper
        {StatusType.BannerMismatch,             "BannerMismatch"},                // BannerMismatch
        {StatusType.PaperJam,                   "PaperJam"},                      // PaperJam
        {StatusType.CarriageStall,              "CarriageStall"},                 // CarriageStall
        {StatusType.InkSupplyFailure,           "InkSupplyFailure"},              // InkSupplyFailure
        {StatusType.CleanOutTrayIsMissing,      "CleanOutTrayIsMissing"},         // CleanOutTrayIsMissing
        {StatusType.OutputBingFull,             "OutputBinFull"},                 // OutputBinFull
        {StatusType.MediaSizeMismatch,          "MediaSizeMismatch"},             // MediaSizeMismatch
        {StatusType.ServiceStall,               "ServiceStall"},                  // ServiceStall
        {StatusType.OutOfInk,                   "OutOfInk"},                      // OutOfInk
        {StatusType.PumpStall,                  "PumpStall"},                     // PumpStall
        {StatusType.PumpStall2,                 "PumpStall"},                     // PumpStall
        {StatusType.Tray2Missing,               "Tray2Missing"},                  // Tray2Missing
        {StatusType.DuplexerMissing,            "DuplexerMissing"},               // DuplexerMissing
        {StatusType.OutputTrayClosed,           "OutputTrayClosed"},              // OutputTrayClosed
        {StatusType.MissingOrDefectiveInkSupply,"Non-IXVEVO-ApprovedInkSupply"},      // Non-IXVEVO-ApprovedInkSupply
        {StatusType.MediaTypeMismatch,          "MediaTypeMismatch"},             // MediaTypeMismatch
        {StatusType.PickMotorStall,             "PickMotorStall"},                // PickMotorStall
        {StatusType.IDSStartingUp,              "IDSStartingUp"},                 // IDSStartingUp
        {StatusType.MediaUpsideDown,            "MediaUpsideDown"},               // MediaUpsideDown
        {StatusType.MediaTooWide,               "MediaTooWide"},                  // MediaTooWide
        {StatusType.CDTrayEngaged,              "CDTrayEngaged"},                 // CDTrayEngaged
        {StatusType.CDTrayEngaged2,             "CDTrayEngaged"},                 // CDTrayEngaged
        {StatusType.GeneralPrinterError,        "GeneralPrinterError"},           // GeneralPrinterError
        {StatusType.PrintingInternalPrintJob,   "PrintingInternalPrintJob"},      // PrintingInternalPrintJob
        {StatusType.InkSupplyFailure2,          "InkSupplyFailure"},              // InkSupplyFailure
        {StatusType.PenFailure,                 "PenFailure"},                    // PenFailure
        {StatusType.CarriageCrashed,            "InkSupplyFailure"},              // InkSupplyFailure
        {StatusType.MediaPathCrashed,           "InkSupplyFailure"},              // InkSupplyFailure
        {StatusType.PrintingIORecevedJob2,      "PrintingIOReceivedJob"},         // PrintingIOReceivedJob
        {StatusType.GeneralPrinterError2,       "GeneralPrinterError"},           // GeneralPrinterError
        {StatusType.PenFailure2,                "PenFailure"},                    // PenFailure
        {StatusType.PrintingIORecevedJob3,      "PrintingIOReceivedJob"},         // PrintingIOReceivedJob
        {StatusType.PrintingIORecevedJob4,      "PrintingIOReceivedJob"},         // PrintingIOReceivedJob
        {StatusType.PrintingIORecevedJob5,      "PrintingIOReceivedJob"},         // PrintingIOReceivedJob
        {StatusType.PrintingIORecevedJob6,      "PrintingIOReceivedJob"},         // PrintingIOReceivedJob
        {StatusType.InkSupplyFailure3,          "InkSupplyFailure"},              // InkSupplyFailure
        {StatusType.PenFailure3,                "PenFailure"},                    // PenFailure
        {StatusType.PenFailure4,                "PenFailure"},                    // PenFailure
        {StatusType.PenFailure5,                "PenFailure"},                    // PenFailure
        {StatusType.PenFailure6,                "PenFailure"},                    // PenFailure
        {StatusType.GeneralPrinterError3,       "GeneralPrinterError"},           // GeneralPrinterError
        {StatusType.OutOfInk2,                  "OutOfInk"},                      // OutOfInk
        {StatusType.PenFailure7,                "PenFailure"},                    // PenFailure
        {StatusType.PenFailure8,                "PenFailure"},                    // PenFailure
        {StatusType.PrintingIORecevedJob7,      "PrintingIOReceivedJob"},         // PrintingIOReceivedJob
        {StatusType.ScannerFeederOpen,          "ScannerFeederOpen"},             // ScannerFeederOpen
        {StatusType.ScannerFeederOpen2,         "ScannerFeederOpen"},             // ScannerFeederOpen
        {StatusType.InkSupplyFailure4,          "InkSupplyFailure"},              // InkSupplyFailure
        {StatusType.Tray2Missing2,              "Tray2Missing"},                  // Tray2Missing
        {StatusType.InkSupplyFailure5,          "InkSupplyFailure"},              // InkSupplyFailure
        {StatusType.CartridgeCounterfeit,       "CartridgeCounterfeit"},          // CartridgeCounterfeit
        {StatusType.CalibrationRequired,        "CalibrationRequired"},           // CalibrationRequired
        {StatusType.CartridgeRefilled,          "CartridgeRefilled"},             // CartridgeRefilled
        {StatusType.GenuineHPSupplyAnotherPrinter,"GenuineHPSuppliesForAnotherPrinter"}, // GenuineHPSuppliesForAnotherPrinter
        {StatusType.InputTrayOverLoaded,        "InputTrayOverLoaded"},           // InputTrayOverLoaded
        {StatusType.InReserveMode,              "InReserveMode"},                 // InReserveMode
        {StatusType.InsertSETUPCartridge,       "InsertSETUPCartridge"},          // InsertSETUPCartridge
        {StatusType.LightPipeBlocked,           "LightPipeBlocked"},              // LightPipeBlocked
        {StatusType.MaintenanceInProgress,      "MaintenanceInProgress"},         // MaintenanceInProgress
        {StatusType.ManualDuplex,               "ManualDuplex"},                  // ManualDuplex
        {StatusType.ManuallyFeed,               "ManuallyFeed"},                  // ManuallyFeed
        {StatusType.MediaPrompt,                "MediaPrompt"},                   // MediaPrompt
        {StatusType.MediaSourceMismatch,        "MediaSourceMismatch"},           // MediaSourceMismatch
        {StatusType.MediaTooLongToAutoDuplex,   "MediaTooLongToAutoDuplex"},      // MediaTooLongToAutoDuplex
        {StatusType.MediaTooShortToAutoDuplex,  "MediaTooShortToAutoDuplex"},     // MediaTooShortToAutoDuplex
        {StatusType.MediaTooShortToPrint,       "MediaTooShortToPrint"},          // MediaTooShortToPrint
        {StatusType.PrintBarStall,              "PrintBarStall"},                 // PrintBarStall
        {StatusType.LPMOffline,                 "Offline"},                       // Offline
        };

        /// <summary>
        /// Translates a non-status request into the PrtrIssue value. Only two requests have
        /// entries, and any other SfsRequest makes the indexer throw. The request-based
        /// GetSolutions catches that and sends the query without a PrtrIssue parameter.
        /// </summary>
        readonly Dictionary<SfsRequest, String> _requestMap = new Dictionary<SfsRequest, string>
        {{SfsRequest.PrintJobStuckInQueue, "PrintJobStuckInQueue"},
        {SfsRequest.SpoolerServiceNotRunning, "SpoolerServiceNotRunning"},
        };

        /// <summary>
        /// The HTTP provider, system info and launcher are required and the logger is optional.
        /// Language and region are read once here, so later system changes are not seen unless
        /// LangCode or CountryCode is set again.
        /// </summary>
        public SolutionFinder(IHttpProvider httpProvider, ISystemInfo systemInfo, IHPLauncher launcher, ILogHelper logger = null, bool isTestMode = false)
        {
            if (httpProvider == null) { throw new ArgumentNullException("httpProvider"); }
            if (systemInfo == null) { throw new ArgumentNullException("systemInfo"); }
            if (launcher == null) { throw new ArgumentNullException("launcher"); }
            _httpProvider = httpProvider;
            _loghelper = logger;
            _launcher = launcher;
            _systemInfo = systemInfo;


            // Both URIs start empty, so reading them before any query or launch gives "", never
            // null.
            SfsRequestUri = String.Empty;
            SfsLaunchUri = String.Empty;
            // LangCode keeps the case that system info returns. That matters because localized
            // filtering compares it with the solution's language code using ordinal,
            // case-sensitive Equals.
            LangCode = _systemInfo.GetCurrentLanguage();
            _isTestMode = isTestMode;
            // Only the country code is lower-cased before it goes into the cc query parameter.
            CountryCode = _systemInfo.GetCurrentRegion().ToLower();
        }

        public String SfsRequestUri { get; private set; }

        public String SfsLaunchUri { get; private set; }

        public String LangCode { get; set; }

        public String CountryCode { get; set; }

        /// <summary>
        /// Returns the live dictionary, not a copy, so a caller that adds or removes entries
        /// changes later sub-issue lookups and IsSolutionAvailable results.
        /// </summary>
        public Dictionary<StatusType, String> StatusMap
        {
            get { return this._statusMap; }
        }

        /// <summary>
        /// Also the live dictionary; callers can extend which SfsRequest values get a PrtrIssue
        /// parameter.
        /// </summary>
        public Dictionary<SfsRequest, String> RequestMap
        {
            get { return this._requestMap; }
        }

        /// <summary>
        /// True only when the status has an explicit mapping. GetSolutions still queries for
        /// unmapped statuses, so false here does not mean no query is made.
        /// </summary>
        public bool IsSolutionAvailable(StatusType status)
        {
            return this._statusMap.ContainsKey(status);
        }

        /// <summary>
        /// Opens a solution already fetched and turns any launcher exception into a false result
        /// plus a log entry. A null solution throws.
        /// </summary>
        public bool LaunchSolution(ISfsSolution sfsSolution)
        {
            if (sfsSolution == null)
            {
                throw new ArgumentNullException("sfsSolution");
            }

            bool result = false;
            try
            {
                // Launch it
                this.SfsLaunchUri = sfsSolution.Uri;
                this._launcher.Launch(sfsSolution.Uri);

                result = true;
            }
            catch (Exception ex)
            {
                _loghelper?.LogException(ex.Message, ex);
            }

            return result;
        }


        /// <summary>
        /// Fetches solutions for the device's current status and opens only the first one. It
        /// returns false when nothing was fetched, including when the query failed, because
        /// GetSolutions swallows its errors and returns an empty list.
        /// </summary>
        public async Task<bool> LaunchSolution(IDeviceStatusInfo device, bool solutionsOnly, bool localizedOnly)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            bool result = false;

            _loghelper?.LogEnter(() => { return device.DisplayName + " has " + device.Status.ToString(); });

            // launchIfOnlyOne is passed as false so GetSolutions never opens anything itself.
            // Opening happens once, below.
            List<ISfsSolution> fetchedSolutions = await GetSolutions(device, solutionsOnly, localizedOnly, false);

            if (fetchedSolutions.Count > 0)
            {
                // Launch the first solution
                result = LaunchSolution(fetchedSolutions[0]);
            }

            _loghelper?.LogExit(() => { return device.DisplayName + " had " + device.Status.ToString(); });

            return result;
        }


        /// <summary>
        /// Returns the filtered solutions for the device's status and never throws for network or
        /// parse failures; those are logged and the list built so far is returned, often empty.
        /// With launchIfOnlyOne it also opens the single result when it is a real solution with a
        /// URI. A device with neither product number nor model name gets no request at all.
        /// </summary>
        public async Task<List<ISfsSolution>> GetSolutions(IDeviceStatusInfo device, bool solutionsOnly, bool localizedOnly, bool launchIfOnlyOne)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            List<ISfsSolution> results = new List<ISfsSolution>();

            _loghelper?.LogEnter(() => { return device.DisplayName + " has " + device.Status.ToString(); });

            // One identifier is enough; GetPartialUriString prefers ProductNumber and falls back
            // to ModelName.
            if (!String.IsNullOrEmpty(device.ProductNumber) || !String.IsNullOrEmpty(device.ModelName))
            {
                try
                {
                    // The path already carries the identity, connection, firmware, environment and
                    // test parameters, so the issue parameters below come last.
                    SfsRequestUri = await GetPartialUriString(device);

                    try
                    {
                        // Mapped statuses send their table value, for example PenFailure7 sends
                        // "PenFailure". An unmapped status sends its raw enum name and leaves a
                        // detail log so missing mappings can be found.
                        if (this._statusMap.ContainsKey(device.Status))
                        {
                            this.SfsRequestUri = this.SfsRequestUri + "&PrtrIssue=DeviceStatus&PrtrSubIssue=" + this._statusMap[device.Status];
                        }
                        else
                        {
                            this.SfsRequestUri = this.SfsRequestUri + "&PrtrIssue=DeviceStatus&PrtrSubIssue=" + device.Status.ToString();
                            _loghelper?.LogInfo(LogLevel.Detail, "Sfs PrtrSubIssue not found : " + device.Status.ToString());
                        }
                    }
                    catch (Exception)
                    {
                        _loghelper?.LogInfo(LogLevel.Detail, () => { return "Sfs PrtrSubIssue not found : " + device.Status.ToString(); });
                    }

                    _loghelper?.LogInfo(LogLevel.Detail, () => { return "SfsRequestUri = " + SfsRequestUri; });

                    // Mostly, follow the Protocol capability
                    _httpProvider.InitializeProtocolCapability(new Uri("https://solutions.example"), true);
                    // Port and timeout are set on the shared provider every call. A 30-second
                    // timeout bounds how long the request can wait.
                    _httpProvider.Port = 443;
                    _httpProvider.Timeout = new TimeSpan(0, 0, 30);

                    try
                    {
                        // The outer await gets the HTTP response and the inner one reads the body
                        // as text. The status code is not checked, so an error body is fed to the
                        // JSON parser.
                        var response = await (await _httpProvider.GetAsync(SfsRequestUri, CancellationToken.None)).Content.ReadAsStringAsync();

                        // A body that is not a JSON array throws here. The catch below logs it and
                        // the method returns an empty list.
                        var responseArray = JArray.Parse(response);

                        // An empty array is logged as an error but is not an exception, so the
                        // launch check below still runs against zero results.
                        if (responseArray.Count > 0)
                        {
                            _loghelper?.LogInfo(LogLevel.Detail, () => { return "Sfs FoundSolutions Count = " + responseArray.Count.ToString(); });

                            // Children<JObject>() yields only object elements, so any other array
                            // element is skipped silently.
                            foreach (JObject jSln in responseArray.Children<JObject>())
                            {
                                // A solution starts selected and each active filter can reject it.
                                // With both filters on, it must be of type "SolutionFound" and
                                // match LangCode exactly.
                                bool resultofSelection = true;
                                SfsSolution sln = new SfsSolution(jSln);

                                if (solutionsOnly && (!sln.SolutionType.Equals("SolutionFound")))
                                {
                                    _loghelper?.LogInfo(LogLevel.Detail, () => { return "SfsSolutionType = " + sln.SolutionType; });
                                    resultofSelection = false;
                                }
                                if (localizedOnly && (!sln.LanguageCode.Equals(LangCode)))
                                {
                                    _loghelper?.LogInfo(LogLevel.Detail, () => { return "SfsSolutionLanguageCode = " + sln.LanguageCode; });
                                    resultofSelection = false;
                                }

                                // A rejected solution is still kept when its UriType is
                                // "ProductPage". So with solutionsOnly on, a non-"SolutionFound"
                                // product page is still returned, and it may be the first item the
                                // caller opens.
                                if (resultofSelection)
                                {
                                    results.Add(sln);
                                }
                                else if (sln.UriType.Equals("ProductPage"))
                                {
                                    results.Add(sln);
                                }
                            }

                            _loghelper?.LogInfo(LogLevel.Detail, () => { return "Sfs PresentedSolutions Count = " + results.Count.ToString(); });
                        }
                        else
                        {
                            _loghelper?.LogError("SFS GetSolutions() failed to parse the jsonResponse");
                        }

                        // Auto-launch needs exactly one result, a non-empty URI and type
                        // "SolutionFound". A lone product page kept by the fallback above is
                        // returned but not opened.
                        if (launchIfOnlyOne && (results.Count == 1) && (!results[0].Uri.Equals(String.Empty)) && (results[0].SolutionType.Equals("SolutionFound")))
                        {
                            SfsLaunchUri = results[0].Uri;
                            // This uses the solution's own launch method rather than this class's
                            // LaunchSolution, so its outcome is not reflected in the returned
                            // list.
                            results[0].LaunchSolution(_launcher, _loghelper);
                        }

                    }
                    catch (Exception exc)
                    {
                        _loghelper?.LogException(exc.Message, exc);
                    }
                }
                catch (Exception ex)
                {
                    _loghelper?.LogException(ex.Message, ex);
                }
            }
            else
            {
                _loghelper?.LogError(() => { return "ProductNumber and ModelName are both null for device = " + device.DisplayName; });
            }

            _loghelper?.LogExit(() => { return device.DisplayName + " had " + device.Status.ToString(); });

            return results;
        }

        /// <summary>
        /// Same flow as the status-based LaunchSolution, but it queries by a request type instead
        /// of the device status.
        /// </summary>
        public async Task<bool> LaunchSolution(IDeviceStatusInfo device, SfsRequest request, bool solutionsOnly, bool localizedOnly)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            bool result = false;

            _loghelper?.LogEnter(() => { return device.DisplayName + " has " + device.Status.ToString(); });

            // Auto-launch is off here too, so only this method opens a solution.
            List<ISfsSolution> fetchedSolutions = await GetSolutions(device, request, solutionsOnly, localizedOnly, false);

            if (fetchedSolutions.Count > 0)
            {
                // Sets SfsLaunchUri ahead of the single-solution LaunchSolution, which sets it
                // again to the same value.
                this.SfsLaunchUri = fetchedSolutions[0].Uri;
                // Launch the first solution
                result = LaunchSolution(fetchedSolutions[0]);
            }

            _loghelper?.LogExit(() => { return device.DisplayName + " had " + device.Status.ToString(); });

            return result;
        }


        /// <summary>
        /// Mirrors the status-based GetSolutions except for the issue parameter: it sends PrtrIssue
        /// from the request table and no DeviceStatus sub-issue. Filtering, the ProductPage
        /// fallback, auto-launch and error swallowing work the same way.
        /// </summary>
        public async Task<List<ISfsSolution>> GetSolutions(IDeviceStatusInfo device, SfsRequest request, bool solutionsOnly, bool localizedOnly, bool launchIfOnlyOne)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            List<ISfsSolution> results = new List<ISfsSolution>();

            _loghelper?.LogEnter(() => { return device.DisplayName + " has " + device.Status.ToString(); });

            if (!String.IsNullOrEmpty(device.ProductNumber) || !String.IsNullOrEmpty(device.ModelName))
            {
                try
                {
                    SfsRequestUri = await GetPartialUriString(device);

                    try
                    {
                        // A request without a table entry throws KeyNotFoundException. The catch
                        // logs it and the query continues with only the partial path.
                        this.SfsRequestUri = this.SfsRequestUri + "&PrtrIssue=" + this._requestMap[request];
                    }
                    catch (Exception)
                    {
                        _loghelper?.LogInfo(LogLevel.Detail, "Sfs PrtrIssue not found : " + request.ToString());
                    }


                    _loghelper?.LogInfo(LogLevel.Detail, () => { return "SfsRequestUri = " + SfsRequestUri; });

                    // Mostly, follow the Protocol capability
                    _httpProvider.InitializeProtocolCapability(new Uri("https://solutions.example"), true);
                    _httpProvider.Port = 443;
                    _httpProvider.Timeout = new TimeSpan(0, 0, 30);

                    try
                    {
                        // Same as the status flow: the body is read whatever the HTTP status and
                        // handed to JArray.Parse.
                        var response = await (await _httpProvider.GetAsync(SfsRequestUri, CancellationToken.None)).Content.ReadAsStringAsync();

                        var responseArray = JArray.Parse(response);

                        if (responseArray.Count > 0)
                        {
                            _loghelper?.LogInfo(LogLevel.Detail, () => { return "Sfs FoundSolutions Count = " + responseArray.Count.ToString(); });

                            foreach (JObject jSln in responseArray.Children<JObject>())
                            {
                                bool resultofSelection = true;
                                SfsSolution sln = new SfsSolution(jSln);

                                if (solutionsOnly && (!sln.SolutionType.Equals("SolutionFound")))
                                {
                                    _loghelper?.LogInfo(LogLevel.Detail, () => { return "SfsSolutionType = " + sln.SolutionType; });
                                    resultofSelection = false;
                                }
                                if (localizedOnly && (!sln.LanguageCode.Equals(LangCode)))
                                {
                                    _loghelper?.LogInfo(LogLevel.Detail, () => { return "SfsSolutionLanguageCode = " + sln.LanguageCode; });
                                    resultofSelection = false;
                                }

                                // As in the status flow, rejected entries survive only as
                                // "ProductPage" results.
                                if (resultofSelection)
                                {
                                    results.Add(sln);
                                }
                                else if (sln.UriType.Equals("ProductPage"))
                                {
                                    results.Add(sln);
                                }
                            }

                            _loghelper?.LogInfo(LogLevel.Detail, () => { return "Sfs PresentedSolutions Count = " + results.Count.ToString(); });
                        }
                        else
                        {
                            _loghelper?.LogError("SFS GetSolutions() failed to parse the jsonResponse");
                        }

                        // A single "SolutionFound" result with a URI is opened right away and
                        // recorded in SfsLaunchUri.
                        if (launchIfOnlyOne && (results.Count == 1) && (!results[0].Uri.Equals(String.Empty)) && (results[0].SolutionType.Equals("SolutionFound")))
                        {
                            SfsLaunchUri = results[0].Uri;
                            results[0].LaunchSolution(_launcher, _loghelper);
                        }

                    }
                    catch (Exception exc)
                    {
                        _loghelper?.LogException(exc.Message, exc);
                    }
                }
                catch (Exception ex)
                {
                    _loghelper?.LogException(ex.Message, ex);
                }
            }
            else
            {
                _loghelper?.LogError(() => { return "ProductNumber and ModelName are both null for device = " + device.DisplayName; });
            }

            _loghelper?.LogExit(() => { return device.DisplayName + " had " + device.Status.ToString(); });

            return results;
        }

        /// <summary>
        /// Builds the device-specific part of the request path; the caller adds the issue
        /// parameters. For ProductNumber "X1", no serial, no service id, a network connection and
        /// no firmware it gives
        /// "/embed/sfs/docl?client=PrtCtrl-01&amp;ProductNumber=X1&amp;PrtrConn=NW&amp;trgt=ts",
        /// followed by the environment parameters and, in test mode, "&amp;test=yes".
        /// </summary>
        async Task<String> GetPartialUriString(IDeviceStatusInfo device)
        {
            // ProductNumber wins whenever it is non-empty, and ModelName is sent as ProductName
            // only otherwise. Device values are concatenated as they are.
            String serviceUriString =
                (!String.IsNullOrEmpty(device.ProductNumber)) ?
                String.Concat("/embed/sfs/docl?client=PrtCtrl-01&ProductNumber=", device.ProductNumber) :
                String.Concat("/embed/sfs/docl?client=PrtCtrl-01&ProductName=", device.ModelName);
            // Serial number, service id and firmware are optional and are left out entirely when
            // null or empty.
            if (!String.IsNullOrEmpty(device.SerialNumber))
            {
                serviceUriString = String.Concat(serviceUriString, "&serialNumber=", device.SerialNumber);
            }
            if (!String.IsNullOrEmpty(device.ServiceId))
            {
                serviceUriString = String.Concat(serviceUriString, "&serviceID=", device.ServiceId);
            }

            // Any device that is not network-connected is reported as USB.
            serviceUriString = String.Concat(serviceUriString, (device.IsNetworkConnected) ? "&PrtrConn=NW" : "&PrtrConn=USB");
            serviceUriString = String.Concat(serviceUriString, "&trgt=ts");

            if (!String.IsNullOrEmpty(device.FirmwareVersion))
            {
                serviceUriString = String.Concat(serviceUriString, "&PrtrFW=", device.FirmwareVersion);
            }

            String environmentParameters = await GetEnvironmentParameters();
            serviceUriString = serviceUriString + environmentParameters;
            if (_isTestMode)
            {
                serviceUriString = serviceUriString + "&test=yes";
            }
            return serviceUriString;
        }

        /// <summary>
        /// Builds the language, country, OS and app-version query suffix, with parameters in the
        /// order lc, cc, PrtrOS, PrtrOSVersion, PrtrVersion. The current LangCode and CountryCode
        /// property values are read, so setting them after construction changes later requests.
        /// </summary>
        async Task<String> GetEnvironmentParameters()
        {
            String environmentParameters = String.Empty;
            String version = _systemInfo.GetAppVersion(true);
            HP_Platform platform = _systemInfo.GetPlatform();
            String platformVersion = await _systemInfo.GetOsVersion(); ;
            String platformName = "Unknown";
            // Windows and WindowsPhone both report "Win". Any platform without a branch here
            // reports "Unknown".
            if (platform == HP_Platform.Windows || platform == HP_Platform.WindowsPhone)
            {
                platformName = "Win";
            }
            else if (platform == HP_Platform.Mac)
            {
                platformName = "MacOS";
            }
            else if (platform == HP_Platform.iOS)
            {
                platformName = "iOS";
            }
            else if (platform == HP_Platform.Android)
            {
                platformName = "Droid";
            }
            // The + operators build the whole string first, so String.Concat gets a single
            // argument and returns it.
            environmentParameters = String.Concat("&lc=" + LangCode + "&cc=" + CountryCode + "&PrtrOS=" + platformName + "&PrtrOSVersion=" + platformVersion + "&PrtrVersion=" + version);
            return environmentParameters;
        }
    }
}
