/*
 * Provides the shared base for the app's AppKit view controllers: nested page switching,
 * back/forward history, alerts, device display names and print-queue upkeep. A parent controller
 * shows one child through DisplaySubview, hands it the selected device and subscribes weakly to
 * its subview and navigation events, so a child's requests bubble up through each parent level.
 * Toolbar, app, home and closing commands go the other way: each level passes them down to its
 * current child first. Services, the container, the main window controller and most flags are
 * static, so every controller shares them and must find them set before use. DisplayAlert uses a
 * static lock and cancellation source, so only one alert is on screen at a time across all
 * controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Text;
using System.Timers;
using System.Collections;
using AppKit;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

using CoreGraphics;
using IXVEVO.Jarvis.Logger;
using DryIoc;

using IXVEVO.CoreVm;
using Gotham_Mac;
using Gotham_Mac.CustomControls;

using Foundation;
using Gotham_CustomControls;
using IXVEVO.Jarvis.Discovery;
using PrintCore;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Storage;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using System.Net;
using IXVEVO.Jarvis.Http;
using IXVEVO.ExtensionsVm.ExtensionBase;
using IXVEVO.ExtensionViewModels.CommonUi;

using IXVEVO.Jarvis.DevSettings;
using Oobe;
using IXVEVO.DataCollection;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.ExtensionsVm;
using IXVEVO.OwsCommunication.Abstractions;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using Oobe.ConnectClient;
using Gotham_Common;
using StoreKit;
using IXVEVO.AppTracking.Abstractions;

namespace Gotham_Common
{
    /// <summary>
    /// Base class for every page controller; it holds at most one child page (SubviewController and
    /// its view Subview) and passes commands down and events up through that child.
    /// </summary>
    public class BaseViewController : NSViewController
    {
        /// <summary>
        /// These static flags and strings are shared by every controller instance, so a value set
        /// on one page is seen by all others for the rest of the process.
        /// </summary>
        public static bool MainPageInitialized = false;
        public static bool DevicePickerVisited = false;
        public static bool InWelcomeContent = false;
        public static bool IsFirstLaunch = false;
        public static bool IsSoftFaxEnabled { get; set; }
        public static string AppName = string.Empty;
        public static string OfflineMessageText = string.Empty;
        public static string OfflineInformativeText = string.Empty;
        public static string OkButtonText = string.Empty;
        public static bool InUpgradeFlow = false;
        public static event EventHandler<EventArgs> ImagesViewPrinterInstalledOkClicked = (c, d) => { };
        public static event EventHandler<EventArgs> ThumbnailPrinterInstalledOkClicked = (c, d) => { };
        public static event EventHandler<EventArgs> OcrNotificationEvent = (c, d) => { };
        public static bool IsSmartTasksEnabled;
        public static bool IsLegacyUser = false;
        public static bool IsNativePrintDialogDisplayed = false;
        public static LAST_NSWIN_STATE LastNSWinState = LAST_NSWIN_STATE.None;
        public static SCAN_INITIATED_SCREEN Scan_Initiated_Screen = SCAN_INITIATED_SCREEN.Default;
        /// <summary>
        /// Static, so DisplayAlert calls from any controller queue behind one another instead of
        /// stacking sheets.
        /// </summary>
        private static readonly AsyncLock _alertLock = new AsyncLock();
        protected bool _shouldCenterContent;
        protected nfloat _minWidth;
        protected nfloat _minHeight;
        protected static long _start = DateTime.Now.Ticks;
        /// <summary>
        /// Holds the source for the alert on screen now, or null when none is showing; DismissAlert
        /// and the alert's own buttons cancel it to end the wait in DisplayAlert.
        /// </summary>
        private static CancellationTokenSource _alertCancellationTokenSource;
        protected static string _appVersionAtStartup = string.Empty;
        protected static string _appVersionCurrent = string.Empty;
        protected static string _alpacaGuidSetting;

        /// <summary>
        /// Exported so bindings can observe it; the SelectedDevice setter raises its change
        /// notifications, because its value depends on the selected device.
        /// </summary>
        [Export("IsDeviceReady")]
        public bool IsDeviceReady
        {
            get
            {
                // With no device selected the page treats the device as not ready.
                if (SelectedDevice == null)
                {
                    return false;
                }
                // A Warning status still counts as ready; every other status, including errors,
                // counts as not ready.
                return SelectedDevice.Device.CompositeStatusVm.PrinterStatus == PrinterStatusVmCode.Warning
                    || SelectedDevice.Device.CompositeStatusVm.PrinterStatus == PrinterStatusVmCode.Ready;
            }
        }

        public PageId ViewType;
        public BaseViewController SubviewController;
        protected NSView Subview;
        protected const string SettingsVersion = "1.0";
        protected static IApplicationCapabilitiesVm _appCapsVm;
        protected static ILogHelper _logHelper;
        protected static IConnectionHelper _connectionHelper;
        protected static IAppSettings _appSettings;
        protected static IDeveloperSettings _devSettings;
        protected static IAppStorage _appStorage;
        protected static IDeviceManager _deviceManager;
        protected static IHPFileSystem _fileSystem;
        protected static ISystemInfo _systemInfo;
        protected static IHPSystemUtilities _sysUtils;
        protected static ContentCommonHelper _settingsHelper;
        protected static IXVEVO.ExtensionsVm.JWebVms.IJWebPluginManager _jWebPluginManager;
        protected static MainWindowController _windowController;
        protected static ViewController _viewController;
        public static DryIoc.Container TheContainer { get; set; }
        protected const string POTG_Queue_Suffix = "Print with Private Pickup";
        protected IXVEVO.ExtensionsVm.NotificationsUtils.NotificationMessages NotificationMessageInst;
        /// <summary>
        /// Backing field for SelectedDevice; write through the property so observers and
        /// OnSelectedDeviceChanged are notified.
        /// </summary>
        protected DeviceModel _selectedDevice;
        protected bool _inFwUpdate;
        protected static SmartAppDeviceDataContract _lastDevice;
        private static int _successfulJobs;
        public static bool _testMacRating = false;
        /// <summary>
        /// Maps a user id to the names of the POtG queues created for that user; static, so queues
        /// made from one controller can be deleted from another.
        /// </summary>
        protected static Dictionary<string, List<string>> PotgQueues = new Dictionary<string, List<string>>();
        public string Name { get; protected set; }
        public ILogHelper LogHelper { get { return _logHelper; } }

        /// <summary>
        /// Exported for key-value observing; setting it also notifies observers of
        /// HasSelectedDevice and IsDeviceReady, which are derived from it.
        /// </summary>
        [Export("SelectedDevice")]
        public DeviceModel SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // The Will calls run in one order and the Did calls in the reverse order, so each
                // notification pair is nested inside the previous one.
                WillChangeValue("SelectedDevice");
                WillChangeValue("HasSelectedDevice");
                WillChangeValue("IsDeviceReady");
                _selectedDevice = value;
                // Called after the field changes but before the Did notifications, so overrides
                // see the new device before observers are told.
                OnSelectedDeviceChanged();
                DidChangeValue("IsDeviceReady");
                DidChangeValue("HasSelectedDevice");
                DidChangeValue("SelectedDevice");
            }
        }

        [Export("HasSelectedDevice")]
        public bool HasSelectedDevice => SelectedDevice != null;

        public List<ToolbarItem> ToolbarItems = new List<ToolbarItem>();

        public NSColor AppBackgroundColor = NSColor.White;
        public NSColor HpBlue = NSColor.FromRgb(0, 150, 214); 
        public NSColor HpGray = NSColor.FromRgb(138, 138, 138);

        /// <summary>
        /// Page ids in visit order, with the top entry being the page shown now;
        /// HandleToolbarNavigation pops from here for Back and moves entries to _forwardStack.
        /// </summary>
        protected Stack _backStack = new Stack();
        protected Stack _forwardStack = new Stack();
        /// <summary>
        /// Guards CreatePotgQueues against running again on this instance while a creation pass is
        /// under way.
        /// </summary>
        private bool _creatingQueues;
        private string _currentQueuesOwner = string.Empty;
        /// <summary>
        /// Static, so once a rating prompt has been shown no other job in this process can bring up
        /// another one.
        /// </summary>
        private static bool _shouldSolicitRating = true;
        

        /// <summary>
        /// Both events start with an empty handler so raising them never meets a null delegate,
        /// even with no parent subscribed.
        /// </summary>
        public event EventHandler<EventArgs> SubViewCommandEvent = (c,d) => { };

        public event EventHandler<EventArgs> NavigationCommandEvent = (c,d) => {  };

        /// <summary>
        /// Every constructor path calls Init so setup code placed there runs however the controller
        /// is created, in code or from a storyboard or nib.
        /// </summary>
        public BaseViewController() : base()
        {
            Init();
        }

        public BaseViewController(IntPtr handle) : base(handle)
        {
            Init();
        }

        public BaseViewController(NSCoder coder) : base(coder)
        {
            Init();
        }

        public BaseViewController(string viewName, NSBundle bundle) : base(viewName, bundle)
        {
            Init();
        }

        public void Init()
        {
        }

        /// <summary>
        /// Hook for subclasses, called from the SelectedDevice setter while the change
        /// notifications are still open.
        /// </summary>
        protected virtual void OnSelectedDeviceChanged()
        {
        }

        /// <summary>
        /// Font names used by GetResourceString when it restyles bold and italic runs.
        /// </summary>
        public static class CustomFonts
        {
            public const string HP_REGULAR = "HPSimplified-Regular";
            public const string HP_LIGHT =   "HPSimplified-Light";
            public const string HP_BOLD =    "HPSimplified-Bold";
        }

        /// <summary>
        /// Turns on a backing layer for the root view so the layer's background color can be set.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            View.WantsLayer = true;
            View.Layer.BackgroundColor = AppBackgroundColor.CGColor;
        }

        /// <summary>
        /// Swaps the child page shown inside parentView and returns false only when the requested
        /// page is already showing; PageId.Empty can always be shown again. Example: ViewType is
        /// PageA and type is PageA, so nothing changes and false is returned; for PageB the old
        /// child is detached and removed, the new one is added, pinned to all four edges and
        /// reported as the current screen.
        /// </summary>
        protected bool DisplaySubview(BaseViewController controller, PageId type, NSView parentView, bool fullsize = false)
        {
            // PageId.Empty is left out of the check so a blank page can always be redisplayed.
            if (ViewType == type && type != PageId.Empty) // if pages are the same and not empty
            {
                return false;
            }

            // The child is prepared before the old child is removed, so it already has the device
            // and the parent's handlers when its view goes on screen.
            if (controller != null)
            {
                // A device with no status object is given a fresh one before it is shared with the
                // child.
                if (SelectedDevice != null && SelectedDevice.Device.PrinterStatus == null)
                {
                    // Note: Workaround so that a valid status object is available when the inner "SubView" gets the device for its own use. Mostly for HpJwPaper.
                    SelectedDevice.Device.PrinterStatus = _deviceManager.CreateDeviceStatus();
                }
                if (SelectedDevice != null)
                {
                    controller.SelectedDevice = SelectedDevice;
                }

                // Weak handlers let this parent hear the child's subview and navigation events
                // without the child's events keeping the parent alive.
                AttachWeakHandlers(controller);
            }

            // The old child's handlers are detached first so a page that has gone can no longer
            // drive this parent.
            if (Subview != null)
            {
                if (SubviewController != null)
                {
                    DetachWeakHandlers(SubviewController);
                }
                Subview.RemoveFromSuperview();
                Subview = null;
                SubviewController = null;
            }

            // ViewType is updated even when controller is null, and then the existing Subview
            // reference is reused.
            ViewType = type;
            if (controller != null)
            {
                SubviewController = controller;
                Subview = controller.View;
            }

            // Autoresizing masks are turned off so only the constraints below set the child's
            // frame.
            Subview.TranslatesAutoresizingMaskIntoConstraints = false;
            parentView?.AddSubview(Subview);

            // The two visual-format constraints pin the child flush to the top/bottom and
            // left/right edges of its superview.
            NSLayoutConstraint.ActivateConstraints(NSLayoutConstraint.FromVisualFormat(
                "V:|[Subview]|", 0, "Subview", Subview));

            NSLayoutConstraint.ActivateConstraints(NSLayoutConstraint.FromVisualFormat(
                "H:|[Subview]|", 0, "Subview", Subview));

            // Both tracking calls are started without awaiting, so screen reporting never delays
            // the page switch.
            TrackerSingleton.Instance?.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, type.ToString(), null, null, null);
            TrackerSingleton.Instance?.PdsmqApi.FlushAsync(10000);

            // CurrentScreen is set before the UI event is sent, because the event reads it back as
            // the screen name.
            DataCollector.Instance.CurrentScreen = type.ToString();
            DataCollector.Instance.SendSimpleUiEventAction(default(SimpleUiAction), DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", null, null, null, null);

            return true;
        }

        /// <summary>
        /// MakeWeak wraps each handler, and the second lambda lets the wrapper remove itself from
        /// the child's event.
        /// </summary>
        protected void AttachWeakHandlers(BaseViewController controller)
        {
            controller.SubViewCommandEvent += EventHandlerUtils.MakeWeak<EventArgs>(HandleSubViewCommandRequest,
                (eh) => { controller.SubViewCommandEvent -= eh; });
            controller.NavigationCommandEvent += EventHandlerUtils.MakeWeak<EventArgs>(HandleNavigationCommand,
                (eh) => { controller.NavigationCommandEvent -= eh; });
        }

        /// <summary>
        /// Unregister looks up the wrapper that was registered for the given handler on the child's
        /// event, so that exact wrapper can be removed.
        /// </summary>
        protected void DetachWeakHandlers(BaseViewController controller)
        {
            controller.SubViewCommandEvent -= EventHandlerUtils.Unregister<EventArgs>(controller.SubViewCommandEvent, HandleSubViewCommandRequest);
            controller.NavigationCommandEvent -= EventHandlerUtils.Unregister<EventArgs>(controller.NavigationCommandEvent, HandleNavigationCommand);
        }

        /// <summary>
        /// The child handles the toolbar's Back/Forward first; this level only uses its own stacks
        /// when the child reports it did not handle the direction.
        /// </summary>
        public virtual async Task<bool> HandleToolbarNavigation(NavDirection direction)
        {
            var handled = false;
            if (SubviewController != null)
            {
                handled = await SubviewController.HandleToolbarNavigation(direction);
            }
            if (!handled)
            {
                if (direction == NavDirection.Back)
                {
                    // Two or more entries means there is a page before the current one. Example:
                    // back stack A,B,C with C on top moves C to the forward stack, pops B, and
                    // asks for B by raising a navigation command.
                    if (_backStack.Count > 1)
                    {
                        handled = true;
                        // The current page goes onto the forward stack so a later Forward can
                        // return to it.
                        var forwardPageId = _backStack.Pop();
                        _forwardStack.Push(forwardPageId);
                        // The previous page is popped here as well, not just read.
                        var backPageId = (PageId)_backStack.Pop();
                        HandleNavigationCommand(this, new NavigationCommandArgs(backPageId, true));
                    }
                    else if (_backStack.Count == 1)
                    {
                        // With only the current page left there is no page to go back to, so the
                        // child view is just taken off screen and handled stays false.
                        Subview?.RemoveFromSuperview();
                    }
                }
                else // forward nav
                {
                    // Forward is only possible after at least one Back; ClearForwardStack empties
                    // this history.
                    if (_forwardStack.Count > 0)
                    {
                        handled = true;
                        var forwardPageId = (PageId)_forwardStack.Pop();
                        HandleNavigationCommand(this, new NavigationCommandArgs(forwardPageId, true));
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Subscribed to every child's NavigationCommandEvent through AttachWeakHandlers, so a
        /// child's request is re-raised on this controller and passed to its own parent unchanged.
        /// </summary>
        public virtual void HandleNavigationCommand(object sender, EventArgs e)
        {
            NavigationCommandArgs arg = e as NavigationCommandArgs;
            // Assumes the args are NavigationCommandArgs; the same args object is passed on, so
            // flags set by the first sender travel with it.
            RaiseNavigationCommandEvent(arg.Command, arg);
        }

        /// <summary>
        /// App commands pass straight down to the current child; subclasses override this to act on
        /// them at their level.
        /// </summary>
        public virtual void HandleAppCommand(AppCommandArgs arg)
        {
            SubviewController?.HandleAppCommand(arg);
        }

        /// <summary>
        /// Re-raises a child's subview command as this controller's own event so it reaches the
        /// next parent, keeping the command and its argument.
        /// </summary>
        public virtual void HandleSubViewCommandRequest(object sender, EventArgs e)
        {
            SubViewCommandArgs arg = e as SubViewCommandArgs;
            RaiseSubViewCommandEvent(arg.Command, arg.Arg);
        }

        /// <summary>
        /// Returns the child's answer, or false when there is no child; subclasses override this to
        /// handle toolbar ids themselves.
        /// </summary>
        public virtual async Task<bool> HandleToolbarCommand(NSObject sender, string id)
        {
            var handled = false;
            if (SubviewController != null)
                handled = await SubviewController.HandleToolbarCommand(sender, id);
            return handled;
        }

        /// <summary>
        /// Base pages do not handle the Home button themselves; overrides return true when they do.
        /// </summary>
        public virtual bool HomeButtonHandled()
        {
            return false;
        }

        /// <summary>
        /// async void, so callers cannot await it; the request is passed down to the child page.
        /// </summary>
        public virtual async void HandleNavigateHome()
        {
            await Task.Delay(0);
            SubviewController?.HandleNavigateHome();
        }

        /// <summary>
        /// Leaving for home is allowed unless the current child vetoes it; a controller with no
        /// child always allows it.
        /// </summary>
        public virtual async Task<bool> AllowNavigationHome()
        {
            bool allow;
            if (SubviewController != null)
            {
                allow = await SubviewController.AllowNavigationHome();
            }
            else
            {
                allow = true;
            }
            return allow;
        }

        /// <summary>
        /// Gives each nested page in turn a chance to react before the app closes.
        /// </summary>
        public virtual void HandleAppClosing(NSNotification notification)
        {
            SubviewController?.HandleAppClosing(notification);
        }

        /// <summary>
        /// Counts successful jobs toward a store rating prompt; jobs are only counted while the
        /// internet check passes, and the count is static, so jobs from every page add to the same
        /// total.
        /// </summary>
        public async Task IncrementJobCount()
        {
            if (_connectionHelper.IsInternetAvailable("https://apple.com")) //Verify Internet connectivity
            {
                if (_shouldSolicitRating)
                {
                    _successfulJobs++;
                    int reviewRequestCount = await _settingsHelper.GetSettingAsInt("ReviewRequestCount");
                    // A missing or negative stored count is treated as zero prompts so far.
                    reviewRequestCount = reviewRequestCount < 0 ? 0 : reviewRequestCount;
                    // The stored count sets how many jobs trigger the next prompt. Example: with 0
                    // earlier prompts the first job triggers one, with 1 the third job does, and
                    // with 2 or more any job once five have been counted. The 0 and 1 cases need
                    // an exact match.
                    if ((reviewRequestCount >= 2 && _successfulJobs >= 5)
                    || (reviewRequestCount == 1 && _successfulJobs == 3)
                    || (reviewRequestCount == 0 && _successfulJobs == 1))
                    {
                        // The static flag is cleared before the prompt, so no later job in this
                        // process can bring up a second one.
                        _shouldSolicitRating = false;
                        ResetJobCount();
                        SolicitRating();
                        // The prefix increment stores the new prompt count, so the next run waits
                        // for the next, larger threshold.
                        await _settingsHelper.SaveSetting("ReviewRequestCount", ++reviewRequestCount);
                    }
                }
            }
        }

        /// <summary>
        /// Only the static in-memory job counter is reset; the stored prompt count is untouched.
        /// </summary>
        public void ResetJobCount()
        {
            _successfulJobs = 0;
        }

        /// <summary>
        /// When _testMacRating is set, a local modal dialog stands in for the store prompt so the
        /// flow can be exercised; otherwise StoreKit decides whether a review prompt actually
        /// appears.
        /// </summary>
        public void SolicitRating()
        {
            if (_testMacRating)
            {
                var alert = new NSWhiteAlert();
                alert.AlertStyle = NSAlertStyle.Informational;
                alert.MessageText = "Enjoying " + BaseViewController.AppName + "?";
                alert.InformativeText = "This is a test dialog requesting an app rating!";
                alert.RunModal();
            }
            else
            {
                SKStoreReviewController.RequestReview();
            }
        }

        /// <summary>
        /// Opens the store's write-review page in the default browser, unlike SolicitRating, which
        /// asks for the in-app prompt.
        /// </summary>
        public void SolicitReview()
        {
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://apps.apple.com/us/app/hp-smart/idAPP_STORE_ID?action=write-review"));
        }

        /// <summary>
        /// Verify if the current device ModelName is in systems, update to installed DsplayName if so
        /// <param name="device"></param>
        /// </summary>
        protected string UpdateDisplayNameToInstalled(SmartAppDeviceDataContract device, bool pickerPage = false)
        {
            // Picks the name the user will recognise for the device and writes it into
            // device.DisplayName: first a system print queue whose URL contains the device's path,
            // then one whose URL contains the uuid part of that path, then a queue whose name
            // matches the model, and otherwise trims a "host (name)" label; the chosen name is
            // also returned.
            LogHelper.LogEnter();

            // Update device display name if already installed on user's machine
            PMServer.CreatePrinterList(out PMPrinter[] list);
            // Every print queue known to the system is fetched here; with none installed the later
            // else branch uses ModelName instead.
            var installedDevices = new List<PMPrinter>(list);

            if (installedDevices.Count > 0)
            {
                // The first system discovery entry with a non-empty path is used as the device
                // URI; without one the device Uuid is tried instead.
                string deviceUri = device.Discovery.SystemDevices.FirstOrDefault(s => !string.IsNullOrEmpty(s.Path))?.Path;
                if (deviceUri == null)
                {
                    deviceUri = device.Uuid;
                }

                string deviceUuid = !string.IsNullOrEmpty(deviceUri) && deviceUri.Contains("uuid=") ? deviceUri.Substring(deviceUri.IndexOf("uuid=") + 5) : string.Empty;
                // Matches by case-insensitive substring, so a queue URL that contains the full
                // device URI anywhere counts as installed.
                var foundInstalled = installedDevices.Find(obj => !string.IsNullOrEmpty(deviceUri) && obj.DeviceUrl != null && !string.IsNullOrEmpty(obj.DeviceUrl.AbsoluteString) && obj.DeviceUrl.AbsoluteString.Contains(deviceUri, StringComparison.OrdinalIgnoreCase));
                if (foundInstalled == null)
                {
                    _logHelper?.LogInfo("UpdateDisplayNameToInstalled: foundInstalled==null");
                }

                // The queue name is only applied when it is non-empty and differs from the name
                // already shown.
                if (foundInstalled != null && !string.IsNullOrEmpty(foundInstalled.Name) && !foundInstalled.Name.Equals(device.DisplayName))
                {
                    _logHelper?.LogInfo(() => $"UpdateDisplayNameToInstalled() - Changing {device.DisplayName} to {foundInstalled.Name}.");
                    device.DisplayName = foundInstalled.Name;
                }
                else if (!string.IsNullOrEmpty(deviceUuid))
                {
                    // Reached only when the full-URI match did not rename the device and a uuid
                    // was found; queue URLs are then searched for the bare uuid, which still
                    // matches if the scheme or host differ.
                    foundInstalled = installedDevices.Find(obj => !string.IsNullOrEmpty(deviceUri) && obj.DeviceUrl != null && !string.IsNullOrEmpty(obj.DeviceUrl.AbsoluteString) && obj.DeviceUrl.AbsoluteString.Contains(deviceUuid, StringComparison.OrdinalIgnoreCase));

                    if (foundInstalled != null && !string.IsNullOrEmpty(foundInstalled.Name) && !foundInstalled.Name.Equals(device.DisplayName))
                    {
                        _logHelper?.LogInfo(() => $"UpdateDisplayNameToInstalled() - Changing {device.DisplayName} to {foundInstalled.Name}.");
                        device.DisplayName = foundInstalled.Name;
                    }
                }
                else if (!string.IsNullOrEmpty(device.ModelName))
                {
                    // Reached only when no uuid is available; accepts any queue whose name
                    // contains or equals either the model name or the model series name.
                    foundInstalled = installedDevices.Find(obj => (obj.Name.Contains(device.ModelName) || obj.Name.Contains(device.ModelSeriesName) || obj.Name.Equals(device.ModelName) || obj.Name.Equals(device.ModelSeriesName)));
                    if (foundInstalled != null && !string.IsNullOrEmpty(foundInstalled.Name))
                    {
                        device.DisplayName = foundInstalled.Name;
                    }
                }
                else if (!string.IsNullOrEmpty(device.DisplayName) && !pickerPage)
                {
                    // Reached when there is no model name either; skipped on the device picker
                    // page, which keeps the raw label.
                    device.DisplayName = device.DisplayName.Trim();
                    // Only labels that start with the host name and contain parentheses are
                    // rewritten to the text inside them.
                    if (device.DisplayName.Contains('(') && device.DisplayName.Contains(')') && !string.IsNullOrEmpty(device.HostName) && device.DisplayName.StartsWith(device.HostName, StringComparison.Ordinal))
                    {
                        _logHelper?.LogInfo(() => $"UpdateDisplayNameToInstalled() - Changing {device.DisplayName} to {device.DisplayName.Split(new char[] { '(', ')' })[1]}.");
                        // Example: HostName "myhost" and label "myhost (Model X)" split on '(' and
                        // ')' into "myhost ", "Model X" and "", so the label becomes "Model X".
                        device.DisplayName = device.DisplayName.Split(new char[] { '(', ')' })[1];
                    }
                }
            }
            else if (device != null && !string.IsNullOrEmpty(device.ModelName) && !pickerPage)
            {
                _logHelper?.LogInfo(() => $"UpdateDisplayNameToInstalled() - Changing {device.DisplayName} to {device.ModelName}.");
                // Skipped on the picker page and when the model name is empty, so the label then
                // stays as it was.
                device.DisplayName = device.ModelName;  // If no drivers are installed, ModelName is the friendliest name available.
            }

            LogHelper.LogExit();
            // The updated DisplayName is returned; the same change is already visible on the
            // device object passed in.
            return device.DisplayName;
        }

        /// <summary>
        /// Reloads the devices saved by the device manager and returns its selected item, or null
        /// if that is not a SmartAppDeviceDataContract.
        /// </summary>
        protected async Task<SmartAppDeviceDataContract> GetPersistedSelectedDevice()
        {
            await _deviceManager.LoadApplicationDevicesAsync();
            return _deviceManager.SelectedItem as SmartAppDeviceDataContract;
        }

        /// <summary>
        /// Always returns true once the save completes; a failing save surfaces as an exception
        /// instead.
        /// </summary>
        protected async Task<bool> PersistSelectedDevice()
        {
            await _deviceManager.SaveApplicationDevicesAsync();
            return true;
        }

        /// <summary>
        /// Blocks the calling thread until the check finishes, because Task.Run's Result is read
        /// synchronously; returns false when no device is selected.
        /// </summary>
        protected bool IsSelectedDeviceOnline()
        {
            bool confirmedOnline = false;
            if (SelectedDevice != null)
            {
                // Network devices are probed on port 80 at their address; other devices go through
                // the USB check.
                confirmedOnline = Task.Run(() =>
                {
                    return SelectedDevice.Device.DeviceModel.IsNetworkConnected
                        ? _connectionHelper.VerifyRemoteConnection(SelectedDevice.Address, true, 80)
                        : _connectionHelper.VerifyUsbConnection(SelectedDevice.Device.DeviceModel);
                }).Result;
            }

            return confirmedOnline;
        }

        /// <summary>
        /// Shows the storyboard alert as a sheet over a dimming overlay and waits until it is
        /// dismissed by a button or by DismissAlert. It returns the args of the last button or link
        /// event, or null if the alert closed without one or could not be created.
        /// </summary>
        public async Task<AlertResultCommandArgs> DisplayAlert(AlertArguments args)
        {
            // Held for the whole time the alert is visible, so a second DisplayAlert waits until
            // the first has closed.
            using (await _alertLock.LockAsync())
            {
                AlertResultCommandArgs result = null;
                WKLinkIdEventArgs linkedArgs = null;
                // The alert comes from the "Main" storyboard identifier "CustomAlertID"; if
                // nothing comes back, no overlay is added and null is returned.
                var alertController = (CustomAlertViewController)NSStoryboard.FromName("Main", NSBundle.MainBundle).InstantiateControllerWithIdentifier("CustomAlertID");
                if (alertController != null)
                {
                    // The overlay is added before the sheet and removed in the finally block, so
                    // it goes away on every exit path.
                    var greenoverlay = AddGreyOverlay();

                    var appDelegate = NSApplication.SharedApplication.Delegate as Gotham_Mac.AppDelegate;

                    // The app delegate flag tells the rest of the app an alert is on screen; the
                    // finally block clears it if no handler did.
                    appDelegate.IsAlertDisplaying = true;

                    // A new source for each alert; it is stored in the static field so
                    // DismissAlert can reach the alert from any controller.
                    _alertCancellationTokenSource = new CancellationTokenSource();

                    var cancel = _alertCancellationTokenSource.Token;
                    cancel.GetAwaiter();

                    // create result holding obj and set event handler
                    alertController.AlertArgs = args;
                    // Each button click stores the result; a dismissing button ends the wait,
                    // while any other button runs its ClickAction and leaves the alert open.
                    alertController.AlertResultEvent += delegate (object alertvc, EventArgs arg)
                    {
                        result = arg as AlertResultCommandArgs;
                        var alertButton = result.Button;

                        if (alertButton.ShouldDismiss == true)
                        {
                            appDelegate.IsAlertDisplaying = false;

                            _alertCancellationTokenSource?.Cancel();
                            return;
                        }
                        else if (alertButton.ClickAction != null)
                        {
                            alertButton.ClickAction(alertController);
                        }
                        else
                        {
                            // A non-dismissing button must supply a ClickAction; the exception is
                            // thrown inside the alert's event, not to the code awaiting
                            // DisplayAlert.
                            throw new ArgumentNullException($"ClickAction - {alertButton.Title}", $"AlertButton is set to not dismiss, but no Action was provided.");
                        }
                    };

                    // A web link click records its args and clears the displaying flag but does
                    // not cancel the token, so DisplayAlert keeps waiting until the link's action
                    // or another dismissal ends the alert.
                    alertController.AlertWebLinkResultEvent += delegate (object alertvc, EventArgs arg)
                    {
                        result = arg as AlertResultCommandArgs;
                        linkedArgs = result.OptionalArg as WKLinkIdEventArgs;

                        var alertWebView = result.Web;

                        // The flag is cleared before the link's ClickAction runs, so the finally
                        // block will not dismiss the controller again.
                        appDelegate.IsAlertDisplaying = false;

                        alertWebView.ClickAction(alertController, linkedArgs);
                    };

                    // Presented from the main view controller, not from this page, so the sheet
                    // attaches to the main window whichever page asked for it.
                    _viewController?.PresentViewControllerAsSheet(alertController);

                    try
                    {
                        // Returns once the token is cancelled; the cancellation exception is
                        // swallowed because cancelling is the normal way the alert ends.
                        await cancel;
                    }
                    catch (OperationCanceledException) { }
                    finally
                    {
                        // Still flagged as displaying means no dismissing button was used (for
                        // example DismissAlert was called), so the sheet is closed here.
                        if (appDelegate.IsAlertDisplaying && alertController != null)
                        {
                            DismissViewController(alertController);
                            appDelegate.IsAlertDisplaying = false;
                        }

                        // The static source is cleared so a later DismissAlert does not cancel an
                        // alert that has already finished.
                        _alertCancellationTokenSource = null;
                        RemoveGreyOverlay(greenoverlay);
                    }
                }

                // The lock is only released after this point, so the next queued alert cannot
                // appear before this one is fully torn down.
                return result;
            }
        }

        /// <summary>
        /// Ends whichever alert is on screen, from any controller, because the source is static;
        /// with no alert showing it does nothing.
        /// </summary>
        public void DismissAlert()
        {
            if (_alertCancellationTokenSource != null)
            {
                _alertCancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Covers the target view with a half-transparent black, touch-blocking view and returns it
        /// so the caller can pass it to RemoveGreyOverlay.
        /// </summary>
        protected NSView AddGreyOverlay(NSView parent = null)
        {
            // Timing issue where a sheet is displayed during the closing of another sheet,
            // would result in a visual overlay being applied to the parent window's background after app is closed.
            // This is usually caused by the "Error MODAL" being displayed during packet exchange within DSS.
            // Attaching the view to the _viewController instead of the window body.
            var view = parent ?? _viewController.View;

            // The starting frame is taken from this page's view; the constraints below then
            // stretch it over the whole target view.
            var greenoverlay = new TouchDisabledBgView(this.View.Frame);
            greenoverlay.WantsLayer = true;
            greenoverlay.Layer.BackgroundColor = NSColor.Black.CGColor;
            // 0.5 opacity dims the content underneath while leaving it visible.
            greenoverlay.Layer.Opacity = 0.5f;
            greenoverlay.TranslatesAutoresizingMaskIntoConstraints = false;

            // If there is no current contector, the overlay is not added to the current window
            view?.AddSubview(greenoverlay);

            // Constraints are activated even when the overlay was not added to a view.
            NSLayoutConstraint.ActivateConstraints(NSLayoutConstraint.FromVisualFormat(
            "V:|[Subview]|", 0, "Subview", greenoverlay));

            NSLayoutConstraint.ActivateConstraints(NSLayoutConstraint.FromVisualFormat(
                "H:|[Subview]|", 0, "Subview", greenoverlay));

            return greenoverlay;
        }

        /// <summary>
        /// Accepts null, so callers can pass whatever AddGreyOverlay returned.
        /// </summary>
        protected void RemoveGreyOverlay(NSView overlay)
        {
            overlay?.RemoveFromSuperview();
        }

        /// <summary>
        /// Shows a one-button error alert for a sign-in failure; a cancelled sign-in, or any value
        /// not listed, leaves the message empty and shows nothing.
        /// </summary>
        public void DisplayHpcSignInError(HPC_SIGNIN_ERROR error)
        {
            var resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Mac);

            var title = resourceInstance.GetString("LoginUnavailableTitle");
            string message = string.Empty;

            // Unknown and SignInError show the same message.
            if (error == HPC_SIGNIN_ERROR.Unknown)
            {
                message = resourceInstance.GetString("LoginUnavailable");
            }
            else if (error == HPC_SIGNIN_ERROR.SignInError)
            {
                message = resourceInstance.GetString("LoginUnavailable");
            }
            else if (error == HPC_SIGNIN_ERROR.TimeCheckError)
            {
                message = resourceInstance.GetString("LoginTimeCheckError.Text");
            }
            else if (error == HPC_SIGNIN_ERROR.LoginCancelled)
            {
                message = string.Empty;
            }

            // An empty message is the signal to show no alert.
            if (!string.IsNullOrEmpty(message))
            {
                var alertArgs = new AlertArguments(
                    AlertStyle.Error,
                    title,
                    message);
                alertArgs.AddButton(AlertButtonStyle.Primary, resourceInstance.GetString("Ok"), (int)AlertResult.OK, shouldDismiss: true);

                // The alert is started without awaiting, so this method returns while the alert
                // may still be on screen.
                DisplayAlert(alertArgs).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Used by all but Welcome wizard final page to bring up OOBE for those selection of OOBE operations that require display.
        /// </summary>
        /// <param name="selectedDevice"></param>
        /// <returns></returns>
        public async Task<bool> CanLaunchOobe(SmartAppDeviceDataContract selectedDevice = null)
        {
            // Returns true only for an online device whose Wi-Fi setup support is Supported. A
            // DesignJet device also needs an OOBE status reply, and a device passed in that is
            // already the manager's selected item always gets false.
            _deviceManager?.Logger?.LogEnter();

            var canLaunch = false;

            // Falls back to the manager's selected item when no device is passed in.
            var device = selectedDevice ?? _deviceManager?.SelectedItem as DeviceDataContract;
            if (device != null)
            {
                // DesignJet devices are rejected early when DoesOobeConfigTreeExist gets no status
                // text back.
                if (device.IsDesignJetDevice)
                {
                    var configTreeExists = await DoesOobeConfigTreeExist(device);
                    if (!configTreeExists)
                    {
                        //canLaunch is false
                        _deviceManager?.Logger?.LogInfo(() => $"DesignJet device with no OobeConfig tree");
                        _deviceManager?.Logger?.LogExit(() => $"canLaunch = {canLaunch}");
                        return canLaunch;
                    }
                }

                // True only when a device was passed in and it equals the manager's current
                // selection; then OOBE is not launched.
                bool isSameAsTheSelectedDevice = (selectedDevice != null && _deviceManager?.SelectedItem != null && selectedDevice.Equals(_deviceManager?.SelectedItem));
                if (!isSameAsTheSelectedDevice)
                {
                    if (device?.IsOnline == true)
                    {
                        int counter = 0;

                        // Queries the support state until it is no longer None, at most ten times.
                        // Example: known after the first call leaves counter 1; already known
                        // leaves 0; still None after ten calls ends with counter 11.
                        while (device.WifiSupportState == SupportState.None && ++counter <= 10)
                        {
                            await _deviceManager.DeviceOperationService.GetWifiSupportState(
                                    device, (value) => 
                                    { 
                                        device.WifiSupportState = value; 
                                    });
                        }

                        // The iteration count is logged so slow or failing state lookups can be
                        // seen in the log.
                        _deviceManager.Logger?.LogInfo(() => $"Took {counter} iterations to get device.WifiSupportState = {device.WifiSupportState.ToString()}");

                        // Only Supported enables launch; Unsupported or a state still None leaves
                        // canLaunch false.
                        if (device.WifiSupportState == SupportState.Supported)
                            canLaunch = true;
                    }
                }
                else
                {
                    _deviceManager?.Logger?.LogInfo("Newly installed device was previously selected");
                }
            }
            else
            {
                _deviceManager?.Logger?.LogInfo("DesignJet device with no OobeConfig tree");
            }

            _deviceManager?.Logger?.LogExit(() => $"canLaunch = {canLaunch}");
            return canLaunch;
        }

        /// <summary>
        /// Asks the device for its OOBE status text and treats any non-blank reply as the config
        /// tree being present.
        /// </summary>
        protected async Task<bool> DoesOobeConfigTreeExist(DeviceDataContract ddc)
        {
            // Both the loop condition and the failure branch decrement retries. Traced from 3: a
            // first call, a failure drops it to 1 and waits 100 ms, a second call, then a failure
            // drops it to -1 and the loop stops, so at most two calls are made.
            int retries = 3;
            bool succeeded = false;
            while (!succeeded && --retries >= 0)
            {
                var result = await _deviceManager.DeviceOperationService.GetOobeStatusAsText(ddc);

                if (!string.IsNullOrWhiteSpace(result))
                {
                    succeeded = true;
                    break;
                }
                else
                {
                    succeeded = false;
                    // The pause only happens when another attempt will follow, so a final failure
                    // returns without waiting.
                    if (--retries > 0)
                    {
                        // give it a little break before spinning on get OOBE status
                        await Task.Delay(100);
                    }
                }
            }

            // False when every attempt returned blank text.
            return succeeded;
        }

        /// <summary>
        /// Scales srcImage to fit inside maxWidth by maxHeight while keeping its aspect ratio, and
        /// draws it into a new image of exactly that size. Note that srcImage.Size itself is
        /// changed.
        /// </summary>
        protected NSImage GetResizedImage(NSImage srcImage, nfloat maxWidth, nfloat maxHeight)
        {
            nfloat ratio;

            // The smaller of the two ratios is used so both sides fit. Example: a 400x200 image
            // into 100x100 gives ratios 0.25 and 0.5, so 0.25 is used and the image becomes
            // 100x50.
            nfloat ratioX = maxWidth / srcImage.Size.Width;
            nfloat ratioY = maxHeight / srcImage.Size.Height;
            if (ratioX < ratioY)
            {
                ratio = ratioX;
            }
            else
            {
                ratio = ratioY;
            }

            nfloat width = srcImage.Size.Width * ratio;
            nfloat height = srcImage.Size.Height * ratio;
            // Setting Size here changes the image object passed in, so the caller's image keeps
            // the new size afterwards.
            srcImage.Size = new CGSize(width, height);

            // The canvas is always the full maximum size; the scaled image is drawn from the
            // origin, so any leftover space stays empty.
            NSImage newImage = new NSImage(new CGSize(maxWidth, maxHeight));
            newImage.LockFocus();

            // Drawing happens between LockFocus and UnlockFocus so it lands in newImage and not on
            // screen.
            srcImage.Draw(new CGRect(CGPoint.Empty, srcImage.Size));

            newImage.UnlockFocus();
            return newImage;
        }

        /// <summary>
        /// Sets up the static _appCapsVm that later checks read (CreatePotgQueues reads its
        /// entitlements); the capabilities are initialized before the view model that wraps them.
        /// </summary>
        protected async Task InitializeAppCapabilities()
        {
            IApplicationCapabilities appCaps = TheContainer.Resolve<IApplicationCapabilities>();
            // The result of this model-support check is not used; the call is awaited so it
            // finishes before the capabilities are initialized.
            await _deviceManager.CharacteristicsService.IsModelSupported("IXVEVO AMP");

            await appCaps.InitializeAsync(_deviceManager, _logHelper, _appStorage, _devSettings);

            // The view model wraps the capabilities object just initialized, and is then
            // initialized with the same services.
            _appCapsVm = new ApplicationCapabilitiesVm(appCaps, _systemInfo);
            await _appCapsVm.InitializeAsync(_deviceManager, _logHelper, _appStorage, _devSettings);
        }

        /// <summary>
        /// Tells the user a printer driver was installed, then saves a snapshot of the currently
        /// installed printers to app storage, whatever the user clicked.
        /// </summary>
        protected async Task DisplayAutoInstallSuccess(string printerName)
        {
            var resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Mac);
            var msg = string.Format(resourceInstance.GetString("InstalledPrinterDriverMessage.Text"), printerName);

            AlertArguments autoInstallSuccessArgs = new AlertArguments(
                                    AlertStyle.Success,
                                    resourceInstance.GetString("InstalledPrinterDriver.Text"),
                                    msg);

            autoInstallSuccessArgs.AddButton(AlertButtonStyle.Primary, resourceInstance.GetString("Ok"), (int)AlertResult.OK, shouldDismiss: true);

            // Only an OK reply clears the native print dialog flag; a null result leaves it as it
            // was.
            var response = await DisplayAlert(autoInstallSuccessArgs);
            if (response != null && response.Value == (int)AlertResult.OK)
            {
                IsNativePrintDialogDisplayed=false;
            }

            // A throwaway OobeViewController is created only to read the installed printer list.
            var oobeViewController = new OobeViewController(null, null);
            var installedPrinters = oobeViewController.GetCurrentlyInstalledPrinters();
            _logHelper?.LogInfo("Saving the newly-found-printers list to app-storage When Autoinstall success.");
            // The list is written to "InstalledDevicesList.xml" in app storage after the alert has
            // closed.
            await _appStorage.SaveList("InstalledDevicesList.xml", installedPrinters);
        }

        /// <summary>
        /// Uses the same message as DisplayAutoInstallSuccess under a USB-connected title, and only
        /// shows the alert.
        /// </summary>
        protected async Task DisplayConnectUSBSuccess(string printerName)
        {
            var resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Mac);
            var msg = string.Format(resourceInstance.GetString("InstalledPrinterDriverMessage.Text"), printerName);

            AlertArguments autoInstallSuccessArgs = new AlertArguments(
                                    AlertStyle.Success,
                                    resourceInstance.GetString("UsbDeviceConnected.Text"),
                                    msg);

            autoInstallSuccessArgs.AddButton(AlertButtonStyle.Primary, resourceInstance.GetString("Ok"), (int)AlertResult.OK, shouldDismiss: true);
            await DisplayAlert(autoInstallSuccessArgs);

        }

        /// <summary>
        /// Refreshes whether the selected device is installed on this Mac and saves the device list
        /// only when that status changed. Exceptions are logged and not rethrown.
        /// </summary>
        protected async Task CheckAndUpdateInstallStatus()
        {
            _logHelper.LogEnter();
            try
            {
                if (SelectedDevice != null)
                {
                    // The status before the refresh is kept so the save below happens only on a
                    // real change.
                    bool lastInstallStatus = SelectedDevice.Device.DeviceModel.IsAssociated;

                    //check if the USB device is installed.
                    if (SelectedDevice.Device.DeviceModel.IsUsbConnected)
                    {
                        // USB devices are rediscovered first so the install check works from
                        // current discovery data.
                        await _deviceManager.DeviceDiscoveryService.RefreshDeviceAsync(SelectedDevice.Device.DeviceModel.Discovery);
                    }

                    await _deviceManager.DeviceDiscoveryService.AssociatedDeviceProvider.UpdateInstallStatusAsync(SelectedDevice.Device.DeviceModel.Discovery);

                    // Skipping the save when nothing changed avoids rewriting the stored device
                    // list on every call.
                    if (SelectedDevice.Device.DeviceModel.IsAssociated != lastInstallStatus)
                    {
                        await _deviceManager.SaveApplicationDevicesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers continue as if the refresh had succeeded.
                _logHelper?.LogException("CheckAndUpdateInstallStatus", ex);
            }
            _logHelper.LogExit();
        }

        /// <summary>
        /// Sets up the logon service only when the internet is available and both services resolve
        /// from the container; the method returns true in every case.
        /// </summary>
        protected async Task<bool> InitializeLogonService(bool internetStatus)
        {
            var logonSvc = TheContainer.Resolve<IOwsCommunication>();
            var systemUtilities = TheContainer.Resolve<IHPSystemUtilities>();

            if (logonSvc != null && systemUtilities != null && internetStatus)
            {
                var logonService = await logonSvc.InitializeLogonService();
                if (logonService != null)
                {                    
                    // The logon service is registered first and the service-discovery
                    // initialization runs after it, in that order.
                    LogonServiceActive.Register(logonService);
                    await IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.InitFromServiceDiscovery();
                }
               
            }
            // The result does not say whether a logon service was actually set up.
            return true;
        }

        /// <summary>
        /// Remove the currently selected device from HPC.
        /// Note: This will call out if internet is available, but will always reset the device to not-associated even if internet is unavailable.
        /// This way, they can not-forget it to re-associate with it.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ForgetThisPrinter(string printerName = "")
        {
            // Asks the user to confirm forgetting the selected printer and, on Forget, has the
            // main view controller remove it; returns true only in that case.
            var didForget = false;
            var resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.Mac);

            var titleStr = resourceInstance.GetString("ForgetThisPrinterTitle_Mac");
            var prnName = printerName;
            // An explicit printerName wins; otherwise the selected device's name fills the title.
            if (string.IsNullOrEmpty(prnName) && SelectedDevice != null)
            {
                prnName = SelectedDevice.DisplayName;
            }
            // The title resource holds a format placeholder that takes the printer name.
            var title = string.Format(titleStr, prnName);

            // SelectedDevice is rebuilt from the manager's selection, or from the saved devices,
            // before the alert; this fires the selection change notifications and
            // OnSelectedDeviceChanged.
            SelectedDevice = new DeviceModel(new DeviceVm((_deviceManager.SelectedItem ?? await GetPersistedSelectedDevice()) as SmartAppDeviceDataContract, _deviceManager, _deviceManager.CreateDeviceStatus(), _connectionHelper));
            var alertArgs = new AlertArguments(
                AlertStyle.Question,
                title,
                resourceInstance.GetString("ForgetThisPrinterDesc_Mac"),
                SelectedDevice?.DeviceImageSmall);
            alertArgs.AddButton(AlertButtonStyle.Primary, resourceInstance.GetString("ForgetButton_Mac"), (int)AlertResult.Yes, shouldDismiss: true);
            alertArgs.AddButton(AlertButtonStyle.Secondary, resourceInstance.GetString("CancelButton_Mac"), (int)AlertResult.No, shouldDismiss: true);
            // Both buttons dismiss, so the result carries either Yes or No.
            AlertResultCommandArgs result = await DisplayAlert(alertArgs);
            // Anything other than Yes, including a null result from an externally dismissed alert,
            // leaves the printer as it is.
            if (result != null && result.Value == (int)AlertResult.Yes)
            {
                await _viewController.ForgetSelectedDevice();
                didForget = true;
            }

            return didForget;
        }

        /// <summary>
        /// Shows the web view model's current error dialog and sends the user's choice back to the
        /// model as a dialog response.
        /// </summary>
        protected async Task DisplayJWebViewError(IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase vm, IResourceInstance resourceInstance)
        {
            int response = 0;
            var errorTitle = vm.ErrorTitleText;
            var errorBody = vm.ErrorBodyText;
            AlertArguments errorArgs = new AlertArguments(
                                                AlertStyle.Error,
                                                errorTitle,
                                                errorBody);

            string btn1Text = string.Empty;
            string btn2Text = string.Empty;

            // NetworkError and ErrorReply get only a primary button; the other listed dialogs also
            // get a secondary one. Unlisted values leave the primary button text empty.
            switch (vm.ActiveModalDlg)
            {
                case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.NetworkError:
                    btn1Text = resourceInstance.GetString("OKBtn.Content");
                    btn2Text = null;
                    break;
                case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.NoProductError:
                    btn1Text = resourceInstance.GetString("RetryBtn.Content");
                    btn2Text = resourceInstance.GetString("CancelBtn.Content");
                    break;
                case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.WebException:
                    btn1Text = resourceInstance.GetString("OKBtn.Content");
                    btn2Text = resourceInstance.GetString("CancelBtn.Content");
                    break;
                case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.ExceptionReply:
                    btn1Text = resourceInstance.GetString("TryAgainBtn.Content");
                    btn2Text = resourceInstance.GetString("CancelBtn.Content");
                    break;
                case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.ErrorReply:
                    btn1Text = resourceInstance.GetString("OKBtn.Content");
                    btn2Text = null;
                    break;
            }

            // The primary button always reports OK and the secondary always reports No; the
            // meaning of each is decided below.
            errorArgs.AddButton(AlertButtonStyle.Primary, btn1Text, (int)AlertResult.OK, shouldDismiss: true);
            if (btn2Text != null)
            {
                errorArgs.AddButton(AlertButtonStyle.Secondary, btn2Text, (int)AlertResult.No, shouldDismiss: true);
            }

            // A null result, for example after DismissAlert, sends no response to the model.
            AlertResultCommandArgs result = await DisplayAlert(errorArgs);
            if (result != null)
            {
                response = result.Value;
                if (response == (int)AlertResult.OK)
                {
                    // Mapping for the primary button: NoProductError gives Retry, NetworkError
                    // gives Cancel, WebException and ErrorReply give OK, and ExceptionReply gives
                    // TryAgain.
                    switch (vm.ActiveModalDlg)
                    {
                        case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.NoProductError:
                            await vm.HandleErrorModalDlgResponse(IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlgResponse.Retry);
                            break;
                        case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.NetworkError:
                            await vm.HandleErrorModalDlgResponse(IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlgResponse.Cancel);
                            break;
                        case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.WebException:
                            await vm.HandleErrorModalDlgResponse(IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlgResponse.OK);
                            break;
                        case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.ExceptionReply:
                            await vm.HandleErrorModalDlgResponse(IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlgResponse.TryAgain);
                            break;
                        case IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlg.ErrorReply:
                            await vm.HandleErrorModalDlgResponse(IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlgResponse.OK);
                            break;
                    }
                }
                else if (response == (int)AlertResult.No)
                {
                    // The secondary button always sends Cancel, whichever dialog was showing.
                    await vm.HandleErrorModalDlgResponse(IXVEVO.ExtensionsVm.JWebVms.HpJWebVmBase.ErrorModalDlgResponse.Cancel);
                }
            }
        }

        /// <summary>
        /// We should really only ever need 1 set of potg queues, but we will leave the structures in place
        /// in case multiple local logons are required in the future
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<bool> RecreatePotgQueues(string userId)
        {
            // Clearing the owner first lets CreatePotgQueues run again for the same user, since it
            // skips a user who already owns the queues; it returns true in every case.
            _currentQueuesOwner = string.Empty;
            await CreatePotgQueues(userId);
            return true;
        }
        /// <summary>
        /// Creates POtG print queues for each printer the signed-in user has claimed, but only for
        /// a Connected plan, when no creation is in progress and the user differs from the current
        /// owner; it returns true in every case.
        /// </summary>
        public async Task<bool> CreatePotgQueues(string userId)
        {
            // Set while a pass runs, so a second call made during the awaits below returns at
            // once.
            if (!_creatingQueues)
            {
                // The owner check makes repeated calls for the same user do nothing until
                // RecreatePotgQueues or a delete clears the owner.
                if (_appCapsVm?.Entitlements?.PlanInfo.ProgramLevel == Program_level.Connected && !userId.Equals(_currentQueuesOwner))
                {
                    _logHelper.LogEnter("POTG");
                    _creatingQueues = true;
                    _currentQueuesOwner = userId;

                    // Queues already tracked for this user id are removed before new ones are
                    // made.
                    DeletePotgQueuesForUser(userId);

                    //Retrieve all printers claimed by the user
                    var connectedService = TheContainer.Resolve<IConnectedService>();
                    // Claimed printers are fetched with the active logon service; a null or empty
                    // list creates nothing and only logs which case happened.
                    var claimedPrinters = await connectedService.GetAuthorizedClaimedPrinters(LogonServiceActive.Instance);
                    if (claimedPrinters != null && claimedPrinters.Count > 0)
                    {
                        var newQueues = new List<string>();
                        var ep = $"{LogonServiceActive.Instance.GivenName[0].ToString().ToUpper()}{LogonServiceActive.Instance.FamilyName[0].ToString().ToUpper()}";

                        foreach (var cp in claimedPrinters)
                        {
                            // Queue names end with the shared suffix, which DeleteAllPotgQueues
                            // later uses to find stray queues. Example: a printer named "Office"
                            // gets "Office - Print with Private Pickup".
                            string potgName = $"{cp.Printer_info.Bonjour_name} - {POTG_Queue_Suffix}";

                            var requester = new PrintOnTheGo.PotgRestRequester(_logHelper);
                            // Existing queues are skipped and not created again.
                            var queueExists = requester.PotgQueueExists(potgName);
                            if (!queueExists)
                            {
                                // The handler records a queue in newQueues only on success; on
                                // failure it removes any queue that was left behind.
                                requester.POTGEvent += (object resp, EventArgs e) => {
                                    var arg = e as PrintOnTheGo.PotgRestRequester.POTGResponseWithArgs;
                                    if (arg.Response)
                                    {
                                        newQueues.Add(potgName);
                                        _logHelper?.LogInfo(() => "Successfully created POtG queue: " + arg.QueueName);
                                    }
                                    else
                                    {
                                        // A failed creation can still leave a queue on the system,
                                        // so it is checked for and deleted.
                                        var queueCreated = requester.PotgQueueExists(arg.QueueName);
                                        if (queueCreated)
                                        {
                                            requester.DeletePotgQueues(new List<string> { arg.QueueName });
                                            _logHelper?.LogInfo(() => "Failed to create POtG queue: " + arg.QueueName);
                                        }
                                    }
                                };
                                // The access code, user id, printer name, queue name and the
                                // printer's IPP endpoint are passed to the requester.
                                requester.CreatePotgQueueFromEndpoint(LogonServiceActive.Instance.AccessCode, LogonServiceActive.Instance.UserId, cp.Printer_info.Bonjour_name, potgName, cp.LinkIppEndpoint);
                            }
                        }

                        // The same list object the handlers add to is stored, so successes
                        // reported later still appear under this user.
                        PotgQueues[userId] = newQueues;
                    }
                    else
                    {
                        var cpLogString = "POTG - claimedPrinters was " + (claimedPrinters == null ? "null" : "empty");
                        _logHelper?.LogInfo(cpLogString);
                    }

                    // The guard is cleared and the method exit logged only when the pass gets this
                    // far.
                    _creatingQueues = false;
                    _logHelper.LogExit("POTG");
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the tracked queues of one user that still exist on the system, then forgets that
        /// user and clears the owner. Unknown or empty ids do nothing.
        /// </summary>
        public void DeletePotgQueuesForUser(string userId)
        {
            if (!string.IsNullOrEmpty(userId) && PotgQueues.ContainsKey(userId))
            {
                var queues = PotgQueues[userId];
                var requester = new PrintOnTheGo.PotgRestRequester(_logHelper);
                foreach (var q in queues)
                {
                    // Queues already removed outside the app are skipped.
                    var queueExists = requester.PotgQueueExists(q);
                    if (queueExists)
                    {
                        requester.DeletePotgQueues(new List<string> { q });
                    }
                }
                // Clearing the owner lets the next CreatePotgQueues call rebuild queues for any
                // user.
                PotgQueues.Remove(userId);
                _currentQueuesOwner = string.Empty;
            }
        }

        /// <summary>
        /// Removes every tracked POtG queue for all users, then sweeps the system for any queue
        /// whose name ends with the suffix, so queues the dictionary no longer lists are removed
        /// too.
        /// </summary>
        public void DeleteAllPotgQueues()
        {
            //Delete any existing queues by userId
            var requester = new PrintOnTheGo.PotgRestRequester(_logHelper);
            // The dictionary is cleared only after its loops have finished, since it cannot change
            // while its keys are being enumerated.
            if (PotgQueues.Count > 0)
            {
                foreach (var userId in PotgQueues.Keys)
                {
                    foreach (var q in PotgQueues[userId])
                    {
                        var queueExists = requester.PotgQueueExists(q);
                        if (queueExists)
                        {
                            requester.DeletePotgQueues(new List<string> { q });
                        }
                    }
                }

                PotgQueues.Clear();
            }

            //Just in case a queue got orphaned and isn't on the PotgQueues list look one more time for any f them to delete
            PMServer.CreatePrinterList(out PMPrinter[] queues);
            // Every system print queue is listed, and only those whose names end with the POtG
            // suffix are kept.
            var existingPotgQueues = new List<PMPrinter>(queues);
            // Entries are removed from the list when their names lack the suffix, leaving only
            // POtG queues.
            existingPotgQueues.RemoveAll(dev => !dev.Name.EndsWith(POTG_Queue_Suffix));
            if (existingPotgQueues.Count > 0)
            {
                var toDelete = new List<string>();
                foreach (var eq in existingPotgQueues)
                {
                    toDelete.Add(eq.Name);
                }

                // The stray queues are deleted in a single call.
                requester.DeletePotgQueues(toDelete);
            }

            // The owner is reset even when nothing was deleted.
            _currentQueuesOwner = string.Empty;
        }

        /// <summary>
        /// Builds an attributed string from resource text marked up for TextFormatHelper, using the
        /// text field's font size and alignment. A null string gives an empty attributed string.
        /// </summary>
        public NSAttributedString GetResourceString(string resourceStr, NSTextField txtField)
        {
            NSMutableAttributedString strToDisplay = new NSMutableAttributedString();
            if (resourceStr != null)
            {
                // The markup is split into runs; each run is appended in order and then styled by
                // its type.
                var runs = TextFormatHelper.FormatString(resourceStr);
                foreach (var run in runs)
                {
                    var attStr = new NSAttributedString(run.RunValue);
                    strToDisplay.Append(attStr);
                    if (run.RunType == TextFormatHelper.RunTypeEnum.Italic)
                    {
                        // The run just appended fills the end of the string, so its range starts
                        // at the current length minus the run length. Example: length 12 after
                        // adding a 5-character run gives range 7 to 12.
                        var range = new NSRange(strToDisplay.Length - run.RunValue.Length, run.RunValue.Length);
                        // Italic runs are set to non-bold in the regular custom font; no italic
                        // trait is applied here.
                        strToDisplay.ApplyFontTraits(NSFontTraitMask.Unbold, range);
                        strToDisplay.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(CustomFonts.HP_REGULAR, txtField.Font.PointSize), range);
                    }
                    else if (run.RunType == TextFormatHelper.RunTypeEnum.Bold)
                    {
                        var range = new NSRange(strToDisplay.Length - run.RunValue.Length, run.RunValue.Length);
                        strToDisplay.ApplyFontTraits(NSFontTraitMask.Bold, range);
                        strToDisplay.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(CustomFonts.HP_BOLD, txtField.Font.PointSize), range);
                    }
                }

                // Color and paragraph style go over the whole string after all runs are added, so
                // they cover every run.
                NSRange completeTextRange = new NSRange(0, strToDisplay.Length);
                strToDisplay.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.DarkGray, completeTextRange);

                // Display text in the same alignment as the one that has been set on the field
                var paragrafStyle = new NSMutableParagraphStyle();
                // The field's own alignment is copied so the attributed text lines up as the field
                // was set up.
                paragrafStyle.Alignment = txtField.Alignment;
                strToDisplay.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragrafStyle, completeTextRange);
            }
            return strToDisplay;
        }

        /// <summary>
        /// Forwards every property change of a DeviceAuthenticationVm to the parent as a DeviceAuth
        /// subview command, with the property name and this controller's class name; other senders
        /// are ignored.
        /// </summary>
        protected void DeviceAuth_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DeviceAuthenticationVm authVm = sender as DeviceAuthenticationVm;
            if (authVm != null)
            {
                RaiseSubViewCommandEvent(SubViewCommand.DeviceAuth, new DeviceAuthCommandArgs(authVm, e.PropertyName, this.GetType().Name));
            }
        }

        /// <summary>
        /// Shows the no-network sheet from the "ConnectClient" storyboard directly over this page.
        /// </summary>
        protected void TestModalSheet()
        {
            var vc = (NoNetworkViewController)NSStoryboard.FromName("ConnectClient", NSBundle.MainBundle).InstantiateControllerWithIdentifier("OobeNoNetworkID");
            if (vc != null)
            {
                PresentViewControllerAsSheet(vc);
            }
        }

        /// <summary>
        /// Sends a command to this controller's parent through the weak handler set up in
        /// AttachWeakHandlers; it always returns true.
        /// </summary>
        public bool RaiseSubViewCommandEvent(SubViewCommand cmd, object arg = null)
        {
            SubViewCommandEvent(this, new SubViewCommandArgs(cmd, arg));
            return true;
        }

        /// <summary>
        /// Starts a new navigation request with the flag set to false, unlike the back/forward
        /// requests built in HandleToolbarNavigation.
        /// </summary>
        public bool RaiseNavigationCommandEvent(PageId cmd)
        {
            NavigationCommandEvent(this, new NavigationCommandArgs(cmd, false));
            return true;
        }

        /// <summary>
        /// cmd is not used; the request is taken wholly from arg, which is passed on as it is.
        /// </summary>
        public bool RaiseNavigationCommandEvent(PageId cmd, NavigationCommandArgs arg)
        {
            NavigationCommandEvent(this, arg);
            return true;
        }

        /// <summary>
        /// Exposes the static settings shared by every controller.
        /// </summary>
        public IAppSettings AppSettings()
        {
            return _appSettings;
        }

        public IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses.ContentCommonHelper ContentCommonHelper()
        {
            return _settingsHelper;
        }

        /// <summary>
        /// Drops all forward history, so a later Forward in HandleToolbarNavigation has no page to
        /// go to until Back is used again.
        /// </summary>
        public void ClearForwardStack()
        {
            _forwardStack.Clear();
        }
    }
}
