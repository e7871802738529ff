/*
 * Shows a lockout page for device authentication. On first appearance it copies the title, detail
 * text, optional icon and button label from DeviceAuthVm into its outlets and marks the app
 * delegate as showing an alert. It wires the single button to clear that mark and run the view
 * model's CancelCommand. Unlike the fatal error page, this page's button cancels rather than
 * continues.
 */
namespace DeviceAuthentication
{
    using System;
    using AppKit;
    using Foundation;
    using Gotham_CustomControls;
    using Gotham_Mac;
    using IXVEVO.ExtensionViewModels.CommonUi;

    [Register("AuthLockoutViewController")]
    public class AuthLockoutViewController : BaseAuthViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public AuthLockoutViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AuthLockoutViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        // Call to load from the XIB/NIB file
        public AuthLockoutViewController() : base("NSView", NSBundle.MainBundle)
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

            // Guarded by the inherited _appeared flag, so the outlets are filled once and only one
            // Activated handler is ever attached. Repeated appearances change nothing.
            if (!_appeared)
            {
                _appeared = true;

                var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAlertDisplaying = true;

                // The icon is optional here. With no stream, the image view keeps whatever image
                // it already has and no rewind is attempted.
                if (DeviceAuthVm.ErrorIcon != null)
                {
                    // The stream is rewound because an earlier read may have left its position at
                    // the end.
                    DeviceAuthVm.ErrorIcon.Seek(0, System.IO.SeekOrigin.Begin);
                    ErrorIcon.Image = NSImage.FromStream(DeviceAuthVm.ErrorIcon);
                }
                // A null or empty title or detail becomes an empty string, so the labels are
                // blanked rather than showing placeholder text.
                TitleView.StringValue = !string.IsNullOrEmpty(DeviceAuthVm.TitleText) ? DeviceAuthVm.TitleText : string.Empty;
                DescriptionView.StringValue = !string.IsNullOrEmpty(DeviceAuthVm.DetailText) ? DeviceAuthVm.DetailText : string.Empty;
                // A missing or empty LeftButtonText falls back to the literal "Continue", even
                // though the handler below runs CancelCommand.
                ContinueBtn.Title = !string.IsNullOrEmpty(DeviceAuthVm.LeftButtonText) ? DeviceAuthVm.LeftButtonText : "Continue";

                ContinueBtn.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    DeviceAuthVm.CancelCommand.Execute(null);
                };
            }
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if(View.Window != null)
            {
                // Removes only the Resizable bit from the window's style mask. The window can be
                // null until the view is actually shown in one.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
            }
        }

        [Outlet]
        PrimaryButton ContinueBtn { get; set; }

        [Outlet]
        StandardStyles.BodyText DescriptionView { get; set; }

        [Outlet]
        NSImageView ErrorIcon { get; set; }

        [Outlet]
        StandardStyles.TitleText TitleView { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and nulls its property. The null checks make a
        /// second call harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ContinueBtn != null)
            {
                ContinueBtn.Dispose();
                ContinueBtn = null;
            }

            if (TitleView != null)
            {
                TitleView.Dispose();
                TitleView = null;
            }

            if (DescriptionView != null)
            {
                DescriptionView.Dispose();
                DescriptionView = null;
            }

            if (ErrorIcon != null)
            {
                ErrorIcon.Dispose();
                ErrorIcon = null;
            }
        }
    }
}
