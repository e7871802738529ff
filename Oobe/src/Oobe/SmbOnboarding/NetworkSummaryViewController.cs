/*
 * Drives the network summary step of the setup wizard. It fills labels from a resource instance,
 * shows a device image, and mirrors an OobeNetworkSummaryViewModel whose PropertyChanged events
 * are moved to the main thread and turned into field updates, alerts and dialogs. ViewWillAppear
 * subscribes to the view model and sets up the controls. ViewDidAppear runs the model's
 * initialization once and then clears WaitingForData, and that leads VM_PropertyChanged to call
 * PopulateData, which fills the Wi-Fi or Ethernet details. ViewWillDisappear unsubscribes. For one
 * connection type the image comes from a product image server: a model name mapper XML is fetched,
 * with a local file as fallback, the model is mapped to a product class, and the matching PNG is
 * downloaded into local storage. When the popup is on Manual, Next applies the typed IP settings
 * before handing control to the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using AppKit;
using CoreGraphics;
using DryIoc;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac.Oobe.SmbOnboarding;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SwaggerSvcs;
using IXVEVO.Jarvis.Storage;
using HPResourceInstance.Abstractions;
using StandardStyles;

namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so a storyboard or nib
    /// that names it creates this managed type.
    /// </summary>
    [Register("NetworkSummaryViewController")]
    public class NetworkSummaryViewController : OobeViewController
    {
        #region class

        /// <summary>
        /// Static, so every instance shares it; it is set from Wizard.OobeSession on each
        /// appearance.
        /// </summary>
        static Guid _currentSession;
        /// <summary>
        /// Set on the first ViewDidAppear, so the view model's initialization and the product info
        /// load run at most once per controller instance.
        /// </summary>
        private bool _appeared;
        /// <summary>
        /// Guards the lambda handlers added to DhcpPopup, IpAddress and EditProxyBtn in
        /// ViewWillAppear. The controls outlive each appearance, so adding the handlers again would
        /// run each of them several times per event.
        /// </summary>
        private bool _controlHandlersAdded;
        /// <summary>
        /// Created on first appearance and kept for the life of the controller; its PropertyChanged
        /// handlers are added in ViewWillAppear and removed in ViewWillDisappear.
        /// </summary>
        private OobeNetworkSummaryViewModel _vm;
        /// <summary>
        /// Device taken from the wizard's setup helper on each appearance and used for the image
        /// lookup and the printer name; it may be null.
        /// </summary>
        private DeviceDataContract _currentDevice;
        int _regionNdx;
        int _languageNdx;
        string _imageFilePath;
        /// <summary>
        /// Mapper file read by InitializeModelMapperData when the server copy cannot be fetched or
        /// does not parse.
        /// </summary>
        private const string LOCAL_MODEL_NAME_MAPPER_FILE_NAME = @".\ModelNameMapper_Beta.xml";
        /// <summary>
        /// Static and loaded only while null, so the first controller to appear loads it and later
        /// instances reuse it.
        /// </summary>
        private static IResourceInstance _infoResourceInstance;

        /// <summary>
        /// Result of the last InitializeModelMapperData call made from GetProductImageUri.
        /// </summary>
        public bool IsInitialized { get; private set; }
        private readonly IHttpProvider _hpHttpClient;
        private IHPFileSystem _hpFileSystem;
        private IBaseProductInfo _productInfoFromServer;
        /// <summary>
        /// Parsed mapper data. Only a successful InitializeFromString replaces it, so a failed
        /// parse keeps the previous data for GetProductClass.
        /// </summary>
        private ProductInfo _productInfo;
        /// <summary>
        /// Chosen on each GetProductImageUri call from the production setting. Both the mapper XML
        /// URI and the image URI are built on it, so it must be set before
        /// InitializeModelMapperData runs.
        /// </summary>
        private string _productImageServer;
        private const string STAGE_IMG_SERVER_URL = "https://static-beta.printvendor.example/";
        private const string PROD_IMG_SERVER_URL = "https://static.printvendor.example/";
        /// <summary>
        /// Static, so the last mapper XML fetched is shared by every instance; it is null after
        /// three failed requests.
        /// </summary>
        public static string modelNameMapperXmlData;
        private string _alertTitle = string.Empty;
        private string _alertText = string.Empty;
        bool _detailsLoaded;
        /// <summary>
        /// Exported to Objective-C, with WillChangeValue and DidChangeValue around the write, so
        /// key-value observers of this key see each change. Once it is true, PopulateData no longer
        /// writes the fields; a Retry from the non-ICC dialog sets it back to false.
        /// </summary>
        [Export("DetailsLoaded")]
        public bool DetailsLoaded
        {
            get { return _detailsLoaded; }
            set
            {
                this.WillChangeValue("DetailsLoaded");
                _detailsLoaded = value;
                this.DidChangeValue("DetailsLoaded");
            }
        }
        bool _waitingForDataProgress;
        /// <summary>
        /// Exported for key-value observing like DetailsLoaded; it is written only in the
        /// WaitingForData case of VM_PropertyChanged, on the main thread, mirroring the view
        /// model's flag.
        /// </summary>
        [Export("WaitingForDataProgress")]
        public bool WaitingForDataProgress
        {
            get { return _waitingForDataProgress; }
            set
            {
                this.WillChangeValue("WaitingForDataProgress");
                _waitingForDataProgress = value;
                this.DidChangeValue("WaitingForDataProgress");
            }
        }

        #region Custom Constructors
        /// <summary>
        /// Used when the native side creates the managed wrapper for an existing object.
        /// </summary>
        public NetworkSummaryViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Used when the controller is unarchived from a nib or storyboard.
        /// </summary>
        [Export("initWithCoder:")]
        public NetworkSummaryViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public NetworkSummaryViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Called by all three constructors but does nothing, so the resources, view model and
        /// controls are only set up in ViewWillAppear.
        /// </summary>
        void Initialize()
        {
        }
        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        /// <summary>
        /// Runs on every appearance. It loads the shared resource instances if needed, creates the
        /// view model once, subscribes to its events, passes the wizard's command args to
        /// FirstTimeInit, fills the static labels and picks a device image. Any exception is caught
        /// and logged so the view still appears, with the controls after the failing step left
        /// unset.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            try
            {
                if (_infoResourceInstance == null)
                {
                    _infoResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.AnywhereResource);
                }
                if (OobeViewController._resourceInstance == null)
                {
                    OobeViewController._resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
                }
                if (_vm == null)
                {
                    // Built from the shared device manager and logger. It is kept across
                    // appearances, so its state survives navigating away and back.
                    _vm = new OobeNetworkSummaryViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
                }

                // Added on every appearance and removed in ViewWillDisappear; the pairing keeps
                // handlers from piling up across appearances.
                _vm.PropertyChanged += VM_PropertyChanged;
                _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;

                _currentSession = Wizard.OobeSession;
                OobeExtCommandEventArgs oobeArgs = Wizard.OobeCommandArgs;

                _vm.FirstTimeInit(oobeArgs);
                oobeArgs.OobeSetupHelper.AwcType.ToString();
                _currentDevice = oobeArgs?.OobeSetupHelper?.CurrentDevice;

                // Network Settings Controls
                NetworkSummaryTitle.StringValue = OobeViewController._resourceInstance.GetString("NetworkSettingsHeader.Text");
                NetworkNameLbl.StringValue = OobeViewController._resourceInstance.GetString("NetworkSettingsNameLabel.Text");
                DhcpLbl.StringValue = OobeViewController._resourceInstance.GetString("NetworkSettingsConfigureIpLabel.Text");
                // Item 0 is Auto (DHCP) and item 1 is Manual. PopulateData and
                // HandleRightButtonClick depend on this order. Refilled on each appearance, the
                // popup keeps Manual if it was chosen before.
                var dhcpSelection = DhcpPopup.IndexOfSelectedItem;
                DhcpPopup.RemoveAllItems();
                DhcpPopup.AddItem(new NSString(OobeViewController._resourceInstance.GetString("NetworkSettingsAuto.Text")));
                DhcpPopup.AddItem(new NSString(OobeViewController._resourceInstance.GetString("NetworkSettingsManual.Text")));
                if (dhcpSelection == 1)
                    DhcpPopup.SelectItem(1);
                if (!_controlHandlersAdded)
                {
                // Switching to Manual makes the IP, gateway and DNS fields editable and shows the
                // note. Switching back to Auto puts back the view model's values, hides the note
                // and clears any IP error.
                DhcpPopup.Activated += (sender, arg) => { 
                    ChangeNetworkSettingsEditable(DhcpPopup.IndexOfSelectedItem == 0 ? false : true);
                    ManualNote.Hidden = DhcpPopup.IndexOfSelectedItem == 0;
                    _vm.ShowIpError = false;
                };
                }
                ManualNote.StringValue = OobeViewController._resourceInstance.GetString("NetworkSettingsError.Text");
                if (!_controlHandlersAdded)
                {
                    // Any typing in the IP field hides the IP error until the next validation sets
                    // it again.
                    IpAddress.Changed += (object sender, EventArgs args) => { _vm.ShowIpError = false; };
                }
                IpAddressLbl.StringValue = OobeViewController._resourceInstance.GetString("NetworkSettingsIpLabel.Text");
                IpErrorText.StringValue = OobeViewController._resourceInstance.GetString("ProxyInvalidError.Text");
                // The error box starts collapsed, hidden and with zero height so the layout closes
                // the gap; the ShowIpError case opens it to 22 points.
                IpErrorBox.Hidden = true;
                IpErrorBoxHeightConstraint.Constant = 0;
                GatewayLbl.StringValue = OobeViewController._resourceInstance.GetString("NetworkSettingsGatewayLabel.Text");
                DnsResolversLbl.StringValue = OobeViewController._resourceInstance.GetString("NetworkSettingsDnsLabel.Text");
                MacAddressLbl.StringValue = OobeViewController._resourceInstance.GetString("NetworkSettingsMacAddressLabel.Text");
                ProxySettingLbl.StringValue = OobeViewController._resourceInstance.GetString("NetworkSettingsProxySettingsLabel.Text");
                EditProxyBtn.Title = OobeViewController._resourceInstance.GetString("EditProxyButton.Content");
                if (!_controlHandlersAdded)
                {
                    EditProxyBtn.HyperLink_Click += (sender, arg) => { _vm.ProxyButtonHandler(); };
                }
                // Set after all three guarded blocks, so later appearances skip every one of them.
                _controlHandlersAdded = true;

                BaseViewController._logHelper.LogInfo(() => string.Concat("Printerconnection value----", oobeArgs.OobeSetupHelper.PrinterConnection));
                // Image source order: for this connection type, a downloaded product image or else
                // the bundled generic image. Otherwise the current device's large image path, then
                // the device manager's selected item, then the generic image.
                if (oobeArgs.OobeSetupHelper.PrinterConnection == PrinterConnectionType.HP_2or3MacroNoAlerts)
                {
                    BaseViewController._logHelper.LogInfo(() => "The device is in AWC mode..");
                    // Runs synchronously, so the mapper XML requests, the pauses between them and
                    // any image download all finish before ViewWillAppear returns.
                    var deviceImgAwc = GetProductImageFileNameAwc();
                    BaseViewController._logHelper.LogInfo(() => "[NetworkSummaryVM]GetProductImageFileNameAwc value ==> " + deviceImgAwc);
                    if ((!string.IsNullOrWhiteSpace(deviceImgAwc)) && (File.Exists(deviceImgAwc)))
                    {
                        BaseViewController._logHelper.LogInfo(() => "AWC image available. Displaying the device image --> " + deviceImgAwc + " in the Network Summary screen");
                        DeviceImage.Image = new NSImage(deviceImgAwc);
                    }
                    else
                    {
                        BaseViewController._logHelper.LogInfo(() => "AWC image unavailable. Falling back to GenericLarge.png");
                        DeviceImage.Image = NSImage.ImageNamed("GenericLarge.png");
                    }
                }
                else if (!string.IsNullOrEmpty(_currentDevice?.DeviceImageLarge))
                {
                    BaseViewController._logHelper.LogInfo(() => "_currentDevice Device image has value---- " + _currentDevice.DeviceImageLarge);
                    DeviceImage.Image = new NSImage(_currentDevice.DeviceImageLarge);
                }
                else if (!string.IsNullOrEmpty(BaseViewController._deviceManager.SelectedItem?.DeviceImageLarge))
                {
                    BaseViewController._logHelper.LogInfo(() => "_deviceManger selecteddevice Device image has value---- " + BaseViewController._deviceManager.SelectedItem.DeviceImageLarge);
                    DeviceImage.Image = new NSImage(BaseViewController._deviceManager.SelectedItem.DeviceImageLarge);
                }
                else
                {
                    BaseViewController._logHelper.LogInfo(() => "DeviceImage is null.");
                    DeviceImage.Image = NSImage.ImageNamed("GenericLarge.png");
                }

            }
            catch (Exception ex)
            {
                BaseViewController._logHelper.LogEnter(ex.Message);
            }
        }

        /// <summary>
        /// Being async void, it awaits without blocking, but callers cannot observe its completion
        /// or exceptions. Only the first appearance loads data, and the load is skipped when the
        /// window's last state was miniaturized. Setting WaitingForData to false at the end is what
        /// the WaitingForData case of VM_PropertyChanged reacts to by filling the network fields.
        /// </summary>
        public async override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if (!_appeared)
            {
                _appeared = true;
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    await _vm.Initialize();
                    ProductInfoContainer productInfo = await _vm.GetProductinfo();
                    // Product info is applied before WaitingForData is cleared, so the description
                    // fields are set before the network details are filled.
                    UpdateProductInfoInUI(productInfo);
                    _vm.WaitingForData = false;
                }
            }
        }

        /// <summary>
        /// Removes the two view model handlers added in ViewWillAppear; the control handlers stay
        /// attached because the controls are reused.
        /// </summary>
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// Reads the property name where the event is raised and handles it on the main thread,
        /// because every case touches AppKit controls. Cases that open dialogs await them inside
        /// the posted lambda, so this method returns before the dialog's result is known.
        /// </summary>
        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            this.InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "WaitingForData":
                        msg += _vm.WaitingForData;
                        WaitingForDataProgress = _vm.WaitingForData;
                        if (!_vm.WaitingForData)
                        {
                            // Fills the fields only when loading ends; PopulateData itself does
                            // nothing once DetailsLoaded is true.
                            PopulateData();
                            // While a non-ICC failure is shown, the Next button is left as it is.
                            if (!_vm.ShowNonIccFail)
                            {
                                Wizard.RightButtonVisible = true;
                            }
                        }
                        break;

                    case "AlreadyPaired":
                        msg += _vm.AlreadyPaired;
                        // Proxy editing is turned off once the device is reported as already
                        // paired.
                        EditProxyBtn.Enabled = !_vm.AlreadyPaired;
                        break;

                    case "ShowRecoverableError":
                        msg += _vm.ShowRecoverableError;
                        if (_vm.ShowRecoverableError)
                        {
                            AlertArguments alert = new AlertArguments(
                                style: AlertStyle.Error,
                                title: OobeViewController._resourceInstance.GetString("NetworkSettingsHeader.Text"),
                                text: _vm.ErrorMsg
                            );
                            alert.AddButton(AlertButtonStyle.Primary,
                                            OobeViewController._resourceInstance.GetString("CloseBtn.Content"),
                                            id: 1,
                                            enable: true,
                                            shouldDismiss: true);
                            await DisplayAlert(alert);
                            // Cleared only after the alert is dismissed, so the flag stays true
                            // for as long as the alert is open.
                            _vm.ShowRecoverableError = false;
                        }
                        break;

                    case "ShowIpError":
                        msg += _vm.ShowIpError;
                        IpErrorBox.Hidden = !_vm.ShowIpError;
                        // 22 points opens the error box and 0 collapses it, matching the initial
                        // state set in ViewWillAppear.
                        IpErrorBoxHeightConstraint.Constant = _vm.ShowIpError ? 22 : 0;
                        break;

                    case "ShowIccFail":
                        msg += _vm.ShowIccFail;
                        if (_vm.ShowIccFail)
                        {
                            // The dialog's yes or no result is passed straight to the view model,
                            // which decides what follows.
                            bool iccResult = await ShowIccDialog(null, null, NetworkDiagnosticsStatus.Unknown);
                            _vm.IccFailHandler(iccResult);
                        }
                        break;

                    case "ShowNonIccFail":
                        msg += _vm.ShowNonIccFail;
                        if (_vm.ShowNonIccFail)
                        {
                            // Recorded as a modal display before the dialog opens.
                            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ModalWindowDisplayed, "NetworkSummaryNonIccModal", "HardwareSetup-v01", "/OobeNetworkSummary/", null, null, null, null);
                            PageSubId nonIccResults = await ShowNonIccDialog(null, null, true);
                            if (nonIccResults == PageSubId.Retry)
                            {
                                // Retry clears DetailsLoaded, so the next time loading ends
                                // PopulateData fills the fields again with fresh data.
                                DetailsLoaded = false;
                            }
                            _vm.PrinterFailureHandler(nonIccResults, false);
                        }
                        break;

                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation;
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;

                    case "ShowInfoNotAvailable":
                        msg += _vm.ShowInfoNotAvailable;
                        if (_vm.ShowInfoNotAvailable)
                        {
                            AlertArguments infoAlert = new AlertArguments(
                                style: AlertStyle.Error,
                                title: "Network info not available",
                                text: _vm.ErrorMsg);
                            infoAlert.AddButton(AlertButtonStyle.Primary,
                                            "Close",
                                            id: 1,
                                            enable: true,
                                            shouldDismiss: true);
                            await DisplayAlert(infoAlert);
                            _vm.ShowInfoNotAvailable = false;
                        }
                        break;

                    case "ShowLostConnectionError":
                        msg += _vm.ShowLostConnectionError;
                        if (_vm.ShowLostConnectionError)
                        {
                            PageSubId result = await ShowLostConnectionDialog(null, null, PageId.NetworkSummary);
                            _vm.PrinterFailureHandler(result, true);
                            // The Next button is hidden after the lost-connection result is
                            // handled; the WaitingForData case shows it again once a load ends
                            // without a non-ICC failure.
                            Wizard.RightButtonVisible = false;
                        }
                        break;

                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// Copies the view model's network values into the controls once per load. Wi-Fi data is
        /// preferred over Ethernet. When both lists are empty nothing is filled and DetailsLoaded
        /// stays false, so a later load can still fill the fields.
        /// </summary>
        void PopulateData()
        {
            BaseViewController._logHelper.LogEnter(() => string.Format("WifiData.Count: {0} EthernetData.Count: {1}", _vm.WifiData.Count, _vm.EthernetData.Count));

            var data = (_vm.WifiData.Count > 0) ? _vm.WifiData : (_vm.EthernetData.Count > 0) ? _vm.EthernetData : null;

            if (!DetailsLoaded && data != null)
            {
                // The network name is preferred; when it is null, the domain name is shown if it
                // has a value.
                if (_vm.NetworkName != null)
                {
                    NetworkName.StringValue = _vm.NetworkName;
                }

                else if (string.IsNullOrEmpty(_vm.DomainName))
                {
                    NetworkName.Hidden = false;
                    NetworkNameLbl.Hidden = false;
                    NetworkNameLblHeightConstraints.Constant = 0;
                }
                else
                {
                    NetworkName.StringValue = _vm.DomainName;
                }

                // Index 0 is Auto and index 1 is Manual, the order set up in ViewWillAppear.
                DhcpPopup.SelectItem(_vm.DhcpEnabled ? 0 : 1);
                ManualNote.Hidden = _vm.DhcpEnabled;
                ChangeNetworkSettingsEditable(!_vm.DhcpEnabled);
                IpAddress.StringValue = _vm.IpAddress;
                Gateway.StringValue = _vm.Gateway;
                DnsResolvers.StringValue = _vm.DnsResolvers;
                // Splits each run of 12 characters into six colon-separated pairs: AABBCCDDEEFF
                // becomes AA:BB:CC:DD:EE:FF. A string shorter than 12 characters has no match and
                // is shown unchanged.
                var pattern = @"(.{2})(.{2})(.{2})(.{2})(.{2})(.{2})";
                var replacement = "$1:$2:$3:$4:$5:$6";
                MacAddress.StringValue = Regex.Replace(_vm.MacAddress, pattern, replacement);
                ProxySetting.StringValue = _vm.ProxyEnabled ? OobeViewController._resourceInstance.GetString("On.Text")
                                                            : OobeViewController._resourceInstance.GetString("Off.Text");
                // Set last, so later loads leave the fields alone. That includes the load that
                // ends after manual settings are applied, so typed values are kept.
                DetailsLoaded = true;
            }

            BaseViewController._logHelper.LogExit("");
        }

        #region ProductInfoLogic
        /// <summary>
        /// Returns the local path of the current device's product image, downloading it first when
        /// it is not already in the images folder under local storage. Returns null when there is
        /// no current device, when no URI or file name can be built, or when the download throws;
        /// the caller also checks File.Exists on the result.
        /// </summary>
        public string GetProductImageFileNameAwc()
        {
            string location = null;
            var fileSystem = BaseViewController.TheContainer.Resolve<IHPFileSystem>();
            string baseDownloadFolderPath = Path.Combine(fileSystem.GetLocalStorageFolderPath(), @"HPBaseCommunication/Images");

            if (_currentDevice != null)
            {
                var modelName = _currentDevice.ModelName;
                var modelSeriesName = _currentDevice.ModelSeriesName;
                // Each call reloads the mapper data from the server, so this step can make up to
                // three requests before any image is fetched.
                Uri imageUri = GetProductImageUri(modelName);
                BaseViewController._logHelper.LogInfo(() => $"Imageuri------{imageUri}");
                if (imageUri != null)
                {
                    string fileName = ParseFileNameFromUri(imageUri);
                    if (fileName != null)
                    {
                        location = Path.Combine(baseDownloadFolderPath, fileName);
                        // A file already on disk is reused as it is, without checking it against
                        // the server.
                        if (!File.Exists(location))
                        {
                            using (var client = new WebClient())
                            {
                                BaseViewController._logHelper.LogInfo(() => $"Downloading image from {modelName} ({fileName})");

                                try
                                {
                                    BaseViewController._logHelper.LogInfo(() => $"Imageuri = {imageUri.OriginalString}");
                                    // A synchronous download. If it throws, location is reset to
                                    // null so the caller falls back to the generic image.
                                    client.DownloadFile(imageUri, location);
                                    BaseViewController._logHelper.LogInfo(() => $"Finished downloading large image for {modelName}");
                                }
                                catch (Exception e)
                                {
                                    BaseViewController._logHelper.LogInfo(() => $"Exception downloading file : {fileName}--{e}");
                                    location = null;
                                }
                            }
                        }
                        else
                        {
                            BaseViewController._logHelper.LogInfo(() => $"Using the image file already downloaded for {modelSeriesName}");
                        }
                    }
                }
                else
                {
                    BaseViewController._logHelper.LogInfo(() => $"Unable to locate image file for {modelName}");
                }
            }
            return location;
        }

        /// <summary>
        /// Takes the text after the last slash, so .../Images/Model_A_500.png gives
        /// Model_A_500.png. A URI that ends in a slash gives an empty string, not null.
        /// </summary>
        private static string ParseFileNameFromUri(Uri imageUri)
        {
            return imageUri.ToString().Split('/').LastOrDefault();
        }

        /// <summary>
        /// Builds the image URI for a model. It picks the server from the production setting,
        /// reloads the mapper data, maps the model to its product class, replaces spaces with
        /// underscores and adds _500.png, so product class Model A gives
        /// .../Images/Model_A_500.png. Returns null when the class is null or empty, meaning no
        /// mapper data or no match.
        /// </summary>
        private Uri GetProductImageUri(string modelName)
        {
            BaseViewController._logHelper.LogInfo(() => "Navigated to GetProductImageUri");
            BaseViewController._logHelper.LogInfo(() => $"Image Server Url used : ${BaseViewController._devSettings.IsProduction}");

            _productImageServer = BaseViewController._devSettings.IsProduction ? PROD_IMG_SERVER_URL : STAGE_IMG_SERVER_URL;
            // The result is only recorded. The lookup below runs with whatever _productInfo holds,
            // including data from an earlier successful parse.
            IsInitialized = InitializeModelMapperData();
            string productClass = GetProductClass(modelName);
            Uri imageuri = null;
            if (!string.IsNullOrEmpty(productClass))
            {
                string imageFileName = productClass.Replace(' ', '_');
                imageuri = new Uri(_productImageServer + "dca/device_data/HPBaseCommunication/Images/" + imageFileName + "_500.png");
            }
            return imageuri;
        }
        private Dictionary<string, Uri> SettingsInfo { get; set; }

        /// <summary>
        /// Maps a model name to its product class by scanning the mapper items in order. The first
        /// item wins if its product class equals the name or one of its trimmed model names does,
        /// ignoring case in both tests. Returns null when the name or the mapper data is missing
        /// and an empty string when nothing matches; GetProductImageUri treats both as no image.
        /// </summary>
        private string GetProductClass(string modelName)
        {
            string productClass = null;
            if (!string.IsNullOrEmpty(modelName) && _productInfo != null && _productInfo.Items != null)
            {
                productClass = string.Empty;
                foreach (ProductInfoModels item in _productInfo.Items)
                {
                    if (item.ProductClass.ToUpperInvariant().Equals(modelName.ToUpperInvariant()))
                    {
                        productClass = item.ProductClass;
                        break;
                    }
                    else if (item.ModelName != null && item.ModelName.Any(name => name.Value.Trim().Equals(modelName, StringComparison.OrdinalIgnoreCase)))
                    {
                        productClass = item.ProductClass;
                        break;
                    }
                }
            }
            return productClass;
        }
        /// <summary>
        /// Serializes InitializeModelMapperData, which writes the shared static XML field and
        /// _productInfo.
        /// </summary>
        private readonly object _initializeLock = new object();

        /// <summary>
        /// Loads the mapper data, trying the server copy first and the local file second. Returns
        /// true as soon as either one parses. Returns false when reading the local file throws or
        /// when its content does not parse either.
        /// </summary>
        private bool InitializeModelMapperData()
        {
            lock (_initializeLock)
            {
                BaseViewController._logHelper.LogInfo(() => "Navigated to InitializeModelMapperData");
                Uri modelNameMapperUri = new Uri(_productImageServer + "dca/device_data/HPBaseCommunication/ModelNameMapper.xml");
                modelNameMapperXmlData = GetModelNameMapperFromServer(modelNameMapperUri);
                // Initialize the mapping table from the content of the Model Name Mapper file downloaded from the Product Image Server
                if (modelNameMapperXmlData != null && InitializeFromString(modelNameMapperXmlData))
                {
                    BaseViewController._logHelper.LogInfo(() => "ProductModelData initialized with XML data from ProductImageServer");
                    return true;
                }

                try
                {
                    // Reached only when the server copy is null or fails to parse.
                    using (StreamReader sr = new StreamReader(LOCAL_MODEL_NAME_MAPPER_FILE_NAME, Encoding.UTF8))
                    {
                        String prodModelNameMapperXmlData = sr.ReadToEnd();
                        if (InitializeFromString(prodModelNameMapperXmlData))
                        {
                            BaseViewController._logHelper.LogInfo(() => "ProductModelData initialized with local ModelNameMapper_Beta.xml file");
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    BaseViewController._logHelper.LogInfo(() => "Initialization failed. Unable to read Model Name Mapper data from local file: " + LOCAL_MODEL_NAME_MAPPER_FILE_NAME);
                    return false;
                }

                BaseViewController._logHelper.LogInfo(() => "Initialization failed. Reason Unknown");
                return false;
            }
        }

        /// <summary>
        /// Fetches the mapper XML, making up to three requests and returning null if none succeeds.
        /// A 500 ms pause that blocks the calling thread follows every request except the third,
        /// including a successful one. For example, three failures give three requests, two pauses
        /// and a null result; success on the first try still waits one pause before returning.
        /// </summary>
        private string GetModelNameMapperFromServer(Uri modelNameMapperUri)
        {
            BaseViewController._logHelper.LogInfo(() => "Navigated to GetModelNameMapperFromServer");
            string modelNameMapperXmlFile = null;

            int requestCount = 0;
            int requestTimeout = 5000;

            while ((modelNameMapperXmlFile == null))
            {
                ++requestCount;
                BaseViewController._logHelper.LogInfo(() => $"Attempt {requestCount} to get the ModelNameMapper data from the server (requestTimeout = {requestTimeout})");

                WebRequestWrapper req = new WebRequestWrapper();
                modelNameMapperXmlFile = req.WebGetRequest(modelNameMapperUri, false, "MacUser", 5000);
                if (requestCount >= 3)
                {
                    break;
                }
                requestTimeout = 2 * requestTimeout;
                Task.Delay(500).Wait();
            }
            return modelNameMapperXmlFile;
        }
        /// <summary>
        /// Parses mapper XML into _productInfo. DTDs are ignored and no resolver is set, so parsing
        /// fetches no external resources. Returns false for null or empty input or on a parse
        /// error, and in those cases the previous _productInfo is kept.
        /// </summary>
        public bool InitializeFromString(string xmlData)
        {
            bool initialized = false;
            if (!string.IsNullOrEmpty(xmlData))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProductInfo));
                using (StringReader stringReader = new StringReader(xmlData))
                {
                    try
                    {
                        XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                        _productInfo = (ProductInfo)xmlSerializer.Deserialize(XmlReader.Create(stringReader, readerSettings));
                        initialized = true;
                    }
                    catch (Exception ex)
                    {
                        BaseViewController._logHelper.LogInfo(() => $"Exception caught== {ex}");
                    }
                }
            }
            return initialized;
        }
        #endregion End-2

        /// <summary>
        /// true makes the IP, gateway and DNS fields editable, selectable and bordered and moves
        /// focus to the IP field. false first aborts any edit in progress and puts back the view
        /// model's values, showing null as empty, so typed text is dropped.
        /// </summary>
        void ChangeNetworkSettingsEditable(bool value)
        {
            if (!value)
            {
                IpAddress.AbortEditing();
                Gateway.AbortEditing();
                DnsResolvers.AbortEditing();
                IpAddress.StringValue = _vm.IpAddress ?? string.Empty;
                Gateway.StringValue = _vm.Gateway ?? string.Empty;
                DnsResolvers.StringValue = _vm.DnsResolvers ?? string.Empty;
            }
            else
            {
                IpAddress.BecomeFirstResponder();
            }
            IpAddress.Editable = value;
            Gateway.Editable = value;
            DnsResolvers.Editable = value;
            IpAddress.Selectable = value;
            Gateway.Selectable = value;
            DnsResolvers.Selectable = value;
            IpAddress.Bordered = value;
            Gateway.Bordered = value;
            DnsResolvers.Bordered = value;
        }

        /// <summary>
        /// Applies the typed IP, gateway and DNS values through the view model, with the Next
        /// button disabled meanwhile; the callback reports whether the device is still reachable.
        /// If the settings were accepted but the connection is lost, a dialog repeats: Reconnect
        /// runs VerifyNewSettings, and Visit Support opens a support page and shows the dialog
        /// again. Returns true only when the settings were applied and the connection is confirmed.
        /// </summary>
        async Task<bool> ManualEditNetworkSettings()
        {
            _vm.WaitingForData = true;
            Wizard.WizardRightButton.Enabled = false;
            bool connected = false;
            // connected is written by the callback during this call and stays false if the
            // callback is never invoked.
            bool success = await _vm.SetNetworkButtonHandler(IpAddress.StringValue, Gateway.StringValue, DnsResolvers.StringValue, (val) => { connected = val; });

            Wizard.WizardRightButton.Enabled = true;
            _vm.WaitingForData = false;

            if (success)
            {
                DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ModalWindowDisplayed, "ManualNetworkIpLostConnectionModal", "HardwareSetup-v01", "/OobeNetworkSummary/", null, null, null, null);
                // Only a true result from the reconnect check ends this loop, so the wizard stays
                // on this dialog until the device is reachable again.
                while (!connected)
                {
                    string titleString = OobeViewController._resourceInstance.GetString("ProxyLostConnectionModelTitle.Text");
                    string msgString = OobeViewController._resourceInstance.GetString("ProxyLostConnectionModelText.Text") + "\n\n" + OobeViewController._resourceInstance.GetString("ProxyLostConnectionModelText1.Text");
                    AlertArguments alert = new AlertArguments(
                        style: AlertStyle.Error,
                        title: titleString,
                        text: msgString
                    );
                    alert.AddButton(AlertButtonStyle.Primary,
                                    OobeViewController._resourceInstance.GetString("ReconnectBtn.Content"),
                                    id: 1,
                                    enable: true,
                                    shouldDismiss: true);
                    alert.AddButton(AlertButtonStyle.Secondary,
                                    OobeViewController._resourceInstance.GetString("VisitSupportBtn.Content"),
                                    id: 2,
                                    shouldDismiss: true,
                                    clickAction: (buttonAlert) =>
                                    {
                                        var url = _vm.IsHpPlus ? new NSUrl ("https://support.printvendor.example/printplus")
                                                               : new NSUrl("http://www.printvendor.example/support");
                                        NSWorkspace.SharedWorkspace.OpenUrl(url);
                                    }
                                    );
                    var alertResult = await DisplayAlert(alert);
                    if (alertResult.Button.Id == 1)
                    {
                        Wizard.WizardRightButton.Enabled = false;
                        _vm.WaitingForData = true;
                        connected = await _vm.VerifyNewSettings("");
                    }
                }

                Wizard.WizardRightButton.Enabled = true;
                _vm.WaitingForData = false;
            }

            return success && connected;
        }

        #endregion

        /// <summary>
        /// Home navigation is refused while the view model is loading. The zero delay completes at
        /// once and only gives the method an await.
        /// </summary>
        public async override Task<bool> AllowNavigationHome()
        {
            await Task.Delay(0);
            if (_vm.WaitingForData)
                return false;
            return true;
        }

        /// <summary>
        /// Styles the three description fields and the hover tooltip, then fills the fields by
        /// which of description and location are present. Both give description, location and
        /// printer name; only the description gives description and printer name; only the location
        /// gives printer name and location; neither gives just the printer name and hides the info
        /// icon. A null productInfo leaves the fields unchanged.
        /// </summary>
        private void UpdateProductInfoInUI(ProductInfoContainer productInfo)
        {
            BaseViewController._logHelper?.LogEnter("");

            DeviceDescFieldOne.Font = NSFont.FromFontName("HPSimplified-Bold", DeviceDescFieldOne.Font.PointSize);
            DeviceDescFieldTwo.Font = NSFont.FromFontName("HPSimplified-Regular", DeviceDescFieldTwo.Font.PointSize);
            DeviceDescFieldThree.Font = NSFont.FromFontName("HPSimplified-Regular", DeviceDescFieldThree.Font.PointSize);
            DescToolTipCustomView.WantsLayer = true;
            DescToolTipCustomView.Layer.BackgroundColor = NSColor.Black.CGColor;
            DescToolTipCustomView.Layer.CornerRadius = 5;
            DescTooltipLabel.StringValue = OobeViewController._resourceInstance.GetString("NetworkScreenFriendlyNameToolTip.Text");
            DescTooltipLabel.Font = NSFont.FromFontName("HPSimplified-Regular", DescTooltipLabel.Font.PointSize);
            // The model name is preferred. The display name is used only when the model name is
            // empty. Without a current device the name is empty.
            string printerName = !string.IsNullOrEmpty(_currentDevice?.ModelName) ? _currentDevice.ModelName : (_currentDevice?.DisplayName ?? string.Empty);

            BaseViewController._logHelper?.LogInfo(() => "Printer Name - " + printerName + " ModelName - " + _currentDevice?.ModelName + " DisplayName - " + _currentDevice?.DisplayName);

            DescToolTipCustomView.TranslatesAutoresizingMaskIntoConstraints = false;


            if (productInfo != null)
            {
                if (!string.IsNullOrEmpty(productInfo.DeviceDescription) && !string.IsNullOrEmpty(productInfo.DeviceLocation))
                {
                    DeviceDescFieldOne.StringValue = productInfo.DeviceDescription;
                    DeviceDescFieldTwo.StringValue = productInfo.DeviceLocation;
                    DeviceDescFieldThree.StringValue = printerName;
                }
                else if (!string.IsNullOrEmpty(productInfo.DeviceDescription) && string.IsNullOrEmpty(productInfo.DeviceLocation))
                {
                    DeviceDescFieldOne.StringValue = productInfo.DeviceDescription;
                    DeviceDescFieldTwo.StringValue = printerName;
                    DeviceDescFieldThree.StringValue = "";
                }
                else if (string.IsNullOrEmpty(productInfo.DeviceDescription) && !string.IsNullOrEmpty(productInfo.DeviceLocation))
                {
                    DeviceDescFieldOne.StringValue = printerName;
                    DeviceDescFieldTwo.StringValue = productInfo.DeviceLocation;
                    DeviceDescFieldThree.StringValue = "";
                }
                else
                {
                    DeviceDescFieldOne.StringValue = printerName;
                    DeviceDescFieldTwo.StringValue = "";
                    DeviceDescFieldThree.StringValue = "";
                    DescInfoImage.Hidden = true;
                }
            }

            // Tagged view=imageView so the mouse handlers can tell this area apart; the controller
            // owns it and receives its events. It covers the icon's bounds at the time of this
            // call.
            var trackingArea = new NSTrackingArea(DescInfoImage.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, userInfo: new NSDictionary("view", "imageView"));
            DescInfoImage.AddTrackingArea(trackingArea);
        }

        /// <summary>
        /// When the pointer enters the info icon's area, swaps in the filled icon and fades the
        /// tooltip view in over one second. Events from other tracking areas only reach the base
        /// handler.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if ((string)(theEvent.TrackingArea?.UserInfo?.ValueForKey((NSString)"view") as NSString) == "imageView")
            {
                DescInfoImage.Image = NSImage.ImageNamed("info_black.png");
                NSAnimationContext.RunAnimation((context) =>
                {
                    context.Duration = 1.0;
                    DescToolTipCustomView.Animator.Hidden = false;
                }, () => { });
            }
            base.MouseEntered(theEvent);
        }

        /// <summary>
        /// Reverses MouseEntered, restoring the bordered icon and fading the tooltip out over one
        /// second.
        /// </summary>
        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            if ((string)(theEvent.TrackingArea?.UserInfo?.ValueForKey((NSString)"view") as NSString) == "imageView")
            {
                DescInfoImage.Image = NSImage.ImageNamed("info_black_bordered.png");
                NSAnimationContext.RunAnimation((context) =>
                {
                    context.Duration = 1.0;
                    DescToolTipCustomView.Animator.Hidden = true;
                }, () => { });
            }
        }

        #region NavButtonDelegate overrides

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        public override void HandleMiddleButtonClick(object sender, EventArgs args)
        {
            _vm.ProxyButtonHandler();
        }

        /// <summary>
        /// In Manual mode the typed settings must be applied and the connection confirmed before
        /// NextButtonHandler runs; in Auto mode it runs at once. Only exceptions thrown by
        /// NextButtonHandler are caught and logged.
        /// </summary>
        public async override void HandleRightButtonClick(object sender, EventArgs args)
        {
            bool settingOk = true;
            if (DhcpPopup.IndexOfSelectedItem == 1)
            {
                settingOk = await ManualEditNetworkSettings();
            }
            try
            {
                if (settingOk)
                {
                    _vm.NextButtonHandler();
                }
            }
            catch (Exception ex)
            {
                BaseViewController._logHelper?.LogException(() => "NetworkSummaryViewController-HandleRightButtonClick" + ex.Message, ex, true);
            }
        }

        /// <summary>
        /// Maps the cancel dialog's response to a view model handler; any other response is
        /// ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Cancel)
            {
                _vm.HideCancelDialog();
            }
        }
        #endregion

        #region Outlets

        [Outlet]
        NSImageView DescInfoImage { get; set; }

        [Outlet]
        NSView DescToolTipCustomView { get; set; }

        [Outlet]
        NSTextField DescTooltipLabel { get; set; }

        [Outlet]
        NSTextField DeviceDescFieldOne { get; set; }

        [Outlet]
        NSTextField DeviceDescFieldThree { get; set; }

        [Outlet]
        NSTextField DeviceDescFieldTwo { get; set; }

        [Outlet]
        NSImageView DeviceImage { get; set; }

        [Outlet]
        NSTextField DhcpLbl { get; set; }

        /// <summary>
        /// Item 0 is Auto and item 1 is Manual; HandleRightButtonClick reads the selected index to
        /// choose between the two paths.
        /// </summary>
        [Outlet]
        PopupButtonWithBorder DhcpPopup { get; set; }

        [Outlet]
        NSTextField DnsResolvers { get; set; }

        [Outlet]
        NSTextField DnsResolversLbl { get; set; }

        [Outlet]
        HyperLinkText EditProxyBtn { get; set; }

        [Outlet]
        NSTextField Gateway { get; set; }

        [Outlet]
        NSTextField GatewayLbl { get; set; }

        [Outlet]
        NSTextField IpAddress { get; set; }

        [Outlet]
        NSTextField IpAddressLbl { get; set; }

        [Outlet]
        NSBox IpErrorBox { get; set; }

        /// <summary>
        /// Switched between 0 and 22 together with the box's Hidden flag, so the hidden box takes
        /// no space.
        /// </summary>
        [Outlet]
        NSLayoutConstraint IpErrorBoxHeightConstraint { get; set; }

        [Outlet]
        NSTextField IpErrorText { get; set; }

        [Outlet]
        NSTextField MacAddress { get; set; }

        [Outlet]
        NSTextField MacAddressLbl { get; set; }

        [Outlet]
        NSTextField ManualNote { get; set; }

        [Outlet]
        NSTextField NetworkName { get; set; }

        [Outlet]
        NSTextField NetworkNameLbl { get; set; }

        [Outlet]
        NSLayoutConstraint NetworkNameLblHeightConstraints { get; set; }

        [Outlet]
        TitleText NetworkSummaryTitle { get; set; }

        [Outlet]
        NSTextField ProxySetting { get; set; }

        [Outlet]
        NSTextField ProxySettingLbl { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null. Each outlet is checked for null first, so a
        /// second call skips those already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (DescInfoImage != null)
            {
                DescInfoImage.Dispose();
                DescInfoImage = null;
            }

            if (DescToolTipCustomView != null)
            {
                DescToolTipCustomView.Dispose();
                DescToolTipCustomView = null;
            }

            if (DescTooltipLabel != null)
            {
                DescTooltipLabel.Dispose();
                DescTooltipLabel = null;
            }

            if (DeviceDescFieldOne != null)
            {
                DeviceDescFieldOne.Dispose();
                DeviceDescFieldOne = null;
            }

            if (DeviceDescFieldThree != null)
            {
                DeviceDescFieldThree.Dispose();
                DeviceDescFieldThree = null;
            }

            if (DeviceDescFieldTwo != null)
            {
                DeviceDescFieldTwo.Dispose();
                DeviceDescFieldTwo = null;
            }

            if (DeviceImage != null)
            {
                DeviceImage.Dispose();
                DeviceImage = null;
            }

            if (DhcpLbl != null)
            {
                DhcpLbl.Dispose();
                DhcpLbl = null;
            }

            if (DhcpPopup != null)
            {
                DhcpPopup.Dispose();
                DhcpPopup = null;
            }

            if (DnsResolvers != null)
            {
                DnsResolvers.Dispose();
                DnsResolvers = null;
            }

            if (DnsResolversLbl != null)
            {
                DnsResolversLbl.Dispose();
                DnsResolversLbl = null;
            }

            if (EditProxyBtn != null)
            {
                EditProxyBtn.Dispose();
                EditProxyBtn = null;
            }

            if (Gateway != null)
            {
                Gateway.Dispose();
                Gateway = null;
            }

            if (GatewayLbl != null)
            {
                GatewayLbl.Dispose();
                GatewayLbl = null;
            }

            if (IpAddress != null)
            {
                IpAddress.Dispose();
                IpAddress = null;
            }

            if (IpAddressLbl != null)
            {
                IpAddressLbl.Dispose();
                IpAddressLbl = null;
            }

            if (IpErrorBox != null)
            {
                IpErrorBox.Dispose();
                IpErrorBox = null;
            }

            if (IpErrorBoxHeightConstraint != null)
            {
                IpErrorBoxHeightConstraint.Dispose();
                IpErrorBoxHeightConstraint = null;
            }

            if (IpErrorText != null)
            {
                IpErrorText.Dispose();
                IpErrorText = null;
            }

            if (MacAddress != null)
            {
                MacAddress.Dispose();
                MacAddress = null;
            }

            if (MacAddressLbl != null)
            {
                MacAddressLbl.Dispose();
                MacAddressLbl = null;
            }

            if (ManualNote != null)
            {
                ManualNote.Dispose();
                ManualNote = null;
            }

            if (NetworkName != null)
            {
                NetworkName.Dispose();
                NetworkName = null;
            }

            if (NetworkNameLbl != null)
            {
                NetworkNameLbl.Dispose();
                NetworkNameLbl = null;
            }

            if (NetworkNameLblHeightConstraints != null)
            {
                NetworkNameLblHeightConstraints.Dispose();
                NetworkNameLblHeightConstraints = null;
            }

            if (NetworkSummaryTitle != null)
            {
                NetworkSummaryTitle.Dispose();
                NetworkSummaryTitle = null;
            }

            if (ProxySetting != null)
            {
                ProxySetting.Dispose();
                ProxySetting = null;
            }

            if (ProxySettingLbl != null)
            {
                ProxySettingLbl.Dispose();
                ProxySettingLbl = null;
            }
        }

        #endregion
    }
}
