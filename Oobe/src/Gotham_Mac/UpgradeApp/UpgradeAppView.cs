/*
 * Backs a storyboard-registered AppKit view; both native construction paths run the same empty
 * Initialize hook for shared setup.
 */
using System;

using AppKit;
using Foundation;

namespace Gotham_Mac.UpgradeApp
{
	[Register ("UpgradeAppView")]
	public class UpgradeAppView : NSView
	{
		public UpgradeAppView (IntPtr handle) : base (handle)
		{
			Initialize();
		}

        [Export("initWithCoder:")]
        public UpgradeAppView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
	}
}
