using Foundation;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using AppKit;
using Gotham_Mac.CustomControls;
using UserNotifications;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.CrashTracker;

namespace Gotham_Mac
{
    /// <summary>
    /// Entry point; sets up settings and logging before AppKit starts.
    /// </summary>
    static class MainClass
    {
        #region Private Member Variables

        private static IXVEVO.Jarvis.Logger.LogHelper _logger;
        private static IDeveloperSettings _devSettings;
        private static HPSystemUtilities systemUtilities;

        #endregion

        #region Main
        static void Main(string[] args)
        {
            try
            {
                // Created before logging because the LogHelper reads them; a bad logging file
                // surfaces as the FileLoadException below.
                _devSettings = new DeveloperSettings();
                _logger = new LogHelper(_devSettings);

                // if you want to use a different Application Delegate class from "AppDelegate"
                // you can specify it here.
                NSApplication.Init();
                NSApplication.Main(args);
            }
            catch (FileLoadException invalidLoggingEx)
            {
                NSAlert alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    MessageText = "LoggingData.xml",
                    InformativeText = invalidLoggingEx.Message
                };

                alert.AddButton("Ok");
                alert.RunModal();
            }
            catch (Exception ex)
            {
                // Blocks until the crash report is sent, then rethrows. throw ex resets the stack
                // trace on the rethrown exception.
                Task.Run(async () => await SmartCrashTracker.Instance.SendCrashAsync(ex)).Wait();
                throw ex;
            }
        }

        #endregion
    }

    public class UserNotificationCenterDelegate : UNUserNotificationCenterDelegate
    {
        #region Member Variables

        private ILogHelper _log;
        #endregion

        #region Public Methods
        public UserNotificationCenterDelegate(ILogHelper log)
        {
            _log = log;
        }



        /// <summary>
        /// completionHandler is called once the dialog is closed.
        /// </summary>
        public override void DidReceiveNotificationResponse(UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler)
        {
            var alert = new NSWhiteAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                MessageText = "Received Notification",
                InformativeText = "This is a test dialog requesting notification!"
            };

            alert.RunModal();
            completionHandler();
        }


        /// <summary>
        /// Prevents calling base.willPresent which prints an error message.
        /// this method needs to be here, because this method gets called when the app just launches 
        /// </summary>
        /// <param name="center">notification center</param>
        /// <param name="notification">notification</param>
        /// <param name="completionHandler">completion handler</param>
        public override void WillPresentNotification(UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler)
        {
            Console.WriteLine($"Active Notification: {notification}");
            // Shows notifications as alerts even while the app is in the foreground.
            completionHandler(UNNotificationPresentationOptions.Alert);
        }
        #endregion
    }
}
