/*
 * Native view registered under the name NoInternetView; both native constructors call Initialize,
 * whose body is empty.
 */
using System;
using AppKit;
using Foundation;

namespace Gotham_Mac.HelpCenter
{
	[Register("NoInternetView")]
	public partial class NoInternetView : NSView
	{
		public NoInternetView (IntPtr handle) : base (handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public NoInternetView(Foundation.NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}
	}
}
