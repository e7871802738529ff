/*
 * Segmented cell registered under its own name so it can be chosen in Interface Builder. All three
 * constructors call a shared Initialize hook, which is currently empty.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using CoreFoundation;
using Foundation;

namespace Gotham_CustomControls
{
    [Register("NonGradientSegmentedCell")]
    public class NonGradientSegmentedCell : NSSegmentedCell
    {
       
       #region constructors
       public NonGradientSegmentedCell(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public NonGradientSegmentedCell(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        public NonGradientSegmentedCell()
        {
            Initialize();
        }
        #endregion
        

        #region methods

        /// <summary>
        /// Every constructor path calls this, so per-instance setup belongs here.
        /// </summary>
        private void Initialize()
        {
        }

        #endregion
        
    }
}
