/*
 * Finds promotional alerts for the selected printer on a remote message service, then shows them
 * and archives the ones the user removes. CheckForPromotions runs only when the opt-in setting is
 * true. It creates a fresh reference id and registers the device, first with LEDM trees read from
 * the printer and, if that fails, with a JSON request that carries no LEDM data; it then counts
 * the messages. GetPromotionMessageList fetches the messages and wires each one up, and
 * UpdateUiForPromotions then chooses between an error flag and navigation. Every request goes
 * through one shared IHttpProvider, which InitializeProvider reconfigures before each post, and
 * requestor data is computed once and then reused.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.ObjectModel;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.ExtensionViewModels.CommonUi;


namespace IXVEVO.ExtensionsVm.VirtualAlerts
{
    /// <summary>
    /// Handle Virtual Alerts lifecycle.
    /// </summary>
    public class VirtualAlertsViewModel : BindableBase, IVirtualAlerts
    {
        /// <summary>
        /// Sent as the value of the "action" message property in both registration requests;
        /// GetActionType maps the ActionType enum onto these two strings.
        /// </summary>
        private const string ACTION_TYPE_PRINTER_SELECTED = "PrinterSelected";
        private const string ACTION_TYPE_SUPPLIES_SELECTED = "SuppliesSelected";
        /// <summary>
        /// Upper bound on tree names in StartMessageNotificationSystem. A list longer than 8 makes
        /// it return false without sending anything, so CheckForPromotions falls back to the
        /// request without LEDM data.
        /// </summary>
        private const int MAX_LEDM_REQUEST_LIMIT = 8;

        // Message Notification System constants
        private const string BOUNDARY = "f871385de74c4198b06f5f403b5c4992";

        // LEDM List Request constants
        //  <?xml version="1.0" encoding="UTF-8"?>
        //  <ROUTE_RESPONSE><VERSION>1.0</VERSION><ACTION><ACTION_TYPE>LEDMListResponse</ACTION_TYPE><ACTION_PARAMETERS>
        //  <ACTION_PARAMETER name="PayloadData">
        //    <ACTION_PARAMETER_VALUES>
        //      <ACTION_PARAMETER_VALUE>DevMgmt/ConsumableConfigDyn.xml</ACTION_PARAMETER_VALUE>
        //      <ACTION_PARAMETER_VALUE>DevMgmt/ConsumableInfoDyn.xml</ACTION_PARAMETER_VALUE></ACTION_PARAMETER_VALUES></ACTION_PARAMETER>
        //      </ACTION_PARAMETERS></ACTION></ROUTE_RESPONSE>
        private const string LEDM_LIST_ID = "SSEventManager/EventManager";
        /// <summary>
        /// Element and attribute names that ExtractLEDMTreesListFromXML uses, level by level, to
        /// walk down to the tree names in the ROUTE_RESPONSE sample above.
        /// </summary>
        private const string LEDM_LIST_ACTION_TYPE = "ACTION_TYPE";
        private const string LEDM_LIST_ACTION_PARAMETERS = "ACTION_PARAMETERS";
        private const string LEDM_LIST_ACTION_PARAMETER = "ACTION_PARAMETER";
        private const string LEDM_LIST_ACTION_PARAMETER_NAME = "name";
        private const string LEDM_LIST_ACTION_PARAMETER_VALUES = "ACTION_PARAMETER_VALUES";
        private const string LEDM_LIST_ACTION_PARAMETER_VALUE = "ACTION_PARAMETER_VALUE";
        /// <summary>
        /// Relative path appended to _mnsBaseUrl by both registration methods, with and without
        /// LEDM data.
        /// </summary>
        private const string BUILD_WITH_REFERENCE_ID = @"api/v2/events/buildwithreferenceid";
        private const string TEST_REF_ID = "25c90575-81f4-452b-a3bd-a2e006a3ec81";

        // Specify the message status types for count and list queries
        //    0 - All
        //    1 - Not Supported
        //    2 - Not Supported
        //    3 - New
        //    4 - Counted
        //    5 - Listed
        //    6 - Read

        // MNS Services
        private const string MESSAGES_COUNT = @"api/v1/messages/count";
        private const string MESSAGES_LIST = @"api/v1/messages/list";
        private const string MESSAGE_DETAILS = @"api/v2/messages";
        /// <summary>
        /// These two pieces form each message's content URL in GetPromotionMessageList: base URL +
        /// this path + message id + "&amp;x-api-key=" + the app key.
        /// </summary>
        private const string DYNAMIC_CONTENT = "api/v2/dynamiccontent?messageStoreId=";
        private const string DYNAMIC_CONTENT_API_KEY_PARAM = "&x-api-key=";
        /// <summary>
        /// Relative path on the MNS base URL that ArchiveMessage posts to.
        /// </summary>
        private const string ARCHIVE_MESSAGE = @"api/v2/messages/archive";

        // Setting name for VA Promotions
        public const string VIRTUAL_ALERTS_PROMO_OPTIN_SETTING_NAME = "VirtualAlertsPromoOptin";
        /// <summary>
        /// Used both as Content-Type values on posted bodies and as Accept header values set
        /// through the shared HTTP provider.
        /// </summary>
        public const string DATA_TYPE_XML = "application/xml";
        public const string DATA_TYPE_MULTIPART = "multipart/mixed";
        public const string DATA_TYPE_JSON = "application/json";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="deviceManager">Provides access to the operations related to device</param>
        /// <param name="httpProvider">Provides access to HTTP actions.</param>
        /// <param name="appSettings">AppSettings object</param>
        /// <param name="devSettings">Developer Settings</param>
        /// <param name="logger">Log Helper object</param>
        /// <param name="systemInfo">System information object</param>
        public VirtualAlertsViewModel(IDeviceManager deviceManager,
                                      IHttpProvider httpProvider,
                                      IAppSettings appSettings,
                                      IDeveloperSettings devSettings,
                                      ILogHelper logger,
                                      ISystemInfo systemInfo = null)
            : base(PageId.VirtualAlertsPromo, PageId.None)
        {
            // Only these three dependencies are required. Logger and devSettings may be null:
            // every log call uses ?. and devSettings is only tested. systemInfo may also be
            // supplied later through InitializeVirtualAlertsViewModelVm.
            if (deviceManager == null) throw new ArgumentNullException("deviceManager");
            if (httpProvider == null)  throw new ArgumentNullException("httpProvider");
            if (appSettings == null)   throw new ArgumentNullException("appSettings");
            this._deviceManager = deviceManager;
            this._httpProvider = httpProvider;
            this._appSettings = appSettings;
            this._logHelper = logger;
            this._systemInfo = systemInfo;
            // Captures the context of the constructing thread. UpdateUiForPromotions posts
            // navigation through it, and if the constructor runs on a thread without a context
            // this is null and navigation is skipped.
            this._syncContext = SynchronizationContext.Current;
            ShowSearchingProgress = false;
            ShowNoPromosError = false;
            ShowRemoveErrorDialog = false;

            // The server choice is fixed at construction. The base URL and key set here apply to
            // every later request, to the x-api-key header and to the content URLs.
            if (devSettings != null && devSettings.IsMnsTestServerMode)
            {
                _mnsBaseUrl = @"https://mns-test.example/mns/";
                _appKey = @"YOUR_MNS_TEST_API_KEY";
            }
            else
            {
                _mnsBaseUrl = @"https://mns.example/mns/";
                _appKey = @"YOUR_MNS_API_KEY";
            }
        }

        /// <summary>
        /// Replaces system info after construction. Call it before the first request, because
        /// InitializeCommonRequestData caches requestor values only once; if system info is null at
        /// that point, those fields stay null for the life of the instance.
        /// </summary>
        public void InitializeVirtualAlertsViewModelVm(ISystemInfo systemInfo)
        {
            if (systemInfo == null) throw new ArgumentNullException("systemInfo");
            this._systemInfo = systemInfo;
        }

        public string CurrentDeviceModelName
        {
            // Reads the currently selected device on every access; a null SelectedItem makes this
            // throw.
            get { return _deviceManager.SelectedItem.ModelName; }
        }

        /// <summary>
        /// Bindable UI flags set through SetProperty from BindableBase. The view model raises them,
        /// and only UpdateUiForPromotions clears ShowSearchingProgress.
        /// </summary>
        public bool ShowSearchingProgress
        {
            get { return _showSearchingProgress; }
            set { SetProperty(ref _showSearchingProgress, value); }
        }
        public bool ShowNoPromosError
        {
            get { return _showNoPromosError; }
            set { SetProperty(ref _showNoPromosError, value); }
        }
        public bool ShowRemoveErrorDialog 
        { 
            get { return _showRemoveErrorDialog; } 
            set { SetProperty(ref _showRemoveErrorDialog, value); }
        }
        /// <summary>
        /// GetPromotionMessageList replaces this whole collection, while
        /// MsgInfo_RemoveButtonClicked removes single items from it in place.
        /// </summary>
        public ObservableCollection<MessageInfo> PromoItemsList
        {
            get { return _promoItemsList; }
            set { SetProperty(ref _promoItemsList, value); }
        }

        /// <summary>
        /// Passed to GetAppSetting as the settings source when the opt-in flag is read. Set it
        /// before calling CheckForPromotions or GetPromotionMessageList.
        /// </summary>
        public string AppSettingsXml
        {
            get; set;
        }

        /// <summary>
        /// Returns 0 in several cases: the user is opted out, the selected device is not a
        /// SmartAppDeviceDataContract, or both registration attempts fail. Count requests that fail
        /// also add 0.
        /// </summary>
        public async Task<int> CheckForPromotions(MessageType msgType, ActionType actionType, bool sendLedmData)
        {
            _logHelper?.LogEnter();

            _logHelper?.LogInfo(LogLevel.Information, () => 
                string.Format("CheckForPromotions - Check {0} LEDM data.", sendLedmData ? "with" : "WITHOUT" ));
            
            _logHelper?.LogTiming(string.Format("CheckForPromotions started at:"), _startTime);

            int promoCount = 0;
            // The opt-in value must equal bool.TrueString ("True") exactly. The comparison is
            // ordinal, so a stored "true" counts as opted out.
            var enabledSettings = await _appSettings.GetAppSetting(AppSettingsXml, VIRTUAL_ALERTS_PROMO_OPTIN_SETTING_NAME);
            if (enabledSettings != null && enabledSettings.SettingValue == bool.TrueString)
            {
                // A new id on every check. The registration requests send it as ReferenceId, and
                // it is copied to the device only after registration succeeds.
                _currentDeviceRefId = System.Guid.NewGuid().ToString();
                var appDevice = _deviceManager.SelectedItem as SmartAppDeviceDataContract;
                if (appDevice != null)
                {
                    // Cleared before registering, so a failed attempt leaves no stale id from an
                    // earlier check on the device.
                    appDevice.MnsReferenceId = string.Empty;
                    bool success = false;

                    if (sendLedmData)
                    {
                        // Use specification in LEDM_LIST_REQUEST_TEMPLATE to build list or ledmtrees. 
                        List<string> ledmTreesList = await GetLedmTreesList();
                        if (ledmTreesList != null && ledmTreesList.Count > 0)
                        {
                            success = await StartMessageNotificationSystem(ledmTreesList, actionType);
                        }
                    }
                    // The fallback runs when LEDM data was not requested, when the tree list came
                    // back null or empty, or when registration with LEDM data failed.
                    if (!sendLedmData || !success)
                    {
                        if (sendLedmData && !success)
                        {
                            _logHelper?.LogError("CheckForPromotions - Failed to start MNS with LEDM data. Try starting MNS without LEDM data.");
                        }
                        success = await StartMessageNotificationSystemWithoutLedmData(actionType);
                    }

                    if (success)
                    {
                        appDevice.MnsReferenceId = _currentDeviceRefId;

                        // Unread is not a single status code, so it is counted as New (3) plus
                        // Counted (4) in two requests. For example, 2 new and 1 counted return 3;
                        // if one request fails, only the other's count is returned.
                        if (msgType == MessageType.Unread)
                        {
                            int newMsgsCount = await GetMessagesCount(MessageType.New);
                            int countedMsgsCount = await GetMessagesCount(MessageType.Counted);
                            promoCount = newMsgsCount + countedMsgsCount;
                        }
                        else
                        {
                            int msgCount = await GetMessagesCount(msgType);
                            promoCount = msgCount;
                        }
                    }
                }
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.Information, "CheckForPromotions - User is opted out");
            }

            _logHelper?.LogTiming(string.Format("CheckForPromotions ended at:"), _startTime);
            _logHelper?.LogExit();
            return promoCount;
        }

        /// <summary>
        /// Sets the progress flag but never clears it; UpdateUiForPromotions must be called
        /// afterwards to reset it. When the user is opted out, PromoItemsList is left unchanged.
        /// </summary>
        public async Task GetPromotionMessageList(IShellTitleBar shellTitleBar, MessageType msgType, string deviceRefId)
        {
            ShowSearchingProgress = true;
            ObservableCollection<MessageInfo> msgList = null;

            var enabledSettings = await _appSettings.GetAppSetting(AppSettingsXml, VIRTUAL_ALERTS_PROMO_OPTIN_SETTING_NAME);
            if (enabledSettings != null && enabledSettings.SettingValue == bool.TrueString)
            {
                // An empty deviceRefId keeps the id from the last CheckForPromotions. The list
                // request itself searches by serial number and model.
                if (!string.IsNullOrEmpty(deviceRefId))
                {
                    _currentDeviceRefId = deviceRefId;
                }
                msgList = await GetMessageSummaryList(shellTitleBar, msgType);
                if (msgList != null)
                {
                    foreach (MessageInfo msgInfo in msgList)
                    {
                        // For example, message id M gives _mnsBaseUrl +
                        // "api/v2/dynamiccontent?messageStoreId=M&x-api-key=" + _appKey.
                        msgInfo.PromoHtmlContent = _mnsBaseUrl + DYNAMIC_CONTENT + msgInfo.MessageId + DYNAMIC_CONTENT_API_KEY_PARAM + _appKey;
                        // Each fetch deserializes new MessageInfo objects, so each one gets this
                        // handler once.
                        msgInfo.RemoveButtonClickedEvent += MsgInfo_RemoveButtonClicked;
                    }

                    // A null result (failed request or no messages) keeps the previous
                    // PromoItemsList.
                    PromoItemsList = msgList;
                }
            }
        }

        /// <summary>
        /// Decides what the UI shows after a fetch. A null or empty list raises the no-promos flag.
        /// Exactly one item navigates straight to the promo page with that item as the parameter.
        /// Two or more items change nothing but the progress flag.
        /// </summary>
        public void UpdateUiForPromotions()
        {
            _logHelper?.LogEnter();
            if (PromoItemsList != null)
            {
                if (PromoItemsList.Count == 0)
                {
                    ShowNoPromosError = true;
                }
                else if (PromoItemsList.Count == 1)
                {
                    MessageInfo promoItem = PromoItemsList[0];
                    // The item is its own navigation parameter, so the promo page receives the
                    // MessageInfo itself.
                    promoItem.Parameter = promoItem;
                    if (promoItem != null)
                    {
                        IShellTitleBar shellTitleBar = promoItem.ShellTitleBar;
                        if (shellTitleBar != null && _syncContext != null)
                        {
                            // Queues navigation on the captured context instead of running it on
                            // the calling thread. Without a title bar or a context, nothing
                            // navigates.
                            _syncContext.Post((d) =>
                            {
                                shellTitleBar.NavigateTo(PageId.VirtualAlertsPromo, promoItem.Parameter);
                            }, true);
                        }
                    }
                    else
                    {
                        _logHelper?.LogError("VirtualAlertsViewModel.UpdateUiForPromotions - Failed to launch VirtualAlertsPromoPage. NavEventArgs is null.");
                    }
                }
            }
            else
            {
                ShowNoPromosError = true;
            }

            ShowSearchingProgress = false;
            _logHelper?.LogExit();
        }

        /// <summary>
        /// The root may wrap a ROUTE_RESPONSE element or may be one itself. Null is returned when
        /// any level on the path is missing or holds no values. Malformed XML makes XElement.Parse
        /// throw, and GetLedmTreesList catches that.
        /// </summary>
        public List<string> ExtractLEDMTreesListFromXML(string responseMessage)
        {
            List<string> ledmTreesList = null;
            XElement route_respones = XElement.Parse(responseMessage);
            if (route_respones != null)
            {
                XElement route = route_respones.Element(XName.Get("ROUTE_RESPONSE"));
                if (route == null)
                {
                    // MNS ESDK codaEventRequestLeaveMessage fills in the ROUTE_RESPONSE element
                    if (route_respones.Name.LocalName == "ROUTE_RESPONSE")
                    {
                        route = route_respones;
                    }
                }

                if (route != null)
                {
                    // Only the first ACTION whose ACTION_TYPE is "LEDMListResponse" is used; any
                    // other actions are ignored.
                    IEnumerable<XElement> actions = from action in route.Elements(XName.Get("ACTION")) select action;
                    if (actions != null && actions.Count() > 0)
                    {
                        XElement ledmListResponse = null;
                        foreach (var action in actions)
                        {
                            XElement actionType = action.Element(XName.Get(LEDM_LIST_ACTION_TYPE));
                            if (actionType != null && actionType.Value == "LEDMListResponse")
                            {
                                ledmListResponse = action;
                                break;
                            }
                        }

                        if (ledmListResponse != null)
                        {
                            var actionParams = ledmListResponse.Element(XName.Get(LEDM_LIST_ACTION_PARAMETERS));
                            if (actionParams != null)
                            {
                                // Only the first ACTION_PARAMETER named "PayloadData" is read. For
                                // the sample above, the result is the two DevMgmt paths in
                                // document order.
                                IEnumerable<XElement> parameters = from ap in actionParams.Elements(XName.Get(LEDM_LIST_ACTION_PARAMETER))
                                                                   where (string)ap.Attribute(XName.Get(LEDM_LIST_ACTION_PARAMETER_NAME))
                                                                       == "PayloadData"
                                                                   select ap;
                                if (parameters != null && parameters.Count() > 0)
                                {
                                    XElement ledmNamesList = parameters.First().Element(XName.Get(LEDM_LIST_ACTION_PARAMETER_VALUES));
                                    if (ledmNamesList != null)
                                    {
                                        IEnumerable<XElement> names = from ap in ledmNamesList.Elements(XName.Get(LEDM_LIST_ACTION_PARAMETER_VALUE))
                                                                      select ap;
                                        if (names != null && names.Count() > 0)
                                        {
                                            ledmTreesList = new List<string>();
                                            foreach (XElement ledmName in names)
                                            {
                                                ledmTreesList.Add(ledmName.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ledmTreesList;
        }

        /// <summary>
        /// Posts a LEDMListRequest to a fixed supplies endpoint, not to the MNS base URL. Returns
        /// the tree names, or null after any exception or non-success status.
        /// </summary>
        private async Task<List<string>> GetLedmTreesList()
        {
            List<string> ledmTreesList = null;

            _logHelper?.LogEnter();

            // Placeholders in order: serial number, model name, service id, UUID, product number,
            // device type, OS version, app version, country, language. The format call below must
            // keep this order.
            const string LEDM_LIST_REQUEST_TEMPLATE = @"<?xml version=""1.0"" encoding=""UTF-8""?>/r/n  <ROUTE_REQUEST>/r/n    <VERSION>1.0</VERSION>/r/n    <PRINTER_IDENTIFICATION>/r/n      <BASIC_PRINTER_IDENTIFICATION>/r/n        <PRINTER_SERIAL_NUMBER>{0}</PRINTER_SERIAL_NUMBER>/r/n        <PRINTER_MODEL_NAME>{1}</PRINTER_MODEL_NAME>/r/n        <SERVICEID>{2}</SERVICEID>/r/n        <UNIQUE_VALUE>{3}</UNIQUE_VALUE>/r/n        <PRINTER_SKU>{4}</PRINTER_SKU>/r/n      </BASIC_PRINTER_IDENTIFICATION>/r/n    </PRINTER_IDENTIFICATION>/r/n    <EVENT>/r/n      <BASIC_EVENT>/r/n        <EVENT_TYPE>LEDMListRequest</EVENT_TYPE>/r/n        <EVENT_PROPERTIES></EVENT_PROPERTIES>/r/n      </BASIC_EVENT>/r/n    </EVENT>/r/n    <REQUESTOR>/r/n      <REFERRER type=""x-referrer-path"">Gotham</REFERRER>/r/n      <DEVICE_TYPE>{5}</DEVICE_TYPE>/r/n      <OS version=""{6}"">Windows</OS>/r/n      <VERSION>{7}</VERSION>/r/n      <COUNTRY>{8}</COUNTRY>/r/n      <LANGUAGE>{9}</LANGUAGE>/r/n    </REQUESTOR>/r/n  </ROUTE_REQUEST>";
            // Loads the cached requestor fields first, because the format call below reads them.
            await InitializeCommonRequestData();

            DeviceDataContract device = _deviceManager.SelectedItem;
            var requestUri = new Uri("https://supplies.example/SSEventManager/EventManager");
            string xmlData = string.Format(LEDM_LIST_REQUEST_TEMPLATE, device.SerialNumber, device.ModelName, device.ServiceId, device.Uuid, device.ProductNumber, _deviceType, _osVersion, _appVersion, _osCountry, _appLang);

            try
            {
                // This also sets the x-api-key header on the shared provider. No Accept header is
                // added for this request.
                InitializeProvider(requestUri);

                IHttpContent postContent = _httpProvider.CreateContent(xmlData);
                postContent.ContentTypeHeader = VirtualAlertsViewModel.DATA_TYPE_XML;

                var response = await _httpProvider.PostAsync(requestUri, postContent, CancellationToken.None);
                using (IHttpResponseMessage responseMessage = response)
                {
                    if (responseMessage != null)
                    {
                        _logHelper?.LogInfo(LogLevel.Information, () => "VirtualAlertsViewModel::GetLedmTreesList response status = " + responseMessage.StatusCode);
                        // A non-success status throws here; the catch below logs it and the method
                        // returns null.
                        responseMessage.EnsureSuccessStatusCode();
                        string responseMessageString = await responseMessage.Content.ReadAsStringAsync();
                        ledmTreesList = ExtractLEDMTreesListFromXML(responseMessageString);
                    }
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("VirtualAlertsViewModel::GetLedmTreesList exception occurred", ex);
            }
            _logHelper?.LogExit();
            return ledmTreesList;
        }

        /// <summary>
        /// Returns false without posting when the list is null or has more than 8 names, or when
        /// none of the trees could be read from the device. Otherwise it posts one multipart body
        /// made of the build request part followed by one part per tree.
        /// </summary>
        private async Task<bool> StartMessageNotificationSystem(List<string> ledmTreeList, ActionType actionType)
        {
            _logHelper?.LogEnter();

            bool success = false;
            if (ledmTreeList != null && ledmTreeList.Count <= MAX_LEDM_REQUEST_LIMIT)
            {
                string startMessageNotificationSystemUrl = _mnsBaseUrl + BUILD_WITH_REFERENCE_ID;
                var requestUri = new Uri(startMessageNotificationSystemUrl);
                InitializeProvider(requestUri);

                // Trees are read from the printer before the requestor data is loaded. The
                // returned content already ends with the closing boundary.
                string multipartContent = await CreateMultipartLedmContent(ledmTreeList);
                if (string.IsNullOrEmpty(multipartContent))
                {
                    _logHelper?.LogError("StartMessageNotificationSystem - LEDM multi-part content is empty. Skip checking for VA Promos.");
                }
                else
                {
                    await InitializeCommonRequestData();
                    string BUILD_REQUEST_TAG_TEMPLATE = @"Content-Type: text/xml
Content-ID: buildrequest
<?xml version=""1.0"" encoding=""UTF-8""?>
  <BuildRequest>
    <ReferenceId>{0}</ReferenceId>
    <Requestor>
      <Referrer>aio</Referrer>
      <DeviceType>{2}</DeviceType>
      <Os version=""{3}"">Windows</Os>
      <Version>{4}</Version>
      <Country>{5}</Country>
      <Language>{6}</Language>
    </Requestor>
    <MessagePropertyData>
      <MessageProperties>
        <MessageProperty>
          <Key>action</Key>
          <Value>{7}</Value>
        </MessageProperty>
      </MessageProperties>
    </MessagePropertyData>
  </BuildRequest>";

                    // Argument order follows the placeholder numbers: reference id, an empty
                    // string for {1}, device type, OS version, app version, country, language,
                    // then the action string.
                    string buildRequestTag = string.Format(BUILD_REQUEST_TAG_TEMPLATE, _currentDeviceRefId, "", _deviceType, _osVersion, _appVersion, _osCountry, _appLang, GetActionType(actionType));

                    // Puts the build request part in front, giving "--B", the buildrequest part,
                    // each LEDM part, then "--B--", where B is BOUNDARY.
                    multipartContent = "--" + BOUNDARY + "\r\n" + buildRequestTag + "\r\n" + multipartContent;

                    try
                    {
                        // The Accept header is cleared after the try block, so it is reset even
                        // when the post throws.
                        _httpProvider.AddAcceptHeader(VirtualAlertsViewModel.DATA_TYPE_XML);

                        IHttpContent postContent = _httpProvider.CreateContent(multipartContent);
                        // The boundary parameter must match the delimiter used in the body, or the
                        // server cannot split the parts.
                        postContent.ContentTypeHeader = "multipart/mixed; boundary=" + BOUNDARY;

                        var response = await _httpProvider.PostAsync(requestUri, postContent, CancellationToken.None);
                        using (IHttpResponseMessage responseMessage = response)
                        {
                            if (responseMessage != null)
                            {
                                _logHelper?.LogInfo(LogLevel.Information, () => "VirtualAlertsViewModel::StartMessageNotificationSystem response status = " + responseMessage.StatusCode);
                                responseMessage.EnsureSuccessStatusCode();
                                success = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logHelper?.LogException("VirtualAlertsViewModel::StartMessageNotificationSystem exception occurred", ex);
                    }
                    _httpProvider.ClearAcceptHeader();
                }
            }
            _logHelper?.LogExit();
            return success;
        }

        /// <summary>
        /// Registers the device without printer trees. It posts JSON whose Ticket field holds a
        /// ShopForSupplies XML document describing the selected device, escaped for use in a URI.
        /// Returns true only on a success status.
        /// </summary>
        private async Task<bool> StartMessageNotificationSystemWithoutLedmData(ActionType actionType)
        {
            _logHelper?.LogEnter();

            bool success = false;
            string startMessageNotificationSystemUrl = _mnsBaseUrl + BUILD_WITH_REFERENCE_ID;
            var requestUri = new Uri(startMessageNotificationSystemUrl);
            InitializeProvider(requestUri);

            await InitializeCommonRequestData();

            string SHOP_FOR_SUPPLIES_REQUEST_TEMPLATE = @"<?xml version=""1.0"" encoding=""utf-8""?>
  <ss:ShopForSuppliesRequest xsi:schemaLocation=""http://schemas.example/imaging/ljs/shopforsuppliesrequest/2007/11/07 ledm-shop-for-supplies.xsd"" xmlns:dd=""http://schemas.example/imaging/con/dictionaries/1.0/"" xmlns:ss=""http://schemas.example/imaging/ljs/shopforsuppliesrequest/2007/11/07"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
    <dd:Version>
      <dd:Revision>2.0</dd:Revision>
    </dd:Version>
    <ss:Referrer type=""x-referrer-path"">aio</ss:Referrer>
    <ss:DesiredUserExperience type=""""/>
    <ss:LocaleInformationSources>
      <ss:LocaleInformationSource type="""">
        <dd:Language/>
        <ss:countryCodeAlpha2Type/>
      </ss:LocaleInformationSource>
    </ss:LocaleInformationSources>
    <ss:Devices>
      <ss:Device>
        <ss:GloballyUniqueDeviceModelID type=""""/>
        <ss:DeviceIdentification>
          <dd:MakeAndModel>{0}</dd:MakeAndModel>
          <dd:ProductNumber>{1}</dd:ProductNumber>
          <dd:SerialNumber>{2}</dd:SerialNumber>
          <dd:UUID>{3}</dd:UUID>
        </ss:DeviceIdentification>
      </ss:Device>
    </ss:Devices>
  </ss:ShopForSuppliesRequest>";
            DeviceDataContract device = _deviceManager.SelectedItem;
            string ledmXml = string.Format(SHOP_FOR_SUPPLIES_REQUEST_TEMPLATE, device.ModelName, device.ProductNumber, device.SerialNumber, device.Uuid);
            // EscapeUriString percent-encodes the quotes, spaces, line breaks and angle brackets,
            // so the XML can sit inside a JSON string without raw double quotes ending it.
            ledmXml = Uri.EscapeUriString(ledmXml);

            // Doubled braces are literal braces for string.Format. Only {0}–{7} are substituted.
            const string NO_LEDM_JSON_REQUEST_STRING_TEMPLATE = @"{{
  ""ReferenceId"": ""{0}"",
  ""EventType"": ""{1}"",
  ""Ticket"": ""{2}"",
  ""Requestor"": {{ 
    ""Referrer"": ""aio"",
    ""DeviceType"": ""{3}"",
    ""Os"": ""Windows"",
    ""Version"": ""{4}"",
    ""Country"": ""{5}"",
    ""Language"": ""{6}""
   }},
  ""MessagePropertyData"": {{ 
    ""MessageProperties"": [
      {{
        ""Key"": ""action"",
        ""Value"": ""{7}""
      }}
    ]
   }}
 }}";
            // Argument order: reference id, an empty event type, the escaped XML as Ticket, device
            // type, app version, country, language, action. The OS version is not part of this
            // template.
            string noLedmJsonRequestString = string.Format(NO_LEDM_JSON_REQUEST_STRING_TEMPLATE, _currentDeviceRefId, "", ledmXml, _deviceType, _appVersion, _osCountry, _appLang, GetActionType(actionType));

            try
            {
                _httpProvider.AddAcceptHeader(VirtualAlertsViewModel.DATA_TYPE_XML);

                IHttpContent postContent = _httpProvider.CreateContent(noLedmJsonRequestString);
                postContent.ContentTypeHeader = VirtualAlertsViewModel.DATA_TYPE_JSON;

                var response = await _httpProvider.PostAsync(requestUri, postContent, CancellationToken.None);
                using (IHttpResponseMessage responseMessage = response)
                {
                    if (responseMessage != null)
                    {
                        _logHelper?.LogInfo(LogLevel.Information, () => "VirtualAlertsViewModel::StartMessageNotificationSystemWithoutLedmData response status = " + responseMessage.StatusCode);
                        responseMessage.EnsureSuccessStatusCode();
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("VirtualAlertsViewModel::StartMessageNotificationSystemWithoutLedmData exception occurred", ex);
            }
            _httpProvider.ClearAcceptHeader();

            _logHelper?.LogExit();
            return success;
        }

        /// <summary>
        /// Reads trees one after another and builds one part per non-empty tree: a "--B" line,
        /// Content-Type text/xml, a Content-ID set to the tree name, then the XML. Trees that fail
        /// or come back empty are skipped. If every tree is skipped, the result is empty, which
        /// makes the caller skip the request.
        /// </summary>
        private async Task<string> CreateMultipartLedmContent(List<string> ledmTreeList)
        {
            _logHelper?.LogEnter();

            string content = string.Empty;
            if (ledmTreeList != null && ledmTreeList.Count > 0)
            {
                foreach (string ledmName in ledmTreeList)
                {
                    string ledmXml = await GetLedmTreeFromDevice(ledmName);
                    if (!string.IsNullOrEmpty(ledmXml))
                    {
                        content += "--" + BOUNDARY + "\r\n";
                        content += @"Content-Type: text/xml" + "\r\n";
                        content += @"Content-ID: " + ledmName + "\r\n";

                        ledmXml = ledmXml + "\r\n";
                        content += ledmXml;
                    }
                }

                // The closing "--B--" is only added when at least one part was written. For
                // example, with two trees of which one is empty, the result is one part plus the
                // closing line.
                if (!string.IsNullOrEmpty(content))
                {
                    content += "--" + BOUNDARY + "--" + "\r\n";
                }
            }
            _logHelper?.LogExit();
            return content;
        }

        /// <summary>
        /// Returns an empty string when the device call throws or returns nothing, so
        /// CreateMultipartLedmContent can drop that tree. _valve is passed through as it stands.
        /// </summary>
        private async Task<string> GetLedmTreeFromDevice(string ledmTreeName)
        {
            _logHelper?.LogEnter("GetLedmTree");
            _logHelper?.LogInfo(LogLevel.Information, () => "VirtualAlertsViewModel::GetLedmTree - get " + ledmTreeName);
            string ledmXml = string.Empty;
            try
            {
                ledmXml = await _deviceManager.DeviceOperationService.GetLedmTreeAsText(_deviceManager.SelectedItem, ledmTreeName, _valve);
                if (_logHelper != null && string.IsNullOrEmpty(ledmXml))
                {
                    _logHelper.LogError(() => "VirtualAlertsViewModel::GetLedmTreeFromDevice - " + ledmTreeName  + " is empty");
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException(() => ("VirtualAlertsViewModel GetLedmTree failed to get" + ledmTreeName + " LEDM xml"), ex);
            }
            _logHelper?.LogExit("GetLedmTree");
            return ledmXml;
        }

        /// <summary>
        /// Posts an XML count request and reads the MessagesCount child of the response root. It
        /// returns 0 after any exception, a non-success status, a missing element, or a non-numeric
        /// value, since Convert.ToInt32 throws and the catch below handles it.
        /// </summary>
        private async Task<int> GetMessagesCount(MessageType msgType)
        {
            _logHelper?.LogEnter();

            int count = 0;
            const string MESSAGE_COUNT_TEMPLATE = @"<CountMessagesRequest xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" 
                      xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"">
  <Search>
    <Printer>
      <SerialNumber>{0}</SerialNumber>
      <Model>{1}</Model>
    </Printer>
  </Search>
  <Filter>
    <MessageStatus>{2}</MessageStatus>
  </Filter>
  <Requestor>
    <Referrer>aio</Referrer>
    <DeviceType>{3}</DeviceType>
    <Os version=""{4}"">Windows</Os>
    <Version>{5}</Version>
    <Country>{6}</Country>
    <Language>{7}</Language>
  </Requestor>
</CountMessagesRequest>";
            await InitializeCommonRequestData();

            DeviceDataContract device = _deviceManager.SelectedItem;
            var requestUri = new Uri(_mnsBaseUrl + MESSAGES_COUNT);
            // MessageStatus comes from GetMessageType, so All, or any value it does not map, sends
            // an empty MessageStatus element.
            string xmlData = string.Format(MESSAGE_COUNT_TEMPLATE, device.SerialNumber, device.ModelName, GetMessageType(msgType), _deviceType, _osVersion, _appVersion, _osCountry, _appLang);

            try
            {
                InitializeProvider(requestUri);
                _httpProvider.AddAcceptHeader(VirtualAlertsViewModel.DATA_TYPE_XML);

                IHttpContent postContent = _httpProvider.CreateContent(xmlData);
                postContent.ContentTypeHeader = VirtualAlertsViewModel.DATA_TYPE_XML;

                var response = await _httpProvider.PostAsync(requestUri, postContent, CancellationToken.None);
                using (IHttpResponseMessage responseMessage = response)
                {
                    if (responseMessage != null)
                    {
                        _logHelper?.LogInfo(LogLevel.Information, () => "VirtualAlertsViewModel::GetMessagesCount response status = " + responseMessage.StatusCode);
                        responseMessage.EnsureSuccessStatusCode();
                        string responseMessageString = await responseMessage.Content.ReadAsStringAsync();

                        XElement responseMessageXElement = XElement.Parse(responseMessageString);
                        XElement messagesCountElement =  responseMessageXElement.Element(XName.Get("MessagesCount"));
                        if (messagesCountElement != null)
                        {
                            count = Convert.ToInt32(messagesCountElement.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("VirtualAlertsViewModel::GetMessagesCount exception occurred", ex);
            }
            _httpProvider.ClearAcceptHeader();
            _logHelper?.LogExit();
            return count;
        }

        /// <summary>
        /// A null title bar throws outside the try, so the exception reaches the caller. The
        /// request body is XML, but the Accept header asks for JSON, and the response is
        /// deserialized into MessageList. Returns null after a failure or when the list has no
        /// messages.
        /// </summary>
        private async Task<ObservableCollection<MessageInfo>> GetMessageSummaryList(IShellTitleBar shellTitleBar, MessageType msgType)
        {
            _logHelper?.LogEnter();

            ObservableCollection<MessageInfo> msgList = null;
            if (shellTitleBar == null) throw new ArgumentNullException("shellTitleBar");

            const string MESSAGE_LIST_TEMPLATE = @"<GetMessagesRequest xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" 
                    xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance "">
  <Search>
  <Printer>
    <SerialNumber>{0}</SerialNumber>
    <Model>{1}</Model>
  </Printer>
  </Search>
  <Filter>
    <MessageStatus>{2}</MessageStatus>
  </Filter>
  <Requestor>
    <Referrer>aio</Referrer>
    <DeviceType>{3}</DeviceType>
    <Os version=""{4}"">Windows</Os>
    <Version>{5}</Version>
    <Country>{6}</Country>
    <Language>{7}</Language>
  </Requestor>
</GetMessagesRequest>";
            await InitializeCommonRequestData();

            DeviceDataContract device = _deviceManager.SelectedItem;
            var requestUri = new Uri(_mnsBaseUrl + MESSAGES_LIST);
            string xmlData = string.Format(MESSAGE_LIST_TEMPLATE, device.SerialNumber, device.ModelName, GetMessageType(msgType), _deviceType, _osVersion, _appVersion, _osCountry, _appLang);

            try
            {
                InitializeProvider(requestUri);
                _httpProvider.AddAcceptHeader(VirtualAlertsViewModel.DATA_TYPE_JSON);

                IHttpContent postContent = _httpProvider.CreateContent(xmlData);
                postContent.ContentTypeHeader = VirtualAlertsViewModel.DATA_TYPE_XML;

                var response = await _httpProvider.PostAsync(requestUri, postContent, CancellationToken.None);
                using (IHttpResponseMessage responseMessage = response)
                {
                    if (responseMessage != null)
                    {
                        _logHelper?.LogInfo(LogLevel.Information, () => "VirtualAlertsViewModel::GetMessageSummaryList response status = " + responseMessage.StatusCode);
                        responseMessage.EnsureSuccessStatusCode();
                        // Read as bytes because DataContractJsonSerializer reads from a stream,
                        // not from a string.
                        byte[] responseMessageBytes = await responseMessage.Content.ReadAsByteArrayAsync(); // Jars Json Response is 'application/json'

                        using (var jsonStream = new MemoryStream(responseMessageBytes))
                        {
                            var messageListSerializer = new DataContractJsonSerializer(typeof(MessageList));
                            var messageList = messageListSerializer.ReadObject(jsonStream) as MessageList;

                            if (messageList != null && messageList.MessageInfoList != null && messageList.MessageInfoList.Length > 0)
                            {
                                msgList = new ObservableCollection<MessageInfo>();
                            }
                            foreach (MessageInfo message in messageList.MessageInfoList)
                            {
                                // Each message keeps the title bar, so UpdateUiForPromotions can
                                // navigate using the item alone.
                                message.ShellTitleBar = shellTitleBar;
                                // The server dates become date-only DateTime values through
                                // ConvertDate; the time and offset are dropped.
                                message.CreateDate = ConvertDate(message.CreateDateFullStr);
                                message.EndDate = ConvertDate(message.EndDateFullStr);
                                msgList.Add(message);
                            }
                            if (msgList != null)
                            {
                                _logHelper?.LogInfo(LogLevel.Information, () => "Message List contains " + msgList.Count + " messages");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logHelper?.LogException("VirtualAlertsViewModel::GetMessageSummaryList exception occurred", ex);
            }
            _httpProvider.ClearAcceptHeader();

            _logHelper?.LogExit();
            return msgList;
        }

        /// <summary>
        /// Called when "Remove" button is clicked
        /// </summary>
        /// <param name="sender">MessageInfo object containing promo message</param>
        private async void MsgInfo_RemoveButtonClicked(object sender)
        {
            // Archives on the server first and removes the item locally only if that succeeds. The
            // error dialog appears when archiving fails or the item is no longer in the list. A
            // sender that is not a MessageInfo leaves success true, so nothing happens.
            _logHelper?.LogEnter();
            bool success = true;
            MessageInfo msgInfo = sender as MessageInfo;
            if (msgInfo != null)
            {
                success = await ArchiveMessage(msgInfo.MessageId);
                if (success)
                {
                    success = _promoItemsList.Remove(msgInfo);
                    // Removing the last item switches the view to the no-promos state.
                    if (_promoItemsList.Count == 0)
                    {
                        ShowNoPromosError = true;
                    }
                }
                else
                {
                    _logHelper?.LogError("MsgInfo_RemoveButtonClicked - Failed to archive message on MNS server");
                }
            }

            if (!success)
            {
                ShowRemoveErrorDialog = true;
                _logHelper?.LogError("MsgInfo_RemoveButtonClicked - Failed to remove message from _promoItemsList");
            }
            _logHelper?.LogExit();
        }

        /// <summary>
        /// Builds the JSON body {"MessageId":"&lt;id&gt;"} by string concatenation and posts it. An
        /// empty id returns false without a request, and any exception or non-success status also
        /// returns false.
        /// </summary>
        private async Task<bool> ArchiveMessage(string msgId)
        {
            _logHelper?.LogEnter();
            bool success = false;
            if (!string.IsNullOrEmpty(msgId))
            {
                string archiveMessageRequestJson = "{ \"MessageId\":\"" + msgId + "\" }";
                var requestUri = new Uri(_mnsBaseUrl + ARCHIVE_MESSAGE);

                try
                {
                    InitializeProvider(requestUri);
                    _httpProvider.AddAcceptHeader(VirtualAlertsViewModel.DATA_TYPE_JSON);

                    IHttpContent postContent = _httpProvider.CreateContent(archiveMessageRequestJson);
                    postContent.ContentTypeHeader = VirtualAlertsViewModel.DATA_TYPE_JSON;

                    var response = await _httpProvider.PostAsync(requestUri, postContent, CancellationToken.None);
                    using (IHttpResponseMessage responseMessage = response)
                    {
                        if (responseMessage != null)
                        {
                            _logHelper?.LogInfo(LogLevel.Information, () => "VirtualAlertsViewModel::ArchiveMessage response status = " + responseMessage.StatusCode);
                            responseMessage.EnsureSuccessStatusCode();
                            success = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logHelper?.LogException("VirtualAlertsViewModel::ArchiveMessage exception occurred", ex);
                }
                // Runs after both success and failure, so the JSON Accept header does not carry
                // over to the next request on the shared provider.
                _httpProvider.ClearAcceptHeader();
            }
            else
            {
                _logHelper?.LogError("VirtualAlertsViewModel::ArchiveMessage Invalid MessageId");
            }
            _logHelper?.LogExit("GetMessageDetails");
            return success;
        }

        // Create service provider for MNS service
        private void InitializeProvider(Uri requestUri)
        {
            // Reconfigures the shared provider for the target URI before every post, because each
            // method may have left it set for a different endpoint. Sets the protocol capability,
            // Port 80, a 30-second timeout, no Expect: 100-continue header, and the x-api-key
            // header.
            _logHelper?.LogEnter(() => "InitializeProvider requestUri:" + requestUri.AbsolutePath);
            _httpProvider.InitializeProtocolCapability(requestUri, true);
            _httpProvider.Port = 80;
            _httpProvider.Timeout = new TimeSpan(0, 0, 30);
            _httpProvider.ExpectContinueHeader = false;
            _httpProvider.DefaultRequestHeaders["x-api-key"] = _appKey;
            _logHelper?.LogExit();
        }
        /// <summary>
        /// Fills the requestor fields used by every request template, once per instance. The flag
        /// is set even when _systemInfo is null, so those fields then stay null.
        /// </summary>
        private async Task InitializeCommonRequestData()
        {
            _logHelper?.LogEnter();
            if (!_commonRequestDataInitialized)
            {
                _appVersion = _systemInfo?.GetAppVersion(true);
                bool istablet = false;
                // istablet is fixed to false here, so the device type is always "Desktop".
                _deviceType = istablet ? "Mobile" : "Desktop";
                _osVersion = _systemInfo != null ? await _systemInfo.GetOsVersion() : null;
                _osCountry = _systemInfo?.GetCurrentRegion();
                _appLang = _systemInfo?.GetCurrentLanguage();
                // Keeps only the first token when a tag has two or three parts, so "pt-BR" becomes
                // "pt". Tags with one part, or four or more, are left unchanged; for example, "fr"
                // stays "fr".
                if (!string.IsNullOrEmpty(_appLang))
                {
                    var tokens = _appLang.Split('-');
                    if (tokens.Length == 2)
                    {
                        _appLang = tokens[0]; //locale language e.g. en-US
                    }
                    else if (tokens.Length == 3)
                    {
                        _appLang = tokens[0]; //locale language e.g. en-cn-sim
                    }
                }
                _commonRequestDataInitialized = true;
            }
            _logHelper?.LogExit();
        }
        /// <summary>
        /// Maps to the status codes listed near the top of the class. All, and any value not
        /// handled here such as Unread, yields an empty string. That is why CheckForPromotions
        /// splits Unread into New and Counted before calling.
        /// </summary>
        private string GetMessageType(MessageType type)
        {
            _logHelper?.LogEnter();
            string messageTypeStr = "";
            switch (type)
            {
                case MessageType.All:
                    messageTypeStr = "";
                    break;
                case MessageType.New:
                    messageTypeStr = "3";
                    break;
                case MessageType.Counted:
                    messageTypeStr = "4";
                    break;
                case MessageType.Listed:
                    messageTypeStr = "5";
                    break;
                case MessageType.Read:
                    messageTypeStr = "6";
                    break;
            }
            _logHelper?.LogExit();
            return messageTypeStr;
        }

        /// <summary>
        /// Any ActionType other than the two mapped values sends an empty action string.
        /// </summary>
        private string GetActionType(ActionType type)
        {
            _logHelper?.LogEnter();
            string actionTypeStr = "";
            switch (type)
            {
                case ActionType.PrinterSelected:
                    actionTypeStr = ACTION_TYPE_PRINTER_SELECTED;
                    break;
                case ActionType.SuppliesSelected:
                    actionTypeStr = ACTION_TYPE_SUPPLIES_SELECTED;
                    break;
            }
            _logHelper?.LogExit();
            return actionTypeStr;
        }

        /// <summary>
        /// Falls back to today's date. It takes the text before 'T' and needs exactly three
        /// '-'-separated numbers; for example, "2014-03-05T10:00:00Z" gives 5 March 2014.
        /// Non-numeric parts or impossible dates such as "2014-02-30" throw, are caught, and leave
        /// today's date.
        /// </summary>
        private DateTime ConvertDate(string fullDateString)
        {
            DateTime time = DateTime.Today;
            _logHelper?.LogEnter();
            if (!string.IsNullOrEmpty(fullDateString))
            {
                int timeIndex = fullDateString.IndexOf('T');
                // SubString 2013-09-26T00:00:00-07:00
                string dateString = timeIndex >= 0 ? fullDateString.Substring(0, timeIndex) : fullDateString;
                string[] dateTokens = dateString.Split('-');
                if (dateTokens.Length == 3)
                {
                    try
                    {
                        time = new DateTime(int.Parse(dateTokens[0]), int.Parse(dateTokens[1]), int.Parse(dateTokens[2]));
                    }
                    catch
                    {
                        _logHelper?.LogError(() => "VirtualAlertsViewModel::ConvertDate Failed to parse full date string: " + fullDateString);
                    }
                }
            }
            _logHelper?.LogExit();
            return time;
        }

        private string _mnsBaseUrl;
        private string _appKey;
        private IDeviceManager _deviceManager;
        private IHttpProvider _httpProvider;
        private IAppSettings _appSettings;
        private ILogHelper _logHelper;
        private ISystemInfo _systemInfo;
        private SynchronizationContext _syncContext;

        /// <summary>
        /// Set once by InitializeCommonRequestData; the five fields after it are cached and reused
        /// by every later request.
        /// </summary>
        private bool _commonRequestDataInitialized;
        private string _appVersion;
        private string _deviceType;
        private string _osVersion;
        private string _osCountry;
        private string _appLang;
        /// <summary>
        /// Shared state: CheckForPromotions creates this id, the registration templates send it,
        /// and GetPromotionMessageList may overwrite it.
        /// </summary>
        private string _currentDeviceRefId;
        /// <summary>
        /// Captured when the instance is created, so the timing logs in CheckForPromotions measure
        /// from construction, not from the start of each call.
        /// </summary>
        private long _startTime = DateTime.Now.Ticks;
        private bool _valve = true;
        private bool _showSearchingProgress;
        private bool _showNoPromosError;
        private bool _showRemoveErrorDialog;
        /// <summary>
        /// Backing field for PromoItemsList. The remove handler changes it directly, and the bound
        /// view is told of removals by the ObservableCollection itself.
        /// </summary>
        private ObservableCollection<MessageInfo> _promoItemsList;
    }
}
