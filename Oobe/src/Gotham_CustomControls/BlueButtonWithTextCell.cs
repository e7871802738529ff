/*
 * A button cell subclass registered under its own Objective-C name so it can be referenced by that
 * name; it adds no behavior.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
	[Register("BlueButtonWithTextCell")]
	public class BlueButtonWithTextCell : NSButtonCell
	{
		public BlueButtonWithTextCell()
		{
		}
		public BlueButtonWithTextCell(IntPtr handle) : base(handle)
		{
		}
		[Export("initWithCoder:")]
		public BlueButtonWithTextCell(NSCoder coder) : base(coder)
		{
		}

	}
}
