/*
 * Shows one activity entry. ActivityViewRec supplies a status image, HTML body text, an optional
 * date line and flags for the Cancel and Clear buttons. ResourceInstance localizes the button
 * titles. The body is placed in a non-scrolling web view whose height constraint is set to the
 * loaded document's height. Button clicks forward the entry's ID to the view model. While the view
 * is on screen, it listens to the navigation title bar when the view model's Navigation is one.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.RemotePrintAC;
using HPResourceInstance.Abstractions;
using System;

namespace ActivityCenter
{
    [Register("ActivityViewController")]
    public class ActivityViewController : BaseViewController
    {

        #region Constructors

        // Called when created from unmanaged code
        public ActivityViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ActivityViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        #endregion

        /// <summary>
        /// These public fields must be assigned before the view loads. ViewDidLoad dereferences
        /// ActivityViewRec and ResourceInstance without checks, while VM is checked for null at
        /// each use.
        /// </summary>
        public RemotePrintACViewModel VM;
        private MacShellTitleBar _navService = null;

        public IResourceInstance ResourceInstance;
        public ActivityViewRec ActivityViewRec;

        public ActivityViewController()
            : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }
        
        void Initialize()
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            if (ActivityViewRec.StatusImage != null)
            {
                // Rewinds first, because decoding reads from the current position. A stream
                // already read to the end would give no image.
                ActivityViewRec.StatusImage.Seek(0, System.IO.SeekOrigin.Begin);
                StateImage.Image = NSImage.FromStream(ActivityViewRec.StatusImage);
            }

            SummaryTextWebView.MakeTextStandardSize(this);
            SummaryTextWebView.TranslatesAutoresizingMaskIntoConstraints = false;

            // stop any extraneous padding
            SummaryTextWebView.MainFrame.FrameView.AllowsScrolling = false;

            // remove padding and set the WebView to the height of the content when 
            // the page finishes loading
            SummaryTextWebView.FinishedLoad += (sender, e) =>
            {
                // Sets the constraint to the rendered document's height, so the web view grows to
                // show all the text with scrolling turned off.
                WebViewHeightConstraint.Constant = e.ForFrame.FrameView.DocumentView.Frame.Height;
                SummaryTextWebView.UpdateConstraints();
            };

            // The body text is placed inside a centered, word-wrapping div before it is loaded.
            var start = "<div style=\"word-wrap:break-word;text-align:center;align-items:center;height:100%;justify-content:center;\"><p>";
            var end = "</p></div>";

            var content = start + ActivityViewRec.BodyText + end;

            SummaryTextWebView.SetWebViewContent(content, true, false);

            // An empty or null date text leaves whatever text the XIB gave the field.
            if (!string.IsNullOrEmpty(ActivityViewRec.DateTimeText))
                DateTime.StringValue = ActivityViewRec.DateTimeText;

            CancelBtn.Title = ResourceInstance.GetString("CANCEL.Content");
            // Sized after the title is set, so the button fits the localized text. Removing a
            // button from the stack lets the stack close the gap instead of leaving a hidden slot.
            CancelBtn.SizeToFit();
            if (!ActivityViewRec.HasCancelBtn)
                ButtonStack.RemoveView(CancelBtn);

            CloseBtn.Title = ResourceInstance.GetString("ClearNotification.Content");
            CloseBtn.SizeToFit();
            if (!ActivityViewRec.HasClearNotificationBtn)
                ButtonStack.RemoveView(CloseBtn);

        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The title bar is kept in a field so ViewWillDisappear removes the handler from the
            // same instance, even if VM.Navigation changes meanwhile. When Navigation is not a
            // MacShellTitleBar, nothing is subscribed.
            _navService = VM.Navigation as MacShellTitleBar;

            if (_navService != null)
                _navService.NavigationEvent += VmNavigationHandler;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            if (_navService != null)
                _navService.NavigationEvent -= VmNavigationHandler;
        }

        private void VmNavigationHandler(object sender, MacShellTitleBar.NavigationEventArgs e)
        {
        }


        #region Designer Outlets

        [Outlet]
        NSStackView ButtonStack { get; set; }

        [Outlet]
        PrimaryButton CancelBtn { get; set; }

        [Outlet]
        PrimaryButton CloseBtn { get; set; }

        [Outlet]
        StandardStyles.BodyText DateTime { get; set; }

        [Outlet]
        NSImageView StateImage { get; set; }

        [Outlet]
        EmbeddedLinksWebView SummaryTextWebView { get; set; }

        [Outlet]
        NSLayoutConstraint WebViewHeightConstraint { get; set; }

        #endregion

        #region Designer Action

        [Action("CancelBtn_Click:")]
        void CancelBtn_Click(NSObject sender)
        {
            // Does nothing when VM is null. Otherwise it cancels the job identified by this
            // entry's EntryID.
            VM?.CancelRemoteJob(ActivityViewRec.EntryID);
        }

        [Action("CloseBtn_Click:")]
        async void CloseBtn_Click(NSObject sender)
        {
            if (VM != null)
                await VM.ClearNotification(ActivityViewRec.EntryID);
        }
        #endregion


        /// <summary>
        /// Disposes each outlet and nulls it, skipping any that are already null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ButtonStack != null)
            {
                ButtonStack.Dispose();
                ButtonStack = null;
            }

            if (StateImage != null)
            {
                StateImage.Dispose();
                StateImage = null;
            }

            if (SummaryTextWebView != null)
            {
                SummaryTextWebView.Dispose();
                SummaryTextWebView = null;
            }

            if (DateTime != null)
            {
                DateTime.Dispose();
                DateTime = null;
            }

            if (WebViewHeightConstraint != null)
            {
                WebViewHeightConstraint.Dispose();
                WebViewHeightConstraint = null;
            }

            if (CloseBtn != null)
            {
                CloseBtn.Dispose();
                CloseBtn = null;
            }

            if (CancelBtn != null)
            {
                CancelBtn.Dispose();
                CancelBtn = null;
            }

        }
    }
}
