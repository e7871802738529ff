/*
 * Acts as the root controller of the main window. On its first appearance it builds the app's
 * services from the container, then picks the opening page: the welcome and consent flow, a
 * no-internet sheet, or the startup page. After that it turns navigation, toolbar and subview
 * requests into storyboard controllers shown through DisplaySubview, and keeps the inherited back
 * and forward stacks and the window's nav buttons in step. Device-authentication prompts go
 * through a map from view-model property names to segues: HandleSubViewCommandRequest stores the
 * view model and fires the segue, and PrepareForSegue hands that view model to the prompt.
 * InitContainer must finish before anything else, because it fills the shared fields that every
 * other method reads.
 */
namespace Gotham_Mac 
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using AppKit;
    using CoreGraphics;
    using Foundation;
    using IXVEVO.CrashTracker;
    using System.IO;
    using DeviceAuthentication;
    using DevicePicker;
    using DryIoc;
    using Gotham_Common;
    using IXVEVO.AppTracking.Abstractions;
    using IXVEVO.CoreVm;
    using IXVEVO.DataCollection;
    using IXVEVO.ExtensionsVm.Agreements;
    using IXVEVO.ExtensionsVm.Agreements.Consents;
    using IXVEVO.ExtensionsVm.Conventions;
    using IXVEVO.ExtensionsVm.MainPage;
    using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
    using IXVEVO.ExtensionsVm.PrinterControlContentVm;
    using IXVEVO.ExtensionsVm.PrinterControlContentVm.AgreementsPage;
    using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
    using IXVEVO.ExtensionsVm.PrinterInformation.Providers;
    using IXVEVO.ExtensionsVm.SupportVm;
    using IXVEVO.ExtensionsVm.SupplyDetailCommon;
    using IXVEVO.ExtensionViewModels.CommonUi;
    using IXVEVO.Jarvis.Auth;
    using IXVEVO.Jarvis.DeviceSvcs;
    using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
    using IXVEVO.Jarvis.DeviceSvcs.DataContracts;
    using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
    using IXVEVO.Jarvis.DevSettings;
    using IXVEVO.Jarvis.Discovery;
    using IXVEVO.Jarvis.Http;
    using IXVEVO.Jarvis.Logger;
    using IXVEVO.Jarvis.Models;
    using IXVEVO.Jarvis.Models.Definitions;
    using IXVEVO.OwsCommunication;
    using IXVEVO.Jarvis.OwsCommunication.Ows;
    using IXVEVO.Jarvis.Storage;
    using IXVEVO.Jarvis.SysUtils;
    using Gotham_Mac.HelpCenter;
    using Gotham_Mac.NetworkInformationUpdate.Views;
    using Gotham_Mac.PrintQueue;
    using Gotham_Mac.ShareTargetDemo;
    using Gotham_Mac.StatusWindows;
    using HPResourceInstance.Abstractions;
    using IXVEVO.AppTracking.Abstractions;
    using Gotham_Mac.WelcomeContent.Views;
    using Gotham_Mac.UpgradeApp;
    using Gotham_Mac.SupplyDetail;
    using Gotham_Mac.ProductMaintenance;
    using Gotham_Mac.SupportInfo;
    using IXVEVO.SuppliesSubscription.Abstractions;
    using IXVEVO.ExtensionsVm.VirtualAlerts;
    using IXVEVO.ExtensionsVm.DeviceInformationVm;
    using IXVEVO.ExtensionsVm.DeviceInformationVm.Models;
    using IXVEVO.ExtensionsVm.DeviceInformationVm.NetworkInformation;
    using IXVEVO.ExtensionsVm.Ws.Interfaces;
    using IXVEVO.Jarvis.Conventions;
    using IXVEVO.ExtensionViewModels.ShareTarget.Abstractions;
    using IXVEVO.Jarvis.Definitions.Messaging;
    using Gotham_Mac.EWS;
    using Gotham_Mac.Oobe;
    using IXVEVO.ExtensionsVm.JWebVms;
    
    /// <summary>
    /// Exposes the class to the Objective-C runtime under this name, so the storyboard can create
    /// it through the IntPtr constructor below.
    /// </summary>
    [Register("ViewController")]
    public class ViewController : BaseViewController
    {
        /// <summary>
        /// Developer-settings feature key; ViewDidAppear passes it to IsCustomFeatureEnabled to set
        /// _testMacRating.
        /// </summary>
        public const string IsTestMacRating = "IsTestMacRating";

        /// <summary>
        /// The runtime calls this with the native handle when the storyboard loads the controller,
        /// so both collections exist before any view lifecycle callback runs.
        /// </summary>
        public ViewController (IntPtr handle) : base (handle)
        {
            _sheetsToDismiss = new List<NSViewController>();

            // Keys are property names on the auth view model. The DeviceAuth branch of
            // HandleSubViewCommandRequest accepts only these keys, reads the bool property with
            // that name by reflection and fires the mapped segue. Two keys share the fatal-error
            // segue and two share the recoverable-error segue, so PrepareForSegue needs only seven
            // cases for nine keys.
            _promptSequeMap = new Dictionary<string, string>
                {
                    {AuthPromptVmProperty.ShowPasswordUi, DeviceAuthSegue.AuthPasswordSegue},
                    {AuthPromptVmProperty.ShowPinLabelUi, DeviceAuthSegue.AuthPinSegue},
                    {AuthPromptVmProperty.ShowPushButtonUi, DeviceAuthSegue.AuthPushSegue},
                    {AuthPromptVmProperty.ShowPushButtonSessionBlockedUi, DeviceAuthSegue.AuthFatalErrorSegue},
                    {AuthPromptVmProperty.ShowPushButtonCancelConfirmUi, DeviceAuthSegue.AuthRecoverableErrorSegue},
                    {AuthPromptVmProperty.ShowTryAgainUi, DeviceAuthSegue.AuthTryAgainSegue},
                    {AuthPromptVmProperty.ShowFatalErrorUi, DeviceAuthSegue.AuthFatalErrorSegue},
                    {AuthPromptVmProperty.ShowLockOutUi, DeviceAuthSegue.AuthLockoutSegue},
                    {AuthPromptVmProperty.ShowAcceptUnvalidatedCertUi, DeviceAuthSegue.AuthRecoverableErrorSegue}
                };
        }

        /// <summary>
        /// One-shot guard so the startup work in ViewDidAppear runs only on the first appearance,
        /// even if the window reappears later.
        /// </summary>
        private bool _appeared;
        /// <summary>
        /// Static, so it is shared across instances; each MainPage navigation replaces it with a
        /// freshly created home page controller.
        /// </summary>
        private static MainPage.HomePageViewController _homepageViewController;

        private BaseAuthViewController _authPromptViewController; // popup dialog, one of the AuthXxViewController classes.
        /// <summary>
        /// Assigned in the DeviceAuth branch before the segue fires, so PrepareForSegue can hand it
        /// to whichever prompt controller the segue creates.
        /// </summary>
        private DeviceAuthenticationVm _authVm; // view model for _authPromptViewController
        /// <summary>
        /// Created by AddGreyOverlay when a prompt is shown, and removed and set to null when that
        /// prompt is hidden.
        /// </summary>
        private NSView _authOverlay; // these overlays are an invisible UIView that intercepts mouse click actions to prevent the underlying
        // view from performing clickable actions.

        private bool _forceRefreshCards;
        /// <summary>
        /// Content controller of the no-internet window. PrepareForSegue captures it so its
        /// connected event can dismiss the window and resume startup.
        /// </summary>
        private NoInternetModalViewController _noInternetVC;
        /// <summary>
        /// Window controller created by the NoInternetSegue; the connected event asks it to dismiss
        /// the content controller.
        /// </summary>
        private NSWindowController _noInternetWC;

        /// <summary>
        /// Backing field for WaitingForData; StartupMainPage sets it to true.
        /// </summary>
        private bool _waitingForData;

        /// <summary>
        /// Exported with manual change notifications, so Cocoa bindings or key-value observers on
        /// "WaitingForData" see each assignment.
        /// </summary>
        [Export("WaitingForData")]
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                // WillChangeValue and DidChangeValue must wrap the write with the same key.
                // Without them, observers bound to the exported name are never told about the
                // change.
                this.WillChangeValue("WaitingForData");
                this._waitingForData = value;
                this.DidChangeValue("WaitingForData");
            }
        }

        /// <summary>
        /// Sheets registered through AddSheetToDismiss. HandleNavigationCommand dismisses all of
        /// them on any navigation whose target is not MainPage.
        /// </summary>
        private List<NSViewController> _sheetsToDismiss;
        /// <summary>
        /// Backing field for InitialSettingsPage; the SettingsPage branch of navigation always
        /// leaves it at NoneOrUnknown.
        /// </summary>
        private PageId _initialSettingsPage;
        [Export("InitialSettingsPage")]
        public PageId InitialSettingsPage
        {
            get
            {
                return _initialSettingsPage;
            }

            set
            {
                // Same manual KVO pattern as WaitingForData, so observers of "InitialSettingsPage"
                // are told about every assignment, including both in the SettingsPage branch.
                this.WillChangeValue("InitialSettingsPage");
                this._initialSettingsPage = value;
                this.DidChangeValue("InitialSettingsPage");
            }
        }

        private System.Threading.Timer _networkStatusTimer;

        /// <summary>
        /// Each time the view loads, PotgQueues is replaced with a new empty dictionary, dropping
        /// any earlier contents.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Do any additional setup after loading the view.
            PotgQueues = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Before each appearance, stores the current view size as the minimum size and keeps the
        /// window inside the visible area of its screen.
        /// </summary>
        public override void ViewWillAppear()
        {

            base.ViewWillAppear();
           
            var frame = View.Frame;
            // The view's size at this point becomes the minimum width and height kept in the
            // inherited fields.
            _minWidth = frame.Width;
            _minHeight = frame.Height;

            var screen = View.Window.Screen;

            // Make sure window is fully on a single visible screen.
            // Set window height to min between visible frame height and frame height
            // vertically center the window in the screen.
            if (View.Window.Frame.Y < screen.VisibleFrame.Y || View.Window.Frame.Bottom > screen.VisibleFrame.Bottom)
            {
                // Example: visible frame at Y=25 with height 875. A 1000-high window is cut to 875
                // and placed at y = 25 + (875 - 875) / 2 = 25. A 600-high window that overhangs is
                // kept at 600 and centred at y = 25 + (875 - 600) / 2 = 162.5.
                var height = Math.Min(View.Window.Frame.Height, screen.VisibleFrame.Height);
                var y = screen.VisibleFrame.Y + (screen.VisibleFrame.Height - height) / 2.0f;

                // Keeps the window's X and width; only the height and vertical position change,
                // with animation.
                View.Window.SetFrame(new CGRect(View.Window.Frame.X, y, View.Window.Frame.Width, height), true);
            }
            // WantsLayer must be set first; otherwise the view may have no backing layer whose
            // background colour can be set.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
      
            // Hides the system title text; SetTitlebar calls supply the title instead.
            View.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
        }

        /// <summary>
        /// Because this is async void, each await hands control back to AppKit and the rest
        /// continues later. The startup steps are ordered: container, conventions, crash tracking,
        /// logon service, cloud URLs, title bar, command line, then the choice of first page and
        /// data collection.
        /// </summary>
        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Set before the first await, so a second ViewDidAppear that arrives while startup is
            // still awaiting skips the block.
            if (!_appeared)
            {
                _appeared = true;


                // Must complete first: it fills _devSettings, _systemInfo, _logHelper,
                // _connectionHelper, _deviceManager, _appSettings and _settingsHelper, all of
                // which are used below.
                await InitContainer();

                // When SysUtils.GetOsVersion() returns 1015 or higher, the flag handed to the
                // conventions Init is false; for any lower value it stays true.
                bool valueISHighSierra = true;
                if (SysUtils.GetOsVersion() >= 1015)
                {
                    valueISHighSierra = false;
                }
                // Init has to come before SetHttpProvider and before any read of
                // CommonConventionsPerServer.Singleton below, including the connection string read
                // in the background task.
                IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Init(_devSettings, _systemInfo, valueISHighSierra);
                IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.SetHttpProvider(TheContainer.Resolve<IHttpProvider>());

                var systemUtilities = TheContainer.Resolve<IHPSystemUtilities>();
                // Started on the thread pool and not awaited, so startup continues while the crash
                // tracker initialises with the current opt-in value.
                Task.Run(async () =>
                {
                    var crashReportingConnectionString = IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.AZURE_APPCONFIG_CONN_STR;
                    await SmartCrashTracker.Instance.InitializeAsync(systemUtilities, crashReportingConnectionString, _logHelper, "osx", IXVEVO.AppTracking.Abstractions.TrackerSingleton.GetUserOptIn());
                });
                // The logon service is initialised with whether internet is available at this
                // moment.
                await InitializeLogonService(_connectionHelper.IsInternetAvailable(""));
                // The three cloud base URLs come from the per-server conventions set up by Init
                // above, so this must run after that call.
                _deviceManager.CloudDeviceManager.DeviceApiBaseUrl = IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.STRATUS_DEVICE_API_URL;
                _deviceManager.CloudDeviceManager.SecurityMgrApiBaseUrl = IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.STRATUS_SECURITYMGR_API_URL;
                _deviceManager.CloudDeviceManager.HpsmartApiBaseUrl = IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.Singleton.HPSMARTCOM_API2_BASEURL;

                _windowController.SetTitlebar(ToolbarItems, SystemInfoStatic.GetAppName(), "");

                // This method is called from ViewDidAppear to allow for access to the first responder.
                HandleCmdLine();

                // A one-shot request: the key is removed before navigating, so the next launch
                // starts normally. The return skips the upgrade checks, the consent logic and the
                // DataCollector setup for this launch.
                if (NSUserDefaults.StandardUserDefaults.StringForKey("notify") == "true")
                {
                    NSUserDefaults.StandardUserDefaults.RemoveObject("notify");
                    var cmdArgs = new NavigationCommandArgs(PageId.NotificationsPage, false);
                    this.HandleNavigationCommand(this, cmdArgs);
                    return;
                }

                // Get mac rating feature flag, so we can test rating popup
                _testMacRating = _devSettings != null ? _devSettings.IsCustomFeatureEnabled(IsTestMacRating) : false;

                // determine if in upgrade flow
                InUpgradeFlow = UpgradeAppModelUtils.RunningNewlyUpgradedApp(_appSettings, _logHelper);
                if (InUpgradeFlow)
                {
                    await DoUpgradeTasks();
                }

                ISystemInfo systemInfo = TheContainer.Resolve<ISystemInfo>();
                // Built from the resolved system info, the HTTP provider, the settings and the
                // device manager; its ConsentsVm drives the consent decision below.
                var agreementsVm = new AgreementsPageViewModel(
                    systemInfo,
                    TheContainer?.Resolve<IHttpProvider>(),
                    _appSettings,
                    _deviceManager,
                    _deviceManager?.Logger);

                // The user type follows the upgrade flag: Existing when upgrading, New otherwise.
                // The awaited initialisation must finish before IsFirstLaunchComplete and
                // ShouldShowConsents are called.
                await agreementsVm.InitializeSettings(_appVersionCurrent, _appSettings, "HPSmartSettings.xml", ContentType.WelcomeContent, InUpgradeFlow ? UserType.Existing : UserType.New, new MacShellTitleBar(), this._connectionHelper);
                agreementsVm.StartTime = _start;
                var consentsVm = agreementsVm.ConsentsVm;

                bool shouldShowConsents = false;
                string consentsUrl = null;

                // Perform first time user checks as normal.
                bool firstLaunchComplete = await agreementsVm.IsFirstLaunchComplete(post29710: InUpgradeFlow, lastLaunchVersion: _appVersionAtStartup);

                    // ShouldShowConsents reports its answers through the two callbacks, which
                    // write into the locals declared above before the branch below reads them.
                    bool retargeted = await _settingsHelper.GetSettingAsBool("RetargetedOptinFlow");
                    await consentsVm.ShouldShowConsents(isUpgrading: InUpgradeFlow, retargeted: retargeted,
                        shouldShowConsents: val => shouldShowConsents = val,
                        consentUrlCallback: url => consentsUrl = url);

                // The cast assumes the shared application's delegate is an AppDelegate;
                // AutoCheckForUpdates is called on it in the first two branches only.
                AppDelegate myDelegate = (AppDelegate)(NSApplication.SharedApplication.Delegate as AppDelegate);

                // The branches are checked in order: first launch not done, then consents needed,
                // then no internet, then normal start. The first and second branches and
                // StartupMainPage all end at WelcomeContent; only the no-internet branch shows a
                // modal instead.
                if (!firstLaunchComplete)
                {
                    _logHelper?.LogInfo(LogLevel.Info, "Navigating to WelcomeContent because agreementsVm.IsFirstLaunchComplete() returned true.");
                    IsLegacyUser = false;
                    var cmdArgs = new NavigationCommandArgs(PageId.WelcomeContent, false);
                    this.HandleNavigationCommand(this, cmdArgs);

                    myDelegate.AutoCheckForUpdates();
                }
                else if (shouldShowConsents)
                {
                    _logHelper?.LogInfo(LogLevel.Info, "Navigating to WelcomeContent because agreementsVm.ShowWelcomeContent returned true.");
                    var cmdArgs = new NavigationCommandArgs(PageId.WelcomeContent, false);
                    this.HandleNavigationCommand(this, cmdArgs);
                    myDelegate.AutoCheckForUpdates();
                } // Checking for Internet before trying to show refresh and consents update
                else if (_connectionHelper != null && !_connectionHelper.IsInternetAvailable(""))
                {
                    // PrepareForSegue wires the no-internet window's connected event to dismiss it
                    // and call StartupMainPage, so startup resumes once a connection appears.
                    PerformSegue("NoInternetSegue", this);
                }
                else
                {
                    _logHelper?.LogInfo(LogLevel.Info, "Calling StartupMainPage().");
                    this.StartupMainPage();
                }
                // Runs after whichever page was chosen, in every branch except the early notify
                // return, and attaches the device manager so later device changes can be reported.
                var alpacaId = await _settingsHelper.GetSettingAsString("AlpacaId");
                string jarvisClientId = CommonConventionsPerServer.Singleton.JARVIS_TM_CLIENT_ID;
                string dataValueClient = CommonConventionsPerServer.Singleton.DATAVALVE_CLIENT_ID;

                DataCollector.Instance.Initialize(alpacaId, jarvisClientId, dataValueClient, "desktop", null, _devSettings, _logHelper);
                DataCollector.Instance.DeviceManager = _deviceManager;
            }
        }

        public void CleanupOnShutdown()
        {
        }

        /// <summary>
        /// Marks the user as legacy when a logon service exists and its access code is null or
        /// empty. It then deletes every .log file at the top level of the local storage folder; an
        /// I/O failure during deletion escapes to ViewDidAppear.
        /// </summary>
        private async Task DoUpgradeTasks()
        {
            if (LogonServiceActive.Instance != null)
            {
                // Is this user going to be a pre 2.x user?
                IsLegacyUser = String.IsNullOrEmpty(LogonServiceActive.Instance.AccessCode);
            }

            // Remove old log files
            string[] files = Directory.EnumerateFiles(_fileSystem.GetLocalStorageFolderPath(), "*.log", SearchOption.TopDirectoryOnly).ToArray();
            foreach (var file in files)
            {
                File.Delete(file);
            }

            await Task.Delay(0);
        }

        /// <summary>
        /// Static, so the command line is handled at most once per process, whichever instance
        /// calls HandleCmdLine.
        /// </summary>
        private static bool handledCmdLineFlag = false;

        /// <summary>
        /// Only logs the chosen-printer argument, or its absence, and sets the flag; it does not
        /// navigate or select a device.
        /// </summary>
        private void HandleCmdLine()
        {
            if (!handledCmdLineFlag)
            {
                AppArgChosenPrinter ChosenPrinterArgument = AppArgs.GetAppArgFor_hpprintercontrol();
                ILogHelper logger = TheContainer.Resolve<ILogHelper>();
                if (ChosenPrinterArgument != null)
                {
                    logger?.LogInfo(LogLevel.Smart, () =>
                    {
                        return "*** HandleCmdLine: " + ChosenPrinterArgument.Description();
                    });
                }
                else
                {
                    logger?.LogInfo(LogLevel.Smart, () =>
                    {
                        return "*** HandleCmdLine: NO 'chosen-printer' ARG SENT";
                    });
                }
                handledCmdLineFlag = true;
            }
        }

        /// <summary>
        /// Starts the first page shown after launch.
        /// </summary>
        public void StartupMainPage()
        {
            this.WaitingForData = true;
            HandleNavigationCommand(this, new NavigationCommandArgs(PageId.WelcomeContent, false));
        }

        /// <summary>
        /// Updates current printer selection. When the method returns true the global notification "SelectedDeviceChanged" should be published.
        /// </summary>
        /// <param name="selectedDevice"></param>
        /// <returns>true if the selection has been changed.</returns>
        public bool SetSelectedDevice(DeviceModel selectedDevice)
        {
            if (selectedDevice != null)
            {
                if (selectedDevice.Device.ConnectionHelper == null)
                {
                    selectedDevice.Device.ConnectionHelper = _connectionHelper;
                }
                if (selectedDevice.Device.PrinterStatus == null)
                {
                    selectedDevice.Device.PrinterStatus = this._deviceManager.CreateDeviceStatus();
                }
            }

            SelectedDevice = selectedDevice;

            if (SelectedDevice != null)
            {
                // Only a non-null selection triggers the status and supplies refresh.
                InitSelectedDevice();
            }

            if (SubviewController != null)
            {
                SubviewController.SelectedDevice = SelectedDevice;
            }

            // Register with DataCollector
            if (SelectedDevice != null)
            {
                // DataCollector gets the device's model, or null when the selection is cleared.
                DataCollector.Instance.PrinterChangedAction(SelectedDevice.Device.DeviceModel);
            }
            else
            {
                DataCollector.Instance.PrinterChangedAction(null);
            }

            _logHelper?.LogInfo(LogLevel.Info, () =>
            {
                return "Selected Device is " + (selectedDevice!=null? selectedDevice.DisplayName : "null");
            });

            return true;
        }

        /// <summary>
        /// Refreshes the menu when the selected device changes.
        /// </summary>
        protected override void OnSelectedDeviceChanged()
        {
            CustomizeMenu(_devSettings);
        }


        /// <summary>
        /// Precondition: SelectedDevice is non-null. It asks for fresh supplies and fixes a default
        /// display name straight away, then queues the status and supplies updates to run later on
        /// the main thread.
        /// </summary>
        private void InitSelectedDevice()
        {
            SelectedDevice.Device.ShouldGetNewSupplies = true;

            //if name is default the set the name
            UpdateDisplayNameToInstalled(SelectedDevice.Device.DeviceModel, false);

            BeginInvokeOnMainThread( async () =>
            {
                // Checked again inside the queued block because the selection may have been
                // cleared between queuing and running. Status is awaited before supplies, so the
                // two updates never overlap.
                if (SelectedDevice != null)
                {
                   await SelectedDevice.Device.UpdateDeviceStatus(false);
                   await SelectedDevice.Device.UpdateDeviceSupplies();
                       }
            });
        }

        /// <summary>
        /// Clears the selection and the saved device list, then shows MainPage. The save call is
        /// not awaited, so navigation can happen before storage is written.
        /// </summary>
        public void ResetPersistedDevices()
        {
            this._deviceManager.SelectedItem = null;
            this._deviceManager.AppUserDevices.Clear();
            this._deviceManager.SaveApplicationDevicesAsync();
            SetSelectedDevice(null);
            HandleNavigationCommand(this, new NavigationCommandArgs(PageId.MainPage, false));
        }

        /// <summary>
        /// Dismisses pending sheets unless heading to MainPage, records the page visit, builds and
        /// shows the controller for the target page, and pushes the page onto the back stack when
        /// DisplaySubview says so. If e is not a NavigationCommandArgs, cmd stays NoneOrUnknown and
        /// the default branch runs.
        /// </summary>
        public override void HandleNavigationCommand(object sender, EventArgs e)
        {
            bool pushToStack = true;

            // We can do something useful with the information in args
            PageId cmd = PageId.NoneOrUnknown;

            var args = e as NavigationCommandArgs;
            if (args != null)
            {
                cmd = args.Command;
                // The StackNav flag is read and discarded; the push decision comes only from
                // DisplaySubview and the switch.
                _ = args.StackNav;
                _logHelper?.LogInfo(LogLevel.Info, () =>
                {
                    return $"Attempting to navigate from {ViewType} to {cmd}";
                });
            }

            // Leaving EWS for some reason? Dismiss any lingering UI like sign-in and auth prompts.
            if (cmd != PageId.MainPage)
            {
                // Iterates a copy made by ToArray, because removing from _sheetsToDismiss while
                // enumerating it directly would throw InvalidOperationException.
                foreach (var sheet in _sheetsToDismiss.ToArray())
                {
                    DismissViewController(sheet);
                    _sheetsToDismiss.Remove(sheet);
                }
            }

            // track page visit event before navigation where the AppFlow should still point at the previous page
            if(TrackerSingleton.Instance != null)
            {
                BeginInvokeOnMainThread(() =>
                {
                    // A SettingsPage visit is reported under the DeviceInformationPage name; every
                    // other page is reported under its own enum name.
                    var CurrentPage = cmd == PageId.SettingsPage ? PageId.DeviceInformationPage.ToString() : cmd.ToString();

                    TrackerSingleton.Instance.PdsmqApi.TileClickedAsync(TrackerSingleton.Instance.AppFlow, null, "GroupFunctions", null, CurrentPage, null);

                    // Reset the app flow when the user returns to the home page.
                    TrackerSingleton.Instance.AppFlow = cmd != PageId.MainPage ? CurrentPage : null;
                });
            }
            else
            {
                _logHelper?.LogInfo(LogLevel.Info, "TrackerSingleton.Instance is null");
            }
            
            // Each case loads a controller from a storyboard by identifier and casts it, shows it
            // through DisplaySubview, whose result decides whether the page is pushed, and sets
            // the title bar from that controller's toolbar items. If an identifier yields a
            // different controller type, the cast throws.
            switch (cmd)
            {
                case PageId.WelcomeContent:
                    // The static InWelcomeContent flag is set to true here and in no other branch
                    // of this method.
                    Gotham_Common.BaseViewController.InWelcomeContent = true;
                    var informedConsentWindow = (InformedConsentViewController)NSStoryboard.FromName("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier("InformedConsentID");
                    
                    pushToStack = DisplaySubview(informedConsentWindow, cmd, View);
                    _windowController.SetTitlebar(informedConsentWindow.ToolbarItems, informedConsentWindow.Name, "");
                    break;
                case PageId.PrivacyContent:
                    var privacyWindow = (PrivacyViewController)NSStoryboard.FromName("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier("PrivacyViewID");
                    
                    pushToStack = DisplaySubview(privacyWindow, cmd, View);
                    _windowController.SetTitlebar(privacyWindow.PrivacyToolbarItems, privacyWindow.Name, "");
                    break;
                case PageId.SmbWelcomeChecklist:
                    var smbWelcomeChecklistWindow = (SMBWelcomeCheckListViewController)NSStoryboard.FromName("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier("SmbChecklistID");
                    
                    pushToStack = DisplaySubview(smbWelcomeChecklistWindow, cmd, View);
                    _windowController.SetTitlebar(smbWelcomeChecklistWindow.ToolbarItems, smbWelcomeChecklistWindow.Name, "");
                    break;
                // Falls through, so SupportWebPage and ConfirmEmailWebPage share one web
                // controller; PageID carries the enum name so the controller knows which page it
                // shows.
                case PageId.SupportWebPage:

                case PageId.ConfirmEmailWebPage:
                    JWebViewController jWebViewController = (JWebViewController)NSStoryboard.FromName("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier("JWebViewID");
                    jWebViewController.PageID = cmd.ToString();
                    pushToStack = DisplaySubview(jWebViewController, cmd, View);
                    _windowController.SetTitlebar(jWebViewController.NotificationToolbarItems, jWebViewController.Name, "");
                    break;
                case PageId.ManagePrivacySettings:

                // Both privacy values share one controller; PageContext tells it whether it is the
                // top-level page or the drilldown.
                case PageId.ManagePrivacySettingsDrilldown:
                    var ManagePrivacyController = (ManagePrivacyViewController)NSStoryboard.FromName("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier("ManagePrivacyID");
                    ManagePrivacyController.PageContext = cmd;
                    pushToStack = DisplaySubview(ManagePrivacyController, cmd, View);
                    _windowController.SetTitlebar(ManagePrivacyController.ToolbarItems, ManagePrivacyController.Name, "");
                    break;
                case PageId.LearnMorePage:
                    var learnMoreWindow = (PrivacyLearnMoreViewController)NSStoryboard.FromName("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier("PrivacyLearnMoreID");
                    pushToStack = DisplaySubview(learnMoreWindow, cmd, View);
                    _windowController.SetTitlebar(learnMoreWindow.ToolbarItems, learnMoreWindow.Name, "");
                    // Opening LearnMore clears the forward stack, so Forward is disabled once the
                    // nav controls are refreshed below.
                    _forwardStack.Clear();
                    break;
                case PageId.CustomerFeedbackPage:
                    var feedbackController = (CustomerFeedbackViewController)NSStoryboard.FromName("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier("FeedbackID");
                    pushToStack = DisplaySubview(feedbackController, cmd, View);
                    _windowController.SetTitlebar(feedbackController.FeedbackToolbarItems, AppName, "");

                    break;
                case PageId.PiiContent:
                    var piiController = (PiiViewController)NSStoryboard.FromName("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier("PiiConsentID");
                    pushToStack = DisplaySubview(piiController, cmd, View);
                    _windowController.SetTitlebar(piiController.ToolbarItems, AppName, "");
                    break;
                case PageId.MainPage:
                    // A new home page controller is created on every MainPage navigation; this is
                    // the only DisplaySubview call here that passes the extra true argument.
                    _homepageViewController = (MainPage.HomePageViewController)NSStoryboard.FromName("MainPage", NSBundle.MainBundle).InstantiateControllerWithIdentifier("HomePageID");
                    pushToStack = DisplaySubview(_homepageViewController, cmd, View, true);
                    _windowController.SetTitlebar(_homepageViewController.ToolbarItems, AppName, "");
                    break;
                case PageId.PickerPage:
                    var pickerController = (DevicePicker.PickerViewController)NSStoryboard.FromName("Picker", NSBundle.MainBundle).InstantiateControllerWithIdentifier("PickerID");
                    // A new handler is attached to each new picker. Choosing a device selects it
                    // and shows MainPage, so the user lands on the home page with the new device.
                    pickerController.DeviceSelected += (device) =>
                        {
                            SetSelectedDevice(device);
                            //Selected device changed, go clear the back stack
                            HandleNavigationCommand(this, new NavigationCommandArgs(PageId.MainPage, false));

                        };
                    pushToStack = DisplaySubview(pickerController, cmd, View);

                    // With an argument, the picker receives the last OOBE page id when the
                    // argument carries one. The back stack is then popped down to its bottom
                    // entry: from 4 entries, the loop pops at i=4, 3 and 2 and stops at 1. The
                    // picker's push below makes it 2, so Back returns to that bottom page.
                    if (args != null && args.Arg != null)
                    {
                        if (args.Arg is OobeExtCommandEventArgs ex)
                        {
                            pickerController.LastPageID = ex.MacOobeLastPageID;
                        }
                        //To go back to the home page
                        for (int i = _backStack.Count; i > 1; i--)
                        {
                            _backStack.Pop();
                        }
                        pickerController.OnNavigatedTo(args.Arg);
                    }
                    pickerController.SelectedDevice = SelectedDevice;
                    _windowController.SetTitlebar(pickerController.ToolbarItems, AppName, "");
                    // Static flag recording that the picker was shown at least once in this
                    // process.
                    Gotham_Common.BaseViewController.DevicePickerVisited = true;
                    break;

                // The three "no device" picker pages follow the same pattern: show the page, then
                // forward a non-null argument to OnNavigatedTo after it is displayed.
                case PageId.NoPrinterPickerPage:
                    var noPrinterPickerController = (PickerNoPrinterViewController)NSStoryboard.FromName("Picker", NSBundle.MainBundle).InstantiateControllerWithIdentifier("NoPrinterPickerID");
                    pushToStack = DisplaySubview(noPrinterPickerController, cmd, View);
                    if (args != null && args.Arg != null)
                    {
                        noPrinterPickerController.OnNavigatedTo(args.Arg);
                    }
                    _windowController.SetTitlebar(noPrinterPickerController.ToolbarItems, noPrinterPickerController.Name, "");
                    break;
                case PageId.NoNetworkPickerPage:
                    var noNetworkPickerController = (PickerNoNetworkViewController)NSStoryboard.FromName("Picker", NSBundle.MainBundle).InstantiateControllerWithIdentifier("NoNetworkPickerID");
                    pushToStack = DisplaySubview(noNetworkPickerController, cmd, View);
                    if (args != null && args.Arg != null)
                    {
                        noNetworkPickerController.OnNavigatedTo(args.Arg);
                    }
                    _windowController.SetTitlebar(noNetworkPickerController.ToolbarItems, noNetworkPickerController.Name, "");
                    break;
                case PageId.NoWifiBluetoothPickerPage:
                    var noWifiBluetoothPickerController = (PickerNoWifiBluetoothViewController)NSStoryboard.FromName("Picker", NSBundle.MainBundle).InstantiateControllerWithIdentifier("NoWifiBluetoothPickerID");
                    pushToStack = DisplaySubview(noWifiBluetoothPickerController, cmd, View);
                    if (args != null && args.Arg != null)
                    {
                        noWifiBluetoothPickerController.OnNavigatedTo(args.Arg);
                    }
                    _windowController.SetTitlebar(noWifiBluetoothPickerController.ToolbarItems, noWifiBluetoothPickerController.Name, "");
                    break;
                // The device is assigned after DisplaySubview, so the settings controller gets it
                // only once it is already displayed.
                case PageId.SettingsPage:
                    Gotham_Common.BaseViewController  printerHomeController = (Gotham_Common.BaseViewController)NSStoryboard.FromName("Settings", NSBundle.MainBundle).InstantiateControllerWithIdentifier("MyPrinterID");
                    pushToStack = DisplaySubview(printerHomeController, cmd, View);
                    printerHomeController.SelectedDevice = SelectedDevice;

                    // Each assignment raises the KVO notifications. When the value started as
                    // NoneOrUnknown, observers see PrinterSettingsPage and then NoneOrUnknown; on
                    // exit the property is NoneOrUnknown in every case.
                    if (InitialSettingsPage == PageId.NoneOrUnknown)
                    {
                        InitialSettingsPage = PageId.PrinterSettingsPage;
                    }

                    InitialSettingsPage = PageId.NoneOrUnknown;

                    _windowController.SetTitlebar(printerHomeController.ToolbarItems, printerHomeController.Name, "");
                    break;
                // The braces scope the wizard's locals. When an argument is present it must be an
                // OOBE_LAUNCH_ARGS, since the direct cast throws for any other type; its
                // LaunchFrom value picks which fields are copied into OobeCommandArgs.
                case PageId.OobeWizardPage:
                    {
                        var printerSetupController = (global::Oobe.OobeWizardViewController)NSStoryboard.FromName("OobeWizard", NSBundle.MainBundle).InstantiateControllerWithIdentifier("OobeWizardID");
                        printerSetupController.SelectedDevice = SelectedDevice;
                        var shellTitleBar = new MacShellTitleBar();
                        // Creates OobeCommandArgs, so it must run before any of its fields are
                        // assigned below.
                        printerSetupController.CreateOobeCommandEventArgs(shellTitleBar);
                        //Passing arguments from Oobe View to OobeWizard View
                        if (args.Arg != null)
                        {
                            global::Oobe.OOBE_LAUNCH_ARGS OobeLaunchArg = (global::Oobe.OOBE_LAUNCH_ARGS)args.Arg;
                            // Null when the inner argument is not an OobeExtCommandEventArgs; only
                            // the consent, connect-anywhere and internetless branches read from
                            // it.
                            var extCommandEventArgs = OobeLaunchArg.Arg as OobeExtCommandEventArgs;
                            printerSetupController.OobeCommandArgs.LaunchFrom = OobeLaunchArg.LaunchFrom.ToString();

                            // Any value other than the empty string is copied, null included,
                            // because null does not equal string.Empty.
                            if (OobeLaunchArg.ContinueFrom != string.Empty)
                            {
                                printerSetupController.OobeCommandArgs.ContinueFrom = OobeLaunchArg.ContinueFrom;
                                _logHelper.LogInfo(LogLevel.Info, () =>
                                {
                                    return "OobeCommandArgs Continue From " + printerSetupController.OobeCommandArgs.ContinueFrom;
                                });
                            }

                            if (OobeLaunchArg.Arg != null)
                            {
                                // Consent-driven and connect-anywhere-offline launches copy the
                                // Alpaca id and onboarding type from the extension args.
                                // Internetless onboarding forces the ConnectAnywhereOffline type
                                // and copies only the id.
                                if (OobeLaunchArg.LaunchFrom.Equals((OobeLaunchFrom.UserOnBoardingConsents)) || OobeLaunchArg.LaunchFrom.Equals(OobeLaunchFrom.DevicePickerConnectAnywhereOffline))
                                {
                                    printerSetupController.OobeCommandArgs.AlpacaId = extCommandEventArgs.AlpacaId;
                                    printerSetupController.OobeCommandArgs.onBoardingType = extCommandEventArgs.onBoardingType;
                                }
                                else if (OobeLaunchArg.LaunchFrom.Equals(OobeLaunchFrom.InternetlessOnboarding))
                                {
                                    printerSetupController.OobeCommandArgs.onBoardingType = OwsSetupOnboardingType.ConnectAnywhereOffline;
                                    printerSetupController.OobeCommandArgs.AlpacaId = extCommandEventArgs.AlpacaId;
                                }
                                else if (OobeLaunchArg.LaunchFrom.Equals(OobeLaunchFrom.FunctionTile))
                                {
                                    // A function-tile launch must carry a DeviceFunctionVm.
                                    // Otherwise the exception leaves HandleNavigationCommand
                                    // before DisplaySubview, so no page is shown and the back
                                    // stack is unchanged.
                                    if (OobeLaunchArg.Arg is DeviceFunctionVm functionVm)
                                    {
                                        printerSetupController.OobeCommandArgs.onBoardingType = OwsSetupOnboardingType.UserOnBoarding;
                                        printerSetupController.OobeCommandArgs.lockedTile = functionVm;
                                        printerSetupController.OobeCommandArgs.AlpacaId = Gotham_Common.BaseViewController._alpacaGuidSetting;
                                    }
                                    else
                                    {
                                        throw new ArgumentNullException(nameof(functionVm), "A DeviceFunctionVm is required for user onboarding.");
                                    }
                                }
                                else if (OobeLaunchArg.LaunchFrom.Equals(OobeLaunchFrom.DevicePickerMainPage) || OobeLaunchArg.LaunchFrom.Equals(OobeLaunchFrom.DevicePickerSettings))
                                {
                                    // Picker launches record the chosen device only when the
                                    // argument is a SmartAppDeviceDataContract; any other argument
                                    // type is silently ignored.
                                    if (OobeLaunchArg.Arg is SmartAppDeviceDataContract device)
                                    {
                                        printerSetupController.OobeCommandArgs.DevicePicked = device;
                                    }
                                }
                                else if (OobeLaunchArg.LaunchFrom.Equals(OobeLaunchFrom.BeaconingLedConnection))
                                {
                                    // LED-beaconing launches store the device in
                                    // BeaconingDevicePicked rather than DevicePicked, so the log
                                    // line below shows "null" for them.
                                    if (OobeLaunchArg.Arg is SmartAppDeviceDataContract device)
                                    {
                                        printerSetupController.OobeCommandArgs.BeaconingDevicePicked = device;
                                    }
                                }
                            }
                            _logHelper.LogInfo(LogLevel.Info, () =>
                            {
                                return "Oobe launched from " + printerSetupController.OobeCommandArgs.LaunchFrom + " : device = " + (printerSetupController.OobeCommandArgs.DevicePicked != null ? printerSetupController.OobeCommandArgs.DevicePicked.DisplayName : "null");
                            });
                        }

                        // As with the picker, a device chosen in the wizard becomes the selection
                        // and the app returns to MainPage.
                        printerSetupController.DeviceSelected += (device) =>
                        {
                            this.SetSelectedDevice(device);
                            //Selected device changed, go clear the back stack
                            this.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.MainPage, false));
                        };

                        printerSetupController.OobeTestMode = false;

                        // The return value is not stored, so pushToStack keeps its initial true
                        // and OobeWizardPage is pushed whenever this branch completes.
                        DisplaySubview(printerSetupController, cmd, View);

                        _windowController.SetTitlebar(printerSetupController.ToolbarItems, printerSetupController.Name, "");
                    }
                    break;

                case PageId.HelpCenter:

                    // Same order as the settings page: the controller is displayed before it
                    // receives the selected device.
                    var tmpHelpCenterController = (HelpCenterViewController)NSStoryboard.FromName("HelpCenter", NSBundle.MainBundle).InstantiateControllerWithIdentifier("HelpCenter");
                    pushToStack = DisplaySubview(tmpHelpCenterController, cmd, View);
                    tmpHelpCenterController.SelectedDevice = SelectedDevice;
                    _windowController.SetTitlebar(tmpHelpCenterController.HelpCenterToolbarItems, tmpHelpCenterController.Name, "");
                    break;

                case PageId.NotificationsDashboardPage:
                   // Notifications and supplies use the same dashboard controller identifier;
                   // DashType, set before display, chooses which dashboard it renders.
                   DashboardViewController notificationWindow = (DashboardViewController)NSStoryboard.FromName("Dashboards", NSBundle.MainBundle).InstantiateControllerWithIdentifier("DashboardId");
                    notificationWindow.DashType = DashboardType.AccountsNotification;
                    pushToStack = DisplaySubview(notificationWindow, cmd, View);
                    notificationWindow.SelectedDevice = SelectedDevice;
                    _windowController.SetTitlebar(notificationWindow.ToolbarItems, notificationWindow.Name, "");
                    break;

                case PageId.SuppliesStatusPage:
                    DashboardViewController supplyStatusWindow = (DashboardViewController)NSStoryboard.FromName("Dashboards", NSBundle.MainBundle).InstantiateControllerWithIdentifier("DashboardId");
                    supplyStatusWindow.DashType = DashboardType.Supplies;
                    pushToStack = DisplaySubview(supplyStatusWindow, cmd, View);
                    supplyStatusWindow.SelectedDevice = SelectedDevice;
                    _windowController.SetTitlebar(supplyStatusWindow.ToolbarItems, supplyStatusWindow.Name, "");
                    break;



                // Unknown targets, NoneOrUnknown included, push nothing, but sheets were already
                // dismissed and the nav controls are still refreshed below.
                default:
                    pushToStack = false;
                    break;
            }
            if (pushToStack)
            {
                _backStack.Push(cmd);
            }
            // Back needs at least two entries, the current page plus one beneath it: one entry
            // disables Back, two enable it. Forward is enabled whenever the forward stack is
            // non-empty.
            _windowController.SetNavControl(true, _backStack.Count >= 2, _forwardStack.Count > 0);
        }

        /// <summary>
        /// "Home" asks the current subview for permission first, then lets it handle the button
        /// itself before falling back to MainPage. With no subview, Home returns false and does
        /// nothing. "Add" always opens the picker; any other id goes to the base class. An
        /// exception is logged and handled keeps its value from before the throw.
        /// </summary>
        public override async Task<bool> HandleToolbarCommand(NSObject sender, string id)
        {
            bool handled = false;
            try
            {
                if (id.Equals("Home"))
                {
                    if (SubviewController != null)
                    {
                        var confirmHomeNavigation = await this.SubviewController.AllowNavigationHome();
                        if (confirmHomeNavigation)
                        {
                            handled = this.SubviewController.HomeButtonHandled();
                            if (!handled)
                            {
                                    HandleNavigationCommand(this, new NavigationCommandArgs(PageId.MainPage, false));
                                    handled = true;
                            }
                        }
                    }
                }
                else if (id.Equals("Add"))
                {
                    // Go directly to the picker page to add another device to the account
                    HandleNavigationCommand(this, new NavigationCommandArgs(PageId.PickerPage, false));
                    handled = true;
                }
                else
                {
                    handled = await base.HandleToolbarCommand(sender, id);
                }
            }
            catch (Exception ex)
            {
                LogHelper?.LogException(() =>
                {
                    return "Exception : VC_HandleToolbarCommand_Exception_Message:";
                }, ex);
                LogHelper.LogInfo(LogLevel.VerboseDevelopment, () => { return "VC_HandleToolbarCommand_Exception_StackTrace:" + ex.StackTrace; });
            }

            return handled;
        }

        /// <summary>
        /// Precondition: e is a SubViewCommandArgs, since evt.Command is read without a null check.
        /// Because the method is async void, the delayed popup branches return control to the
        /// caller at their first await.
        /// </summary>
        public override async void HandleSubViewCommandRequest(object sender, EventArgs e)
        {
            var evt = e as SubViewCommandArgs;
            var cmd = evt.Command;
            switch(cmd)
            {
                case SubViewCommand.SetToolbar:
                    {
                        // The title bar changes only when the argument is a ToolbarArguments whose
                        // Items list is non-null; otherwise the request is ignored.
                        var toolbarArgs = evt.Arg as ToolbarArguments;
                        if (toolbarArgs != null)
                        {
                            var items = toolbarArgs.Items;
                            if (items != null)
                            {
                                _windowController.SetTitlebar(items, toolbarArgs.Title, toolbarArgs.HpcName);
                            }
                        }
                        break;
                    }
                case SubViewCommand.SetNavControl:
                    {
                        var navControlArgs = evt.Arg as NavControlArguments;
                        if (navControlArgs != null)
                        {
                            // Back here needs only a non-empty back stack, a weaker test than the
                            // two entries HandleNavigationCommand requires.
                            _windowController.SetNavControl(navControlArgs.Enabled, navControlArgs.Back && _backStack.Count > 0, navControlArgs.Forward && _forwardStack.Count > 0);
                        }
                        break;
                    }
                case SubViewCommand.MouseDown:
                _windowController.HandleMouseDown();
                    break;
                    case SubViewCommand.InviteToPrint:
                    {
                            // Rebuilds the selected device from the device manager's current item
                            // before sharing, so the sharing popover uses what the manager holds
                            // now.
                            if (_deviceManager.SelectedItem == null)
                            {
                                SetSelectedDevice(null);
                            }
                            else
                            {
                                // Get the DeviceUiModel object from DeviceManager
                                var device = _deviceManager.SelectedItem as SmartAppDeviceDataContract;
                                var deviceVm = new DeviceVm(device, _deviceManager,  _deviceManager.CreateDeviceStatus(), _connectionHelper);
                                deviceVm?.Initialize();
                                SetSelectedDevice(new DeviceModel(deviceVm));
                            }

                            // The sharing UI opens only if a device is selected afterwards,
                            // anchored to the NSView passed as the argument when there is one.
                            if (SelectedDevice != null)
                            {
                                _windowController.DisplaySharing(SelectedDevice.ModelName, evt.Arg as NSView);
                            }
                        break;
                    }
                    case SubViewCommand.Back:
                        {
                            await HandleToolbarNavigation(NavDirection.Back);
                            break;
                        }
                // Each of these popups waits two seconds before its segue fires.
                case SubViewCommand.ShowInstallToPrint:
                    // Show popup for print driver installation and exit functionality
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    PerformSegue("AutoInstallViewControllerSegue", this);
                break;
                case SubViewCommand.ShowFWUpdateNeed:
                    // Show popup for "Firmware has been update, please try again.
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    PerformSegue("FWUpdateSegue", this);
                break;
                case SubViewCommand.ShowForceUpdateNeeded:
                    // Show popup for "Force update is required, please go to mac store and update the APP
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    PerformSegue("ForceUpdateWindowSegue", this);
                break;
                // Acts only when the args, their auth view model and a known auth type are all
                // present. The bool property with the auth-type name decides the outcome: true
                // adds the grey overlay and shows the mapped prompt; false, with a prompt open,
                // removes the overlay and dismisses the prompt.
                case SubViewCommand.DeviceAuth:
                    var devAuthArgs = evt.Arg as DeviceAuthCommandArgs;
                    if(devAuthArgs != null && devAuthArgs.AuthVm != null && _promptSequeMap.ContainsKey(devAuthArgs.AuthType))
                    {
                        // Stored before the segue fires, because PrepareForSegue reads _authVm to
                        // configure the prompt it creates.
                        _authVm = devAuthArgs.AuthVm;

                        try
                        {
                            // The value is unboxed to bool; a non-bool property raises the
                            // InvalidCastException caught below, and nothing is shown or hidden.
                            bool authBar = (bool)_authVm.GetType().GetProperty(devAuthArgs.AuthType).GetValue(_authVm);

                            if (authBar)
                            {
                                // The overlay sits over the view and catches clicks while the
                                // prompt is up; its reference is kept so the hide path can remove
                                // it.
                                _authOverlay = AddGreyOverlay();

                                var msg = "DeviceAuthentication: Showing " + devAuthArgs.AuthType + " from " + devAuthArgs.LaunchFrom;

                                LogHelper?.LogInfo(LogLevel.Info, msg);
                                Console.WriteLine(msg);
                                // select popup type to show
                                InvokeOnMainThread(() =>
                                {
                                    // Show popup screen depending on what segue map has value for
                                    PerformSegue(_promptSequeMap[devAuthArgs.AuthType], this);
                                });
                            }
                            else if (_authPromptViewController != null) // dismiss popup if open
                            {
                                if (_authOverlay != null)
                                {
                                    RemoveGreyOverlay(_authOverlay);
                                    _authOverlay = null;
                                }

                                var msg = "DeviceAuthentication: Hiding " + devAuthArgs.AuthType + " from " + devAuthArgs.LaunchFrom;

                                LogHelper?.LogInfo(LogLevel.Info, msg);
                                Console.WriteLine(msg);

                                // The prompt is dismissed and its reference cleared, so a later
                                // false value with no prompt open does nothing.
                                DismissViewController(_authPromptViewController);
                                _authPromptViewController = null;
                            }
                        }
                        catch(InvalidCastException ex)
                        {
                            Console.WriteLine("DeviceAuthentication property " + ex.Message);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Filled in the constructor; never changed afterwards.
        /// </summary>
        private Dictionary<string, string> _promptSequeMap;

        /// <summary>
        /// For the seven auth segues, the destination becomes the current prompt and receives the
        /// stored auth view model and this controller as presenter. For the no-internet segue, it
        /// subscribes to the connected event and hands the modal the main window's frame. Other
        /// segue identifiers only get the base behaviour.
        /// </summary>
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            string segName = segue.Identifier;
            switch (segName)
            {
                case DeviceAuthSegue.AuthPasswordSegue:
                    _authPromptViewController = segue.DestinationController as AuthPasswordViewController;
                    _authPromptViewController.DeviceAuthVm = _authVm;
                    _authPromptViewController.Presentor = this;
                    break;

                case DeviceAuthSegue.AuthPinSegue:
                    _authPromptViewController = segue.DestinationController as AuthPinViewController;
                    _authPromptViewController.DeviceAuthVm = _authVm;
                    _authPromptViewController.Presentor = this;
                    break;

                case DeviceAuthSegue.AuthPushSegue:
                    _authPromptViewController = segue.DestinationController as AuthPushViewController;
                    _authPromptViewController.DeviceAuthVm = _authVm;
                    _authPromptViewController.Presentor = this;
                    break;

                case DeviceAuthSegue.AuthTryAgainSegue:
                    _authPromptViewController = segue.DestinationController as AuthTryAgainViewController;
                    _authPromptViewController.DeviceAuthVm = _authVm;
                    _authPromptViewController.Presentor = this;

                    break;

                case DeviceAuthSegue.AuthFatalErrorSegue:
                    _authPromptViewController = segue.DestinationController as AuthFatalErrorViewController;
                    _authPromptViewController.DeviceAuthVm = _authVm;
                    _authPromptViewController.Presentor = this;
                    break;

                case DeviceAuthSegue.AuthLockoutSegue:
                    _authPromptViewController = segue.DestinationController as AuthLockoutViewController;
                    _authPromptViewController.DeviceAuthVm = _authVm;
                    _authPromptViewController.Presentor = this;
                    break;

                case DeviceAuthSegue.AuthRecoverableErrorSegue:
                    _authPromptViewController = segue.DestinationController as AuthRecoverableErrorViewController;
                    _authPromptViewController.DeviceAuthVm = _authVm;
                    _authPromptViewController.Presentor = this;
                    break;
                case "NoInternetSegue":
                    _noInternetWC = segue.DestinationController as NSWindowController;
                    _noInternetVC = _noInternetWC.ContentViewController as NoInternetModalViewController;
                    // When a connection is detected, the modal is dismissed and startup resumes
                    // through StartupMainPage, as the normal-start path in ViewDidAppear would.
                    _noInternetVC.InternetConnectedSuccessEvent += (sender2, e) =>
                    {
                        _noInternetWC?.DismissController(_noInternetVC);
                        _logHelper?.LogInfo(LogLevel.Info, "Calling StartupMainPage().");
                        StartupMainPage();
                    };
                    _noInternetVC.Presentor = this;
                    _noInternetVC.WindowFrame = View.Window.Frame;
                    break;
                default:
                    break;
            }
        }

        private void CheckForNewAppUpdate()
        {
            // Reads the short version and the build number from Info.plist and joins them with a
            // dot. Both lookups assume the keys exist and hold strings.
            string appVersion = ((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"]).ToString();
            string shortVersion = ((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleVersion"]).ToString();
            var combined = string.Concat(appVersion, ".", shortVersion);
            var supportVm = new SupportInfoViewModel(Gotham_Common.BaseViewController._deviceManager, TheContainer.Resolve<IHttpProvider>(), _appSettings, TheContainer.Resolve<IHPLauncher>(), _logHelper, _connectionHelper, _sysUtils);
            supportVm.AppSettingsXml = "HPSmartSettings.xml";
            supportVm.OptInSettingName = "AppUsageDataOptin";

            // Builds a main page view model from container services and settings, with null
            // replenishment and alert services, and initialises it. Both view models are locals,
            // so only Initialize's own effects outlast the call.
            MainPageViewModel vm = new MainPageViewModel(_deviceManager, TheContainer.Resolve<IConnectedService>(), _connectionHelper, _appSettings, _settingsHelper, _devSettings, TheContainer.Resolve<IEntitlements>(),
                "HPSmartSettings.xml", false, (IAutoReplenishmentService)null, (IVirtualAlerts)null, new MacShellTitleBar(), supportVm, _logHelper, _appVersionCurrent, TheContainer, _start);
            vm.Initialize(TheContainer.Resolve<IHttpProvider>(), _systemInfo, _sysUtils);
        }

        /// <summary>
        /// After the forget is awaited, whatever item the device manager now holds as selected is
        /// wrapped and selected, or the selection is cleared. The main page is then rebuilt.
        /// </summary>
        public async Task ForgetSelectedDevice()
        {
            await this._deviceManager.ForgetSelectedDeviceAsync(false);
            if (this._deviceManager.SelectedItem != null)
            {
                var deviceVm = new DeviceVm(this._deviceManager.SelectedItem as SmartAppDeviceDataContract, this._deviceManager, _deviceManager.CreateDeviceStatus(), _connectionHelper);
                deviceVm?.Initialize();
                SetSelectedDevice(new DeviceModel(deviceVm));
            }
            else
            {
                SetSelectedDevice(null);
            }
            ReloadMainPage();
        }

        /// <summary>
        /// Registered sheets are dismissed by HandleNavigationCommand on the next navigation away
        /// from MainPage.
        /// </summary>
        public void AddSheetToDismiss(NSViewController sheet)
        {
            _sheetsToDismiss.Add(sheet);
        }

        /// <summary>
        /// Lets a sheet that closes on its own leave the list, so navigation later does not try to
        /// dismiss it again.
        /// </summary>
        public void RemoveSheetToDismiss(NSViewController sheet)
        {
            _sheetsToDismiss.Remove(sheet);
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
                // Update the view, if already loaded.
            }
        }

        /// <summary>
        /// Only records the flag; unlike ReloadMainPage, it does not navigate.
        /// </summary>
        public void RefreshPrinterCards(bool reloadCards=false)
        {
            _forceRefreshCards = reloadCards;
        }

        public void ReloadMainPage(bool reloadCards=false)
        {
            if (ViewType == PageId.MainPage)
            {
                ViewType = PageId.NoneOrUnknown; // To force reload of HomePageView & HomePageViewController
            }
            _forceRefreshCards = reloadCards;
            // Navigates even when MainPage is not the current view, so it can also be used to get
            // back to the home page.
            HandleNavigationCommand(this, new NavigationCommandArgs(PageId.MainPage, false));
        }


        #region Private methods

        private void ReleaseDesignerOutlets()
        {
        }

        /// <summary>
        /// Currently, we only need to customize the top system menu and it's sub-menus
        /// </summary>
        /// <param name="devSettings"></param>
        private void CustomizeMenu(IDeveloperSettings devSettings)
        {
            // Exclude menu items that can't be localized from localization
            List<nint> ExcludeMenus = new List<nint>(new nint[] { 0, 310 });

            var mainMenu = NSApplication.SharedApplication.MainMenu;
            // With no developer settings, prototype mode counts as off and the Prototype menu is
            // removed.
            bool showPrototypeMenu = devSettings?.IsPrototypeMode ?? false;
            var appName = SystemInfoStatic.GetAppName();

            //Get the common UI resource instance
            var resourceMenu = ResourceModule.GetRegisteredInstance(ResourceModuleId.CommonUi);
            //Get the printercontrol resource instance
            var controlResource = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterControl);
            var settingsResource = ResourceModule.GetRegisteredInstance(ResourceModuleId.Settings);
            var TargetResource = ResourceModule.GetRegisteredInstance(ResourceModuleId.ShareTarget);
            var feedbackResource = ResourceModule.GetRegisteredInstance(ResourceModuleId.CustomerFeedback);

            foreach (var subMenu in mainMenu.ItemArray())
            {
                nint tag = subMenu.Tag;
                string title = subMenu.Title;

                // The top application menu keeps its title, only its items are updated
                if (title != BaseViewController.AppName)
                {
                    //Prototype Menu--------------
                    if (title == "Prototype")
                    {
                        // The Prototype menu is shown in prototype mode and removed otherwise. The
                        // continue skips its submenu items either way.
                        if (showPrototypeMenu)
                        {
                            subMenu.Hidden = false;
                        }
                        else
                        {
                            mainMenu.RemoveItem(subMenu);
                        }
                        continue;
                    }

                    if (title == "Window") //Ignores Window
                    {
                        mainMenu.RemoveItem(subMenu);
                        continue;
                    }
                   
                    if (title == "Help") //Ignores Help
                    {
                        mainMenu.RemoveItem(subMenu);
                        continue;
                    }

                    //Set sub-menu title for main menu items
                    var menuItemStr = GetMenuItemString(resourceMenu, subMenu);
                    // The localized text is applied to the menu item, its submenu and its parent
                    // menu, so all three titles match.
                    if (menuItemStr != null && menuItemStr.Length > 0)
                    {
                        subMenu.Title = menuItemStr;
                        subMenu.Submenu.Title = menuItemStr;
                        subMenu.Menu.Title = menuItemStr;
                    }
                }

                if (subMenu.HasSubmenu)
                {
                    NSMenu submenu = subMenu.Submenu;

                    submenu.ItemArray();
                    var allItems = submenu.ItemArray();
                    foreach (var item in allItems)
                    {
                        nint submenuTag = item.Tag;
                        string submenuTitle = item.Title;

                        // Items whose tag is 0 or 310 are removed outright and skip all further
                        // title handling.
                        if (ExcludeMenus.Contains(submenuTag)) //To remove the Menu item
                        {
                            submenu.RemoveItem(item);
                            continue;
                        }

                        // This is a separate if, so the item also reaches the final else. That
                        // branch looks up its new title in the common UI resources and replaces it
                        // again when the lookup returns text.
                        if (submenuTitle == "CustomerFeedbackNameId")
                        {
                            item.Title = feedbackResource.GetString("CustomerFeedbackNameId"); 
                        }

                        //Update the About, Hide and Quit items with the app name
                        if (submenuTitle == "AboutFormat" || submenuTitle == "HideFormat" || submenuTitle == "QuitFormat")
                        {
                           // Example: a resource string with a {0} placeholder becomes that string
                           // with the app name in place of {0}. A null result leaves the original
                           // title.
                           var menuItemStrWithFormat = GetMenuItemStringWithAppName(resourceMenu, submenuTitle, appName); 
                            if (menuItemStrWithFormat != null)
                            {
                                item.Title = menuItemStrWithFormat;
                            }
                        }
                        else if (submenuTitle == "PrivacySettings" || submenuTitle == "DataTransmissionTitle" || submenuTitle == "PersonalizeTiles" || submenuTitle == "NotificationSettings")
                        {
                            //Update Privacy and Permissions
                            var tmp1MenuItemStr = GetMenuItemString(settingsResource, item);
                            if (tmp1MenuItemStr != null && tmp1MenuItemStr.Length > 0)
                            {
                                item.Title = tmp1MenuItemStr;
                            }
                        }
                        else if (submenuTitle == "DevicePickerExtensionDisplayNameId")
                        {
                            //Update for Logical name info display name
                            var tmpItemStr = GetMenuItemString(controlResource, item);
                            if (tmpItemStr != null && tmpItemStr.Length > 0)
                            {
                                item.Title = tmpItemStr;
                            }
                        }
                        else if (submenuTitle == "GetDiagnoseAndFixCmdDescriptionId")
                        {
                            //Update for Diagnose Fix Action
                            var tmpItemStr = "Diagnose & Fix";
                            if (tmpItemStr != null && tmpItemStr.Length > 0)
                            {
                                item.Title = tmpItemStr;
                            }
                        }
                        else if (submenuTitle == "InviteToPrint" || submenuTitle == TargetResource.GetString("ShareTargetDescId"))
                        {
                            //Update for Share my Printer wording
                            item.Title = TargetResource.GetString("ShareTargetDescId");

                            //Update "InviteToPrint" menu item disabled status per selected device
                            item.Enabled = HasSelectedDevice;
                        }
                        else
                        {
                            //Update for all the rest of items
                            var tmpMenuItemStr = GetMenuItemString(resourceMenu, item);
                            if (tmpMenuItemStr != null && tmpMenuItemStr.Length > 0)
                            {
                                item.Title = tmpMenuItemStr;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks the key up in the given resource, then formats it with the app name as argument
        /// {0}.
        /// </summary>
        private string GetMenuItemStringWithAppName(IResourceInstance ri, string MenuItemResourceKey, string AppNameToInject)
        {

            var menuItemStrWithFormat = String.Format(GetMenuItemString(ri, MenuItemResourceKey), AppNameToInject);
            return menuItemStrWithFormat;
        }

        /// <summary>
        /// A null item gives the empty string; otherwise the item's current title is used as the
        /// resource key.
        /// </summary>
        private string GetMenuItemString(IResourceInstance ri, NSMenuItem menuItem)
        {
            string menuItemStr = "";
            if (menuItem != null)
            {
                var menuKey = menuItem.Title;
                menuItemStr = GetMenuItemString(ri, menuKey);
            }
            return menuItemStr;
        }

        /// <summary>
        /// A null or empty key gives the empty string without touching the resource; otherwise it
        /// returns whatever the resource returns for that key.
        /// </summary>
        private string GetMenuItemString(IResourceInstance ri, string MenuItemResourceKey)
        {
            string menuItemStr = "";
            if (MenuItemResourceKey != null && MenuItemResourceKey.Length > 0)
            {
                menuItemStr = ri.GetString(MenuItemResourceKey);
            }
            return menuItemStr;
        }

        /// <summary>
        /// Order matters throughout. The window controller and container come first. Developer
        /// settings are initialised before the menu and the log, since the OOBE log folder comes
        /// from them. The logger is set up before storage, settings and the device manager, which
        /// all receive it. Certificates and device authentication are registered last.
        /// </summary>
        private async Task InitContainer()
        {
            // Stored in static fields of the base class, so other controllers can reach the main
            // window controller and this instance.
            BaseViewController._windowController = View.Window.WindowController as MainWindowController;
            BaseViewController._viewController = this;

            // Now IoC is done in the Main window
            TheContainer = BaseViewController._windowController.TheContainer;
            // Read from Info.plist; used for the title bar, the menus and, with spaces removed,
            // the log file names.
            AppName = ((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleName"]).ToString();

            // Developer settings
            _devSettings = TheContainer.Resolve<IDeveloperSettings>();
            // Also published as the static default, so code that does not get the container
            // receives the same instance.
            DeveloperSettings.Default = _devSettings;

            // Awaited before CustomizeMenu, which reads IsPrototypeMode from these settings.
            await _devSettings.Initialize(AppName);
            this.CustomizeMenu(_devSettings);

            // Setup logger
            string appName = AppName.Replace(" ", "");
            _logHelper = TheContainer.Resolve<ILogHelper>();
            _logHelper.LogFileName = appName + ".log";
            _logHelper.OobeLogFileName = appName + "_OOBE.log";
            _logHelper.OobeLogFolder = _devSettings.GetDeveloperSettingsFolder();
            await _logHelper.InitializeLog();
            // Registered only after InitializeLog has completed, so singleton users get a ready
            // logger.
            LogHelperSingleton.Register(_logHelper);

            AsyncUiContext.Default.Init(_logHelper);

            _fileSystem = TheContainer.Resolve<IHPFileSystem>();
            HPFileSystemSingleton.Register(_fileSystem);

            _appStorage = new AppStorage(_fileSystem, _logHelper);

            // The two device contract types are registered as additional types of each other, in
            // both directions, in the storage type map.
            _appStorage.AdditionalTypesMap.Add(typeof(DeviceDataContract), new Type[] { typeof(SmartAppDeviceDataContract) });
            _appStorage.AdditionalTypesMap.Add(typeof(SmartAppDeviceDataContract), new Type[] { typeof(DeviceDataContract) });

            AppStorageSingleton.Register(_appStorage);
            _appSettings = new AppSettings(_appStorage);

            // The current short version; it feeds the settings helper and the agreements and main
            // page view models.
            _appVersionCurrent = ((NSString)NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"]).ToString();

            _logHelper?.LogInfo(LogLevel.Info, () =>
            {
                return "MacOS version = " + NSProcessInfo.ProcessInfo.OperatingSystemVersion.ToString();
            });

            //  App Display Name and Version
            var appVersionResourceString = ResourceModule.GetRegisteredInstance(ResourceModuleId.CommonUi).GetString("VersionFormat");
            // The display version is placed into the resource's "VersionFormat" string and only
            // logged.
            string appVersion = string.Format(appVersionResourceString, SystemInfoStatic.GetAppVersionForDisplay());

            _logHelper?.LogInfo(LogLevel.Info, () =>
            {
                return "App " + appVersion;
            });

            _settingsHelper = new ContentCommonHelper(_appSettings, _appVersionCurrent, _logHelper);
            _settingsHelper.AppSettingsXml = "HPSmartSettings.xml";

            // A missing stored value becomes the empty string, so the trimming check below is
            // skipped.
            _appVersionAtStartup = await _settingsHelper.GetSettingAsString("LastLaunchAppVersion") ?? string.Empty;
            if (!string.IsNullOrEmpty(_appVersionAtStartup))
            {
                // old version - app version has 4 components. 5th component is build number: Ex: "1.9.0.2.10601" - so,
                // see if this appversion stored in last launch format is old format (5 components version)
                var appVersionParts = _appVersionAtStartup.Split('.');
                // Only strings with more than one part are checked. If the last part parses above
                // 100, for example 250, it is cut off after the final dot; a last part such as 7
                // is kept. A last part that is not an unsigned number makes UInt32.Parse throw.
                if (appVersionParts.Length > 1 && UInt32.Parse(appVersionParts[appVersionParts.Length - 1]) > 100)
                {
                    // approximately less than 2.0 - just change to 3.0 version to force consents process when upgrading to this current version
                    _appVersionAtStartup = _appVersionAtStartup.Substring(0, _appVersionAtStartup.LastIndexOf(".")); // remove the build number part: 1.9.0.2 instead of 1.9.0.2.10601
                }
            }

            _connectionHelper = TheContainer.Resolve<IConnectionHelper>();

            _deviceManager = TheContainer.Resolve<IDeviceManager>();
            // Registered as the active device manager before its list is cleared, so the static
            // accessor and the container share one instance.
            DeviceManagerActive.Register(_deviceManager);
            _deviceManager.AppUserDevices.Clear(); // Wipe the LAN printers
            _deviceManager.SelectedItem = null;
            // The cleared list is saved right away, so nothing from earlier launches can be
            // reloaded from storage.
            await _deviceManager.SaveApplicationDevicesAsync(); // clear it in storage
            _deviceManager.ConnectedService = TheContainer.Resolve<IConnectedService>();

            _systemInfo = TheContainer.Resolve<ISystemInfo>();
            _jWebPluginManager = TheContainer.Resolve<IJWebPluginManager>();
            // The region is upper-cased here only for the log line.
            var region = _systemInfo.GetCurrentRegion().ToUpper();
            var language = _systemInfo.GetCurrentLanguage();
            _logHelper.LogInfo(LogLevel.Info, () => { return "Region = " + region; });
            _logHelper.LogInfo(LogLevel.Info, () => { return "Language = " + language; });

            // A new instance created here, separate from the IHPSystemUtilities that ViewDidAppear
            // resolves from the container for crash tracking.
            _sysUtils = new HPSystemUtilities();

            var mqApi = TheContainer.Resolve<IBaseProtocolProvider>();
            // The package version is set only when the container returns a protocol provider.
            if (mqApi != null)
            {
                mqApi.PkgVersion = SystemInfoStatic.GetAppVersion(false);
            }

            //Clear the device root certs to start with
            HpDeviceRootCertRegister.Singleton.ClearCerts();

            // Developer settings
            if (this._devSettings.IsCustomFeatureEnabled("DoNotRegisterDeviceRootCerts"))
            {
                // Developer settings
                this._logHelper.LogInfo(LogLevel.VerboseDevelopment, () => { return "DoNotRegisterDeviceRootCerts developer option enabled: Not registering printer root certs"; });
            }
            else
            {
                //cert for Glendale
                HpDeviceRootCertRegister.Singleton.AddCerts(new List<string>()
                    {
                        "MIIC8zCCAdugAwIBAgIOAVOfB9lMMaJdCzh+jZ0wDQYJKoZIhvcNAQELBQAwJDEiMCAGA1UEAxMZcGNsLUQwMjAtc2VjdXJlLWNhLmhwLmNvbTAeFw0xNjAzMjIwMDAwMDBaFw0zNjAzMjIwMDAwMDBaMCQxIjAgBgNVBAMTGXBjbC1EMDIwLXNlY3VyZS1jYS5ocC5jb20wggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQDeELb2RWGys/dwK3Noh199JvsuuF/1M2qau20ZgYT981yG4tqMrMHYkMgMOjBaOyR4Rwc8wG8eImjmurK60up7CSwrMSFNcN5wm2aggB9e5/najMpLYGDnCC4AyLdECCdx1jNVeUozN7rqbHgtJDmnfFYOACUjIIbpKTK4L5OooamMJDEOMFzL4khwePFE16gkmn3VW5jnhrKdcOMwQ9nCf+AYUWZC6iLkWUvIxusMF3uZqSgivOQp8vGhvPxLSqYfOW4ebEzRM/Sv+IuGr0BEq5cv6sXoI9pe9l09zLMVjO1hUYztBgelqURSDFiL51T0bRk9v9oNCJHd96tjqN6/AgMBAAGjIzAhMA8GA1UdEwEB/wQFMAMBAf8wDgYDVR0PAQH/BAQDAgIEMA0GCSqGSIb3DQEBCwUAA4IBAQAJ0k/R8azpoIP0UuqrpvtpKIWmNn5QEUNOvwwU10THTtD8zwHATOuKx5TT+8M+yKH7GLr1buftFSMJd+PY2b6jL1NdsDhLxArcQyThYbeiOtfjyzikRXBXoQ0QqJp+sldTYwe6+m/nP1X4APE7GeIZ7RIgHkkxs249ym05EeZ3ZZOqeKpj87fZ8cubtSAPfIdj0+1PaZ8TgBFx+wxOK8SW4Jdvj/Nun8pUs2KghyXHogYLEYSPGXsOcGJ0mTKecbnvuWNZHJy/lWhUS/qwHTAyi98fKAyWDn2WTWbQuttLpV06RU2qE0WQMslTV7q2360NosVC6Ejc2wAb7H/dRKwI",

                        "MIIC8zCCAdugAwIBAgIOAVhs+qye5rlVM4HKGjgwDQYJKoZIhvcNAQELBQAwJDEiMCAGA1UEAxMZcGNsLUQwMjEtc2VjdXJlLWNhLmhwLmNvbTAeFw0xNjExMTYwMDAwMDBaFw0yNjExMTYwMDAwMDBaMCQxIjAgBgNVBAMTGXBjbC1EMDIxLXNlY3VyZS1jYS5ocC5jb20wggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQCvUvj0Nk7kd+Gt5bhxomgu9qBj1RLMR2+zfP+5CpQD2VIKHfo2X13DaSzivz2sPEzoMaVjdZqh+joPOcNH/6roHaC2vGuF5ZkwrM5I8TbedITAXqy54cZyQuOtnG0NK/Jo5IQmorL8lruax0s2gP1jlOBLjtZu8GG3PHHhhg1Q9qIfoGabj6+JDlHR4Mxk11jDmoHlUo7JovmdewOU7wK+BUMIehwK09pPrP9vjVbA5CYTfCdk3Ab5Vbuij8Yd7j6Y0XRe1qOSLZxLi0u7u8klU8gZZ5EE6AIRpunjSFyEM7LflvWWH6g2aSCM5+8B+vWNPmdj4CLozgBxY3Go7SjtAgMBAAGjIzAhMA8GA1UdEwEB/wQFMAMBAf8wDgYDVR0PAQH/BAQDAgIEMA0GCSqGSIb3DQEBCwUAA4IBAQBlLr39+7NF302fWzOYZWgUhUPMJHY8vD8yrt3t+QfWynEnLhpuNTOlFuc/N8qc+iINvyTqq50+bvthHYAHvd7ymSsqpjD9rzNQlvKHJK5Ll/alkMNv/TMsHHqP3z+CUR3hb7AEmq4ZlXPvuDFjDstcn3oCV7CWvGPQK2lkpswZhMNhMQXVXl1KXb2o9uaUVZTy7nhakJ0gG0nMpja0CNMl9FHygSkF+mbWqtm8gKfC/aHDma42j/5hc4A6HoT07aKzCeRV3+ZuaevOHMnhHKnRKkwNU9BrC58gC1YU0W6KxkT0OH+AxxZP9iY4vClZ733zQWB0z34mehBDan3OssNG"
                    });

            }
                // Runs whether or not certificates were added, registering a new authentication
                // view model that shares this logger.
                DeviceAuthenticationRegister.Register(new IXVEVO.ExtensionViewModels.CommonUi.DeviceAuthenticationVm() { Logger=_logHelper});

        }

        #endregion
    }
}
