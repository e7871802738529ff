/*
 * Collects a PIN for device authentication. On first appearance it fills the labels and images
 * from DeviceAuthVm and the shared resource strings, starts the submit button disabled, and wires
 * the secure field and both buttons to the view model. On every appearance it subscribes to the
 * view model's PropertyChanged event, and ViewWillDisappear unsubscribes and resets Retrying.
 * Through that subscription the view model drives the error line and whether submit is enabled.
 * Meanwhile each edit of the field is pushed into DeviceAuthVm.Password.
 */
namespace DeviceAuthentication
{
    using System;
    using AppKit;
    using Foundation;
    using Gotham_CustomControls;
    using Gotham_Mac;
    using IXVEVO.ExtensionViewModels.CommonUi;

    [Register("AuthPinViewController")]
    public class AuthPinViewController : BaseAuthViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public AuthPinViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AuthPinViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        // Call to load from the XIB/NIB file
        public AuthPinViewController() : base("NSView", NSBundle.MainBundle)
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

            // The _appeared flag ensures the Changed and Activated handlers below are attached
            // once. Otherwise a second appearance would make one click run CancelCommand or
            // ConfirmCommand twice.
            if (!_appeared)
            {
                _appeared = true;

                var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAlertDisplaying = true;

                TitleView.StringValue = DeviceAuthVm.TitleText ?? "Enter PIN (placeholder)";
                DescriptionView.StringValue = DeviceAuthVm.DetailText ?? "placeholder";
                // _resourceInstance is the static resource module shared by every
                // BaseAuthViewController. It is fetched by the first constructor call, so it is
                // already set here.
                PinView.StringValue = _resourceInstance.GetString("PinLabel.Text");
                // Both image streams are rewound before decoding because their position may have
                // been moved by an earlier read.
                DeviceAuthVm.PrinterImage.Seek(0, System.IO.SeekOrigin.Begin);
                StickerViewItem.Image = NSImage.FromStream(DeviceAuthVm.PrinterImage);

                CancelBtn.Title = _resourceInstance.GetString("CancelButtonText.Text"); 
                ContinueBtn.Title = _resourceInstance.GetString("SubmitBtn.Text"); 

                DeviceAuthVm.LockIcon.Seek(0, System.IO.SeekOrigin.Begin);
                LockImageView.Image = NSImage.FromStream(DeviceAuthVm.LockIcon);

                // Submit stays disabled until the view model raises EnableButton with a true
                // value, which DeviceAuthVm_PropertyChanged applies.
                ContinueBtn.Enabled = false;
                PinText.PlaceholderString = DeviceAuthVm.PlaceHolderText;
                // Every edit copies the whole field text into Password, so the view model always
                // holds what is currently typed.
                PinText.Changed += (sender, e) =>
                {
                    DeviceAuthVm.Password = PinText.StringValue;
                };

                CancelBtn.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    DeviceAuthVm.CancelCommand.Execute(null);
                };

                ContinueBtn.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    // The field text is written once more right before ConfirmCommand runs, so the
                    // command reads exactly the value on screen.
                    DeviceAuthVm.Password = PinText.StringValue;
                    DeviceAuthVm.ConfirmCommand.Execute(null);
                };
            }
            // This line is outside the _appeared guard, so the handler is attached on every
            // appearance. The matching removal in ViewWillDisappear keeps at most one subscription
            // active while the page is shown.
            DeviceAuthVm.PropertyChanged += DeviceAuthVm_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if(View.Window != null)
            {
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Retrying is reset while the handler is still subscribed, so a later visit does not
            // begin with the old retry state.
            DeviceAuthVm.Retrying = false;
            DeviceAuthVm.PropertyChanged -= DeviceAuthVm_PropertyChanged;
        }

        private void DeviceAuthVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Retrying and NetworkError both write to the same IncorrectPinTextView, so whichever
            // changed last decides its text. For example, if Retrying turns true the line shows
            // IncorrectPinText, and a later NetworkError change to false clears it to empty. Any
            // other property name is ignored.
            switch(e.PropertyName){
                case "Retrying":
                    IncorrectPinTextView.StringValue = DeviceAuthVm.Retrying ? DeviceAuthVm.IncorrectPinText : string.Empty;
                    break;
                case "NetworkError":
                    IncorrectPinTextView.StringValue = DeviceAuthVm.NetworkError ? DeviceAuthVm.NetworkErrorText : string.Empty;
                    break;
                case "EnableButton":
                    ContinueBtn.Enabled = DeviceAuthVm.EnableButton;
                    break;
            }
        }

        [Outlet]
        SecondaryButton CancelBtn { get; set; }

        [Outlet]
        PrimaryButton ContinueBtn { get; set; }

        [Outlet]
        StandardStyles.BodyText DescriptionView { get; set; }

        [Outlet]
        NSTextField IncorrectPinTextView { get; set; }

        [Outlet]
        NSImageView LockImageView { get; set; }

        [Outlet]
        NSSecureTextField PinText { get; set; }

        [Outlet]
        NSTextField PinView { get; set; }

        [Outlet]
        NSImageView StickerViewItem { get; set; }

        [Outlet]
        StandardStyles.TitleText TitleView { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and nulls its property. The null checks let it be
        /// called repeatedly.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (CancelBtn != null)
            {
                CancelBtn.Dispose();
                CancelBtn = null;
            }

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

            if (StickerViewItem != null)
            {
                StickerViewItem.Dispose();
                StickerViewItem = null;
            }

            if (PinText != null)
            {
                PinText.Dispose();
                PinText = null;
            }

            if (PinView != null)
            {
                PinView.Dispose();
                PinView = null;
            }

            if (TitleView != null)
            {
                TitleView.Dispose();
                TitleView = null;
            }

            if (LockImageView != null)
            {
                LockImageView.Dispose();
                LockImageView = null;
            }

            if (IncorrectPinTextView != null)
            {
                IncorrectPinTextView.Dispose();
                IncorrectPinTextView = null;
            }
        }
    }
}
