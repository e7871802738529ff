/*
 * Restyles the button on each draw pass with a fixed fill and, when a title exists, a white,
 * centered 13-point title. It neither enables a layer nor adapts to its height, so it relies on
 * the view already being layer-backed.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
	[Register("BlueLongButtonWithText")]
	public class BlueLongButtonWithText : NSButton
	{
		public BlueLongButtonWithText(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public BlueLongButtonWithText(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();
			
			Bordered = false;
			NSColor color = NSColor.White;

			Layer.BackgroundColor = NSColor.FromRgb(1, 113, 173).CGColor;

			var style = new NSMutableParagraphStyle();
			style.Alignment = NSTextAlignment.Center;

			// A null or empty title leaves any previous AttributedTitle in place.
			if (!string.IsNullOrEmpty(this.Title))
			{
				NSMutableAttributedString attrTitle = new NSMutableAttributedString(this.Title);

				nint length = attrTitle.Length;
				NSRange range = new NSRange(0, length);
				attrTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, range);
				attrTitle.ApplyFontTraits(NSFontTraitMask.Unbold, range);
				// The size stays 13 whatever the frame height, unlike the buttons that pick a size
				// from ButtonData.
				attrTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 13), range);
				attrTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);

				var paragraphStyle = new NSMutableParagraphStyle();
				paragraphStyle.Alignment = NSTextAlignment.Center;
				attrTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);

				AttributedTitle = attrTitle;
			}
		}
	}
}
