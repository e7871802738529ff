/*
 * Window subclass that always reports it can become the key window, so even a window without a
 * title bar can take keyboard focus.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
	[Register ("CustomPopupWindow")]
	public class CustomPopupWindow : NSWindow
	{

		public override bool CanBecomeKeyWindow {
			get {
				return true;
			}
		}

		public CustomPopupWindow ()
		{
		}

		public CustomPopupWindow (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public CustomPopupWindow (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{

		}

	}
}
