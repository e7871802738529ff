/*
 * Shows a modal error alert with a title, a description and a single OK button over a greyed
 * parent. ViewDidLoad styles the rounded white panel and adds the grey overlay. ViewDidAppear
 * centres the window on the caller's WindowFrame and fills in the localized text. The overlay is
 * removed in the OK handler after the window closes, while ViewWillDisappear only calls the base.
 */
using System;
using Foundation;
using AppKit;
using Gotham_Common;

namespace Oobe.ConnectClient
{
    [Register("AccessPasswordErrorViewController")]
    public class AccessPasswordErrorViewController : BaseViewController
    {
        /// <summary>
        /// Static, so every instance shares it: the first Initialize call fetches the registered
        /// strings and later instances reuse them.
        /// </summary>
        protected static HPResourceInstance.Abstractions.IResourceInstance _resourceInstance = null;
        /// <summary>
        /// Defaults to an empty rectangle, which centres the alert on the point (0,0) unless the
        /// caller sets WindowFrame first.
        /// </summary>
        private CoreGraphics.CGRect _windowFrame = new CoreGraphics.CGRect();
        private NSView _overlay;

        public AccessPasswordErrorViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AccessPasswordErrorViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public AccessPasswordErrorViewController() : base("AccessPasswordErrorView", NSBundle.MainBundle)
        {
            Initialize();
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The window may not exist yet when the nib wakes; when it does, a clear, non-opaque
            // background lets the rounded corners show.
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
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            View.Layer.CornerRadius = 20;
            View.Layer.MasksToBounds = false;
            View.Layer.BorderWidth = 0.5f;
            View.Layer.BorderColor = NSColor.LightGray.CGColor;

            // Kept so that OnOkButtonClick removes this same overlay.
            _overlay = AddGreyOverlay(null);
        }

        public async override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Centres the alert on WindowFrame: for a 1000x700 frame at (0,0) and a 500x300 view,
            // the origin is (0+500-250, 0+350-150) = (250,200).
            View.Window.SetFrame(new CoreGraphics.CGRect(WindowFrame.X + WindowFrame.Width / 2 - View.Frame.Width / 2,
                 WindowFrame.Y + WindowFrame.Height / 2 - View.Frame.Height / 2, View.Frame.Width, View.Frame.Height), false);

            // All text is set on every appearance, so a change of resource strings shows up the
            // next time the alert appears.
            AccessPasswordErrorOkButtonTitle.Title = _resourceInstance.GetString("OKButton.Content");

            AccessPasswordErrorTitle.Font = NSFont.FromFontName("HPSimplified-Regular", AccessPasswordErrorTitle.Font.PointSize);
            AccessPasswordErrorTitle.StringValue = _resourceInstance.GetString("AccessErrorTitle.Text");

            AccessPasswordErrorDesc.Font = NSFont.FromFontName("HPSimplified-Light", AccessPasswordErrorDesc.Font.PointSize);
            AccessPasswordErrorDesc.StringValue = _resourceInstance.GetString("AccessErrorDesc.Text");
        }

        /// <summary>
        /// Does nothing beyond the base call; overlay cleanup happens in the OK handler instead.
        /// </summary>
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
        }

        [Outlet]
        AppKit.NSTextField AccessPasswordErrorDesc { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton AccessPasswordErrorOkButtonTitle { get; set; }

        [Outlet]
        AppKit.NSTextField AccessPasswordErrorTitle { get; set; }

        [Action("OnOkButtonClick:")]
        void OnOkButtonClick(NSObject sender)
        {
            // Closes the window first, then removes the overlay added in ViewDidLoad.
            View.Window.Close();
            RemoveGreyOverlay(_overlay);
        }

        /// <summary>
        /// Disposes each outlet that is still set and then clears it, so a second call does
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (AccessPasswordErrorOkButtonTitle != null)
            {
                AccessPasswordErrorOkButtonTitle.Dispose();
                AccessPasswordErrorOkButtonTitle = null;
            }
            if (AccessPasswordErrorTitle != null)
            {
                AccessPasswordErrorTitle.Dispose();
                AccessPasswordErrorTitle = null;
            }
            if (AccessPasswordErrorDesc != null)
            {
                AccessPasswordErrorDesc.Dispose();
                AccessPasswordErrorDesc = null;
            }

        }
    }
}
