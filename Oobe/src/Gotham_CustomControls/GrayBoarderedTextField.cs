/*
 * Gives a search field a flat one-point border that is translucent gray at rest, turns blue while
 * the field is first responder and goes back to gray when editing ends.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
	[Register ("GrayBoarderedTextField")]
	public class GrayBoarderedTextField : NSSearchField
	{
		public GrayBoarderedTextField (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public GrayBoarderedTextField (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public GrayBoarderedTextField ()
		{
			Initialize ();
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		void Initialize()
		{
			Font = NSFont.FromFontName ("HPSimplified-Light", 14);
			TextColor = NSColor.Black;

			// Supress highlight border
			FocusRingType = NSFocusRingType.None;
			// Setting WantsLayer first gives the view a backing layer, so the Layer styling below
			// has an object to act on.
			WantsLayer = true;
			Layer.CornerRadius = 0;
			Layer.BorderWidth = 1;
			Layer.BorderColor = NSColor.FromRgb(128, 128, 128).ColorWithAlphaComponent(0.5f).CGColor;
		}

		public override bool BecomeFirstResponder ()
		{
			Layer.BorderColor = NSColor.FromRgb(0, 122, 174).CGColor;

			return base.BecomeFirstResponder ();
		}

		public override void DidEndEditing (Foundation.NSNotification notification)
		{
			// Same translucent gray as set in Initialize, restoring the resting border.
			Layer.BorderColor = NSColor.FromRgb(128, 128, 128).ColorWithAlphaComponent(0.5f).CGColor;

			base.DidEndEditing (notification);
		}
	}
}
