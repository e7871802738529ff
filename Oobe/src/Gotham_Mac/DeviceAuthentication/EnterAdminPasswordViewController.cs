/*
 * Runs a sheet that asks for an admin password and hands it to the shared device-auth view model.
 * ViewDidLoad wires the view-model listener, the buttons, the text-change and click-outside
 * handlers, and the localized text. Continue copies the typed password into DeviceAuthVm.Password
 * and runs ConfirmCommand. Changes to the view model's Retrying and IncorrectPasswordText then
 * drive the red-border error state. Cancel sets a flag and dismisses the sheet, and
 * ViewDidDisappear then builds the cancel prompt from the DeviceAuth storyboard and presents it
 * from the same presenter.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using DeviceAuthentication;
using Foundation;
using Gotham_Common;
using IXVEVO.ExtensionViewModels.CommonUi; 
using HPResourceInstance.Abstractions;

namespace Gotham_Mac.DeviceAuthentication
{
    /// <summary>
    /// Enter Admin Password VC
    /// </summary>
    [Register("EnterAdminPasswordViewController")]
    public class EnterAdminPasswordViewController : BaseAuthViewController
    {
        private int _attemptCount = 0;
        private const int MaxAttempts = 5;
        private IResourceInstance _resourceInstance;
        public string CustomTitle { get; set; }
        public string CustomDescription { get; set; }
        private bool _shouldPresentCancelVC;
        private NSViewController _presenterVC;
        /// <summary>
        /// Blocks repeated Continue clicks until a new attempt is allowed. It is cleared when the
        /// password text changes, when the sheet is about to disappear, or when the view model
        /// reports a non-retry state.
        /// </summary>
        private bool _isSubmitting = false;
        /// <summary>
        /// Holds the token returned by NSEvent.AddLocalMonitorForEventsMatchingMask. Null means no
        /// monitor is installed, which lets ViewDidAppear reinstall one after ViewWillDisappear
        /// removed it.
        /// </summary>
        private NSObject _clickMonitor;
        private LocalEventHandler _clickHandler;

        /// <summary>
        /// Each of the three construction paths (native handle, archived coder, nib name in the
        /// main bundle) runs Initialize, so the attempt count starts at zero however the controller
        /// is created.
        /// </summary>
        public EnterAdminPasswordViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public EnterAdminPasswordViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public EnterAdminPasswordViewController() : base("EnterAdminPasswordViewController", NSBundle.MainBundle)
        {
            Initialize();
        }

        private void Initialize()
        {
            _attemptCount = 0;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OsxMainAppRes);
            }
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;

            // Removing before adding keeps a single subscription if ViewDidLoad runs again on the
            // same view model, so each property change is handled once.
            DeviceAuthVm.PropertyChanged -= DeviceAuthVm_PropertyChanged;
            DeviceAuthVm.PropertyChanged += DeviceAuthVm_PropertyChanged;

            AppDelegate appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
            // Marks an alert as on screen while this sheet is shown; both Cancel and Continue set
            // it back to false.
            appDelegate.IsAlertDisplaying = true;
            SetupInitialState();
            SetupButtons(appDelegate);
            SetupDelegates();
            SetupUIText();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // On first appearance the monitor added in SetupDelegates is still present, so this
            // branch only reinstalls it after ViewWillDisappear removed it.
            if (_clickMonitor == null && _clickHandler != null)
            {
                _clickMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.LeftMouseDown, _clickHandler);
            }
            if (View.Window != null)
            {
                // Clears the Resizable bit from the window's style mask so the sheet keeps its
                // size, then puts the caret in the password field.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
                View.Window.MakeFirstResponder(PasswordText);
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Clearing the guard here means a sheet shown again starts with Continue clickable.
            // The listener is detached so a hidden sheet no longer reacts to view-model changes.
            _isSubmitting = false;
            if (_clickMonitor != null)
            {
                NSEvent.RemoveMonitor(_clickMonitor);
                _clickMonitor = null;
            }
            if (DeviceAuthVm != null)
            {
                DeviceAuthVm.Retrying = false;
                DeviceAuthVm.PropertyChanged -= DeviceAuthVm_PropertyChanged;
            }
        }

        private void SetupInitialState()
        {
            IncorrectPasswordTextView.Hidden = true;
            ContinueBtn.Enabled = !string.IsNullOrEmpty(PasswordText.StringValue);
        }

        private void SetupButtons(AppDelegate appDelegate)
        {
            CancelBtn.Activated += (sender, e) =>
            {
                BaseViewController._logHelper?.LogEnter($"[EnterAdminPassword] Cancel Button Clicked!!", false);
                if (appDelegate != null)
                {
                    appDelegate.IsAlertDisplaying = false;
                }

                // Present the cancel prompt only after this sheet is dismissed.
                _shouldPresentCancelVC = true;
                // PresentingViewController is read while this sheet is still presented and kept in
                // _presenterVC. ViewDidDisappear needs it to show the cancel prompt after the
                // dismissal has finished.
                _presenterVC = PresentingViewController;
                DismissController(this);
            };

            ContinueBtn.Activated += (sender, e) =>
            {
                // Example: two quick clicks both reach this handler. The first sets _isSubmitting
                // and sends the password; the second returns here without running ConfirmCommand
                // again.
                if (_isSubmitting)
                    return;
                _isSubmitting = true;
                BaseViewController._logHelper?.LogEnter($"[EnterAdminPassword] Continue Button Clicked!!", false);
                if (appDelegate != null)
                {
                    appDelegate.IsAlertDisplaying = false;
                }
                // The password reaches the view model only through this assignment, made right
                // before ConfirmCommand runs.
                DeviceAuthVm.Password = PasswordText.StringValue;
                DeviceAuthVm.ConfirmCommand.Execute(null);
            };
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            // The prompt bookkeeping on the Presentor is cleared on every disappearance, including
            // after Continue. Only a dismissal triggered by Cancel goes on to present the cancel
            // sheet.
            var vc = Presentor as ViewController;
            vc?.ClearActiveAuthPrompt(this);

            if (!_shouldPresentCancelVC)
                return;

            // The flag and the stored presenter are cleared before use, so a later disappearance
            // cannot present the cancel sheet a second time.
            _shouldPresentCancelVC = false;
            var presenter = _presenterVC;
            _presenterVC = null;

            var storyboard = NSStoryboard.FromName("DeviceAuth", null);
            // If the storyboard entry is not a BaseAuthViewController, the cast yields null and
            // nothing is presented. Otherwise the new sheet gets the same view model and
            // Presentor, so it continues the same authentication flow.
            var cancelPasswordPage = storyboard.InstantiateControllerWithIdentifier("CancelAdminPasswordID") as BaseAuthViewController;
            if (cancelPasswordPage != null)
            {
                cancelPasswordPage.DeviceAuthVm = DeviceAuthVm;
                cancelPasswordPage.Presentor = Presentor;

                vc?.SetActiveAuthPrompt(cancelPasswordPage);

                // Presentation is queued to a later main-loop pass instead of running inside the
                // disappear callback. If the captured presenter is null, nothing is shown.
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    presenter?.PresentViewControllerAsSheet(cancelPasswordPage);
                });
            }
        }

        //Delegate to catch/exit pass button click event
        private void SetupDelegates()
        {
            // Any edit clears the submit guard and the error, and Continue is enabled only while
            // the field is non-empty.
            PasswordText.Changed += (sender, e) =>
            {
                _isSubmitting = false;
                ContinueBtn.Enabled = !string.IsNullOrEmpty(PasswordText.StringValue);
                HideError();
            };

            // Add window level click handler to deselect password field when clicking outside
            _clickHandler =
                (evt) =>
                {
                    if (PasswordText == null || View?.Window == null)
                        return evt;

                    // Convert window coordinates to view coordinates
                    var windowPoint = evt.LocationInWindow;
                    // The null view argument converts from window coordinates into View. The
                    // second call maps that point into PasswordText's own coordinates so it can be
                    // tested against its Bounds.
                    var viewPoint = View.ConvertPointFromView(windowPoint, null);
                    var passwordFieldPoint = PasswordText.ConvertPointFromView(viewPoint, View);

                    // Check if click is outside password field bounds
                    if (!PasswordText.Bounds.Contains(passwordFieldPoint))
                    {
                        // Remove focus from password field by making the view controller the first responder
                        View.Window?.MakeFirstResponder(View);
                        // Clear any displayed errors
                        HideError();
                        // The event is returned unchanged in both branches, so the click still
                        // reaches its target; the monitor only adds the focus and error side
                        // effects.
                        return evt;
                    }
                    return evt;
                };
            _clickMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.LeftMouseDown, _clickHandler);
        }

        /// <summary>
        /// Initializes text labels and buttons that may need to be localized with their text
        /// </summary>
        private void SetupUIText()
        {
            // CustomTitle and CustomDescription are read only here, during ViewDidLoad, so they
            // must be set before the view loads. A missing resource string shows as empty text.
            TitleView.StringValue = string.IsNullOrEmpty(CustomTitle) 
                                   ? (_resourceInstance.GetString("BlankPinHeader") ?? string.Empty)
                                   : CustomTitle;
            
            DescriptionView.StringValue = string.IsNullOrEmpty(CustomDescription) 
                                         ? (_resourceInstance.GetString("BlankPinBody") ?? string.Empty)
                                         : CustomDescription;
            PasswordText.PlaceholderString = _resourceInstance.GetString("PasswordBox.PlaceholderText") ?? string.Empty;

            ContinueBtn.Title = _resourceInstance.GetString("SubmitBtn.Text") ?? string.Empty;
            CancelBtn.Title = _resourceInstance.GetString("CancelButtonText.Text") ?? string.Empty;
        }

        void DeviceAuthVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DeviceAuthVm.EnableButton):
                    ContinueBtn.Enabled = DeviceAuthVm.EnableButton;
                    break;

                case nameof(DeviceAuthVm.Retrying):
                case nameof(DeviceAuthVm.IncorrectPasswordText):
                    // Example: if Retrying becomes true while IncorrectPasswordText is still
                    // empty, neither branch runs, because the property is Retrying and Retrying is
                    // true. Once IncorrectPasswordText becomes non-empty, the error appears. The
                    // message shown is fixed; the view-model text only decides whether it appears.
                    if (DeviceAuthVm.Retrying && !string.IsNullOrEmpty(DeviceAuthVm.IncorrectPasswordText))
                    {
                        IncorrectPasswordTextField.StringValue = "Enter a valid Password";
                        IncorrectPasswordTextView.Hidden = false;
                        PasswordText.WantsLayer = true;
                        PasswordText.Layer.BorderColor = NSColor.Red.CGColor;
                        PasswordText.Layer.BorderWidth = 1.5f;
                        PasswordText.Layer.CornerRadius = 4f;
                        // The field is emptied and Continue disabled, so the user must type again.
                        // That edit, through the Changed handler, re-enables Continue and hides
                        // the error.
                        PasswordText.StringValue = string.Empty;
                        ContinueBtn.Enabled = false;
                        View.Window?.MakeFirstResponder(PasswordText);
                    }
                    else if (e.PropertyName == nameof(DeviceAuthVm.IncorrectPasswordText) || !DeviceAuthVm.Retrying)
                    {
                        _isSubmitting = false;
                        HideError();
                    }
                    break;

            }
        }

        /// <summary>
        /// Hides the error of wrong password
        /// </summary>
        public void HideError()
        {
            IncorrectPasswordTextView.Hidden = true;
            if (IncorrectPasswordTextField != null)
            {
                IncorrectPasswordTextField.StringValue = string.Empty;
            }
            // Reset border to default
            if (PasswordText?.Layer != null)
            {
                // A clear color with zero width removes the red border set on a failed attempt;
                // the corner radius is left as it was set.
                PasswordText.Layer.BorderColor = NSColor.Clear.CGColor;
                PasswordText.Layer.BorderWidth = 0;
            }
        }

        /// <summary>
        /// Gets the current attempt count
        /// </summary>
        public int GetAttemptCount()
        {
            return _attemptCount;
        }

        /// <summary>
        /// Resets the attempt count to 0
        /// </summary>
        public void ResetAttemptCount()
        {
            _attemptCount = 0;
        }

        /// <summary>
        /// Clears the password field
        /// </summary>
        public void ClearPassword()
        {
            // Setting StringValue in code does not raise the field's Changed event, so HideError
            // is called directly here.
            PasswordText.StringValue = string.Empty;
            HideError();
        }

        [Outlet] NSTextField TitleView { get; set; }
        [Outlet] NSTextField DescriptionView { get; set; }
        [Outlet] NSSecureTextField PasswordText { get; set; }
        [Outlet] NSView IncorrectPasswordTextView { get; set; }
        [Outlet] NSTextField IncorrectPasswordTextField { get; set; }
        [Outlet] NSButton CancelBtn { get; set; }
        [Outlet] NSButton ContinueBtn { get; set; }

		void ReleaseDesignerOutlets()
		{
		    if (TitleView != null) {
		        TitleView.Dispose();
		        TitleView = null;
		    }
		    if (DescriptionView != null) {
		        DescriptionView.Dispose();
		        DescriptionView = null;
		    }
		    if (PasswordText != null) {
		        PasswordText.Dispose();
		        PasswordText = null;
		    }
		    if (IncorrectPasswordTextView != null) {
		        IncorrectPasswordTextView.Dispose();
		        IncorrectPasswordTextView = null;
		    }
		    if (IncorrectPasswordTextField != null) {
		        IncorrectPasswordTextField.Dispose();
		        IncorrectPasswordTextField = null;
		    }
		    if (CancelBtn != null) {
		        CancelBtn.Dispose();
		        CancelBtn = null;
		    }
		    if (ContinueBtn != null) {
		        ContinueBtn.Dispose();
		        ContinueBtn = null;
		    }
		}
    }
}
