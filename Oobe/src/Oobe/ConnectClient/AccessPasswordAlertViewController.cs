/*
 * Shows a modal alert over a greyed parent that names a wireless network and lets the user
 * continue or decline. ViewDidLoad adds the grey overlay and styles the rounded white panel.
 * ViewDidAppear centres the window on the caller's WindowFrame and fills in the localized text,
 * and ViewWillDisappear removes the overlay again. The caller must set WindowFrame and
 * WirelessNetworkName before the view appears, because both are read only at that point. Continue
 * is reported through OnContinueButtonClickEvent, while declining closes the window directly.
 */
using System;
using Foundation;
using AppKit;
using Gotham_Common;

namespace Oobe.ConnectClient
{
    [Register("AccessPasswordAlertViewController")]
    public class AccessPasswordAlertViewController : BaseViewController
    {
        /// <summary>
        /// Static, so every instance shares it: the first Initialize call fetches the registered
        /// string resources and later instances reuse them.
        /// </summary>
        protected static HPResourceInstance.Abstractions.IResourceInstance _resourceInstance = null;
        /// <summary>
        /// Defaults to an empty rectangle at the origin, so if it is never set the alert is centred
        /// on the point (0,0).
        /// </summary>
        private CoreGraphics.CGRect _windowFrame = new CoreGraphics.CGRect();
        private NSView _overlay;
        /// <summary>
        /// Passed as the argument to the localized header format string; an empty name leaves that
        /// part of the header blank.
        /// </summary>
        public string WirelessNetworkName = "";

        /// <summary>
        /// Starts with an empty delegate, so raising it needs no null check even when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler<EventArgs> OnContinueButtonClickEvent = delegate { };

        public AccessPasswordAlertViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AccessPasswordAlertViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public AccessPasswordAlertViewController() : base("AccessPasswordAlertView", NSBundle.MainBundle)
        {
            Initialize();
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The window may not exist yet when the nib wakes, so transparency is applied only
            // when it does; a clear, non-opaque window lets the rounded layer corners show.
            if (View.Window != null)
            {
                View.Window.BackgroundColor = NSColor.Clear;
                View.Window.IsOpaque = false;
            }
        }

        public CoreGraphics.CGRect WindowFrame
        {
            get { return _windowFrame; }
            set { _windowFrame = value; }
        }

        private void Initialize()
        {
            if (_resourceInstance == null)
            {
                _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.OobeSetup);
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The returned view is kept so that ViewWillDisappear removes this same overlay.
            _overlay = AddGreyOverlay(null);

            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            View.Layer.CornerRadius = 20;
            View.Layer.MasksToBounds = false;
            View.Layer.BorderWidth = 0.5f;
            View.Layer.BorderColor = NSColor.LightGray.CGColor;
        }

        public async override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Centres the alert on WindowFrame: for an 800x600 frame at (100,100) and a 400x200
            // view, the origin is (100+400-200, 100+300-100) = (300,300).
            View.Window.SetFrame(new CoreGraphics.CGRect(WindowFrame.X + WindowFrame.Width / 2 - View.Frame.Width / 2,
                 WindowFrame.Y + WindowFrame.Height / 2 - View.Frame.Height / 2, View.Frame.Width, View.Frame.Height), false);

            CloseButtonTitle.Title = _resourceInstance.GetString("NoThanks.Content");
            ContinueButtonTitle.Title = _resourceInstance.GetString("Continue.Content");

            string accessNetworkParam = _resourceInstance.GetString("AccessNetworkParam");
            AccessPasswordHeader.Font = NSFont.FromFontName("HPSimplified-Regular", AccessPasswordHeader.Font.PointSize);
            // The localized text is a format string, and the network name is its first argument.
            AccessPasswordHeader.StringValue = string.Format(accessNetworkParam, WirelessNetworkName);

            AccessPasswordSubHead.Font = NSFont.FromFontName("HPSimplified-Light", AccessPasswordSubHead.Font.PointSize);
            AccessPasswordSubHead.StringValue = _resourceInstance.GetString("AccessAutomatically.Text");

            string accesssubHead2 = _resourceInstance.GetString("AccessAutomatically2.Text");
            // The second subheading goes to the web-view control rather than a text field, using
            // the light font at size 18.
            AccessPasswordSubHeadWebView.SetWebViewContent(accesssubHead2, true, false, "HPSimplified-Light", 18, 1.7);
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            // Pairs with the AddGreyOverlay call in ViewDidLoad, so the overlay goes away however
            // the alert is dismissed.
            RemoveGreyOverlay(_overlay);
        }

        [Outlet]
        AppKit.NSTextFieldCell AccessPasswordHeader { get; set; }

        [Outlet]
        AppKit.NSTextField AccessPasswordSubHead { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView AccessPasswordSubHeadWebView { get; set; }

        [Outlet]
        Gotham_CustomControls.SecondaryButton CloseButtonTitle { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton ContinueButtonTitle { get; set; }

        [Action("OnCloseButtonClick:")]
        void OnCloseButtonClick(NSObject sender)
        {
            // Declining raises no event from this class; only Continue presses reach the caller.
            View.Window.Close();
        }

        [Action("OnContinueButtonClick:")]
        void OnContinueButtonClick(NSObject sender)
        {
            // This handler does not close the window itself.
            OnContinueButtonClickEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Disposes each outlet that is still set and then clears it, so a repeat call skips
        /// outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ContinueButtonTitle != null)
            {
                ContinueButtonTitle.Dispose();
                ContinueButtonTitle = null;
            }
            if (CloseButtonTitle != null)
            {
                CloseButtonTitle.Dispose();
                CloseButtonTitle = null;
            }
            if (AccessPasswordHeader != null)
            {
                AccessPasswordHeader.Dispose();
                AccessPasswordHeader = null;
            }
            if (AccessPasswordSubHead != null)
            {
                AccessPasswordSubHead.Dispose();
                AccessPasswordSubHead = null;
            }
            if (AccessPasswordSubHeadWebView != null)
            {
                AccessPasswordSubHeadWebView.Dispose();
                AccessPasswordSubHeadWebView = null;
            }
        }
    }
}
