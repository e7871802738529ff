/*
 * Shows a final authentication error page whose icon, detail text and single button label all come
 * from the DeviceAuthVm view model. Setup runs once, on the first ViewWillAppear, guarded by the
 * inherited _appeared flag. That setup marks the app delegate as showing an alert. The button
 * clears that mark and then runs the view model's ContinueCommand.
 */
namespace DeviceAuthentication
{
    using System;
    using AppKit;
    using Foundation;
    using Gotham_CustomControls;
    using Gotham_Mac;
    using IXVEVO.ExtensionViewModels.CommonUi;

    [Register("AuthFatalErrorViewController")]
    public class AuthFatalErrorViewController : BaseAuthViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public AuthFatalErrorViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AuthFatalErrorViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        // Call to load from the XIB/NIB file
        public AuthFatalErrorViewController() : base("NSView", NSBundle.MainBundle)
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

            // Turning on layer backing creates View.Layer, which the next line needs in order to
            // paint the page background white.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // With this guard the outlets are filled and the Activated handler is attached only
            // once. Without it, each reappearance would add another handler, and a single click
            // would then run ContinueCommand several times.
            if (!_appeared)
            {
                _appeared = true;

                var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAlertDisplaying = true;

                // The same icon stream is read by other pages in this namespace and may already
                // sit at its end, so it is rewound before decoding. Here it is used without a null
                // check, so the view model must supply it.
                DeviceAuthVm.ErrorIcon.Seek(0, System.IO.SeekOrigin.Begin);
                ErrorIcon.Image = NSImage.FromStream(DeviceAuthVm.ErrorIcon);
                // A null DetailText or ErrorButtonText falls back to a fixed literal. An empty
                // string is kept as is.
                DescriptionView.StringValue = DeviceAuthVm.DetailText ?? "Placeholder";
                ContinueBtn.Title = DeviceAuthVm.ErrorButtonText ?? "PlaceHolder";

                ContinueBtn.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    DeviceAuthVm.ContinueCommand.Execute(null);
                };
            }
        }
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if(View.Window != null)
            {
                // Clears only the Resizable bit of the style mask and leaves the window's other
                // styles alone. The view belongs to a window only once it is shown, hence this
                // hook and the null check.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
            }
        }

        [Outlet]
        PrimaryButton ContinueBtn { get; set; }

        [Outlet]
        StandardStyles.BodyText DescriptionView { get; set; }

        [Outlet]
        NSImageView ErrorIcon { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and nulls the property. The null checks let it
        /// run more than once without error.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ContinueBtn != null)
            {
                ContinueBtn.Dispose();
                ContinueBtn = null;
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
