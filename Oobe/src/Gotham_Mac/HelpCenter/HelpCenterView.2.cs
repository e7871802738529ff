/*
 * Native view registered under the name HelpCenterView; both native constructors call Initialize,
 * whose body is empty.
 */
using System;
using AppKit;
using Foundation;

namespace Gotham_Mac.HelpCenter
{
	[Register("HelpCenterView")]
	public partial class HelpCenterView : NSView
	{
		public HelpCenterView (IntPtr handle) : base (handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public HelpCenterView(Foundation.NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}
	}
}
