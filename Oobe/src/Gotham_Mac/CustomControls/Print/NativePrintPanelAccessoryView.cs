/*
 * Registers an empty NSView subclass under the name NativePrintPanelAccessoryView so it can be
 * created from a nib or by its native handle.
 */
using System;
using AppKit;
using Foundation;

namespace Gotham_Mac.CustomControls.Print
{
	[Register("NativePrintPanelAccessoryView")]
	public class NativePrintPanelAccessoryView : NSView
	{
		public NativePrintPanelAccessoryView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public NativePrintPanelAccessoryView(NSCoder coder) : base (coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}
	}
}
