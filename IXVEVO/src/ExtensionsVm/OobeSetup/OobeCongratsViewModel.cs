using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.ExtensionBase;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Provides the view model for the OOBE Setup congrats screen
    /// </summary>
    public class OobeCongratsViewModel : CancelPageViewModel
    {

        #region Declarations
        /// <summary>
        /// Device manager
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// IResourceInstance Instance
        /// </summary>
        private IResourceInstance _resourceInstance;

        /// <summary>
        /// Oobe setup helper
        /// </summary>
        private IOobeSetupHelper _oobeSetupHelper;

        /// <summary>
        /// Logging interface
        /// </summary>
        private readonly ILogHelper _logger;

        /// <summary>
        /// This is declared to hold the EventArgs
        /// </summary>
        OobeExtCommandEventArgs _oobeArgs;

        /// <summary>
        /// Driven field for Printer Model Name
        /// </summary>
        private string _printerModelName;

        /// <summary>
        /// Get or Set value of Printer Model Name
        /// </summary>
        public string PrinterModelName
        {
            // The getter always recomputes the name from the helper, so a value stored through the
            // setter is overwritten on the next read. It needs FirstTimeInit to have set
            // _oobeSetupHelper first.
            get
            {
                if (_oobeSetupHelper.CurrentDevice != null)
                {
                    // An empty DisplayName falls back to ModelName. The known device comes first,
                    // then the discovered printer, then the network display name.
                    _printerModelName = string.IsNullOrEmpty(_oobeSetupHelper.CurrentDevice.DisplayName) ? _oobeSetupHelper.CurrentDevice.ModelName : _oobeSetupHelper.CurrentDevice.DisplayName;
                }
                else if (_oobeSetupHelper.DiscoveredPrinterInfo != null)
                {
                    _printerModelName = string.IsNullOrEmpty(_oobeSetupHelper.DiscoveredPrinterInfo.DisplayName) ? _oobeSetupHelper.DiscoveredPrinterInfo.ModelName : _oobeSetupHelper.DiscoveredPrinterInfo.DisplayName;
                }
                else
                {
                    _printerModelName = _oobeSetupHelper.NetworkPrinterDisplayName;
                }
                return _printerModelName;
            }

            set
            {
                SetProperty(ref _printerModelName, value);
            }
        }
        #endregion

        /// <summary>
        /// Application settings
        /// </summary>
        private IAppSettings _appSettings;

        /// <summary>
        /// backing field for goHomeNeeded
        /// </summary>
        private bool _goHomeNeeded;

        /// <summary>
        /// get or set goHomeNeeded 
        /// </summary>
        public bool GoHomeNeeded
        {
            get
            {
                return _goHomeNeeded;
            }

            set
            {
                SetProperty(ref _goHomeNeeded, value);
            }
        }

        /// <summary>
        /// backing field for showFirstPrintScreen
        /// </summary>
        private bool _showFirstPrintScreen;
        /// <summary>
        /// Handles the visibility of first print component
        /// </summary>
        public bool ShowFirstPrintScreen
        {
            get
            {
                return _showFirstPrintScreen;
            }
            set
            {
                SetProperty(ref _showFirstPrintScreen, value);
            }
        }

        /// <summary>
        /// backing field for showFirstPrintCannedImage
        /// </summary>
        private bool _showFirstPrintCannedImage;
        /// <summary>
        /// Handles the visibility of first print canned image
        /// </summary>
        public bool ShowFirstPrintCannedImage
        {
            get
            {
                return _showFirstPrintCannedImage;
            }
            set
            {
                SetProperty(ref _showFirstPrintCannedImage, value);
            }
        }

        /// <summary>
        /// backing field for firstPrintDocument
        /// </summary>
        private IHPFile _firstPrintDocument;
        /// <summary>
        /// Gets or sets firstPrintDocument
        /// </summary>
        public IHPFile FirstPrintDocument
        {
            get
            {
                return _firstPrintDocument;
            }
            set
            {
                SetProperty(ref _firstPrintDocument, value);
            }
        }
        /// <summary>
        /// backing field for firstprintCannedImage
        /// </summary>
        private System.IO.Stream _firstPrintCannedImage;
        /// <summary>
        /// Gets or sets firstPrintCannedImage
        /// </summary>
        public System.IO.Stream FirstPrintCannedImage
        {
            get
            {
                return _firstPrintCannedImage;
            }
            set
            {
                SetProperty(ref _firstPrintCannedImage, value);
            }
        }
        /// <summary>
        /// backing field for firstPrintPreviewImage
        /// </summary>
        private string _firstPrintPreviewImage;
        /// <summary>
        /// Gets or sets firstPrintPreviewImage
        /// </summary>
        public string FirstPrintPreviewImage
        {
            get
            {
                return _firstPrintPreviewImage;
            }
            set
            {
                SetProperty(ref _firstPrintPreviewImage, value);
            }
        }

        /// <summary>
        /// OobeCongratsViewModel Constructor
        /// </summary>
        /// <param name="deviceManager">IDeviceManager</param>
        /// <param name="appSettings">application settings</param>
        /// <param name="logger">logging interface</param>
        public OobeCongratsViewModel(IDeviceManager deviceManager, IAppSettings appSettings, ILogHelper logger) : base(PageId.OobeCongrats)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }
            this._deviceManager = deviceManager;
            this._logger = logger;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Routing to Print launch screen
        /// </summary>
        private void PrintHandler()
        {           
            _logger.LogEnter();
            IExtensionCommand extensionCmd = _oobeSetupHelper.PrintCmd;
            // Sets the state to Home before leaving, so the next Initialize sets GoHomeNeeded and
            // the page goes home on load.
            _oobeSetupHelper.CurrentState = OobeProgressStates.Home;
            PageId landingId = PageId.None;

            if (extensionCmd != null)
            {
                landingId = extensionCmd.CommandPageType;
            }
            else
            {
                // If no print command was supplied, print routing falls back to the source-choice
                // page.
                landingId = PageId.PrintChooseSource;
            }
            this._oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
            this.HelperObject = this._oobeSetupHelper;
            _oobeSetupHelper.GoToPage(landingId, this._oobeArgs);
            _logger.LogExit();
        }

        /// <summary>
        /// Handles routing for Text and Photos.
        /// Supports IPP and Non-IPP printers
        /// </summary>
        private void PrintDocumentHandler()
        {
            _logger.LogEnter();
            IExtensionCommand extensionCmd = _oobeSetupHelper.PrintPhotoDocCmd;

            _oobeSetupHelper.CurrentState = OobeProgressStates.Home;
            PageId landingId = PageId.None;

            //Command is driven by extensions page in Chimera or by the cloud documents in SmartApp
            if (extensionCmd != null)
            {
                landingId = extensionCmd.CommandPageType;
            }
            else if (_oobeSetupHelper.CurrentDevice?.IsRemotePrinter ?? false)
            {
                landingId = PageId.FilePickerIppPreview;
            }
            else
            {
                landingId = PageId.FilePicker;
            }

            // landingId is always set by one of the branches above, so this check does not skip
            // navigation for any of them.
            if (landingId != PageId.None)
            {
                // The first-print args are built from whatever FirstPrintDocument holds, which may
                // be null if Initialize found no document.
                OobeExtCommandEventArgs extArgs = _oobeSetupHelper.GetFirstPrintArgs(FirstPrintDocument);
                // Set before leaving so that, when this page loads again, OnLoadedHandler sends
                // the user home instead of staying on the congrats screen.
                GoHomeNeeded = true;
                //Set current printer as Helper object required for OobePrint
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                this.HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoToPage(landingId, extArgs);
            }
            _logger.LogExit();
        }

        /// <summary>
        /// This method gets called when user click done from output notification flyout
        /// </summary>
        /// 
        /// <param name="oobeArgs">object containing OOBESetupHelper object and canCreateOwsSession bool</param>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            // Must be called before Initialize and the handlers; they all use _oobeArgs and
            // _oobeSetupHelper without checking for null.
            if (oobeArgs == null)
            {
                throw new ArgumentNullException("oobeArgs");
            }
            this._oobeArgs = oobeArgs;

            _oobeSetupHelper = oobeArgs.OobeSetupHelper;

            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException("_oobeSetupHelper");
            }

            ExtensionEventArgs = this._oobeArgs;

            // Clears the first-print state left from an earlier visit before Initialize loads it
            // again.
            this.FirstPrintCannedImage = null;
            this.FirstPrintPreviewImage = string.Empty;
            ShowFirstPrintCannedImage = false;
            ShowFirstPrintScreen = false;

            //Set current printer as Helper object required for OobePrint
            this.HelperObject = _oobeSetupHelper;

            // Copies the flag from the args onto the helper, where code that reads the helper can
            // see it.
            _oobeSetupHelper.CanCreateOwsSession = this._oobeArgs.CanCreateOwsSession;

            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

            _logger.LogInfo("OobeCongratsViewModel finding optional commands");
            if (oobeArgs != null)
            {
                if (oobeArgs.Commands != null)
                {
                    //commands are driven by smartappAPI
                    foreach (IExtensionCommand command in oobeArgs.Commands)
                    {
                        // Matching is by exact KeyName. If a key appears more than once, the last
                        // command wins. Unknown keys are ignored, and the commands that were
                        // already on the helper stay in place.
                        if (command?.KeyName == "PrintChoice")
                        {
                            this._oobeSetupHelper.PrintCmd = command;
                        }
                        if (command?.KeyName == "PrintPhotos4")
                        {
                            this._oobeSetupHelper.PrintPhotoDocCmd = command;
                        }
                    }
                }
                else
                {
                    // commands not defined - supporting scenario SWING-3721  when the OOBE is called from User Onboarding
                    _logger?.LogInfo("coming from UserOnb create dummy commands");
                    _oobeSetupHelper.PrintCmd = new GenericCommand("PrintChoice", new Dictionary<string, string> { })
                    {
                        AnalyticsLabel = "/Print/PrintChoice",
                        CommandPageType = PageId.PrintChooseSource
                    };
                    if (_oobeSetupHelper.CurrentDevice != null && _oobeSetupHelper.CurrentDevice.IsRemotePrinter)
                    {
                        _oobeSetupHelper.PrintPhotoDocCmd = new GenericCommand("PrintDocumentIppPreview", new Dictionary<string, string> { })
                        {
                            AnalyticsLabel = "/Print/PrintDocumentIppPreview",
                            CommandPageType = PageId.FilePickerIppPreview,
                        };
                    }
                    else
                    {
                        _oobeSetupHelper.PrintPhotoDocCmd = new GenericCommand("PrintDocument", new Dictionary<string, string> { })
                        {
                            AnalyticsLabel = "/Print/PrintDocument",
                            CommandPageType = PageId.FilePicker,
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Routing when skip button is clicked
        /// </summary>
        public void SkipButtonHandler()
        {
            this._oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
            this.HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoHome(this._oobeArgs);
        }

  

        /// <summary>
        /// update the title bar for congrats page and load the first print document
        /// </summary>
        public async Task Initialize()
        {
            _logger?.LogEnter();
            if (this._oobeSetupHelper != null)
            {
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false);
                _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
                _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
                ShowCancelConfirmation = false;
                // Read here and read again in GetFirstPrintDocument when no downloaded document is
                // usable. The second read can overwrite the value set here, so the later result is
                // the one the view ends up with.
                ShowFirstPrintScreen = await _oobeSetupHelper.CanShowFirstPrintScreen();
                // Each call moves the state one step: any other state goes to Congrats, Congrats
                // goes to Home, and Home sets GoHomeNeeded. On the third visit OnLoadedHandler
                // therefore sends the user home instead of showing this screen again.
                if (_oobeSetupHelper.CurrentState == OobeProgressStates.Home)
                {
                    GoHomeNeeded = true;
                }
                else if (_oobeSetupHelper.CurrentState == OobeProgressStates.Congrats)
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.Home;
                }
                else
                {
                    _oobeSetupHelper.CurrentState = OobeProgressStates.Congrats;
                }
                var thisAssembly = this.GetType().GetTypeInfo().Assembly;
                // Read into a property before the first-print document is looked up.
                // GetFirstPrintDocument only sets ShowFirstPrintCannedImage and never clears this
                // stream, so the view always has a canned image ready to fall back on.
                this.FirstPrintCannedImage = thisAssembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.image_preview.png");
                FirstPrintDocument = await GetFirstPrintDocument();
            }
            _logger?.LogExit();
        }

        /// <summary>
        /// Gets the first print document from server.
        /// Null check for cached file is done and a new document saved if required. 
        /// </summary>
        /// <returns>The first print document.</returns>
        private async Task<IHPFile> GetFirstPrintDocument()
        {
            _logger?.LogEnter();
            IHPFile firstPrintdocument = null;
            if (!string.IsNullOrEmpty(_oobeSetupHelper.FirstPrintUrl))
            {
                IHPFile firstPrintDoc = await _oobeSetupHelper.GetFirstPrintFile();
                firstPrintdocument = firstPrintDoc;
                if (firstPrintdocument != null)
                {
                    FirstPrintPreviewImage = await _oobeSetupHelper.GetFirstPrintPreviewImagePath(firstPrintdocument);

                    if (!string.IsNullOrEmpty(FirstPrintPreviewImage))
                    {
                        ShowFirstPrintCannedImage = false;
                    }
                    else
                    {
                        _logger?.LogError("FirstPrintPreviewImage is empty");
                        // A downloaded document with no preview is dropped, and FirstPrintUrl is
                        // cleared. Later calls then skip the download and go straight to the
                        // built-in PDF below.
                        firstPrintdocument = null;
                        _oobeSetupHelper.FirstPrintUrl = null;
                    }
                }
                else
                {
                    // Clearing the URL means the download is not tried again for this helper.
                    _oobeSetupHelper.FirstPrintUrl = null;
                }
            }
            // Also reached when FirstPrintUrl was empty from the start, so the built-in PDF is the
            // fallback in every failing case, but only if the first-print screen may be shown.
            if (firstPrintdocument == null)
            {
                _logger?.LogInfo("firstPrintdocument is null");
                ShowFirstPrintScreen = await _oobeSetupHelper.CanShowFirstPrintScreen();
                if (ShowFirstPrintScreen)
                {
                    try
                    {
                        // The copy is cached under a fixed name in local storage. Once the file
                        // exists it is reused, and the resource is not written again.
                        string firstPrintdocumentPath = _oobeSetupHelper.HpFileSystem.GetLocalStorageFolderPath() + Path.DirectorySeparatorChar + "hp_smart.pdf";
                        if (!File.Exists(firstPrintdocumentPath))
                        {
                            var thisAssembly = this.GetType().GetTypeInfo().Assembly;
                            Stream sourceStream = thisAssembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.hp_smart.pdf");
                            // File.Create runs even when the resource stream is null, which leaves
                            // an empty file. Because of the exists check above, that empty file is
                            // kept and used on later calls.
                            using (var fileStream = File.Create(firstPrintdocumentPath))
                            {
                                if (sourceStream != null)
                                {
                                    // Rewinds the stream before copying so the whole PDF is
                                    // written, whatever its position.
                                    sourceStream.Seek(0, SeekOrigin.Begin);
                                }
                                sourceStream?.CopyTo(fileStream);
                            }
                        }
                        if (File.Exists(firstPrintdocumentPath))
                        {
                            IHPFile fileDest = await Jarvis.Storage.HPFile.FromPathAsync(firstPrintdocumentPath, logger: _logger);
                            firstPrintdocument = fileDest;
                            // The canned image is shown only when the built-in PDF is in use; a
                            // document with a downloaded preview clears it instead.
                            ShowFirstPrintCannedImage = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogException("Exception in GetFirstPrintDocument", ex);
                    }
                }

            }

            // The message is built by a delegate, so the string is formatted only when the logger
            // uses it.
            _logger?.LogExit(() => string.Format("firstPrintdocument :{0} ShowFirstPrintCannedImage:{1}", firstPrintdocument?.Path, ShowFirstPrintCannedImage));
            return firstPrintdocument;
        }

        /// <summary>
        /// Navigates to home when required once the page is loaded
        /// </summary>
        public void OnLoadedHandler()
        {
            if (this.GoHomeNeeded)
            {
                //Navigate to home
                this._oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
                this.HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoHome(this._oobeArgs);
                // Cleared after navigating, so a second load event does not navigate home again.
                this.GoHomeNeeded = false;
            }
        }

        /// <summary>
        /// Increase pagecount and navigate
        /// When YES that means print is selected after success message so trigger print action
        /// </summary>
        public void NextButtonHandler()
        {
            _logger.LogEnter();

            // Once the setup flow is exiting, print routing is skipped entirely.
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                PrintHandler();
            }
            _logger.LogExit();
        }

        /// <summary>
        /// Next button handler in case of first print scenario,
        /// initiate print document scenario
        /// </summary>
        public void PrintButtonHandler()
        {
            _logger.LogEnter();

            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                PrintDocumentHandler();
            }
            _logger.LogExit();
        }

    }
}
