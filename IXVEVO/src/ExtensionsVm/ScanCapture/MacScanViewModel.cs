/*
 * Runs scanning for one discovered device through the macOS ImageCaptureCore framework and exposes
 * its progress as bindable state. Init starts a MacDeviceBrowser, keeps the scanner whose UUID or
 * name matches the device contract, gives it a MacScannerDelegate and asks it to open a session;
 * the delegate's events then fill the scanner capabilities, deliver pages and end scans.
 * StartPreviewScan and StartScan pick a functional unit, configure it, request the scan and poll
 * Scanning until a delegate event or CancelScan clears it. Finished pages go to the
 * ImageObjectManager, and ProcessScanComplete routes to edge detection, the ID-card side pages or
 * the results page. Shared flags such as _waitingForNewFu and resetSettings tie these asynchronous
 * steps together.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Chimera.Scan.DataModel;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.IO;
using IXVEVO.ExtensionsVm.ScanCapture.ViewModels;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using ImageCaptureCore;
using static Chimera.Discovery.DataModel.DiscoveredDevice;
using IXVEVO.ExtensionsVm.ScanCapture.DataClasses;
using Chimera.Scan;
using MobileCoreServices;
using ImageIO;
using CoreGraphics;
using CoreText;
using System.Reflection;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Discovery;
using Credentials = IXVEVO.Jarvis.Storage.Credentials;

namespace IXVEVO.ExtensionsVm.ScanCapture
{
    public class MacScanViewModel : BindableBase, IScanViewModel
    {
        /// <summary>
        /// Holds the name of every DeviceType value followed by a single space. The constructor
        /// fills it once, and the space entry matches what ForcedDeviceType reads when no type is
        /// forced.
        /// </summary>
        public List<string> DeviceTypeCollection { get; }

        /// <summary>
        /// Navigation payload shared with the image manager and the result pages. Several methods
        /// copy it to ImageManager before navigating, and ProcessScanComplete creates one for the
        /// Scan flow when it is still null. Rotate reads it without a null check, so it must be set
        /// before that command runs.
        /// </summary>
        public ScanCaptureNavParms ScanCaptureNavParms { get; set; }
        /// <summary>
        /// Reported as user_program_level by TrackScanJobCompletion; a null value is sent as
        /// "unknown".
        /// </summary>
        public string UserType { get; set; }
        /// <summary>
        /// Static, so one count is shared by every instance. It is only read when reporting a
        /// multi-page scan, where it is sent as multiscan_num_captured.
        /// </summary>
        public static int MultiItemCount { get; set; }

        /// <summary>
        /// Exposes _forcedDeviceType as a name so it can bind to DeviceTypeCollection. Writing the
        /// single-space entry from that collection fails to parse and so clears the value, which
        /// keeps both directions consistent: unset reads back as " ", and " " written back stays
        /// unset.
        /// </summary>
        public string ForcedDeviceType
        {
            get
            {
                if (!_forcedDeviceType.HasValue)
                {
                    return " ";
                }
                else
                {
                    return Enum.GetName(typeof(DeviceType), _forcedDeviceType);
                }
            }
            // Any name that doesn't parse, null included, clears the forced type rather than
            // throwing.
            set
            {
                try
                {
                    _forcedDeviceType = (DeviceType?)Enum.Parse(typeof(DeviceType), value);
                }
                catch (Exception)
                {
                    _forcedDeviceType = null;
                }
            }
        }
        /// <summary>
        /// Pages received in the current scan or preview. Both start methods set it to 0, and
        /// DidScanEvent and OverviewScanCompleteEvent each add one per image. AcknowledgeStatus,
        /// the cancel body text, the no-pages check and the tracking report all read it.
        /// </summary>
        public int ScanCount { get; set; }
        public bool ScanCancelBtnClicked { get; set; }

        /// <summary>
        /// The dpi stamped on each page that DidScanEvent builds. It starts at 75, becomes 150 for
        /// a preview and the mapped user choice for a full scan. It holds the requested value, not
        /// what the unit was finally set to after rounding up.
        /// </summary>
        public int ScanResolution
        {
            get
            {
                return _scanResolution;
            }
            set
            {
                SetProperty(ref _scanResolution, value);
            }
        }
        /// <summary>
        /// The numeric values are the dpi themselves, so a cast such as (int)ScanResolutions.Dpi150
        /// gives 150. The Display arguments are resource keys that GetAttribute can read.
        /// </summary>
        private enum ScanResolutions
        {
            [Display("75dpiStr")]
            Dpi75 = 75,
            [Display("100dpiStr")]
            Dpi100 = 100,
            [Display("150dpiStr")]
            Dpi150 = 150,
            [Display("200dpiStr")]
            Dpi200 = 200,
            [Display("300dpiStr")]
            Dpi300 = 300
        };
        /// <summary>
        /// Passed to MacDeviceBrowser when Init creates it.
        /// </summary>
        private bool _usbOnly;
        /// <summary>
        /// True while GetSelectedFunctionalUnit waits for a requested unit switch. Only the end of
        /// DidSelectFunctionUnitEvent or a time-out clears it, so this one shared flag links the
        /// request to the delegate's answer.
        /// </summary>
        private bool _waitingForNewFu;
        /// <summary>
        /// Created anew by each Init call and stopped by StopMacDeviceBrowser.
        /// </summary>
        private MacDeviceBrowser _deviceBrowser;
        /// <summary>
        /// Every scanner the browser reports, matched or not; removal events take entries out
        /// again. Choosing _selectedScanner does not depend on this list.
        /// </summary>
        private List<ICScannerDevice> _scannerList = new List<ICScannerDevice>();
        /// <summary>
        /// The one scanner this view model drives. ScannerAddedEvent sets it on a match and
        /// StopMacDeviceBrowser clears it. Nearly every scan step reads this field at the moment it
        /// runs rather than keeping its own copy, so clearing it affects work already in progress.
        /// </summary>
        private ICScannerDevice _selectedScanner;
        /// <summary>
        /// Download folder for all scans and previews. It stays null until InitializeScanner
        /// creates it, and is then reused for the life of the instance.
        /// </summary>
        private NSUrl _destinationUrl;
        /// <summary>
        /// Files of the current scan in arrival order. StartScan clears it and DidScanEvent appends
        /// to it for previews and full scans alike.
        /// </summary>
        private List<NSUrl> _scannedUrls = new List<NSUrl>();
        /// <summary>
        /// A count of polling tries, not seconds. With the delays used it gives about 30 s at 1.5 s
        /// steps, 40 s at 2 s steps or 50 s at 2.5 s steps.
        /// </summary>
        private const int _timeout = 20;

        /// <summary>
        /// May be null. Init then skips discovery, and both start methods return false at once.
        /// </summary>
        private DeviceDataContract _device;
        private readonly ILogHelper _logger;
        private readonly IBackgroundTaskHelper _bgTaskHelper;
        private readonly IHPFileSystem _fileSystem;
        private readonly IConnectionHelper _connectionHelper;
        private int _scanResolution;
        /// <summary>
        /// Backing field for IsSecuredScan.
        /// </summary>
        private bool _esclSecuredScan;

        /// <summary>
        /// Suffixes appended to "ScanStatus-&lt;status&gt;" by GetScanStatusString to form the
        /// three resource keys of one status.
        /// </summary>
        private const string TITLE = "-TitleText";
        private const string BODY = "-BodyText";
        private const string LINK = "-LinkText";

        /// <summary>
        /// Last page a full scan added to the image manager; preview pages go to PreviewScan
        /// instead.
        /// </summary>
        private Chimera.Scan.DataModel.CapturedImage _currentItem;

        public Chimera.Scan.DataModel.CapturedImage CurrentItem
        {
            get { return _currentItem; }
            set { SetProperty(ref _currentItem, value); }
        }

        /// <summary>
        /// String resources for the ScanCapture module, looked up once in the constructor.
        /// GetString, the status texts and the page-size labels all read through it.
        /// </summary>
        private readonly IResourceInstance _resourceInstance;
        private IShellTitleBar _shellTitleBar;
        /// <summary>
        /// True for the whole of StartPreviewScan. DidScanEvent uses it to send a page to
        /// PreviewScan instead of the image manager, and ScannerStatusChanged uses it to pick the
        /// previewing text.
        /// </summary>
        private bool _inPreview;
        /// <summary>
        /// Used together with the two strings below by ProcessScanComplete to save
        /// ScanCompleteValue after a scan that moved on.
        /// </summary>
        private readonly IAppSettings _appSettings;
        private readonly string _appSettingsXml;
        private readonly string _versionString;

        /// <summary>
        /// Obtained from ImageObjectsLocator in the constructor. It holds the pages of full scans,
        /// the ID-card sides and their merge, and its NewImageAvailable flag is what the completion
        /// code waits on.
        /// </summary>
        private ImageObjectManager _imageObjectManager;
        public ImageObjectManager ImageManager
        {
            get
            {
                return _imageObjectManager;
            }
            private set
            {
                SetProperty(ref _imageObjectManager, value);
            }
        }

        /// <summary>
        /// Written only through IsFrontPage's setter, so it always follows the rule described
        /// there.
        /// </summary>
        private bool _isFrontPage;
        /// <summary>
        /// A side can be set only during an ID-card scan, and only while the other side is not
        /// active. At most one of front and back is true at a time; any other assignment forces
        /// false.
        /// </summary>
        public bool IsFrontPage
        {
            get
            {
                return _isFrontPage;
            }
            set
            {
                if (SettingsViewModel != null && SettingsViewModel.IsIDCardScan && !IsBackPage)
                {
                    _isFrontPage = value;
                }
                else
                {
                    _isFrontPage = false;
                }
                OnPropertyChanged("IsFrontPage");
            }
        }

        private bool _isBackPage;
        /// <summary>
        /// Same rule as IsFrontPage with the sides swapped. For example, during an ID-card scan
        /// with the front active, setting this to true stores false; UpdateIDCard clears the front
        /// first for that reason.
        /// </summary>
        public bool IsBackPage
        {
            get
            {
                return _isBackPage;
            }
            set
            {
                if (SettingsViewModel != null && SettingsViewModel.IsIDCardScan && !IsFrontPage)
                {
                    _isBackPage = value;
                }
                else
                {
                    _isBackPage = false;
                }
                OnPropertyChanged("IsBackPage");
            }
        }

        private bool _isIDCardScanComplete;
        /// <summary>
        /// Set by UpdateIDCard once the back side has been scanned, which then sends the flow to
        /// the front preview; SkipScan clears it.
        /// </summary>
        public bool IsIDCardScanComplete
        {
            get
            {
                return _isIDCardScanComplete;
            }
            set
            {
                _isIDCardScanComplete = value;
                OnPropertyChanged("IsIDCardScanComplete");
            }
        }

        #region Command Actions

        /// <summary>
        /// Each command is built on first read and then reused. The wrapped methods that return a
        /// Task are started but not awaited, so a command returns at the first await inside them.
        /// </summary>
        private BindableCommand _skipScanCommand = null;
        public BindableCommand SkipScanCommand =>
                _skipScanCommand ?? (_skipScanCommand = new BindableCommand(() => { SkipScan(); }, null));

        private BindableCommand _rotateCommand = null;
        public BindableCommand RotateCommand =>
                _rotateCommand ?? (_rotateCommand = new BindableCommand(() => { Rotate(); }, null));

        private BindableCommand _exitYexCommand = null;
        public BindableCommand ExitYesCommand =>
                _exitYexCommand ?? (_exitYexCommand = new BindableCommand(() => { Exit(); }, null));

        private BindableCommand _cancelReplaceCommand = null;
        public BindableCommand CancelReplaceCommand =>
                _cancelReplaceCommand ?? (_cancelReplaceCommand = new BindableCommand(() => { CancelReplace(); }, null));

        private BindableCommand _moveToIDCardBackPageCommand = null;
        public BindableCommand MoveToIDCardBackPreviewPageCommand =>
                _moveToIDCardBackPageCommand ?? (_moveToIDCardBackPageCommand = new BindableCommand(() => { MoveToIDCardBackPreview(true); }, null));

        private BindableCommand _moveToScanResultsPageCommand = null;
        public BindableCommand MoveToScanResultsPageCommand =>
                _moveToScanResultsPageCommand ?? (_moveToScanResultsPageCommand = new BindableCommand(() => { MoveToScanResults(); }, null));

        Stopwatch _stopwatch;

        private BindableCommand _resetToDefaultsCommand = null;
        public BindableCommand ResetToDefaultsCommand =>
                _resetToDefaultsCommand ?? (_resetToDefaultsCommand = new BindableCommand(() => { ResetSettings(); }, null));

        /// <summary>
        /// True only while ResetSettings runs, from the tap until its settings work is done.
        /// </summary>
        public bool IsResetSettingsTapped { get; set; }
        /// <summary>
        /// resetSettings stays set until DidSelectFunctionUnitEvent finishes handling the reset.
        /// The feeder state is read before ResetDefaults so the defaults can reflect whether paper
        /// is loaded.
        /// </summary>
        private async void ResetSettings()
        {
            IsResetSettingsTapped = true;
            resetSettings = true;

            // With no settings view model, only the flags and the reset event change.
            if (SettingsViewModel != null)
            {
                // May wait up to about 40 s while the scanner switches to the feeder; see
                // GetADFLoadedState.
                SettingsViewModel.IsADFLoaded = await GetADFLoadedState();
                SettingsViewModel.ResetDefaults();

                SettingsViewModel.IsDefaultSettingsChanged = false;
            }

            IsResetSettingsTapped = false;
            // Raised after the defaults are applied, whether or not a settings view model was
            // present.
            ScanResetEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Set by ResetSettings and cleared at the end of DidSelectFunctionUnitEvent once the reset
        /// has been published. Until then that handler treats each newly selected unit as part of
        /// the reset.
        /// </summary>
        bool resetSettings = false;
        /// <summary>
        /// True when a reset found the feeder empty and switched to the flatbed; GetADFLoadedState
        /// reads it so it does not request the user's source again.
        /// </summary>
        bool resetTappedAndADFEmpty = false;
        /// <summary>
        /// Reads the active side from ScanCaptureNavParms, not from this view model's IsFrontPage
        /// and IsBackPage, so the nav params must hold the side before the command runs.
        /// </summary>
        private async Task Rotate()
        {
            // The front side turns 90° and the back side 180°. Nothing happens when neither side
            // is active.
            if (ScanCaptureNavParms.IsFrontPage)
            {
                await _imageObjectManager.Rotate(90, ImageObjectManager.Selection.CurrentObj);
            }
            else if (ScanCaptureNavParms.IsBackPage)
            {
                await _imageObjectManager.Rotate(180, ImageObjectManager.Selection.CurrentObj);
            }
        }

        /// <summary>
        /// Abandons the rest of an ID-card sequence: every side flag is cleared, the nav params are
        /// handed to the image manager, and the results page is shown with a merge requested.
        /// </summary>
        private void SkipScan()
        {
            IsBackPage = false;
            IsFrontPage = false;
            IsIDCardScanComplete = false;
            ImageManager.ScanCaptureNavParms = ScanCaptureNavParms;
            MoveToScanResults(true);
        }

        private void CancelReplace()
        {
            var navigate = true;
            // During an ID-card replace, cancel returns to the side being replaced. Only with no
            // side active does it drop the replace state and go back to results.
            if (IsIDCardScan)
            {
                if (ScanCaptureNavParms.IsFrontPage)
                {
                    navigate = false;
                    _shellTitleBar?.NavigateTo(PageId.IDCardFrontPage, this);
                }
                if (ScanCaptureNavParms.IsBackPage)
                {
                    navigate = false;
                    _shellTitleBar?.NavigateTo(PageId.IDCardBackPage, this);
                }
            }

            if (navigate)
            {
                // Clearing IsReplaceImage and ReplaceIndex ends the replace, so
                // ProcessScanComplete treats the next scan as new. The side flags are set to
                // false, which their setters allow in any state.
                IsReplaceImage = false;
                ImageManager.ReplaceIndex = -1;
                IsBackPage = false;
                IsFrontPage = false;
                _shellTitleBar?.NavigateTo(PageId.ScanResults, ScanCaptureNavParms);
            }
        }

        /// <summary>
        /// Passes this view model, not the nav params, as the navigation argument, so the front
        /// page binds to it directly.
        /// </summary>
        private void MoveToIDCardFrontPreview()
        {
            ImageManager.ScanCaptureNavParms = ScanCaptureNavParms;
            _shellTitleBar?.NavigateTo(PageId.IDCardFrontPage, this);
        }

        /// <summary>
        /// Shows the back preview only when both a back object and a back image exist. Otherwise it
        /// goes straight to the merged results.
        /// </summary>
        private async Task MoveToIDCardBackPreview(bool goToBackPagePreview = true)
        {
            ImageManager.ScanCaptureNavParms = ScanCaptureNavParms;
            await ImageManager.SetIDCardOrientation();
            if (ImageManager.IdCardBackPageObject != null && ImageManager.IDCardBackImage != null && goToBackPagePreview)
            {
                _shellTitleBar?.NavigateTo(PageId.IDCardBackPage, this);
            }
            else
            {
                await MoveToScanResults(true);
            }
        }

        /// <summary>
        /// ResolutionEnum values with no mapping fall back to 75.
        /// </summary>
        int GetResolutionFromEnum(ResolutionEnum enumValue)
        {
            // Starts at 75, so any value the chain below does not match keeps that fallback. For
            // example, ResolutionEnum.Dpi300 gives 300 and Dpi1200 gives 1200.
            int numberRes = 75;
            if (enumValue == ResolutionEnum.Dpi75)
                numberRes = 75;
            else if ((int)enumValue == (int)ScanResolutions.Dpi100)
                numberRes = 100;
            else if (enumValue == ResolutionEnum.Dpi150)
                numberRes = 150;
            else if (enumValue == ResolutionEnum.Dpi200)
                numberRes = 200;
            else if (enumValue == ResolutionEnum.Dpi300)
                numberRes = 300;
            else if (enumValue == ResolutionEnum.Dpi600)
                numberRes = 600;
            else if (enumValue == ResolutionEnum.Dpi1200)
                numberRes = 1200;

            return numberRes;
        }
        /// <summary>
        /// Clears the ID-card flag before leaving. Front and back are merged only when asked or
        /// when the nav params still mark an ID-card scan.
        /// </summary>
        private async Task MoveToScanResults(bool canMerge = false)
        {
            IsIDCardScan = false;
            ImageManager.ScanCaptureNavParms = ScanCaptureNavParms;
            // canMerge is true from SkipScan and from the back-preview path. A plain scan result
            // merges only if the nav params still carry the ID-card flag, which
            // ProcessScanComplete sets.
            if (canMerge || ScanCaptureNavParms.IsIDCardScan)
            {
                await ImageManager.MergeIDCardsAsync();
            }
            _shellTitleBar?.NavigateTo(PageId.ScanResults, ScanCaptureNavParms);
        }

        /// <summary>
        /// Clears the image manager before leaving, so the start page opens with no pages kept.
        /// </summary>
        private async void Exit()
        {
            await ImageManager.Cleanup();
            _shellTitleBar.NavigateTo(PageId.ScanStart, null);
        }

        /// <summary>
        /// Static and preloaded with an empty handler, so raising it never needs a null check, and
        /// every subscriber hears a reset from any instance.
        /// </summary>
        public static event EventHandler<EventArgs> ScanResetEvent = delegate { };

        #endregion Command Actions

        /// <summary>
        /// Marks that the next scan replaces an existing image. ProcessScanComplete then returns to
        /// the side page instead of stepping the ID-card sequence, and CancelReplace clears it.
        /// </summary>
        public bool IsReplaceImage
        {
            get
            {
                return _isReplaceImage;
            }
            set
            {
                SetProperty(ref _isReplaceImage, value);
            }
        }
        /// <summary>
        /// Both commands always return null, so views bound to them get no command.
        /// </summary>
        public BindableCommand ReturnHomeCommand => null;

        public BindableCommand OkCancelCommand => null;

        /// <summary>
        /// Only bgTaskHelper and fileSystem are checked. A null device is allowed, and every other
        /// dependency is stored as given.
        /// </summary>
        public MacScanViewModel(DeviceDataContract device, IBackgroundTaskHelper bgTaskHelper, IHPFileSystem fileSystem, IConnectionHelper connectionHelper, IAppSettings appSettings, string appSettingsXml, string versionString, ILogHelper logger, bool usbOnly = true)
        {
            if (bgTaskHelper == null) throw new ArgumentNullException("bgTaskHelper");
            if (fileSystem == null) throw new ArgumentNullException("fileSystem");

            _device = device;
            _logger = logger;
            _bgTaskHelper = bgTaskHelper;
            _fileSystem = fileSystem;
            _connectionHelper = connectionHelper;
            _appSettings = appSettings;
            _appSettingsXml = appSettingsXml;
            _versionString = versionString;
            _usbOnly = usbOnly;
            // Starts at 75 dpi until a preview or scan sets the actual resolution.
            ScanResolution = (int)ScanResolutions.Dpi75;
            _imageObjectManager = ImageObjectsLocator.GetImageObjectManagerInstance(fileSystem, logger);
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ScanCapture);
            DeviceTypeCollection = new List<string>();

            // Enum.GetValues returns the values in ascending numeric order, so the collection
            // follows that order before the trailing space entry.
            foreach (var deviceType in Enum.GetValues(typeof(DeviceType)))
            {
                DeviceTypeCollection.Add(Enum.GetName(typeof(DeviceType), deviceType));
            }
            // A single space stands for "no forced type", matching what ForcedDeviceType returns
            // when unset.
            DeviceTypeCollection.Add(" ");
            // Null means no forced type, so ForcedDeviceType reads " " from the start.
            _forcedDeviceType = null;
        }

        /// <summary>
        /// SettingsViewModel must be set before this call, since the subscription below uses it
        /// without a null check. Each call adds another handler and creates another browser.
        /// </summary>
        public void Init(IShellTitleBar shellTitleBar)
        {
            _shellTitleBar = shellTitleBar;

            //Subscribe to an event when Fu is selected from View Model.
            SettingsViewModel.PropertyChanged += async (sender, e) =>
            {
                // Only the UserSourceSelection change is handled. The index is cast straight to
                // InputPaperSource and the matching unit requested, which may wait for a unit
                // switch.
                if (e.PropertyName == "UserSourceSelection")
                {
                    await GetSelectedFunctionalUnit(_selectedScanner, (InputPaperSource)(SettingsViewModel.UserSourceSelection));
                }
            };

            // Both browser handlers are attached before Start is called further down, so a scanner
            // reported as soon as discovery begins still reaches them.
            _deviceBrowser = new MacDeviceBrowser(_logger, _usbOnly);
            _deviceBrowser.ScannerAddedEvent += (sender, e) =>
            {
                try
                {
					_logger?.LogInfo(LogLevel.Info,"UsbScan: Enter ScannerAddedEvent ");
                    var scanner = e?.Scanner;
					_logger?.LogInfo(LogLevel.Info,"UsbScan: ScannerAddedEvent " + scanner?.Name);
                    // Nothing is recorded when there is no device to match against.
                    if (scanner != null && _device != null)
                    {
						_logger?.LogInfo(LogLevel.Info,"UsbScan: ScannerAddedEvent scanner " + scanner?.ToString());
                        _scannerList.Add(scanner);
						_logger?.LogInfo(LogLevel.Info,"UsbScan: ScannerAddedEvent scannerlist " + _scannerList.ToString());
						_logger?.LogInfo(LogLevel.Info,"UsbScan: ScannerAddedEvent Device " + _device.ToString());
                        // A scanner is chosen by a case-insensitive UUID match, or else by its
                        // name starting with the model series or model name. Empty fields are
                        // skipped so StartsWith never gets an empty prefix. Every added scanner is
                        // kept in _scannerList, even ones that don't match.
                        if ((!string.IsNullOrEmpty(_device?.Uuid) && scanner.Uuid.Equals(_device?.Uuid, StringComparison.OrdinalIgnoreCase)) ||
                            (!string.IsNullOrEmpty(_device?.ModelSeriesName) && scanner.Name.StartsWith(_device?.ModelSeriesName, StringComparison.Ordinal)) ||
                            (!string.IsNullOrEmpty(_device?.ModelName) && scanner.Name.StartsWith(_device?.ModelName, StringComparison.Ordinal)))
                        {
                            _logger?.LogInfo(LogLevel.Info, "UsbScan: Successfully discovered scanner " + scanner.Name);
                            _selectedScanner = scanner;
							_logger?.LogInfo(LogLevel.Info,"UsbScan: Successfully discovered scanner & Selected Scanner " + _selectedScanner.Name);
                            // The delegate is set at once so the unit-selection and session events
                            // of this scanner reach this view model.
                            _selectedScanner.Delegate = GetDelegateForScanner();
                            _logger?.LogInfo(LogLevel.Info, "UsbScan: ScannerAddedEvent, Exit Selection");
                        }
                        else
                        {
                            _logger?.LogInfo(LogLevel.Info, "UsbScan: ScannerAddedEvent, Scanner not Selected");
                        }
                    }
                }
                catch (Exception exe)
                {
                    _logger?.LogInfo(LogLevel.Info, "UsbScan: Exception in ScannerAddedEvent" + exe);
                }
            };
            // Only the list entry is removed; _selectedScanner stays set even when the removed
            // scanner is the selected one.
            _deviceBrowser.ScannerRemovedEvent += (sender, e) =>
            {
                try
                {
                    var scanner = e?.Scanner;
					_logger?.LogInfo(LogLevel.Info, "UsbScan: Removedscanner " + scanner?.Name);
                    if (scanner != null)
                    {
                        _scannerList?.Remove(scanner);
						_logger?.LogInfo(LogLevel.Info, "UsbScan: ScannerRemovedEvent - scanner Removed from _scannerList");
                    }
                }
                catch (Exception exe)
                {
                    _logger?.LogException("UsbScan: Exception in ScannerRemovedEvent", exe);
                }
            };
            // With no device, neither discovery nor the session wait runs.
            if (_device != null)
            {
                _logger?.LogInfo(LogLevel.Info, "UsbScan: Waiting to discover scanner " + _device?.ModelSeriesName);
                _deviceBrowser.Start();
                // Not awaited: Init returns while discovery polls in the background.
                InitializeScanner().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Waits for discovery, creates the download folder and asks the scanner to open a session.
        /// Failures are reported through SourceViewModel.ShowNotConnected or a ScanError status
        /// rather than a return value. SourceViewModel must be set before it runs, since it is read
        /// without a null check.
        /// </summary>
        public async Task InitializeScanner()
        {
            _logger?.LogEnter("UsbScan:InitializeScanner()");
            int timeoutCounter = 0;
            // Polls every 1.5 s for up to _timeout (20) tries, so it waits about 30 s for
            // ScannerAddedEvent to set _selectedScanner. The pre-increment means the counter ends
            // at 21 when the loop runs out, and stays at 20 or below when the scanner appears.
            while (_selectedScanner == null && ++timeoutCounter <= _timeout)
            {
                _logger?.LogInfo(LogLevel.Info, "UsbScan:InitializeScanner(), timeoutCounter =  " + timeoutCounter);
                await Task.Delay(1500);
            }
            // A scanner found on the 20th try also leaves the counter at 20, so that case is
            // logged as a time-out too. Only the log line differs; the code below checks
            // _selectedScanner itself.
            if (timeoutCounter >= _timeout)
            {
                _logger?.LogInfo(LogLevel.Info,"UsbScan:InitializeScanner(), we appeared to have timed-out");
            }
            else
            {
                _logger?.LogInfo(LogLevel.Info,"UsbScan:InitializeScanner(), we appeared to discovered scanner: " + _selectedScanner.Name);
            }
            _logger?.LogInfo(LogLevel.Info, "UsbScan:InitializeScanner(), _selectScanner =  " + ((_selectedScanner == null) ? "null" : _selectedScanner.Name));
            _logger?.LogInfo(LogLevel.Info, "UsbScan:InitializeScanner(), SourceViewModel.ScanAvailable =  " + SourceViewModel.ScanAvailable);
            // The method returns early only when the source page says scanning is available.
            // Otherwise it goes on to create the download folder even with no scanner.
            if (_selectedScanner == null && SourceViewModel.ScanAvailable == true)
            {
                _logger?.LogError("UsbScan:InitializeScanner(), Timed-out waiting for the _selectedScanner to be discovered.");
                SourceViewModel.ShowNotConnected = true;
                _logger?.LogExit("UsbScan:InitializeScanner()");
                return;
            }
            if (_destinationUrl == null)
            {
                // Scans go to a hidden ".ralmezo" folder under Application Support/<bundle name>.
                // It is created once and reused for the preview and full scans.
                var documentsDir = NSFileManager.DefaultManager.GetUrls(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User)[0].Path;
                // CFBundleName gives the folder name under Application Support, so each app bundle
                // gets its own scan folder.
                var directoryPath = NSBundle.MainBundle.InfoDictionary["CFBundleName"].ToString();
                var directoryName = Path.Combine(Path.Combine(documentsDir, directoryPath), ".ralmezo");
            
                // With createIntermediates false only the last folder is made, so the Application
                // Support/<bundle name> level must already exist.
                NSFileManager.DefaultManager.CreateDirectory(directoryName, false, null);
                // The true marks the URL as a directory, which DownloadsDirectory expects.
                _destinationUrl = NSUrl.CreateFileUrl(directoryName, true, null);
            }
            _logger?.LogInfo(LogLevel.Info, "UsbScan:InitializeScanner(), Before waits, _selectScanner =  " + ((_selectedScanner == null) ? null : _selectedScanner.Name));
            if (_selectedScanner != null)
            {
                _logger?.LogInfo(LogLevel.Info, "UsbScan:InitializeScanner(), HasOpenSession (before loop) =  " + _selectedScanner.HasOpenSession);
                // Opening a session is asynchronous; the loops below poll HasOpenSession instead
                // of waiting for SessionOpenEvent.
                if (!_selectedScanner.HasOpenSession)
                {
                    _selectedScanner.RequestOpenSession();

                    // Reuses the discovery counter for a fresh count of up to 20 tries.
                    timeoutCounter = 0;
                    NSOperatingSystemVersion osversion = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
                    // The first branch covers macOS 10.x before 10.15. Those versions wait up to
                    // 20 × 1.5 s for HasOpenSession alone. Newer versions also stop waiting as
                    // soon as a functional unit is selected, polling up to 20 × 2.5 s.
                    if (osversion.Major == 10 && osversion.Minor < 15)
                    {
                        _logger?.LogInfo(LogLevel.Info,"UsbScan:InitializeScanner(), OSX is 15 & HasOpenSession is  " + _selectedScanner.HasOpenSession);
                        while (!_selectedScanner.HasOpenSession && ++timeoutCounter <= _timeout)
                        {
                            await Task.Delay(1500);
                        }
                        if (!_selectedScanner.HasOpenSession)
                        {
                            _logger?.LogError("UsbScan:InitializeScanner(), Timed-out waiting for a session to be opened.");
                            ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanError));
                        }
                    }
                    else
                    {
                        _logger?.LogInfo(LogLevel.Info, "UsbScan:InitializeScanner(), OSX is below 15 & HasOpenSession is  " + _selectedScanner.HasOpenSession);
                        if (_selectedScanner.SelectedFunctionalUnit == null)
                        {
                            _logger?.LogInfo(LogLevel.Info, "UsbScan:InitializeScanner(), OSX is below 15 & SelectedFunctionalUnit is NULL  ");
                        }
                        while (!_selectedScanner.HasOpenSession && _selectedScanner.SelectedFunctionalUnit == null && ++timeoutCounter <= _timeout)
                        {
                            await Task.Delay(2500);
                        }
                        if (!_selectedScanner.HasOpenSession && _selectedScanner.SelectedFunctionalUnit == null)
                        {
                            _logger?.LogError("UsbScan:InitializeScanner(), Timed-out waiting for a session to be opened.");
                            ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanError));
                        }
                    }
                }
                _logger?.LogInfo(LogLevel.Info,"UsbScan:InitializeScanner(), HasOpenSession (after loop) =  " + _selectedScanner.HasOpenSession);
            }
            else
            {
                _logger?.LogError("UsbScan:InitializeScanner(), _selectedScanner was null in DidSelectFunctionUnitEvent.");
            }
            _logger?.LogExit("UsbScan:InitializeScanner()");
        }

        /// <summary>
        /// Stops discovery and closes the session first, then starts deleting the download folder
        /// without waiting for it. _destinationUrl is not cleared by the stop, so it still points
        /// at the folder when the delete runs.
        /// </summary>
        public void CloseSession()
        {
            _logger.LogEnter("UsbScan: CloseSession()");
            try
            {
                StopMacDeviceBrowser();
				CleanUpScanCache()?.ConfigureAwait(false);
            }
            catch (Exception exe)
            {
                _logger?.LogException("UsbScan:CloseSession", exe);
            }
        }

        /// <summary>
        /// Called by CloseSession; called on its own it closes the session and forgets the scanner
        /// but leaves the download folder in place.
        /// </summary>
        public void StopMacDeviceBrowser()
        {
            _logger.LogEnter("UsbScan: StopMacDeviceBrowser()");
            _deviceBrowser?.Stop();
            if (_selectedScanner != null && _selectedScanner.HasOpenSession != false)
            {
                try
                {
                    _logger.LogInfo(LogLevel.Info, "_selectedScanner HasOpenSession value is TRUE");
                    _selectedScanner?.RequestCloseSession();
                     
                   // Sends the close request again every 1.5 s, up to 14 times, until the session
                   // closes. .Result blocks the calling thread for up to about 21 s.
                   _= Task.Run(async () =>
                    {
                        int timeout = 15;
                        while (_selectedScanner.HasOpenSession && --timeout > 0)
                        {
                            await Task.Delay(1500);
                            _selectedScanner?.RequestCloseSession();
                        }
                        if (_selectedScanner != null)
                        {
                            _logger.LogInfo(LogLevel.Info, "_selectedScanner HasOpenSession value just after loop" + _selectedScanner.HasOpenSession);
                        }
                        return true;
                    }).Result;

                    if (_selectedScanner != null)
                    {
                        _logger.LogInfo(LogLevel.Info, "_selectedScanner HasOpenSession value after loop" + _selectedScanner.HasOpenSession);
                    }
                }
                catch (Exception exe)
                {
                    _logger?.LogException("UsbScan:StopMacDeviceBrowser", exe);
                }
            }

            // Always forgets the scanner, even if the session is still open, so the next Init must
            // find it again.
            _selectedScanner = null;
        }

        /// <summary>
        /// Every preview is a 150 dpi scan from the flatbed, whatever source the user chose. Color
        /// and content still follow the user settings.
        /// </summary>
        public async Task<bool> StartPreviewScan()
        {
            bool status = false;
            if (_device == null)
            {
                return status;
            }
			
            // .Result blocks the caller until the connection check finishes; the check runs on the
            // thread pool so it is not on the caller's context.
            bool usbCaDeviceVaild = Task.Run(() => _device.IsNetworkConnected ? _connectionHelper.VerifyNetworkConnection(_device, true) : _connectionHelper.VerifyUsbConnection(_device)).Result;
			
            // False means the device did not answer its network or USB check; the else branch then
            // shows the unreachable texts.
            if (usbCaDeviceVaild)
            {
                try
                {
                    // The unit is fetched for the user's chosen paper source. The Flatbed value in
                    // the settings below does not switch units, because InitializeFunctionalUnit
                    // configures whatever unit it is given by that unit's own type.
                    var fu = await GetSelectedFunctionalUnit(_selectedScanner, SettingsViewModel.Settings.PaperSource);
                    if (fu != null)
                    {
                        // A unit that is already scanning is told to cancel, and this request
                        // reports cancelled rather than starting a second scan.
                        if (fu.CanPerformOverviewScan != false && fu.ScanInProgress == false && fu.OverviewScanInProgress == false)
                        {
                            // ScanCount is reset and _inPreview set before the status change,
                            // because ScannerStatusChanged reads _inPreview to show the previewing
                            // text.
                            ScanCount = 0;
                            _inPreview = true;
                            // Setting Scanning also recomputes CanEditScan, which turns false
                            // while a scan runs.
                            Scanning = true;
                            // The only call that re-enables navigation is the one at the start of
                            // ProcessScanComplete.
                            _shellTitleBar?.DisableNavigation(true);
                            ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanningInProgress));
                            ScanSettings settings = new ScanSettings()
                            {
                                Compression = ScanCompression.Fast,
                                PageSize = ScanPageSize.All,
                                Resolution = (int)ScanResolutions.Dpi150,
                                PaperSource = InputPaperSource.Flatbed,
                                Content = SettingsViewModel.Settings.Content,
                                ScanColorMode = SettingsViewModel.Settings.ScanColorMode
                            };

                            // Stamped by DidScanEvent on the page of a non-color preview; the
                            // color path uses the unit's own resolution instead.
                            ScanResolution = (int)ScanResolutions.Dpi150;

                            // Returns false only for unit types other than feeder, flatbed and the
                            // two transparency types. On success the requested 150 dpi has been
                            // rounded up to a value the unit supports.
                            if (InitializeFunctionalUnit(fu, settings))
                            {
                                // File-based transfer writes each result into _destinationUrl,
                                // where DidScanEvent picks it up by its URL.
                                _selectedScanner.TransferMode = ICScannerTransferMode.FileBased;
                                _selectedScanner.DownloadsDirectory = _destinationUrl;
                                _selectedScanner.DocumentName = "UsbPreview";
                                _selectedScanner.DocumentUti = UTType.JPEG;

                                // The overview scan is used only in color. Other modes do a normal
                                // scan into the same folder under the name "UsbPreview".
                                if (SettingsViewModel.Settings.ScanColorMode == ColorMode.Color) // overviewScan is only supported for Color Mode
                                {
                                    // Running the request on the thread pool lets the caller await
                                    // while the loop polls. The loop ends only when an
                                    // overview-complete or scan-complete event, or CancelScan,
                                    // clears Scanning.
                                    await Task.Run(async () =>
                                    {
                                        _selectedScanner.RequestOverviewScan();
                                        while (Scanning)
                                            await Task.Delay(1000);
                                    });
                                }
                                else // use regular scan for non-color - data color mode
                                {
                                    await Task.Run(async () =>
                                    {
                                        _selectedScanner.RequestScan();
                                        while (Scanning)
                                            await Task.Delay(1000);
                                    });
                                }
                                // True means the scan was requested and has ended, not that an
                                // image arrived.
                                status = true;
                            }
                            else
                            {
                                _logger?.LogError("UsbScan: Invalid scan source.", false, null, "Scan");
                            }
                        }
                        else
                        {
                            // cancel on the scanner
                            _selectedScanner.CancelScan();
                            // This branch also runs when the unit reports it cannot do an overview
                            // scan, even in non-color mode where no overview scan would be
                            // requested.
                            ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanCanceled));
                        }
                    }
                    else
                    {
                        _logger?.LogError("UsbScan: Scanner didn't initialize.", false, null, "Scan");
                        ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanHardwareError));
                    }

                    // Successful and failed paths inside the try return from here. The
                    // ProcessScanComplete fallback below runs only after an exception.
                    _inPreview = false;

                    return status;
                }
                catch (Exception exe)
                {
                    _logger?.LogException("UsbScan: Exception while Initiating Scan", exe);
                }

                // With false, ProcessScanComplete only re-enables navigation.
                if (!ScanErrorEncountered)
                {
                    await ProcessScanComplete(false);
                }
                _inPreview = false;
            }
            else
            {
                // The texts are set directly, so Status itself keeps its previous value.
                ScanStatusTitleString = _resourceInstance.GetString("ScanStatus-ScanUnreachable-TitleText");
                ScanStatusBodyString = _resourceInstance.GetString("ScanStatus-ScanUnreachable-BodyText");
                ScanStatusLinkString = _resourceInstance.GetString("ScanStatus-ScanUnreachable-LinkText");
                ScanErrorEncountered = true;
            }
            return status;
        }

        /// <summary>
        /// Runs a full scan with the user's settings and waits until ScanCompleteEvent or
        /// CancelScan clears Scanning. bDuplex only matters for a feeder that supports duplex.
        /// Returns true when a scan was requested and has ended; every refusal, error or caught
        /// exception returns false.
        /// </summary>
        public async Task<bool> StartScan(bool bDuplex)
        {
            bool status = false;

            // Started before any check, so the scan_time reported by TrackScanJobCompletion covers
            // the connection check, any unit switch and the scan itself. The early return below
            // stops it again.
            _stopwatch = Stopwatch.StartNew();

            if (_device == null)
            {
                _stopwatch?.Stop();
                return status;
            }
            // .Result blocks the caller during the connection check, as in StartPreviewScan.
            bool usbCaDeviceVaild = Task.Run(() => _device.IsNetworkConnected ? _connectionHelper.VerifyNetworkConnection(_device, true) : _connectionHelper.VerifyUsbConnection(_device)).Result;

            if (usbCaDeviceVaild)
            {
                try
                {
                    // If the user's source differs from the selected unit, this waits up to about
                    // 40 s for the switch and returns null on a time-out.
                    var fu = await GetSelectedFunctionalUnit(_selectedScanner, SettingsViewModel.Settings.PaperSource);
                    if (fu != null)
                    {
                        // Unlike the preview, no overview capability is required here.
                        if (fu.ScanInProgress == false && fu.OverviewScanInProgress == false)
                        {
                            var adfFu = fu as ICScannerFunctionalUnitDocumentFeeder;
                            // A feeder with no paper loaded stops the scan before any state
                            // changes and shows the empty-feeder message instead.
                            if (adfFu == null || (adfFu != null && adfFu.DocumentLoaded == true))
                            {
                                _shellTitleBar?.DisableNavigation(true);
                                // Cleared before scanning; the wait loops in ScanCompleteEvent and
                                // ProcessScanComplete then hold until the image manager sets it
                                // again.
                                _imageObjectManager.NewImageAvailable = false;

                                ScanCount = 0;
                                // Drops any earlier preview image.
                                PreviewScan = null;
                                // The duplex choice is stored as 1 or 0 before
                                // InitializeFunctionalUnit, which reads it to switch the feeder's
                                // duplex mode.
                                if (adfFu != null && adfFu.SupportsDuplexScanning)
                                {
                                    SettingsViewModel.UserAdfOptionSelection = bDuplex ? 1 : 0;
                                }

                                Scanning = true;
                                ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanningInProgress));
                                _scannedUrls.Clear();

                                if (InitializeFunctionalUnit(fu, SettingsViewModel.Settings))
                                {
                                    _selectedScanner.TransferMode = ICScannerTransferMode.FileBased;
                                    _selectedScanner.DownloadsDirectory = _destinationUrl;
                                    _selectedScanner.DocumentName = "UsbScan";
                                    _selectedScanner.DocumentUti = UTType.JPEG;

                                    // Written before RequestScan, so DidScanEvent stamps each page
                                    // with the chosen resolution.
                                    ScanResolution = GetResolutionFromEnum((ResolutionEnum)SettingsViewModel.Settings.Resolution);

                                    // Pages come back one at a time through DidScanEvent while
                                    // this loop polls once a second; there is no time-out.
                                    _selectedScanner.RequestScan();
                                    while (Scanning)
                                        await Task.Delay(1000);
                                    status = true;
                                }
                                else
                                {
                                    _logger?.LogError("UsbScan: Invalid scan source.", false, null, "Scan");
                                }
                            }
                            else
                            {
                                ScanStatusTitleString = _resourceInstance.GetString("ScanStatus-AdfEmpty-TitleText");
                                ScanStatusBodyString = _resourceInstance.GetString("ScanStatus-AdfEmpty-BodyText");
                                ScanStatusLinkString = _resourceInstance.GetString("ScanStatus-AdfEmpty-LinkText");
                                // Only the texts and AdfEmptyWarning change here; Status and
                                // ScanErrorEncountered keep their values.
                                AdfEmptyWarning = true;
                            }
                        }
                        else
                        {
                            // cancel on the scanner
                            _selectedScanner.CancelScan();
                            ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanCanceled));
                        }
                    }
                    else
                    {
                        _logger?.LogError("UsbScan: Scanner didn't initialize.", false, null, "Scan");
                        ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanHardwareError));
                    }
                }
                catch (Exception exe)
                {
                    _logger?.LogException("UsbScan: Exception while Initiating Scan", exe);
                }
            }
            else
            {
                ScanStatusTitleString = _resourceInstance.GetString("ScanStatus-ScanUnreachable-TitleText");
                ScanStatusBodyString = _resourceInstance.GetString("ScanStatus-ScanUnreachable-BodyText");
                ScanStatusLinkString = _resourceInstance.GetString("ScanStatus-ScanUnreachable-LinkText");
                ScanErrorEncountered = true;
            }
            return status;
        }

        /// <summary>
        /// Called after the user dismisses a status. With pages, ProcessScanComplete moves on; for
        /// example, a cancel after 3 pages still leads to those pages. With none it only re-enables
        /// navigation.
        /// </summary>
        public async Task AcknowledgeStatus()
        {
            await ProcessScanComplete(ScanCount > 0);
        }

        public async Task CancelScan()
        {
            // Delay(0) returns an already finished task, so the method runs through synchronously.
            await Task.Delay(0);

            // The scanner is told to cancel only while a scan is running.
            if (CanCancelScan() && _selectedScanner != null)
            {
                _selectedScanner.CancelScan();
            }

            // Editing is allowed only once no scan is running and at least one page has arrived.
            CanEditScan = (!_inScanCommand && (ScanCount > 0));
            // The cancelled status is shown even when no scan was running.
            ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanCanceled));
            // Clearing Scanning ends the wait loops of both start methods and, when the value
            // changes, recomputes CanEditScan from the image manager's count; the line above used
            // ScanCount while the flag was still set, so during a scan it gave false.
            Scanning = false;
        }
        /// <summary>
        /// Does nothing; capabilities are collected in DidSelectFunctionUnitEvent instead.
        /// </summary>
        public async Task DetermineScannerCapabilities()
        {
            await Task.Delay(0);
        }

        public async Task CleanUpScanCache()
        {
            // With no download folder yet, the path is null and the folder lookup result decides
            // what is deleted. This method removes the whole download folder, previews included.
            var destinationFolder =  await _fileSystem?.GetFolderFromPathAsync(_destinationUrl?.Path);
            try
            {
                await (destinationFolder?.DeleteAsync());
            }
            catch (Exception ex)
            {
                _logger?.LogException("UsbScan: Exception while clearing scan cache", ex);
                return;
            }
        }

        private bool _inScanCommand;
        /// <summary>
        /// The setter is private; changes come from the start methods, CancelScan and the delegate
        /// events. The start methods poll this flag, so clearing it is what lets them return.
        /// </summary>
        public bool Scanning
        {
            get
            {
                return _inScanCommand;
            }
            private set
            {
                // CanEditScan is recomputed only when the value actually changes, and from the
                // image manager's page count rather than ScanCount.
                if (SetProperty(ref _inScanCommand, value))
                {
                    CanEditScan = (!_inScanCommand && (_imageObjectManager.Count > 0));
                }
            }
        }
        public DeviceAuthenticationVm AuthenticationViewModel { get { return DeviceAuthentication; } }

        /// <summary>
        /// The status argument is not used; the key is built from the current Status. It forms keys
        /// such as "ScanStatus-ScanError-TitleText".
        /// </summary>
        public string GetScanStatusString(ScanStatus status, string suffix)
        {
            string sStatus = Status.ToString();
            return GetString("ScanStatus-" + sStatus + suffix, false);
        }

        /// <summary>
        /// Set by DidScanEvent or OverviewScanCompleteEvent during a preview and cleared when a
        /// full scan starts.
        /// </summary>
        Chimera.Scan.DataModel.CapturedImage _previewScan;
        public Chimera.Scan.DataModel.CapturedImage PreviewScan
        {
            get { return _previewScan; }
            set { SetProperty(ref _previewScan, value); }
        }

        /// <summary>
        /// Null means no device type is forced.
        /// </summary>
        DeviceType? _forcedDeviceType;

        /// <summary>
        /// Set only by SetScanStatusStrings.
        /// </summary>
        private bool _showReturnHomeButton;
        public bool ShowReturnHomeButton
        {
            get
            {
                return _showReturnHomeButton;
            }
            set
            {
                SetProperty(ref _showReturnHomeButton, value);
            }
        }
        /// <summary>
        /// Changed only through ScannerStatusChanged, which also rewrites the status texts.
        /// </summary>
        private ScanStatus _status;
        public ScanStatus Status
        {
            get
            {
                return _status;
            }
            private set
            {
                SetProperty(ref _status, value);
            }
        }

        private bool _isIDCardScan;
        public bool IsIDCardScan
        {
            get
            {
                return _isIDCardScan;
            }
            set
            {
                // The assigned value is ignored; the flag always mirrors
                // SettingsViewModel.IsIDCardScan. The change notice is raised for IsFrontPage, not
                // for this property.
                _isIDCardScan = SettingsViewModel != null && SettingsViewModel.IsIDCardScan;
                OnPropertyChanged("IsFrontPage");
            }
        }

        /// <summary>
        /// Fills the three status texts and the error, acknowledge and return-home flags for a
        /// status. The texts come from the current Status, not the argument, so
        /// ScannerStatusChanged sets Status first. Missing keys give empty strings, because
        /// GetString is called with bReturnID false.
        /// </summary>
        public void SetScanStatusStrings(ScanStatus status = ScanStatus.Ready)
        {
            bool errorEncountered = false;
            bool showStatusAcknowledge = false;
            string titleStr = string.Empty;
            string bodyStr = string.Empty;
            string linkStr = string.Empty;

            // Without resources all three texts stay empty, but the flags below are still set.
            if (_resourceInstance != null)
            {
                titleStr = GetScanStatusString(status, TITLE);
                bodyStr = GetScanStatusString(status, BODY);
                linkStr = GetScanStatusString(status, LINK);
            }
            // Error statuses show an acknowledge button. "Complete cancel" also shows one, and
            // fills the page count into its body text, for example "{0} pages" becomes "3 pages".
            switch (status)
            {
                case ScanStatus.ScanError:
                case ScanStatus.ScanCanceled:
                case ScanStatus.ScanHardwareError:
                case ScanStatus.ScanCompleteNoPages:
                case ScanStatus.ScanPlatenExtractionFailed:
                case ScanStatus.ScanAcquisitionError:
                case ScanStatus.ScanLostConnection:
                case ScanStatus.ScanErrorLoadingPreview:
                case ScanStatus.ScanBusyError:
                    errorEncountered = true;
                    showStatusAcknowledge = true;
                    break;
                case ScanStatus.ScanCompleteCancel:
                    showStatusAcknowledge = true;
                    // ScanCount fills the {0} placeholder; a body text without a placeholder is
                    // left as it is.
                    bodyStr = string.Format(bodyStr, ScanCount);
                    break;
                default:
                break;
            }

            ScanStatusTitleString = titleStr;
            ScanStatusBodyString = bodyStr;
            ScanStatusLinkString = linkStr;
            ScanErrorEncountered = errorEncountered;
            ShowStatusAcknowledge = showStatusAcknowledge;
            // Return home is offered for the hard errors plus ScanFatalError, which is not in the
            // switch above. ScanCanceled, ScanCompleteNoPages, ScanPlatenExtractionFailed and
            // ScanLostConnection show only the acknowledge.
            ShowReturnHomeButton = status == ScanStatus.ScanHardwareError || status == ScanStatus.ScanAcquisitionError || status == ScanStatus.ScanBusyError || status == ScanStatus.ScanErrorLoadingPreview || status == ScanStatus.ScanError || status == ScanStatus.ScanFatalError;
        }

        /// <summary>
        /// Empty; the help link has no action here.
        /// </summary>
        public void GoToStatusHelp()
        {
        }

        /// <summary>
        /// A scan may start only when none is running; CanCancelScan below is the reverse, and
        /// CanRotateImage follows CanEditScan.
        /// </summary>
        bool CanStartScan()
        {
            return !_inScanCommand;
        }

        bool CanCancelScan()
        {
            return _inScanCommand;
        }

        bool CanRotateImage()
        {
            return CanEditScan;
        }

        /// <summary>
        /// The three status texts come either from resources through SetScanStatusStrings or
        /// straight from ScanErrorEvent and the unreachable and empty-feeder paths.
        /// </summary>
        string _scanStatusTitleString;
        public string ScanStatusTitleString
        {
            get
            {
                return _scanStatusTitleString;
            }
            set
            {
                SetProperty(ref _scanStatusTitleString, value);
            }
        }

        string _scanStatusBodyString;
        public string ScanStatusBodyString
        {
            get
            {
                return _scanStatusBodyString;
            }
            set
            {
                SetProperty(ref _scanStatusBodyString, value);
            }
        }

        string _scanStatusLinkString;
        public string ScanStatusLinkString
        {
            get
            {
                return _scanStatusLinkString;
            }
            set
            {
                SetProperty(ref _scanStatusLinkString, value);
            }
        }

        /// <summary>
        /// Progress text for the page being scanned: set at scan start by ScannerStatusChanged and
        /// advanced per page by DidScanEvent.
        /// </summary>
        string _scanPageString;
        public string ScanPageString
        {
            get
            {
                return _scanPageString;
            }
            set
            {
                SetProperty(ref _scanPageString, value);
            }
        }

        /// <summary>
        /// Set by SetScanStatusStrings, ScanErrorEvent and the unreachable paths, and cleared by
        /// ProcessScanComplete after a scan that moved on. While it is set, ScanCompleteEvent skips
        /// ProcessScanComplete and the tracking result becomes an error.
        /// </summary>
        bool _scanErrorEncountered;
        public bool ScanErrorEncountered
        {
            get
            {
                return _scanErrorEncountered;
            }
            set
            {
                SetProperty(ref _scanErrorEncountered, value);
            }
        }
        /// <summary>
        /// Set true only when StartScan finds the feeder empty.
        /// </summary>
        bool _adfEmptyWarning;
        public bool AdfEmptyWarning
        {
            get
            {
                return _adfEmptyWarning;
            }
            set
            {
                SetProperty(ref _adfEmptyWarning, value);
            }
        }

        /// <summary>
        /// Set only by SetScanStatusStrings, for error statuses and ScanCompleteCancel.
        /// </summary>
        bool _showStatusAcknowledge;
        public bool ShowStatusAcknowledge
        {
            get
            {
                return _showStatusAcknowledge;
            }
            set
            {
                SetProperty(ref _showStatusAcknowledge, value);
            }
        }

        /// <summary>
        /// Runs once a scan is over. Navigation is always re-enabled; only with bMoveToNextPage
        /// does it wait for the image manager, fill the nav params from the settings and pick the
        /// next page. Callers are AcknowledgeStatus, ScanCompleteEvent and the exception path of
        /// StartPreviewScan.
        /// </summary>
        async Task ProcessScanComplete(bool bMoveToNextPage)
        {
            _shellTitleBar?.DisableNavigation(false);

            // Without a move, the method stops after re-enabling navigation.
            if (bMoveToNextPage)
            {
                // UserSourceSelection 0 means the feeder. This is the same index convention as
                // HandleSourceSelectionChanged.
                bool isAdfUser = SettingsViewModel.UserSourceSelection == 0;

                // Raises the loading-preview error when a feeder scan left no current image, but
                // processing still continues below.
                if (_imageObjectManager?.CurrentObj == null && isAdfUser)
                {
                    ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanErrorLoadingPreview));
                }
                // The method blocks until the image manager flags a new image, polling every 100
                // ms with no limit.
                while (_imageObjectManager.NewImageAvailable == false)
                {
                    await Task.Delay(100);
                }
                if (ScanCaptureNavParms == null)
                {
                    // Created lazily for the Scan flow, so callers need not set nav params first.
                    ScanCaptureNavParms = new ScanCaptureNavParms(CurrentFlowEnum.Scan);
                }

                // ActiveViewIndex is copied only when a source view model is set.
                if (SourceViewModel != null)
                {
                    ScanCaptureNavParms.ActiveViewIndex = SourceViewModel.ActiveViewIndex;
                }
                // Both branches set IsPhoto. The advance branch also writes the multi-page and
                // book flags to both the settings and the nav params; for example, Content Book
                // gives IsBookScan true and IsMultiPage false.
                if (!SettingsViewModel.IsHpSmartAdvanceUser)
                {
                    ScanCaptureNavParms.IsPhoto = SettingsViewModel.Settings.Content == PageContent.Photo;
                }

                else // we're a hpsmartadvance user let's adjust our standard/advance settings accordingly
                {
                    ScanCaptureNavParms.IsPhoto = SettingsViewModel.Settings.Content == PageContent.Photo;
                    SettingsViewModel.IsMultiPageScan = ScanCaptureNavParms.IsMultiPage = SettingsViewModel.Settings.Content == PageContent.MultiPage;
                    SettingsViewModel.IsBookScan = ScanCaptureNavParms.IsBookScan = SettingsViewModel.Settings.Content == PageContent.Book;
                }
                // Derived from the settings here, overriding whatever HandleSourceSelectionChanged
                // last set; DidScanEvent and IsPageSizeSelectionEnabled read it.
                IsFlatBed = SettingsViewModel.Settings.PaperSource == InputPaperSource.Flatbed;
                // The settings' ID-card flag, not this view model's, picks the branch and is
                // copied into the nav params.
                if (SettingsViewModel.IsIDCardScan == false)
                {
                    ScanCaptureNavParms.IsIDCardScan = false;
                    // Edge detection runs only for flatbed scans that produced a new image. Every
                    // other result goes straight to the results page.
                    if (_imageObjectManager.NewImageAvailable && IsFlatBed && SettingsViewModel.IsEdgeDetectChecked)
                    {
                        _shellTitleBar?.NavigateTo(PageId.DocExtract, ScanCaptureNavParms);
                    }
                    else
                    {
                        // Replace runs before every plain result, whether or not a replacement is
                        // pending.
                        await _imageObjectManager.Replace();

                        await MoveToScanResults();
                    }
                }
                else
                {
                    ScanCaptureNavParms.IsIDCardScan = true;
                    // When nothing is being replaced, UpdateIDCard moves the front/back state
                    // machine forward. A replacement returns to the page of the side being redone.
                    if (!IsReplaceImage)
                    {
                        UpdateIDCard();
                    }
                    else
                    {
                        // A replace with no side active in the nav params is treated as a normal
                        // step of the sequence.
                        if (!ScanCaptureNavParms.IsFrontPage && !ScanCaptureNavParms.IsBackPage)
                        {
                            UpdateIDCard();
                        }
                        else
                        {
                            // The side is taken from this view model here, not from the nav params
                            // checked just above.
                            if (IsFrontPage)
                            {
                                MoveToIDCardFrontPreview();
                            }
                            else
                            {
                                await MoveToIDCardBackPreview();
                            }
                        }
                    }
                }
                // Records that a scan has completed at least once, and clears any stale error so
                // the next scan starts fresh.
                await _appSettings.SaveAppSetting(_appSettingsXml, _versionString, "ScanCompleteValue", bool.TrueString);
                ScanErrorEncountered = false;
            }
        }

        /// <summary>
        /// Order matters: the back side is checked first. Reversing the checks would let front→back
        /// and back→complete happen in one call, so the back page would be skipped.
        /// </summary>
        void UpdateIDCard()
        {
            // For example, with the front active: the back check is false, then the front is
            // cleared and the back set, and since complete is still false nothing navigates. On
            // the next call the back is cleared and complete set, so the front preview opens.
            if (IsBackPage)
            {
                IsBackPage = false;
                IsIDCardScanComplete = true;
            }
            if (IsFrontPage)
            {
                // The front must be cleared before the back is set, because IsBackPage's setter
                // stores false while IsFrontPage is true.
                IsFrontPage = false;
                IsBackPage = true;
            }
            if (IsIDCardScanComplete)
            {
                // Completion leads to the front preview, from where
                // MoveToIDCardBackPreviewPageCommand moves on to the back.
                MoveToIDCardFrontPreview();
            }
        }

        /// <summary>
        /// Advances the side state for a replace without clearing the front side. When the front is
        /// still true, setting IsBackPage true stores false, so the back is reached only after the
        /// front has been cleared elsewhere.
        /// </summary>
        void ReplaceIdcardFrontAndBack()
        {
            if (IsBackPage)
            {
                IsBackPage = false;
                IsIDCardScanComplete = true;
            }
            else
            {
                IsBackPage = true;
            }

            if (IsIDCardScanComplete)
            {
                MoveToIDCardFrontPreview();
            }
        }

        private bool _isReplaceImage = false;

        /// <summary>
        /// Index 0 is the feeder. Any other index selects the flatbed only if one is present;
        /// otherwise IsFlatBed keeps its previous value.
        /// </summary>
        public void HandleSourceSelectionChanged(int selectedIndex)
        {
            // Index 0 switches to the feeder and its page-size header at once, with no presence
            // check.
            if (selectedIndex == 0)
            {
                IsFlatBed = false;
                SettingsViewModel.PageSizeHeader = _resourceInstance.GetString("PageSizeSelection/Header");
            }
            else //flatbed is either selected index == 1 here so we need to check if it's present. Otherwise, we need to default back to ADF
            {
                if(SettingsViewModel.IsFlatbedPresent)
                {
                    IsFlatBed = true;
                    SettingsViewModel.PageSizeHeader = _resourceInstance.GetString("ScanAreaSelection/Header");
                }
            }
            // Runs in every case, including a flatbed choice that was ignored because no flatbed
            // is present.
            SettingsViewModel.ResetPageSizeSelection();
        }

        /// <summary>
        /// Must be set before Init; most methods use it without a null check.
        /// </summary>
        public ScanSettingViewModel SettingsViewModel { get; set; }
        /// <summary>
        /// InitializeScanner reads it without a null check, while ProcessScanComplete checks it
        /// first.
        /// </summary>
        public ChooseSourceViewModel SourceViewModel { get; set; }

        /// <summary>
        /// Set by HandleSourceSelectionChanged and by ProcessScanComplete; DidScanEvent uses it to
        /// skip page counting on the flatbed.
        /// </summary>
        public bool IsFlatBed { get; set; }
        /// <summary>
        /// Page-size choice is offered only for flatbed advance users doing multi-page or book
        /// scans.
        /// </summary>
        public bool IsPageSizeSelectionEnabled
        {
            get
            {
                return IsFlatBed && SettingsViewModel.IsHpSmartAdvanceUser &&
                       (SettingsViewModel.IsMultiPageScan || SettingsViewModel.IsBookScan);
            }
        }
        /// <summary>
        /// Every status change also rewrites the status texts. The page counter text is set only
        /// when a full scan starts, before its first page.
        /// </summary>
        void ScannerStatusChanged(object sender, ScanStatusEventArgs args)
        {
            Status = args.Status;
            SetScanStatusStrings(Status);
            if (Status == ScanStatus.ScanningInProgress)
            {
                if (_inPreview)
                {
                    // GetString with only an id falls back to the key itself when the text is
                    // missing.
                    ScanPageString = GetString("ScanPagePreviewing");
                }
                else
                {
                    if (ScanCount == 0)
                    {
                        // Only the first update of a full scan, while ScanCount is 0, sets the
                        // text; later page numbers come from DidScanEvent.
                        ScanPageString = GetScanStatusString(Status, BODY);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the id itself when no resource is found, unless bReturnID is false, in which
        /// case it returns an empty string.
        /// </summary>
        string GetString(string id, bool bReturnID = true)
        {
            string retVal = _resourceInstance.GetString(id);
            if (!string.IsNullOrEmpty(retVal))
            {
                return retVal;
            }

            if (bReturnID)
            {
                return id;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a fresh delegate and wires all its events to this view model. The handlers read
        /// _selectedScanner and the settings when each event fires, not the values at the time of
        /// wiring. ScannerAddedEvent calls this once for each matching scanner.
        /// </summary>
        MacScannerDelegate GetDelegateForScanner()
        {
            _logger?.LogInfo(LogLevel.Info, "MacScanViewModel : Enter GetDelegateForScanner");
            MacScannerDelegate scannerDelegate = new MacScannerDelegate(_resourceInstance, _logger);
            // The handler is async, so its awaits run after the event raiser has moved on;
            // _waitingForNewFu is cleared at the very end, after any unit switch the handler
            // awaited itself.
            scannerDelegate.DidSelectFunctionUnitEvent += async (Delegate, arg) =>
            {
                _logger?.LogInfo(LogLevel.Info, "MacScanViewModel : Enter DidSelectFunctionUnitEvent");
                _logger?.LogEnter("UsbScan: scannerDelegate.DidSelectFunctionUnitEvent");
                try
                {
                    if (_selectedScanner != null)
                    {
                        _logger?.LogInfo(LogLevel.Info, "MacScanViewModel :  DidSelectFunctionUnitEvent Scanner" + _selectedScanner.Name);
                        var osversion = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
                        _logger?.LogInfo(LogLevel.Info, "UsbScan: Selected FU for " + _selectedScanner.Name);
                        Console.WriteLine("UsbScan: Selected FU for " + _selectedScanner.Name);
                        // Changes go into this local value and are published by assigning it back
                        // near the end; the early feeder return below skips that publication.
                        var scannerCaps = SettingsViewModel.ScannerCapabilities;
                        if (scannerCaps.supportedAdfResolutions == null)
                            scannerCaps.supportedAdfResolutions = new List<Res>();
                        if (scannerCaps.supportedFlatbedResolutions == null)
                            scannerCaps.supportedFlatbedResolutions = new List<Res>();
                        var fu = _selectedScanner.SelectedFunctionalUnit;


                        if (fu != null)
                        {
                            _logger?.LogInfo(LogLevel.Info, "UsbScan: SelectedFunctionalUnit is non-NULL.");
                            // The unit's own type decides which resolution and page-size lists are
                            // filled below, whatever source the user chose.
                            var fuType = fu.Type;
                            var availableTypes = _selectedScanner.AvailableFunctionalUnitTypes;
                            if (availableTypes != null)
                            {
                                _logger?.LogInfo(LogLevel.Info, "UsbScan: Checking AvailableFunctionalUnitTypes.");
                                foreach (var type in availableTypes)
                                {
                                    // Any unit type other than flatbed or feeder, such as a
                                    // transparency unit, is counted as a flatbed. This lets
                                    // devices that only report those types still scan.
                                    if (type.Int32Value == (int)ICScannerFunctionalUnitType.Flatbed)
                                        scannerCaps.hasFlatbed = true;
                                    else if (type.Int32Value == (int)ICScannerFunctionalUnitType.DocumentFeeder)
                                        scannerCaps.hasAdf = true;
                                    else // fix for device like libera2, oliveadk
                                        scannerCaps.hasFlatbed = true;
                                }
                            }
                            _logger?.LogInfo(LogLevel.Info, "UsbScan: selectedUnitType." + fuType);

                            _logger?.LogInfo(LogLevel.Info, "UsbScan: Start Checking SupportedResolutions.");
                            if (fu.SupportedResolutions != null && fu.SupportedResolutions.Count > 0)
                            {
                                _logger.LogEnter("DocumentFeededr Selected");
                                _logger?.LogInfo(LogLevel.Info, "UsbScan: Got SupportedResolutions from the scanner.");
                                // Resolutions are collected only once per source; a list that
                                // already has entries is kept. Note that hasAdf and hasFlatbed are
                                // only ever set to true here, never cleared.
                                if (fuType == ICScannerFunctionalUnitType.DocumentFeeder && scannerCaps.supportedAdfResolutions.Count == 0 && scannerCaps.hasAdf)
                                {
                                    int ndx = 0;
                                    // EnumerateIndexes yields each supported dpi as an index. For
                                    // example, a feeder reporting 75, 150, 300 and 600 leaves 75,
                                    // 150 and 300 in the list.
                                    fu.SupportedResolutions.EnumerateIndexes((nuint idx, ref bool stop) =>
                                    {
                                        _logger?.LogInfo(LogLevel.Info, "UsbScan: Got resolution for ADF: " + idx);
                                        // Resolutions 400, 600 and 1200 reported by the feeder are
                                        // dropped before they reach the ADF list. The flatbed list
                                        // below keeps every resolution the unit reports.
                                        if ((int)idx != 400 &&
                                            (int)idx != 600 &&
                                            (int)idx != 1200)
                                        {
                                            var res = new Res() { x = (int)idx, y = (int)idx };
                                            scannerCaps.supportedAdfResolutions.Add(res);
                                            ++ndx;
                                        }
                                    });
                                    _logger?.LogInfo(LogLevel.Info, "UsbScan: Exited ADF Resolution");
                                }
                                else if (fuType == ICScannerFunctionalUnitType.Flatbed && scannerCaps.supportedFlatbedResolutions.Count == 0 && scannerCaps.hasFlatbed)
                                {
                                    int ndx = 0;
                                    _logger.LogEnter("Flatbed Selected");
                                    // For example, 75, 150, 300, 600 and 1200 all go into the
                                    // flatbed list.
                                    fu.SupportedResolutions.EnumerateIndexes((nuint idx, ref bool stop) =>
                                    {
                                        _logger?.LogInfo(LogLevel.Info, "UsbScan: Got resolution for flatbed: " + idx);
                                        var res = new Res() { x = (int)idx, y = (int)idx };
                                        scannerCaps.supportedFlatbedResolutions.Add(res);
                                        ++ndx;
                                    });
                                    _logger?.LogInfo(LogLevel.Info, "UsbScan: Exit  flatbed Resolution");
                                }

                            }
                            // With no feeder present, the paper source is forced to flatbed and
                            // the other settings are copied over. This assigns a new ScanSettings
                            // object rather than changing the existing one.
                            if(!scannerCaps.hasAdf)
                            {
                                _logger?.LogInfo(LogLevel.Info, "UsbScan: ScannerCaps.hasAdf: False");
                                SettingsViewModel.Settings = new ScanSettings()
                                {
                                    Compression = SettingsViewModel.Settings.Compression,
                                    PageSize = SettingsViewModel.Settings.PageSize,
                                    Resolution = SettingsViewModel.Settings.Resolution,
                                    PaperSource = InputPaperSource.Flatbed,
                                    Content = SettingsViewModel.Settings.Content,
                                    ScanColorMode = SettingsViewModel.Settings.ScanColorMode,
                                    IsEnhancementEnabled = SettingsViewModel.Settings.IsEnhancementEnabled, 
                                    IsAutoHealEnabled = SettingsViewModel.Settings.IsAutoHealEnabled,
                                    IsHpSmartAdvanceUser = SettingsViewModel.Settings.IsHpSmartAdvanceUser
                                };
                                _logger?.LogInfo(LogLevel.Info, "UsbScan: IsAutoEnhancementEnabled:" + SettingsViewModel.IsAutoEnhancementEnabled);
                                _logger?.LogInfo(LogLevel.Info, "UsbScan: IsAutoHealEnabled:" + SettingsViewModel.IsAutoHealEnabled);
                            }
                            // get the paper size supported if paper source is ADF
                            if (SettingsViewModel.Settings.PaperSource == InputPaperSource.ADF && fu.Type != ICScannerFunctionalUnitType.DocumentFeeder)
                            {
                                // The settings say feeder but another unit is selected: the feeder
                                // is requested on the thread pool without waiting, and this pass
                                // returns before any page sizes or capabilities are published. A
                                // successful switch raises this event again for the feeder.
                                _logger?.LogInfo(LogLevel.Info, "UsbScan: Waiting for ICScannerFunctionalUnitType.DocumentFeeder");
                                Task.Run(async () =>
                                {
                                    await GetSelectedFunctionalUnit(_selectedScanner, SettingsViewModel.Settings.PaperSource);
                                });
                                return;
                            }
                            _logger?.LogInfo(LogLevel.Info, "UsbScan: Start checking SupportedPagesizeList");
                            // The labels are localised display strings, so both the sort and the
                            // dictionary below match entries by text.
                            List<string> PageSizeList = new List<string>();
                            // This list sets the order the page sizes are displayed in. The sort
                            // below compares each entry's index here, so a label not listed here
                            // gets -1 and sorts first.
                            var pageSizeOrder = new List<string>(new string[] { GetString("PageSizeAll"), GetString("PageSizeLetter"), GetString("PageSizeA4"), GetString("PageSizeLegal"), GetString("PageSize4by6"), GetString("PageSize5by7") });
                            // get the supported pagesize when source is ADF
                            if (fuType == ICScannerFunctionalUnitType.DocumentFeeder) // ADF scan type
                            {
                                if (osversion.Major == 10 && osversion.Minor < 15)
                                {
                                    _logger?.LogInfo(LogLevel.Info, "UsbScan: Selected functional unit is DocumentFeeder.");
                                }
                                // A feeder-typed unit that is not the feeder class leaves the
                                // page-size list empty.
                                var docFu = fu as ICScannerFunctionalUnitDocumentFeeder;
                                if (docFu != null)
                                {
                                    // Each feeder selection refreshes whether paper is loaded; the
                                    // reset handling below depends on this value.
                                    SettingsViewModel.IsADFLoaded = docFu.DocumentLoaded;
                                    var availpagetypes = docFu.SupportedDocumentTypes;

                                    //Updating the dictionary each time for GetSelectedFunctionalUnit is called.
                                    if (SettingsViewModel.DictDispalyPageSizeMac != null && SettingsViewModel.DictDispalyPageSizeMac.Count > 0) 
                                        SettingsViewModel.DictDispalyPageSizeMac.Clear();

                                    // Each document type number is compared with the
                                    // ImageCaptureCore constants; types not listed in the switch
                                    // are dropped.
                                    foreach (var nsnum in availpagetypes)
                                    {
                                        ulong type = (ulong)nsnum;
                                            switch (type)
                                            {
                                                case (ulong)ICScannerDocumentType.A4:
                                                    PageSizeList.Add(GetString("PageSizeA4"));
                                                    break;
                                                case (ulong)ICScannerDocumentType.USLetter:
                                                    PageSizeList.Add(GetString("PageSizeLetter"));
                                                    break;
                                                case (ulong)ICScannerDocumentType.USLegal:
                                                    PageSizeList.Add(GetString("PageSizeLegal"));
                                                    break;
                                                case (ulong)ICScannerDocumentType.FourR:
                                                    PageSizeList.Add(GetString("PageSize4by6"));
                                                    break;
                                                case (ulong)ICScannerDocumentType.FiveR:
                                                PageSizeList.Add(GetString("PageSize5by7"));
                                                break;
                                                default:
                                                break;
                                            }
                                    }

                                    _logger?.LogInfo(LogLevel.Info, "UsbScan: Got SupportedPagesizeList for ADF");
                                    // Orders by position in pageSizeOrder. For example, A4, Letter
                                    // and 5x7 sort to Letter (index 1), A4 (2) and 5x7 (5).
                                    PageSizeList.Sort((x, y) => { return (pageSizeOrder.IndexOf(x).CompareTo(pageSizeOrder.IndexOf(y))); });

                                    // Each label is mapped back to its ScanPageSize and resource
                                    // key, so the dictionary is filled in the sorted order.
                                    foreach(var y in PageSizeList)
                                    {
                                        if (y.Equals(GetString("PageSizeLetter")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.Letter, "PageSizeLetter");
                                        }
                                        else if (y.Equals(GetString("PageSizeA4")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.A4, "PageSizeA4");
                                        }
                                        else if (y.Equals(GetString("PageSizeLegal")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.Legal, "PageSizeLegal");
                                        }
                                        else if (y.Equals(GetString("PageSize4by6")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.FourBySix, "PageSize4by6");
                                        }
                                        else if (y.Equals(GetString("PageSize5by7")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.FiveBySeven, "PageSize5by7");
                                        }
                                    }
                                    _logger?.LogInfo(LogLevel.Info, "UsbScan:  SupportedPagesizeList Sorted");
                                    // IsDuplexSupported is only raised here, never lowered.
                                    if (docFu.SupportsDuplexScanning)
                                    {
                                        _logger?.LogInfo(LogLevel.Info, "UsbScan: SupportsDuplexScanning");
                                        SettingsViewModel.IsDuplexSupported = true;
                                    }
                                    else
                                    {
                                        _logger?.LogInfo(LogLevel.Info, "UsbScan: NotSupportsDuplexScanning.");
                                    }
                                }
                            }

                            else // Flatbed scan type
                            {

                                _logger?.LogInfo(LogLevel.Info, "UsbScan: Selected functional unit is Flatbed.");
                                var flatbedFu = fu as ICScannerFunctionalUnitFlatbed;
                                if (flatbedFu != null)
                                {
                                    var availpagetypes = flatbedFu.SupportedDocumentTypes;
                                    //Updating the dictionary each time for GetSelectedFunctionalUnit is called.
                                    if (SettingsViewModel.DictDispalyPageSizeMac != null && SettingsViewModel.DictDispalyPageSizeMac.Count > 0)
                                        SettingsViewModel.DictDispalyPageSizeMac.Clear();

                                    // The flatbed always offers "All" (the full glass) first,
                                    // whatever document types the unit reports. The feeder list
                                    // never contains it.
                                    PageSizeList.Add(GetString("PageSizeAll"));
                                    // All goes into the dictionary before the loop, so it stays
                                    // first there as it does in the sorted list.
                                    SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.All, "PageSizeAll");
                                    foreach (var nsnum in availpagetypes)
                                    {
                                        var type = (ulong)nsnum;
                                            switch (type)
                                            {
                                                case (ulong)ICScannerDocumentType.A4:
                                                    PageSizeList.Add(GetString("PageSizeA4"));
                                                    break;
                                                case (ulong)ICScannerDocumentType.USLetter:
                                                    PageSizeList.Add(GetString("PageSizeLetter"));
                                                    break;
                                                case (ulong)ICScannerDocumentType.USLegal:
                                                    PageSizeList.Add(GetString("PageSizeLegal"));
                                                    break;
                                                case (ulong)ICScannerDocumentType.FourR:
                                                    PageSizeList.Add(GetString("PageSize4by6"));
                                                    break;
                                                case (ulong)ICScannerDocumentType.FiveR:
                                                PageSizeList.Add(GetString("PageSize5by7"));
                                                break;

                                                default:
                                                break;
                                            }
                                    }

                                    _logger?.LogInfo(LogLevel.Info, "UsbScan: Got SupportedPagesizeList for ADF");
                                    PageSizeList.Sort((x, y) => { return (pageSizeOrder.IndexOf(x).CompareTo(pageSizeOrder.IndexOf(y))); });

                                    foreach (var y in PageSizeList)
                                    {
                                        if (y.Equals(GetString("PageSizeLetter")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.Letter, "PageSizeLetter");
                                        }
                                        else if (y.Equals(GetString("PageSizeA4")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.A4, "PageSizeA4");
                                        }
                                        else if (y.Equals(GetString("PageSizeLegal")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.Legal, "PageSizeLegal");
                                        }
                                        else if (y.Equals(GetString("PageSize4by6")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.FourBySix, "PageSize4by6");
                                        }
                                        else if (y.Equals(GetString("PageSize5by7")))
                                        {
                                            SettingsViewModel.DictDispalyPageSizeMac.Add(ScanPageSize.FiveBySeven, "PageSize5by7");
                                        }
                                    }
                                    _logger?.LogInfo(LogLevel.Info, "UsbScan:  SupportedPagesizeList Sorted");
                                }
                                _logger?.LogInfo(LogLevel.Info, "UsbScan: got SupportedPagesizeList for Flatbed ");
                            }

                            // After a reset to defaults with the feeder empty, the code switches
                            // to the flatbed instead of publishing feeder capabilities.
                            // resetTappedAndADFEmpty then stops GetADFLoadedState from asking for
                            // the feeder again.
                            if (resetSettings && fuType == ICScannerFunctionalUnitType.DocumentFeeder && !SettingsViewModel.IsADFLoaded)
                            {
                                // Awaiting here waits for the flatbed's own selection event, which
                                // publishes the flatbed capabilities through the else branch and
                                // ends the reset; this pass publishes nothing.
                                resetTappedAndADFEmpty = true;
                                await GetSelectedFunctionalUnit(_selectedScanner, InputPaperSource.Flatbed);
                            }
                            else
                            {
                                resetTappedAndADFEmpty = false;

                                // Publishing order: page sizes, then capabilities, then the
                                // resolution list is cleared.
                                SettingsViewModel.MacUsbPageSizeCollection = PageSizeList;
                                SettingsViewModel.ScannerCapabilities = scannerCaps;
                                // reset resolution to default here
                                SettingsViewModel.ResolutionCollection = null;
                                // IsSourceChanged asks once for the supported paper sizes of the
                                // new source to be recomputed, and is then cleared.
                                if (SettingsViewModel.IsSourceChanged)
                                {
                                    SettingsViewModel.SetPaperSizeSupportedMacUSB();
                                    SettingsViewModel.IsSourceChanged = false;
                                }

                                //we have just reset to defaults
                                if (resetSettings)
                                {
                                    // Ends the reset that ResetSettings started.
                                    resetSettings = false;
                                    SettingsViewModel.IsDefaultSettingsChanged = false;
                                }
                            }
                        }
                        else
                        {
                            _logger?.LogError("UsbScan: _selectedScanner was null in DidSelectFunctionUnitEvent.");
                        }
                    }
                    else
                    {
                        _logger?.LogError("UsbScan: SelectedFunctionalUnit is null in DidSelectFunctionUnitEvent.");
                    }
                }
                catch (Exception exe)
                {
                    _logger?.LogException("UsbScan: scannerDelegate.DidSelectFunctionUnitEvent", exe);
                }
                // This runs after success, every failure and the early return, so
                // GetSelectedFunctionalUnit stops waiting. It is also how that method tells a new
                // unit has arrived.
                _waitingForNewFu = false;
                _logger?.LogExit("UsbScan: scannerDelegate.DidSelectFunctionUnitEvent");
            };
            // Only logs; InitializeScanner polls HasOpenSession rather than waiting on this event.
            scannerDelegate.SessionOpenEvent += (Delegate, arg) =>
            {
                if (_selectedScanner != null)
                {
                    _logger?.LogInfo(LogLevel.Info, "UsbScan: Session opened for " + _selectedScanner?.Name);
                    Console.WriteLine("UsbScan: Session opened for " + _selectedScanner?.Name);
                }
            };
            scannerDelegate.DidScanEvent += async (Delegate, arg) =>
            {
                _logger.LogEnter("Enter USB Scan DidScanEvent");
                try
                {
                    // Becomes true only when the feeder still reports paper after the page
                    // arrived.
                    bool morePageAvailable = false;
                    // Each page arrives as a file in _destinationUrl. ScanCount counts pages for
                    // the preview and the full scan alike, and it is reset to 0 when each scan
                    // starts.
                    var image = new NSImage(arg.Url);
                    _scannedUrls.Add(arg.Url);

                    ++ScanCount;
                    // Width and height come from NSImage.Size truncated to int, and the dpi from
                    // ScanResolution, not from the file.
                    var item = new Chimera.Scan.DataModel.CapturedImage(arg.Url.Path, (int)image.Size.Width, (int)image.Size.Height,
                        ScanResolution);
                    // A preview page replaces PreviewScan and never reaches the image manager.
                    if (_inPreview)
                    {
                        PreviewScan = item;
                    }
                    else
                    {
                        _imageObjectManager.ScanResolution = ScanResolution;
                        // backPage tells the image manager which ID-card side the page belongs to.
                        await _imageObjectManager.Add(item, moveToNext: true, backPage: IsBackPage);
                        _logger?.LogInfo(LogLevel.Info, "UsbScan:ScanCount: " + ScanCount + "IsFlatBed :" + IsFlatBed);
                        await Task.Delay(10);

                        //Check to if there are more documents in the ADF for more pages
                        var fu = await GetSelectedFunctionalUnit(_selectedScanner, SettingsViewModel.Settings.PaperSource);
                        if (fu != null)
                        {
                            var adfFu = fu as ICScannerFunctionalUnitDocumentFeeder;
                            if (adfFu != null && adfFu.DocumentLoaded == true)
                            {
                                morePageAvailable = true;
                                _logger?.LogInfo(LogLevel.Info, "UsbScan:adfFu.DocumentLoaded: " + adfFu.DocumentLoaded);
                            }
                        }

                        CanEditScan = true;
                        // For example, after page 2 of a feeder scan with paper still loaded, the
                        // text becomes the ScanPageScanning format filled with 3. Flatbed scans
                        // and an empty feeder leave the text unchanged.
                        if (((ScanCount > 0) && (!IsFlatBed)) && morePageAvailable)
                            ScanPageString = string.Format(GetString("ScanPageScanning"), ScanCount + 1);
                        _logger?.LogInfo(LogLevel.Info, "UsbScan:morePageAvailable: " + morePageAvailable + "ScanPageString : " + ScanPageString);

                        CurrentItem = item;
                    }
                }
                catch (Exception exe)
                {
                    _logger?.LogException("scannerDelegate.DidScanEvent", exe);
                }
            };
            // Handles the end of any requested scan: reports it for tracking, turns an error-free
            // empty scan into the no-pages status, moves on through ProcessScanComplete when there
            // was no error, and finally clears Scanning so the waiting start method returns.
            scannerDelegate.ScanCompleteEvent += async (Delegate, arg) =>
            {
                Pdsmq.Api.ScanAcquireTaskHandle scanAcquireTask = default(Pdsmq.Api.ScanAcquireTaskHandle);
                    try
                    {
                        //Extra delay for aquiring scan count
                        if(SettingsViewModel.UserSourceSelection  == 0)
                            await Task.Delay(100);
                        // Tracking is optional; without the singleton the task handle stays at its
                        // default value.
                        if (AppTracking.Abstractions.TrackerSingleton.Instance != null)
                        {
                            scanAcquireTask = await AppTracking.Abstractions.TrackerSingleton.Instance.PdsmqApi.ScanAcquireInitiatedAsync();
                        }
                        // Becomes error_<Status>, for example error_ScanLostConnection, when an
                        // error was flagged; success when pages arrived; unknown otherwise.
                        string taskResult = AppTracking.Abstractions.GenericTaskResult.unknown.ToString();
                        if (ScanErrorEncountered)
                        {
                            taskResult = string.Format("{0}_{1}", AppTracking.Abstractions.GenericTaskResult.error.ToString(), Status.ToString());
                        }
                        else if (ScanCount > 0)
                        {
                            taskResult = AppTracking.Abstractions.GenericTaskResult.success.ToString();
                        }
                        // Called before the wait below, so the stopwatch stops at scan end rather
                        // than after the image manager catches up.
                        TrackScanJobCompletion(scanAcquireTask, SettingsViewModel.Settings, taskResult);

                        // A scan with no error and no pages is reported as "no pages". Otherwise
                        // it would finish silently.
                        if ((taskResult == AppTracking.Abstractions.GenericTaskResult.unknown.ToString()) && (ScanCount == 0))
                        {
                            ScannerStatusChanged(this, new ScanStatusEventArgs(ScanStatus.ScanCompleteNoPages));
                        }
                        if (!ScanErrorEncountered)
                        {
                            // Waits until the image manager has taken in the last page, and only
                            // then moves on to the next page. This loop has no time-out.
                            while (_imageObjectManager.NewImageAvailable == false)
                            {
                                await Task.Delay(100);
                            }
                            // More than 0 pages moves on; zero pages only re-enables navigation
                            // and leaves the no-pages status showing.
                            await ProcessScanComplete(ScanCount > 0);
                        }
                        // Clearing Scanning ends the polling loop in StartScan, which then returns
                        // true.
                        Scanning = false;
                    }
                    catch (Exception exe)
                    {
                        _logger?.LogException("scannerDelegate.ScanCompleteEvent", exe);
                        // Scanning is cleared here too, so an exception cannot leave a start
                        // method polling.
                        Scanning = false;
                    }
            };
            scannerDelegate.OverviewScanCompleteEvent += (Delegate, arg) =>
            {
                try
                {
                    // The preview loop in StartPreviewScan polls Scanning, so clearing it first
                    // releases that loop even if saving the image below throws.
                    Scanning = false;

                    // Read from the scanner now, so the overview image is that of whichever unit
                    // is selected when the event fires.
                    var fu = _selectedScanner.SelectedFunctionalUnit;
                    if (fu.OverviewImage != null)
                    {
                        // The file is named .png, but the encoder is created with the JPEG type.
                        var pngUrl = Path.Combine(_destinationUrl.Path, "UsbPreview.png");

                        // The destination holds a single image; Close writes it, replacing any
                        // earlier preview file with the same name.
                        CGImageDestination myImageDest = CGImageDestination.Create(new NSUrl(pngUrl, false), UTType.JPEG, 1);

                        myImageDest.AddImage(fu.OverviewImage, (CGImageDestinationOptions)null);

                        myImageDest.Close();

                        ++ScanCount;
                        // The preview uses the unit's actual resolution, not the 150 dpi that was
                        // requested.
                        PreviewScan = new Chimera.Scan.DataModel.CapturedImage(pngUrl, (int)fu.OverviewImage.Width, (int)fu.OverviewImage.Height, (int)fu.Resolution);
                    }
                }
                catch (Exception exe)
                {
                    _logger?.LogException("ScanUSB : Exception in OverviewScanCompleteEvent ", exe);
                }
            };
            // Progress events are ignored.
            scannerDelegate.ScanStatusEvent += (Delegate, arg) =>
            {
            };

            // Error texts come straight from the event arguments, not from resources, and Status
            // is left unchanged. ScanErrorEncountered then keeps ScanCompleteEvent from moving on
            // and marks the tracking result as an error.
            scannerDelegate.ScanErrorEvent += (Delegate, arg) =>
            {
                try
                {
                    _logger?.LogError(arg?.Description, false, null, arg?.Method);
                    ScanStatusTitleString = arg?.Title;
                    ScanStatusBodyString = arg?.Description;
                    ScanStatusLinkString = arg?.Link;

                    ScanErrorEncountered = true;
                }
                catch (Exception exe)
                {
                    _logger?.LogException("ScanUSB : Exception in ScanErrorEvent ", exe);
                }
            };
            return scannerDelegate;
        }

        /// <summary>
        /// A call with only an id binds to this overload, not to the one with an optional
        /// bReturnID, because C# prefers the candidate with no omitted optional parameters; both
        /// return the id itself when no text is found.
        /// </summary>
        string GetString(string id)
        {
            string retVal = _resourceInstance.GetString(id);
            if (!string.IsNullOrEmpty(retVal))
            {
                return retVal;
            }

            return id;
        }

        /// <summary>
        /// Reads an attribute from the enum member's declared field; for example, Display on
        /// ScanResolutions.Dpi150 gives "150dpiStr".
        /// </summary>
        T GetAttribute<T>(Enum enumValue) where T : Attribute
        {
            return enumValue.GetType().GetTypeInfo().GetDeclaredField(enumValue.ToString()).GetCustomAttribute<T>();
        }

        /// <summary>
        /// Configures a unit for one scan by its own type, not by settings.PaperSource: the feeder
        /// document type or flatbed scan area from the page size, the full area for transparency
        /// units, then duplex, resolution and color. Returns false only for other unit types, which
        /// are left untouched.
        /// </summary>
        bool InitializeFunctionalUnit(ICScannerFunctionalUnit fu, ScanSettings settings)
        {
            bool retVal = true;

            if (fu.Type == ICScannerFunctionalUnitType.DocumentFeeder)
            {
                // Page sizes with no matching feeder type, All included, fall back to Default.
                ICScannerFunctionalUnitDocumentFeeder eddadfFu = (ICScannerFunctionalUnitDocumentFeeder)fu;

                // use ScanPageSize
                if (settings.PageSize == ScanPageSize.Letter)
                {
                    eddadfFu.DocumentType = ICScannerDocumentType.USLetter;
                }
                else if (settings.PageSize == ScanPageSize.A4)
                {
                    eddadfFu.DocumentType = ICScannerDocumentType.A4;
                }
                else if (settings.PageSize == ScanPageSize.Legal)
                {
                    eddadfFu.DocumentType = ICScannerDocumentType.USLegal;
                }
                else if (settings.PageSize == ScanPageSize.FourBySix)
                {
                    eddadfFu.DocumentType = ICScannerDocumentType.FourR;
                }
                else if (settings.PageSize == ScanPageSize.FiveBySeven)
                {
                    eddadfFu.DocumentType = ICScannerDocumentType.FiveR;
                }
                else
                {
                    eddadfFu.DocumentType = ICScannerDocumentType.Default;
                }

            }
            else if (fu.Type == ICScannerFunctionalUnitType.Flatbed)
            {
                ICScannerFunctionalUnitFlatbed eddFlatbedFu = (ICScannerFunctionalUnitFlatbed)fu;
                // The scan area below is given in inches. For example, A4 is 8.27 × 11.69.
                eddFlatbedFu.MeasurementUnit = ICScannerMeasurementUnit.Inches;

                if (eddFlatbedFu.Type == ICScannerFunctionalUnitType.Flatbed)
                {
                    // use ScanPageSize
                    if (settings.PageSize == ScanPageSize.Letter)
                    {
                        eddFlatbedFu.ScanArea = new CGRect(0, 0, 8.5, 11);
                    }
                    else if (settings.PageSize == ScanPageSize.A4)
                    {
                        eddFlatbedFu.ScanArea = new CGRect(0, 0, 8.27, 11.69);
                    }
                    else if (settings.PageSize == ScanPageSize.Legal)
                    {
                        eddFlatbedFu.ScanArea = new CGRect(0, 0, 8.5, 14);
                    }
                    else if (settings.PageSize == ScanPageSize.FourBySix)
                    {
                        eddFlatbedFu.ScanArea = new CGRect(0, 0, 4, 6);
                    }
                    else if (settings.PageSize == ScanPageSize.FiveBySeven)
                    {
                        eddFlatbedFu.ScanArea = new CGRect(0, 0, 5, 7);
                    }
                    else
                    {
                        // "All" and any unlisted size scan the whole physical glass.
                        eddFlatbedFu.ScanArea = new CGRect(0, 0, eddFlatbedFu.PhysicalSize.Width, eddFlatbedFu.PhysicalSize.Height);
                    }
                }
            }
            // Added for supportig CIS scanner(OfficeJet250 macosx scanning)
            else if (fu.Type == ICScannerFunctionalUnitType.PositiveTransparency)
            {
                CGSize size = CGSize.Empty;
                size = fu.PhysicalSize;
                // An empty physical size leaves ScanArea as it was.
                if (size != CGSize.Empty)
                {
                    fu.ScanArea = new CGRect(0, 0, size.Width, size.Height);
                }
            }
            // Added for supportig CIS scanner(OfficeJet250 macosx scanning)
            else if (fu.Type == ICScannerFunctionalUnitType.NegativeTransparency)
            {
                CGSize size = CGSize.Empty;
                size = fu.PhysicalSize;
                if (size != CGSize.Empty)
                {
                    fu.ScanArea = new CGRect(0, 0, size.Width, size.Height);
                }
            }
            else
            {
                retVal = false;
            }
            if (retVal)
            {
                // UserAdfOptionSelection 1 means duplex; StartScan writes it from bDuplex before
                // this call. Units without duplex support keep their current mode.
                if (fu is ICScannerFunctionalUnitDocumentFeeder adf && adf.SupportsDuplexScanning)
                {
                    // set it true on os x side if duplex enabled is ON
                    // set flase if duplex disabled is ON
                    adf.DuplexScanningEnabled = (SettingsViewModel.UserAdfOptionSelection == 1 ? true : false);
                }

                // set the resolution to closest above the user selected resolution
                var res = fu.SupportedResolutions.IndexGreaterThanOrEqual((nuint)settings.Resolution);
                // For example, with 75, 150 and 300 supported, a request for 200 selects 300,
                // while a preview's 150 stays 150. The same value goes to the overview resolution.
                fu.OverviewResolution = res;
                fu.Resolution = res;
                // Note we dont use ScanColorMode.Lineart or ScanColorMode.InvertedLineart case because these properties - 
                // fu.BitDepth = ICScannerBitDepth.k8Bits; fu.PixelDataType = ICScannerPixelDataType.Gray;
                // - represents that scanner scans only in GreyScale, hence can be used instead of these properties.   

                if (settings.ScanColorMode != ColorMode.Color)
                {
                    // Both modes use 8 bits per sample; only the pixel type differs, gray or RGB.
                    fu.BitDepth = ICScannerBitDepth.Bits8;
                    fu.PixelDataType = ICScannerPixelDataType.Gray;
                }
                else // for ColorMode.Color - our default setting case
                {
                    fu.BitDepth = ICScannerBitDepth.Bits8;
                    fu.PixelDataType = ICScannerPixelDataType.RGB;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the unit for the wanted source, switching units when needed. The start methods,
        /// DidScanEvent, the reset flow and the settings handler all call it, and they share the
        /// single _waitingForNewFu flag.
        /// </summary>
        async Task<ICScannerFunctionalUnit> GetSelectedFunctionalUnit(ICScannerDevice scanner, InputPaperSource source)
        {
            // With no scanner discovered yet, callers receive null and report a hardware error or
            // skip the work.
            if (scanner == null)
                return null;

            // With no unit selected yet, nothing is requested and null is returned.
            var fu = scanner.SelectedFunctionalUnit;

            // request a new FU if needed
            if (fu != null)
            {
                // A new unit is requested only when the current one differs from the wanted
                // source. Otherwise the current unit is returned at once, with no wait.
                if (source == InputPaperSource.Flatbed && fu.Type != ICScannerFunctionalUnitType.Flatbed)
                {
                    _waitingForNewFu = true;
                    scanner.RequestSelectFunctionalUnit(ICScannerFunctionalUnitType.Flatbed);
                }
                else if (source == InputPaperSource.ADF && fu.Type != ICScannerFunctionalUnitType.DocumentFeeder)
                {
                    _waitingForNewFu = true;
                    scanner.RequestSelectFunctionalUnit(ICScannerFunctionalUnitType.DocumentFeeder);
                }

                // wait for the delegate to return a new FU
                if (_waitingForNewFu)
                {
                    int timeoutCounter = 0; 
                    // Up to 20 tries of 2 s each, so a switch may take about 40 s before giving
                    // up.
                    while (_waitingForNewFu && ++timeoutCounter <= _timeout)
                    {
                        await Task.Delay(2000);
                    }
                    // A time-out yields null rather than the old unit, so callers treat it as
                    // "scanner didn't initialize". The flag is reset so the next request starts
                    // clean.
                    fu = _waitingForNewFu ? null : scanner.SelectedFunctionalUnit;
                    if(_waitingForNewFu)
                    {
                        _logger?.LogError("UsbScan: Timed-out waiting for a new FunctionalUnit.");
                        _waitingForNewFu = false;
                    }
                }
            }

            return fu;
        }
        /// <summary>
        /// Sends two tracking reports for a finished scan: an acquire-completed event with the
        /// mapped settings and page count, and a scan summary with user and duplex details. The
        /// values are read from SettingsViewModel.Settings. Nothing happens without the tracker
        /// singleton, and exceptions are only logged.
        /// </summary>
        void TrackScanJobCompletion(Pdsmq.Api.ScanAcquireTaskHandle scanAcquireTask, ScanSettings settings, string scantaskResult)
        {
            if (AppTracking.Abstractions.TrackerSingleton.Instance != null)
            {
                try
                {
                    // Every field starts as unknown and keeps that value unless a switch below
                    // maps it.
                    var source = Pdsmq.Api.ScanShortcutType.unknown;
                    var ScanItemType = Pdsmq.Api.ScanItemType.unknown;
                    var resolution = Pdsmq.Api.ScanResolutionType.unknown;
                    var color = Pdsmq.Api.ScanColorModeType.unknown;
                    var size = Pdsmq.Api.ScanPageSizeType.unknown;
                    var paperSource = Pdsmq.Api.ScanSourceType.unknown;
                    var itemMimeType = Pdsmq.Api.ScanMimeType.unknown;

                    // Resolutions other than 75, 200 and 300 are reported as unknown.
                    switch (SettingsViewModel.Settings.Resolution)
                    {
                        case 75: resolution = Pdsmq.Api.ScanResolutionType._75; break;
                        case 200: resolution = Pdsmq.Api.ScanResolutionType._200; break;
                        case 300: resolution = Pdsmq.Api.ScanResolutionType._300; break;
                        default: break;
                    }
                    switch (SettingsViewModel.Settings.ScanColorMode)
                    {
                        case ColorMode.Color: color = Pdsmq.Api.ScanColorModeType.color; break;
                        case ColorMode.Greyscale: color = Pdsmq.Api.ScanColorModeType.grayscale; break;
                        default:
                            break;
                    }
                    switch (SettingsViewModel.Settings.PageSize)
                    {
                        case ScanPageSize.All: size = Pdsmq.Api.ScanPageSizeType.all; break;
                        case ScanPageSize.A4: size = Pdsmq.Api.ScanPageSizeType.iso_a4_210x297mm_8_27x11_7in; break;
                        case ScanPageSize.Letter: size = Pdsmq.Api.ScanPageSizeType.na_letter_8_5x11in; break;
                        case ScanPageSize.Legal: size = Pdsmq.Api.ScanPageSizeType.na_legal_8_5x14in; break;
                        case ScanPageSize.FourBySix: size = Pdsmq.Api.ScanPageSizeType.na_index_4x6_4x6in; break;
                        case ScanPageSize.FiveBySeven: size = Pdsmq.Api.ScanPageSizeType.na_5x7_5x7in; break;
                        default: break;
                    }
                    switch (SettingsViewModel.Settings.PaperSource)
                    {
                        // The feeder is always reported as simplex, whatever the duplex setting.
                        case InputPaperSource.ADF: paperSource = Pdsmq.Api.ScanSourceType.adf_simplex; break;
                        case InputPaperSource.Flatbed: paperSource = Pdsmq.Api.ScanSourceType.platen; break;
                        default: break;
                    }

                    switch (SettingsViewModel.Settings.Content)
                    {
                        // Only Auto and Photo content map; any other content leaves the item type,
                        // mime type and shortcut as unknown.
                        case PageContent.Auto:
                            ScanItemType = Pdsmq.Api.ScanItemType.auto;
                            itemMimeType = Pdsmq.Api.ScanMimeType.pdf;
                            source = Pdsmq.Api.ScanShortcutType.automatic;
                            break;
                        case PageContent.Photo:
                            ScanItemType = Pdsmq.Api.ScanItemType.photo;
                            itemMimeType = Pdsmq.Api.ScanMimeType.pdf;
                            source = Pdsmq.Api.ScanShortcutType.photo;
                            break;
                        default: break;
                    }

                    var scanCount = ScanCount;

                    // The returned task is not awaited, so the summary report below goes out
                    // without waiting for this one.
                    AppTracking.Abstractions.TrackerSingleton.Instance?.PdsmqApi.ScanAcquireCompletedAsync(scanAcquireTask,
                        scantaskResult, source, Pdsmq.Api.ScanShortcutVarianceType.none, ScanItemType,
                        resolution, color, size, paperSource, itemMimeType, new Dictionary<string, bool>(), scanCount);

                    string scantimeString = null;
                    // The stopwatch is started only by StartScan. A preview leaves it unset or
                    // still running from an earlier scan.
                    if (_stopwatch != null)
                    {
                        _stopwatch.Stop();
                        scantimeString = _stopwatch.ElapsedMilliseconds.ToString();
                    }
                    var attributes = new Dictionary<string, string>();
                    // user_program_level falls back to "unknown" when UserType is null, and
                    // scan_time does likewise when no stopwatch ran.
                    attributes.Add("user_program_level", (UserType != null)? UserType: "unknown");
                    attributes.Add("scan_preset", GetScanType());
                    attributes.Add("scan_flow_type", SettingsViewModel?.Settings.Content.ToString());
                    attributes.Add("is_advance_user", SettingsViewModel?.Settings.IsHpSmartAdvanceUser.ToString());
                    attributes.Add("scan_time", !string.IsNullOrEmpty(scantimeString) ? scantimeString : "unknown");
                    attributes.Add("duplex_supported", SettingsViewModel?.IsDuplexSupported.ToString());
                    attributes.Add("duplex_enabled", SettingsViewModel?.IsDuplexChecked.ToString());
                    if (SettingsViewModel?.Settings.Content == PageContent.MultiPage)
                    {
                        attributes.Add("multiscan_num_captured", MultiItemCount.ToString());
                    }
                    AppTracking.Abstractions.TrackerSingleton.Instance.PdsmqApi.ReportGeneratedAsync(
                        "cscr", "gotham", "scan_summary", "1.0", attributes);
                }
                catch (Exception exe)
                {
                    _logger?.LogException("PDS track scan job exception:", exe);
                }
            }
        }

        /// <summary>
        /// adv_scan for advance users, otherwise base_scan, including when no settings view model
        /// is set.
        /// </summary>
        private string GetScanType()
        {
            return (SettingsViewModel != null && SettingsViewModel.Settings.IsHpSmartAdvanceUser) ? "adv_scan" : "base_scan";
        }

        /// <summary>
        /// Mac Fu type 2 issue, Scanner will not return DocumentFeeder as Selected Fu after RESET-TO-DEFAULTS, even if its Loaded.
        /// This will avoid ADF empty issue while ADF is Loaded.
        /// taken refernce from GetSelectedFunctionalUnit
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetADFLoadedState()
        {
            // Switches to the feeder if needed, waiting up to about 40 s; the result is false when
            // no scanner is selected or the switch times out.
            var fu = await GetSelectedFunctionalUnit(_selectedScanner, InputPaperSource.ADF);
            if (fu != null)
            {
                var adfFu = fu as ICScannerFunctionalUnitDocumentFeeder;
                if (adfFu != null && adfFu.DocumentLoaded == true)
                {
                    return true;
                }
                // Else condition is to avoid second ADF load pop-up during reset to defaults
                else if (!resetTappedAndADFEmpty)
                {
                    // With an empty feeder, the user's own source is requested back unless a reset
                    // has already switched to the flatbed. The method returns false in both cases.
                    await GetSelectedFunctionalUnit(_selectedScanner, SettingsViewModel.Settings.PaperSource);
                }
            }
            return false;
        }

        /// <summary>
        /// called when tap cancel for logging in dialog
        /// </summary>
        public void CancelAction()
        {
            _logger.LogEnter("Enter CancelAction");
            try
            {
                // Cancel also resets the retry count; confirm keeps it.
                AuthenticationViewModel.Retrying = false;
                PasswordRetryCount = 0;
                IsSecuredScan = false;
                RaisePropertyChanged(() => IsSecuredScan);
                AuthenticationViewModel.ClearUiPage();
                AuthenticationViewModel.ResetCredentials();
            }
            catch (Exception exception)
            {
                _logger.LogException("Exception in CancelAction", exception);
            }
        }


        /// <summary>
        /// called when tap confirm for logging in dialog
        /// </summary>
        public async void ConfirmAction()
        {
            // Clears the secured-scan prompt as CancelAction does, but does not reset the view
            // model's credentials, which are read below after ClearUiPage.
            _logger.LogEnter("Enter ConfirmAction");
            try
            {
                AuthenticationViewModel.Retrying = false;
                IsSecuredScan = false;
                RaisePropertyChanged(() => IsSecuredScan);
                AuthenticationViewModel.ClearUiPage();
                // Login details are stored only when both user name and password are given. They
                // are saved as two separate device-access credentials.
                if (!string.IsNullOrEmpty(AuthenticationViewModel.User) && !string.IsNullOrEmpty(AuthenticationViewModel.Password))
                {
                    // A new manager is created for each confirm; both entries use the DeviceAccess
                    // type with the fixed names username and password.
                    Credentials.CredentialManager credentialManager = new Credentials.CredentialManager(_logger);
                    Credentials.UserCredential usernameCredential = new Credentials.UserCredential(Credentials.CredentialType.DeviceAccess, "username", AuthenticationViewModel.User);
                    Credentials.UserCredential passwordCredential = new Credentials.UserCredential(Credentials.CredentialType.DeviceAccess, "password", AuthenticationViewModel.Password);
                    if (usernameCredential != null && passwordCredential != null)
                    {
                        credentialManager.StoreCredential(usernameCredential);
                        credentialManager.StoreCredential(passwordCredential);
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogException("Exception in ConfirmAction", exception);
            }
        }

        /// <summary>
        /// The setter always raises the change; CancelAction and ConfirmAction raise it a second
        /// time.
        /// </summary>
        public bool IsSecuredScan
        {
            get
            {
                return _esclSecuredScan;
            }
            set
            {
                _esclSecuredScan = value;
                OnPropertyChanged("IsSecuredScan");
            }
        }

        private int _retryCount = 0;
        /// <summary>
        /// Reset to 0 only by CancelAction.
        /// </summary>
        public int PasswordRetryCount
        {
            get
            {
                return _retryCount;
            }
            set
            {
                _retryCount = value;
                OnPropertyChanged("PasswordRetryCount");
            }
        }
        bool _canEditScan;
        /// <summary>
        /// Recomputed when Scanning changes and in CancelScan, and set true for each full-scan page
        /// in DidScanEvent.
        /// </summary>
        public bool CanEditScan
        {
            get
            {
                return _canEditScan;
            }
            set
            {
                SetProperty(ref _canEditScan, value);
            }
        }
    }
}
