/*
 * Finds the download link for a printer's full-feature software by querying a GPS solutions
 * service, and falls back to a printer-install-wizard page when the service offers none.
 * UpdateDownloadSoftwareInfo builds a request path from the selected device, the system language
 * and the region. It then calls GetJsonFromGpsString up to three times, and each call may rewrite
 * GetUriString and LangCode to a substitute language before the next. The result lands in
 * DownloadUriString, and IsPiwUrl marks when it is the fallback. Other bindable properties drive a
 * message dialog whose text comes from the Support resource strings.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.SupportVm;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;
using System.Threading.Tasks;
using System.Threading;


namespace IXVEVO.ExtensionsVm.SupportVm
{
    public class GpsViewModel : BindableBase, IGetFullFeatureSoftware
    {
        readonly IHttpProvider _httpProvider;
        readonly IDeviceManager _deviceManager;
        readonly IResourceInstance _resourceInstance;
        bool _waitingForData;
        /// <summary>
        /// True only when DownloadUriString holds the wizard fallback rather than a link from the
        /// service; it is reset at the start of each update.
        /// </summary>
        bool _isPiwUrl = false;

        bool _showMsgDialog = false;
        bool _showContinueButton = false;
        bool _showCancelButton = false;
        string _msgTitle;
        string _msgText;

        /// <summary>
        /// When the wizard's resource language code equals this value, ConstructPiwUri appends the
        /// region parameter below.
        /// </summary>
        const string ARABIC_LANGUAGE_CODE = "ar";
        const string ARABIC_LANGUAGE_URI_PARAMS = "&h_cc=emea_middle_east";

        /// <summary>
        /// Path and query of the current GPS request; GetJsonFromGpsString rewrites its lc and cc
        /// values between attempts, so after an update it shows the last language tried.
        /// </summary>
        public string GetUriString { get; set; }

        public string DownloadUriString { get; set; }

        public ILogHelper Logger { get; set; }

        public DeviceDataContract CurrentDevice { get; set; }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        public bool ShowMsgDialog
        {
            get { return _showMsgDialog; }
            set { SetProperty(ref _showMsgDialog, value); }
        }

        public bool ShowContinueButton
        {
            get { return _showContinueButton; }
            set { SetProperty(ref _showContinueButton, value); }
        }

        public bool ShowCancelButton
        {
            get { return _showCancelButton; }
            set { SetProperty(ref _showCancelButton, value); }
        }

        public string MsgTitle
        {
            get { return _msgTitle; }
            set { SetProperty(ref _msgTitle, value); }
        }

        public string MsgText
        {
            get { return _msgText; }
            set { SetProperty(ref _msgText, value); }
        }

        public bool IsPiwUrl
        {
            get { return _isPiwUrl; }
            set { SetProperty(ref _isPiwUrl, value); }
        }

        /// <summary>
        /// Starts as the system language but is overwritten with no, es or cs when a retry switches
        /// language, and later GetGpsUriString calls use the changed value.
        /// </summary>
        public string LangCode { get; set; }

        public string CountryCode { get; set; }

        /// <summary>
        /// Rejects a null device manager or system info; the device is read from SelectedItem once
        /// here, so GetGpsUriString does not see a later selection until CurrentDevice is set
        /// again.
        /// </summary>
        public GpsViewModel(IDeviceManager deviceManager, IHttpProvider httpProvider, ISystemInfo sysInfo, ILogHelper logger)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }
            if (sysInfo == null)
            {
                throw new ArgumentNullException("sysInfo");
            }

            // May be null; GetString covers that by returning an empty string.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Support);

            _httpProvider = httpProvider;
            _httpProvider.Logger = logger;
            _deviceManager = deviceManager;
            CurrentDevice = _deviceManager.SelectedItem;

            LangCode = sysInfo.GetCurrentLanguage();
            CountryCode = sysInfo.GetCurrentRegion().ToLower();

            // Starts empty because UpdateDownloadSoftwareInfo reads an empty value as "no link
            // found yet".
            DownloadUriString = string.Empty;
            Logger = logger;
        }

        /// <summary>
        /// Case-insensitive check against eight language codes; for these, a NOT SUPPORTED reply
        /// leads to a retry in English.
        /// </summary>
        bool IsUnsupportedLanguage(string langCode)
        {
            bool bne = false;

            string tmp = langCode.ToLower();

            if (tmp == "es" || tmp == "hr" || tmp == "no" || tmp == "nb" || tmp == "ro" || tmp == "sk" || tmp == "ca" || tmp == "sl")
            {
                bne = true;
            }
            return bne;
        }

        /// <summary>
        /// Runs a full update and returns the resulting link, which is the wizard URL if the
        /// service supplied none.
        /// </summary>
        public async Task<string> GetDownloadSoftwareInfo()
        {
            await UpdateDownloadSoftwareInfo();
            return DownloadUriString;
        }

        public async Task UpdateDownloadSoftwareInfo()
        {
            IsPiwUrl = false;
            bool bAgainForUnSupportedLanguage = false;

            GetUriString = GetGpsUriString(CurrentDevice);
            Logger?.LogInfo(LogLevel.Info, () => $"Get GPS Uri = [{GetUriString}]");

            // At most three attempts; for example lc=ca with cc=fr is first rewritten to
            // lc=es&cc=es, a second NOT SUPPORTED turns es into en, and the third call asks in
            // English. Each retry runs only while no link has been found and the previous attempt
            // asked for one.
            bAgainForUnSupportedLanguage = await GetJsonFromGpsString();
            if (string.IsNullOrEmpty(DownloadUriString) && bAgainForUnSupportedLanguage)
            {
                bAgainForUnSupportedLanguage = await GetJsonFromGpsString();
            }
            if (string.IsNullOrEmpty(DownloadUriString) && bAgainForUnSupportedLanguage)
            {
                bAgainForUnSupportedLanguage = await GetJsonFromGpsString();
            }

            // No usable link after all attempts, so the wizard page is used and flagged through
            // IsPiwUrl.
            if (string.IsNullOrEmpty(DownloadUriString))
            {
                IsPiwUrl = true;
                DownloadUriString = ConstructPiwUri();
            }
            Logger?.LogInfo(LogLevel.Info, () => $"Download GPS Uri = [{DownloadUriString}]");
        }

        async Task<bool> GetJsonFromGpsString()
        {
            bool bAgain = false;
            // The provider is reconfigured on every attempt with host, port 443 and a 30-second
            // timeout, while GetUriString supplies only the path and query.
            _httpProvider.InitializeProtocolCapability(new Uri("https://gps.example"), true);
            _httpProvider.Port = 443;
            _httpProvider.Timeout = new TimeSpan(0, 0, 30);
            try
            {
                // A body that is not a JSON array makes Parse throw; the catch below logs it and
                // the method returns false.
                JArray solutions = JArray.Parse(await (await _httpProvider.GetAsync(GetUriString, CancellationToken.None)).Content.ReadAsStringAsync());
                if (solutions != null && solutions.Count > 0)
                {
                    bool bFind = false;
                    string solutionType = null;
                    // Entries are read in order. The first whose Type contains FULL but not FULLFW
                    // supplies FtpURL and ends the loop, while each NOT SUPPORTED entry clears the
                    // link and decides whether another attempt is wanted.
                    foreach (var entry in solutions.Children<JObject>())
                    {
                        if (bFind)
                            break;
                        if (entry.ContainsKey("Type")) { solutionType = (string)entry["Type"]; }
                        Logger?.LogInfo(LogLevel.Info, () => $"Download GPS solution type = [{solutionType}]");
                        if (solutionType.Equals("NOT SUPPORTED"))
                        {
                            DownloadUriString = "";

                            // nb is retried as no; because no is in the unsupported list, a
                            // further NOT SUPPORTED reply moves it on to en.
                            if (GetUriString.Contains("&lc=nb"))
                            {
                                // support for specific Norwegian (Norwegian Bokmal)
                                Logger?.LogInfo(LogLevel.Info, $"try again with lc=no for NOB");
                                GetUriString = GetUriString.Replace("&lc=nb", "&lc=no");
                                LangCode = "no";
                                bAgain = true;
                            }
                            else if(GetUriString.Contains("&lc=ca"))
                            {
                                // support for Spanish Catalan, first-attempt
                                Logger?.LogInfo(LogLevel.Info, $"try again with lc=es for Spanish");
                                // lc and cc are swapped together, so the match needs the exact
                                // lc=ca&cc= sequence that GetGpsUriString built.
                                GetUriString = GetUriString.Replace("&lc=ca" + "&cc=" + CountryCode, "&lc=es&cc=es");

                                LangCode = "es";
                                bAgain = true;
                            }
                            else if (GetUriString.Contains("&lc=sk"))
                            {
                                // support for Slovak, using Czech
                                Logger?.LogInfo(LogLevel.Info, $"try again with lc=cs for Czech");
                                GetUriString = GetUriString.Replace("&lc=sk" + "&cc=" + CountryCode, "&lc=cs&cc=cz");

                                LangCode = "cs";
                                bAgain = true;
                            }
                            else
                            {
                                // For any other language, only codes in the unsupported list that
                                // still appear in the path switch to en; otherwise no retry is
                                // requested.
                                string lc_param = "&lc="+LangCode;
                                Logger?.LogInfo(LogLevel.Info, () => $"Language code {lc_param}");
                                if( IsUnsupportedLanguage(LangCode) )
                                {
                                    // for unsupported language
                                    if (GetUriString.Contains(lc_param))
                                    {
                                        Logger?.LogInfo(LogLevel.Info, () => $"try again with lc=en for unsuppoted Language {lc_param}");
                                        GetUriString = GetUriString.Replace(lc_param, "&lc=en");
                                        bAgain = true;
                                    }
                                    else
                                    {
                                        bAgain = false;
                                        Logger?.LogInfo(LogLevel.Info, () => $"GetUriString {GetUriString} dont contain {lc_param}");
                                    }
                                }
                                else
                                {    
                                   bAgain = false;
                                   Logger?.LogInfo(LogLevel.Info, () => $"A supported language {LangCode}");
                                }
                            }
                        }
                        else if (solutionType.Contains("FULL") && !solutionType.Contains("FULLFW"))
                        {
                            DownloadUriString = solutionType = (string)entry["FtpURL"];
                            bFind = true;
                        }

                    }
                }
                else
                {
                    Logger?.LogError("Get GPS failed to parse response Array");
                }
            }
            catch (Exception e)
            {
                Logger?.LogException(()=> e.Message, e);
            }
            // Carries the retry decision of the last NOT SUPPORTED entry processed, and stays
            // false if no such entry asked for a retry.
            return bAgain;
        }

        /// <summary>
        /// Builds the wizard link from the localized language code in the Support resources; for
        /// example ar yields h_lang=ar and ends with
        /// &amp;h_keyword=dg-PIW&amp;h_cc=emea_middle_east, while any other code ends at dg-PIW.
        /// </summary>
        string ConstructPiwUri()
        {
            var piwLanguageCode = _resourceInstance.GetString("PrinterInstallWizardLanguageCode");
            var piwUrlParams = string.Empty;

            var piwPageType = "s-926";
            var hClient = "s-h-e019-1";

            if (piwLanguageCode.Equals(ARABIC_LANGUAGE_CODE))
            {
                piwUrlParams = ARABIC_LANGUAGE_URI_PARAMS;
            }

            var piwUrl = string.Format("http://piw.example/apps/Nav?h_pagetype={0}&h_lang={1}&h_client={2}&h_keyword=dg-PIW{3}", piwPageType, piwLanguageCode, hClient, piwUrlParams);

            return piwUrl;
        }

        /// <summary>
        /// Sets the title and message before raising ShowMsgDialog; the message is the second-page
        /// text formatted with the selected device's model name, followed by a space and the help
        /// text.
        /// </summary>
        public void ShowMsgDlg()
        {
            MsgTitle = GetString("GetSoftware_SecondPageTitle");
            MsgText = string.Format(GetString("GetSoftware_SecondPageMessage1"), _deviceManager.SelectedItem.ModelName);
            MsgText = MsgText + " " + GetString("GetSoftware_SecondPageHelp");
            ShowMsgDialog = true;
            ShowCancelButton = true;
            ShowContinueButton = true;
        }

        /// <summary>
        /// Returns an empty string when no Support resource instance was registered.
        /// </summary>
        public string GetString(string id)
        {
            if (_resourceInstance != null)
            {
                return _resourceInstance.GetString(id);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Identifies the device by the first non-empty value among product number, model series
        /// name and model name; if all are empty it logs an error and returns a path with only the
        /// language and country.
        /// </summary>
        string GetGpsUriString(DeviceDataContract device)
        {
            var client = @"PrtCtrl-01";

            var gpsParams = $"&lc={LangCode}" + $"&cc={CountryCode}";

            var uri = @"/ediags/solutions/software/v2?client=" + client + "&os=Windows NT 6.3" + gpsParams;

            // If the product number is missing, the GPS service uses the modelName parameter as an alternative.
            if (!string.IsNullOrEmpty(device?.ProductNumber))
            {
                uri += "&productNumber=" + device.ProductNumber;
            }
            else if (!string.IsNullOrEmpty(device?.ModelSeriesName))
            {
                uri += "&modelName=" + device.ModelSeriesName;
            }
            else if (!string.IsNullOrEmpty(device?.ModelName))
            {
                string tmp = CurrentDevice?.ModelName;
                // Model names that, in lowercase, start with neither listed prefix get a fixed
                // prefix, so "Model 9" becomes "IXVEVO Model 9".
                if (tmp != null && !tmp.ToLower().StartsWith("hp") && !tmp.ToLower().StartsWith("velvito-packard"))
                {
                    tmp = "IXVEVO " + tmp;
                }

                uri += "&modelName=" + tmp;
            }
            else
            {
                Logger?.LogError(() => $"ProductNumber, ModelSeriesName, and ModelName were all null or empty for device = {CurrentDevice?.DisplayName}");
            }

            return uri;
        }
    }
}
