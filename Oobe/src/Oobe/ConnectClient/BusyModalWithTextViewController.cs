/*
 * Shows a plain busy panel made of a progress indicator and a text label that displays
 * ProgressText. ProgressText must be set before the view loads, because ViewDidLoad copies it into
 * the label only once.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

using HPResourceInstance.Abstractions;

namespace Oobe.ConnectClient
{
    [Register("BusyModalWithTextViewController")]
    public class BusyModalWithTextViewController : NSViewController
    {
        public BusyModalWithTextViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public BusyModalWithTextViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public BusyModalWithTextViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        /// <summary>
        /// Read only in ViewDidLoad, so changes made after the view has loaded are not shown.
        /// </summary>
        public string ProgressText { get; set; }

        #region Override Methods
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            // Makes the preferred content size equal to the view's own frame, so a presenter keeps
            // the layout's size.
            this.PreferredContentSize = new CGSize(this.View.Frame.Width, this.View.Frame.Height);

            IResourceInstance resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

            // The label is filled once here and not updated again.
            lblText.StringValue = ProgressText;
        }

        [Outlet]
        Gotham_CustomControls.ProgressIndicator imgView { get; set; }

        [Outlet]
        AppKit.NSTextField lblText { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and then clears it, so a repeat call is harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (imgView != null)
            {
                imgView.Dispose();
                imgView = null;
            }
            if (lblText != null)
            {
                lblText.Dispose();
                lblText = null;
            }
        }
        #endregion
    }
}
