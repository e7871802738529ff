/*
 * Fetches the signed-in user's claimed printers, caches them in AuthorizedClaimedPrinters, and
 * derives a role-count profile and a cloud-scan flag from that cached list; it also resolves MIME
 * types from file extensions. GetAuthorizedClaimedPrinters is the only method here that fills the
 * cache: it refreshes the token, fetches and renames the printers, records why a fetch failed in
 * two flags, and sends timing data. GetPrintAnywhereProfile starts that fetch itself when the
 * cache is empty and no fetch is flagged as running, while IsCloudScanSupported only reads the
 * cache. GetMimeType looks up a lazily built, case-insensitive table of extension and MIME type
 * pairs.
 */
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DataCollection;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Tracker = IXVEVO.AppTracking.Abstractions.TrackerSingleton;

namespace IXVEVO.HpConnected
{
    public partial class ConnectedService : IConnectedService
    {
          /// <summary>
          /// Static, so it is shared by every ConnectedService instance: one claimed-printer fetch
          /// runs at a time in the process, and later callers wait their turn rather than skipping
          /// the fetch.
          /// </summary>
          private static readonly SemaphoreSlim WaitSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Returns the deserialized StorageLinks for cloudId, or null when cloudId is null or
        /// empty, the response is null, the body is empty, or any exception is thrown; exceptions
        /// are logged and not rethrown.
        /// </summary>
        private async Task<StorageLinks> GetEdsLinksAsync(KeyValuePair<string, string> authorization, string cloudId)
        {
            this.Logger?.LogEnter("");
            StorageLinks gen2StorageLinks = null;

            if (!string.IsNullOrEmpty(cloudId))
            {
                // The base URL and the relative path are joined by plain string concatenation, so
                // the base URL's trailing separator decides the final path.
                Uri uri = new Uri(CommonConventionsPerServer.Singleton.EDS_SERVER_URL + $"v1/entities?cloud-id={cloudId}");

                this.InitializeHttpProvider(uri, authorization);

                try
                {
                    using (var response = await this._httpProvider.GetAsync(uri))
                    {
                        if (response != null)
                        {
                            // A non-success status throws here; the catch below logs it, and the
                            // method returns null.
                            response.EnsureSuccessStatusCode();
                            this.Logger?.LogInfo(LogLevel.Info, " success ");
                            var str = await response.Content.ReadAsStringAsync();

                            if (!string.IsNullOrEmpty(str))
                            {

                                gen2StorageLinks = JsonConvert.DeserializeObject<StorageLinks>(str);

                                if (gen2StorageLinks != null)
                                {
                                    this.Logger?.LogInfo(LogLevel.Always, "Got Gen2StorageLinks");
                                }
                                
                            }

                        }
                    }
                }
                catch(Exception ex)
                {
                    this.Logger?.LogException("GetEdsLinks", ex);
                }
            }
            this.Logger?.LogExit();
            return gen2StorageLinks;
        }
                

        /// <summary>
        /// Built on first use by GetMimeType; Lazy's default thread-safe mode builds the table once
        /// even if several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<IDictionary<string, string>> _mappings = new Lazy<IDictionary<string, string>>(BuildPrintableMappings);
     
       


        /// <summary>
        /// Returns null at once for a null logonService, without taking the semaphore. If the token
        /// fetch fails, the cached list is cleared and returned. If the user id is empty, or the
        /// fetch yields null or throws, the previously cached list is returned unchanged.
        /// </summary>
        public async Task<List<ConnectedRemotePrinter>> GetAuthorizedClaimedPrinters(ILogonService logonService)
        {
            if (logonService == null)
            {
                return null;
            }

            this.Logger?.LogEnter();

            // Taken before the try, so Release in the finally runs only once the semaphore is
            // actually held.
            await WaitSemaphore.WaitAsync();
          
            try
            {
                // GetPrintAnywhereProfile reads this flag to avoid starting a second fetch. It is
                // set only after the semaphore is acquired, so a caller still waiting is not yet
                // flagged.
                _gettingClaimedPrinters = true;
                // Both error flags are reset here so that, after the call, they describe only this
                // attempt.
                AuthorizedPrintersLoginException = false;
                AuthorizedPrintersServiceNotAvailable = false;
                // An empty requirement list is passed, and the org id is null when there is no
                // current tenancy; everything below depends on this returning true.
                if (await logonService.FetchToken(new List<Jarvis.Auth.TokenLifetimeRequirement>(), false, logonService.CurrentTenancy?.OrgId))
                {
                    if (Tracker.Instance != null)
                    {
                        Tracker.Instance.LocalContext.Clear();
                        // LocalContext is cleared first so the timing event carries only this
                        // run's entries; "O" gives a round-trip ISO 8601 timestamp.
                        Tracker.Instance.LocalContext["Start"] = DateTime.Now.ToString("O") ?? "";
                    }
                    var userId = logonService.UserId;
                    if (!string.IsNullOrEmpty(userId))
                    {
                        this.UserId = userId;
                        var authorization = logonService.GetCurrentAuthorization();
                        try
                        {
                            try
                            {
                                // A null result leaves the previously cached list in place.
                                var data = await GetGen2AuthorizedPrintersAsync(logonService, authorization, userId);
                                if (data != null)
                                {
                                    foreach (var printer in data)
                                    {
                                        // The message is built in a lambda, so the string is
                                        // formed only if this log level is written.
                                        this.Logger?.LogInfo(LogLevel.Always, () => "Claimed printers found " + printer.Printer_info?.Printer_id);
                                        // Names get an "HP " prefix unless they already start with
                                        // "HP " or "Velvito", ignoring case. For example, "ENVY
                                        // 6000" becomes "HP ENVY 6000", while "hp ENVY" is left as
                                        // it is. Null names and entries without printer info are
                                        // skipped.
                                        if (printer.Printer_info != null && printer.Printer_info.Make_and_model != null && !printer.Printer_info.Make_and_model.StartsWith("HP ", StringComparison.InvariantCultureIgnoreCase) && !printer.Printer_info.Make_and_model.StartsWith("Velvito", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            printer.Printer_info.Make_and_model = "HP " + printer.Printer_info.Make_and_model;
                                        }
                                        if (printer.Printer_info != null && printer.Printer_info.Make_and_model_family != null && !printer.Printer_info.Make_and_model_family.StartsWith("HP ", StringComparison.InvariantCultureIgnoreCase) && !printer.Printer_info.Make_and_model_family.StartsWith("Velvito", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            printer.Printer_info.Make_and_model_family = "HP " + printer.Printer_info.Make_and_model_family;
                                        }
                                    }
                                    // The cache is replaced as a whole, and only after every entry
                                    // has been renamed.
                                    this.AuthorizedClaimedPrinters = data;                               
                                }
                            }
                            catch (LoginException ex)
                            {
                                // This catch must stay before the general one; a LoginException
                                // sets only this flag, and any other failure sets
                                // AuthorizedPrintersServiceNotAvailable instead.
                                AuthorizedPrintersLoginException = true;
                                this.Logger?.LogException("LoginException", ex);
                            }
                            catch (Exception ex)
                            {
                                AuthorizedPrintersServiceNotAvailable = true;
                                this.Logger?.LogException("Exception", ex);
                            }
                        }
                        finally
                        {
                            if (Tracker.Instance != null)
                            {
                                // Runs whether the fetch succeeded, returned null or threw, so
                                // every attempt that had a user id produces one timing event; the
                                // context is cleared afterwards.
                                Tracker.Instance.LocalContext["End"] = DateTime.Now.ToString("O") ?? "";
                                await Tracker.SendTimingData(Tracker.Instance.AppFlow, "", "MainPage", "AuthorizePrintersV2", Tracker.Instance.LocalContext, Tracker.Instance.AppDeviceModelName, this.Logger);
                                Tracker.Instance.LocalContext.Clear();
                            }
                        }

                    }
                }
                else
                {
                    // Clears the existing list in place, so a caller still holding that list
                    // object sees it empty; nothing happens if there is no list yet.
                    this.AuthorizedClaimedPrinters?.Clear();
                }
            }
            finally
            {
                // Released in a finally so that an exception from FetchToken or from tracking does
                // not block later callers forever.
                WaitSemaphore.Release();
                _gettingClaimedPrinters = false;
            }
            this.Logger?.LogExit(()=> $"return {AuthorizedClaimedPrinters?.Count}");

            return this.AuthorizedClaimedPrinters;
        }
        
        /// <summary>
        /// Counts enabled printers by role. For example, three enabled printers, two Owner (one
        /// with OptimizedConnectivity false) and one Shared, give OwnedCount 2, SharedCount 1 and
        /// OptimizationRequired true. Disabled printers and other roles add nothing, and a null
        /// logonService yields the zero profile.
        /// </summary>
        public async Task<PRINT_ANYWHERE_PROFILE> GetPrintAnywhereProfile(ILogonService logonService)
        {
            this.Logger?.LogEnter("GetPrintAnywhereProfile");

            PRINT_ANYWHERE_PROFILE profile = new PRINT_ANYWHERE_PROFILE(0, 0, false);

            if (logonService != null)
            {
                List<ConnectedRemotePrinter> printers = null;
                // A fetch starts only when the cache is null or empty and no fetch is flagged;
                // otherwise the cached list is counted as it is, even if a fetch is under way.
                if (!_gettingClaimedPrinters && (AuthorizedClaimedPrinters == null || AuthorizedClaimedPrinters?.Count < 1))
                {
                    printers = await GetAuthorizedClaimedPrinters(logonService);
                    this.AuthorizedClaimedPrinters = printers;
                }
          
                if (AuthorizedClaimedPrinters is object)
                {
                    foreach (ConnectedRemotePrinter printer in AuthorizedClaimedPrinters)
                    {
                        if (printer?.Printer_info?.Enabled == true)
                        {
                            var role = printer?.GetRole();

                            if (role == AuthorizedRoles.Owner)
                            {
                                profile.OwnedCount++;

                                // Only owned printers can set OptimizationRequired, and once it is
                                // set, later printers do not reset it.
                                if (printer?.Printer_info?.OptimizedConnectivity == false)
                                    profile.OptimizationRequired = true;
                            }
                            else if (role == AuthorizedRoles.Shared)
                            {
                                profile.SharedCount++;
                            }
                            this.Logger?.LogInfo(LogLevel.Debug, () => $"role:{role}, enabled:{printer?.Printer_info?.Enabled}, optimizedConnectivity:{printer?.Printer_info.OptimizedConnectivity}");
                        }

                    }

                }
                else
                {
                    Logger?.LogInfo(LogLevel.Debug, "AuthorizedClaimedPrinters is null");
                }
            }
            else
            {
                this.Logger?.LogError("(logonService = null)!");
            }
            this.Logger?.LogExit("GetPrintAnywhereProfile");
            return profile;
        }

        /// <summary>
        /// Reads only the cached list and never fetches, so it returns false until the cache has
        /// been filled. It returns true as soon as one entry that is an AuthorizedPrinter lists
        /// "scanToHPCloud" in either Pls.Solutions or Printer_info.Solutions.
        /// </summary>
        public bool IsCloudScanSupported()
        {
            bool isCloudScanSupported = false;

            if (AuthorizedClaimedPrinters?.Count() > 0)
            {
                foreach (var printer in AuthorizedClaimedPrinters)
                {
                    // Entries that are not AuthorizedPrinter become null through the as cast and
                    // fail both pattern checks.
                    if ( (printer as AuthorizedPrinter)?.Pls?.Solutions is ICollection<string> solutions && solutions.Contains("scanToHPCloud"))
                    {
                        isCloudScanSupported = true;
                        break;
                    }
                    if ((printer as AuthorizedPrinter)?.Printer_info?.Solutions is ICollection<string> solutions2 && solutions2.Contains("scanToHPCloud"))
                    {
                        isCloudScanSupported = true;
                        break;
                    }
                }
            }
            return isCloudScanSupported;
        }



        public async Task<string> InitiateIdentityBootstraping(DeviceDataContract ddc, string postcard)
        {
            
            return null;
                        
        }



        /// <summary>
        /// Prepends the dot when it is missing and matches ignoring case, so "PDF" becomes ".PDF"
        /// and maps to "application/pdf". A null extension gives an empty string, while an unknown
        /// extension, or an empty one (which becomes "."), gives "application/octet-stream".
        /// </summary>
        public static string GetMimeType(string extension)
        {
            if (extension == null)
            {
                return string.Empty;
            }

            if (!extension.StartsWith("."))
            {
                extension = "." + extension;
            }
            if (!_mappings.Value.TryGetValue(extension, out string str))
            {
                return "application/octet-stream";
            }
            return str;
        }


        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each extension may appear only once in this
        /// table; the OrdinalIgnoreCase comparer is what makes lookups such as ".JPG" succeed.
        /// </summary>
        private static IDictionary<string, string> BuildPrintableMappings()
        {
            var mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            
            mappings.Add(".bmp", "image/bmp");
            mappings.Add(".doc", "application/msword");
            mappings.Add(".docm", "application/vnd.ms-word.document.macroEnabled.12");
            mappings.Add(".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document");
            mappings.Add(".dot", "application/msword");
            mappings.Add(".dotm", "application/vnd.ms-word.template.macroEnabled.12");
            mappings.Add(".dotx", "application/vnd.openxmlformats-officedocument.wordprocessingml.template");
            mappings.Add(".jpe", "image/jpeg");
            mappings.Add(".jpeg", "image/jpeg");
            mappings.Add(".jpg", "image/jpeg");
            mappings.Add(".pdf", "application/pdf");
            mappings.Add(".png", "image/png");
            mappings.Add(".pps", "application/vnd.ms-powerpoint");
            mappings.Add(".ppsm", "application/vnd.ms-powerpoint.slideshow.macroEnabled.12");
            mappings.Add(".ppsx", "application/vnd.openxmlformats-officedocument.presentationml.slideshow");
            mappings.Add(".ppt", "application/vnd.ms-powerpoint");
            mappings.Add(".pptm", "application/vnd.ms-powerpoint.presentation.macroEnabled.12");
            mappings.Add(".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation");
            mappings.Add(".tif", "image/tiff");
            mappings.Add(".tiff", "image/tiff");
            mappings.Add(".xla", "application/vnd.ms-excel");
            mappings.Add(".xlam", "application/vnd.ms-excel.addin.macroEnabled.12");
            mappings.Add(".xlc", "application/vnd.ms-excel");
            mappings.Add(".xld", "application/vnd.ms-excel");
            mappings.Add(".xlk", "application/vnd.ms-excel");
            mappings.Add(".xll", "application/vnd.ms-excel");
            mappings.Add(".xlm", "application/vnd.ms-excel");
            mappings.Add(".xls", "application/vnd.ms-excel");
            mappings.Add(".xlsb", "application/vnd.ms-excel.sheet.binary.macroEnabled.12");
            mappings.Add(".xlsm", "application/vnd.ms-excel.sheet.macroEnabled.12");
            mappings.Add(".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            mappings.Add(".xlt", "application/vnd.ms-excel");
            mappings.Add(".xltm", "application/vnd.ms-excel.template.macroEnabled.12");
            mappings.Add(".xltx", "application/vnd.openxmlformats-officedocument.spreadsheetml.template");
            mappings.Add(".xlw", "application/vnd.ms-excel");

            var types = mappings;
            // The pairs are copied with ToList first because adding to a Dictionary while
            // enumerating it throws InvalidOperationException. Each MIME type is then added as a
            // key mapping back to an extension; the first pair enumerated for a type wins, and
            // ContainsKey skips the rest. For example, "image/jpeg" maps back to only one of
            // ".jpe", ".jpeg" and ".jpg".
            foreach (var type in types.ToList())
            {
                if (!types.ContainsKey(type.Value))
                {
                    types.Add(type.Value, type.Key);
                }
            }
            return types;
        }
    }
}
