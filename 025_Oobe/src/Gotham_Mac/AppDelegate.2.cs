using AppKit;
using Foundation;

using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using Gotham_Common;
using Gotham_Mac.UpgradeApp;

using System.Linq;
using System.Threading.Tasks;

using DryIoc;

using IXVEVO.AppTracking.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.UsageTracking;
using IXVEVO.UsageTracking.Abstractions;
using HPResourceInstance.Abstractions;
using ManateeJson = Manatee.Json;
using Manatee.Json.Serialization;
using Newtonsoft.Json;
using UserNotifications;
using Microsoft.Azure.NotificationHubs;

namespace Gotham_Mac {
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate {
        //---- Tags for our menu items...
        public const int MITag_AppMenu = 1;
        public const int MITag_About = 101;
        public const int MITag_Agreements = 103;    // Agreements and terms of use submenu
        public const int MITag_DTOptIn = 104;           // Diagnostic and usage opt-In
        public const int MITag_CheckUpdates = 105;
        public const int MITag_CustomerFeedback = 112;
        public const int MITag_Personalize = 113;
        public const int MITag_NotificationSettings = 114;
        public const int MITag_EditMenu = 2;
        public const int MITag_Copy = 201;
        public const int MITag_Paste = 202;
        public const int MITag_PrintersMenu = 3;
        public const int MITag_AddSetupPrinter = 301;
        public const int MITag_SetupNewPrinter = 302;
        public const int MITag_PrintersSeparator = 312;
        public const int MITag_Diagnose = 303;
        public const int MITag_ChooseDiffPrinter = 304;
        public const int MITag_ForgetPrinter = 305;
        public const int MITag_AWC = 310;
        public const int MITag_InviteToPrint = 311;
        public const int MITag_PrototypeMenu = 4;
        public const int MITag_Reset = 401;
        public const int MITag_Consume = 403;
        public const int MITag_TestSetupNewPrinter = 404;
        public const int MITag_AddTilesForTesting = 405;
        public const int MITag_CreateQueue = 407;
        public const int MITag_SolicitRating = 408;
        public const int MITag_SolicitReview = 409;
        public const int MITag_UninstallPSDrMonitor = 410;

        public const int MITag_Window = 5;
        public const int MITag_Help = 6;

        private ILogHelper logHelper;
        private static BaseViewController _viewController;
        private static MainWindowController _windowController;
        private NotificationHubClient _azNotificationHub;
        public bool _alertdisplaying = false;
        public bool _scaninprogress = false;
        public bool _afuinprogress = false;
        public string ListenConnectionString = "Endpoint=sb://notification-hub.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=<shared-access-key>";
        public string NotificationHubName = "<notification-hub-name>";

        public event EventHandler<EventArgs> AppWillTerminateEvent = delegate { };

        //---- Public properties...
        public bool IsAlertDisplaying
        {
            get { return _alertdisplaying; }
            set { _alertdisplaying = value; }
        }

        public bool IsScanInProgress
        {
            get { return _scaninprogress; }
            set { _scaninprogress = value; }
        }

        public bool IsAfuInProgress
        {
            get { return _afuinprogress; }
            set { _afuinprogress = value; }
        }


        public AppDelegate()
        {
            _azNotificationHub = new NotificationHubClient(ListenConnectionString, NotificationHubName);
        }

        /// <summary>
        /// Launch sequence: clear queues, read the usage opt-in, record a launch notification,
        /// start tracking, then register for remote notifications and pick a sign-in authenticator.
        /// Any exception from the first part is caught and dropped, so notification registration
        /// and authenticator setup still run when tracking setup fails.
        /// </summary>
        public override async void DidFinishLaunching(NSNotification notification)
        {

            //Delete all exist queues !
            try
            {
                GetMainViewController().DeleteAllPotgQueues();

                // Stays false unless the settings file holds exactly "True", so a missing or
                // unreadable setting means no usage data.
                bool appUsageDataOptin = false;
                IAppSettings appSettings = null;

                //---- first we customize some menus
                CustomizeMenus();

                var mainWindowController = this.GetMainWindowController();
                if (mainWindowController != null)
                {
                    logHelper = mainWindowController.TheContainer.Resolve<ILogHelper>();

                    appSettings = mainWindowController.TheContainer.Resolve<IAppSettings>();
                    if (appSettings != null)
                    {
                        var optInSetting = await appSettings.GetAppSetting("HPSmartSettings.xml", "AppUsageDataOptin");
                        // bool.TrueString is "True", so this comparison is case-sensitive and
                        // "true" counts as not opted in.
                        if ((optInSetting != null) && (optInSetting.SettingValue == bool.TrueString))
                            appUsageDataOptin = true;
                    }
                }
                
                // UserInfo is present when the app was launched by the user acting on a
                // notification; that response carries the payload under the "aps" key.
                NSDictionary dictionary = notification?.UserInfo;
                if (dictionary != null)
                {
                    try
                    {
                        if (dictionary["NSApplicationLaunchUserNotificationKey"] != null)
                        {
                            UNNotificationResponse unNotificationResponse = dictionary["NSApplicationLaunchUserNotificationKey"] as UNNotificationResponse;
                            if (unNotificationResponse != null)
                            {
                                var notifyvalue = unNotificationResponse.Notification.Request.Content.UserInfo[new NSString("aps")] as NSDictionary;
                                NSObject action = notifyvalue["signin"];
                                // The "signin" value from the payload is saved under the "notify"
                                // key in standard user defaults for use after launch. A payload
                                // without "aps" or "signin" throws here, and the inner catch logs
                                // it so launch continues.
                                NSUserDefaults.StandardUserDefaults.SetString(action.ToString(), "notify");
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // logHelper is still null if no MainWindowController was found, and this
                        // call would then throw into the outer catch.
                        logHelper.LogInfo(LogLevel.Error, ex.Message);
                    }
                }

                var pdsmqApi = Pdsmq.Factory.CreateUniqueInstance();

                //Register for UT's
                var vsn = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();
                // The bundle's short version string is passed to the background task builder with
                // the settings and the shared Pdsmq instance, so usage tracking and app tracking
                // report through the same Pdsmq client.
                var utBkgrndTaskBuilder = new UtBackgroundTaskBuilder(this.logHelper, appSettings, vsn, pdsmqApi);

                IXVEVO.UsageTracking.Abstractions.IUsageTracker    usageTracker    = IXVEVO.UsageTracking.UsageTracker.Instance;
                usageTracker.Initialize(pdsmqApi, utBkgrndTaskBuilder);

                UsageTrackerSingleton.Register(usageTracker);

                //Register for AppTracking
                var appName = @"AioRemote_EasyStart_mac";
                var onRampInfo = new TrackerSingleton.OnRampInfo
                {
                    AppName = appName,
                    Why = Pdsmq.Api.WhyType.MISC,
                    How = Pdsmq.Api.HowType.SOFTWARE
                };

                IXVEVO.AppTracking.Abstractions.ITracker tracker = IXVEVO.AppTracking.Tracker.Instance;
                tracker.Initialize(pdsmqApi);

                // mainWindowController is dereferenced here without the null check used above;
                // without a main window this throws and the rest of tracking setup is skipped.
                var fileSystem = mainWindowController.TheContainer.Resolve<IHPFileSystem>();
                IXVEVO.AppTracking.Abstractions.TrackerSingleton.Register(tracker, onRampInfo, appUsageDataOptin);
                // StartupAsync runs only when Register produced an instance. The tracker is
                // registered whether or not the user opted in; the opt-in flag goes to Register.
                if (TrackerSingleton.Instance != null)
                    await TrackerSingleton.Instance.PdsmqApi.StartupAsync(onRampInfo.AppName, onRampInfo.Why, onRampInfo.How);

                //handle cdm optin,start and stop.
                if (appUsageDataOptin)
                {
                    var cdmApi = CDMLib.Factory.CreateUniqueInstance();
                    await cdmApi.SetUserOptInAsync(true);
                    await cdmApi.StartupAsync(onRampInfo.AppName);

                    ManateeJson.JsonObject systemMetric = cdmApi.GetSystemInformation();
                    // Track an event
                    await cdmApi.TrackCustomEventAsync(systemMetric, @"com.hp.cdm.platform.software.domain.eventing.resource.eventDetail.type.systemInformation.version.1");

                    await cdmApi.ShutdownAsync(10000);
                    await cdmApi.SetUserOptInAsync(false);
                }

            }
            catch(Exception ex)
            {
            }
            
            //Registering application with APNS
            NSApplication.SharedApplication.RegisterForRemoteNotificationTypes(NSRemoteNotificationType.Badge | NSRemoteNotificationType.Alert | NSRemoteNotificationType.Sound);

            //---- call the ASWebAuthenticator/SafariAuthenticator to class to double check that SAML return works...
            if (SysUtils.GetOsVersion() >= 1015)
                ASWebAuthenticator.Activate();
            else
                SafariAuthenticator.Activate(x => GetString(x));
        }

        /// <summary>
        /// "Continue.Content" is looked up in the Help resource module and every other id in the
        /// Welcome module. Returns null when that module is not registered.
        /// </summary>
        string GetString(String id)
        {
            if(id == "Continue.Content")
            {
                return ResourceModule.GetRegisteredInstance(ResourceModuleId.HelpAbout)?.GetString(id);
            }
            return ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome)?.GetString(id);
          
        }

        [Export("handleGetURLEvent:withReplyEvent:")]
        void HandleGetURLEvent(NSAppleEventDescriptor evt, NSAppleEventDescriptor replyEvent) {
            var baseController = GetMainViewController();
        }

        public override void OpenUrls(NSApplication application, NSUrl[] urls) {
            var baseController = GetMainViewController();
            logHelper?.LogInfo(LogLevel.Debug, "APP redirection came and Ignored");
        }

        public override void RegisteredForRemoteNotifications(NSApplication application, NSData deviceToken)
        {
            try
            {
                UNUserNotificationCenter center = UNUserNotificationCenter.Current;

                // Hex form of the device token with no separators: bytes 0A 1B become "0A1B".
                string devTokenString = BitConverter.ToString(deviceToken.ToArray()).Replace("-", "");

                // Notification authorization is requested only after APNS registration succeeds; a
                // refusal is not handled, and only an error is written to the console.
                center.RequestAuthorization(
                    UNAuthorizationOptions.Badge |
                    UNAuthorizationOptions.Sound |
                    UNAuthorizationOptions.Alert, (granted, err) =>
                    {
                        if (err != null)
                        {
                            Console.WriteLine(err);
                        }
                    });

                // The delegate is set on every successful registration and replaces any earlier
                // one.
                UNUserNotificationCenter.Current.Delegate = new UserNotificationCenterDelegate(logHelper);
            }
            catch(System.Exception ex)
            {
                logHelper.LogInfo(LogLevel.Error, ex.Message);
            }
        }

        public override void FailedToRegisterForRemoteNotifications(NSApplication application, NSError error)
        {
            logHelper.LogInfo(LogLevel.Error, error.Description);
        }
        public override void ReceivedRemoteNotification(NSApplication application, NSDictionary userInfo)
        {
            logHelper?.LogInfo(LogLevel.Debug, "ReceivedRemoteNotification");
        }

        


        /// <summary>
        /// async void: the system can finish terminating before these awaits complete. Subscribers
        /// to the event get about 1000 ms first, then queues are removed and Pdsmq gets up to 5000
        /// ms to shut down.
        /// </summary>
        public override async void WillTerminate(NSNotification notification) {
            AppWillTerminateEvent(this, EventArgs.Empty);

            await Task.Delay(1000);

            GetMainViewController().DeleteAllPotgQueues();

            if (TrackerSingleton.Instance != null)
                await TrackerSingleton.Instance.PdsmqApi.ShutdownAsync(5000);
        }

        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) {
            return true;
        }

        /// <summary>
        /// Reopening the app with no visible window brings the first window whose content is a
        /// ViewController to the front. The method always returns true.
        /// </summary>
        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) {
            if(!hasVisibleWindows) {
                for (int n = 0; n < NSApplication.SharedApplication.Windows.Length; n++) {
                    if(NSApplication.SharedApplication.Windows[n].ContentViewController is ViewController) {
                        NSApplication.SharedApplication.Windows[n].MakeKeyAndOrderFront(this);
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Called by AppKit for each item tagged below; the tag decides the rule. Items with
        /// unlisted tags are disabled, including MITag_UninstallPSDrMonitor.
        /// </summary>
        [Export("validateMenuItem:")]
        public bool validateMenuItem(NSMenuItem menuItem) {
            bool fEnabled = false;
            // baseController is dereferenced without a null check in most cases, so the main view
            // controller has to exist before the menus are validated.
            var baseController = GetMainViewController();
            switch((int)menuItem.Tag) {
                case MITag_About:
                    // About is blocked only while an alert is showing or a scan is running. Most
                    // other items are also blocked on the PreWelcome page, in welcome content and
                    // during AFU.
                    if(IsAlertDisplaying || IsScanInProgress) {
                        fEnabled = false;}
                    else fEnabled = true;
                    break;
                // Agreements open the WifiOptions page (see OnPii_Click). The item is disabled on
                // DiagnosticAndUsageOptions, not on its own target page.
                case MITag_Agreements:
                    if ((baseController.ViewType == PageId.DiagnosticAndUsageOptions) || (baseController.ViewType == PageId.PreWelcome) || IsAlertDisplaying || IsScanInProgress || BaseViewController.InWelcomeContent || IsAfuInProgress){ fEnabled = false; }
                    else fEnabled = true;
                    break;
                // Diagnostic and usage opens DiagnosticAndUsageOptions (see
                // OnPrivacySettings_Click). The item is disabled on WifiOptions, not on its own
                // target page.
                case MITag_DTOptIn:
                    if ((baseController.ViewType == PageId.WifiOptions) || (baseController.ViewType == PageId.PreWelcome) || IsAlertDisplaying || IsScanInProgress || BaseViewController.InWelcomeContent || IsAfuInProgress){ fEnabled = false; }
                    else fEnabled = true;
                    break;
                case MITag_CheckUpdates:
                    if (UpgradeAppViewController.CheckForUpdatesDialogPresented() || (baseController.ViewType == PageId.PreWelcome) || IsAlertDisplaying || IsScanInProgress || BaseViewController.InWelcomeContent || IsAfuInProgress){ fEnabled = false; }
                    else fEnabled = true;
                    break;
                case MITag_CustomerFeedback:
                    if ((baseController.ViewType == PageId.CustomerFeedback) || (baseController.ViewType == PageId.PreWelcome) || IsAlertDisplaying || IsScanInProgress || BaseViewController.InWelcomeContent || IsAfuInProgress){ fEnabled = false; }
                    else fEnabled = true;
                    break;
                case MITag_Personalize:
                    if ((baseController.ViewType == PageId.PersonalizeSettings) || (baseController.ViewType == PageId.PreWelcome) || IsAlertDisplaying || BaseViewController.InWelcomeContent || IsScanInProgress || IsAfuInProgress){ fEnabled = false; }
                    else fEnabled = true;
                    break;
                case MITag_NotificationSettings:
                    if ((baseController.ViewType == PageId.NotificationSettings) || (baseController.ViewType == PageId.PreWelcome) || IsAlertDisplaying || IsScanInProgress || BaseViewController.InWelcomeContent || IsAfuInProgress){ fEnabled = false; }
                    else if (Task.Run(async () => await IsLoggedIn()).Result) {
                        menuItem.Hidden = false;
                        fEnabled = true;
                    }
                    else {
                        menuItem.Hidden = true;
                        fEnabled = false;
                    }
                    break;
                case MITag_AddSetupPrinter:
                    // Adding a printer is blocked on every page of the setup and network flow and
                    // on the picker itself, so the flow is not re-entered mid-way.
                    if ((baseController.ViewType == PageId.WifiSelection) || (baseController.ViewType == PageId.DiagnosticAndUsageOptions) || (baseController.ViewType == PageId.WifiOptions) || (baseController.ViewType == PageId.PreWelcome) || (baseController.ViewType == PageId.NetworkSetup) || (baseController.ViewType == PageId.DevicePicker) || IsAlertDisplaying || IsScanInProgress || IsAfuInProgress){ fEnabled = false; }
                    else fEnabled = true;
                    break;
                case MITag_SetupNewPrinter:
                    // Enabled only on Welcome when no AFU is running, or on Error.
                    if ((baseController.ViewType == PageId.Error) || ((baseController.ViewType == PageId.Welcome) && !IsAfuInProgress)){ fEnabled = true; }
                    else fEnabled = false;
                    break;
                case MITag_Diagnose:
                    // Needs a selected device that is reachable locally; remote-only models and a
                    // running AFU disable it. CustomizeMenus also hides this item on 10.13 and
                    // earlier.
                    if ((baseController.SelectedDevice == null) || baseController.SelectedDevice.Device.DeviceModel.IsRemoteOnly || IsAfuInProgress){ fEnabled = false; }
                    else fEnabled = true;
                    break;
                case MITag_ChooseDiffPrinter:
                    // Same page rules as MITag_AddSetupPrinter, but an AFU in progress does not
                    // block it.
                    if ((baseController.ViewType == PageId.WifiSelection) || (baseController.ViewType == PageId.DiagnosticAndUsageOptions) || (baseController.ViewType == PageId.WifiOptions) || (baseController.ViewType == PageId.PreWelcome) || (baseController.ViewType == PageId.NetworkSetup) || (baseController.ViewType == PageId.DevicePicker) || IsAlertDisplaying || IsScanInProgress){ fEnabled = false; }
                    else fEnabled = true;
                    break;
                case MITag_InviteToPrint:
                    if ((baseController.ViewType == PageId.Error) || (baseController.ViewType == PageId.PrinterHome)){ fEnabled = true; }
                    else fEnabled = false;
                    break;
                // Prototype menu items are always enabled.
                case MITag_Reset:
                case MITag_Consume:
                case MITag_TestSetupNewPrinter:
                case MITag_AddTilesForTesting:
                case MITag_CreateQueue:
                case MITag_SolicitRating:
                case MITag_SolicitReview:
                    fEnabled = true;
                    break;
                
                default:
                    fEnabled = false;
                    break;
            }
            return fEnabled;
        }
        /// <summary>
        /// True only when a logon service is active and reports a signed-in user; no service counts
        /// as signed out.
        /// </summary>
        private async Task<bool> IsLoggedIn() {
            var logonService = LogonServiceActive.Instance;

            if (logonService != null) {
                bool isLoggedIn = await logonService.IsUserLoggedIn();
                if (isLoggedIn) {
                    return true;
                }
            }

            return false;
        }

        [Export("applicationWillHide:")]
        public override void WillHide(NSNotification notification)
        {
            // Records that the app was hidden so BaseViewController can act on that state;
            // unhiding resets it to None.
            BaseViewController.LastNSWinState = LAST_NSWIN_STATE.hide;
        }

        [Export("applicationWillUnhide:")]
        public override void WillUnhide(NSNotification notification)
        {
            BaseViewController.LastNSWinState = LAST_NSWIN_STATE.None;
        }

        //---- Private methods...
        private void CustomizeMenus() {
            // 1013 is macOS 10.13; the Diagnose item is hidden there and on earlier versions.
            if (SysUtils.GetOsVersion() <= 1013) {
                DiagnoseMenuItem.Hidden = true;
            }
        }

        private void HandleMigrationOfUpgradedApplication() {
            var some1 = UpgradeAppViewController.GetAppVersionString();

            // We never will honor the override version number
            UpgradeAppModelUtils.SetDevOverrideAppVersionString(null);
        }

        public void AutoCheckForUpdates() {
            UpgradeAppViewController.AutoCheckForUpdatesAsync(GetMainViewController() as ViewController);
        }

        private void ManualCheckForUpdates() {
            UpgradeAppViewController.ManualCheckForUpdatesAsync(GetMainViewController() as ViewController);
        }

        // Deprecated - please use MainWindowController.BaseViewController instead
        private BaseViewController GetMainViewController() {
            // The first BaseViewController found is cached in a static field and returned from
            // then on, even if the window's content later changes.
            if (_viewController != null) return _viewController;

            var windowController = GetMainWindowController();
            if (windowController != null) {
                _viewController = windowController.ContentViewController as BaseViewController;
                if (_viewController != null) return _viewController;
            }

            return null;
        }



        // Deprecated - please use ((MainWindowController)NSApplication.SharedApplication.Windows[0].WindowController) instead
        private MainWindowController GetMainWindowController() {
            // Returns the first window whose controller is a MainWindowController. The static
            // cache field is read but never set here, so the windows are searched on each call.
            if (_windowController != null) return _windowController;

            for (int n = 0; n < NSApplication.SharedApplication.Windows.Length; n++) {
                if (NSApplication.SharedApplication.Windows[n].WindowController is MainWindowController) {
                    MainWindowController mwc = (MainWindowController)NSApplication.SharedApplication.Windows[n].WindowController;
                    return mwc;
                }
            }
            return null;
        }

        [Outlet]
        NSMenuItem DiagnoseMenuItem { get; set; }

        //---- action for NotificationSetting on AppMenu
        [Action("NotificationSettings_Click:")]
        void NotificationSettings_Click(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                baseController.SubviewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.NotificationSettings));
            }
        }

        //---- action for about on AppMenu
        [Action("OnAbout_Click:")]
        void OnAbout_Click(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                var aboutVc = new About.AboutViewController();
                baseController.PresentViewControllerAsModalWindow(aboutVc);
            }
        }


        //---- action for add setup new printer on Printers
        [Action("OnAddSetupPrinter_Click:")]
        void OnAddSetupPrinter_Click(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                baseController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.DevicePicker));
            }
        }

        //---- action for check for updates on AppMenu
        [Action("OnCheckForUpdates_Click:")]
        void OnCheckForUpdates_Click(NSObject sender) {
            ManualCheckForUpdates();
        }

        //---- action for recreate queues on the Prototype menu
        [Action("OnCreateQueue_Click:")]
        void OnCreateQueue_Click(NSObject sender) {
            // Queues are recreated only when a logon service exists and holds an access code;
            // otherwise an alert says nobody is signed in. The task is not awaited, so its
            // failures are not reported here.
            if ((IXVEVO.Jarvis.Auth.LogonServiceActive.Instance != null) && (IXVEVO.Jarvis.Auth.LogonServiceActive.Instance.AccessCode != null)) {
                Task.Run(async () => {
                    return await GetMainViewController().RecreatePotgQueues(IXVEVO.Jarvis.Auth.LogonServiceActive.Instance.UserId);
                });
            }
            else {
                var alert = new NSAlert() {
                    MessageText = "Create POTG Queues",
                    InformativeText = "It doesn't appear anybody is signed in.",
                };
                alert.RunModal();
            }
        }

        //---- action for diagnose on Printers
        [Action("OnDiagnose_Click:")]
        void OnDiagnose_Click(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                baseController.ClearForwardStack();
                // The forward stack is cleared first so Forward cannot return to pages visited
                // before the diagnosis.
                baseController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.ScanWiFiDirectResults, true));
            }
        }

        //---- Forget this printer on Printers
        [Action("OnForgetThisPrinter_Click:")]
        async void OnForgetThisPrinter_Click(NSObject sender) {
            var vc = GetMainViewController() as ViewController;
            if (vc != null) {
                await vc.ForgetThisPrinter();
            }
        }


        [Action("OnInviteToPrint:")]
        void OnInviteToPrint(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                baseController.ClearForwardStack();
                baseController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.InviteToPrint));
            }
        }

        [Action("OnPersonalize_Click:")]
        void OnPersonalize_Click(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                baseController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.PersonalizeSettings));
            }
        }

        //---- Agreements and Terms of Use on AppMenu
        [Action("OnPii_Click:")]
        void OnPii_Click(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                baseController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.WifiOptions));
            }
        }

        //---- Diagnostic and Usage on AppMenu
        [Action("OnPrivacySettings_Click:")]
        void OnPrivacySettings_Click(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                baseController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.DiagnosticAndUsageOptions));
            }
        }

        //---- action for reset selected device
        [Action("OnResetSelectedDevice_Click:")]
        void OnResetSelectedDevice_Click(NSObject sender) {
            var windowController = GetMainWindowController();
            if (windowController != null) {
                windowController.ResetSelectedDevice();
            }
        }

        //---- action for choose different printer on Printers
        [Action("OnSelectDifferentPrinter_Click:")]
        void OnSelectDifferentPrinter_Click(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                baseController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.DevicePicker));
            }
        }


        //---- action for launch customer feedback viewController
        [Action("OnSendFeedbackClick:")]
        void OnSendFeedbackClick(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null) {
                baseController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.CustomerFeedback));
            }
        }

        //---- action for setup new printer on Printer Menu or Prototype
        [Action("OnSetupNewPrinter_Click:")]
        void OnSetupNewPrinter_Click(NSObject sender) {
            var baseController = GetMainViewController();
            if (baseController != null)
            {
                // Setup restarts at PreWelcome with launch arguments marking the menu bar as the
                // source.
                baseController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.PreWelcome, false, new global::Oobe.OOBE_LAUNCH_ARGS(IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.MENU_BAR)));
            }
        }

        //---- action for launch SolicitRating viewController
        [Action("OnSolicitRating_Click:")]
        void OnSolicitRating_Click(NSObject sender) {
            this.GetMainViewController()?.SolicitRating();
        }
        
        //---- action for launch SolicitReview viewController
        [Action("OnSolicitReview_Click:")]
        void OnSolicitReview_Click(NSObject sender) {
            this.GetMainViewController()?.SolicitReview();
        }
        
        //---- action for Uninstall PSD Monitor
        [Action("OnUninstallPSDrMonitor_Click:")]
        void OnUninstallPSDrMonitor_Click(NSObject sender) {

        }

        /// <summary>
        /// Releases the outlet's native menu item and clears the reference so it is not used after
        /// disposal.
        /// </summary>
        void ReleaseDesignerOutlets() {
            if (DiagnoseMenuItem != null) {
                DiagnoseMenuItem.Dispose();
                DiagnoseMenuItem = null;
            }
        }
    }
}
