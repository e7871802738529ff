/*
 * Ends the OOBE setup flow and records timing for it. GoHome stops device watching and then tries
 * one direct route: the page behind a locked tile, the MNS dashboard after a sign-in or sign-up
 * deeplink or an add-printer deeplink, or the device picker for a pending addPrinter activity. If
 * no route navigates, the shared done flag stays false, so DoGoHomeActivities runs (at most once,
 * guarded by _doneGoHomeActivities) and the shell returns home. On every path it adds an
 * end-of-flow timestamp to SaveTimeStamps, moves those stamps into the tracker's LocalContext
 * through LogHelperLogValues, and sends timing data. StartDeviceWatcher and StopDeviceWatcher
 * attach and detach the same three handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.OwsCommunication.Abstractions;
using HpConnected.Portable;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public partial class OobeSetupHelper : IOobeSetupHelper
    {
        /// <summary>
        /// Entry point for leaving OOBE; args may be null, and every branch below checks it with
        /// null-conditional access before use.
        /// </summary>
        public async Task GoHome(OobeExtCommandEventArgs args)
        {
            Logger?.LogEnter(() => $"OOBE GoHome {LaunchContext}");
            Logger?.LogInfo(LogLevel.DEBUG, () => $"OOBE GoHome LaunchContext:{LaunchContext} _currentState:{_currentState}, ConnectionTypeSelected:{ConnectionTypeSelected}, PrinterConnection:{PrinterConnection}", true);
            // Detaches the device handlers first so add/remove events stop reaching this helper
            // while it tears down.
            StopDeviceWatcher();
            ExitOobeSetup = true;
            // Set to true only by a branch that navigated to a specific page; while it stays
            // false, the DoGoHomeActivities call and the ShellTitleBar.GoHome block further down
            // both run.
            var done = false;
            try
            {
                if ( 
                    (args?.onBoardingType == OwsCommunication.OwsSetupOnboardingType.lockedTile))
                {
                    // Resetting the flag means that if this branch fails to navigate,
                    // DoGoHomeActivities runs again even if an earlier GoHome already ran it.
                    _doneGoHomeActivities = false;
                    Logger?.LogInfo(LogLevel.DEBUG, () => $"OOBE Locked tile :{args.lockedTile?.AppItem?.SortId} {ShellTitleBar.CurrentNavPageId}  Current Cumulative State Info:[{CumulativeStateString.ToString()}]", true);
                    // Picks up the active logon instance when one exists; otherwise the previously
                    // held _logonService is used as is.
                    if (Jarvis.Auth.LogonServiceActive.Instance != null)
                    {
                        _logonService = Jarvis.Auth.LogonServiceActive.Instance;
                    }

                    // A user counts as logged in purely by having a non-null AccessCode.
                    var isUserLoggedIn = _logonService.AccessCode != null;
                    Logger?.LogInfo(LogLevel.DEBUG, () => $"isUserOnboardingComplete:{IsUserOnboardingComplete} isUserLoggedIn:{isUserLoggedIn}");
                    if (isUserLoggedIn && IsUserOnboardingComplete)
                    {
                        var pageId = PageId.None;
                        string analyticsLabel = null;
                        try
                        {
                            // Enum.Parse throws on a null or unknown name; the catch below logs it
                            // and pageId stays None. For example, an AppItem whose PageId string
                            // matches no PageId member leaves done false, so the default home path
                            // runs.
                            pageId = (PageId)Enum.Parse(typeof(PageId), args.lockedTile?.AppItem?.PageId);
                            analyticsLabel = args.lockedTile?.Command?.AnalyticsLabel;
                            if (string.IsNullOrEmpty(analyticsLabel))
                            {
                                // Falls back to the tile's SortId when the command carries no
                                // analytics label.
                                analyticsLabel = args.lockedTile?.AppItem?.SortId?.ToString();
                            }
                        }
                        catch(Exception e)
                        {
                            Logger?.LogException(" exception ", e);
                        }
                        // A page name that parses to PageId.None is treated the same as a parse
                        // failure.
                        done = pageId != PageId.None;

                        if (done)
                        {
                            // Clears the back stack and hides navigation before navigating, so the
                            // target page sits directly above home with no back button.
                            ShellTitleBar.ClearBackStackToHome();
                            ShellTitleBar.HideNavigation();
                            ShellTitleBar.HideSwBackButton();
                            if (!string.IsNullOrEmpty(analyticsLabel))
                            {
                                DataCollection.DataCollector.Instance.TrackForDataCollection(analyticsLabel, args.CarouselCardType);
                            }
                            else
                            {
                                Logger?.LogError(() => $"analyticsLabel is null for {pageId} ");
                            }
                            // Passes additionalArgs as the navigation parameter when present;
                            // otherwise the whole event args object is passed.
                            if (args.additionalArgs != null)
                            {
                                ShellTitleBar.NavigateTo(pageId, args.additionalArgs);
                            }
                            else
                            {
                                ShellTitleBar.NavigateTo(pageId, args);
                            }
                            ShellTitleBar.SetTitleBarElements(command: args.lockedTile?.AppItem?.Command);
                        }
                        else
                        {
                            Logger?.LogError(() => $"pageId is null for {args.lockedTile?.AppItem?.ToString()} ");
                        }
                    }
                    else
                    {
                        // Also reached when the user is logged in but onboarding is incomplete;
                        // done stays false, so the normal home path follows.
                        Logger?.LogInfo(LogLevel.DEBUG, "log in was skipped");
                    }
                }
                 else if (args?.additionalArgs != null
                          && (args.LaunchFrom == OobeLaunchFrom.DeeplinkSignin.ToString()
                          || args.LaunchFrom == OobeLaunchFrom.DeeplinkSignup.ToString()))
                {
                    // Runs only for sign-in or sign-up deeplinks carrying additionalArgs. The
                    // dashboard args are rebuilt with MNSSource.Deeplink as the source, and
                    // device, jump id and deeplink are copied over. If additionalArgs is not
                    // MnsDashboardExtensionArgs, all three become null.
                    Logger?.LogInfo(LogLevel.DEBUG, "Continuing Enroll and Connect flow after user onboarding.");
                    ShellTitleBar.ClearBackStackToHome();
                    ShellTitleBar.HideNavigation();
                    ShellTitleBar.HideSwBackButton();
                    MnsDashboardExtensionArgs suppliesARArgs = args.additionalArgs as MnsDashboardExtensionArgs;
                    MnsDashboardExtensionArgs argsToPass = new MnsDashboardExtensionArgs(MNSSource.Deeplink, suppliesARArgs?.DeviceVm, suppliesARArgs?.JumpId, null, suppliesARArgs?.Deeplink);
                    Logger?.LogInfo(LogLevel.DEBUG, () => $"JumpId:{suppliesARArgs?.JumpId}, Deeplink:{suppliesARArgs?.Deeplink}, " + 
                                                          $"deviceVm:{suppliesARArgs?.DeviceVm}");
                    // Here the title bar is set before navigating, which is the reverse of the
                    // locked-tile branch.
                    ShellTitleBar.SetTitleBarElements(pageId: PageId.HpMnsDashboard);
                    ShellTitleBar.NavigateTo(PageId.HpMnsDashboard, argsToPass);
                    done = true;
                }
                else if (args?.additionalArgs != null && OwsSkipped && args.LaunchFrom == MNSSource.Deeplink.ToString())
                {
                    // Needs OwsSkipped plus a LaunchFrom equal to the MNSSource.Deeplink name. The
                    // device view model is built fresh from DevicePicked rather than taken from
                    // additionalArgs, and it is null when nothing was picked.
                    Logger?.LogInfo(LogLevel.DEBUG, "Continuing Enroll and Connect flow after adding printer.");
                    ShellTitleBar.ClearBackStackToHome();
                    ShellTitleBar.HideNavigation();
                    ShellTitleBar.HideSwBackButton();
                    IXVEVO.CoreVm.IDeviceVm deviceVm = null;
                    if (args.DevicePicked != null)
                    {
                        deviceVm = IXVEVO.CoreVm.CarouselDeviceVm.GetNewDeviceVm(args.DevicePicked, DeviceManager, ConnectionHelper);
                    }
                    MnsDashboardExtensionArgs suppliesARArgs = args.additionalArgs as MnsDashboardExtensionArgs;
                    MnsDashboardExtensionArgs argsToPass = new MnsDashboardExtensionArgs(MNSSource.Deeplink, deviceVm, suppliesARArgs?.JumpId, null, suppliesARArgs?.Deeplink);
                    Logger?.LogInfo(LogLevel.DEBUG, () => $"JumpId:{suppliesARArgs?.JumpId}, Deeplink:{suppliesARArgs?.Deeplink}, deviceVm:{deviceVm}");
                    ShellTitleBar.SetTitleBarElements(pageId: PageId.HpMnsDashboard);
                    ShellTitleBar.NavigateTo(PageId.HpMnsDashboard, argsToPass);
                    done = true;
                }
                else if (PostOwsActivities != null && PostOwsActivities.Count > 0)
                {
                    // Only the addPrinter entry is handled. Removing it first means a later GoHome
                    // will not route to the picker again. Other pending activities leave done
                    // false.
                    if (PostOwsActivities.ContainsKey(OwsCommunication.OwsActivities.addPrinter.ToString()))
                    {
                        PostOwsActivities.Remove(OwsCommunication.OwsActivities.addPrinter.ToString());
                        ShellTitleBar.ClearBackStackToHome();
                        ShellTitleBar.HideNavigation();
                        ShellTitleBar.HideSwBackButton();
                        ShellTitleBar.NavigateTo(PageId.DevicePicker, args);
                        ShellTitleBar.SetTitleBarElements(pageId:"DevicePicker");
                        done = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // done keeps whatever value it had before the throw. In the locked-tile branch it
                // is set before navigating, so a navigation failure there still skips the home
                // path.
                Logger?.LogException("caught ", ex);
            }
            
            if (!done&&!_doneGoHomeActivities)
            {
                // ContinueWith runs on any completion, faulted included, so the flag is set even
                // if DoGoHomeActivities throws. Awaiting the continuation does not rethrow that
                // exception.
                await DoGoHomeActivities(args).ContinueWith(x => {_doneGoHomeActivities = true;});
            }

            // Exactly one end marker is recorded, chosen by LaunchFrom with the first match
            // winning. Null args or an unmatched source fall through to End_OOBE_Flow. The "O"
            // format gives a round-trip ISO 8601 timestamp.
            if (args != null && args.LaunchFrom == OobeLaunchFrom.DeeplinkSignin.ToString())
            {
                SaveTimeStamps.Add(new KeyValuePair<string, string>(key: "End_EnrollAndConnect_SignInFlow", value: DateTime.Now.ToString("O") ?? ""));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(action: DataCollection.SimpleUiAction.ScreenDisplayed, screenName: DataCollection.DataCollector.Instance.CurrentScreen,
                    activity: "PostOobe-v01",
                    screenPath: "/", screenMode: "EndDeeplinkSignInFlow", performanceTracking: true); 
            }
            else if (args != null && args.LaunchFrom == OobeLaunchFrom.DeeplinkSignup.ToString())
            {
                SaveTimeStamps.Add(new KeyValuePair<string, string>(key: "End_EnrollAndConnect_SignUpFlow",value: DateTime.Now.ToString("O") ?? ""));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(action: DataCollection.SimpleUiAction.ScreenDisplayed, screenName: DataCollection.DataCollector.Instance.CurrentScreen,
                    activity: "PostOobe-v01",
                    screenPath: "/", screenMode: "EndDeeplinkSignUpFlow", performanceTracking: true);
            }
            else if (args != null && args.LaunchFrom == MNSSource.Deeplink.ToString())
            {
                SaveTimeStamps.Add(new KeyValuePair<string, string>(key: "End_EnrollAndConnect_AddPrinterFlow", value: DateTime.Now.ToString("O") ?? ""));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(action: DataCollection.SimpleUiAction.ScreenDisplayed, screenName: DataCollection.DataCollector.Instance.CurrentScreen,
                    activity: "PostOobe-v01",
                    screenPath: "/", screenMode: "EndDeeplinkAddPrinterFlow", performanceTracking: true);
            }
            else if (args != null && args.LaunchFrom == OobeLaunchFrom.DeeplinkFinishSetup.ToString())
            {
                SaveTimeStamps.Add(new KeyValuePair<string, string>(key: "End_EnrollAndConnect_FinishSetupFlow", value: DateTime.Now.ToString("O") ?? ""));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(action: DataCollection.SimpleUiAction.ScreenDisplayed, screenName: DataCollection.DataCollector.Instance.CurrentScreen,
                    activity: "PostOobe-v01",
                    screenPath: "/", screenMode: "EndDeeplinkFinishSetupFlow", performanceTracking: true);
            }
            else if (args != null && (args.LaunchFrom == OobeLaunchFrom.UserOnboardingLaunch.ToString() || (args.LaunchFrom == OobeLaunchFrom.UserOnboardingTile.ToString() || 
                                      args.LaunchFrom == OobeLaunchFrom.UserOnboardingPerson.ToString()) || args.LaunchFrom == OobeLaunchFrom.UserOnboardingToast.ToString() ||
                                      args.LaunchFrom == OobeLaunchFrom.UserOnboardingProtocol.ToString()|| args.LaunchFrom == OobeLaunchFrom.DeeplinkFax.ToString() ||
                                      args.LaunchFrom == OobeLaunchFrom.DeeplinkShortcuts.ToString()))
            {
                // Groups seven launch sources (the five user-onboarding ones plus the fax and
                // shortcuts deeplinks) under a single user-onboarding end marker.
                SaveTimeStamps.Add(new KeyValuePair<string, string>(key: "End_UserOnboarding_Flow", value: DateTime.Now.ToString("O") ?? ""));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(action: DataCollection.SimpleUiAction.ScreenDisplayed, screenName: DataCollection.DataCollector.Instance.CurrentScreen,
                    activity: "UserOnboarding-v01",
                    screenPath: "/", screenMode: "EndUserOnboardingFlow", performanceTracking: true);
            }
            else
            {
                SaveTimeStamps.Add(new KeyValuePair<string, string>(key: "End_OOBE_Flow", value: DateTime.Now.ToString("O") ?? ""));
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(action: DataCollection.SimpleUiAction.ScreenDisplayed, screenName: DataCollection.DataCollector.Instance.CurrentScreen,
                    activity: "HardwareSetup-v01",
                    screenPath: "/", screenMode: "EndOobeFlow", performanceTracking: true);
            }

            // The key embeds the current count; for example, checkOdCount 3 gives
            // "End_OobeCheckOd3". The count is then reset for the next flow.
            if (ShellTitleBar.CurrentNavPageId == PageId.OobeCheckOd)
            {
                DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(action: DataCollection.SimpleUiAction.ScreenDisplayed, screenName: DataCollection.DataCollector.Instance.CurrentScreen,
                    activity: "HardwareSetup-v01",
                    screenPath: "/", screenMode: "EndOobeCheckOd", performanceTracking: true);
                SaveTimeStamps.Add(new KeyValuePair<string, string>(key: $"End_OobeCheckOd{checkOdCount}", value: DateTime.Now.ToString("O") ?? ""));
                checkOdCount = 0;
            }

            // When no tracker exists, SaveTimeStamps is left untouched and its stamps carry over
            // to a later flush.
            if (AppTracking.Abstractions.TrackerSingleton.Instance != null)
            {
                // Moves all pending stamps into LocalContext and empties SaveTimeStamps before
                // "Call" is added and the data is sent.
                LogHelperLogValues(SaveTimeStamps);
                AppTracking.Abstractions.TrackerSingleton.Instance.LocalContext["Call"] = DateTime.Now.ToString("O") ?? "";
                await AppTracking.Abstractions.TrackerSingleton.SendTimingData(
                    AppTracking.Abstractions.TrackerSingleton.Instance.AppFlow, screenPath: "", screenName: "OobeSetup",
                    mode: "GoHome", localContext: AppTracking.Abstractions.TrackerSingleton.Instance.LocalContext,
                    globalContext: AppTracking.Abstractions.TrackerSingleton.Instance.AppDeviceModelName, logger: Logger);
                // Cleared after sending so the next timing report starts from an empty context.
                AppTracking.Abstractions.TrackerSingleton.Instance.LocalContext.Clear();
            }
            // Recorded on every path, whether or not a branch navigated.
            DataCollection.DataCollector.Instance.AddToSimpleUiEventDataArray(DataCollection.SimpleUiAction.ScreenDisplayed,
                DataCollection.DataCollector.Instance.CurrentScreen, null, "/", "GoHome", null, null, null, true, true);
            Logger?.LogInfo(LogLevel.DEBUG, () => $"OOBE GoHome from {ShellTitleBar.CurrentNavPageId}  Current Cumulative State Info:[{CumulativeStateString.ToString()}]", true);
            // Home navigation and session cleanup happen only when no branch took the user to a
            // specific page.
            if (!done)
            {
                ShellTitleBar.HideNavigation();
                ShellTitleBar.HideSwBackButton();
                // Helper state is cleared before returning home, and the page reached afterwards
                // is stored in _currentFrameTypeName.
                ClearOobeHelper();
                ShellTitleBar.GoHome();
                _currentFrameTypeName = ShellTitleBar.CurrentNavPageId.ToString();
                // A 2 ms await yields once before the session cleanup below.
                await Task.Delay(2);
                // Cleanup applies only when a session id came from OD. The cancel flag is reset
                // and the session id nulled even when OwsLib or its service instance is null.
                if (!string.IsNullOrWhiteSpace(AppSessionIdFromOD))
                {
                    if (UserCancelledNtvService)
                    {
                        if (OwsLib != null)
                        {
                            var instance = OwsLib.NtvYetiServiceInstance;
                            if (instance != null)
                            {
                                // Closes the service with clientClosed and null data when the user
                                // cancelled it.
                                instance.Close(Jarvis.ServiceRouting.ServiceClosedReason.clientClosed, true, null);
                                Logger?.LogInfo(LogLevel.VERBOSE, () => $"send CLOSE event to jwebYetiActivationService with null data");
                            }
                        }
                        UserCancelledNtvService = false;
                    }
                    AppSessionIdFromOD = null;
                }
            }
            Logger?.LogExit("OOBE GoHome ");

        }

        /// <summary>
        /// Copies each pair into the tracker's LocalContext by key, so with duplicate keys the
        /// later pair overwrites the earlier one. Null or empty input is a no-op. The list is
        /// cleared only when a tracker exists; otherwise its entries stay for a later call.
        /// </summary>
        public static void LogHelperLogValues(List<KeyValuePair<string, string>> logValues)
        {
            if (logValues != null && logValues.Count > 0)
            {
                if (AppTracking.Abstractions.TrackerSingleton.Instance != null)
                {
                    foreach (var pair in logValues)
                    {
                        AppTracking.Abstractions.TrackerSingleton.Instance.LocalContext[pair.Key] = pair.Value;
                    }
                    logValues.Clear();
                }
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls keep exactly one
        /// subscription. The watcher is then stopped and restarted, and AssociationTimeout is set
        /// to 60. An exception skips the remaining steps; for example, if Start throws,
        /// AssociationTimeout keeps its old value.
        /// </summary>
        public void StartDeviceWatcher()
        {
            Logger?.LogEnter();
            try
            {
                DeviceWatcher.DeviceWatcherAddedEvent -= DeviceAddedHandler;
                DeviceWatcher.DeviceWatcherAddedEvent += DeviceAddedHandler;
                DeviceWatcher.DeviceWatcherRemovedEvent -= DeviceRemovedHandler;
                DeviceWatcher.DeviceWatcherRemovedEvent += DeviceRemovedHandler;
                DeviceChangeMessage -= OnDeviceChangeMessage;
                DeviceChangeMessage += OnDeviceChangeMessage;
                DeviceWatcher.Stop();
                DeviceWatcher.Start();
                AssociationTimeout = 60;
            }
            catch (Exception ex)
            {
                Logger?.LogException("Start device watcher threw exception", ex);
            }
            Logger?.LogExit();
        }

        /// <summary>
        /// The watcher is stopped before the handlers are detached. Removing a handler that is not
        /// attached has no effect on a C# event, so repeated calls, such as the one at the start of
        /// GoHome, leave nothing attached.
        /// </summary>
        public void StopDeviceWatcher()
        {
            Logger?.LogEnter();
            try
            {
                DeviceWatcher.Stop();
                DeviceWatcher.DeviceWatcherAddedEvent -= DeviceAddedHandler;
                DeviceWatcher.DeviceWatcherRemovedEvent -= DeviceRemovedHandler;
                DeviceChangeMessage -= OnDeviceChangeMessage;
            }
            catch (Exception ex)
            {
                Logger?.LogException("Stop device watcher threw exception", ex);
            }
            Logger?.LogExit();
        }
    }
}
