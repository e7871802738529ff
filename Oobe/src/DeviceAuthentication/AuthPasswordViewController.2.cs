/*
 * Drives a password prompt. On its first appearance it fills its labels and buttons from the
 * DeviceAuthVm view model and localized resources. It then wires the buttons: Continue writes the
 * typed password into the view model and runs ConfirmCommand, and Cancel runs CancelCommand. Both
 * buttons clear the app delegate's IsAlertDisplaying flag, which that first appearance set.
 * View-model property changes reach a handler subscribed in ViewDidLoad, which updates the error
 * line and whether Continue is enabled.
 */
using System;

using AppKit;
using Foundation;
using IXVEVO.ExtensionViewModels.DeviceAuthentication;
using Gotham_Mac;
using Gotham_CustomControls;

namespace DeviceAuthentication
{
    [Register("AuthPasswordViewController")]
    public class AuthPasswordViewController : BaseAuthViewController
    {
        public AuthPasswordViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AuthPasswordViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public AuthPasswordViewController() : base("NSView", NSBundle.MainBundle)
        {

            Initialize();
        }

        void Initialize()
        {

        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            // Removing before adding keeps exactly one subscription if ViewDidLoad runs again on
            // the same instance, so each property change is handled once.
            DeviceAuthVm.PropertyChanged -= DeviceAuthVm_PropertyChanged;
            DeviceAuthVm.PropertyChanged += DeviceAuthVm_PropertyChanged;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The _appeared guard runs this setup only on the first appearance. Without it, every
            // reappearance would attach another set of Changed and Activated handlers, and each
            // click would run the commands several times.
            if (!_appeared)
            {
                _appeared = true;
                AppDelegate appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                appDelegate.IsAlertDisplaying = true;
                // The ?? fallbacks apply only when the view model text is null; an empty string is
                // shown as is.
                TitleView.StringValue = DeviceAuthVm.TitleText ?? "Printer password (placeholder)";
                DescriptionView.StringValue = DeviceAuthVm.DetailText ?? "Placeholder";
                PasswordText.PlaceholderString = DeviceAuthVm.PlaceHolderText;
                // A non-empty password already held by the view model is pre-filled into the
                // field; null or empty leaves the field untouched.
                if(!string.IsNullOrEmpty(DeviceAuthVm.Password))
                {
                    PasswordText.StringValue = DeviceAuthVm.Password;
                }
                CancelBtn.Title = _resourceInstance.GetString("CancelButtonText.Text");
                ContinueBtn.Title = _resourceInstance.GetString("SubmitBtn.Text");
                // Continue starts disabled when the field is empty, and the Changed handler
                // re-checks after each edit: typing one character enables it and deleting that
                // character disables it again.
                ContinueBtn.Enabled = !string.IsNullOrEmpty(PasswordText.StringValue);

                PasswordText.Changed += (sender, e) =>
                {
                    ContinueBtn.Enabled = !string.IsNullOrEmpty(PasswordText.StringValue);
                };

                CancelBtn.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    DeviceAuthVm.CancelCommand.Execute(null);
                };

                ContinueBtn.Activated += (sender, e) =>
                {
                    appDelegate.IsAlertDisplaying = false;
                    // The password is copied into the view model before ConfirmCommand runs, so
                    // the command reads the current field text.
                    DeviceAuthVm.Password = PasswordText.StringValue;
                    DeviceAuthVm.ConfirmCommand.Execute(null);
                };
            }
            
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            if(View.Window != null)
            {
                // Clearing only the Resizable bit keeps the other style flags; for
                // Titled|Closable|Resizable the mask becomes Titled|Closable. The null check
                // covers a view not yet placed in a window.
                View.Window.StyleMask = View.Window.StyleMask & (~NSWindowStyle.Resizable);
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
        }

        private void DeviceAuthVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Retrying")
            {
                // Retrying and NetworkError share this one label, so the most recent change wins.
                // A change to false blanks the label even if the other flag is still true.
                IncorrectPasswordTextView.StringValue = DeviceAuthVm.Retrying ? DeviceAuthVm.IncorrectPasswordText : string.Empty;
            }
            else if(e.PropertyName == "NetworkError")
            {
                IncorrectPasswordTextView.StringValue = DeviceAuthVm.NetworkError ? DeviceAuthVm.NetworkErrorText : string.Empty;
            }
            else if(e.PropertyName == "EnableButton")
            {
                // This assignment can override the empty-text rule until the next edit of
                // PasswordText re-evaluates it.
                ContinueBtn.Enabled = DeviceAuthVm.EnableButton;
            }
        }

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
        /// Disposes each of the nine outlets and sets it to null, so a repeated call skips them.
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
