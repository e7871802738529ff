/*
 * Holds three tiers of font and glyph sizes for buttons, and registers a cell subclass of
 * BlueButtonWithTextCell whose constructors only pass through to the base.
 */
using System;
using AppKit;
using Foundation;

namespace Gotham_CustomControls
{
	internal static class ButtonData
	{
		public static int SmallFont = 13;
		public static int MediumFont = 14;
		public static int LargeFont = 15;

		public static int SmallGlyph = 20;
		public static int MediumGlyph = 21;
		public static int LargeGlyph = 22;
	}

	[Register ("PrimaryButtonCell")]
	public class PrimaryButtonCell : BlueButtonWithTextCell
	{
		public PrimaryButtonCell ()
		{
		}

		public PrimaryButtonCell (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public PrimaryButtonCell (NSCoder coder) : base (coder)
		{
		}
	}
}
