/*
 * Styles a text field as a rounded, filled badge with a hard-edged offset shadow each time it is
 * about to draw. It then rebuilds the text as white and centered, keeping the field's current
 * point size.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
	[Register("BlueCustomLabel")]
	public class BlueCustomLabel : NSTextField
	{
		public BlueCustomLabel(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public BlueCustomLabel(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		public override void ViewWillDraw()
		{
			WantsLayer = true;
			Layer.CornerRadius = 3;
			Layer.BackgroundColor = NSColor.FromRgb(0, 149, 214).CGColor;
			// An offset of (3,3) with a zero shadow radius draws an unblurred copy shifted 3
			// points; MasksToBounds is set to false below so the shadow is not clipped.
			Layer.ShadowOffset = new CGSize(3, 3);
			Layer.ShadowColor = NSColor.LightGray.CGColor;
			Layer.ShadowOpacity = 0.3f;
			Layer.ShadowRadius = 0;

			Layer.MasksToBounds = false;
			if (!string.IsNullOrEmpty(StringValue))
			{
				NSMutableAttributedString attrTitle = new NSMutableAttributedString(StringValue);
				nint length = attrTitle.Length;
				NSRange range = new NSRange(0, length);
				attrTitle.ApplyFontTraits(NSFontTraitMask.Bold, range);
				// Only the typeface changes; the point size is taken from the field's existing
				// font.
				attrTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", Font.PointSize), range);
				attrTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.White, range);

				var style = new NSMutableParagraphStyle();
				style.Alignment = NSTextAlignment.Center;
				attrTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, range);

				AttributedStringValue = attrTitle;
			}
		}
	}
}
