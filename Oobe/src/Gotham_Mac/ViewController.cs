/*
 * Root view controller of the main window: it starts the app, switches between pages and shows the
 * device-authentication prompts. On its first appearance, InitContainer builds the shared services
 * from the window controller's container. ViewDidAppear then sets up the server settings, logon
 * service and cloud URLs, and chooses the first page: welcome/consent, a no-internet modal, or the
 * startup page. HandleNavigationCommand is the central router. It loads a storyboard controller
 * for each PageId, shows it with DisplaySubview, sets the title bar, pushes the page on the back
 * stack and refreshes the back/forward buttons. Requests from subviews arrive through
 * HandleSubViewCommandRequest, and auth prompts go through _promptSequeMap and PrepareForSegue,
 * which share _authVm and _authPromptViewController.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

using AppKit;
using CoreGraphics;
using DeviceAuthentication;
using DryIoc;
using Foundation;
using Gotham_Common;
using Gotham_Mac.DeviceAuthentication;

using IXVEVO.AppTracking.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.ExtensionsVm.Agreements.Consents;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.ExtensionsVm.JWebVms;
using IXVEVO.ExtensionsVm.MainPage;
using IXVEVO.ExtensionsVm.PrinterControlContentVm;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.ExtensionsVm.SupportVm;
using IXVEVO.ExtensionsVm.VirtualAlerts;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication;
using IXVEVO.SuppliesSubscription.Abstractions;
using HPResourceInstance.Abstractions;

namespace Gotham_Mac {
	/// <summary>
	/// The Register attribute exposes the class to the Objective-C runtime under this name, so the
	/// storyboard can create it through the handle constructor.
	/// </summary>
	[Register ("ViewController")]
	public class ViewController : BaseViewController {
		/// <summary>
		/// Feature key passed to IsCustomFeatureEnabled in ViewDidAppear to set _testMacRating;
		/// with no developer settings the flag stays false.
		/// </summary>
		public const string IsTestMacRating = "IsTestMacRating";
		/// <summary>
		/// AppKit calls ViewDidAppear every time the view reappears, so this flag limits the
		/// startup sequence to the first call.
		/// </summary>
		private bool _appeared = false;
		/// <summary>
		/// Static, so it is shared by all instances; every navigation to MainArea replaces it with
		/// a newly created home page controller.
		/// </summary>
		private static MainPage.HomePageViewController _homepageViewController;
		/// <summary>
		/// The auth prompt on screen, or null. While it is non-null, a DeviceAuth command can only
		/// hide the prompt, never show a second one. It is set in PrepareForSegue or
		/// SetActiveAuthPrompt and cleared on dismissal or by ClearActiveAuthPrompt.
		/// </summary>
		private BaseAuthViewController _authPromptViewController = null;
		/// <summary>
		/// View model from the latest DeviceAuth command. PrepareForSegue hands it to the prompt,
		/// so it must be assigned before PerformSegue runs.
		/// </summary>
		private DeviceAuthenticationVm _authVm;
		/// <summary>
		/// Grey overlay added while an auth prompt is shown; it is removed and nulled when the
		/// prompt is hidden.
		/// </summary>
		private NSView _authOverlay;
		/// <summary>
		/// Written by RefreshPrinterCards and ReloadMainPage; the last call wins.
		/// </summary>
		private bool _forceRefreshCards = false;
		/// <summary>
		/// The no-internet modal's content controller and its window controller, both captured in
		/// PrepareForSegue; the window controller dismisses the modal once connectivity returns.
		/// </summary>
		private NoInternetModalViewController _noInternetVC;
		private NSWindowController _noInternetWC;
		private bool _waitingForData = false;
		/// <summary>
		/// Sheets registered by subviews through AddSheetToDismiss; every navigation except to
		/// MainArea dismisses and removes them.
		/// </summary>
		private List<NSViewController> _sheetsToDismiss = new List<NSViewController>();
		/// <summary>
		/// Static, so command-line arguments are logged once per process even if another instance
		/// of this controller is created.
		/// </summary>
		private static bool handledCmdLineFlag;
		private Timer _networkStatusTimer;
		/// <summary>
		/// Maps each auth view model property name (sent as DeviceAuthCommandArgs.AuthType) to a
		/// segue identifier; several property names share one segue.
		/// </summary>
		private Dictionary<string, string> _promptSequeMap;
		/// <summary>
		/// Holds a directory-creation failure until the logger exists, because the folders are
		/// created before logging is initialised.
		/// </summary>
		private Exception _directoryCreationException;

		/// <summary>
		/// Exported so Cocoa bindings can observe it; StartupMainPage sets it to true.
		/// </summary>
		[Export ("WaitingForData")]
		public bool WaitingForData {
			get { return _waitingForData; }
			set {
				// The Will/DidChange pair brackets the store so key-value observers are notified;
				// it fires even when the new value equals the old one.
				this.WillChangeValue ("WaitingForData");
				_waitingForData = value;
				this.DidChangeValue ("WaitingForData");
			}
		}

		private PageId _initialSettingsPage;
		/// <summary>
		/// Exported with the same key-value notifications as WaitingForData; the MyPrinter
		/// navigation case reads and writes it.
		/// </summary>
		[Export ("InitialSettingsPage")]
		public PageId InitialSettingsPage {
			get { return _initialSettingsPage; }
			set {
				this.WillChangeValue ("InitialSettingsPage");
				_initialSettingsPage = value;
				this.DidChangeValue ("InitialSettingsPage");
			}
		}

		/// <summary>
		/// Called by the storyboard with the native handle. DeviceAuth commands whose AuthType is
		/// not a key in this map are ignored.
		/// </summary>
		public ViewController (nint handle) : base (handle) {
			// initialize NSViewController from scripted UI
			_promptSequeMap = new Dictionary<string, string> { { "ShowPasswordUi", "AuthPasswordSegue" },
														   { "ShowPinLabelUi", "AuthPinSegue" },
														   { "ShowPushButtonUi", "AuthPushSegue" },
														   { "ShowPushButtonSessionBlockedUi", "AuthFatalErrorSegue" },
														   { "ShowPushButtonCancelConfirmUi", "AuthRecoverableErrorSegue" },
														   { "ShowTryAgainUi", "AuthTryAgainSegue" },
														   { "ShowFatalErrorUi", "AuthFatalErrorSegue" },
														   { "ShowLockOutUi", "AuthLockoutSegue" },
														   { "ShowAcceptUnvalidatedCertUi", "AuthRecoverableErrorSegue" },
														   { "ShowCreateAdminPasswordUi", "AuthCreateAdminPasswordSegue" },
														   { "ShowEnterAdminPasswordUi", "AuthEnterAdminPasswordSegue" }
															};
		}

		public override void ViewDidLoad () {
			// Do any additional setup after loading the view.
			base.ViewDidLoad ();
			// Starts with an empty dictionary, so later lookups find no queues until entries are
			// added.
			PotgQueues = new Dictionary<string, List<string>> ();
		}

		public override void ViewWillAppear () {
			// Set the color of the background of the View Controller.
			base.ViewWillAppear ();
			// The view size at first layout is kept as the minimum window size.
			_minWidth = View.Frame.Width;
			_minHeight = View.Frame.Height;

			// If the window extends below or above the screen's visible frame (the area without
			// menu bar and Dock), its height is clamped to the visible height and it is centred
			// vertically. Example: visible Y = 80 and height = 800, window height 600 starting
			// below Y = 80: height stays 600 and yOrigin = 80 + (800 − 600) / 2 = 180. X and width
			// are kept.
			NSScreen screen = View.Window.Screen;
			if ((View.Window.Frame.Y < screen.VisibleFrame.Y || View.Window.Frame.Bottom > screen.VisibleFrame.Bottom)) {
				double height = Math.Min ((double)View.Window.Frame.Height, (double)screen.VisibleFrame.Height);
				double yOrigin = (double)screen.VisibleFrame.Y + ((double)screen.VisibleFrame.Height - height) / 2.0;
				View.Window.SetFrame (new CGRect (View.Window.Frame.X, yOrigin, View.Window.Frame.Width, height), true);
			}

			// Needed for auth overlay if the bkgd is not white
			View.WantsLayer = true;
			// A white layer background is set once the view is layer-backed.
			View.Layer.BackgroundColor = NSColor.White.CGColor;
			// The title text is hidden because page titles are drawn through
			// _windowController.SetTitlebar.
			View.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
		}

		/// <summary>
		/// An async void override: AppKit does not wait for it, and exceptions are not returned to
		/// a caller. The order matters. InitContainer must finish first because every later step
		/// uses the services it resolves. Server conventions must exist before the cloud URLs and
		/// data collector read them.
		/// </summary>
		public override async void ViewDidAppear () {
			base.ViewDidAppear ();

			if (!_appeared) {
				string consentsUrl;
				_appeared = true;
				await InitContainer ();

				// noInternet passed to Init is false only when GetOsVersion reports 1015 or
				// higher; otherwise it stays true.
				bool noInternet = true;
				if (SysUtils.GetOsVersion () >= 1015) {
					noInternet = false;
				}
				CommonConventionsPerServer.Init (_devSettings, _systemInfo, noInternet);
				// The HTTP provider is attached to the singleton that Init just created, so this
				// must follow Init.
				CommonConventionsPerServer.Singleton.SetHttpProvider (TheContainer.Resolve<IHttpProvider> ());
				IHPSystemUtilities systemUtilities = TheContainer.Resolve<IHPSystemUtilities> ();
				// Crash tracking starts on the thread pool and is not awaited, so startup goes on
				// without waiting for it to initialise.
				_ = Task.Run (async () => {
					string key = CommonConventionsPerServer.Singleton.AZURE_APPCONFIG_CONN_STR;
					await IXVEVO.CrashTracker.SmartCrashTracker.Instance.InitializeAsync (systemUtilities, key, _logHelper, "osx", TrackerSingleton.GetUserOptIn ());
				});

				// The logon service receives the internet availability as it is at this moment.
				await InitializeLogonService (_connectionHelper.IsInternetAvailable (""));
				// Cloud API base URLs are copied from the server conventions initialised above, so
				// they follow the active server stack.
				_deviceManager.CloudDeviceManager.DeviceApiBaseUrl = CommonConventionsPerServer.Singleton.STRATUS_DEVICE_API_URL;
				_deviceManager.CloudDeviceManager.SecurityMgrApiBaseUrl = CommonConventionsPerServer.Singleton.STRATUS_SECURITYMGR_API_URL;
				_deviceManager.CloudDeviceManager.HpsmartApiBaseUrl = CommonConventionsPerServer.Singleton.HPSMARTCOM_API2_BASEURL;
				await InitializeAppCapabilities ();
				// The title bar gets this controller's toolbar items before any page is chosen.
				_windowController.SetTitlebar (ToolbarItems, IXVEVO.Jarvis.SysUtils.SystemInfoStatic.GetAppName (), "");
				HandleCmdLine ();

				// The "notify" default is a one-shot: it is removed before navigating, so the next
				// launch takes the normal path. This branch also skips the agreements check and
				// data collector setup.
				string notify = NSUserDefaults.StandardUserDefaults.StringForKey ("notify");
				if (notify == "true") {
					NSUserDefaults.StandardUserDefaults.RemoveObject ("notify");
					// This class's switch has no case for RetrySelectPrinter, so the call only
					// dismisses sheets, updates tracking and refreshes the navigation buttons.
					HandleNavigationCommand (this, new NavigationCommandArgs (PageId.RetrySelectPrinter));
				} else {
					_testMacRating = _devSettings != null ? _devSettings.IsCustomFeatureEnabled (IsTestMacRating) : false;

					// Whether this launch is the first run after an upgrade; it selects the
					// AppUpgrade user type below and triggers DoUpgradeTasks.
					InUpgradeFlow = UpgradeApp.UpgradeAppModelUtils.RunningNewlyUpgradedApp (_appSettings, _logHelper);
					if (InUpgradeFlow) {
						await DoUpgradeTasks ();
					}
					ISystemInfo systemInfo = TheContainer.Resolve<ISystemInfo> ();
					IHttpProvider http = TheContainer == null ? null : TheContainer.Resolve<IHttpProvider> ();
					AgreementsPageViewModel AgreementsVm = new AgreementsPageViewModel (systemInfo, http, _appSettings, _deviceManager, _deviceManager?.Logger);

					// Agreement settings are read from the shared settings XML; the user type
					// depends on whether this is an upgrade or a fresh install.
					await AgreementsVm.InitializeSettings (_appVersionCurrent, _appSettings, "HPSmartSettings.xml",
														   ContentType.AgreementContent,
														   InUpgradeFlow ? UserType.AppUpgrade : UserType.FreshInstall,
														   new MacShellTitleBar (),
														   _connectionHelper);

					AgreementsVm.StartTime = _start;
					ConsentsVm consentsVm = AgreementsVm.ConsentsVm;

					// First-launch completion is judged against the version recorded at the
					// previous launch, which InitContainer trimmed into _appVersionAtStartup.
					bool firstLaunchComplete = await AgreementsVm.IsFirstLaunchComplete (InUpgradeFlow, _appVersionAtStartup);

					bool shouldShowConsents = false;
					bool retargetedOptinFlow = await _settingsHelper.GetSettingAsBool ("RetargetedOptinFlow");
					// Results come back through callbacks. shouldShowConsents is captured by the
					// lambda and holds its final value once the await completes.
					await consentsVm.ShouldShowConsents (InUpgradeFlow, retargetedOptinFlow, (val) => shouldShowConsents = val, (url) => consentsUrl = url);

					AppDelegate appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
					bool newDefaults = false;
					// Pages are chosen in this priority order. Unfinished first launch goes to
					// WelcomeContent. Required consents also go to WelcomeContent. No internet
					// opens the modal segue. Otherwise StartupMainPage runs. Only the two welcome
					// branches trigger the automatic update check.
					if (!firstLaunchComplete || newDefaults) {
						_logHelper?.LogInfo (LogLevel.Info, "Navigating to WelcomeContent because agreementsVm.IsFirstLaunchComplete() returned true.");
						IsLegacyUser = false;
						HandleNavigationCommand (this, new NavigationCommandArgs (PageId.WelcomeContent));
						appDelegate.AutoCheckForUpdates ();
					} else if (shouldShowConsents) {
						_logHelper?.LogInfo (LogLevel.Info, "Navigating to WelcomeContent because agreementsVm.ShowWelcomeContent returned true.");
						HandleNavigationCommand (this, new NavigationCommandArgs (PageId.WelcomeContent));
						appDelegate.AutoCheckForUpdates ();
					} else if (_connectionHelper != null && !_connectionHelper.IsInternetAvailable ("")) {
						// check internet connection here and load Home  page if successful
						PerformSegue ("NoInternetSegue", this);
					} else {
						// StartupMainPage also lands on WelcomeContent, but with WaitingForData
						// set.
						_logHelper?.LogInfo (LogLevel.Info, "Calling StartupMainPage().");
						StartupMainPage ();
					}

					// The data collector is set up after the first page is chosen, whichever
					// branch ran, using the stored id and client ids from the server conventions.
					string alpacaId = await _settingsHelper.GetSettingAsString ("AlpacaId");
					string jarvisTmClientId = CommonConventionsPerServer.Singleton.JARVIS_TM_CLIENT_ID;
					string dataValveClientId = CommonConventionsPerServer.Singleton.DATAVALVE_CLIENT_ID;
					DataCollector.Instance.Initialize (alpacaId, jarvisTmClientId, dataValveClientId, "desktop", null, _devSettings, _logHelper);
					DataCollector.Instance.DeviceManager = _deviceManager;
				}
			}
		}

		public void CleanupOnShutdown () { }

		/// <summary>
		/// Only runs in the upgrade flow. The user counts as legacy when the logon service exists
		/// and its access code is null or empty; without a logon service IsLegacyUser is left
		/// unchanged. Then every top-level .log file in local storage is deleted, and a failed
		/// delete propagates to ViewDidAppear.
		/// </summary>
		private async Task DoUpgradeTasks () {
			if (LogonServiceActive.Instance != null) {
				IsLegacyUser = string.IsNullOrEmpty (LogonServiceActive.Instance.AccessCode);
			}

			// Delete old logs
			string LogFolder = _fileSystem.GetLocalStorageFolderPath ();
			foreach (string f in Directory.EnumerateFiles (LogFolder, "*.log", SearchOption.TopDirectoryOnly))
				File.Delete (f);

			await Task.Delay (0);
		}

		/// <summary>
		/// Logs the chosen-printer launch argument, or its absence, at Always level; the static
		/// flag makes later calls do nothing.
		/// </summary>
		private void HandleCmdLine () {
			if (!handledCmdLineFlag) {
				AppArgChosenPrinter ChosenPrinterArgument = AppArgs.GetAppArgFor_hpprintercontrol ();
				IXVEVO.Jarvis.Logger.ILogHelper logHelper = TheContainer.Resolve<IXVEVO.Jarvis.Logger.ILogHelper> ();
				if (ChosenPrinterArgument != null) {
					if (logHelper != null) {
						logHelper.LogInfo (LogLevel.Always, () => { return "*** HandleCmdLine: " + ChosenPrinterArgument.Description (); });
					}
					string printerMakeModel = ChosenPrinterArgument.MakeAndModel;
				} else {
					if (logHelper != null) {
						logHelper.LogInfo (LogLevel.Always, () => { return "*** HandleCmdLine: NO 'chosen-printer' ARG SENT"; });
					}
				}
				// Set whether or not an argument was found, so the check happens once per process.
				handledCmdLineFlag = true;
			}
		}

		/// <summary>
		/// Sets WaitingForData, notifying observers, before showing WelcomeContent. It is called
		/// both from startup and when the no-internet modal reports a connection.
		/// </summary>
		public void StartupMainPage () {
			WaitingForData = true;
			HandleNavigationCommand (this, new NavigationCommandArgs (PageId.WelcomeContent));
		}

		/// <summary>
		/// Sets the selected device to be used throughout the app.
		/// </summary>
		/// <param name="selectedDevice">The device model to be set.
		/// Pass in null to "deselect".</param>
		public bool SetSelectedDevice (DeviceModel selectedDevice) {
			// Missing helpers are filled in only when null, so a device that already has a
			// connection helper or status object keeps it. A null argument skips this and
			// deselects. The method always returns true.
			if (selectedDevice != null) {
				if (selectedDevice.Device.ConnectionHelper == null) {
					selectedDevice.Device.ConnectionHelper = _connectionHelper;
				}
				if (selectedDevice.Device.PrinterStatus == null) {
					selectedDevice.Device.PrinterStatus = _deviceManager.CreateDeviceStatus ();
				}
			}

			SelectedDevice = selectedDevice;
			if (SelectedDevice != null) {
				// Starts the status and supplies refresh for the new device; it is skipped when
				// deselecting.
				InitSelectedDevice ();
			}

			if (SubviewController != null) {
				// The current subview gets the same device so it stays in step with this
				// controller.
				SubviewController.SelectedDevice = SelectedDevice;
			}

			// Update datacollector of printer changed
			if (SelectedDevice != null) {
				// The data collector is told about every change, including a deselection, which it
				// receives as null.
				DataCollector.Instance.PrinterChangedAction (SelectedDevice.Device.DeviceModel);
			} else {
				DataCollector.Instance.PrinterChangedAction (null);
			}

			_logHelper?.LogInfo (LogLevel.Info, () => { return "Selected Device is " + ((selectedDevice != null) ? selectedDevice.DisplayName : "null"); }, true);
			return true;
		}

		/// <summary>
		/// The menu is rebuilt on every device change, so the share item's Enabled state follows
		/// HasSelectedDevice.
		/// </summary>
		protected override void OnSelectedDeviceChanged () {
			CustomizeMenu (_devSettings);
		}

		/// <summary>
		/// Sets the selected device to be used throughout the app.
		/// Called when selected device changes or when need for a device reinitialization arises
		/// </summary>
		private void InitSelectedDevice () {
			// Requests fresh supplies before the refresh below and updates the display name to the
			// installed name.
			SelectedDevice.Device.ShouldGetNewSupplies = true;
			UpdateDisplayNameToInstalled (SelectedDevice.Device.DeviceModel);
			// The refresh is queued on the main thread and runs later, so SelectedDevice is
			// checked again in case it was cleared meanwhile. Status is refreshed before supplies.
			BeginInvokeOnMainThread (async () => {
				if (SelectedDevice != null) {
					await SelectedDevice.Device.UpdateDeviceStatus (false);
					await SelectedDevice.Device.UpdateDeviceSupplies ();
				}
			});
		}

		/// <summary>
		/// Clears the selection and the saved device list, then deselects and returns home. The
		/// save is not awaited, so navigation happens while it may still be running.
		/// </summary>
		public void ResetPersistedDevices () {
			_deviceManager.SelectedItem = null;
			_deviceManager.AppUserDevices.Clear ();

			_deviceManager.SaveApplicationDevicesAsync ();

			SetSelectedDevice (null);
			HandleNavigationCommand (this, new NavigationCommandArgs (PageId.MainArea));
		}

		/// <summary>
		/// Arguments that are not NavigationCommandArgs leave cmd as None, which reaches the
		/// default case. Nothing is pushed then, but sheets are still dismissed and the buttons
		/// refreshed.
		/// </summary>
		public override void HandleNavigationCommand (object sender, EventArgs e) {
			bool processed = true;
			PageId cmd = PageId.None;
			NavigationCommandArgs args = e as NavigationCommandArgs;
			if (args != null) {
				cmd = args.Command;
				bool stackNav = args.StackNav;
				_logHelper?.LogInfo (LogLevel.Info, () => { return String.Format ("Attempting to navigate from {0} to {1}", ViewType, cmd); });
			}
			if (cmd != PageId.MainArea) {
				// A copy of the list is iterated so entries can be removed inside the loop.
				foreach (NSViewController sheet in _sheetsToDismiss.ToArray ()) {
					DismissViewController (sheet);
					_sheetsToDismiss.Remove (sheet);
				}
			}

			if (TrackerSingleton.Instance != null) {
				// Analytics report MyPrinter as PrinterInformation and clear AppFlow for MainArea.
				// Example: navigating to HelpCenter sets AppFlow to "HelpCenter" on the main
				// thread.
				string pageId = cmd == PageId.MyPrinter ? PageId.PrinterInformation.ToString () : cmd.ToString ();
				BeginInvokeOnMainThread (() => { TrackerSingleton.Instance.AppFlow = cmd != PageId.MainArea ? pageId : null; });
			}
			else
			{
				_logHelper?.LogInfo (LogLevel.Info, "TrackerSingleton.Instance is null");
			}
			// Each case creates a new controller from its storyboard identifier and shows it.
			// processed records whether DisplaySubview succeeded and decides the back-stack push
			// below. The casts throw if an identifier maps to another controller type.
			switch (cmd) {
			case PageId.WelcomeContent:
				// InWelcomeContent is set here; this method never resets it.
				InWelcomeContent = true;
				InformedConsentViewController inco = (InformedConsentViewController)NSStoryboard.FromName ("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("InformedConsentID");
				processed = DisplaySubview (inco, cmd, View);
				_windowController.SetTitlebar (inco.ToolbarItems, inco.Name, "");
				break;

			case PageId.PersonalizeTilesPrivacy:
				PrivacyViewController pvc = (PrivacyViewController)NSStoryboard.FromName ("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("PrivacyViewID");
				processed = DisplaySubview (pvc, cmd, View);
				_windowController.SetTitlebar (pvc.PrivacyToolbarItems, pvc.Name, "");
				break;

			case PageId.SmbChecklist:
				Gotham_Mac.WelcomeContent.Views.SMBWelcomeCheckListViewController swvc = (Gotham_Mac.WelcomeContent.Views.SMBWelcomeCheckListViewController)NSStoryboard.FromName ("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("SmbChecklistID");
				processed = DisplaySubview (swvc, cmd, View);
				_windowController.SetTitlebar (swvc.ToolbarItems, swvc.Name, "");
				break;

			case PageId.AccountsNotification:
			case PageId.AccountsSignIn:
				Gotham_Mac.WelcomeContent.Views.JWebViewController jWebViewController = (Gotham_Mac.WelcomeContent.Views.JWebViewController)NSStoryboard.FromName ("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("JWebViewID");
				jWebViewController.PageID = cmd.ToString ();
				processed = DisplaySubview (jWebViewController, cmd, View);
				_windowController.SetTitlebar (jWebViewController.NotificationToolbarItems, jWebViewController.Name, "");
				break;

			case PageId.PotgConsent:
			case PageId.ManagePrivacy:
				ManagePrivacyViewController manageprivacy = (ManagePrivacyViewController)NSStoryboard.FromName ("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("ManagePrivacyID");
				// One controller serves both pages; PageContext tells it which one it is showing.
				manageprivacy.PageContext = cmd;
				processed = DisplaySubview (manageprivacy, cmd, View);
				_windowController.SetTitlebar (manageprivacy.ToolbarItems, manageprivacy.Name, "");
				break;

			case PageId.PrivacyLearnMore:
				PrivacyLearnMoreViewController pvmCtrl = (PrivacyLearnMoreViewController)NSStoryboard.FromName ("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("PrivacyLearnMoreID");
				processed = DisplaySubview (pvmCtrl, cmd, View);
				_windowController.SetTitlebar (pvmCtrl.ToolbarItems, pvmCtrl.Name, "");
				// Learn More clears the forward history.
				_forwardStack.Clear ();
				break;

			case PageId.FeedbackPage:
				Gotham_Mac.WelcomeContent.Views.CustomerFeedbackViewController feedbackCtrl = (Gotham_Mac.WelcomeContent.Views.CustomerFeedbackViewController)NSStoryboard.FromName ("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("FeedbackID");
				processed = DisplaySubview (feedbackCtrl, cmd, View);
				// This page shows the app name in the title rather than the controller's own name.
				_windowController.SetTitlebar (feedbackCtrl.FeedbackToolbarItems, AppName, "");
				break;

			case PageId.PiiConsent:
				PiiViewController pvmPiiCtrl = (PiiViewController)NSStoryboard.FromName ("WelcomeContent", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("PiiConsentID");
				processed = DisplaySubview (pvmPiiCtrl, cmd, View);
				_windowController.SetTitlebar (pvmPiiCtrl.ToolbarItems, AppName, "");
				break;

			case PageId.MainArea:
				// MainArea always gets a fresh home page controller, stored in the static field,
				// and passes an extra true to DisplaySubview.
				_homepageViewController = (MainPage.HomePageViewController)NSStoryboard.FromName ("MainPage", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("HomePageID");
				processed = DisplaySubview (_homepageViewController, cmd, View, true);
				_windowController.SetTitlebar (_homepageViewController.ToolbarItems, AppName, "");
				break;

			case PageId.DevicePicker:
				DevicePicker.PickerViewController picker = (DevicePicker.PickerViewController)NSStoryboard.FromName ("Picker", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("PickerID");
				// Picking a device selects it and returns home; each new picker instance gets its
				// own handler.
				picker.DeviceSelected += (DeviceModel device) => {
					SetSelectedDevice (device);
					HandleNavigationCommand (this, new NavigationCommandArgs (PageId.MainArea));
				};
				processed = DisplaySubview (picker, cmd, View);
				// Only with a launch argument is the back stack trimmed to its bottom entry. The
				// push after the switch then leaves two entries. Example: [MainArea, OOBEWizard,
				// DevicePicker] becomes [MainArea], then [MainArea, DevicePicker], so Back returns
				// to MainArea.
				if (args is not null && args.Arg is not null) {
					// DisplaySubview() calls OnNavigatedTo(), but we need some data to know /how/ to navigate to the picker page.
					// Hackish, but we need to pass this along so the picker knows why it's being navigated to.
					if (args.Arg is IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeExtCommandEventArgs oobeExtArgs) {
						picker.LastPageID = oobeExtArgs.MacOobeLastPageID;
					}

					// pop until the first one then /re/-add this page so we don't end up with stacked instances of the picker
					while (_backStack.Count > 1) {
						_ = _backStack.Pop ();
					}
					picker.OnNavigatedTo (args.Arg);
				}
				// The picker receives the current device after it is displayed.
				picker.SelectedDevice = SelectedDevice;
				_windowController.SetTitlebar (picker.ToolbarItems, AppName, "");
				DevicePickerVisited = true;
				break;

			case PageId.DeviceSelectNoPrinters:
				DevicePicker.PickerNoPrinterViewController noPrinterPicker = (DevicePicker.PickerNoPrinterViewController)NSStoryboard.FromName ("Picker", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("NoPrinterPickerID");
				processed = DisplaySubview (noPrinterPicker, cmd, View);
				// OnNavigatedTo receives the argument only when one was supplied; otherwise the
				// page relies on DisplaySubview alone.
				if (args is not null && args.Arg is not null)
					noPrinterPicker.OnNavigatedTo (args.Arg);
				_windowController.SetTitlebar (noPrinterPicker.ToolbarItems, noPrinterPicker.Name, "");
				break;

			case PageId.DeviceSelectNoNetwork:
				DevicePicker.PickerNoNetworkViewController noNetPicker = (DevicePicker.PickerNoNetworkViewController)NSStoryboard.FromName ("Picker", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("NoNetworkPickerID");
				processed = DisplaySubview (noNetPicker, cmd, View);
				if (args is not null && args.Arg is not null)
					noNetPicker.OnNavigatedTo (args.Arg);
				_windowController.SetTitlebar (noNetPicker.ToolbarItems, noNetPicker.Name, "");
				break;

			case PageId.DeviceSelectNoWifiBluetooth:
				DevicePicker.PickerNoWifiBluetoothViewController noWifiPicker = (DevicePicker.PickerNoWifiBluetoothViewController)NSStoryboard.FromName ("Picker", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("NoWifiBluetoothPickerID");
				processed = DisplaySubview (noWifiPicker, cmd, View);
				if (args is not null && args.Arg is not null)
					noWifiPicker.OnNavigatedTo (args.Arg);
				_windowController.SetTitlebar (noWifiPicker.ToolbarItems, noWifiPicker.Name, "");
				break;

			case PageId.MyPrinter:
				BaseViewController subViewController = (BaseViewController)NSStoryboard.FromName ("Settings", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("MyPrinterID");
				processed = DisplaySubview (subViewController, cmd, View);
				// The device is assigned after DisplaySubview, so it is not yet set during
				// display.
				subViewController.SelectedDevice = SelectedDevice;
				if (this.InitialSettingsPage == PageId.None)
					this.InitialSettingsPage = PageId.MyPrinterAlerts;
				this.InitialSettingsPage = PageId.None;
				_windowController.SetTitlebar (subViewController.ToolbarItems, subViewController.Name, "");
				break;

			case PageId.OOBEWizard:
				// The command args object is created first so the launch arguments below can be
				// copied into it.
				global::Oobe.OobeWizardViewController oobe = (global::Oobe.OobeWizardViewController)NSStoryboard.FromName ("OobeWizard", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("OobeWizardID");
				oobe.SelectedDevice = SelectedDevice;
				oobe.CreateOobeCommandEventArgs(new MacShellTitleBar());

				// args.Arg is cast directly to the OOBE launch arguments type, so any other type
				// throws InvalidCastException. The inner argument is read with as and is null when
				// it is not extension args.
				if (args.Arg != null) {

					var macArgs = (global::Oobe.OOBE_LAUNCH_ARGS)args.Arg;

					var extOobeArgs = macArgs.Arg as IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeExtCommandEventArgs;

					oobe.OobeCommandArgs.LaunchFrom = macArgs.LaunchFrom.ToString ();
					// ContinueFrom is copied only when it differs from the empty string.
					if (macArgs.ContinueFrom != string.Empty) {
						oobe.OobeCommandArgs.ContinueFrom = macArgs.ContinueFrom;
						_logHelper.LogInfo (LogLevel.Info, () => { return "OobeCommandArgs Continue From " + oobe.OobeCommandArgs.ContinueFrom; });
					}
					if (macArgs.Arg != null) {
						// Each launch source fills different fields. Legacy and onboarding
						// launches copy the id and onboarding type, and Welcome forces a
						// self-transfer. A tile launch needs a DeviceFunctionVm. Picker, main page
						// and beaconing launches record the chosen device.
						if (macArgs.LaunchFrom == IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.LegacyOwsLaunch ||
							macArgs.LaunchFrom == IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.UserOnboardingFlow) {
							oobe.OobeCommandArgs.AlpacaId = extOobeArgs.AlpacaId;
							oobe.OobeCommandArgs.onBoardingType = extOobeArgs.onBoardingType;
						} else if (macArgs.LaunchFrom == IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.LegacyOwsWelcome) {
							oobe.OobeCommandArgs.onBoardingType = OwsSetupOnboardingType.PrinterOwnershipSelfTransfer;
							oobe.OobeCommandArgs.AlpacaId = extOobeArgs.AlpacaId;
						} else if (macArgs.LaunchFrom == IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.StartFromTile) {
							var	dev = macArgs.Arg as DeviceFunctionVm;
							if (dev != null) {
								oobe.OobeCommandArgs.onBoardingType = OwsSetupOnboardingType.GenericClaimQueue;
								oobe.OobeCommandArgs.lockedTile = dev;
								oobe.OobeCommandArgs.AlpacaId = _alpacaGuidSetting;
							} else {
								// Nothing in this method catches this, so the wizard is not shown
								// and nothing is pushed.
								throw new ArgumentNullException ("functionVm", "A DeviceFunctionVm is required for user onboarding.");
							}
						} else if (macArgs.LaunchFrom == IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.PrinterPicker ||
								   macArgs.LaunchFrom == IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.MainPage) {
								var device = macArgs.Arg as SmartAppDeviceDataContract;
							if (device != null) {
								oobe.OobeCommandArgs.DevicePicked = device;
							}
						} else if (macArgs.LaunchFrom == IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeLaunchFrom.BeaconingOobe) {
							var device = macArgs.Arg as SmartAppDeviceDataContract;
							if (device != null) {
								oobe.OobeCommandArgs.BeaconingDevicePicked = device;
							}
						}
					}
					_logHelper.LogInfo (LogLevel.Info, () => { return "Oobe launched from " + oobe.OobeCommandArgs.LaunchFrom + " : device = " + (oobe.OobeCommandArgs.DevicePicked != null ? oobe.OobeCommandArgs.DevicePicked.DisplayName : "null"); });
				}
				// Same completion handling as the picker: select the reported device, then go
				// home.
				oobe.DeviceSelected += (DeviceModel device) => {
					SetSelectedDevice (device);
					HandleNavigationCommand (this, new NavigationCommandArgs (PageId.MainArea));
				};
				oobe.OobeTestMode = false;
				// processed keeps its initial true here, so OOBEWizard is pushed on the back
				// stack.
				DisplaySubview (oobe, cmd, View);
				_windowController.SetTitlebar (oobe.ToolbarItems, oobe.Name, "");
				break;

			case PageId.HelpCenter:
				Gotham_Mac.HelpCenter.HelpCenterViewController helpCenter = (Gotham_Mac.HelpCenter.HelpCenterViewController)NSStoryboard.FromName ("HelpCenter", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("HelpCenter");
				processed = DisplaySubview (helpCenter, cmd, View);
				helpCenter.SelectedDevice = SelectedDevice;
				_windowController.SetTitlebar (helpCenter.HelpCenterToolbarItems, helpCenter.Name, "");
				break;

			case PageId.Notifications:
				// Notifications and supplies reuse one dashboard controller; DashType is set
				// before display so the right kind is shown.
				DashboardViewController notificationViewController = (DashboardViewController)NSStoryboard.FromName ("Dashboards", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("DashboardId");
				notificationViewController.DashType = DashboardType.AccountsNotification;
				processed = DisplaySubview (notificationViewController, cmd, View);
				notificationViewController.SelectedDevice = SelectedDevice;
				_windowController.SetTitlebar (notificationViewController.ToolbarItems, notificationViewController.Name, "");
				break;

			case PageId.SupplyDetail:
				DashboardViewController supplyControl = (DashboardViewController)NSStoryboard.FromName ("Dashboards", NSBundle.MainBundle).InstantiateControllerWithIdentifier ("DashboardId");
				supplyControl.DashType = DashboardType.Supplies;
				processed = DisplaySubview (supplyControl, cmd, View);
				supplyControl.SelectedDevice = SelectedDevice;
				_windowController.SetTitlebar (supplyControl.ToolbarItems, supplyControl.Name, "");
				break;

			case PageId.InviteToPrint:
			case PageId.Share:
				// Sharing is forwarded to the subview command handler and adds no back-stack
				// entry.
				HandleSubViewCommandRequest (this, new SubViewCommandArgs (SubViewCommand.InviteToPrint, null));
				processed = false;
				break;

			default:
				processed = false;
				break;
			}

			if (processed) {
				// Only pages that displayed successfully are pushed.
				_backStack.Push (cmd);
			}

			// Back is enabled only with at least two entries, the current page plus one to return
			// to. Example: [MainArea] disables Back and [MainArea, HelpCenter] enables it. Forward
			// needs a non-empty forward stack.
			_windowController.SetNavControl (true, _backStack.Count >= 2, _forwardStack.Count > 0);
		}

		/// <summary>
		/// Process this navigation command from the back/forward toolbar buttons.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="id">Identifier of the toolbar item.</param>
		public override async Task<bool> HandleToolbarCommand (NSObject sender, string id) {
			bool handled = false;
			try {
				if (id.Equals ("Home")) {
					if (SubviewController != null) {
						bool allow = await SubviewController.AllowNavigationHome ();
						if (allow) {
							handled = SubviewController.HomeButtonHandled ();
							if (!handled) {
								HandleNavigationCommand (this, new NavigationCommandArgs (PageId.MainArea));
								handled = true;
							}
						}
					}
				} else if (id.Equals ("Add")) {
					HandleNavigationCommand (this, new NavigationCommandArgs (PageId.DevicePicker));
					handled = true;
				} else
					handled = await base.HandleToolbarCommand (sender, id);
			}
			catch (Exception ex)
			{
				LogHelper?.LogException(() => { return "Exception : VC_HandleToolbarCommand_Exception_Message:"; }, ex);
				// The stack trace is logged separately at Defcon1 level.
				LogHelper.LogInfo(LogLevel.Defcon1, () => { return  "VC_HandleToolbarCommand_Exception_StackTrace:" + ex.StackTrace; });
			}
			return handled;
		}

		/// <summary>
		/// An async void handler: callers continue as soon as the first await is reached, so
		/// delayed segues run after the caller has returned.
		/// </summary>
		public override async void HandleSubViewCommandRequest (object sender, EventArgs e) {
			var args = e as SubViewCommandArgs;
			var cmd = args.Command;
			switch (cmd) {
			case SubViewCommand.SetToolbar:
				// The title bar changes only when an item list is supplied; a null list leaves it
				// as it is.
				if (args.Arg is ToolbarArguments toolbarArg) {
					List<ToolbarItem> newItems = toolbarArg.Items;
					if (newItems != null) {
						// assign title bar items to source
						_windowController.SetTitlebar (newItems, toolbarArg.Title, toolbarArg.HpcName);
					}
				}
				break;

			case SubViewCommand.SetNavControl:
				if (args.Arg is NavControlArguments navArg) {
					// Back and Forward are enabled only when requested and their stack is
					// non-empty. Here Back needs just one entry.
					_windowController.SetNavControl (navArg.Enabled, navArg.Back && _backStack.Count > 0, navArg.Forward && _forwardStack.Count > 0);
				}
				break;

			case SubViewCommand.MouseDown:
				_windowController.HandleMouseDown ();
				break;

			case SubViewCommand.InviteToPrint:
				if (_deviceManager.SelectedItem != null) {
					// The selection is rebuilt from the device manager's selected item with a
					// fresh status object. With nothing selected, the device is cleared and
					// sharing is not shown.
					DeviceVm deviceVm = new DeviceVm(_deviceManager.SelectedItem as SmartAppDeviceDataContract, _deviceManager, _deviceManager.CreateDeviceStatus(), _connectionHelper, false, false, false, false, null);
					deviceVm?.Initialize();
					SetSelectedDevice(new DeviceModel(deviceVm));
				}
				else
				{
					SetSelectedDevice(null);
				}
				// Sharing is shown only when the device manager has a selected item.
				if (SelectedDevice != null) {
					_windowController.DisplaySharing (SelectedDevice.ModelName, args.Arg as NSView);
				}
				break;

			case SubViewCommand.Back:
				await HandleToolbarNavigation (NavDirection.Back);
				break;

			case SubViewCommand.ShowInstallToPrint:
				// Each of these three segues waits two seconds before it is performed.
				await Task.Delay (TimeSpan.FromSeconds (2));
				PerformSegue ("AutoInstallViewControllerSegue", this);
				break;

			case SubViewCommand.ShowFWUpdateNeed:
				await Task.Delay (TimeSpan.FromSeconds (2));
				PerformSegue ("FWUpdateSegue", this);
				break;

			case SubViewCommand.ShowForceUpdateNeeded:
				await Task.Delay (TimeSpan.FromSeconds (2));
				PerformSegue ("ForceUpdateWindowSegue", this);
				break;

			case SubViewCommand.DeviceAuth:
				DeviceAuthCommandArgs devAuthArgs = args.Arg as DeviceAuthCommandArgs;
				// Only commands with a view model and a known AuthType are handled; _authVm is
				// replaced before deciding.
				if (devAuthArgs != null && devAuthArgs.AuthVm != null && _promptSequeMap.ContainsKey (devAuthArgs.AuthType)) {
					_authVm = devAuthArgs.AuthVm;
					try {
						// The view model property named by AuthType is read by reflection as a
						// bool. Only InvalidCastException is caught here.
						bool authTypeProperty = (bool)_authVm.GetType ().GetProperty (devAuthArgs.AuthType).GetValue (_authVm, null);
						// Show when the property is true and no prompt is up; hide when a prompt
						// is up and the property is false. Any other combination does nothing, so
						// a repeated true does not stack a second prompt.
						if (authTypeProperty && _authPromptViewController == null) {
							_authOverlay = AddGreyOverlay (null);
							string logStr = "DeviceAuthentication: Showing " + devAuthArgs.AuthType + " from " + devAuthArgs.LaunchFrom;
							LogHelper?.LogInfo (LogLevel.Info, logStr);
							Console.WriteLine (logStr);
							InvokeOnMainThread (() => {
								// Performed on the main thread; PrepareForSegue then sets
								// _authPromptViewController.
								PerformSegue ( _promptSequeMap[devAuthArgs.AuthType], this);
							});
						} else if ( _authPromptViewController != null && !authTypeProperty) {
							if (_authOverlay != null) {
								RemoveGreyOverlay (_authOverlay);
								_authOverlay = null;
							}
							string logStr = "DeviceAuthentication: Hiding " + devAuthArgs.AuthType + " from " + devAuthArgs.LaunchFrom;
							LogHelper?.LogInfo (LogLevel.Info, logStr);
							Console.WriteLine (logStr);
							try {
								DismissViewController (_authPromptViewController);
							}
							catch (Exception e1) {
								LogHelper?.LogException ("Auth dismiss failed", e1);
							}
							// Cleared even if dismissal threw, so a later true property can show a
							// new prompt.
							_authPromptViewController = null;
						}
					}
					catch (InvalidCastException ice) {
						Console.WriteLine ("DeviceAuthentication property " + ice.Message);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Each auth segue casts its destination to the expected prompt type, hands it the shared
		/// _authVm and makes this controller its presenter. Identifiers without a case get only the
		/// base handling.
		/// </summary>
		public override void PrepareForSegue (NSStoryboardSegue segue, NSObject sender) {
			base.PrepareForSegue (segue, sender);

			switch (segue.Identifier) {
			case "AuthPasswordSegue":
				_authPromptViewController = (global::DeviceAuthentication.AuthPasswordViewController)segue.DestinationController;
				_authPromptViewController.DeviceAuthVm = _authVm;
				_authPromptViewController.Presentor = this;
				break;
			case "AuthPinSegue":
				_authPromptViewController = (global::DeviceAuthentication.AuthPinViewController)segue.DestinationController;
				_authPromptViewController.DeviceAuthVm = _authVm;
				_authPromptViewController.Presentor = this;
				break;
			case "AuthPushSegue":
				_authPromptViewController = (global::DeviceAuthentication.AuthPushViewController)segue.DestinationController;
				_authPromptViewController.DeviceAuthVm = _authVm;
				_authPromptViewController.Presentor = this;
				break;
			case "AuthTryAgainSegue":
				_authPromptViewController = (global::DeviceAuthentication.AuthTryAgainViewController)segue.DestinationController;
				_authPromptViewController.DeviceAuthVm = _authVm;
				_authPromptViewController.Presentor = this;
				break;
			case "AuthFatalErrorSegue":
				_authPromptViewController = (global::DeviceAuthentication.AuthFatalErrorViewController)segue.DestinationController;
				_authPromptViewController.DeviceAuthVm = _authVm;
				_authPromptViewController.Presentor = this;
				break;
			case "AuthLockoutSegue":
				_authPromptViewController = (global::DeviceAuthentication.AuthLockoutViewController)segue.DestinationController;
				_authPromptViewController.DeviceAuthVm = _authVm;
				_authPromptViewController.Presentor = this;
				break;
			case "AuthRecoverableErrorSegue":
				_authPromptViewController = (global::DeviceAuthentication.AuthRecoverableErrorViewController)segue.DestinationController;
				_authPromptViewController.DeviceAuthVm = _authVm;
				_authPromptViewController.Presentor = this;
				break;
			case "NoInternetSegue":
				// The no-internet segue's destination is a window controller; its content
				// controller is the modal.
				_noInternetWC = (NSWindowController)segue.DestinationController;
				_noInternetVC = (NoInternetModalViewController)(_noInternetWC.ContentViewController);

				// Once the modal reports a connection, its window controller dismisses it and the
				// startup page is shown.
				_noInternetVC.InternetConnectedSuccessEvent += (object sender2, EventArgs e) => {
					_noInternetWC?.DismissController (_noInternetVC);
					_logHelper?.LogInfo (LogLevel.Info, "Calling StartupMainPage().");
					StartupMainPage ();
				};

				_noInternetVC.Presentor = this;
				// The main window's frame is passed to the modal.
				_noInternetVC.WindowFrame = View.Window.Frame;
				break;
			case "AuthCreateAdminPasswordSegue":
				_authPromptViewController = (Gotham_Mac.DeviceAuthentication.CreateAdminPasswordViewController)segue.DestinationController;
				_authPromptViewController.DeviceAuthVm = _authVm;
				_authPromptViewController.Presentor = this;
				break;
			case "AuthEnterAdminPasswordSegue":
				_authPromptViewController = (Gotham_Mac.DeviceAuthentication.EnterAdminPasswordViewController)segue.DestinationController;
				_authPromptViewController.DeviceAuthVm = _authVm;
				_authPromptViewController.Presentor = this;
				break;
			}
		}

		/// <summary>
		/// Builds a support view model with the shared settings file and opt-in setting name. It
		/// passes that into a main page view model with no replenishment service and no virtual
		/// alerts, then initialises it.
		/// </summary>
		private void CheckForNewAppUpdate () {
			string AppVersion = ((NSString)NSBundle.MainBundle.InfoDictionary[new NSString ("CFBundleShortVersionString")]).ToString ();
			string AppBuild = ((NSString)NSBundle.MainBundle.InfoDictionary[new NSString ("CFBundleVersion")]).ToString ();
			string EasyStartVersion = AppVersion + "." + AppBuild;

			IHttpProvider httpProvider = TheContainer.Resolve<IHttpProvider> ();
			ISupportViewModel SVM = new SupportInfoViewModel (_deviceManager, httpProvider, _appSettings, TheContainer.Resolve<IHPLauncher> (), _logHelper, _connectionHelper, _sysUtils) {
				AppSettingsXml = "HPSmartSettings.xml",
				OptInSettingName = "AppUsageDataOptin"
			};
			var MPVM = new MainPageViewModel (_deviceManager, TheContainer.Resolve<IConnectedService> (), _connectionHelper, _appSettings, _settingsHelper, _devSettings, TheContainer.Resolve<IEntitlements> (), "HPSmartSettings.xml", false, (IAutoReplenishmentService)null, (IVirtualAlerts)null, new MacShellTitleBar (), SVM, _logHelper, _appVersionCurrent, TheContainer, _start);
			MPVM.Initialize (httpProvider, _systemInfo, _sysUtils);
		}

		/// <summary>
		/// After forgetting, the device manager may have chosen another device. If so it is wrapped
		/// in a new DeviceModel and selected; otherwise the device is cleared. The main page is
		/// then reloaded either way.
		/// </summary>
		public async Task ForgetSelectedDevice () {
			await _deviceManager.ForgetSelectedDeviceAsync ();
			// If a new device was set as selected, update the selected device appropriately.
			if (_deviceManager.SelectedItem != null) {
				DeviceVm deviceVm = new DeviceVm (_deviceManager.SelectedItem as SmartAppDeviceDataContract, _deviceManager, _deviceManager.CreateDeviceStatus (), _connectionHelper, false, false, false, false, null);
				deviceVm?.Initialize ();
				SetSelectedDevice (new DeviceModel (deviceVm));
			} else {
				SetSelectedDevice (null);
			}
			ReloadMainPage ();
		}

		/// <summary>
		/// Sheets added here are dismissed on the next navigation to any page other than MainArea.
		/// </summary>
		public void AddSheetToDismiss (NSViewController sheet) {
			_sheetsToDismiss.Add (sheet);
		}

		public void RemoveSheetToDismiss (NSViewController sheet) {
			_sheetsToDismiss.Remove (sheet);
		}

		public void SetActiveAuthPrompt (BaseAuthViewController controller) {
			_authPromptViewController = controller;
		}

		/// <summary>
		/// The prompt is cleared only if it is still the active one, so an older prompt closing
		/// cannot clear a newer one.
		/// </summary>
		public void ClearActiveAuthPrompt (BaseAuthViewController controller) {
			if (_authPromptViewController == controller) {
				_authPromptViewController = null;
			}
		}

		public override NSObject RepresentedObject {
			get {
				return base.RepresentedObject;
			}
			set {
				base.RepresentedObject = value;
				// Update the view, if already loaded.
			}
		}

		/// <summary>
		/// Only records the flag; no navigation happens.
		/// </summary>
		public void RefreshPrinterCards (bool reloadCards = false) {
			_forceRefreshCards = reloadCards;
		}

		/// <summary>
		/// Always navigates to MainArea, which builds a fresh home page controller. The default
		/// false also clears any refresh set earlier by RefreshPrinterCards.
		/// </summary>
		public void ReloadMainPage (bool reloadCards = false) {
			// parameter to notify Homepage that the page has been reloaded
			if (ViewType == PageId.MainArea)
				ViewType = PageId.None;
			_forceRefreshCards = reloadCards;
			HandleNavigationCommand (this, new NavigationCommandArgs (PageId.MainArea));
		}

		void ReleaseDesignerOutlets () {
		}

		/// <summary>
		/// Rewrites the main menu using resource strings keyed by each item's current title.
		/// Top-level items other than the app-name item are handled first: Prototype is shown or
		/// removed by prototype mode, Window and Help are removed, and the rest are retitled. Then
		/// every submenu, the app menu's included, is walked item by item. ItemArray returns an
		/// array, so items can be removed inside the loops.
		/// </summary>
		void CustomizeMenu (IDeveloperSettings devSettings) {
			List<nint> nonTransferrableItemTags = new List<nint>{
				0, // menu titles have tag = 0
				310 // this is Preferences menu item
			};

			NSMenu mainMenu = NSApplication.SharedApplication.MainMenu;
			bool showPrototype = devSettings != null ? devSettings.IsPrototypeMode : false;
			string specialChar = "\u0026";
			string appname = SystemInfoStatic.GetAppName();

			IResourceInstance EasyStartIResourceManager = ResourceModule.GetRegisteredInstance(ResourceModuleId.EasyStart);
			IResourceInstance IResourceManager_DevicePickerExtensionVm = ResourceModule.GetRegisteredInstance(ResourceModuleId.DevicePicker);
			IResourceInstance IResourceManager_WelcomeExtensionVm = ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome);
			IResourceInstance IResourceManager_ShareTargetExtensionVm = ResourceModule.GetRegisteredInstance(ResourceModuleId.ShareTarget);
			IResourceInstance GetCommonUiIResourceManager = ResourceModule.GetRegisteredInstance(ResourceModuleId.CommonUi);

			foreach (NSMenuItem item in mainMenu.ItemArray ()) {
				
				nint tag = item.Tag;
				string title = item.Title;

				if (title != AppName) {
					// Prototype is kept only in prototype mode; otherwise it is removed rather
					// than hidden.
					if (title == "Prototype") {
						if (showPrototype) {
							item.Hidden = false;
						} else {
							mainMenu.RemoveItem (item); // not sure why, but the hidden flag gets cleared before we get here
						}
						continue;
					} else if (title == "Window") {
						mainMenu.RemoveItem (item);
						continue;
					} else if (title == "Help") {
						mainMenu.RemoveItem (item);
						continue;
					}

					string menuTitle = GetMenuItemString (EasyStartIResourceManager, item);
					if (menuTitle != null && menuTitle.Length > 0) {
						item.Title = menuTitle;
						item.Submenu.Title = menuTitle;
						item.Menu.Title = menuTitle;
					}
				}

				if (item.HasSubmenu) {
					NSMenu itemSubmenu = item.Submenu;
					NSMenuItem[] submenuItems = itemSubmenu.ItemArray ();

					foreach (NSMenuItem sitem in itemSubmenu.ItemArray ()) {
						nint sitemTag = sitem.Tag;
						string sitemTitle = sitem.Title;

						// Tagged Items in nonTransferrableItemTags are removed from the menu
						if (nonTransferrableItemTags.Contains (sitemTag)) {
							itemSubmenu.RemoveItem (sitem);
						} else {
							if (sitemTitle == "CustomerFeedbackNameId") {
								sitem.Title = GetCommonUiIResourceManager.GetString("CustomerFeedbackNameId");
							}

							// These three titles are format strings that receive the app name.
							if ((sitemTitle == "AboutFormat") || (sitemTitle == "HideFormat") || (sitemTitle == "QuitFormat")) {
								string titleString = GetMenuItemStringWithAppName(EasyStartIResourceManager, sitemTitle, appname);
								if (titleString != null) {
									sitem.Title = titleString;
								}
							} else if ((sitemTitle == "PrivacySettings") || (sitemTitle == "DataTransmissionTitle") || (sitemTitle == "PersonalizeTiles") || (sitemTitle == "NotificationSettings")) {
								string titleString = GetMenuItemString(IResourceManager_WelcomeExtensionVm, sitem);
								if (titleString != null && titleString.Length > 0) {
									sitem.Title = titleString;
								}
							} else if (sitemTitle == "DevicePickerExtensionDisplayNameId") {
								string titleString = GetMenuItemString(IResourceManager_DevicePickerExtensionVm, sitem);
								if (titleString != null && titleString.Length > 0) {
									sitem.Title = titleString;
								}
							} else if (sitemTitle == "GetDiagnoseAndFixCmdDescriptionId") {
								// specialChar is the ampersand, so this title is "Diagnose & Fix"
								// and is not looked up in resources.
								string titleString = $"Diagnose {specialChar} Fix";
								if (titleString != null && titleString.Length > 0) {
									sitem.Title = titleString;
								}
							} else if ((sitemTitle == "InviteToPrint") || (sitemTitle == IResourceManager_ShareTargetExtensionVm.GetString("ShareTargetDescId"))) {
								sitem.Title = IResourceManager_ShareTargetExtensionVm.GetString("ShareTargetDescId");
								sitem.Enabled = HasSelectedDevice;
							} else {
								// These map to the StringBundleed entries keys in mac code
								string titleString = GetMenuItemString(EasyStartIResourceManager, sitem);
								if (titleString != null && titleString.Length > 0) {
									sitem.Title = titleString;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the menu item string and injects the app name into it.
		/// </summary>
		/// <returns>The menu item string.</returns>
		/// <param name="MenuItemResourceKey">Menu item resource key.</param>
		private string GetMenuItemStringWithAppName (IResourceInstance ri, string MenuItemResourceKey, string AppNameToInject) {
			// The looked-up format receives the app name as {0}. Example: "About {0}" with app
			// name "MyApp" gives "About MyApp".
			return string.Format (GetMenuItemString (ri, MenuItemResourceKey), AppNameToInject);
		}

		/// <summary>
		/// A null menu item gives an empty string; otherwise its title is used as the resource key.
		/// </summary>
		private string GetMenuItemString (IResourceInstance ri, NSMenuItem menuItem) {
			string returnString = "";
			if (menuItem != null) {
				string menuItemTitleValue = menuItem.Title;
				returnString = GetMenuItemString (ri, menuItemTitleValue);
			}
			return returnString;
		}

		/// <summary>
		/// A null or empty key returns an empty string without consulting the resources.
		/// </summary>
		private string GetMenuItemString (IResourceInstance ri, string MenuItemResourceKey) {
			string returnString = "";
			if ((MenuItemResourceKey != null) && (MenuItemResourceKey.Length > 0)) {
				returnString = ri.GetString (MenuItemResourceKey);
			}
			return returnString;
		}

		/// <summary>
		/// Builds the shared services in a fixed order. The window controller's container comes
		/// first. Then developer settings are wrapped with forced folders and initialised, and the
		/// settings XML is written. The logger is set up next, followed by storage and settings,
		/// then the startup version and the device manager. Root certificates and the auth view
		/// model are registered last. Later code, including the first-page choice, relies on every
		/// field set here.
		/// </summary>
		private async Task InitContainer () {
			_windowController = (MainWindowController)View.Window.WindowController;
			_viewController = this;

			TheContainer = _windowController.TheContainer;
			AppName = ((NSString)NSBundle.MainBundle.InfoDictionary[(NSString)"CFBundleName"]).ToString ();

			_devSettings = TheContainer.Resolve<IDeveloperSettings> ();

			/* Values which point to Storage Service group on disk */
			string specialFolder = Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);
			// Log and storage folders are fixed under the user's Library/Application Support, with
			// logs in a subfolder.
			string forcedLogDirectory = System.IO.Path.Combine (specialFolder, "Library", "Application Support", "HP Easy Start Pro", "Logs");
			string forcedLocalStorageDirectory = System.IO.Path.Combine (specialFolder, "Library", "Application Support", "HP Easy Start Pro");

			/* Ensure the directories exist before anything else needs them */
			try {
				if (!Directory.Exists (forcedLocalStorageDirectory)) {
					Directory.CreateDirectory (forcedLocalStorageDirectory);
				}
				if (!Directory.Exists (forcedLogDirectory)) {
					Directory.CreateDirectory (forcedLogDirectory);
				}
			} catch (Exception dirEx) {
				// Kept for logging once the logger is initialised below.
				_directoryCreationException = dirEx;
			}

			// Wraps the in-memory DevSettings for forced log folder
			_devSettings = new DeveloperSettingsLogFolderWrapper (_devSettings, forcedLogDirectory, forcedLocalStorageDirectory);
			// Code that reads DeveloperSettings.Default gets the wrapper.
			DeveloperSettings.Default = _devSettings;

			await _devSettings.Initialize (AppName);
			CustomizeMenu (_devSettings);

			// IsProduction is false only while the settings XML is written and is restored right
			// after.
			bool isProduction = _devSettings.IsProduction;
			_devSettings.IsProduction = false;
			CreateForcedSettingsXml (forcedLogDirectory);
			_devSettings.IsProduction = isProduction;

			// Spaces are removed from the app name for log file names. Example: "My App" gives
			// "MyApp.log" and "MyApp_OOBE.log".
			string logFilename = AppName.Replace (" ", "");
			_logHelper = TheContainer.Resolve<ILogHelper> ();
			_logHelper.LogFileName = logFilename + ".log";
			_logHelper.OobeLogFileName = logFilename + "_OOBE.log";
			_logHelper.OobeLogFolder = forcedLogDirectory;
			await _logHelper.InitializeLog ();
			LogHelperSingleton.Register (_logHelper);
			AsyncUiContext.Default.Init (_logHelper);

			if (_directoryCreationException != null) {
				_logHelper?.LogException (" CRITICAL: Failed to create storage directory: " + forcedLocalStorageDirectory, _directoryCreationException);
			} else {
				_logHelper?.LogInfo (LogLevel.Info, () => { return "Storage directory verified: " + forcedLocalStorageDirectory; });
				_logHelper?.LogInfo (LogLevel.Info, () => { return "Log directory verified: " + forcedLogDirectory; });
			}

			_fileSystem = TheContainer.Resolve<IHPFileSystem> ();
			HPFileSystemSingleton.Register (_fileSystem);
			_appStorage = new AppStorage (_fileSystem, _logHelper);
			_appStorage.AdditionalTypesMap.Add (typeof (DeviceDataContract), new[] { typeof (SmartAppDeviceDataContract) });
			_appStorage.AdditionalTypesMap.Add (typeof (SmartAppDeviceDataContract), new[] { typeof (DeviceDataContract) });
			AppStorageSingleton.Register (_appStorage);
			// Later resolutions of IAppStorage from the container return this instance.
			TheContainer.UseInstance (typeof (IAppStorage), _appStorage);
			_appSettings = new AppSettings (_appStorage);

			_appVersionCurrent = ((NSString)NSBundle.MainBundle.InfoDictionary[(NSString)"CFBundleShortVersionString"]).ToString ();

			_logHelper?.LogInfo (LogLevel.Info, () => { return "MacOS version = " + NSProcessInfo.ProcessInfo.OperatingSystemVersion.ToString (); });

			string VersionFormat = ResourceModule.GetRegisteredInstance(ResourceModuleId.EasyStart).GetString("VersionFormat");

			string appVersion = string.Format (VersionFormat, SystemInfoStatic.GetAppVersionForDisplay());

			_logHelper?.LogInfo (LogLevel.Info, () => { return "App " + appVersion; });

			_settingsHelper = new ContentCommonHelper (_appSettings, _appVersionCurrent, _logHelper) { AppSettingsXml = "HPSmartSettings.xml" };

			_appVersionAtStartup = await _settingsHelper.GetSettingAsString ("LastLaunchAppVersion") ?? string.Empty;
			if (!string.IsNullOrEmpty (_appVersionAtStartup)) {
				var startupxVersions = _appVersionAtStartup.Split ('.');
				if (startupxVersions.Length > 1 && UInt32.Parse (startupxVersions[startupxVersions.Length - 1]) > 100) {
					_appVersionAtStartup = _appVersionAtStartup.Substring (0, _appVersionAtStartup.LastIndexOf ("."));
				}
			}
			bool IsLoggingEnabled = _logHelper.IsLoggingEnabled;		// just for debugging purposes
			bool IsOobeLoggingEnabled = _logHelper.IsOobeLoggingEnabled;		// just for debugging purposes

			_connectionHelper = TheContainer.Resolve<IConnectionHelper> ();
			_deviceManager = TheContainer.Resolve<IDeviceManager> ();
			// Register the device manager with a service provider so that it may be found elsewhere
			DeviceManagerActive.Register (_deviceManager);
			// Every launch empties and saves the device list and selection before anything else
			// uses the device manager.
			_deviceManager.AppUserDevices.Clear ();
			_deviceManager.SelectedItem = null;
			await _deviceManager.SaveApplicationDevicesAsync ();

			_deviceManager.ConnectedService = TheContainer.Resolve<IConnectedService> ();
			_systemInfo = TheContainer.Resolve<ISystemInfo> ();
			_jWebPluginManager = TheContainer.Resolve<IJWebPluginManager> ();
			// The region is upper-cased before logging.
			string region = _systemInfo.GetCurrentRegion ().ToUpper ();
			string language = _systemInfo.GetCurrentLanguage ();
			_logHelper.LogInfo (LogLevel.Info, () => { return "Region = " + region; }, true);
			_logHelper.LogInfo (LogLevel.Info, () => { return "Language = " + language; }, true);

			_sysUtils = new HPSystemUtilities ();

			var baseProvider = TheContainer.Resolve<IBaseProtocolProvider>();
			if (baseProvider != null)
			{
				// The base protocol provider is tagged with the app version when the container
				// supplies one.
				baseProvider.PkgVersion = SystemInfoStatic.GetAppVersion();
			}

			// The register is cleared first so the certificates are never added twice; the
			// developer option leaves it empty.
			HpDeviceRootCertRegister.Singleton.ClearCerts ();
			if (_devSettings.IsCustomFeatureEnabled ("DoNotRegisterDeviceRootCerts")) {
				_logHelper.LogInfo (LogLevel.Defcon1, () => { return "DoNotRegisterDeviceRootCerts developer option enabled: Not registering printer root certs"; });
			} else {
				// Register HP Device Certs for the trust evaluation in HttpHelper
				HpDeviceRootCertRegister.Singleton.AddCerts (new string[] {
					"MIIC8zCCAdugAwIBAgIOAVOfB9lMMaJdCzh+jZ0wDQYJKoZIhvcNAQELBQAwJDEiMCAGA1UEAxMZcGNsLUQwMjAtc2VjdXJlLWNhLmhwLmNvbTAeFw0xNjAzMjIwMDAwMDBaFw0zNjAzMjIwMDAwMDBaMCQxIjAgBgNVBAMTGXBjbC1EMDIwLXNlY3VyZS1jYS5ocC5jb20wggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQDeELb2RWGys/dwK3Noh199JvsuuF/1M2qau20ZgYT981yG4tqMrMHYkMgMOjBaOyR4Rwc8wG8eImjmurK60up7CSwrMSFNcN5wm2aggB9e5/najMpLYGDnCC4AyLdECCdx1jNVeUozN7rqbHgtJDmnfFYOACUjIIbpKTK4L5OooamMJDEOMFzL4khwePFE16gkmn3VW5jnhrKdcOMwQ9nCf+AYUWZC6iLkWUvIxusMF3uZqSgivOQp8vGhvPxLSqYfOW4ebEzRM/Sv+IuGr0BEq5cv6sXoI9pe9l09zLMVjO1hUYztBgelqURSDFiL51T0bRk9v9oNCJHd96tjqN6/AgMBAAGjIzAhMA8GA1UdEwEB/wQFMAMBAf8wDgYDVR0PAQH/BAQDAgIEMA0GCSqGSIb3DQEBCwUAA4IBAQAJ0k/R8azpoIP0UuqrpvtpKIWmNn5QEUNOvwwU10THTtD8zwHATOuKx5TT+8M+yKH7GLr1buftFSMJd+PY2b6jL1NdsDhLxArcQyThYbeiOtfjyzikRXBXoQ0QqJp+sldTYwe6+m/nP1X4APE7GeIZ7RIgHkkxs249ym05EeZ3ZZOqeKpj87fZ8cubtSAPfIdj0+1PaZ8TgBFx+wxOK8SW4Jdvj/Nun8pUs2KghyXHogYLEYSPGXsOcGJ0mTKecbnvuWNZHJy/lWhUS/qwHTAyi98fKAyWDn2WTWbQuttLpV06RU2qE0WQMslTV7q2360NosVC6Ejc2wAb7H/dRKwI",
					"MIIC8zCCAdugAwIBAgIOAVhs+qye5rlVM4HKGjgwDQYJKoZIhvcNAQELBQAwJDEiMCAGA1UEAxMZcGNsLUQwMjEtc2VjdXJlLWNhLmhwLmNvbTAeFw0xNjExMTYwMDAwMDBaFw0yNjExMTYwMDAwMDBaMCQxIjAgBgNVBAMTGXBjbC1EMDIxLXNlY3VyZS1jYS5ocC5jb20wggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQCvUvj0Nk7kd+Gt5bhxomgu9qBj1RLMR2+zfP+5CpQD2VIKHfo2X13DaSzivz2sPEzoMaVjdZqh+joPOcNH/6roHaC2vGuF5ZkwrM5I8TbedITAXqy54cZyQuOtnG0NK/Jo5IQmorL8lruax0s2gP1jlOBLjtZu8GG3PHHhhg1Q9qIfoGabj6+JDlHR4Mxk11jDmoHlUo7JovmdewOU7wK+BUMIehwK09pPrP9vjVbA5CYTfCdk3Ab5Vbuij8Yd7j6Y0XRe1qOSLZxLi0u7u8klU8gZZ5EE6AIRpunjSFyEM7LflvWWH6g2aSCM5+8B+vWNPmdj4CLozgBxY3Go7SjtAgMBAAGjIzAhMA8GA1UdEwEB/wQFMAMBAf8wDgYDVR0PAQH/BAQDAgIEMA0GCSqGSIb3DQEBCwUAA4IBAQBlLr39+7NF302fWzOYZWgUhUPMJHY8vD8yrt3t+QfWynEnLhpuNTOlFuc/N8qc+iINvyTqq50+bvthHYAHvd7ymSsqpjD9rzNQlvKHJK5Ll/alkMNv/TMsHHqP3z+CUR3hb7AEmq4ZlXPvuDFjDstcn3oCV7CWvGPQK2lkpswZhMNhMQXVXl1KXb2o9uaUVZTy7nhakJ0gG0nMpja0CNMl9FHygSkF+mbWqtm8gKfC/aHDma42j/5hc4A6HoT07aKzCeRV3+ZuaevOHMnhHKnRKkwNU9BrC58gC1YU0W6KxkT0OH+AxxZP9iY4vClZ733zQWB0z34mehBDan3OssNG"
				});
			}

			// Registers an auth view model that logs through the app logger.
			DeviceAuthenticationRegister.Register (new DeviceAuthenticationVm {Logger = _logHelper});
		}

		/// <summary>
		/// Writes LoggingData.xml only when it does not exist, so an existing file is never
		/// overwritten. The file enables logging according to the current developer settings, caps
		/// the level at 10, turns on OOBE logging, switches test modes off and selects the
		/// ProductionPreferV6 stack.
		/// </summary>
		private void CreateForcedSettingsXml (string forcedLogDirectory) {
			string loggingFilename = System.IO.Path.Combine (forcedLogDirectory, "LoggingData.xml");
			if (!System.IO.File.Exists (loggingFilename)) {
				DevSettings ds = new DevSettings {
					DebugOutput = false,
					Logging = new DevSettingsLogging {
						Enabled = _devSettings.IsLoggingEnabled,
						MaxLogLevel = 10,
						OobeLogging = true
					},
					Misc = new DevSettingsMisc {
						TestMode = false,
						PhoneMode = false,
						MnsTestServerMode = false,
						ArsTestServerMode = false
					},
					Servers = new DevSettingsServers {
						ServerStack = stackTypes.ProductionPreferV6
					}
				};
				try {
					XmlSerializer serializer = new XmlSerializer (typeof (DevSettings));
					using (FileStream fs = System.IO.File.Open (loggingFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite)) {
						serializer.Serialize (fs, ds);
						fs.Flush ();
					}
				} catch (Exception e) {
					_logHelper?.LogException ("Failed to create LoggingData.xml", e);
				}
			}
		}
	}
}
