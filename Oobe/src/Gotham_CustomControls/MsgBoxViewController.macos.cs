using System;
using Foundation;
using AppKit;

namespace Gotham_CustomControls
{
    /// <summary>
    /// Message box content. Title and text raise key-value change notices so views bound to them in
    /// the XIB update.
    /// </summary>
    [Register("MsgBoxViewController")]
    public class MsgBoxViewController : NSViewController
    {
        #region member variables
        /// <summary>
        /// Since the MsgBoxViewController uses built functions of NSPopover, which has an issue having no Presentor, the presentor's reference is necessary.
        /// </summary>
        NSViewController _presentor;

        string _msgBoxTitle;
        string _msgBoxText;

        #endregion

        #region properties

        /// <summary>
        /// Must be set before OK is pressed, because OnOk_Click dismisses through it.
        /// </summary>
        public NSViewController Presentor
        {
            get { return _presentor; }
            set { _presentor = value; }
        }

        [Export("MsgBoxTitle")]
        public string MsgBoxTitle
        {
            get { return _msgBoxTitle; }
            set
            {
                // The change notices bracket the store. The key must match the Export name, or
                // bound observers miss the update.
                WillChangeValue($"MsgBoxTitle");
                _msgBoxTitle = value;
                DidChangeValue($"MsgBoxTitle");
            }
        }

        [Export("MsgBoxText")]
        public string MsgBoxText
        {
            get { return _msgBoxText; }
            set
            {
                WillChangeValue($"MsgBoxText");
                _msgBoxText = value;
                DidChangeValue($"MsgBoxText");
            }
        }
        #endregion

        #region Constructors and Overloads

        // Called when created from unmanaged code
        public MsgBoxViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MsgBoxViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public MsgBoxViewController() : base("MsgBoxView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The layer must exist before its background colour is set.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewWillAppear()
        {
            // Ensure the content is up to date.
            base.ViewWillAppear();
            View.LayoutSubtreeIfNeeded();

            // Layout runs first so the preferred size is taken from the current frame.
            PreferredContentSize = View.Frame.Size;
        }

        #endregion
        //strongly typed view accessor
        public new MsgBoxView View
        {
            get
            {
                // The cast throws if the loaded view is not a MsgBoxView.
                return (MsgBoxView)base.View;
            }
        }
        [Action("OnOk_Click:")]
        private void OnOk_Click(NSObject sender)
        {
            Presentor.DismissViewController(this);
        }

        void ReleaseDesignerOutlets()
        {
        }

    }
}
