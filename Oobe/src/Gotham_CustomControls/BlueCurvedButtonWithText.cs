/*
 * Restyles the button on each draw pass. It enables a layer, picks a corner radius from the frame
 * height and fills the layer with one fixed color. When there is a title, it rebuilds the title as
 * white, centered 16-point text. Unlike the height-dependent variants, the font size never
 * changes.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using StandardStyles;

namespace Gotham_CustomControls
{
	[Register("BlueCurvedButtonWithText")]
	public class BlueCurvedButtonWithText : NSButton
	{
		public BlueCurvedButtonWithText(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public BlueCurvedButtonWithText(NSCoder coder) : base(coder)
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
			this.WantsLayer = true;

			// The thresholds are a height of 35 or more for radius 12 and above 25 for radius 8
			// (height 30 gives 8); anything lower gets 5.
			if (this.Frame.Height >= 35)
			{
				this.Layer.CornerRadius = 12;
			}
			else if (this.Frame.Height > 25)
			{
				this.Layer.CornerRadius = 8;
			}
			else
			{
				this.Layer.CornerRadius = 5;
			}

			NSColor color = NSColor.White;

			this.Layer.BackgroundColor = NSColor.FromRgb(1, 113, 173).CGColor;
			var style = new NSMutableParagraphStyle();
			style.Alignment = NSTextAlignment.Center;

			// A null or empty title leaves AttributedTitle untouched.
			if (!string.IsNullOrEmpty(this.Title))
			{
				NSMutableAttributedString attrTitle = new NSMutableAttributedString(this.Title);
				nint length = attrTitle.Length;
				NSRange range = new NSRange(0, length);
				attrTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, range);
				attrTitle.ApplyFontTraits(NSFontTraitMask.Unbold, range);
				attrTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 16), range);
				attrTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);

				var paragraphStyle = new NSMutableParagraphStyle();
				paragraphStyle.Alignment = NSTextAlignment.Center;
				attrTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);

				AttributedTitle = attrTitle;
			}
		}
	}
}
