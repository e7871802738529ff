/*
 * Restyles a button as borderless with a clear layer background. When a title exists, it draws the
 * title centered in one fixed color at the button's current point size. Because the attributed
 * title is rebuilt on every draw pass, setting Title is enough to change the text.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using StandardStyles;

namespace Gotham_CustomControls
{
	[Register("ButtonWithBlueText")]
	public class ButtonWithBlueText : NSButton
	{
		public ButtonWithBlueText(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ButtonWithBlueText(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();
			this.Bordered = false;
			NSColor color = NSColor.FromRgb(0, 150, 214);

			this.Layer.BackgroundColor = NSColor.Clear.CGColor;

			var style = new NSMutableParagraphStyle();
			style.Alignment = NSTextAlignment.Center;

			if (!string.IsNullOrEmpty(this.Title))
			{
				NSMutableAttributedString attrTitle = new NSMutableAttributedString(this.Title);
				nint length = attrTitle.Length;
				NSRange range = new NSRange(0, length);
				attrTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, range);
				attrTitle.ApplyFontTraits(NSFontTraitMask.Unbold, range);
				// Only the typeface and color change; the size comes from this.Font, so the button
				// keeps whatever point size its font already has.
				attrTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", this.Font.PointSize), range);
				attrTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);

				var paragraphStyle = new NSMutableParagraphStyle();
				paragraphStyle.Alignment = NSTextAlignment.Center;
				attrTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);

				AttributedTitle = attrTitle;
			}
		}
	}
}
