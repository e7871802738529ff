/*
 * Declares the custom view class behind the About screen; both native constructors call an empty
 * Initialize method.
 */
using System;
using AppKit;
using Foundation;

namespace Gotham_Mac.About
{
    [Register("AboutView")]
    public partial class AboutView : NSView
    {

		public AboutView(IntPtr handle) : base(handle) => Initialize();

		[Export("initWithCoder:")]
		public AboutView(NSCoder coder) : base(coder) => Initialize();

		private void Initialize() {
        }

	}
}
