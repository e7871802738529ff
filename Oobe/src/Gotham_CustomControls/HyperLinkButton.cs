/*
 * A link-styled button. SetDefaultLook rebuilds its title as single-underlined, tail-truncated
 * text in the given color, or in blue RGB(0,150,214) when none is passed.
 */
using System;

using AppKit;
using Gotham_Mac;
using ObjCRuntime;
using Foundation;

namespace Gotham_CustomControls
{
	[Register("HyperLinkButton")]
	public class HyperLinkButton : HyperLinkBase
	{
		public HyperLinkButton() : base()
		{
		}

		public HyperLinkButton(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public HyperLinkButton(NSCoder coder) : base(coder)
		{
		}

		public override void SetDefaultLook(NSColor color = null)
		{
			var p = new NSMutableParagraphStyle();
			p.LineBreakMode = NSLineBreakMode.TruncatingTail;
			var title = new NSMutableAttributedString(Title);

			if (color == null)
			{
				color = NSColor.FromRgb(0, 150, 214);
			}

			var titleRange = new NSRange(0, title.Length);
			// BeginEditing and EndEditing batch the attribute changes before the string is
			// assigned.
			title.BeginEditing();
			title.AddAttribute(NSAttributedString.ForegroundColorAttributeName, color, titleRange);
			// The underline style is passed as an NSNumber, and the underline color is set to the
			// text color.
			NSNumber val = NSNumber.FromInt32((int)NSUnderlineStyle.Single);
			title.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, p, titleRange);
			title.AddAttribute(NSAttributedString.UnderlineStyleAttributeName, val, titleRange);
			title.AddAttribute(NSAttributedString.UnderlineColorAttributeName, color, titleRange);
			// A new font built from the current font's name and size keeps the button's configured
			// font in the attributed title.
			title.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName(Font.FontName, Font.PointSize), titleRange);
			title.EndEditing();
			AttributedTitle = title;
		}
	}
}
