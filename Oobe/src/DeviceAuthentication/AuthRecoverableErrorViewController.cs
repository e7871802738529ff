/*
 * Shows an authentication error the user can recover from, offering two choices. The left button
 * runs the view model's ContinueCommand. The right button runs CancelCommand and then raises
 * navigation to the home page. Setup happens once, on the first appearance, and marks the app
 * delegate as showing an alert, and each button clears that mark before acting.
 */
namespace DeviceAuthentication
{
    using System;
    using AppKit;
    using Foundation;
    using Gotham_CustomControls;
    using Gotham_Mac;
    using IXVEVO.ExtensionViewModels.CommonUi;

    [Register("AuthRecoverableErrorViewController")]
    public class AuthRecoverableErrorViewController : BaseAuthViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public AuthRecoverableErrorViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AuthRecoverableErrorViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        // Call to load from the XIB/NIB file
        public AuthRecoverableErrorViewController() : base("NSView", NSBundle.MainBundle)
        {
            this.Initialize();
        }

        // Shared initialization code
        private void Initialize()
        {
        }

        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The inherited _appeared flag makes the setup and handler wiring happen once. Without
            // it, repeated appearances would stack handlers and run each command several times per
            // click.
            if (!_appeared)
            {
                _appeared = true;

                var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAlertDisplaying = true;

                // The shared icon stream is rewound before decoding because an earlier read may
                // have left it at its end. It is used without a null check here.
                DeviceAuthVm.ErrorIcon.Seek(0, System.IO.SeekOrigin.Begin);
                ErrorIcon.Image = NSImage.FromStream(DeviceAuthVm.ErrorIcon);
                DescriptionView.StringValue = DeviceAuthVm.DetailText ?? "Placeholder";
                // The left button's label comes from the view model, with a fixed fallback only
                // when it is null. The right button's label comes from the shared resource
                // strings.
                LeftButton.Title = DeviceAuthVm.LeftButtonText ?? "PlaceHolder";

                LeftButton.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    DeviceAuthVm.ContinueCommand.Execute(null);
                };

                RightButton.Title = _resourceInstance.GetString("ExitBtn.Text");

                RightButton.Activated += (sender, e) =>
                {
                    // The order matters. The alert mark is cleared first, then CancelCommand runs,
                    // and only after that is the inherited navigation event raised for
                    // PageId.Home.
                    appDelegate.IsAlertDisplaying = false;
                    DeviceAuthVm.CancelCommand.Execute(null);
                    RaiseNavigationCommandEvent(PageId.Home);
                };
            }
        }
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if(View.Window != null)
            {
                // Clears only the Resizable bit of the window's style mask. The window can be null
                // until the view is shown.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
            }
        }

        [Outlet]
        StandardStyles.BodyText DescriptionView { get; set; }

        [Outlet]
        NSImageView ErrorIcon { get; set; }

        [Outlet]
        SecondaryButton LeftButton { get; set; }

        [Outlet]
        PrimaryButton RightButton { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and nulls its property. The null checks make
        /// repeated calls harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ErrorIcon != null)
            {
                ErrorIcon.Dispose();
                ErrorIcon = null;
            }

            if (DescriptionView != null)
            {
                DescriptionView.Dispose();
                DescriptionView = null;
            }

            if (LeftButton != null)
            {
                LeftButton.Dispose();
                LeftButton = null;
            }

            if (RightButton != null)
            {
                RightButton.Dispose();
                RightButton = null;
            }
        }
    }
}
