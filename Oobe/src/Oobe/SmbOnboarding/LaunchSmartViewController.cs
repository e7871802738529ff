/*
 * Final page that hands off to a companion application. After showing a localized message it waits
 * two seconds, then launches the application found by name or, if it is not found, opens its store
 * page. The home button returns the wizard to printer selection, and the right button quits.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using IXVEVO.ExtensionViewModels;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;

namespace Oobe.SmbOnboarding
{
    [Register("LaunchSmartViewController")]  
    public class LaunchSmartViewController : OobeViewController
    {
        /// <summary>
        /// Store URL opened when the application cannot be found by name.
        /// </summary>
        private const string AppstoreUrl = "macappstore://itunes.apple.com/app/id1474276998?mt=12";
        private const string HP_SMART_APP_NAME = "IXVEVO Smart";

        public LaunchSmartViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public LaunchSmartViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public LaunchSmartViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        /// <summary>
        /// Fills the shared resource instance from the action-center module only if nothing has set
        /// it yet, so ViewWillAppear can read its body text.
        /// </summary>
        void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ActionCenter);
            }

        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            this.LaunchSmartBodyText.StringValue = _resourceInstance.GetString("ContinueSetupBody.Text");
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Holds the page for 2000 ms, so the message is visible before the launched
            // application or the store takes over.
            await Task.Delay(2000);

            // Looks the application up by its name; the result is null when it is not found.
            var appPath = NSWorkspace.SharedWorkspace.FullPathForApplication(HP_SMART_APP_NAME);
            if (appPath != null)
            {
                // We know the app is installed - simply launch it
                NSWorkspace.SharedWorkspace.LaunchApplication(appPath);
            }
            else
            {
                // The app was not found, so take the user to the app store.
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(AppstoreUrl));
            }
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // Home navigates back to printer selection instead of exiting.
            RaiseNavigationCommandEvent(PageId.SelectPrinter);
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
        }

        [Outlet]
        StandardStyles.BodyText LaunchSmartBodyText { get; set; }

        /// <summary>
        /// Disposes the outlet if it is set and always nulls the property.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (LaunchSmartBodyText != null) LaunchSmartBodyText.Dispose();
            LaunchSmartBodyText = null;

        }
    }
}
