/*
 * Custom NSView registered with the Objective-C runtime as DeveloperOptionsView; both constructors
 * call an empty Initialize.
 */
using AppKit;
using Foundation;
using System;

namespace Gotham_Mac.About
{
	[Register("DeveloperOptionsView")]
	public class DeveloperOptionsView : NSView
	{
		public DeveloperOptionsView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public DeveloperOptionsView(NSCoder coder): base(coder)
		{
			Initialize();
		}

		private void Initialize()
		{
		}
	}
}
