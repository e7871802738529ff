/*
 * Sets up tracking services when the app launches and tears them down when it quits. At launch it
 * deletes queues, reads the usage-data opt-in from settings and saves a sign-in action from a
 * launch notification. It then starts usage tracking and app tracking on one shared Pdsmq
 * instance, and sends a single CDM system-information event only when the user has opted in. Any
 * exception in that sequence is caught, so remote-notification registration and authenticator
 * activation still run afterwards. At quit it raises AppWillTerminateEvent, deletes queues and
 * shuts Pdsmq down.
 */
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
    public partial class AppDelegate : NSApplicationDelegate {
        /// <summary>
        /// Because this is async void, AppKit does not wait for it. The code runs synchronously up
        /// to the first await, and the remaining steps continue later on the run loop.
        /// </summary>
        public override async void DidFinishLaunching(NSNotification notification)
        {

            //Delete all exist queues !
            try
            {
                GetMainViewController().DeleteAllPotgQueues();

                // The opt-in stays false unless a settings store is found and its value equals
                // bool.TrueString exactly. A stored "true" in lowercase leaves it false, and a
                // missing controller leaves appSettings null for the UT builder.
                bool appUsageDataOptin = false;
                IAppSettings appSettings = null;

                //---- first we customize some menus
                CustomizeMenus();

                var mainWindowController = this.GetMainWindowController();
                if (mainWindowController != null)
                {
                    // logHelper is assigned here and used later by the notification catch block
                    // and the UT background task builder.
                    logHelper = mainWindowController.TheContainer.Resolve<ILogHelper>();

                    appSettings = mainWindowController.TheContainer.Resolve<IAppSettings>();
                    if (appSettings != null)
                    {
                        var optInSetting = await appSettings.GetAppSetting("HPSmartSettings.xml", "AppUsageDataOptin");
                        if ((optInSetting != null) && (optInSetting.SettingValue == bool.TrueString))
                            appUsageDataOptin = true;
                    }
                }
                
                NSDictionary dictionary = notification?.UserInfo;
                if (dictionary != null)
                {
                    try
                    {
                        // This key is present only when the app was launched from a user
                        // notification.
                        if (dictionary["NSApplicationLaunchUserNotificationKey"] != null)
                        {
                            UNNotificationResponse unNotificationResponse = dictionary["NSApplicationLaunchUserNotificationKey"] as UNNotificationResponse;
                            if (unNotificationResponse != null)
                            {
                                var notifyvalue = unNotificationResponse.Notification.Request.Content.UserInfo[new NSString("aps")] as NSDictionary;
                                NSObject action = notifyvalue["signin"];
                                // The "signin" value from the notification's "aps" payload is
                                // saved under the "notify" key in standard user defaults, where
                                // other code can read it.
                                NSUserDefaults.StandardUserDefaults.SetString(action.ToString(), "notify");
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // A malformed notification payload is logged at Error level, and launch
                        // goes on.
                        logHelper.LogInfo(LogLevel.Error, ex.Message);
                    }
                }

                // This single instance is shared by the UT task builder, the usage tracker and the
                // app tracker, so all three report through the same Pdsmq API.
                var pdsmqApi = Pdsmq.Factory.CreateUniqueInstance();

                //Register for UT's
                var vsn = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"].ToString();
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

                var fileSystem = mainWindowController.TheContainer.Resolve<IHPFileSystem>();
                // The opt-in flag read above is passed into registration. StartupAsync runs only
                // if registration left an instance in place.
                IXVEVO.AppTracking.Abstractions.TrackerSingleton.Register(tracker, onRampInfo, appUsageDataOptin);
                if (TrackerSingleton.Instance != null)
                    await TrackerSingleton.Instance.PdsmqApi.StartupAsync(onRampInfo.AppName, onRampInfo.Why, onRampInfo.How);

                //handle cdm optin,start and stop.
                if (appUsageDataOptin)
                {
                    // The CDM client opts in, starts, sends one system-information event, shuts
                    // down with a 10000 timeout, then opts back out. It is therefore opted in only
                    // while this one event is sent.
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


        //---- Private methods...
        private void CustomizeMenus() {
            // The Diagnose menu item is hidden when GetOsVersion returns 1013 or lower. The
            // authenticator choice at launch compares against 1015 on the same scale.
            if (SysUtils.GetOsVersion() <= 1013) {
                DiagnoseMenuItem.Hidden = true;
            }
        }

        /// <summary>
        /// Runs to completion before returning, so termination waits for it. Subscribers to the
        /// event get about 1000 ms first, then queues are removed and Pdsmq gets up to 5000 ms to
        /// shut down.
        /// </summary>
        public override void WillTerminate(NSNotification notification) {
            AppWillTerminateEvent(this, EventArgs.Empty);

            // Pumping the current run loop, instead of sleeping, lets work that subscribers queued
            // on it run before the queues are deleted.
            NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(1));

            GetMainViewController().DeleteAllPotgQueues();

            // Task.Run starts the shutdown on the thread pool, so its continuations do not wait on
            // the main thread that Wait is blocking. Termination does not proceed until the
            // shutdown finishes or its 5000 ms limit passes.
            if (TrackerSingleton.Instance != null)
                Task.Run(() => TrackerSingleton.Instance.PdsmqApi.ShutdownAsync(5000)).Wait();
        }
    }
}
