/*
 * Restyles a pop-up button cell's title each time it is drawn: the cell's own Title string is
 * rebuilt as an attributed string with non-bold font traits and a dark gray color, then the base
 * cell draws it.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace Gotham_CustomControls
{
	[Register ("CustomPopupButtonCell")]
	public class CustomPopupButtonCell : NSPopUpButtonCell
	{
		private NSMutableAttributedString attribString;
		public CustomPopupButtonCell (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public CustomPopupButtonCell (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize()
		{

		}

		public override CGRect DrawTitle (Foundation.NSAttributedString title, CGRect frame, NSView controlView)
		{
			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle ();
			paragraphStyle.Alignment = NSTextAlignment.Center;

			// An empty or null Title skips the restyling and draws the incoming attributed title
			// unchanged.
			if (!String.IsNullOrEmpty (Title)) 
			{
				attribString = new NSMutableAttributedString (Title);
				var strLength = attribString.Length;
				var range = new NSRange (0, strLength);

				attribString.AddAttribute (NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);
				attribString.ApplyFontTraits (NSFontTraitMask.Unbold, range);
				attribString.AddAttribute (NSStringAttributeKey.ForegroundColor, NSColor.FromRgb (78, 78, 78), range);

				NSMutableParagraphStyle paragraphStyle2 = new NSMutableParagraphStyle ();
				paragraphStyle2.Alignment = NSTextAlignment.Left;

				// This left-aligned style covers the same full range as the centered one, so it is
				// the alignment in effect when the text draws.
				attribString.AddAttribute (NSStringAttributeKey.ParagraphStyle, paragraphStyle2, range);
				AttributedTitle = attribString;

				return base.DrawTitle (attribString, frame, controlView);
			}
			return base.DrawTitle (title, frame, controlView);
		}
	}
}
