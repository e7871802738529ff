using System;
using Foundation;
using AppKit;
using CoreGraphics;
using DeviceAuthentication;
using Gotham_Common;
using HPResourceInstance.Abstractions;
using System.Linq;

namespace Gotham_Mac.DeviceAuthentication
{
    /// <summary>
    /// Admin Password Required VC
    /// </summary>
    [Register ("AdminPasswordRequiredViewController")]
    public class AdminPasswordRequiredViewController : BaseAuthViewController
    {
        /// <summary>
        /// The empty default handler means raising the event never needs a null check.
        /// </summary>
        public event EventHandler<EventArgs> ExitSetUPEvent = delegate { };
        /// <summary>
        /// The app delegate.
        /// </summary>
        AppDelegate _appDelegate;
        private IResourceInstance _resourceInstance;
        private bool _shouldPresentCreateAdminPassword;
        private NSViewController _presenterVC;
        public AdminPasswordRequiredViewController (IntPtr handle) : base (handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OsxMainAppRes);
            }
            // Increase font size for labels
            TitleView.Font = NSFont.SystemFontOfSize(32, NSFontWeight.Regular);
            DescriptionView.Font = NSFont.SystemFontOfSize(16);
            InstructionView.Font = NSFont.SystemFontOfSize(16);
            
            // Initialize private variables
            _appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
            SetupButtons();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            
            // Localize the view
            TitleView.StringValue = _resourceInstance.GetString("AdminPasswordRequiredHeader") ?? string.Empty;
            DescriptionView.StringValue = _resourceInstance.GetString("AdminPasswordRequiredLine1") ?? string.Empty;
            
            // Handle bold markup for the instruction text
            var baseFont = NSFont.SystemFontOfSize(16);
            // The resource is passed without a fallback because ParseBoldMarkup already handles
            // null.
            InstructionView.AttributedStringValue = ParseBoldMarkup(_resourceInstance.GetString("AdminPasswordRequiredLine2"), baseFont);
            
            ExitBtn.Title = _resourceInstance.GetString("ExitSoftware") ?? string.Empty;
            GoBackBtn.Title = _resourceInstance.GetString("GobackText") ?? string.Empty;
        }

        /// <summary>
        /// Parses text with &lt;Bold&gt;&lt;/Bold&gt; markup and returns NSAttributedString with bold formatting
        /// </summary>
        /// <param name="input">Input text with &lt;Bold&gt;&lt;/Bold&gt; markup</param>
        /// <param name="baseFont">Base font to use for regular text</param>
        /// <returns>NSAttributedString with bold formatting applied</returns>
        private NSAttributedString ParseBoldMarkup(string input, NSFont baseFont)
        {
            // Null or empty input gives an empty string, so a missing resource leaves the label
            // blank instead of failing.
            if (string.IsNullOrEmpty(input))
                return new NSAttributedString(string.Empty);

            var attributedString = new NSMutableAttributedString();
            
            // Create attributes for regular text
            var regularAttributes = new NSStringAttributes
            {
                Font = baseFont,
                ForegroundColor = NSColor.LabelColor
            };
            
            // Create attributes for bold text
            var boldAttributes = new NSStringAttributes
            {
                Font = NSFont.BoldSystemFontOfSize(baseFont.PointSize),
                ForegroundColor = NSColor.LabelColor
            };

            string remainingText = input;
            
            // Each pass either ends the loop or consumes text through a closing tag, so the
            // remaining text always shrinks and the loop terminates.
            while (remainingText.Length > 0)
            {
                // Tags match case-insensitively. For example, "Press <Bold>Go Back</Bold> now"
                // gives "Press " regular, "Go Back" bold and " now" regular, with the tags
                // dropped.
                int boldStartIndex = remainingText.IndexOf("<Bold>", StringComparison.OrdinalIgnoreCase);
                
                if (boldStartIndex == -1)
                {
                    // No more bold tags, add remaining text as regular
                    attributedString.Append(new NSAttributedString(remainingText, regularAttributes));
                    break;
                }
                
                // Add text before the bold tag as regular text
                if (boldStartIndex > 0)
                {
                    string beforeBold = remainingText.Substring(0, boldStartIndex);
                    attributedString.Append(new NSAttributedString(beforeBold, regularAttributes));
                }
                
                // Find the start of the bold content
                int contentStart = boldStartIndex + "<Bold>".Length;
                string afterOpenTag = remainingText.Substring(contentStart);
                
                int boldEndIndex = afterOpenTag.IndexOf("</Bold>", StringComparison.OrdinalIgnoreCase);
                
                // An unclosed tag makes the rest bold. For example, "a<Bold>b" gives "a" regular
                // and "b" bold.
                if (boldEndIndex == -1)
                {
                    // No closing tag found, treat rest as bold
                    attributedString.Append(new NSAttributedString(afterOpenTag, boldAttributes));
                    break;
                }
                
                // Extract and add bold content
                string boldContent = afterOpenTag.Substring(0, boldEndIndex);
                attributedString.Append(new NSAttributedString(boldContent, boldAttributes));
                
                // Continue with remaining text after the closing tag
                int closingTagEndIndex = boldEndIndex + "</Bold>".Length;
                remainingText = afterOpenTag.Substring(closingTagEndIndex);
            }
            
            return attributedString;
        }

        private void SetupButtons()
        {
            ExitBtn.Activated += (sender, e) => 
            {
                BaseViewController._logHelper?.LogEnter($"[AdminPasswordRequired]Clicked ExitSoftware button.Initiating the application shutdown...", false);
                // Try multiple approaches to dismiss/exit
                
                // Method 1: Set app delegate variable first
                if (_appDelegate != null)
                {
                    _appDelegate.IsAlertDisplaying = false;
                }
                
                // Method 2: Find the parent window and close
                var mainWindow = GetMainWindow(View?.Window);
                // Without a window there are no sheets to unwind, so the app terminates
                // immediately.
                if (mainWindow != null)
                {
                    // Close any open sheets first
                    CloseAllSheets(mainWindow, () =>
                    {
                        NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
                    });
                }
                else
                {
                    // Fallback to direct app termination
                    NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
                }
            };
            GoBackBtn.Activated += (sender, e) =>
            {
                BaseViewController._logHelper.LogEnter($"[AdminPasswordRequired] Go Back button Clicked!!", false);
                if(_appDelegate != null)
                {
                    // The alert mark stays set because another prompt, the create-password sheet,
                    // follows.
                    _appDelegate.IsAlertDisplaying = true;
                }
                // Present create-admin-password only after this AdminPasswordRequired dialog is dismissed.
                _shouldPresentCreateAdminPassword = true;
                // The presenter is captured before dismissal so the create-password sheet can be
                // attached to the same controller afterwards.
                _presenterVC = PresentingViewController;
                DismissController(this);
            };
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            // The active prompt is cleared on every disappearance, before the early return.
            var vc = Presentor as ViewController;
            vc?.ClearActiveAuthPrompt(this);

            if (!_shouldPresentCreateAdminPassword)
                return;

            // The flag and presenter are reset first, so the follow-up page is presented at most
            // once.
            _shouldPresentCreateAdminPassword = false;
            var presenter = _presenterVC;
            _presenterVC = null;

            var storyboard = NSStoryboard.FromName("DeviceAuth", null);
            var createPasswordPage = storyboard.InstantiateControllerWithIdentifier("CreateAdminPasswordID") as BaseAuthViewController;
            if (createPasswordPage != null)
            {
                // The create page shares the view model and Presentor, so it continues the same
                // session.
                createPasswordPage.DeviceAuthVm = DeviceAuthVm;
                createPasswordPage.Presentor = Presentor;

                vc?.SetActiveAuthPrompt(createPasswordPage);

                // Presentation waits until this dismissal has finished, since two sheets cannot be
                // attached to one window at once.
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    presenter?.PresentViewControllerAsSheet(createPasswordPage);
                });
            }
        }

        /// <summary>
        /// Gets the main parent window from a sheet window by traversing up the sheet parent hierarchy
        /// </summary>
        /// <param name="window">The window to start from</param>
        /// <returns>The top-level parent window</returns>
        private NSWindow GetMainWindow(NSWindow window)
        {
            if (window == null)
                return null;
                
            NSWindow currentWindow = window;
            
            // Traverse up the sheet parent chain to find the main window
            while (currentWindow.SheetParent != null)
            {
                currentWindow = currentWindow.SheetParent;
            }
            
            return currentWindow;
        }
        
        /// <summary>
        /// Recursively closes all sheets attached to a window and then executes the completion handler
        /// </summary>
        /// <param name="window">The window to close sheets on</param>
        /// <param name="completion">Action to execute after all sheets are closed</param>
        private void CloseAllSheets(NSWindow window, Action completion)
        {
            // Sheets close depth-first, so a sheet's own sheets end before the sheet itself. Each
            // recheck is deferred to the main loop so the previous EndSheet can settle. The
            // completion runs once, only when the window has no attached sheet left.
            var attachedSheet = window.AttachedSheet;
            if (attachedSheet != null)
            {
                // If this sheet has its own sheets, close those first
                if (attachedSheet.AttachedSheet != null)
                {
                    // The nested sheets close first, and only then does this sheet end on its
                    // parent.
                    CloseAllSheets(attachedSheet, () => 
                    {
                        window.EndSheet(attachedSheet);
                        // After the sheet is closed, check for more sheets on the main window
                        NSApplication.SharedApplication.BeginInvokeOnMainThread(() => 
                        {
                            // The same window is rechecked because another sheet may now be
                            // attached.
                            CloseAllSheets(window, completion);
                        });
                    });
                }
                else
                {
                    // This sheet has no child sheets, close it directly
                    window.EndSheet(attachedSheet);
                    // After closing this sheet, check for more sheets
                    NSApplication.SharedApplication.BeginInvokeOnMainThread(() => 
                    {
                        CloseAllSheets(window, completion);
                    });
                }
            }
            else
            {
                // No more sheets attached to this window, execute completion
                completion?.Invoke();
            }
        }

        [Outlet]
        NSTextField TitleView { get; set; }

        [Outlet]
        NSTextField DescriptionView { get; set; }

        [Outlet]
        NSTextField InstructionView { get; set; }

        [Outlet]
        NSButton ExitBtn { get; set; }

        [Outlet]
        NSButton GoBackBtn { get; set; }

        [Action ("ExitBtnClicked:")]
        void ExitBtnClicked (NSObject sender)
        {
        }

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
		    if (InstructionView != null) {
		        InstructionView.Dispose();
		        InstructionView = null;
		    }
		    if (ExitBtn != null) {
		        ExitBtn.Dispose();
		        ExitBtn = null;
		    }
		    if (GoBackBtn != null) {
		        GoBackBtn.Dispose();
		        GoBackBtn = null;
		    }
		}
    }
    }
