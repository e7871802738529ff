using System;
using Foundation;
using AppKit;

namespace Gotham_CustomControls
{
    /// <summary>
    /// Plain view registered as MsgBoxView so a XIB can create it as the view of
    /// MsgBoxViewController.
    /// </summary>
    [Register("MsgBoxView")]
    public class MsgBoxView : NSView
    {
        #region Constructors

        // Called when created from unmanaged code
        public MsgBoxView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MsgBoxView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion
    }
}
