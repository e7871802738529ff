using System;
using Foundation;
using ObjCRuntime;
using AppKit;
using CoreGraphics;


namespace Gotham_Mac
{
    /// <summary>
    /// Registered under this name so the nib can instantiate it as the clip view.
    /// </summary>
    [Register("ClipFlipView")]
    public class ClipFlipView : NSClipView
    {
        #region Constructors
        // Called when created from unmanaged code
        public ClipFlipView(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ClipFlipView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

 
        /// <summary>
        /// A flipped clip view puts its origin at the top-left, so content is laid out from the top
        /// down instead of from the bottom up.
        /// </summary>
        public override bool IsFlipped
        {
            get 
            {
                return true;
            }
        }
   }
}
