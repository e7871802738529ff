/*
 * Link-styled text whose first character is drawn as a glyph in a larger glyph font and the rest
 * in the control's own font, both in one color, after which the control resizes to fit.
 */
using System;

using Foundation;
using ObjCRuntime;
using AppKit;
using CoreGraphics;
using Gotham_Mac;

namespace Gotham_CustomControls
{
	[Register("HyperLinkTextWithGlyph")]
	public class HyperLinkTextWithGlyph : HyperLinkBase
	{
		public HyperLinkTextWithGlyph() : base()
		{
		}

		public HyperLinkTextWithGlyph(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public HyperLinkTextWithGlyph(NSCoder coder) : base(coder)
		{
		}

		public override void SetDefaultLook(NSColor color = null)
		{
			var title = new NSMutableAttributedString(Title);

			if (color == null)
			{
				// With no color given, IsVeneerBlueNeeded picks the darker blue RGB(2,122,174)
				// over the default RGB(0,150,214).
				if (IsVeneerBlueNeeded)
				{
					color = NSColor.FromRgb(2, 122, 174);
				}
				else
				{
					color = NSColor.FromRgb(0, 150, 214);
				}
			}

			var range1 = new NSRange(0, 1);
			// Needs a title of at least one character: the glyph takes index 0 and the text takes
			// the rest.
			var range2 = new NSRange(1, title.Length - 1);
			// Calculate glyph font size and the baseline
			System.nfloat size = (System.nfloat)(1.5 * (double)Font.PointSize);
			// For a 12-point font the glyph is 18 points and baseline is (18 - 12) / 2 + 2 = 5, so
			// the glyph is lowered by 5 points to sit with the text.
			double baseline = (size - Font.PointSize) / 2.0 + 2;
			title.BeginEditing();
			title.AddAttribute(NSAttributedString.ForegroundColorAttributeName, color, range1);
			title.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName("HPGlyph-Regular", size), range1);
			title.AddAttribute(NSAttributedString.BaselineOffsetAttributeName, new NSNumber(-baseline), range1);
			title.AddAttribute(NSAttributedString.ForegroundColorAttributeName, color, range2);
			title.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName(Font.FontName, Font.PointSize), range2);
			title.EndEditing();
			AttributedTitle = title;
			// Resizes the control to the new title, including the larger glyph.
			SizeToFit();
		}
	}
}
