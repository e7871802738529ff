/*
 * Link-styled text. SetDefaultLook recolors the whole title in the given color, or in
 * RGB(0,150,214) when passed null, and reapplies the current font, with no underline or
 * truncation.
 */
using System;

using AppKit;
using Gotham_Mac;
using ObjCRuntime;
using Foundation;

namespace Gotham_CustomControls
{
	[Register("HyperLinkText")]
	public class HyperLinkText : HyperLinkBase
	{
        public HyperLinkText() : base()
        {
        }

		public HyperLinkText(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public HyperLinkText(NSCoder coder) : base(coder)
		{
		}

		public override void SetDefaultLook(NSColor color = null)
		{
			var title = new NSMutableAttributedString(Title);

			if (color == null)
			{
				color = NSColor.FromRgb(0, 150, 214);
			}

			var titleRange = new NSRange(0, title.Length);
			title.BeginEditing();
			title.AddAttribute(NSAttributedString.ForegroundColorAttributeName, color, titleRange);
			// Rebuilding the font from Font's name and size keeps the configured face and size in
			// the attributed title.
			title.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName(Font.FontName, Font.PointSize), titleRange);

			title.EndEditing();
			AttributedTitle = title;
		}
	}
}
