/*
 * Shows a PIN prompt with printer and lock images, bound to the shared DeviceAuthVm. The first
 * ViewWillAppear sets the texts and images and connects the buttons to CancelCommand and
 * ConfirmCommand. Every edit in the PIN field is written straight into the view model's Password.
 * Continue starts disabled and changes only when the view model reports EnableButton. Unlike the
 * password view, the PropertyChanged subscription is added on every ViewWillAppear and removed on
 * every ViewWillDisappear, so the error label and button react only while the view is showing.
 */
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.ComponentModel;

namespace DeviceAuthentication
{
    [Register("AuthPinViewController")]
    public class AuthPinViewController : BaseAuthViewController
    {
        /// <summary>
        /// Native-handle constructor. It runs the same Initialize as the coder and parameterless
        /// constructors.
        /// </summary>
        public AuthPinViewController(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }
         //explicit constructor for xibs, called from Appkit (explicit calling)
        [Export("initWithCoder:")]
        public AuthPinViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Initialize is called by every constructor and does no work.
        /// </summary>
        private void Initialize()
        {
           
        }
        public AuthPinViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The background colour below is set on the backing layer, so the view is made
            // layer-backed first.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The setup inside this block runs on the first appearance only. This keeps the
            // lambdas from being attached more than once.
            if (!_appeared)
            {
                _appeared = true;
                // If the application delegate is not an AppDelegate, appDelegate is null and the
                // next line throws.
                var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAlertDisplaying = true;

                TitleView.StringValue = DeviceAuthVm.TitleText ?? "Enter PIN (placeholder)";
                DescriptionView.StringValue = DeviceAuthVm.DetailText ?? "placeholder";
                PinView.StringValue = _resourceInstance.GetString("PinLabel.Text");

                // NSImage.FromStream reads from the stream's current position. Rewinding to 0
                // means a stream read by an earlier view or appearance still yields the whole
                // image.
                DeviceAuthVm.PrinterImage.Seek(0, System.IO.SeekOrigin.Begin);
                StickerViewItem.Image = NSImage.FromStream(DeviceAuthVm.PrinterImage);

                CancelBtn.Title = _resourceInstance.GetString("CancelButtonText.Text");
                ContinueBtn.Title = _resourceInstance.GetString("SubmitBtn.Text");
                // The lock icon stream is rewound for the same reason before it is decoded.
                DeviceAuthVm.LockIcon.Seek(0, System.IO.SeekOrigin.Begin);
                LockImageView.Image = NSImage.FromStream(DeviceAuthVm.LockIcon);

                // Continue is not tied to the field's text here. It stays disabled until an
                // EnableButton notification turns it on.
                ContinueBtn.Enabled = false;
                PinText.PlaceholderString = DeviceAuthVm.PlaceHolderText;
                PinText.Changed += (sender, e) =>
                {
                    // The view model sees every keystroke, not only the value at submit time.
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
                    // Password is written again here so ConfirmCommand has the final field value
                    // even if no Changed event followed the last edit.
                    DeviceAuthVm.Password = PinText.StringValue;
                    DeviceAuthVm.ConfirmCommand.Execute(null);
                }; 
            }
            // This runs outside the _appeared guard, on every appearance. It pairs with the
            // unsubscribe in ViewWillDisappear, so the handler is attached once per visible
            // period.
            DeviceAuthVm.PropertyChanged += DeviceAuthVm_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // NSWindow style to disable resizing
            if (View.Window != null)
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Retrying is reset while the handler is still attached. If the view model reports the
            // change, the error label is cleared, and the next appearance starts with Retrying
            // false.
            DeviceAuthVm.Retrying = false;
            DeviceAuthVm.PropertyChanged -= DeviceAuthVm_PropertyChanged;
        }

        /// <summary>
        /// IncorrectPinTextView is shared by the retry and network messages, and the last change
        /// wins. For example, NetworkError going false blanks the label even while a retry message
        /// was shown.
        /// </summary>
        void DeviceAuthVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DeviceAuthVm.Retrying):
                    {
                        IncorrectPinTextView.StringValue = DeviceAuthVm.Retrying ? DeviceAuthVm.IncorrectPinText : string.Empty;
                    }
                    break;

                case nameof(DeviceAuthVm.NetworkError):
                    {
                        IncorrectPinTextView.StringValue = DeviceAuthVm.NetworkError ? DeviceAuthVm.NetworkErrorText : string.Empty;
                    }
                    break;

                case nameof(DeviceAuthVm.EnableButton):
                    {
                        // This is the only place Continue is enabled after the initial false.
                        ContinueBtn.Enabled = DeviceAuthVm.EnableButton;
                    }
                    break;
            }
        }

        /// <summary>
        /// Outlets are connected from the xib and stay null until the view loads.
        /// </summary>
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
        /// Disposes each connected outlet and clears its property. The null checks make later calls
        /// do nothing.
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
