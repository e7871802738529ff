/*
 * Shows a password prompt and hands the user's answer to the shared DeviceAuthVm. On the first
 * ViewWillAppear it fills the title, description and placeholder from the view model, sets the
 * button captions from resources, and flags the app delegate that an alert is showing. It also
 * connects the buttons: Cancel runs CancelCommand, and Continue copies the typed password into the
 * view model and runs ConfirmCommand. Continue is enabled while the secure field holds text, and
 * the view model's EnableButton can override that. PropertyChanged notifications from the view
 * model write retry or network-error text into one shared label.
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
    [Register("AuthPasswordViewController")]
    public class AuthPasswordViewController : BaseAuthViewController
    {
        /// <summary>
        /// Constructor for a native handle. Like the other two constructors, it ends in Initialize
        /// so every creation path runs the same setup.
        /// </summary>
        public AuthPasswordViewController(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }
        //explicit constructor for xibs, called from Appkit (explicit calling)
        [Export("initWithCoder:")]
        public AuthPasswordViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Initialize is called by all three constructors and does no work.
        /// </summary>
        private void Initialize()
        {
            
        }
        /// <summary>
        /// Passes "NSView" as the nib name and the main bundle to the base controller.
        /// </summary>
        public AuthPasswordViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The view must be layer-backed before its Layer can receive a background colour.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            // The handler is removed before it is added, so repeated ViewDidLoad calls leave
            // exactly one subscription and each change is handled once.
            DeviceAuthVm.PropertyChanged -= DeviceAuthVm_PropertyChanged;
            DeviceAuthVm.PropertyChanged += DeviceAuthVm_PropertyChanged; ;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The inherited _appeared flag limits the text setup and handler wiring to the first
            // appearance. Without it, each reappearance would add another Activated handler, and
            // one click would run the command several times.
            if(!_appeared)
            {
                _appeared = true;
                // The application delegate must be an AppDelegate. Otherwise the as-cast yields
                // null and the next line throws.
                var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAlertDisplaying = true;

                // When the view model gives null, fixed fallback strings are shown instead.
                TitleView.StringValue = DeviceAuthVm.TitleText ?? "Printer password (placeholder)";
                DescriptionView.StringValue = DeviceAuthVm.DetailText ?? "Placeholder";
                PasswordText.PlaceholderString = DeviceAuthVm.PlaceHolderText;
                // A password kept from an earlier attempt is put back in the field, but only when
                // it is non-empty.
                if (!string.IsNullOrEmpty(DeviceAuthVm.Password))
                {
                    PasswordText.StringValue = DeviceAuthVm.Password;
                }
                CancelBtn.Title = _resourceInstance.GetString("CancelButtonText.Text");
                ContinueBtn.Title = _resourceInstance.GetString("SubmitBtn.Text");
                // Continue starts out matching the field: a prefilled "abc" enables it, and an
                // empty field disables it.
                ContinueBtn.Enabled = !string.IsNullOrEmpty(PasswordText.StringValue);
                PasswordText.Changed += (sender, e) =>
                {
                    // This runs on every edit, so deleting the last character disables Continue
                    // again.
                    ContinueBtn.Enabled = !string.IsNullOrEmpty(PasswordText.StringValue);
                };
                CancelBtn.Activated += (sender, e) =>
                {
                    // The alert flag is cleared before the command runs, so the app no longer
                    // treats the alert as shown while the command is handled.
                    appDelegate.IsAlertDisplaying = false;
                    DeviceAuthVm.CancelCommand.Execute(null);
                };
                ContinueBtn.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    // The field is copied into the view model first, so ConfirmCommand reads the
                    // value as typed at click time.
                    DeviceAuthVm.Password = PasswordText.StringValue;
                    DeviceAuthVm.ConfirmCommand.Execute(null);
                };
            }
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
        }

        /// <summary>
        /// Retrying and NetworkError both write to IncorrectPasswordTextView, so the label shows
        /// whichever changed last. Setting either one to false blanks the label, even if the other
        /// message was the one showing.
        /// </summary>
        void DeviceAuthVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DeviceAuthVm.Retrying):
                    {
                        IncorrectPasswordTextView.StringValue = DeviceAuthVm.Retrying ? DeviceAuthVm.IncorrectPasswordText : string.Empty;
                    }
                    break;

                case nameof(DeviceAuthVm.NetworkError):
                    {
                        IncorrectPasswordTextView.StringValue = DeviceAuthVm.NetworkError ? DeviceAuthVm.NetworkErrorText : string.Empty;
                    }
                    break;

                case nameof(DeviceAuthVm.EnableButton):
                    {
                        // This can override the text-length rule above; whichever update arrives
                        // last decides whether Continue is enabled.
                        ContinueBtn.Enabled = DeviceAuthVm.EnableButton;
                    }
                    break;
            }
        }

        /// <summary>
        /// The outlet properties are connected from the xib by name. They are null until the view
        /// is loaded.
        /// </summary>
        [Outlet]
        SecondaryButton CancelBtn { get; set; }

        [Outlet]
        PrimaryButton ContinueBtn { get; set; }

        [Outlet]
        StandardStyles.BodyText DescriptionView { get; set; }

        [Outlet]
        NSTextField IncorrectPasswordTextView { get; set; }

        [Outlet]
        NSSecureTextField PasswordText { get; set; }

        [Outlet]
        NSTextField PasswordView { get; set; }

        [Outlet]
        StandardStyles.TitleText TitleView { get; set; }

        [Outlet]
        NSTextField UsernameText { get; set; }

        [Outlet]
        NSTextField UsernameView { get; set; }

        /// <summary>
        /// Disposes each outlet that is connected and sets its property to null. Because of the
        /// null checks, a second call does nothing.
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

            if (IncorrectPasswordTextView != null)
            {
                IncorrectPasswordTextView.Dispose();
                IncorrectPasswordTextView = null;
            }

            if (PasswordText != null)
            {
                PasswordText.Dispose();
                PasswordText = null;
            }

            if (PasswordView != null)
            {
                PasswordView.Dispose();
                PasswordView = null;
            }

            if (TitleView != null)
            {
                TitleView.Dispose();
                TitleView = null;
            }

            if (UsernameText != null)
            {
                UsernameText.Dispose();
                UsernameText = null;
            }

            if (UsernameView != null)
            {
                UsernameView.Dispose();
                UsernameView = null;
            }

            if (DescriptionView != null)
            {
                DescriptionView.Dispose();
                DescriptionView = null;
            }
        }
    }
}
