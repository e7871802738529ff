/*
 * Registers an AppKit view under the Objective-C name HelpCenterView, so nib loading can create it
 * through either native constructor; both constructors call Initialize.
 */
using System;
using AppKit;
using Foundation;

namespace Gotham_Mac.HelpCenter
{
    [Register("HelpCenterView")]
    public class HelpCenterView : NSView
    {
		public HelpCenterView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public HelpCenterView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

        void Initialize()
        {
		}
    }
}
