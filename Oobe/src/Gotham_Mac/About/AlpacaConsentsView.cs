/*
 * NSView subclass registered with the Objective-C runtime as AlpacaConsentsView, so a XIB can name
 * it. Both native constructors run Initialize.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_Mac.About
{
	[Register ("AlpacaConsentsView")]
    public class AlpacaConsentsView : NSView
    {
        #region Constructors
        public AlpacaConsentsView (IntPtr handle) : base (handle)
        {
            Initialize();
        }
        
        [Export("initWithCoder:")]
        public AlpacaConsentsView (NSCoder coder) : base (coder)
        {
            Initialize();
        }
        
        /// <summary>
        /// Shared by both constructors and empty, so building the view does nothing beyond NSView's
        /// own setup.
        /// </summary>
        void Initialize ()
        {
        }
        #endregion
    }
}
