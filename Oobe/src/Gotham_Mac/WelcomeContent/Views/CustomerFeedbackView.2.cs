/*
 * Native view registered under the name CustomerFeedbackView; both native constructors call
 * Initialize, whose body is empty.
 */
using System;
using AppKit;
using Foundation;

namespace Gotham_Mac.WelcomeContent.Views
{
	[Register("CustomerFeedbackView")]
    public partial class CustomerFeedbackView : NSView
	{
		public CustomerFeedbackView (IntPtr handle) : base (handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public CustomerFeedbackView(Foundation.NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}
	}
}
