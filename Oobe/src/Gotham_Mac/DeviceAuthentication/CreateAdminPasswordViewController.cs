/*
 * Runs a sheet that asks the user to create an admin password. The constructors reset the rule
 * flags. ViewDidLoad fills the localized text, hooks focus and text handlers on both fields, and
 * wires the two buttons, and ViewDidAppear adds a click monitor. Each password edit goes through
 * ValidatePassword, CheckPasswordsMatch and UpdateCreateButtonState in turn; the four rule flags
 * and the match flag they set are the shared state that the icons, the inline messages and the
 * Continue button all read. Continue passes the password to DeviceAuthVm, while Cancel dismisses
 * the sheet so that ViewDidDisappear can present the admin-password-required sheet in its place.
 */
using System;
using AppKit;
using DeviceAuthentication;
using Foundation;
using CoreGraphics;
using System.Collections.Generic;
using Gotham_Common;
using HPResourceInstance.Abstractions;

namespace Gotham_Mac.DeviceAuthentication
{
	/// <summary>
	/// The Register name lets the storyboard or nib create this controller by that name.
	/// </summary>
	[Register("CreateAdminPasswordViewController")]
	public class CreateAdminPasswordViewController : BaseAuthViewController
	{
		/// <summary>
		/// Results of the four password rules from the most recent ValidatePassword call. They all
		/// start false, so every requirement shows a bullet and Continue stays disabled until the
		/// first edit.
		/// </summary>
		private bool _hasMinLength = false;
		private bool _hasDifferentChars = false;
		private bool _noRepeatingChars = false;
		private bool _noSequentialChars = false;
		/// <summary>
		/// True only when the confirm field is non-empty and exactly equals the password field; set
		/// by CheckPasswordsMatch.
		/// </summary>
		private bool _passwordsMatch = false;
		/// <summary>
		/// While true, UpdatePasswordValidationUI keeps the rules popup open and both password
		/// verdicts hidden; the focus and blur handlers set and clear it.
		/// </summary>
		private bool _isPasswordFieldFocused = false;
		private bool _isConfirmFieldFocused = false;
		/// <summary>
		/// Images swapped into the four requirement icon views. LoadIcons must run before
		/// SetupInitialUIState, which assigns _bulletIcon.
		/// </summary>
		private NSImage _tickIcon;
		private NSImage _bulletIcon;
		private NSImage _errorIcon;

		/// <summary>
		/// Source of every localized string on the sheet; looked up in ViewDidLoad if it is still
		/// null.
		/// </summary>
		private IResourceInstance _resourceInstance;
        /// <summary>
        /// Set by the Cancel handler and consumed by ViewDidDisappear. _presenterVC holds the
        /// controller that was presenting this sheet when Cancel was clicked, so the follow-up
        /// sheet can be shown from it.
        /// </summary>
        private bool _shouldPresentCancelVC = false;
        private NSViewController _presenterVC;
        /// <summary>
        /// Holds the delegate that SetupDelegates assigns to PasswordText.
        /// </summary>
        private PasswordFieldDelegate _passwordFieldDelegate;
        /// <summary>
        /// Tokens returned when the observers and the click monitor are registered;
        /// ViewWillDisappear passes them back for removal and then sets them to null.
        /// </summary>
        private NSObject _passwordBeginObserver;
        private NSObject _passwordEndObserver;
        private NSObject _localMouseDownMonitor;
        /// <summary>
        /// Set when a click lands inside the password field and cleared when a click lands anywhere
        /// else.
        /// </summary>
        private bool _popupShownByClick;

		/// <summary>
		/// Every constructor calls Initialize, so the flags start out false whether the controller
		/// comes from a native handle, a storyboard coder or the nib of this name in the main
		/// bundle.
		/// </summary>
		public CreateAdminPasswordViewController (nint handle) : base (handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public CreateAdminPasswordViewController (NSCoder coder) : base (coder)
		{
			Initialize();
		}

		public CreateAdminPasswordViewController () : base ("CreateAdminPasswordViewController", NSBundle.MainBundle)
		{
			Initialize();
		}

        /// <summary>
        /// Only logs and resets flags. It reads no outlets, so it is safe to call from the
        /// constructors.
        /// </summary>
        void Initialize()
        {
			BaseViewController._logHelper?.LogEnter("CREATE ADMIN PASSWORD FIX VERSION 2");
            InitializeValidationState();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

			// A value set before the view loads is kept. SetupInitialUIState uses this without a
			// null check, so the lookup has to succeed.
			if(_resourceInstance == null)
			{
				_resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.DeviceAuth);
			}

            // The view needs a backing layer before the layer's background colour can be set.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            TitleView.Font = NSFont.SystemFontOfSize(32, NSFontWeight.Semibold);

           BaseViewController._logHelper?.LogEnter("Displaying the Create Admin Password Overlay..");
            AppDelegate appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
            // Raised while this sheet is up; the Cancel handler in SetupButtons lowers it again.
            appDelegate.IsAlertDisplaying = true;

			// The last argument limits both observers to notifications from PasswordText. On
			// begin, the field is marked focused, the rules popup opens and both verdicts are
			// hidden. On end, the field is marked unfocused and HandlePasswordFieldBlur picks
			// which verdict to show.
			_passwordBeginObserver = NSNotificationCenter.DefaultCenter.AddObserver(
				NSControl.TextDidBeginEditingNotification,
				notification =>
				{
					_isPasswordFieldFocused = true;
					SetValidationPopupVisible(true);
					PasswordErrorView.Hidden = true;
					PasswordSuccessView.Hidden = true;
				},
				PasswordText);

			_passwordEndObserver = NSNotificationCenter.DefaultCenter.AddObserver(
				NSControl.TextDidEndEditingNotification,
				notification =>
				{
					_isPasswordFieldFocused = false;
					HandlePasswordFieldBlur();
				},
				PasswordText);

            // The order matters. The icons must exist before SetupInitialUIState places bullets,
            // and the initial hidden state is set before any edit handler can fire.
            LoadIcons();
            SetupInitialUIState();
            SetupDelegates();
            SetupButtons(appDelegate);

        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Disable window resizing
            if (View.Window != null)
            {
                // Clears only the Resizable bit and keeps the other style flags. The window height
                // is still changed in code by SetValidationPopupVisible.
                View.Window.StyleMask &= ~NSWindowStyle.Resizable;
                // Giving focus to the root view means no text field is being edited when the sheet
                // opens, so the popup stays closed until the user clicks a field.
                View.Window.MakeFirstResponder(View);
            }

			// A local monitor sees every left click in this app before it is dispatched. Because
			// the handler always returns the event unchanged, normal click handling still takes
			// place.
			_localMouseDownMonitor = NSEvent.AddLocalMonitorForEventsMatchingMask(
				NSEventMask.LeftMouseDown,
				(NSEvent evt) =>
				{
					if (PasswordText == null || View?.Window == null)
						return evt;

					var pointInWindow = evt.LocationInWindow;
					// Passing null converts from window coordinates into the field's own space, so
					// the point can be tested against Bounds directly. For example, if the field
					// starts 20 points from the window's left edge, a click at window x=50 becomes
					// x=30, which is inside a 300-point-wide field.
					var pointInPasswordField = PasswordText.ConvertPointFromView(pointInWindow, null);
					bool clickedPasswordField = PasswordText.Bounds.Contains(pointInPasswordField);

					// A click on the field opens the popup even if the field already has focus. A
					// click elsewhere makes the root view first responder, which ends any edit in
					// progress and so runs the blur path that shows the error or success message.
					if (clickedPasswordField)
					{
						_popupShownByClick = true;
						SetValidationPopupVisible(true);
						PasswordErrorView.Hidden = true;
						PasswordSuccessView.Hidden = true;
					}
					else
					{
						_popupShownByClick = false;
						View.Window?.MakeFirstResponder(View);
					}

					return evt;
				});
        }

        /// <summary>
        /// Resets every rule, match and focus flag to false. Used by Initialize and ClearFields.
        /// </summary>
        private void InitializeValidationState()
        {
            _hasMinLength = false;
            _hasDifferentChars = false;
            _noRepeatingChars = false;
            _noSequentialChars = false;
            _passwordsMatch = false;
            _isPasswordFieldFocused = false;
            _isConfirmFieldFocused = false;
        }

        /// <summary>
        /// Images are looked up by name in the app bundle; a name that is not found gives null,
        /// which leaves the icon view empty.
        /// </summary>
        private void LoadIcons()
        {
            _tickIcon = NSImage.ImageNamed("tick_icon");
            _bulletIcon = NSImage.ImageNamed("BulletPoint");
            _errorIcon = NSImage.ImageNamed("Error_Image");
        }

        /// <summary>
        /// Fills every label, placeholder and button title from the resource lookup, using empty
        /// text when a key returns null. The ConfirmPassword key serves as both the confirm
        /// placeholder and the confirm label.
        /// </summary>
        private void SetupInitialUIState()
        {
           BaseViewController._logHelper.LogEnter("Loading UI!!!");
            // Set texts
            TitleView.StringValue = _resourceInstance.GetString("BlankPinNewHeader") ?? string.Empty;
            DescriptionView.StringValue = _resourceInstance.GetString("BlankPinNewBody") ?? string.Empty;
            PasswordText.PlaceholderString = _resourceInstance.GetString("PasswordBox.PlaceholderText") ?? string.Empty;
            ConfirmPasswordText.PlaceholderString = _resourceInstance.GetString("ConfirmPassword") ?? string.Empty;
            Requirement1Text.StringValue = _resourceInstance.GetString("RequirementOne") ?? string.Empty;
            Requirement2Text.StringValue = _resourceInstance.GetString("RequirementTwo") ?? string.Empty;
            Requirement3Text.StringValue = _resourceInstance.GetString("RequirementThree") ?? string.Empty;
            Requirement4Text.StringValue = _resourceInstance.GetString("RequirementFour") ?? string.Empty;
            PasswordErrorText.StringValue = _resourceInstance.GetString("PasswordDoesnotMeetRequirement") ?? string.Empty;
            PasswordSuccessText.StringValue = _resourceInstance.GetString("PasswordMeetsRequirement") ?? string.Empty;
            ConfirmErrorText.StringValue = _resourceInstance.GetString("PasswordsDontMatch") ?? string.Empty;
            ConfirmSuccessText.StringValue = _resourceInstance.GetString("PasswordsMatch") ?? string.Empty;
            PasswordLabel.StringValue = _resourceInstance.GetString("PasswordLabel.Text") ?? string.Empty;
            ConfirmPasswordLabel.StringValue = _resourceInstance.GetString("ConfirmPassword") ?? string.Empty;
            ContinueBtn.Title = _resourceInstance.GetString("CreatePassword") ?? string.Empty;
            CancelBtn.Title = _resourceInstance.GetString("CancelButtonText.Text") ?? string.Empty;

            // Initial visibility states
            SetValidationPopupVisible(false);
            PasswordErrorView.Hidden = true;
            PasswordSuccessView.Hidden = true;
            ConfirmErrorView.Hidden = true;
            ConfirmSuccessView.Hidden = true;

            // Set bullet icons
            Requirement1Icon.Image = _bulletIcon;
            Requirement2Icon.Image = _bulletIcon;
            Requirement3Icon.Image = _bulletIcon;
            Requirement4Icon.Image = _bulletIcon;

            // Disable create button initially
            ContinueBtn.Enabled = false;
        }

        /// <summary>
        /// Password-field events go through PasswordFieldDelegate with three callbacks. Focus opens
        /// the popup, and blur runs HandlePasswordFieldBlur. Each change revalidates, rechecks the
        /// match and then updates Continue; UpdateCreateButtonState must come last because it reads
        /// the flags the other two calls set.
        /// </summary>
        private void SetupDelegates()
        {
			_passwordFieldDelegate = new PasswordFieldDelegate(
				() => {
					_isPasswordFieldFocused = true;
					SetValidationPopupVisible(true);
					PasswordErrorView.Hidden = true;
					PasswordSuccessView.Hidden = true;
				},
				() => {
					_isPasswordFieldFocused = false;
					HandlePasswordFieldBlur();
				},
				() => {
					ValidatePassword(PasswordText.StringValue);
					CheckPasswordsMatch();
					UpdateCreateButtonState();
				});

			PasswordText.Delegate = _passwordFieldDelegate;
            // The confirm field only takes part in the match check, so its changes skip
            // ValidatePassword. Its begin and end handlers just record focus.
            ConfirmPasswordText.Changed += ConfirmPasswordText_Changed;
            ConfirmPasswordText.EditingBegan += ConfirmPasswordText_EditingBegan;
            ConfirmPasswordText.EditingEnded += ConfirmPasswordText_EditingEnded;
        }

        /// <summary>
        /// appDelegate is captured by the Cancel handler, which checks it for null before lowering
        /// IsAlertDisplaying.
        /// </summary>
        private void SetupButtons(AppDelegate appDelegate)
        {
            CancelBtn.Activated += (object sender, EventArgs e) =>
            {
                BaseViewController._logHelper.LogEnter("[CreateAdminPassword] Cancel Button Clicked!!");

                if (appDelegate != null)
                {
                    appDelegate.IsAlertDisplaying = false;
                }

                // Show the cancel screen
                _shouldPresentCancelVC = true;
                _presenterVC = PresentingViewController;
                DismissController(this);
            };

            ContinueBtn.Activated += (object sender, EventArgs e) =>
            {
				BaseViewController._logHelper.LogEnter("[CreateAdminPassword] Continue Button Clicked!!");
                // HandleCreatePassword checks all the conditions again, so a click only acts when
                // the password passes every rule and the two fields match.
                HandleCreatePassword();
            };
        }

        /// <summary>
        /// After the sheet has gone, it clears itself as the active prompt on the presenting
        /// ViewController. If Cancel set the flag, it creates the AdminPasswordRequiredID
        /// controller from the DeviceAuth storyboard, hands on the view model and presenter, and
        /// registers the new controller as the active prompt. The presentation is queued on the
        /// main thread, so it runs on a later pass of the run loop rather than inside this
        /// callback.
        /// </summary>
        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            var vc = Presentor as ViewController;
            vc?.ClearActiveAuthPrompt(this);

            if (_shouldPresentCancelVC)
            {
                // The flag and the saved presenter are cleared before they are used, so a later
                // ViewDidDisappear does not present a second sheet.
                _shouldPresentCancelVC = false;
                var presenter = _presenterVC;
                _presenterVC = null;
                var authStoryboard = NSStoryboard.FromName("DeviceAuth", null);
                var authVC = authStoryboard.InstantiateControllerWithIdentifier("AdminPasswordRequiredID") as BaseAuthViewController;
                // If the storyboard has no controller with that identifier, or it is not a
                // BaseAuthViewController, nothing is presented.
                if (authVC != null)
                {
                    authVC.DeviceAuthVm = DeviceAuthVm;
                    authVC.Presentor = Presentor;
                    vc?.SetActiveAuthPrompt(authVC);
                    NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                    {
                        presenter?.PresentViewControllerAsSheet(authVC);
                    });
                }
            }
        }

        /// <summary>
        /// Removes the click monitor and both notification observers before the view goes. Each
        /// token is set to null, so calling this again does nothing.
        /// </summary>
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

			if (_localMouseDownMonitor != null)
			{
				NSEvent.RemoveMonitor(_localMouseDownMonitor);
				_localMouseDownMonitor = null;
			}

			if (_passwordBeginObserver != null)
			{
				NSNotificationCenter.DefaultCenter.RemoveObserver(_passwordBeginObserver);
				_passwordBeginObserver = null;
			}
			if (_passwordEndObserver != null)
			{
				NSNotificationCenter.DefaultCenter.RemoveObserver(_passwordEndObserver);
				_passwordEndObserver = null;
			}
        }

        /// <summary>
        /// Runs the same revalidate, match and button sequence as the change callback passed to
        /// PasswordFieldDelegate.
        /// </summary>
        private void PasswordText_Changed(object sender, EventArgs e)
        {
            ValidatePassword(PasswordText.StringValue);
            CheckPasswordsMatch();
            UpdateCreateButtonState();
        }

        /// <summary>
        /// Does the same as the focus callback: marks the field focused, opens the popup and hides
        /// both verdicts.
        /// </summary>
        private void PasswordText_EditingBegan(object sender, EventArgs e)
        {
            _isPasswordFieldFocused = true;
            SetValidationPopupVisible(true);
            PasswordErrorView.Hidden = true;
            PasswordSuccessView.Hidden = true;
        }

        private void PasswordText_EditingEnded(object sender, EventArgs e)
        {
            _isPasswordFieldFocused = false;
            HandlePasswordFieldBlur();
        }

        /// <summary>
        /// Chooses the verdict shown after the password field loses focus, based on the flags from
        /// the last validation. Empty text shows neither message, a password that passes all four
        /// rules shows the success view, and anything else shows the error view. The popup closes
        /// in every case.
        /// </summary>
        private void HandlePasswordFieldBlur()
        {
            string currentPassword = PasswordText.StringValue;
            bool isPasswordValid = _hasMinLength && _hasDifferentChars && _noRepeatingChars && _noSequentialChars;

            if (string.IsNullOrEmpty(currentPassword))
            {
                SetValidationPopupVisible(false);
                PasswordErrorView.Hidden = true;
                PasswordSuccessView.Hidden = true;
            }
            else if (isPasswordValid)
            {
                SetValidationPopupVisible(false);
                PasswordErrorView.Hidden = true;
                PasswordSuccessView.Hidden = false;
            }
            else
            {
                SetValidationPopupVisible(false);
                PasswordErrorView.Hidden = false;
                PasswordSuccessView.Hidden = true;
            }
        }

        /// <summary>
        /// Editing the confirm field cannot change the rule flags, so only the match and the button
        /// state are refreshed.
        /// </summary>
        private void ConfirmPasswordText_Changed(object sender, EventArgs e)
        {
            CheckPasswordsMatch();
            UpdateCreateButtonState();
        }

        private void ConfirmPasswordText_EditingBegan(object sender, EventArgs e)
        {
            _isConfirmFieldFocused = true;
        }

        private void ConfirmPasswordText_EditingEnded(object sender, EventArgs e)
        {
            _isConfirmFieldFocused = false;
        }

        /// <summary>
        /// Recomputes all four rule flags, then redraws the icons and messages. For example,
        /// "aaaa1234" has length 8 (pass) and 5 distinct characters (pass). It fails the repeat
        /// rule because of the four a's in a row, and it fails the sequence rule because of
        /// 1-2-3-4.
        /// </summary>
        private void ValidatePassword(string password)
        {
            // Length counts UTF-16 code units, so a character outside the Basic Multilingual Plane
            // counts as two.
            _hasMinLength = password.Length >= 8;

            // Distinct characters are compared exactly, so "a" and "A" count as two.
            var uniqueChars = new HashSet<char>(password);
            _hasDifferentChars = uniqueChars.Count >= 4;

            // Both checks use a run length of 4: three identical or consecutive characters in a
            // row pass, and four fail.
            _noRepeatingChars = !HasRepeatingCharacters(password, 4);
            _noSequentialChars = !HasSequentialCharacters(password, 4);

            UpdateRequirementIcons();
            UpdatePasswordValidationUI();
        }

        /// <summary>
        /// Slides a window of count characters along the string and returns true at the first
        /// window whose characters all equal its first one. A string shorter than count returns
        /// false. With count 4, "xbbbbz" checks the windows "xbbb" (no) and then "bbbb" (yes).
        /// </summary>
        private bool HasRepeatingCharacters(string password, int count)
        {
            if (password.Length < count)
                return false;

            // i stops at Length - count, so i + j never goes past the end. For a string of length
            // 8 and count 4, i runs from 0 to 4.
            for (int i = 0; i <= password.Length - count; i++)
            {
                char currentChar = password[i];
                bool hasRepeating = true;

                for (int j = 1; j < count; j++)
                {
                    if (password[i + j] != currentChar)
                    {
                        hasRepeating = false;
                        break;
                    }
                }

                if (hasRepeating)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same window scan, but each next character must be exactly one code point above
        /// (ascending) or below (descending) the one before it. With count 4, "abcd" and "9876"
        /// match, while "1357" and "abCD" do not, because 'C' is not the code point after 'b'.
        /// </summary>
        private bool HasSequentialCharacters(string password, int count)
        {
            if (password.Length < count)
                return false;

            for (int i = 0; i <= password.Length - count; i++)
            {
                char currentChar = password[i];
                // Ascending check
                bool hasAscending = true;
                for (int j = 1; j < count; j++)
                {
                    // currentChar + j is an int, so the test is numeric: 'a' + 2 is 99, the code
                    // point of 'c'.
                    if (password[i + j] != currentChar + j)
                    {
                        hasAscending = false;
                        break;
                    }
                }
                if (hasAscending)
                    return true;
                // Descending check
                bool hasDescending = true;
                for (int j = 1; j < count; j++)
                {
                    if (password[i + j] != currentChar - j)
                    {
                        hasDescending = false;
                        break;
                    }
                }
                if (hasDescending)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The icons map to the rules in order: 1 minimum length, 2 distinct characters, 3 no run
        /// of repeats, 4 no sequence. Each shows a tick when its rule passes and a bullet
        /// otherwise.
        /// </summary>
        private void UpdateRequirementIcons()
        {
            Requirement1Icon.Image = _hasMinLength ? _tickIcon : _bulletIcon;
            Requirement2Icon.Image = _hasDifferentChars ? _tickIcon : _bulletIcon;
            Requirement3Icon.Image = _noRepeatingChars ? _tickIcon : _bulletIcon;
            Requirement4Icon.Image = _noSequentialChars ? _tickIcon : _bulletIcon;
        }

        /// <summary>
        /// Unlike HandlePasswordFieldBlur, this checks focus. While the field is being edited, the
        /// popup stays open and both verdicts stay hidden, so a verdict appears only after focus
        /// leaves. Empty text closes everything whether or not the field has focus.
        /// </summary>
        private void UpdatePasswordValidationUI()
        {
            string currentPassword = PasswordText.StringValue;
            bool isPasswordValid = _hasMinLength && _hasDifferentChars && _noRepeatingChars && _noSequentialChars;

            if (string.IsNullOrEmpty(currentPassword))
            {
                SetValidationPopupVisible(false);
                PasswordErrorView.Hidden = true;
                PasswordSuccessView.Hidden = true;
            }
            else if (_isPasswordFieldFocused)
            {
                SetValidationPopupVisible(true);
                PasswordErrorView.Hidden = true;
                PasswordSuccessView.Hidden = true;
            }
            else
            {
                if (isPasswordValid)
                {
                    SetValidationPopupVisible(false);
                    PasswordErrorView.Hidden = true;
                    PasswordSuccessView.Hidden = false;
                }
                else
                {
                    SetValidationPopupVisible(false);
                    PasswordErrorView.Hidden = false;
                    PasswordSuccessView.Hidden = true;
                }
            }
        }

        /// <summary>
        /// Shows or hides the rules popup and sets its height constraint to 120 or 0 so the layout
        /// closes the gap. It also resizes the window to 540 or 420 points tall while keeping its
        /// top edge in place.
        /// </summary>
        private void SetValidationPopupVisible(bool visible)
        {
            ValidationPopup.Hidden = !visible;

            if (ValidationPopupHeightConstraint != null)
            {
                ValidationPopupHeightConstraint.Constant = visible ? 120 : 0;
            }

            if (View.Window != null)
            {
                var currentFrame = View.Window.Frame;
                nfloat newHeight = visible ? 540 : 420;
                // Window origins are at the bottom-left, so Y moves by the change in height. For
                // example, a window at y=300 with height 420 that opens the popup becomes y=180
                // with height 540, and its top stays at 720.
                CGRect newFrame = new CGRect(
                    currentFrame.X,
                    currentFrame.Y + (currentFrame.Height - newHeight),
                    currentFrame.Width,
                    newHeight);
                View.Window.SetFrame(newFrame, true);
            }
        }

        /// <summary>
        /// An empty confirm field counts as no match but hides both messages, so no error appears
        /// before the user types there. Otherwise the comparison is exact and case-sensitive.
        /// </summary>
        private void CheckPasswordsMatch()
        {
            string password = PasswordText.StringValue;
            string confirmPassword = ConfirmPasswordText.StringValue;

            if (!string.IsNullOrEmpty(confirmPassword))
            {
                _passwordsMatch = password == confirmPassword;
                if (_passwordsMatch)
                {
                    ConfirmErrorView.Hidden = true;
                    ConfirmSuccessView.Hidden = false;
                }
                else
                {
                    ConfirmErrorView.Hidden = false;
                    ConfirmSuccessView.Hidden = true;
                }
            }
            else
            {
                _passwordsMatch = false;
                ConfirmErrorView.Hidden = true;
                ConfirmSuccessView.Hidden = true;
            }
        }

        private void UpdateCreateButtonState()
        {
            bool passwordValid = _hasMinLength && _hasDifferentChars && _noRepeatingChars && _noSequentialChars;
            // Continue is enabled only when all four rules pass, the two fields match and the
            // password is non-empty.
            bool shouldEnable = passwordValid && _passwordsMatch && !string.IsNullOrEmpty(PasswordText.StringValue);

            ContinueBtn.Enabled = shouldEnable;
        }

        /// <summary>
        /// Checks the same conditions as UpdateCreateButtonState before acting. It then stores the
        /// password on the view model and runs ConfirmCommand with no parameter. If DeviceAuthVm is
        /// null, the click does nothing.
        /// </summary>
        private void HandleCreatePassword()
        {
            string password = PasswordText.StringValue;
            bool passwordValid = _hasMinLength && _hasDifferentChars && _noRepeatingChars && _noSequentialChars;

            if (!passwordValid || !_passwordsMatch || string.IsNullOrEmpty(PasswordText.StringValue))
                return;

            if (DeviceAuthVm != null)
            {
                DeviceAuthVm.Password = password;
                DeviceAuthVm.ConfirmCommand.Execute(null);
            }
        }

        /// <summary>
        /// Shows a modal alert with one OK button; RunModal blocks until the alert is dismissed.
        /// </summary>
        private void ShowAlert(string title, string message, NSAlertStyle style = NSAlertStyle.Warning)
        {
            var alert = new NSAlert()
            {
                MessageText = title,
                InformativeText = message,
                AlertStyle = style
            };
            alert.AddButton("OK");
            alert.RunModal();
        }

        /// <summary>
        /// Empties both fields and resets the flags, then refreshes the messages, the match state
        /// and Continue directly so the UI matches the empty fields.
        /// </summary>
        private void ClearFields()
        {
            PasswordText.StringValue = string.Empty;
            ConfirmPasswordText.StringValue = string.Empty;
            InitializeValidationState();
            UpdatePasswordValidationUI();
            CheckPasswordsMatch();
            UpdateCreateButtonState();
        }

        /// <summary>
        /// Each outlet property is connected by name from the storyboard when the view loads.
        /// </summary>
        [Outlet]
        private NSTextField TitleView { get; set; }

        [Outlet]
        private NSTextField DescriptionView { get; set; }

        [Outlet]
        private NSTextField PasswordLabel { get; set; }

        [Outlet]
        private NSSecureTextField PasswordText { get; set; }

        [Outlet]
        private NSTextField ConfirmPasswordLabel { get; set; }

        [Outlet]
        private NSSecureTextField ConfirmPasswordText { get; set; }

        [Outlet]
        private NSView ValidationPopup { get; set; }

        /// <summary>
        /// Can be null; SetValidationPopupVisible checks it before setting the height.
        /// </summary>
        [Outlet]
        private NSLayoutConstraint ValidationPopupHeightConstraint { get; set; }

        [Outlet]
        private NSImageView Requirement1Icon { get; set; }

        [Outlet]
        private NSImageView Requirement2Icon { get; set; }

        [Outlet]
        private NSImageView Requirement3Icon { get; set; }

        [Outlet]
        private NSImageView Requirement4Icon { get; set; }

        [Outlet]
        private NSTextField Requirement1Text { get; set; }

        [Outlet]
        private NSTextField Requirement2Text { get; set; }

        [Outlet]
        private NSTextField Requirement3Text { get; set; }

        [Outlet]
        private NSTextField Requirement4Text { get; set; }

        [Outlet]
        private NSView PasswordErrorView { get; set; }

        [Outlet]
        private NSTextField PasswordErrorText { get; set; }

        [Outlet]
        private NSView PasswordSuccessView { get; set; }

        [Outlet]
        private NSTextField PasswordSuccessText { get; set; }

        [Outlet]
        private NSView ConfirmErrorView { get; set; }

        [Outlet]
        private NSTextField ConfirmErrorText { get; set; }

        [Outlet]
        private NSView ConfirmSuccessView { get; set; }

        [Outlet]
        private NSTextField ConfirmSuccessText { get; set; }

        [Outlet]
        private NSButton CancelBtn { get; set; }

        [Outlet]
        private NSButton ContinueBtn { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and sets the property to null, skipping any that
        /// are already null. Code that reads an outlet after this sees null.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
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

            if (PasswordLabel != null)
            {
                PasswordLabel.Dispose();
                PasswordLabel = null;
            }

            if (PasswordText != null)
            {
                PasswordText.Dispose();
                PasswordText = null;
            }

            if (ConfirmPasswordLabel != null)
            {
                ConfirmPasswordLabel.Dispose();
                ConfirmPasswordLabel = null;
            }

            if (ConfirmPasswordText != null)
            {
                ConfirmPasswordText.Dispose();
                ConfirmPasswordText = null;
            }

            if (ValidationPopup != null)
            {
                ValidationPopup.Dispose();
                ValidationPopup = null;
            }

            if (ValidationPopupHeightConstraint != null)
            {
                ValidationPopupHeightConstraint.Dispose();
                ValidationPopupHeightConstraint = null;
            }

            if (Requirement1Icon != null)
            {
                Requirement1Icon.Dispose();
                Requirement1Icon = null;
            }

            if (Requirement2Icon != null)
            {
                Requirement2Icon.Dispose();
                Requirement2Icon = null;
            }

            if (Requirement3Icon != null)
            {
                Requirement3Icon.Dispose();
                Requirement3Icon = null;
            }

            if (Requirement4Icon != null)
            {
                Requirement4Icon.Dispose();
                Requirement4Icon = null;
            }

            if (Requirement1Text != null)
            {
                Requirement1Text.Dispose();
                Requirement1Text = null;
            }

            if (Requirement2Text != null)
            {
                Requirement2Text.Dispose();
                Requirement2Text = null;
            }

            if (Requirement3Text != null)
            {
                Requirement3Text.Dispose();
                Requirement3Text = null;
            }

            if (Requirement4Text != null)
            {
                Requirement4Text.Dispose();
                Requirement4Text = null;
            }

            if (PasswordErrorView != null)
            {
                PasswordErrorView.Dispose();
                PasswordErrorView = null;
            }

            if (PasswordSuccessView != null)
            {
                PasswordSuccessView.Dispose();
                PasswordSuccessView = null;
            }

            if (ConfirmErrorView != null)
            {
                ConfirmErrorView.Dispose();
                ConfirmErrorView = null;
            }

            if (ConfirmSuccessView != null)
            {
                ConfirmSuccessView.Dispose();
                ConfirmSuccessView = null;
            }

            if (PasswordErrorText != null)
            {
                PasswordErrorText.Dispose();
                PasswordErrorText = null;
            }

            if (PasswordSuccessText != null)
            {
                PasswordSuccessText.Dispose();
                PasswordSuccessText = null;
            }

            if (ConfirmErrorText != null)
            {
                ConfirmErrorText.Dispose();
                ConfirmErrorText = null;
            }

            if (ConfirmSuccessText != null)
            {
                ConfirmSuccessText.Dispose();
                ConfirmSuccessText = null;
            }

            if (ContinueBtn != null)
            {
                ContinueBtn.Dispose();
                ContinueBtn = null;
            }

            if (CancelBtn != null)
            {
                CancelBtn.Dispose();
                CancelBtn = null;
            }
        }
    }
}
