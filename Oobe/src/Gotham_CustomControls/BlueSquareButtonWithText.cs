/*
 * Restyles the button on every draw pass. The frame height picks a glyph size and a text size, the
 * fill depends only on the enabled flag, and the title is split so its first character uses a
 * glyph font and the rest a text font. While the button is enabled, the mouse handlers recolor the
 * layer directly, and the next draw pass resets the fill to the enabled or disabled color. Each
 * pass also swaps in a fresh tracking area so hover events keep arriving.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using StandardStyles;

namespace Gotham_CustomControls
{
	[Register("BlueSquareButtonWithText")]
	public class BlueSquareButtonWithText : NSButton
	{
		#region Properties		

		string _identifier = "view";
		int glyphSize = 20;
		int fontSize = 13;
		NSTrackingArea trackingArea;

		[Export("TrackAreaIdentifier")]
		public string TrackAreaIdentifier
		{
			get { return _identifier; }
			set
			{
				WillChangeValue("TrackAreaIdentifier");
				_identifier = value;
				DidChangeValue("TrackAreaIdentifier");
			}
		}

		#endregion

		#region Constructors

		public BlueSquareButtonWithText()
		{
			Initialize();
		}

		public BlueSquareButtonWithText(CGRect frame) : base(frame)
		{
			Initialize();
		}
		public BlueSquareButtonWithText(IntPtr handle) : base(handle)
		{
			Initialize();
		}
		[Export("initWithCoder:")]
		public BlueSquareButtonWithText(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		#endregion

		public override void ViewWillDraw()
		{
			base.ViewWillDraw();

			this.WantsLayer = true;
			this.Bordered = false;

			// A height of 35 or more picks the large glyph and font sizes, and above 25 picks the
			// medium ones (a 30-point button gets medium). A height of 25 or less picks the small
			// ones.
			if (Frame.Height >= 35)
			{
				glyphSize = ButtonData.LargeGlyph;
				fontSize = ButtonData.LargeFont;
			}
			else if (Frame.Height > 25)
			{
				glyphSize = ButtonData.MediumGlyph;
				fontSize = ButtonData.MediumFont;
			}
			else
			{
				glyphSize = ButtonData.SmallGlyph;
				fontSize = ButtonData.SmallFont;
			}

			NSColor color = NSColor.White;

			Layer.BackgroundColor = Enabled ? NSColor.FromRgb(2, 122, 174).CGColor : NSColor.FromRgb(188, 188, 188).CGColor;

			Layer.MasksToBounds = false;

			if (!string.IsNullOrEmpty(this.Title))
			{
				NSMutableAttributedString attrTitle = new NSMutableAttributedString(this.Title);
				nint length = attrTitle.Length;
				NSRange range = new NSRange(0, length);
				// The first character uses the glyph font, and characters from index 1 on use the
				// text font. A one-character title gives textRange (1, 0), an empty range.
				NSRange glyphRange = new NSRange(0, 1);
				NSRange textRange = new NSRange(1, length - 1);
				attrTitle.ApplyFontTraits(NSFontTraitMask.Unbold, range);
				attrTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", glyphSize), glyphRange);
				attrTitle.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", fontSize), textRange);
				attrTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);

				var style = new NSMutableParagraphStyle();
				style.Alignment = NSTextAlignment.Center;
				// Long titles are cut with an ellipsis at the end instead of wrapping.
				style.LineBreakMode = NSLineBreakMode.TruncatingTail;
				attrTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, range);

				AttributedTitle = attrTitle;
			}

			// The tracking area is replaced on each draw pass.
			NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | 
											NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
			
			// Removing the previous area first means this class keeps at most one tracking area
			// installed.
			if (trackingArea != null)
				this.RemoveTrackingArea(trackingArea);
			trackingArea = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), options, Self, null);
			this.AddTrackingArea(trackingArea);
		}

		#region Mouse Events

		/// <summary>
		/// Hover, press and release colors apply only while enabled; a disabled button keeps the
		/// fill set in ViewWillDraw.
		/// </summary>
		public override void MouseEntered(NSEvent theEvent)
		{
			base.MouseEntered(theEvent);
			if (Enabled)
			{
				Layer.BackgroundColor = NSColor.FromRgb(0, 102, 145).CGColor;
			}
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			if (Enabled)
			{
				Layer.BackgroundColor = NSColor.FromRgb(2, 122, 174).CGColor;
			}
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);
			if (Enabled)
			{
				Layer.BackgroundColor = NSColor.FromRgb(0, 79, 116).CGColor;
			}
		}

		public override void MouseUp(NSEvent theEvent)
		{
			base.MouseUp(theEvent);
			if (Enabled)
			{
				Layer.BackgroundColor = NSColor.FromRgb(2, 122, 174).CGColor;
			}
		}

		#endregion
	}
}
