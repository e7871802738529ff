/*
 * Provides three layer-backed buttons that restyle themselves in ViewWillDraw and a cell that
 * paints its host view's layer when highlighted. GreyButtonWithText and GreyDisabledButtonWithText
 * share a gray background, borderless look and bold centered title. They differ in title color,
 * white against dark gray, and in the drop shadow only the first has. BorderedButtonWithGrayText
 * is transparent with a 1-point gray border and gray unbold title, and widens its layer to fit the
 * title. All three pick the corner radius from the frame height with the same thresholds.
 */
using System;

using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace Gotham_CustomControls
{
	[Register("GreyButtonWithTextCell")]
	public class GreyButtonWithTextCell : NSButtonCell
	{
		public GreyButtonWithTextCell() : base()
		{
		}

		public GreyButtonWithTextCell(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public GreyButtonWithTextCell(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Calls no base method and sets the host view's layer to a darker gray RGB(123,123,123)
		/// whatever the highlight argument is.
		/// </summary>
		public override void Highlight(bool highlight, CGRect withFrame, NSView inView)
		{
			inView.WantsLayer = true;
			inView.Layer.BackgroundColor = NSColor.FromRgb(123, 123, 123).CGColor;
		}
	}

	[Register("GreyButtonWithText")]
	public class GreyButtonWithText : NSButton
	{
		public GreyButtonWithText() : base()
		{
			Initialize();
		}

		public GreyButtonWithText(CGRect frame) : base(frame)
		{
			Initialize();
		}

		public GreyButtonWithText(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		
		[Export("initWithCoder:")]
		public GreyButtonWithText(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();
			// Layer-backing is switched on before Layer is used below, since an AppKit view has no
			// layer until WantsLayer is set.
			WantsLayer = true;

			// The radius steps with height: 35 or more gives 12, above 25 but under 35 gives 8,
			// and 25 or less gives 5. A 30-point-high button gets 8.
			if (Frame.Height >= 35)
			{
				Layer.CornerRadius = 12;

			}
			else if (Frame.Height > 25)
			{
				Layer.CornerRadius = 8;
			}
			else
			{
				Layer.CornerRadius = 5;
			}

			Bordered = false;
			Layer.BackgroundColor = NSColor.FromRgb(138, 138, 138).CGColor;

			// A hard shadow, radius 0 and offset 3 by 3 points. MasksToBounds is turned off
			// because clipping to bounds would hide a shadow drawn outside the layer.
			Layer.ShadowOffset = new CGSize(3, 3);
			Layer.ShadowColor = NSColor.LightGray.CGColor;
			Layer.ShadowOpacity = 0.3f;
			Layer.ShadowRadius = 0;
			Layer.MasksToBounds = false;

			if (!String.IsNullOrEmpty(Title))
			{
				NSMutableAttributedString attributedstring = new NSMutableAttributedString(Title);
				nint attrTextLength = attributedstring.Length;
				NSRange range = new NSRange(0, attrTextLength);
				attributedstring.ApplyFontTraits(NSFontTraitMask.Bold, range);
				// Only the face changes; the point size comes from the current Font, so the size
				// configured for the button carries over.
				attributedstring.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName("HPSimplified-Regular", Font.PointSize), range);
				attributedstring.AddAttribute(NSAttributedString.ForegroundColorAttributeName, NSColor.White, range);

				NSMutableParagraphStyle paragraph = new NSMutableParagraphStyle();
				paragraph.Alignment = NSTextAlignment.Center;
				attributedstring.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, paragraph, range);
				AttributedTitle = attributedstring;
			}
		}
	}

	[Register("GreyDisabledButtonWithText")]
	public class GreyDisabledButtonWithText : NSButton
	{
		public GreyDisabledButtonWithText() : base()
		{
			Initialize();
		}

		public GreyDisabledButtonWithText(CGRect frame) : base(frame)
		{
			Initialize();
		}

		public GreyDisabledButtonWithText(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public GreyDisabledButtonWithText(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();
			WantsLayer = true;
			if (Frame.Height >= 35)
			{
				Layer.CornerRadius = 12;

			}
			else if (Frame.Height > 25)
			{
				Layer.CornerRadius = 8;
			}
			else
			{
				Layer.CornerRadius = 5;
			}
            
			Bordered = false;
			Layer.BackgroundColor = NSColor.FromRgb(138, 138, 138).CGColor;
			// Same shape and background as GreyButtonWithText but no shadow properties are set.
			Layer.MasksToBounds = false;

			if (!String.IsNullOrEmpty(Title))
			{
				NSMutableAttributedString attributedstring = new NSMutableAttributedString(Title);
				nint attrTextLength = attributedstring.Length;
				NSRange range = new NSRange(0, attrTextLength);
				attributedstring.ApplyFontTraits(NSFontTraitMask.Bold, range);
				attributedstring.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName("HPSimplified-Regular", Font.PointSize), range);
				attributedstring.AddAttribute(NSAttributedString.ForegroundColorAttributeName, NSColor.DarkGray, range);

				NSMutableParagraphStyle paragraph = new NSMutableParagraphStyle();
				paragraph.Alignment = NSTextAlignment.Center;
				attributedstring.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, paragraph, range);
				AttributedTitle = attributedstring;
			}
		}
	}

	[Register("BorderedButtonWithGrayText")]
	public class BorderedButtonWithGrayText : NSButton
	{
		public BorderedButtonWithGrayText() : base()
		{
			Initialize();
		}

		public BorderedButtonWithGrayText(CGRect frame) : base(frame)
		{
			Initialize();
		}

		public BorderedButtonWithGrayText(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public BorderedButtonWithGrayText(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();
			WantsLayer = true;
			Layer.ShadowOffset = new CGSize(3, 3);
			Layer.ShadowColor = NSColor.LightGray.CGColor;
			Layer.ShadowOpacity = 0.3f;
			Layer.ShadowRadius = 0;
			Layer.MasksToBounds = false;
			// A clear background, so only the 1-point gray border and the shadow show.
			Layer.BackgroundColor = NSColor.Clear.CGColor;
			Layer.BorderColor = NSColor.Gray.CGColor;
			Layer.BorderWidth = 1.0f;

			if (Frame.Height >= 35)
			{
				Layer.CornerRadius = 12;

			}
			else if (Frame.Height > 25)
			{
				Layer.CornerRadius = 8;
			}
			else
			{
				Layer.CornerRadius = 5;
			}

			if (!String.IsNullOrEmpty(Title))
			{
				NSMutableAttributedString attributedstring = new NSMutableAttributedString(Title);
				nint attrTextLength = attributedstring.Length;
				NSRange range = new NSRange(0, attrTextLength);
				attributedstring.ApplyFontTraits(NSFontTraitMask.Unbold, range);
				attributedstring.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName("HPSimplified-Regular", Font.PointSize), range);
				attributedstring.AddAttribute(NSAttributedString.ForegroundColorAttributeName, NSColor.Gray, range);

				NSMutableParagraphStyle paragraph = new NSMutableParagraphStyle();
				paragraph.Alignment = NSTextAlignment.Center;
				attributedstring.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, paragraph, range);
				AttributedTitle = attributedstring;
				// The width is the title's rendered width plus 14 points, with a floor of 100. A
				// title measuring 60 points gives 74, raised to 100; one measuring 120 gives 134.
				var size = attributedstring.Size;
				var newWidth = size.Width + 14;

				AttributedTitle = attributedstring;
				if (newWidth < 100)
					newWidth = 100;
                
				Alignment = NSTextAlignment.Center;
				// Only the layer's frame is resized, keeping its origin and height; the view's own
				// Frame is left as it was.
				Layer.Frame = new CGRect(Layer.Frame.Location, new CGSize(newWidth, Layer.Frame.Height));
			}
		}
	}
}
