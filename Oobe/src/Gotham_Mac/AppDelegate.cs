/*
 * Routes the app's menu commands to pages of the main view controller, and decides per menu-item
 * tag whether each item is enabled. Top-level menus carry single-digit tags, and their items use
 * the menu number times one hundred plus an offset. validateMenuItem combines the current page of
 * the lazily found main view controller with three busy flags and the shared welcome state. The
 * action handlers look up that same controller and issue navigation commands, so most of them do
 * nothing until a main window exists. Remote-notification registration requests user-notification
 * authorization, and hide and unhide events are recorded in a static window state.
 */
using AppKit;
using Foundation;
using Gotham_Common;
using IXVEVO.Jarvis.Auth;
using System;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.CrashTracker;
using IXVEVO.Jarvis.Logger;
using UserNotifications;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionViewModels.CommonUi;
using DryIoc;
using IXVEVO.Jarvis.Storage;

namespace Gotham_Mac
{
    [Register("AppDelegate")]
    public partial class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Menu tags that validateMenuItem switches on; each item's tag must match the value set on
        /// it in the menu, or validation falls to the default case and disables it.
        /// </summary>
        public const int MITag_AppMenu = 1;

        #region AppMenu
        public const int MITag_About = 101;
        public const int MITag_Agreements = 103;
        public const int MITag_DTOptIn = 104;
        public const int MITag_CheckUpdates = 105;
        public const int MITag_CustomerFeedback = 112;
        public const int MITag_Personalize = 113;
        public const int MITag_NotificationSettings = 114;
        #endregion

        #region EditMenu
        public const int MITag_EditMenu = 2;
        public const int MITag_Copy = 201;
        public const int MITag_Paste = 202;
        #endregion

        #region PrinterMenu
        public const int MITag_PrintersMenu = 3;
        public const int MITag_AddSetupPrinter = 301;
        public const int MITag_SetupNewPrinter = 302;
        public const int MITag_PrintersSeparator = 312;
        public const int MITag_Diagnose = 303;
        public const int MITag_ChooseDiffPrinter = 304;
        public const int MITag_ForgetPrinter = 305;
        public const int MITag_AWC = 310;
        public const int MITag_InviteToPrint = 311;
        #endregion


        #region Prototype
        public const int MITag_PrototypeMenu = 4;
        public const int MITag_Reset = 401;
        public const int MITag_Consume = 403;
        public const int MITag_TestSetupNewPrinter = 404;
        public const int MITag_AddTilesForTesting = 405;
        public const int MITag_CreateQueue = 407;

        public const int MITag_SolicitRating = 408;
        public const int MITag_SolicitReview = 409;
        /// <summary>
        /// validateMenuItem returns false for this tag in every case, so the item never becomes
        /// enabled.
        /// </summary>
        public const int MITag_UninstallPSDrMonitor = 410;
        #endregion

        #region PrinterMenu
        #endregion
        public const int MITag_Window = 5;
        public const int MITag_Help = 6;

        /// <summary>
        /// Handlers call it through null-conditional access or a null check, so logging is skipped
        /// while it is unset.
        /// </summary>
        private ILogHelper logHelper;
        /// <summary>
        /// Static cache shared by every instance, filled the first time GetMainViewController finds
        /// a BaseViewController and returned from then on.
        /// </summary>
        private static Gotham_Common.BaseViewController _viewController = null;
        /// <summary>
        /// Checked first by GetMainWindowController before it scans the application's windows.
        /// </summary>
        private static MainWindowController _windowController = null;
        private Microsoft.Azure.NotificationHubs.NotificationHubClient _azNotificationHub;
        public string ListenConnectionString = "Endpoint=sb://notification-hub-ns.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";

        public string NotificationHubName = "stratus-msg-hub-dev";
        /// <summary>
        /// Starts with an empty delegate so the event can be raised without a null check even when
        /// nobody has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> AppWillTerminateEvent = delegate
        {
        };

        /// <summary>
        /// Field initializers run before this body, so ListenConnectionString and
        /// NotificationHubName already hold their values when the hub client is created.
        /// </summary>
        public AppDelegate()
        {
            _azNotificationHub = new Microsoft.Azure.NotificationHubs.NotificationHubClient(ListenConnectionString, NotificationHubName);
        }

        /// <summary>
        /// Busy flags exposed through the properties below; in this code only validateMenuItem
        /// reads them, and it disables most menu items while any of them is true.
        /// </summary>
        public bool _alertdisplaying = false;
        public bool _scaninprogress = false;
        public bool _afuinprogress = false;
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

        /// <summary>
        /// Picks the resource module by key: "Continue.Content" is looked up in the Welcome module
        /// and every other id in CommonUi; the result is null when the module has no registered
        /// instance.
        /// </summary>
        private string GetString(string id)
        {
            if (id == "Continue.Content")
                return HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.Welcome)?.GetString(id);
            else
                return HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.CommonUi)?.GetString(id);
        }
        /// <summary>
        /// The Export selector lets AppKit deliver get-URL Apple events to this method; it only
        /// fetches the main view controller.
        /// </summary>
        [Export("handleGetURLEvent:withReplyEvent:")]
        private void HandleGetURLEvent(NSAppleEventDescriptor evt, NSAppleEventDescriptor replyEvent)
        {
            var viewCtrl = GetMainViewController();
        }

        /// <summary>
        /// The URLs are not acted on; only an info message is logged, and only when logHelper is
        /// set.
        /// </summary>
        public override void OpenUrls(NSApplication application, NSUrl[] urls)
        {
            var viewCtrl = GetMainViewController();
            logHelper?.LogInfo(LogLevel.Info, "APP redirection came and Ignored", false);
        }

        public override void RegisteredForRemoteNotifications(NSApplication application, NSData deviceToken)
        {
            try
            {
                var current = UNUserNotificationCenter.Current;
                // BitConverter.ToString yields pairs such as "0A-FF"; removing the dashes turns
                // bytes 0x0A,0xFF into "0AFF".
                var convertedString = BitConverter.ToString(deviceToken.ToArray()).Replace("-", "");
                // Request permission to use local notifications
                current.RequestAuthorization(UNAuthorizationOptions.Sound | UNAuthorizationOptions.Alert | UNAuthorizationOptions.Badge, (granted, err) =>
                {
                    if (err != null)
                    {
                        Console.WriteLine(err);
                    }
                });
                UNUserNotificationCenter.Current.Delegate = new UserNotificationCenterDelegate (logHelper);
            }
            catch (Exception ex)
            {
                // Any failure while requesting authorization or installing the delegate is logged
                // as a warning instead of propagating to AppKit.
                logHelper.LogInfo(LogLevel.Warn, ex.Message, false);
            }
        }


        /// <summary>
        /// Both logHelper and error are null-guarded, so a missing logger or error object just
        /// drops the message.
        /// </summary>
        public override void FailedToRegisterForRemoteNotifications(NSApplication application, NSError error)
        {
            if (logHelper != null)
                logHelper.LogInfo(LogLevel.Warn, "FailedToRegisterForRemoteNotifications: " + error?.Description, false);
        }

        public override void ReceivedRemoteNotification(NSApplication application, NSDictionary userInfo)
        {
            logHelper?.LogInfo(LogLevel.Info, "ReceivedRemoteNotification", false);
        }




        /// <summary>
        /// Returning true makes AppKit quit the app once its last window closes.
        /// </summary>
        public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
        {
            //return true if the application is to terminate after its last window is closed.
            return true;
        }

        /// <summary>
        /// When the dock icon is clicked with no visible windows, brings the first window whose
        /// content controller is a ViewController to the front; true is returned on every path.
        /// </summary>
        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            if (!hasVisibleWindows)
            {
                for (int i = 0; i < NSApplication.SharedApplication.Windows.Length; i++)
                {
                    if (NSApplication.SharedApplication.Windows[i].ContentViewController is ViewController)
                    {
                        NSApplication.SharedApplication.Windows[i].MakeKeyAndOrderFront(this);
                        return true;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// AppKit calls this before showing each menu item that targets this delegate and uses the
        /// result to enable it. Most cases disable an item while its own destination page or
        /// Discovery is showing, while an alert, scan or Afu is in progress, or while welcome
        /// content is shown.
        /// </summary>
        [Export("validateMenuItem:")]
        public bool validateMenuItem(NSMenuItem menuItem)
        {         
            // Starting false means any tag not listed, such as the top-level menu tags, is
            // disabled.
            bool enabled = false;
            // Fetched once per validation; each case reads its ViewType or SelectedDevice.
            Gotham_Common.BaseViewController viewController = GetMainViewController();
            switch (menuItem.Tag)
            {
                case MITag_About:
                    // About depends only on the alert and scan flags, so it stays enabled on every
                    // page and during an Afu.
                    if (IsAlertDisplaying || IsScanInProgress)
                        enabled = false;
                    else
                        enabled = true;
                    break;

                case MITag_Personalize:
                    // Example: while PageId.Oobe is showing, which is the page OnPersonalize_Click
                    // opens, the item is disabled so the current page cannot be reopened.
                    if (viewController.ViewType == PageId.Oobe || viewController.ViewType == PageId.Discovery || IsAlertDisplaying ||
                        Gotham_Common.BaseViewController.InWelcomeContent || IsScanInProgress || IsAfuInProgress)
                        enabled = false;
                    else
                        enabled = true;
                    break;

                case MITag_CustomerFeedback:
                    if (viewController.ViewType == PageId.CustomerFeedback || viewController.ViewType == PageId.Discovery || IsAlertDisplaying ||
                        IsScanInProgress || Gotham_Common.BaseViewController.InWelcomeContent || IsAfuInProgress)
                        enabled = false;
                    else
                        enabled = true;
                    break;

                case MITag_Agreements:
                    if (viewController.ViewType == PageId.OptIn || viewController.ViewType == PageId.Discovery || IsAlertDisplaying ||
                        IsScanInProgress || Gotham_Common.BaseViewController.InWelcomeContent || IsAfuInProgress)
                        enabled = false;
                    else
                        enabled = true;
                    break;

                case MITag_DTOptIn:
                    if (viewController.ViewType == PageId.PII || viewController.ViewType == PageId.Discovery || IsAlertDisplaying ||
                        IsScanInProgress || Gotham_Common.BaseViewController.InWelcomeContent || IsAfuInProgress)
                        enabled = false;
                    else
                        enabled = true;
                    break;

                case MITag_CheckUpdates:
                    // Here the guard is whether the check-for-updates dialog is already presented,
                    // not which page is showing.
                    if (UpgradeApp.UpgradeAppViewController.CheckForUpdatesDialogPresented() || viewController.ViewType == PageId.Discovery || IsAlertDisplaying ||
                        IsScanInProgress || Gotham_Common.BaseViewController.InWelcomeContent || IsAfuInProgress)
                        enabled = false;
                    else
                        enabled = true;
                    break;

                case MITag_NotificationSettings:
                    if (viewController.ViewType == PageId.NotificationCenter || viewController.ViewType == PageId.Discovery || IsAlertDisplaying || IsScanInProgress || Gotham_Common.BaseViewController.InWelcomeContent || IsAfuInProgress)
                        enabled = false;
                    else
                    {
                        // The async login check runs on the thread pool and .Result blocks until
                        // it finishes, so this synchronous callback can use it. Logged-out users
                        // get a hidden, disabled item. If the earlier condition disables the item,
                        // Hidden keeps whatever value it last had.
                        if (Task.Run(async () => await IsLoggedIn()).Result)
                        {
                            menuItem.Hidden = false;
                            enabled = true;
                        }
                        else
                        {
                            menuItem.Hidden = true;
                        }
                    }
                    break;

                case MITag_AddSetupPrinter:
                    // Disabled on the Welcome, OptIn, PII, Discovery, Browser and DevicePicker
                    // pages, including DevicePicker, which is where this item navigates;
                    // InWelcomeContent is not consulted.
                    if (viewController.ViewType == PageId.Welcome || viewController.ViewType == PageId.OptIn || viewController.ViewType == PageId.PII ||
                        viewController.ViewType == PageId.Discovery || viewController.ViewType == PageId.Browser || viewController.ViewType == PageId.DevicePicker ||
                        IsAlertDisplaying || IsScanInProgress || IsAfuInProgress)
                        enabled = false;
                    else
                        enabled = true;
                    break;

                case MITag_SetupNewPrinter:
                    // Enabled only on Home, or on NoDeviceHome when no Afu is running. Example:
                    // Home with IsAfuInProgress true is still enabled, because the Afu flag only
                    // guards the NoDeviceHome branch.
                    if (viewController.ViewType == PageId.Home || (viewController.ViewType == PageId.NoDeviceHome && !IsAfuInProgress))
                        enabled = true;
                    else
                        enabled = false;
                    break;

                case MITag_Diagnose:
                    // Needs a selected device that is not remote-only, regardless of page; the
                    // null test comes first so Device is not read when nothing is selected.
                    if (viewController.SelectedDevice == null ||
                            viewController.SelectedDevice.Device.DeviceModel.IsRemoteOnly || IsAfuInProgress)
                    {
                        enabled = false;
                    }
                    else
                        enabled = true;
                    break;

                case MITag_ChooseDiffPrinter:
                    // Uses the same page list as AddSetupPrinter, but an Afu in progress does not
                    // disable it.
                    if (viewController.ViewType == PageId.Welcome || viewController.ViewType == PageId.OptIn || viewController.ViewType == PageId.PII ||
                        viewController.ViewType == PageId.Discovery || viewController.ViewType == PageId.Browser || viewController.ViewType == PageId.DevicePicker ||
                        IsAlertDisplaying || IsScanInProgress)
                        enabled = false;
                    else
                        enabled = true;
                    break;

                case MITag_InviteToPrint:
                    // Enabled only on Home or PrinterHome; busy flags are not checked.
                    if (viewController.ViewType == PageId.Home || viewController.ViewType == PageId.PrinterHome)
                        enabled = true;
                    else
                        enabled = false;
                    break;

                // Prototype menu entries are enabled unconditionally.
                case MITag_Reset:
                case MITag_Consume:
                case MITag_TestSetupNewPrinter:
                case MITag_AddTilesForTesting:
                case MITag_CreateQueue:
                case MITag_SolicitRating:
                case MITag_SolicitReview:
                    enabled = true;
                    break;
                case MITag_UninstallPSDrMonitor:
                    enabled = false;
                    break;
                default:
                    enabled = false;
                    break;
            }
            return enabled;
        }

        /// <summary>
        /// Returns false when there is no active logon service; otherwise the result comes from
        /// awaiting IsUserLoggedIn.
        /// </summary>
        private async Task<bool> IsLoggedIn()
        {
            ILogonService instance = LogonServiceActive.Instance;
            if (instance != null)
            {
                if (await instance.IsUserLoggedIn())
                {
                    return true;
                }
            }
            return false;
        }

        [Export("applicationWillHide:")]
        public override void WillHide(NSNotification notification)
        {
            // Stored in a static on BaseViewController so other code can tell the app was hidden;
            // WillUnhide resets it to None.
            BaseViewController.LastNSWinState = LAST_NSWIN_STATE.hide;
        }

        [Export("applicationWillUnhide:")]
        public override void WillUnhide(NSNotification notification)
        {
            BaseViewController.LastNSWinState = LAST_NSWIN_STATE.None;
        }


        // Outlets
        [Outlet]
        AppKit.NSMenuItem DiagnoseMenuItem { get; set; }

        private void HandleMigrationOfUpgradedApplication()
        {
            var versionData = UpgradeApp.UpgradeAppViewController.GetAppVersionString();

            // Since we migrated, Compare the app that was migrated to NOT the actual product's version.
            UpgradeApp.UpgradeAppModelUtils.SetDevOverrideAppVersionString(null);
        }

        /// <summary>
        /// Check for Updates Automatically
        /// </summary>
        public void AutoCheckForUpdates()
        {
            // The as cast yields null when no main controller exists or it is not a
            // ViewController, and that null is what the update check then receives.
            UpgradeApp.UpgradeAppViewController.AutoCheckForUpdatesAsync(this.GetMainViewController() as ViewController);
        }

        /// <summary>
        /// Check for Updates on a manual User-Initiated request.
        /// </summary>
        private void ManualCheckForUpdates()
        {
            // Reached from OnCheckForUpdates_Click; the controller is resolved the same way as for
            // the automatic check.
            UpgradeApp.UpgradeAppViewController.ManualCheckForUpdatesAsync(this.GetMainViewController() as ViewController);
        }


        /// <summary>
        /// Get the Main ViewController.
        ///
        /// Note: will be null until app launches.
        /// </summary>
        /// <returns>The Main ViewController</returns>
        private Gotham_Common.BaseViewController GetMainViewController()
        {
            // The cache is filled only with a non-null result, so calls made before the window
            // exists retry the lookup each time.
            if (_viewController != null)
                return _viewController;

            MainWindowController windowController = GetMainWindowController();
            if (windowController != null)
            {
                // If the content controller is not a BaseViewController, nothing is cached and
                // null is returned.
                _viewController = windowController.ContentViewController as Gotham_Common.BaseViewController;
                if (_viewController != null)
                    return _viewController;
            }

            return null;
        }

        /// <summary>
        /// Get the Main WindowController.
        ///
        /// Note: will be null until app launches.
        /// </summary>
        /// <returns>The Main WindowController</returns>
        private MainWindowController GetMainWindowController()
        {
            if (_windowController != null)
                return _windowController;

            // Walks the windows in order and returns the first whose controller is a
            // MainWindowController.
            for (int nItem = 0; nItem < NSApplication.SharedApplication.Windows.Length; nItem += 1)
            {
                MainWindowController windowCtrl = NSApplication.SharedApplication.Windows[nItem].WindowController as MainWindowController;
                if (windowCtrl != null)
                    return windowCtrl;
            }

            return null;
        }

        #region Actions
        /// <summary>
        /// Unlike the other navigation actions, this sends the command through SubviewController
        /// rather than to the main view controller itself.
        /// </summary>
        [Action("NotificationSettings_Click:")]
        void NotificationSettings_Click(NSObject sender)
        {
            var viewController = GetMainViewController();
            if (viewController != null)
                viewController.SubviewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.NotificationCenter, false));
        }

        [Action("OnAbout_Click:")]
        void OnAbout_Click(NSObject sender)
        {
            // Launch the About dialog as a ModalDialog
            var viewController = GetMainViewController();
            if (viewController != null)
            {
                // The About controller is presented as a modal window owned by the main view
                // controller, and only once that controller exists.
                var aboutCtrl = new About.AboutViewController();
					viewController.PresentViewControllerAsModalWindow(aboutCtrl);
            }
        }

        [Action("OnAddSetupPrinter_Click:")]
        void OnAddSetupPrinter_Click(NSObject sender)
        {
            var viewController = GetMainViewController();
            if (viewController != null)
                viewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.DevicePicker, false));
        }

        [Action("OnCheckForUpdates_Click:")]
        void OnCheckForUpdates_Click(NSObject sender)
        {
            this.ManualCheckForUpdates();
        }

        [Action("OnCreateQueue_Click:")]
        void OnCreateQueue_Click(NSObject sender)
        {
            // Requires an active logon service with an access code. The queue recreation runs as a
            // task that is not awaited, so the handler returns at once; otherwise an alert
            // explains that nobody is signed in.
            if (LogonServiceActive.Instance != null && LogonServiceActive.Instance.AccessCode != null)
            {
                Task.Run(async () => await GetMainViewController().RecreatePotgQueues(LogonServiceActive.Instance.UserId));
                return;
            }
            var alert = new NSAlert { MessageText = "Create POTG Queues", InformativeText = "It doesn't appear anybody is signed in." };
            alert.RunModal();
        }

        [Action("OnDiagnose_Click:")]
        void OnDiagnose_Click(NSObject sender)
        {
            var viewController = GetMainViewController();
            if (viewController != null)
            {
                // Meant to avoid confusions in case of moving to PII back after starting HPS diagonse flow
                viewController.ClearForwardStack();
                // Passes true as the second navigation argument, where the other menu navigations
                // pass false.
                viewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.HPSDiagnose, true));
            }
        }

        [Action("OnForgetThisPrinter_Click:")]
        async void OnForgetThisPrinter_Click(NSObject sender)
        {
            // The pattern match proceeds only when the main controller is a concrete
            // ViewController; as an async void handler it returns to the run loop at the await.
            if (GetMainViewController() is ViewController viewController)
                await viewController.ForgetThisPrinter("MENUSELECT");
        }

        [Action("OnInviteToPrint:")]
        void OnInviteToPrint(NSObject sender)
        {
            var viewController = GetMainViewController();
            if (viewController != null)
            {
                // Meant to avoid confusions in case of moving to PII back after starting PII flow
                viewController.ClearForwardStack();
                viewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.InviteToPrint, false));
            }
        }

        [Action("OnPersonalize_Click:")]
        void OnPersonalize_Click(NSObject sender)
        {
            var viewController = GetMainViewController();
            if (viewController != null)
                viewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.Oobe, false));
        }

        [Action("OnPii_Click:")]
        void OnPii_Click(NSObject sender)
        {
            var viewController = GetMainViewController();
            if (viewController != null)
                viewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.PII, false));
        }

        [Action("OnPrivacySettings_Click:")]
        void OnPrivacySettings_Click(NSObject sender)
        {
            var viewController = GetMainViewController();
            if (viewController != null)
                viewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.OptIn, false));
        }

        [Action("OnResetSelectedDevice_Click:")]
        void OnResetSelectedDevice_Click(NSObject sender)
        {
            // Delete the currently active PrinterCollection/Printer from local storage and force the app to recreate them.
            var viewController = GetMainWindowController();
            if (viewController != null)
            {
                viewController.ResetSelectedDevice();
            }
        }

        [Action("OnSelectDifferentPrinter_Click:")]
        void OnSelectDifferentPrinter_Click(NSObject sender)
        {
            var viewController = GetMainViewController();
            if (viewController != null)
                viewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.DevicePicker, false));
        }

        [Action("OnSendFeedbackClick:")]
        void OnSendFeedbackClick(NSObject sender)
        {
            // Go to the feedback page
            var viewController = GetMainViewController();
            if (viewController != null)
                viewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.CustomerFeedback, false));
        }

        [Action("OnSetupNewPrinter_Click:")]
        void OnSetupNewPrinter_Click(NSObject sender)
        {
            var viewController = GetMainViewController();
            if (viewController != null)
                viewController.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.Discovery, false, new global::Oobe.OOBE_LAUNCH_ARGS(OobeLaunchFrom.WebLinkDeviceCard, null, "")));
        }

        [Action("OnSolicitRating_Click:")]
            void OnSolicitRating_Click(NSObject sender)
            {
                // The null-conditional call makes the rating request a no-op until a main view
                // controller exists.
                GetMainViewController()?.SolicitRating();
            }

        [Action("OnSolicitReview_Click:")]
        void OnSolicitReview_Click(NSObject sender)
        {
            GetMainViewController()?.SolicitReview();
        }

        [Action("OnUninstallPSDrMonitor_Click:")]
        void OnUninstallPSDrMonitor_Click(NSObject sender)
        {
        }

        #endregion


        /// <summary>
        /// Disposes the Diagnose outlet and clears the property, so a second call finds null and
        /// does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (DiagnoseMenuItem != null)
            {
                DiagnoseMenuItem.Dispose();
                DiagnoseMenuItem = null;
            }
        }
    }
}
