/*
 * Shows the empty state when there is no print activity. When the view loads, it displays the view
 * model's image if one is provided, or a bundled generic image otherwise. It then fills the title
 * and body text from localized resources.
 */
using AppKit;
using Foundation;
using Gotham_Common;
using IXVEVO.ExtensionsVm.RemotePrintAC;
using HPResourceInstance.Abstractions;
using System;

namespace ActivityCenter
{
    [Register("NoActivityViewController")]
    public class NoActivityViewController : BaseViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public NoActivityViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public NoActivityViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        #endregion

        /// <summary>
        /// Both must be set before the view loads. ResourceInstance is used without a null check,
        /// while a null VM just selects the fallback image.
        /// </summary>
        public IResourceInstance ResourceInstance;
        public RemotePrintACViewModel VM;

        public NoActivityViewController ()
            : base("NSView", NSBundle.MainBundle)
        {
            Initialize ();
        }
        
        void Initialize ()
        {
        }


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Rewinds the stream before decoding, so an image stream that was already read still
            // produces a picture.
            if (VM?.NoJobsImage != null)
            {
                VM.NoJobsImage.Seek(0, System.IO.SeekOrigin.Begin);
                GenericImageView.Image = NSImage.FromStream(VM.NoJobsImage);
            }
            else
                GenericImageView.Image = NSImage.ImageNamed("GenericLarge.png");

            NoActivityTitle.StringValue = ResourceInstance.GetString("NoPrintActivityAvailable.Text");
            NoActivityText.StringValue = ResourceInstance.GetString("SendFileToPrinter.Text");
        }

        #region Designer Outlets

        [Outlet]
        AppKit.NSImageView GenericImageView { get; set; }

        [Outlet]
        StandardStyles.BodyText NoActivityText { get; set; }

        [Outlet]
        StandardStyles.TitleText NoActivityTitle { get; set; }
        #endregion


        #region Designer Action
        #endregion


        /// <summary>
        /// Disposes and nulls each outlet, skipping those already null.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (GenericImageView != null)
            {
                GenericImageView.Dispose();
                GenericImageView = null;
            }

            if (NoActivityTitle != null)
            {
                NoActivityTitle.Dispose();
                NoActivityTitle = null;
            }

            if (NoActivityText != null)
            {
                NoActivityText.Dispose();
                NoActivityText = null;
            }
        }

    }
}
