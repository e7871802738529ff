/*
 * Adds a pressed look to a button cell: while the cell is enabled, each highlight call paints the
 * pressed fill onto the hosting view's layer, whichever value highlight has.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
	[Register("BlueSquareButtonWithTextCell")]
	public class BlueSquareButtonWithTextCell : NSButtonCell
	{
		public BlueSquareButtonWithTextCell()
		{
		}
		public BlueSquareButtonWithTextCell(IntPtr handle) : base(handle)
		{
		}
		[Export("initWithCoder:")]
		public BlueSquareButtonWithTextCell(NSCoder coder) : base(coder)
		{
		}
		public override void Highlight(bool highlight, CGRect withFrame, NSView inView)
		{
			base.Highlight(highlight, withFrame, inView);

			if (Enabled)
			{
				// inView must be layer-backed, since its Layer is used without a null check.
				inView.Layer.BackgroundColor = NSColor.FromRgb(0, 79, 116).CGColor;
			}
		}
	}
}
