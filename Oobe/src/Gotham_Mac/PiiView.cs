using System;
using Foundation;
using AppKit;
using CoreGraphics;


namespace Gotham_Mac
{
    /// <summary>
    /// Registered under this name so the nib can create it; PiiViewController.View casts its root
    /// view to this type.
    /// </summary>
    [Register ("PiiView")]
    public class PiiView : AppKit.NSView
    {
        #region Constructors
        // Called when created from unmanaged code
        public PiiView (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public PiiView (NSCoder coder) : base (coder)
        {
            Initialize ();
        }
   
        // Shared initialization code
        void Initialize ()
        {
        }
        #endregion
   }
}
