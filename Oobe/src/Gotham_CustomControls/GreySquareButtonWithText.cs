/*
 * Implements a white, borderless button whose first title character is drawn in a glyph font and
 * the rest as text, and whose layer background follows the mouse. ViewWillDraw resets the
 * background to white and builds the title in a color that depends on Enabled. It also replaces
 * the tracking area so that MouseEntered and MouseExited are delivered. The mouse overrides then
 * switch between a blue hover color, a darker blue while pressed and white, each only while
 * Enabled.
 */
using System;

using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace Gotham_CustomControls
{
	[Register("GreySquareButtonWithTextCell")]
	public class GreySquareButtonWithTextCell : NSButtonCell
	{
		public GreySquareButtonWithTextCell() : base()
		{
		}

		public GreySquareButtonWithTextCell(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public GreySquareButtonWithTextCell(NSCoder coder) : base(coder)
		{
		}

		/// <summary>
		/// Only forwards to the base, so highlighting keeps the stock behavior.
		/// </summary>
		public override void Highlight(bool highlight, CGRect withFrame, NSView inView)
		{
			base.Highlight(highlight, withFrame, inView);
		}
	}

	[Register("GreySquareButtonWithText")]
	public class GreySquareButtonWithText : NSButton
	{
		public GreySquareButtonWithText() : base()
		{
			Initialize();
		}

		public GreySquareButtonWithText(CGRect frame) : base(frame)
		{
			Initialize();
		}

		public GreySquareButtonWithText(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public GreySquareButtonWithText(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		/// <summary>
		/// Holds the tracking area added by the last ViewWillDraw so the next draw can remove it
		/// before adding its own.
		/// </summary>
		NSTrackingArea tracking;

		void Initialize()
		{
		}

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();
			WantsLayer = true;

			Bordered = false;
			Layer.BackgroundColor = NSColor.White.CGColor;

			// Enabled buttons get dark gray RGB(78,78,78) text, disabled ones a lighter
			// RGB(188,188,188).
			var titleColor = Enabled ? NSColor.FromRgb(78, 78, 78) : NSColor.FromRgb(188, 188, 188);

			if (!String.IsNullOrEmpty(Title))
			{
				NSMutableAttributedString attributedstring = new NSMutableAttributedString(Title);
				nint attrTextLength = attributedstring.Length;
				NSRange range = new NSRange(0, attrTextLength);
				// The first character takes the 20-point glyph font and the rest the 13-point text
				// font; for "#Help", "#" is the glyph and "Help" the text. A one-character title
				// leaves an empty text range.
				var glyphRange = new NSRange(0, 1);
				var textRange = new NSRange(1, attrTextLength - 1);
				attributedstring.ApplyFontTraits(NSFontTraitMask.Unbold, range);
				attributedstring.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName("HPGlyph-Regular", 20), glyphRange);
				attributedstring.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName("HPSimplified-Regular", 13), textRange);
				attributedstring.AddAttribute(NSAttributedString.ForegroundColorAttributeName, titleColor, range);

				NSMutableParagraphStyle paragraph = new NSMutableParagraphStyle();
				paragraph.Alignment = NSTextAlignment.Center;
				paragraph.LineBreakMode = NSLineBreakMode.TruncatingTail;
				attributedstring.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, paragraph, range);
				AttributedTitle = attributedstring;
			}

			// InVisibleRect makes AppKit track the visible rect whatever rect is passed, and
			// ActiveInKeyWindow limits events to when the window is key.
			var opt = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved
								 | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
			// The previous tracking area is replaced by a new one on every draw.
			if (tracking != null)
				RemoveTrackingArea(tracking);
			tracking = new NSTrackingArea(new CGRect(Layer.Frame.Location.X, Layer.Frame.Location.Y, Layer.Frame.Width, Layer.Frame.Height), opt, this.Self, null);
			AddTrackingArea(tracking);
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);

			if (Enabled)
			{
				Layer.BackgroundColor = NSColor.FromRgb(0, 179, 227).CGColor;
			}
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);

			if (Enabled)
			{
				Layer.BackgroundColor = NSColor.White.CGColor;
			}
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);

			if (Enabled)
			{
				// The pressed color. MouseUp sets the hover blue rather than white.
				Layer.BackgroundColor = NSColor.FromRgb(17, 89, 160).CGColor;
			}
		}

		public override void MouseUp(NSEvent theEvent)
		{
			base.MouseUp(theEvent);

			if (Enabled)
			{
				Layer.BackgroundColor = NSColor.FromRgb(0, 179, 227).CGColor;
			}
		}
	}
}
