/*
 * Shows the confirm-cancel prompt of the admin password flow, filling its text from the
 * DeviceAuthenticationVM resources and rendering <Bold> markup in two of the labels. Cancel closes
 * every sheet above the main window, deepest first, and then navigates the main controller to the
 * device picker. Try Again notes that the password prompt should return, saves the presenting
 * controller and dismisses itself. ViewDidDisappear then builds a fresh EnterAdminPasswordID
 * controller and presents it as a sheet from the saved presenter. Lookups of the main window
 * controller and view controller try BaseViewController's static references before searching the
 * application's windows.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using DeviceAuthentication;
using Gotham_Mac.DeviceAuthentication;
using HPResourceInstance.Abstractions;
using System;
using System.Linq;
using System.Reflection;

namespace Gotham_Mac.DeviceAuthentication
{
    [Register("CancelEnterAdminPasswordViewController")]
    public class CancelEnterAdminPasswordViewController : BaseAuthViewController
    {
        private AppDelegate _appDelegate = null;
        private IXVEVO.ExtensionsVm.OobeSetup.Abstractions.OobeExtCommandEventArgs oobeArgs;
        private IXVEVO.ExtensionsVm.OobeSetup.Abstractions.IOobeSetupHelper _oobeSetupHelper = null;
        private IResourceInstance _resourceInstance;

        public CancelEnterAdminPasswordViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CancelEnterAdminPasswordViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public CancelEnterAdminPasswordViewController() : base("CancelEnterAdminPasswordViewController", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        /// <summary>
        /// Set by Try Again and consumed once in ViewDidDisappear; _presenterVC holds the
        /// controller that presented this one, captured before dismissal.
        /// </summary>
        private bool _shouldPresentEnterPassword;
        private NSViewController _presenterVC;

        [Outlet]
        private NSTextField TitleView { get; set; }

        [Outlet]
        private NSTextField DescriptionView { get; set; }

        [Outlet]
        private NSTextField InstructionView { get; set; }

        [Outlet]
        private NSButton TryAgainBtn { get; set; }

        [Outlet]
        private NSButton CancelBtn { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Resolved once; an instance that is already set is kept.
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.DeviceAuthenticationVM);
            }
            TitleView.Font = NSFont.SystemFontOfSize(32, NSFontWeight.Regular);
            // This is null when the application delegate is not an AppDelegate; both button
            // handlers check for that before writing IsAlertDisplaying.
            _appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
            SetupButtons();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // If the key is missing, keep a safe fallback so the UI never shows placeholders.
            var confirmText = _resourceInstance?.GetString("ConfirmCancelText");
            if (string.IsNullOrWhiteSpace(confirmText))
            {
                BaseViewController._logHelper?.LogEnter("[CancelEnterAdminPassword] Missing resource key: ConfirmCancelText");
                confirmText = "Are you sure you want to cancel?";
            }
            TitleView.StringValue = confirmText;
            // ParseBoldMarkup returns an empty string for a null or empty resource, so a missing
            // key leaves these labels blank.
            DescriptionView.AttributedStringValue = ParseBoldMarkup(_resourceInstance.GetString("CancelSelection"), NSFont.SystemFontOfSize(16));
            InstructionView.AttributedStringValue = ParseBoldMarkup(_resourceInstance.GetString("CustomCancelClickText"), NSFont.SystemFontOfSize(16));
            TryAgainBtn.Title = _resourceInstance.GetString("TryAgainBtn.Text") ?? string.Empty;
            CancelBtn.Title = _resourceInstance.GetString("CancelButtonText.Text") ?? string.Empty;
        }

        /// <summary>
        /// Splits input on &lt;Bold&gt; and &lt;/Bold&gt;, matched without regard to case, into
        /// normal and bold runs in the label colour. For "Press &lt;Bold&gt;OK&lt;/Bold&gt; now",
        /// openIndex is 6, so "Press " is added as normal text. afterOpen is then "OK&lt;/Bold&gt;
        /// now" and closeIndex is 2, so "OK" is added in bold and " now" goes round the loop again
        /// as normal text. An opening tag with no closing tag makes the whole rest bold.
        /// </summary>
        private NSAttributedString ParseBoldMarkup(string input, NSFont baseFont)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new NSAttributedString(string.Empty);
            }

            var result = new NSMutableAttributedString();
            var normalAttrs = new NSStringAttributes { Font = baseFont, ForegroundColor = NSColor.LabelColor };
            var boldAttrs = new NSStringAttributes { Font = NSFont.BoldSystemFontOfSize(baseFont.PointSize), ForegroundColor = NSColor.LabelColor };

            const string openTag = "<Bold>";
            const string closeTag = "</Bold>";

            var remaining = input;
            while (remaining.Length > 0)
            {
                var openIndex = remaining.IndexOf(openTag, StringComparison.OrdinalIgnoreCase);
                if (openIndex < 0)
                {
                    result.Append(new NSAttributedString(remaining, normalAttrs));
                    break;
                }

                if (openIndex > 0)
                {
                    result.Append(new NSAttributedString(remaining.Substring(0, openIndex), normalAttrs));
                }

                var afterOpen = remaining.Substring(openIndex + openTag.Length);
                var closeIndex = afterOpen.IndexOf(closeTag, StringComparison.OrdinalIgnoreCase);
                if (closeIndex < 0)
                {
                    result.Append(new NSAttributedString(afterOpen, boldAttrs));
                    break;
                }

                var boldText = afterOpen.Substring(0, closeIndex);
                result.Append(new NSAttributedString(boldText, boldAttrs));
                remaining = afterOpen.Substring(closeIndex + closeTag.Length);
            }

            return result;
        }

        #region "Button Actions"
        private void SetupButtons()
        {
            // Clears IsAlertDisplaying, then closes every sheet stacked on the main window and
            // navigates only after the last one has closed. If the view has no window, no sheet is
            // closed and no navigation happens.
            CancelBtn.Activated += (object sender, EventArgs e) => {
                BaseViewController._logHelper.LogEnter("[CancelEnterAdminPassword] Cancel Button Clicked!!");
                if (_appDelegate != null)
                {
                    _appDelegate.IsAlertDisplaying = false;
                }

                var mainWindow = GetMainWindow(View?.Window);
                if (mainWindow != null)
                {
                    CloseAllSheets(mainWindow, () =>
                    {
                        // After all sheets are closed, navigate to Device Picker
                        NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                        {
                            NavigateToDevicePicker();
                        });
                    });
                }
            };

            // Sets IsAlertDisplaying back to true and leaves reopening the password prompt to
            // ViewDidDisappear, which runs when this controller is dismissed.
            TryAgainBtn.Activated += (object sender, EventArgs e) => {
                BaseViewController._logHelper?.LogEnter("[CancelEnterAdminPassword] Try Again Clicked!!");
                if (_appDelegate != null)
                {
                    _appDelegate.IsAlertDisplaying = true;
                }

                _shouldPresentEnterPassword = true;
                // Captured before DismissController, so the presenter is still known when
                // ViewDidDisappear runs.
                _presenterVC = this.PresentingViewController;
                DismissController(this);
            };
        }
        #endregion

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            // Runs on every disappearance, whichever button caused it, before any replacement
            // prompt is registered.
            var vc = Presentor as ViewController;
            vc?.ClearActiveAuthPrompt(this);

            if (_shouldPresentEnterPassword)
            {
                // The flag is cleared first, so a later disappearance does not present the prompt
                // again.
                _shouldPresentEnterPassword = false;
                var presenter = _presenterVC;
                _presenterVC = null;

                var storyboard = NSStoryboard.FromName("DeviceAuth", null);
                var enterPasswordVC = storyboard.InstantiateControllerWithIdentifier("EnterAdminPasswordID") as BaseAuthViewController;
                if (enterPasswordVC != null)
                {
                    enterPasswordVC.DeviceAuthVm = DeviceAuthVm;
                    enterPasswordVC.Presentor = this.Presentor;
                    // The new prompt is registered as active before it is shown. The sheet itself
                    // is presented on a later main-loop turn, and not at all if no presenter was
                    // captured.
                    vc?.SetActiveAuthPrompt(enterPasswordVC);

                    NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                    {
                        presenter?.PresentViewControllerAsSheet(enterPasswordVC);
                    });
                }
            }
        }

        private void NavigateToDevicePicker()
        {
            BaseViewController._logHelper?.LogEnter("[CancelEnterAdminPassword] Navigating to DevicePicker screen!!");
            BaseViewController mainController = GetMainViewController();

            // If no main controller can be found, the navigation command is not sent.
            mainController?.HandleNavigationCommand(this, new NavigationCommandArgs(PageId.DevicePicker));
   
        }

        /// <summary>
        /// Returns the cached static controller, or finds the first MainWindowController and caches
        /// its content controller. The explicit cast requires that content to be a ViewController
        /// or null; anything else makes the cast throw.
        /// </summary>
        private BaseViewController GetMainViewController()
        {
            if (BaseViewController._viewController != null)
            {
                return BaseViewController._viewController;
            }

            MainWindowController windowController = GetMainWindowController();
            if (windowController != null)
            {
                BaseViewController._viewController = (ViewController)(windowController.ContentViewController as BaseViewController);
                if (BaseViewController._viewController != null)
                {
                    return BaseViewController._viewController;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike GetMainViewController, this returns a window controller found by scanning Windows
        /// in order but does not store it in the static field.
        /// </summary>
        private MainWindowController GetMainWindowController()
        {
            if (BaseViewController._windowController != null)
            {
                return BaseViewController._windowController;
            }

            for(int i = 0; i < NSApplication.SharedApplication.Windows.Length; i++)
            {
                var windowController = NSApplication.SharedApplication.Windows[i].WindowController as MainWindowController;
                if (windowController != null)
                {
                    return windowController;
                }
            }

            return null;
        }

        // Helper method to walk up the sheet parents to the main window
        private NSWindow GetMainWindow(NSWindow window)
        {
            // A window that is not a sheet is returned as it is.
            if (window == null) return null;

            var parentWindow = window;
            while (parentWindow.SheetParent != null)
            {
                parentWindow = parentWindow.SheetParent;
            }
            return parentWindow;
        }

        // Recursively close all sheets
        private void CloseAllSheets(NSWindow window, Action completion)
        {
            // Example: a main window M has sheet A, and A has its own sheet B. The call on A ends
            // B, then re-checks A on a later main-loop turn, finds no sheet and runs its callback.
            // That callback ends A on M and re-checks M; M has no sheet, so completion runs. Each
            // re-check is deferred with BeginInvokeOnMainThread, and the process repeats until no
            // sheet is attached.
            var attachedSheet = window.AttachedSheet;
            if (attachedSheet != null)
            {
                if (attachedSheet.AttachedSheet != null)
                {
                    CloseAllSheets(attachedSheet, () =>
                    {
                        window.EndSheet(attachedSheet);
                        NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                        {
                            CloseAllSheets(window, completion);
                        });
                    });
                }
                else
                {
                    window.EndSheet(attachedSheet);
                    NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                    {
                        CloseAllSheets(window, completion);
                    });
                }
            }
            else
            {
                completion?.Invoke();
            }
        }

        /// <summary>
        /// Disposes each outlet's wrapper and sets it to null; outlets that are already null are
        /// skipped, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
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

            if (InstructionView != null)
            {
                InstructionView.Dispose();
                InstructionView = null;
            }

            if (TryAgainBtn != null)
            {
                TryAgainBtn.Dispose();
                TryAgainBtn = null;
            }

            if (CancelBtn != null)
            {
                CancelBtn.Dispose();
                CancelBtn = null;
            }
        }
    }
}
