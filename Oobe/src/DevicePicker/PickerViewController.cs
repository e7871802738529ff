/*
 * Runs a macOS printer-picker screen. On first appearance it builds or reuses a DevicePickerVm,
 * subscribes to that view model's property and collection-change events, and mirrors its device
 * lists into a three-section collection view through a CollectionViewHelper. Discovery progress,
 * search progress and errors arrive as property-change notifications. Each one is marshalled to
 * the main thread and turned into key-value-observed flags such as Discovering, Searching and
 * ShowSearchMessage. The search field filters the listed devices by address, model or host name,
 * and asks the view model to look up the typed text only when nothing local matches. Selecting a
 * device stops discovery, clears the list and then either navigates to the setup extension or
 * raises DeviceSelected. ViewDidAppear adds the event subscriptions and ViewDidDisappear removes
 * them, so changes to one must be mirrored in the other.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using BelleLix;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SetupUtils.Abstractions;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using DryIoc;
using Gotham_CustomControls;
using IXVEVO.ExtensionViewModels.CommonUi;
using Gotham_Mac;

namespace DevicePicker
{
    /// <summary>
    /// Registered under the Objective-C name "PickerViewController" so a nib or storyboard can
    /// create it. All three constructors run Initialize, which reads state it needs from
    /// _deviceManager.
    /// </summary>
    [Register("PickerViewController")]
    public class PickerViewController : BaseViewController
    {
        /// <summary>
        /// Exported for key-value observing. The setter wraps every assignment in
        /// WillChangeValue/DidChangeValue, so observers are notified even when the value does not
        /// change. ShowSearchError and ShowSearchMessage skip notification when the value is
        /// unchanged.
        /// </summary>
        [Export("Discovering")]
        public bool Discovering
        {
            get
            {
                return _discovering;
            }
            set
            {
                WillChangeValue("Discovering");
                _discovering = value;
                DidChangeValue("Discovering");
            }
        }

        /// <summary>
        /// Initialize sets this to LandingPagePicker.
        /// </summary>
        private PickerDisplayStyle DisplayStyle;

        /// <summary>
        /// Mirrors the view model's ShowSearchingProgress while a typed address or host is being
        /// looked up. It is cleared when an error is shown or a device is selected.
        /// </summary>
        [Export("Searching")]
        public bool Searching
        {
            get
            {
                return _searching;
            }
            set
            {
                WillChangeValue("Searching");
                _searching = value;
                DidChangeValue("Searching");
            }
        }

        /// <summary>
        /// Written by UpdateNoPrinterMessage. CompletedDiscovery reads it straight afterwards to
        /// decide whether the list should be repopulated.
        /// </summary>
        [Export("ShowNoResultsMessage")]
        public bool ShowNoResultsMessage
        {
            get
            {
                return _showNoResultsMessage;
            }
            set
            {
                WillChangeValue("ShowNoResultsMessage");
                _showNoResultsMessage = value;
                DidChangeValue("ShowNoResultsMessage");
            }
        }

        [Export("ShowSearchError")]
        public bool ShowSearchError
        {
            get
            {
                return _showSearchError;
            }
            set
            {
                // The guard means observers only hear real changes. Repeated writes of the same
                // value from the view-model handlers cause no redundant notifications.
                if (value != _showSearchError)
                {
                    WillChangeValue("ShowSearchError");
                    _showSearchError = value;
                    DidChangeValue("ShowSearchError");
                }
            }
        }

        [Export("ShowSearchMessage")]
        public bool ShowSearchMessage
        {
            get
            {
                return _showSearchMessage;
            }
            set
            {
                // Besides notifying observers, a change here resizes the label constraint, so the
                // status row collapses completely while no message is shown.
                if (value != _showSearchMessage)
                {
                    WillChangeValue("ShowSearchMessage");
                    _showSearchMessage = value;
                    DidChangeValue("ShowSearchMessage");
                    // Example: showing a "results for" line sets the constant to 21 points; hiding
                    // it sets it to 0, which collapses the row. The search field's Changed handler
                    // also treats this flag as meaning that a result or error line is currently on
                    // screen.
                    if (value)
                        SearchInfoLabelConstraints.Constant = 21;
                    else
                        SearchInfoLabelConstraints.Constant = 0;
                }
            }
        }

        /// <summary>
        /// OnNavigatedTo reads this to choose the ContinueFrom origin for the setup extension, so
        /// it has to be set before OnNavigatedTo is called.
        /// </summary>
        public PageId LastPageID { get; set; }

        public delegate void DeviceSelectedDelegate(DeviceModel device);
        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscribers does not throw a
        /// NullReferenceException.
        /// </summary>
        public event DeviceSelectedDelegate DeviceSelected = (DeviceModel c) => { return; };

        private bool _hasPrintersInCarousel;
        /// <summary>
        /// Guards the one-time view setup in ViewDidAppear.
        /// </summary>
        private bool _appeared;
        /// <summary>
        /// Starts true, but the first appearance takes the _appeared branch instead. The
        /// re-subscribe branch in ViewDidAppear therefore only runs after a ViewDidDisappear.
        /// </summary>
        private bool _disappeared = true;
        /// <summary>
        /// Captured when the view disappears. On the next appearance, a true value causes
        /// CompletedDiscovery to run once so the list reflects whatever finished while the view was
        /// hidden.
        /// </summary>
        private bool _wasDiscoveringWhenDisappeared;
        /// <summary>
        /// One-shot flag meaning a single lookup result is being shown. While it is true,
        /// PopulateDevices skips the main device list. SetSearchResultString consumes it: it resets
        /// the flag and shows the "results for" header.
        /// </summary>
        private bool _manualDeviceAdded;
        private bool _discovering;
        private bool _searching;
        private bool _showSearchError;
        private bool _showSearchMessage;
        private bool _showNoResultsMessage;
        /// <summary>
        /// Makes Enter handling alternate. After a lookup starts, the next OnSearchFieldEnterClick
        /// call only clears this flag and does nothing else.
        /// </summary>
        private bool _searchingStartedClicked;
        /// <summary>
        /// Mirrors ShowSearchingProgress. While it is true, CurrentState changes are ignored and
        /// InitiatingDiscovery leaves Discovering false, so the big discovery spinner does not
        /// replace the search progress.
        /// </summary>
        private bool _searchingInProgress;
        private bool _completePosting;
        private bool _commandHandling;

        private List<Section> _sections = new List<Section>();
        /// <summary>
        /// Keeps one PickerDeviceModel per PickerDeviceVm, so the same cell model is reused across
        /// repopulations and Device_PropertyChanged is attached once per cached entry. Discovery
        /// start and device selection clear it.
        /// </summary>
        private readonly Dictionary<PickerDeviceVm, PickerDeviceModel> _deviceVmMap = new Dictionary<PickerDeviceVm, PickerDeviceModel>();
        /// <summary>
        /// The collection-changed handlers read and fill the map from whatever thread raises them,
        /// while the main thread clears it.
        /// </summary>
        private readonly object _deviceVmMapLock = new object();

        /// <summary>
        /// Indexes into _sections, whose order is Beaconing, Discovered, Connected. ACTIVE_SECTION
        /// and INACTIVE_SECTION are both 1, so offline devices are listed in the same "Discovered"
        /// section as online ones.
        /// </summary>
        private const int BEACONING_SECTION = 0;
        private const int ACTIVE_SECTION = 1;
        private const int INACTIVE_SECTION = 1;
        private const int CONNECTED_SECTION = 2;

        /// <summary>
        /// Created during the first ViewDidAppear. Every method that touches the collection view
        /// needs that to have happened first.
        /// </summary>
        private CollectionViewHelper<Section, PickerDeviceModel, PickerCollectionViewItemViewModel> _cvHelper;

        private HyperLinkText _refreshHyperLink = new HyperLinkText();
        private HyperLinkText _addPrinterHyperLink = new HyperLinkText();

        /// <summary>
        /// Defaults to Active, the first enum member. OnSegment_Changed switches it, and
        /// PopulateDevices and GroupDevices_CollectionChanged read it.
        /// </summary>
        Filter _filter;

        /// <summary>
        /// Rebuilt from scratch by every PopulateDevices call. OnSearchFieldEnterClick uses
        /// _allSearchItems being empty as the sign that nothing local matched the typed text.
        /// </summary>
        private List<string> _ipAddresses = new List<string>();
        private List<string> _modelNames = new List<string>();
        private List<string> _hostNames = new List<string>();
        private List<string> _allSearchItems = new List<string>();

        /// <summary>
        /// Handed to the supplies controller in PrepareForSegue.
        /// </summary>
        DeviceVm _selectedInactiveDevice;

        public enum Filter
        {
            Active,
            Inactive
        }

        public enum PickerDisplayStyle
        {
            RegularPicker,
            LandingPagePicker
        }

        /// <summary>
        /// Static, so every instance shares one resource instance. Initialize fetches it once, the
        /// first time a controller is built.
        /// </summary>
        private static IResourceInstance _resourceInstance;

        public PickerViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PickerViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public PickerViewController() : base("PickerView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Requires _deviceManager to be set before the constructor body runs; otherwise
        /// construction throws ArgumentNullException. _hasPrintersInCarousel is a snapshot taken at
        /// construction and does not track later changes to AppUserDevices.
        /// </summary>
        private void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.DevicePicker);
            }
            Name = _resourceInstance.GetString("JustPrinters.Text");
            ToolbarItems = new List<ToolbarItem> { ToolbarItem.Home, ToolbarItem.Title };
            if (_deviceManager == null)
            {
                throw new ArgumentNullException("_deviceManager", "PickerViewController.Initialize()");
            }
            _shellTitleBar = new MacShellTitleBar();
            _hasPrintersInCarousel = _deviceManager.AppUserDevices.Count > 0;
            DisplayStyle = PickerDisplayStyle.LandingPagePicker;
        }

        private DevicePickerVm _pickerVm;
        private MacShellTitleBar _shellTitleBar;
        private IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeExtCommandEventArgs _oobeExtArgs;
        private AddPrinterViewController _addPrinterController;

        /// <summary>
        /// Turns the progress state on before the view becomes visible. ViewDidAppear then decides
        /// whether discovery really runs.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            Discovering = true;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                // Everything inside this block runs only once per controller, because the view
                // model, the helper and the sections live as long as the controller does.
                _appeared = true;

                // Sizes the view to its superview, so it needs the view to be attached by the time
                // it appears.
                View.Frame = View.Superview.Frame;
                View.WantsLayer = true;
                View.Layer.BackgroundColor = NSColor.White.CGColor;
                var logger = TheContainer.Resolve<ILogHelper>();
                var si = new SystemInfo();

                // OnNavigatedTo may already have supplied a view model. A new one is built only
                // when none was handed in.
                if (_pickerVm == null)
                {
                    _pickerVm = new DevicePickerVm(
                        _deviceManager,
                        _connectionHelper,
                        TheContainer.Resolve<ISetupUtils>(),
                        new WifiAdapter(),
                        TheContainer.Resolve<IHPFileSystem>(),
                        TheContainer.Resolve<IDeveloperSettings>(),
                        logger,
                        includeRecents: true,
                        trickleDevices: true,
                        platform: si.GetPlatform());
                    _pickerVm.ShellTitleBar = _shellTitleBar;
                    // Copies the navigation origin. ContinueFrom stays null when OnNavigatedTo
                    // received no OobeExtCommandEventArgs.
                    _pickerVm.ContinueFrom = _oobeExtArgs?.ContinueFrom;
                    _pickerVm.OobeExtArgs = _oobeExtArgs;
                }

                this.IntroTextView.AttributedStringValue = StringHelper.GetBoldedAttributedString(_resourceInstance.GetString("Dp_Header.Text"), 16, false, true);

                PrepareHyperLinkTextAppearance(
                    SetupNewButton,
                    "PrinterIsntListed.Content");
                SetupNewButton.HyperLink_Click += SetupNewPrinter_Clicked;

                PrepareHyperLinkGlyphTextAppearance(
                    RefreshButton,
                    "\uE860",
                    "SearchAgain.Content");
                RefreshButton.HyperLink_Click += RefreshDevicePicker_Clicked;

                AddPrinterSearchCtrl.PlaceholderString = _resourceInstance.GetString("IpAddHostNameId.PlaceholderText");
                AddPrinterSearchCtrl.SendsSearchStringImmediately = false;
                AddPrinterSearchCtrl.SendsWholeSearchString = true;

                // Runs when the search text is submitted or edited. An empty field, or any edit
                // while a result or error line is showing, resets the text and rebuilds the
                // beaconing section from the view model. The flow then falls through to hide the
                // messages and re-filter the active list with the new text.
                AddPrinterSearchCtrl.Changed += (sender, e) =>
                {
                    if (string.IsNullOrEmpty(AddPrinterSearchCtrl.StringValue) || ShowSearchMessage)
                    {
                        AddPrinterSearchCtrl.StringValue = string.Empty;

                        _cvHelper.DeleteAllInSection(BEACONING_SECTION);
                        foreach (var device in _pickerVm.BeaconingDeviceVmList)
                        {
                            UpdateDisplayNameToInstalled(device.DeviceModel, true);
                            var deviceModel = GetDeviceModel(device);
                            _cvHelper.AddItem(BEACONING_SECTION, deviceModel);
                        }
                    }
                    ShowSearchMessage = false;
                    ShowSearchError = false;
                    PopulateDevices(Filter.Active);
                };
                // When searching ends with an empty field, the full active list is restored.
                // Non-empty text keeps the current filter.
                AddPrinterSearchCtrl.SearchingEnded += (sender, e) =>
                {
                    if(string.IsNullOrEmpty(AddPrinterSearchCtrl.StringValue))
                        PopulateDevices(Filter.Active);
                };

                // Construction order defines the section indices, so it must stay in step with
                // BEACONING_SECTION, ACTIVE_SECTION and CONNECTED_SECTION.
                var beaconingSection = new Section()
                {
                    Title = "Beaconing",
                    Items = new List<PickerDeviceModel>()
                };
                var activeSection = new Section()
                {
                    Title = "Discovered",
                    Items = new List<PickerDeviceModel>()
                };
                var connectedSection = new Section()
                {
                    Title = "Connected",
                    Items = new List<PickerDeviceModel>()
                };

                _sections = new List<Section>() { beaconingSection, activeSection, connectedSection };

                // The helper binds _sections to DevicesCollection using the "PickerViewItem" cell,
                // single selection and a flow layout. That layout has a 10-point bottom inset per
                // section and 5-point spacing between items and lines.
                _cvHelper = new CollectionViewHelper<Section, PickerDeviceModel, PickerCollectionViewItemViewModel>(
                    DevicesCollection,
                    _sections,
                    s => s.Items,
                    "PickerViewItem",
                    multipleSelection: false,
                    headerViewControllerFactory: null,
                    layoutFunc: (itemSize) =>
                    {
                        return (new NSCollectionViewFlowLayout()
                        {
                            ItemSize = itemSize,
                            SectionInset = new NSEdgeInsets(0, 0, 10, 0),
                            MinimumInteritemSpacing = 5,
                            MinimumLineSpacing = 5
                        });
                    });

                // Discovery is stopped first so no further items stream in while the list is
                // cleared and the user moves on.
                _cvHelper.OnItemSelected += async (sender, e) =>
                {
                    _pickerVm.StopCommand.Execute(null);

                    // An associated printer that is offline cannot be set up. The user sees an
                    // alert, discovery restarts and the handler returns without navigating.
                    if (e.Device.IsOnline == false && e.Device.DeviceModel.IsAssociated)
                    {
                        // Device is offline dialog
                        DevicesCollection.DeselectAll(this);
                        IResourceInstance oobeResource = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

                        var title = _resourceInstance.GetString("DevicePickerExtensionDisplayNameId");
                        var message = String.Format(_resourceInstance.GetString("EasyStartOfflineWarningFmt"), e.DisplayName, SystemInfoStatic.GetAppName());
                        var args = new AlertArguments(AlertStyle.Information, title, message, null);
                        args.AddButton(AlertButtonStyle.Primary, oobeResource.GetString("Ok"), 1, true, true);
                        await DisplayAlert(args);
                        StartDiscovery();
                        return;
                    }

                    // Clears the list and the map and resets every search and message flag,
                    // leaving the page in its discovering state for when the user comes back.
                    DevicesCollection.DeselectAll(this);
                    _cvHelper.DeleteAll();
                    lock (_deviceVmMapLock) _deviceVmMap.Clear();
                    Searching = false;
                    ShowNoResultsMessage = false;
                    ShowSearchError = false;
                    ShowSearchMessage = false;
                    _searchingInProgress = false;
                    Discovering = true;
                    this.IntroTextView.Hidden = true;
                    // Only an online, non-beaconing device is recorded as the view model's
                    // selection and saved.
                    if (!e.Device.IsBeaconingDevice && e.Device.IsOnline)
                    {
                        _pickerVm.SelectedDevice = e.Device;
                        await _pickerVm.SaveDevicesAsync();
                    }

                    // LaunchOobeWithDevicePicked returns true only when it has navigated. Example:
                    // a remote-only device gets false, skips this return and raises
                    // DeviceSelected. An offline, unassociated device also gets false, but it is
                    // neither online nor remote-only, so nothing is raised.
                    if(LaunchOobeWithDevicePicked(e.Device.IsBeaconingDevice, e))
                    {
                        return;
                    }
                    if (e.Device.IsOnline || e.Device.IsRemoteOnlyDevice)
                    {
                        RaiseDeviceSelected(e);
                    }
                };

                DevicesCollection.WantsLayer = true;
                DevicesCollection.BackgroundColors = new NSColor[] { NSColor.Clear };
                SearchInfoLabelConstraints.Constant = 0;

                // These four subscriptions are removed in ViewDidDisappear and added again by the
                // else-if branch below. The title bar handler is removed before it is added so
                // that it is attached only once, even if OnNavigatedTo already attached it.
                _cvHelper.ItemTriggered += OnItemDeleted;
                _pickerVm.PropertyChanged += Picker_PropertyChanged;
                if (_shellTitleBar != null)
                {
                    _shellTitleBar.NavigationEvent -= VmNavigationHandler;
                    _shellTitleBar.NavigationEvent += VmNavigationHandler;
                }
                _pickerVm.BeaconingDeviceVmList.CollectionChanged += BeaconingDeviceVmList_CollectionChanged;

                // When the progress indicator raises this event, the picker's discovery is
                // stopped.
                BigProgress.DisplayHiddenFeature += (sender, e) =>
                {
                    _pickerVm.StopCommand.Execute(null);
                };
                // In manual-search mode, discovery is not started automatically. The intro text is
                // shown and the page waits for the user to search.
                if (!_pickerVm.IsManualSearch)
                {
                    StartDiscovery();
                }
                else
                {
                    Discovering = false;
                    this.IntroTextView.Hidden = false;
                }
            }
            else if (_disappeared)
            {
                _disappeared = false;
                _cvHelper.ItemTriggered += OnItemDeleted;
                _pickerVm.PropertyChanged += Picker_PropertyChanged;
                if (_shellTitleBar != null)
                {
                    _shellTitleBar.NavigationEvent -= VmNavigationHandler;
                    _shellTitleBar.NavigationEvent += VmNavigationHandler;
                }
                _pickerVm.BeaconingDeviceVmList.CollectionChanged += BeaconingDeviceVmList_CollectionChanged;
                // Restores the progress state from the view model rather than assuming discovery
                // is still running.
                Discovering = _pickerVm.WaitingForData;
                if (_wasDiscoveringWhenDisappeared)
                {
                    _wasDiscoveringWhenDisappeared = false;
                    CompletedDiscovery();
                }
            }

        }

        /// <summary>
        /// Detaches every handler attached in ViewDidAppear, so view-model events are not handled
        /// while the page is off screen. The current Discovering value is remembered for the next
        /// appearance.
        /// </summary>
        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            _disappeared = true;
            _wasDiscoveringWhenDisappeared = Discovering;
            _cvHelper.ItemTriggered -= OnItemDeleted;
            _pickerVm.PropertyChanged -= Picker_PropertyChanged;
            if (_shellTitleBar != null)
            {
                _shellTitleBar.NavigationEvent -= VmNavigationHandler;
            }
            _pickerVm.BeaconingDeviceVmList.CollectionChanged -= BeaconingDeviceVmList_CollectionChanged;

        }

        /// <summary>
        /// Accepts either a ready DevicePickerVm, which is reused with its title bar, or
        /// OobeExtCommandEventArgs, which ViewDidAppear passes into a newly built view model. For
        /// the second kind, LastPageID chooses the ContinueFrom origin; a page not listed leaves
        /// ContinueFrom as it was. Any other argument type leaves both fields null.
        /// </summary>
        public void OnNavigatedTo(Object args)
        {
            if (args != null)
            {
                _pickerVm = args as DevicePickerVm;
                if (_pickerVm != null)
                {
                    _shellTitleBar = (MacShellTitleBar)_pickerVm.ShellTitleBar;
                    if (_shellTitleBar != null)
                    {
                        _shellTitleBar.NavigationEvent += VmNavigationHandler;
                    }
                }
                else
                {
                    _oobeExtArgs = args as IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeExtCommandEventArgs;
                    if (_oobeExtArgs != null)
                    {
                        if (LastPageID == PageId.WalletPrintPage) _oobeExtArgs.ContinueFrom = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.WalletPrint.ToString();
                        else if (LastPageID == PageId.LocalPrintPage) _oobeExtArgs.ContinueFrom = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.Print.ToString();
                        else if (LastPageID == PageId.SmartSchoolPage) _oobeExtArgs.ContinueFrom = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.Schoolwork.ToString();
                        else if (LastPageID == PageId.MobileFaxPage) _oobeExtArgs.ContinueFrom = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.FaxFromAnywhere.ToString();
                        else if (LastPageID == PageId.Id_EasyStart) _oobeExtArgs.ContinueFrom = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.Easystart.ToString();
                    }
                }
            }
        }
        /// <summary>
        /// Consumes _manualDeviceAdded. Only while it is set does this show "results for" plus the
        /// current search text and hide the error image by giving it zero width.
        /// </summary>
        private void SetSearchResultString()
        {
            _logHelper.LogEnter(() => $"{nameof(_manualDeviceAdded)} = {_manualDeviceAdded}");

            if (_manualDeviceAdded)
            {
                _manualDeviceAdded = false;
                var title = new NSAttributedString(String.Format(_resourceInstance.GetString("ResultsFor"), AddPrinterSearchCtrl.StringValue),
                StatusText.Font, NSColor.Black);

                this.StatusText.AttributedStringValue = title;

                ShowSearchMessage = true;
                SearchErrorImageWidthConstraint.Constant = 0;
                SearchErrorImageView.LayoutSubtreeIfNeeded();
            }
        }

        /// <summary>
        /// Returns false without navigating for remote-only or offline devices. Otherwise it always
        /// navigates to the setup extension and returns true. The Remote origin is used only for a
        /// non-beaconing device while _deviceManager.SelectedItem is a SmartAppDeviceDataContract;
        /// in every other case the Beaconing origin is used with the device's BeaconingPrinter.
        /// </summary>
        private bool LaunchOobeWithDevicePicked(bool isBeaconing, PickerDeviceModel e)
        {
            _deviceManager.Logger?.LogEnter(() => $"{nameof(isBeaconing)} = {isBeaconing}");

            bool navigate = false;
            if (e.Device.IsRemoteOnlyDevice)
            {
                _deviceManager.Logger?.LogExit($"return false {nameof(e.Device.IsRemoteOnlyDevice)}");
                return false;
            }
            if (e.Device.IsOnline == false)
            {
                _deviceManager.Logger?.LogExit("return false device is offline");
                return false;

            }

            var deviceModel = _deviceManager.SelectedItem as SmartAppDeviceDataContract;
            string continueFrom = "";
            // A null ContinueFrom passes this test, because null is not equal to string.Empty, and
            // is passed on as null.
            if (_oobeExtArgs != null && _oobeExtArgs.ContinueFrom != string.Empty)
            {
                continueFrom = _oobeExtArgs.ContinueFrom;
            }
            _logHelper.LogInfo(LogLevel.Debug, () => $"Continue From {continueFrom}");

            if (!isBeaconing && deviceModel != null)
            {
                RaiseNavigationCommandEvent(PageId.Id_OobeExtension, new NavigationCommandArgs(PageId.Id_OobeExtension, false, new Oobe.OOBE_LAUNCH_ARGS(
                    IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.Remote, e.Device.DeviceModel, continueFrom)));
                navigate = true;
            }
            else
            {
                RaiseNavigationCommandEvent(PageId.Id_OobeExtension, new NavigationCommandArgs(PageId.Id_OobeExtension, false, new Oobe.OOBE_LAUNCH_ARGS(
                    IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.Beaconing,
                    e.Device.BeaconingPrinter, continueFrom)));
                navigate = true;
            }

            _deviceManager.Logger?.LogExit(() => $"return navigated = {navigate}");
            return navigate;
        }

        /// <summary>
        /// Only DeviceImageSmall is handled. The image is rebuilt from the new value and the cell
        /// is refreshed; a failure to create the image is logged and the cell keeps its old
        /// picture. GetDeviceModel adds a map entry for a view model that is not cached yet.
        /// </summary>
        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PickerDeviceVm deviceVm = sender as PickerDeviceVm;
            if (deviceVm == null)
                return;

            PickerDeviceModel device = GetDeviceModel(deviceVm);
            if (device == null)
                return;

            switch (e.PropertyName)
            {
                case "DeviceImageSmall":
                    try
                    {
                        device.DeviceImage = new NSImage(deviceVm.DeviceImageSmall);
                        _cvHelper.Update(device);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("PickerViewContoller exception. Failed to create an NSImage from " + deviceVm.DeviceImageLarge);
                        Console.WriteLine(ex.Message);
                        _deviceManager.Logger?.LogException(() => "Failed to create an NSImage from " + deviceVm.DeviceImageLarge, ex);
                    }
                    break;
            }
        }

        /// <summary>
        /// The view model may raise these events on any thread, so each case does its UI work
        /// through InvokeOnMainThread.
        /// </summary>
        private void Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentState":
                    // While a lookup is in progress, state changes are ignored so discovery does
                    // not overwrite the search UI.
                    if (_searchingInProgress) break;
                    InvokeOnMainThread(() =>
                    {
                        switch (_pickerVm.CurrentState)
                        {
                            case DevicePickerVm.DpState.LandingDiscover:
                            case DevicePickerVm.DpState.RegularDiscover:
                            case DevicePickerVm.DpState.Beaconing:
                                InitiatingDiscovery();
                                break;

                            case DevicePickerVm.DpState.Completed:
                                CompletedDiscovery();
                                break;

                            case DevicePickerVm.DpState.DpPrinterNotListed:
                                // Presents the add-printer sheet. PrepareForSegue wires that sheet
                                // to this view model.
                                PerformSegue("AddPrinterSegue", this);
                                break;
                        }
                    });
                    break;

                // A lookup found a device. The whole list is replaced by that single device in the
                // beaconing section, and the search text is rewritten to the device's address if
                // the user typed an IP address, otherwise to its host name. _manualDeviceAdded
                // makes the next SetSearchResultString show the "results for" header.
                case "ManualDevice":
                    InvokeOnMainThread(() =>
                    {
                        PickerDeviceVm device = _pickerVm.ManualDevice;
                        if (device != null)
                        {
                            _logHelper.LogEnter("ManualDevice is not null");

                            DevicesCollection.DeselectAll(this);
                            _cvHelper.DeleteAll();
                            PickerDeviceModel deviceModel = GetDeviceModel(device);
                            _cvHelper.AddItem(BEACONING_SECTION, deviceModel);

                            ShowNoResultsMessage = false;
                            _manualDeviceAdded = true;
                            AddPrinterSearchCtrl.StringValue = _connectionHelper.IsValidIpAddress(AddPrinterSearchCtrl.StringValue) ? deviceModel.Address : deviceModel.Device.HostName;
                        }
                    });
                    break;

                // The status text shows the searching text while progress is on. If an error is
                // showing, the existing error text is kept; otherwise the text is cleared. The
                // message row stays visible while either progress or an error is active.
                case "ShowSearchingProgress":
                    InvokeOnMainThread(() =>
                    {
                        if (_pickerVm.ShowSearchingProgress)
                        {
                            StatusText.StringValue = _pickerVm.SearchingText;
                        }
                        else if (!_pickerVm.ShowError)
                        {
                            StatusText.StringValue = string.Empty;
                        }
                        ShowSearchMessage = _pickerVm.ShowSearchingProgress || _pickerVm.ShowError;
                        Searching = _pickerVm.ShowSearchingProgress;
                        _searchingInProgress = _pickerVm.ShowSearchingProgress;
                    });
                    break;
                // On an error, a width of 48 makes the error icon visible and the error text
                // replaces the status. The list is repopulated with showAll, so every device
                // appears regardless of what is typed.
                case "ShowError":
                    InvokeOnMainThread(() =>
                    {
                        ShowSearchError = _pickerVm.ShowError;
                        ShowSearchMessage = _pickerVm.ShowError;
                        if (_pickerVm.ShowError)
                        {
                            Searching = false;
                            SearchErrorImageWidthConstraint.Constant = 48;
                            SearchErrorImageView.LayoutSubtreeIfNeeded();
                            var title = new NSAttributedString(_pickerVm.ErrorText,
                                StatusText.Font, NSColor.Black);

                            this.StatusText.AttributedStringValue = title;
                            PopulateDevices(Filter.Active, true);
                        }
                    });
                    break;
                default:
                    _logHelper.LogEnter(() => "e.PropertyName = " + e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Requests for the printer-connections page are rerouted into the setup extension, with
        /// AdvancedSettingsPCconnectivity as the origin when the arguments say so and
        /// AdvancedSettings otherwise. Every other page is forwarded unchanged.
        /// </summary>
        private void VmNavigationHandler(object sender, MacShellTitleBar.NavigationEventArgs e)
        {

            if (e.Page == PageId.Id_PrinterConnectionsExtension)
            {
                var args = e.Param as IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeExtCommandEventArgs;

                IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom from = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.AdvancedSettings;
                if (args.LaunchFrom.Equals(IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.AdvancedSettingsPCconnectivity.ToString()))
                    from = IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.AdvancedSettingsPCconnectivity;

                HandleNavigationCommand(PageId.Id_OobeExtension, new NavigationCommandArgs(PageId.Id_OobeExtension, false, new Oobe.OOBE_LAUNCH_ARGS(
                    from, args, "")));
            }
            else
            {
                RaiseNavigationCommandEvent(e.Page, new NavigationCommandArgs(e.Page, false, e.Param));
            }
        }

        /// <summary>
        /// The title is the glyph, a space, and the localized text for the given resource key. A
        /// null or empty key gives an empty title, and the font is applied either way.
        /// </summary>
        private void PrepareHyperLinkGlyphTextAppearance(HyperLinkTextWithGlyph theHyperLink,
            string glyph, string textString)
        {
            if (textString == null || textString.Length == 0)
            {
                theHyperLink.Title = "";
            }
            else
            {
                theHyperLink.Title = glyph + " " + _resourceInstance.GetString(textString);
            }

            theHyperLink.Font = NSFont.FromFontName("HPSimplified-Regular", 15);
        }

        /// <summary>
        /// Same as the glyph version but without a prefix. The title is the localized string for
        /// the key, or empty when there is no key.
        /// </summary>
        private void PrepareHyperLinkTextAppearance(HyperLinkText theHyperLink,
            string textString)
        {
            if (textString == null || textString.Length == 0)
            {
                theHyperLink.Title = "";
            }
            else
            {
                theHyperLink.Title = _resourceInstance.GetString(textString);
            }

            theHyperLink.Font = NSFont.FromFontName("HPSimplified-Regular", 15);
        }


        /// <summary>
        /// Clears the typed filter and the view model's no-printers and error flags before
        /// restarting, so the fresh discovery is not hidden by stale messages.
        /// </summary>
        private void RefreshDevicePicker_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(AddPrinterSearchCtrl?.StringValue))
                AddPrinterSearchCtrl.StringValue = "";

            _pickerVm.ShowNoPrintersMessage = false;
            _pickerVm.ShowError = false;

            StartDiscovery();
        }

        /// <summary>
        /// Runs on the main thread. It clears the list, the map and all message flags before
        /// resuming picking. Because the comparison is with false, SmbOnly and IsBusy are set only
        /// when developer settings exist and the feature is off; null settings leave them
        /// unchanged. Install status is awaited before ResumePicking starts.
        /// </summary>
        private void StartDiscovery()
        {
            InvokeOnMainThread(async () =>
            {
                DevicesCollection.DeselectAll(this);
                _cvHelper.DeleteAll();
                lock (_deviceVmMapLock) _deviceVmMap.Clear();
                ShowNoResultsMessage = false;
                ShowSearchError = false;
                ShowSearchMessage = false;
                _searchingInProgress = false;
                this.IntroTextView.Hidden = true;
                _pickerVm.IncludeSmb = true;
                if (_devSettings?.IsCustomFeatureEnabled("GothamMode") == false)
                {
                    _pickerVm.SmbOnly = true;
                    _pickerVm.IsBusy = true;
                }
                await CheckAndUpdateInstallStatus();
                await _pickerVm.ResumePicking(false);
            });
        }

        /// <summary>
        /// Asks the view model to handle the not-listed path. That path can change CurrentState to
        /// DpPrinterNotListed, which Picker_PropertyChanged turns into the add-printer segue.
        /// </summary>
        private async void SetupNewPrinter_Clicked(object sender, EventArgs e)
        {
            await _pickerVm.MyPrinterNotListedHandler();
        }

        /// <summary>
        /// Creates the cell model on first request and hooks Device_PropertyChanged at that moment,
        /// so later image updates reach the right cell.
        /// </summary>
        private PickerDeviceModel GetDeviceModel(PickerDeviceVm deviceVm)
        {
            lock (_deviceVmMapLock)
            {
                if (!_deviceVmMap.ContainsKey(deviceVm))
                {
                    deviceVm.PropertyChanged += Device_PropertyChanged;
                    _deviceVmMap.Add(deviceVm, new PickerDeviceModel(deviceVm));
                }
                // Read inside the lock so _deviceVmMap.Clear cannot run at the same moment.
                return _deviceVmMap[deviceVm];
            }
        }

        /// <summary>
        /// Read inside the lock, like GetDeviceModel, because the collection-changed handlers ask
        /// off the main thread while the main thread may clear the map.
        /// </summary>
        private bool HasDeviceModel(PickerDeviceVm deviceVm)
        {
            lock (_deviceVmMapLock)
            {
                return _deviceVmMap.ContainsKey(deviceVm);
            }
        }

        /// <summary>
        /// Streams newly beaconing devices into the beaconing section. New devices are ignored
        /// while a result or error line is showing, so they do not mix with search results. The
        /// model is created on the raising thread and added to the view asynchronously on the main
        /// thread.
        /// </summary>
        private void BeaconingDeviceVmList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && !ShowSearchMessage)
            {
                foreach (PickerDeviceVm device in e.NewItems)
                {
                    if (device != null && !HasDeviceModel(device))
                    {
                        var deviceModel = GetDeviceModel(device);
                        Action addItem = () => { _cvHelper.AddItem(BEACONING_SECTION, deviceModel); };
                        BeginInvokeOnMainThread(addItem);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the beaconing handler, but items go to the connected section and are
        /// added whether or not a message is showing.
        /// </summary>
        private void ConnectedDevicesVmList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (PickerDeviceVm device in e.NewItems)
                {
                    if (device != null && !HasDeviceModel(device))
                    {
                        var deviceModel = GetDeviceModel(device);
                        Action addItem = () => { _cvHelper.AddItem(CONNECTED_SECTION, deviceModel); };
                        BeginInvokeOnMainThread(addItem);
                    }
                }
            }
        }

        /// <summary>
        /// Handle when a Printer or Browser object gets Discovered
        /// </summary>
        private void GroupDevices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Additions count only while the Active filter is selected. The lookup result
            // (ManualDevice) and devices that are not network-connected are skipped. Associated
            // devices use InsertItem rather than AddItem, matching how PopulateDevices places
            // them.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && _filter == Filter.Active)
            {
                foreach (PickerDeviceVm device in e.NewItems)
                {
                    if (device != null && !HasDeviceModel(device))
                    {
                        UpdateDisplayNameToInstalled(device.DeviceModel, true);
                        if (device != _pickerVm.ManualDevice && device.DeviceModel.IsNetworkConnected)
                        {
                            PickerDeviceModel deviceModel = GetDeviceModel(device);
                            Action addItem;
                            if (deviceModel.Device.DeviceModel.IsAssociated)
                            {
                                addItem = () => { _cvHelper.InsertItem(ACTIVE_SECTION, deviceModel); };
                            }
                            else
                            {
                                addItem = () => { _cvHelper.AddItem(ACTIVE_SECTION, deviceModel); };
                            }
                            BeginInvokeOnMainThread(addItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the no-results message only once discovery has finished and all four view-model
        /// lists are empty. InvokeOnMainThread waits for the block to finish, so CompletedDiscovery
        /// can read ShowNoResultsMessage right after calling this.
        /// </summary>
        private void UpdateNoPrinterMessage(bool active)
        {
            InvokeOnMainThread(() =>
            {
                if (!Discovering)
                {
                    if (_pickerVm.ActiveDeviceVmList.Count() == 0
                        && _pickerVm.InactiveDeviceVmList.Count() == 0
                        && _pickerVm.BeaconingDeviceVmList.Count() == 0
                        && _pickerVm.ConnectedDeviceVmList.Count() == 0)
                    {
                        ShowNoResultsMessage = true;
                    }
                    else
                    {
                        ShowNoResultsMessage = false;
                    }
                }
                else
                {
                    ShowNoResultsMessage = false;
                }
            });
        }

        /// <summary>
        /// Hides the no-results message. The discovery spinner is turned on only when no lookup is
        /// in progress.
        /// </summary>
        private void InitiatingDiscovery()
        {
            ShowNoResultsMessage = false;
            Discovering = !_searchingInProgress;
        }

        /// <summary>
        /// Resets the view model's busy and abort flags and ends the spinner. The list is
        /// repopulated for the current filter unless the no-results message is now showing.
        /// </summary>
        private void CompletedDiscovery()
        {
            this.IntroTextView.Hidden = false;
            bool active = _filter == Filter.Active;
            _pickerVm.IsBusy = false;
            _pickerVm.AbortingSearch = false;
            Discovering = false;

            UpdateNoPrinterMessage(active);
            if (!ShowNoResultsMessage)
            {
                PopulateDevices(_filter);
                if (_filter == Filter.Inactive)
                {
                    DevicesCollection.DeselectAll(this);
                }
            }
        }

        private void OnItemDeleted(object sender, ItemViewModel<PickerDeviceModel, PickerCollectionViewItemViewModel> itemVm)
        {
            // Removal is ignored while discovery is running. Otherwise the device is removed from
            // recents on a thread-pool task without waiting for the result.
            if (!Discovering)
            {
                var dm = itemVm.ItemObject;
                if (dm != null)
                {
                    _ = Task.Run(async () => await _pickerVm.RemoveFromRecents(dm.Device));
                    // This is necessary because if we delete the device we're currently connected
                    // to, the MacShell will not move off of this page since its VMID hasn't changed.
                    if (dm.Device.IsCurrentDevice)
                    {
                        RaiseDeviceSelected(null);
                    }
                }
            }
        }

        /// <summary>
        /// Wired to Enter in the search field. It first filters the list locally. When nothing
        /// matches, it shows the error icon and asks the view model to look up the text. Example:
        /// text matching two listed printers adds both their addresses and host names, so
        /// _allSearchItems holds 4 entries, no lookup runs, and the "results for" header is shown.
        /// </summary>
        [Action("OnSearchFieldEnterClick:")]
        private async void OnSearchFieldEnterClick(NSObject sender)
        {
            if (_searchingStartedClicked)
                _searchingStartedClicked = false;
            else
            {
                PopulateDevices(Filter.Active);

                if (_allSearchItems.Count == 0)
                {
                    SearchErrorImageWidthConstraint.Constant = 48;
                    SearchErrorImageView.LayoutSubtreeIfNeeded();
                    // Set before the await, so the Enter event that follows the lookup is
                    // swallowed by the branch above.
                    _searchingStartedClicked = true;
                    string stringValue = AddPrinterSearchCtrl.StringValue;

                    if (!string.IsNullOrEmpty(stringValue))
                        await _pickerVm.SearchForPrinter(stringValue);
                }
                else
                {
                    if (!string.IsNullOrEmpty(AddPrinterSearchCtrl.StringValue))
                        _manualDeviceAdded = true;
                }
                SetSearchResultString();
            }
        }
        /// <summary>
        /// A null or empty substring matches everything. Otherwise the comparison is culture-aware
        /// and ignores case; for example, "jet" is found in "LaserJet".
        /// </summary>
        public bool ContainsSubstringCaseInsensitive(string value, string substring)
        {
            if (substring == null || (substring != null && substring.Length == 0))
            {
                return true;
            }
            return value.IndexOf(substring, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Segment 0 selects the Active filter and any other segment selects Inactive. The message
        /// and the list are then refreshed for that filter.
        /// </summary>
        [Action("OnSegment_Changed:")]
        private void OnSegment_Changed(NSObject sender)
        {
            var title = sender as NSSegmentedControl;
            if (title != null)
            {
                _filter = title.SelectedSegment == 0 ? Filter.Active : Filter.Inactive;
                UpdateNoPrinterMessage(_filter == Filter.Active);
                PopulateDevices(_filter);
            }
        }

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            // AddPrinterSegue gives the sheet the shared view model and the current search text as
            // its starting address. Each time this segue runs, a handler is attached that
            // navigates to the setup extension with the ManuallyAdd origin and no device.
            switch (segue.Identifier)
            {
                case "SuppliesSegue":
                    var vc1 = segue.DestinationController as PickerSuppliesViewController;
                    vc1.SelectedDevice = _selectedInactiveDevice;
                    vc1.Presentor = this;
                    break;
                case "AddPrinterSegue":
                    _addPrinterController = segue.DestinationController as AddPrinterViewController;
                    _addPrinterController.VM = _pickerVm;
                    _addPrinterController.InitialAddress = AddPrinterSearchCtrl.StringValue;
                    _addPrinterController.ResourceInstance = _resourceInstance;
                    _addPrinterController.Presentor = this;
                    _addPrinterController.LaunchOobeEvent += (addDialogSheet, e) =>
                    {
                        RaiseNavigationCommandEvent(PageId.Id_OobeExtension, new NavigationCommandArgs(PageId.Id_OobeExtension, false, new Oobe.OOBE_LAUNCH_ARGS(
                                IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.ManuallyAdd, null, "")));
                    };
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the Discovered and Connected sections and the search-term lists; the beaconing
        /// section is left alone. From DeviceVmList, the Active filter takes online devices and the
        /// Inactive filter takes offline ones. InactiveDeviceVmList is always added. A connected
        /// device is shown only if it is not already in either of those lists, unless showAll is
        /// set. With _manualDeviceAdded set, the main list is skipped and the result header is
        /// shown instead.
        /// </summary>
        public void PopulateDevices(Filter filter, bool showAll = false)
        {
            bool active = filter == Filter.Active;

            DevicesCollection.DeselectAll(this);
            _cvHelper.DeleteAllInSection(ACTIVE_SECTION);
            _cvHelper.DeleteAllInSection(INACTIVE_SECTION);
            _cvHelper.DeleteAllInSection(CONNECTED_SECTION);
            _ipAddresses.Clear();
            _modelNames.Clear();
            _hostNames.Clear();
            _allSearchItems.Clear();

            if (!_manualDeviceAdded)
            {
                foreach (var device in _pickerVm.DeviceVmList.Where(d => d.IsOnline == active).ToArray())
                {
                    UpdateDisplayNameToInstalled(device.DeviceModel, true);

                    if (showAll || DeviceModelStartWithSearchString(device))
                    {
                        _ipAddresses.Add(device.Address);
                        _modelNames.Add(device.ModelName);
                        _hostNames.Add(device.HostName);

                        _allSearchItems.Add(device.Address);
                        _allSearchItems.Add(device.HostName);
                        var deviceModel = GetDeviceModel(device);
                        if (deviceModel.Device.DeviceModel.IsAssociated)
                        {
                            _cvHelper.InsertItem(ACTIVE_SECTION, deviceModel);
                        }
                        else
                        {
                            _cvHelper.AddItem(ACTIVE_SECTION, deviceModel);
                        }
                    }
                }
            }
            else
                SetSearchResultString();

            foreach (var device in _pickerVm.InactiveDeviceVmList)
            {
                UpdateDisplayNameToInstalled(device.DeviceModel, true);
                if (showAll || DeviceModelStartWithSearchString(device))
                {
                    _ipAddresses.Add(device.Address);
                    _hostNames.Add(device.HostName);

                    _allSearchItems.Add(device.Address);
                    _allSearchItems.Add(device.HostName);
                    var deviceModel = GetDeviceModel(device);
                    if (deviceModel.Device.DeviceModel.IsAssociated)
                    {
                        _cvHelper.InsertItem(ACTIVE_SECTION, deviceModel);
                    }
                    else
                    {
                        _cvHelper.AddItem(ACTIVE_SECTION, deviceModel);
                    }
                }
            }

            foreach (var device in _pickerVm.ConnectedDevices)
            {
                if (showAll || (!IsInList(device, _pickerVm.DeviceVmList.ToList()) &&
                !IsInList(device, _pickerVm.InactiveDeviceVmList.ToList())))
                {
                    var deviceModel = GetDeviceModel(device);
                    if (deviceModel.Device.DeviceModel.IsAssociated)
                    {
                        _cvHelper.InsertItem(CONNECTED_SECTION, deviceModel);
                    }
                    else
                    {
                        _cvHelper.AddItem(CONNECTED_SECTION, deviceModel);
                    }
                }
            }
            // The message check runs after the rebuild so it reflects the view-model lists as they
            // are now.
            UpdateNoPrinterMessage(active);
        }

        /// <summary>
        /// Membership means an entry's DeviceModel equals this device's DeviceModel, not that the
        /// view model objects are the same. The list is scanned linearly.
        /// </summary>
        bool IsInList(PickerDeviceVm device, List<PickerDeviceVm> deviceList)
        {
            return deviceList.Find(dev => dev.DeviceModel.Equals(device.DeviceModel)) != null;
        }

        /// <summary>
        /// Address and host name must start with the search text, ignoring case, while the model
        /// name only has to contain it. Empty text matches every device. Example: host
        /// "lab-printer-2" matches "LAB" but not "printer".
        /// </summary>
        bool DeviceModelStartWithSearchString(PickerDeviceVm device)
        {
            string searchString = AddPrinterSearchCtrl.StringValue;
            if (searchString.Length > 0)
            {
                bool startWithSearchString = device.Address.StartsWith(searchString, StringComparison.OrdinalIgnoreCase);
                if (!startWithSearchString && !string.IsNullOrEmpty(device.ModelName))
                {
                    startWithSearchString = ContainsSubstringCaseInsensitive(device.ModelName, searchString);
                }
                if (!startWithSearchString && !string.IsNullOrEmpty(device.HostName))
                {
                    startWithSearchString = device.HostName.StartsWith(searchString, StringComparison.OrdinalIgnoreCase);
                }
                return startWithSearchString;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A looser version of DeviceModelStartWithSearchString: the address, model name or host
        /// name only has to contain the text, ignoring case.
        /// </summary>
        bool DeviceModelMatchesSearchString(PickerDeviceVm device)
        {
            string searchString = AddPrinterSearchCtrl.StringValue;
            if (searchString.Length > 0)
            {
                bool matchesSearchString = ContainsSubstringCaseInsensitive(device.Address, searchString);
                if (!matchesSearchString && !string.IsNullOrEmpty(device.ModelName))
                {
                    matchesSearchString = ContainsSubstringCaseInsensitive(device.ModelName, searchString);
                }
                if (!matchesSearchString && !string.IsNullOrEmpty(device.HostName))
                {
                    matchesSearchString = ContainsSubstringCaseInsensitive(device.HostName, searchString);
                }
                return matchesSearchString;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Hides the base View with a typed one. The cast throws if the root view is not a
        /// PickerView.
        /// </summary>
        public new PickerView View
        {
            get
            {
                return (PickerView)base.View;
            }
        }

        /// <summary>
        /// Wraps the picked device's view model in a new DeviceModel before raising DeviceSelected.
        /// A null argument raises nothing.
        /// </summary>
        private void RaiseDeviceSelected(PickerDeviceModel device)
        {
            if (device != null)
            {
                var dm = new DeviceModel(device.Device);
                DeviceSelected(dm);
            }
        }

        /// <summary>
        /// Designer outlets, connected from the nib by property name. They are null until the view
        /// is loaded.
        /// </summary>
        [Outlet]
        NSSearchField AddPrinterSearchCtrl { get; set; }

        [Outlet]
        ProgressIndicator BigProgress { get; set; }

        [Outlet]
        NSCollectionView DevicesCollection { get; set; }

        [Outlet]
        NSTextField IntroTextView { get; set; }

        [Outlet]
        HyperLinkTextWithGlyph RefreshButton { get; set; }

        [Outlet]
        NSImageView SearchErrorImageView { get; set; }

        [Outlet]
        NSLayoutConstraint SearchErrorImageWidthConstraint { get; set; }

        [Outlet]
        NSLayoutConstraint SearchInfoLabelConstraints { get; set; }

        [Outlet]
        HyperLinkText SetupNewButton { get; set; }

        [Outlet]
        NSTextField StatusText { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and then nulls it. After this runs, any handler that
        /// still touches an outlet would hit a null reference.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (AddPrinterSearchCtrl != null)
            {
                AddPrinterSearchCtrl.Dispose();
                AddPrinterSearchCtrl = null;
            }

            if (BigProgress != null)
            {
                BigProgress.Dispose();
                BigProgress = null;
            }

            if (DevicesCollection != null)
            {
                DevicesCollection.Dispose();
                DevicesCollection = null;
            }

            if (IntroTextView != null)
            {
                IntroTextView.Dispose();
                IntroTextView = null;
            }

            if (RefreshButton != null)
            {
                RefreshButton.Dispose();
                RefreshButton = null;
            }

            if (SearchErrorImageView != null)
            {
                SearchErrorImageView.Dispose();
                SearchErrorImageView = null;
            }

            if (SearchErrorImageWidthConstraint != null)
            {
                SearchErrorImageWidthConstraint.Dispose();
                SearchErrorImageWidthConstraint = null;
            }

            if (SetupNewButton != null)
            {
                SetupNewButton.Dispose();
                SetupNewButton = null;
            }

            if (StatusText != null)
            {
                StatusText.Dispose();
                StatusText = null;
            }

            if (SearchInfoLabelConstraints != null)
            {
                SearchInfoLabelConstraints.Dispose();
                SearchInfoLabelConstraints = null;
            }
        }
    }
}
