namespace IXVEVO.HpConnected
{
    using IXVEVO.ExtensionsVm.Conventions;
    using IXVEVO.CoreVm;
    using IXVEVO.Jarvis.Logger;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Foundation;
    using IXVEVO.Jarvis.SysUtils;
    using IXVEVO.Jarvis.Http;
    using IXVEVO.Jarvis.Storage.Credentials;

    /// <summary>
    /// Instant Ink utility methods for IXVEVO BSS authentication
    /// </summary>
    public class HpcInstantInk : IHpcInstantInk
    {
        /// <summary>
        /// To get an app wide handle to the logger
        /// </summary>
        private readonly ILogHelper _logger;

        /// <summary>
        /// HTTP provider
        /// </summary>
        private readonly IHttpProvider _httpProvider;

        /// <summary>
        /// IXVEVO system utilities provider
        /// </summary>
        private readonly IHPSystemUtilities _hpSystemUtilities;

        /// <summary>
        /// Constructor for HpcInstantInk
        /// </summary>
        /// <param name="httpProvider">IHttpProvider object</param>
        /// <param name="hpSystemUtilities">IHPSystemUtilities object</param>
        /// <param name="logger">To get an app wide handle to the logger</param>
        public HpcInstantInk(IHttpProvider httpProvider, IHPSystemUtilities hpSystemUtilities, ILogHelper logger = null)
        {
            _httpProvider = httpProvider;
            if (_httpProvider == null)
            {
                // The reported parameter name is the field name, not the constructor argument's.
                throw new ArgumentNullException("_httpProvider");
            }

            _hpSystemUtilities = hpSystemUtilities;
            if (_hpSystemUtilities == null)
            {
                throw new ArgumentNullException("_hpSystemUtilities");
            }

            // The logger is optional. Every log call uses ?. so a null logger just silences
            // output.
            _logger = logger;
        }

        /// <summary>
        /// To get the least cost plan in cents 
        /// </summary>
        /// <param name="region"> to specify the region code </param>
        /// <param name="user"> to specify the user information </param>
        /// <returns> integer value </returns>
        public async Task<int> GetLeastCostPlanPriceInCents(string region = null, UserCredential user = null)
        {
            _logger?.LogEnter(() => "GetLeastCostPlanPriceInCents region = " + region);
            // Initialize a minimum value
            var minOffer = 0;
            // This call sits outside the try, so a malformed base URL surfaces to the caller as a
            // UriFormatException from GetAsync.
            string availablePlans = await GetAvailablePlans(region, "consumer", user);
            try
            {
                // availablePlans is null when there is no user or the request failed. Parse then
                // throws and the catch keeps minOffer at 0, so 0 means no price was found, not a
                // free plan.
                JObject availableOffers = JObject.Parse(availablePlans);
                // Query the BSS response using JSON YAN support
                if (availableOffers != null)
                {
                    // Query the minimum offer value using Select Tokens function
                    minOffer = availableOffers.SelectTokens(@"$.offerInfo.offer[*].*.plan[*].priceCents").Min((offer) => (int)offer);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogException("GetLeastCostPlanPriceInCents : Exception parsing GetAvailablePlans", ex);
            }

            _logger?.LogExit(() => "GetLeastCostPlanPriceInCents minOffer = " + minOffer);

            // 0 is returned both when no plans were found and when parsing failed.
            return minOffer;
        }

        /// <summary>
        /// To get the enrollment or dashboard instantInkURL from the BSS response
        /// </summary>
        /// <param name="auth">contains the userid and password</param>
        /// <returns>A task returning a string object</returns>
        public async Task<string> GetInstantInkDashboard(KeyValuePair<string, string> auth)
        {
            _logger?.LogEnter("GetInstantInkDashboard ");

            // Populate an initial value instant ink URI
            string dashboardUri = string.Empty;
            // Only a default pair, with null key and value, is rejected. A pair with empty strings
            // passes here, but GetAsync then sends no authorization header.
            if (!auth.Equals(default(KeyValuePair<string, string>)))
            {
                // The app's short version from the main bundle's Info.plist is appended to the
                // client id, giving requester=<client id>_<version>.
                string appVersion = NSBundle.MainBundle.InfoDictionary[new NSString("CFBundleShortVersionString")].ToString();
                string instantInkUrl = CommonConventionsPerServer.Singleton.INSTANT_INK_BASE_URL + "api/users/dashboard?requester=" + CommonConventionsPerServer.Singleton.HPC_CLIENT_ID + "_" + appVersion;
                string dashboardResponse = await this.GetAsync(auth, instantInkUrl, false);
                // A failed request leaves this null, so callers see "" only when credentials were
                // missing.
                dashboardUri = dashboardResponse;
            }
            else
            {
                _logger?.LogError("cannot GetInstantInkDashboard no credentials");
            }

            _logger?.LogExit(() => "GetInstantInkDashboard dashboardUri = " + dashboardUri);

            return dashboardUri;
        }

        /// <summary>
        /// Get printer cloud ID corresponding to the provided printer serialnumber
        /// </summary>
        /// <param name="serialNumber">string printer serialnumber</param>
        /// <param name="printersList">XML object</param>
        /// <returns>printer's cloud id as string</returns>
        public string GetCloudPrinterId(string serialNumber, string printersList)
        {
            _logger?.LogEnter(() => "GetCloudPrinterId matching serialNumber = " + serialNumber + " from a list");
            string printerCloudId = string.Empty;

            // Check for serialnumber and XML object
            if (!string.IsNullOrEmpty(serialNumber) && !string.IsNullOrEmpty(printersList))
            {
                // If the inputs pass but no match is found, the out parameter overwrites the empty
                // default with null. So the caller gets "" only for empty inputs and null for no
                // match.
                this.ParsePrintersList(printersList, serialNumber, out printerCloudId);
            }

            _logger?.LogExit(() => "GetCloudPrinterId printerCloudId=" + printerCloudId);

            return printerCloudId;
        }

        /// <summary>
        /// To evaluate the input device is subscribed for instant ink service or not
        /// </summary>
        /// <param name="currentDevice">data contract object</param>
        /// <param name="printersList">string parameter</param>
        /// <returns>boolean</returns>
        public bool IsDeviceSubscribed(SmartAppDeviceDataContract currentDevice, string printersList)
        {
            _logger?.LogEnter("IsDeviceSubscribed ");
            bool isSubscribed = false;

            // Check whether the profile is not null, XMLobject is not empty and serialnumber is not null
            if (currentDevice != null && !string.IsNullOrEmpty(printersList) && !string.IsNullOrEmpty(currentDevice.SerialNumber))
            {
                _logger?.LogInfo(LogLevel.Detail, () => "IsDeviceSubscribed  matching currentDevice = " + currentDevice.SerialNumber + " from a list");
                string printerCloudId;
                // The cloud id can be set even when the printer is not subscribed. The two results
                // are parsed independently.
                isSubscribed = this.ParsePrintersList(printersList, currentDevice.SerialNumber, out printerCloudId);

                // If cloudid is not null then assigning cloudid to current printer
                if (!string.IsNullOrEmpty(printerCloudId))
                {
                    // An existing PrinterCloudId is kept when the list yields no id.
                    currentDevice.PrinterCloudId = printerCloudId;
                }

                _logger?.LogInfo(LogLevel.Detail, () => "IsDeviceSubscribed returns currentDevice.PrinterCloudId = " + currentDevice.PrinterCloudId);
            }
            else
            {
                _logger?.LogError("cannot get IsDeviceSubscribed no serial number or empty printerslist");
            }

            _logger?.LogExit(() => "IsDeviceSubscribed is " + isSubscribed);

            return isSubscribed;
        }

        /// <summary>
        /// To get the instant ink learn more uri
        /// </summary>
        /// <param name="baseInstantInkUri">instant ink uri</param>
        /// <param name="isPrompt">boolean</param>
        /// <param name="triggeredByInstantInkTile">boolean</param>
        /// <returns>string object</returns>
        public string GetLearnMoreUri(string baseInstantInkUri, bool isPrompt, bool triggeredByInstantInkTile = true)
        {
            string learnMoreUri;
            _logger?.LogEnter(() => "GetLearnMoreUri base = " + baseInstantInkUri + " coming from " + (isPrompt ? "LOI Prompt" : "tile click"));

            // Check whether the base instant ink URI is  empty or not
            if (string.IsNullOrEmpty(baseInstantInkUri))
            {
                // Null or empty falls back to the configured base URL. The base must not already
                // carry a query, because the tracking parameter is appended with '?'.
                baseInstantInkUri = CommonConventionsPerServer.Singleton.INSTANT_INK_BASE_URL;
            }

            // preform the operation based on "isPrompt"
            if (isPrompt)
            {
                learnMoreUri = baseInstantInkUri + "?jumpid=in_r11549_win10suppliespopup_040116&loi=true";
            }
            else
            {
                if (triggeredByInstantInkTile)
                {
                    learnMoreUri = baseInstantInkUri + "?jumpID=in_r11549_ii2_winhpsmart_tile_062018";
                }
                else
                {
                    learnMoreUri = baseInstantInkUri + "?jumpID=in_r11549_ii2_winhpsmart_menu_062018";
                }
            }

            _logger?.LogExit(() => "GetLearnMoreUri returns " + learnMoreUri);

            return learnMoreUri;
        }

        /// <summary>
        /// To get the enrollment's webpage
        /// </summary>
        /// <param name="baseInstantInkUri">string uri</param>
        /// <returns>string type</returns>
        public string GetEnrollmentWebpageUri(string baseInstantInkUri)
        {
            string enrollUri;
            _logger?.LogEnter(() => "GetEnrollmentWebpageUri base = " + baseInstantInkUri);

            // Check whether the enrollment's instant ink uri is empty or not
            if (string.IsNullOrEmpty(baseInstantInkUri))
            {
                // Same fallback as GetLearnMoreUri. The base must have no query string of its own.
                baseInstantInkUri = CommonConventionsPerServer.Singleton.INSTANT_INK_BASE_URL;
            }

            enrollUri = baseInstantInkUri + "?jumpID=in_r11549_hpc_ii2_Win8tile_100914";

            _logger?.LogExit(() => "GetEnrollmentWebpageUri returns " + enrollUri);

            return enrollUri;
        }

        /// <summary>
        /// To get Instant ink site's disclamers uri
        /// </summary>
        /// <returns>string uri</returns>
        public string GetDisclaimersUri()
        {
            return "http://www.ink-service.example/disclaimers";
        }

        /// <summary>
        /// To get Promotion uri based on the promotion boolean value
        /// </summary>
        /// <param name="isPromotion">boolean parameter</param>
        /// <returns> string type return </returns>
        public string GetPromotionUri(bool isPromotion)
        {
            _logger?.LogEnter("GetLearnMoreUri base = " + CommonConventionsPerServer.Singleton.INSTANT_INK_BASE_URL + " coming from " + (isPromotion ? "Promo popup" : "supply details link click"));
            if (isPromotion)
            {
                return CommonConventionsPerServer.Singleton.INSTANT_INK_BASE_URL + "?jumpid=in_r11549_win10suppliespopup_040116&loi=true";
            }
            else
            {
                return CommonConventionsPerServer.Singleton.INSTANT_INK_BASE_URL + "?jumpid=in_r11549_win10suppliespermanentlink_040116&loi=true";
            }
        }
        #region Private methods

        /// <summary>
        /// Gets HTTP response for a specified URI and authorization type : Basic/Bearer
        /// </summary>
        /// <param name="authorization">authorization as Bearer access_token</param>
        /// <param name="uriString">URI string</param>
        /// <param name="isXml">set true if XML response is required</param>
        /// <returns> string object with response </returns>
        private async Task<string> GetAsync(KeyValuePair<string, string> authorization, string uriString, bool isXml = false)
        {
            string returnStringValue = null;
            _logger?.LogEnter(() => "GetAsync " + uriString);

            // This constructor throws on a malformed string before the try below, so the caller
            // sees that error instead of a logged one.
            Uri uri = new Uri(uriString);

            // Initialize the capability
            _httpProvider.InitializeProtocolCapability(uri, true);

            // Setting port 80 explicitly because we are not able to get connected to server if we use default port 443 
            _httpProvider.Port = 80;

            // Http timeout
            _httpProvider.Timeout = TimeSpan.FromSeconds(30L);

            _httpProvider.ExpectContinueHeader = false;

            // Check for the authorization 
            if (!string.IsNullOrEmpty(authorization.Key))
            {
                // With an empty key, the provider keeps whatever authorization header it already
                // held. These settings are written to the shared provider and persist after this
                // call.
                _httpProvider.AuthorizationHeader = authorization;
            }

            // Check to remove the content type for the Http client
            if (_httpProvider.DefaultRequestHeaders.ContainsKey("ContentType"))
            {
                _httpProvider.DefaultRequestHeaders.Remove("ContentType");
            }

            // Any failure here, including a non-success status from EnsureSuccessStatusCode, is
            // logged, and null is returned instead of throwing.
            try
            {
                using (var response = await _httpProvider.GetAsync(uri, CancellationToken.None))
                {
                    if (response != null)
                    {
                        // Ensure response got success http status code
                        response.EnsureSuccessStatusCode();

                        _logger?.LogInfo(LogLevel.Detail, "GetAsync:GetAsync():  success ");
                        if (response.Content != null)
                        {
                            string stringVal = await response.Content.ReadAsStringAsync();
                            returnStringValue = stringVal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogException("GetAsync not successful", ex);
            }

            _logger?.LogExit(() => "GetAsync " + returnStringValue);

            return returnStringValue;
        }

        /// <summary>
        /// To get the available plans for instant ink subscription
        /// </summary>
        /// <param name="region"> region code </param>
        /// <param name="planType"> subscription type </param>
        /// <param name="user"> contains user credential </param>
        /// <returns> string type </returns>
        private async Task<string> GetAvailablePlans(string region = null, string planType = null, UserCredential user = null)
        {
            // Check for credential information
            if (user != null)
            {
                // eg: <base url>api/offers?region=US&type=consumer&default=true
                string instantInkUri = CommonConventionsPerServer.Singleton.INSTANT_INK_BASE_URL + "api/offers";

                if (!string.IsNullOrEmpty(region))
                {
                    // Only the exact upper-case code "GB" is rewritten to "UK". Every other
                    // region, including "gb", is sent unchanged.
                    if (region == "GB")
                    {
                        region = "UK";
                    }

                    instantInkUri = instantInkUri + "?region=" + region;
                }

                if (!string.IsNullOrEmpty(planType))
                {
                    // The separator depends on whether a query already exists. With region US and
                    // type consumer, the result is
                    // api/offers?region=US&type=consumer&default=true. With no region, it is
                    // api/offers?type=consumer&default=true.
                    instantInkUri = instantInkUri + (instantInkUri.Contains("?") ? "&" : "?") + "type=" + planType;
                }

                instantInkUri = instantInkUri + (instantInkUri.Contains("?") ? "&" : "?") + "default=true";

                // The credential's Value is sent as the Bearer token. A null result from GetAsync
                // flows back unchanged.
                return await this.GetAsync(new KeyValuePair<string, string>("Bearer", user.Value), instantInkUri);
            }
            else
            {
                _logger?.LogError("GetAvailablePlans no credentials");
            }

            return null;
        }

        /// <summary>
        /// To parse XML data into cloud id and subscription configuration
        /// </summary>
        /// <param name="printersList">XML object as input</param>
        /// <param name="serialNumber">printers serialnumber</param>
        /// <param name="printerCloudId">cloud id as string null by default</param>
        /// <returns>boolean type</returns>
        private bool ParsePrintersList(string printersList, string serialNumber, out string printerCloudId)
        {
            XNamespace ns;
            bool subscribed = false;
            printerCloudId = null;

            // Check for XML object and serial number is not null
            if (!string.IsNullOrEmpty(printersList) && !string.IsNullOrEmpty(serialNumber))
            {
                try
                {
                    XElement printers = XElement.Parse(printersList);
                    ns = printers.GetDefaultNamespace();

                    // Check for xml name space
                    if (!string.IsNullOrEmpty(ns.ToString()))
                    {
                        // A Printer element without a PrinterSerialNumber child makes Element()
                        // return null. The resulting exception abandons the whole list, not just
                        // that printer.
                        List<XElement> matchedtags = printers.Descendants(ns + "Printer")
                            .Where(printer => printer.Element(ns + "PrinterSerialNumber").Value.Equals(serialNumber))
                            .ToList();

                        // Cloudid parsing logic
                        List<string> ids = matchedtags.Descendants(ns + "PrinterId").Select(id => id.Value).ToList();
                        // First() throws when no Printer has this serial or it has no PrinterId,
                        // and the catch leaves printerCloudId null. Only the first matching
                        // printer's id is used.
                        if (ids != null && !string.IsNullOrEmpty(ids.First()))
                        {
                            printerCloudId = ids.First();
                        }

                        // subscription config parsing logic
                        var configprinters = matchedtags.Descendants(ns + "InkSubscriptionV2").Select(config => config.Value);
                        // First() throws when the matched printers have no InkSubscriptionV2
                        // element, and the catch then leaves subscribed false. Any cloud id found
                        // above is kept. The value matches "true" in any letter case, because both
                        // sides are lowered before the ordinal compare.
                        if (string.Compare(configprinters.First().ToLowerInvariant(), bool.TrueString.ToLowerInvariant(), StringComparison.Ordinal) == 0)
                        {
                            subscribed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogException("Exception occurs in ParsePrintersList", ex);
                }
            }
            else
            {
                _logger?.LogError("ParsePrintersList empty printers list or serial number");
            }

            return subscribed;
        }

        #endregion
    }
}
