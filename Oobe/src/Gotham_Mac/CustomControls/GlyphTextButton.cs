/*
 * Draws a borderless, white, rounded NSButton whose title is a glyph-font icon character followed
 * by HPSimplified-Regular text. The icon's position depends on the layout direction. Each
 * ViewWillDraw recomputes the two character ranges, rebuilds the attributed title and replaces the
 * hover tracking area. The enter and exit handlers both keep the background white.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace Gotham_Mac.CustomControls
{
	[Register("GlyphTextButton")]
    public class GlyphTextButton : NSButton
    {
        #region Constructors
        public GlyphTextButton() { }

        public GlyphTextButton(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public GlyphTextButton(NSCoder coder) : base(coder) { }

        #endregion

        /// <summary>
        /// Icon and text ranges; they are recomputed on every draw, so the stored values only
        /// reflect the most recent Title.
        /// </summary>
        NSRange range, range2;
        NSTrackingArea hoverTrackingArea;

        public override void ViewWillDraw()
        {
            this.WantsLayer = true;
            this.Layer.CornerRadius = 3;
            Bordered = false;
            Layer.BackgroundColor = NSColor.White.CGColor;
            Layer.MasksToBounds = false;

            //Setting text color as Black
            NSMutableAttributedString stitle = new NSMutableAttributedString(Title);
            var length = stitle.Length;

            // Left to right, the icon is the first character and the text is the rest. Right to
            // left, for a 10-character title, the icon is index 8 and the text is indices 0 to 6.
            // Title needs at least one character, or three when right to left, for these ranges to
            // lie inside the string.
            if (!UILayoutUtils.UILayoutIsRTL())
            {
                range = new NSRange(0, 1);
            }
            else
            {
                range = new NSRange(length - 2, 1);
            }

            if (!UILayoutUtils.UILayoutIsRTL())
            {
                range2 = new NSRange(1, length - 1);
            }
            else
            {
                range2 = new NSRange(0, length - 3);
            }
            var trackingOptions = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved
                    | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;

            // Only the icon range gets the unbold trait and the 20-point glyph font; the black
            // foreground below covers only the text range, so the icon keeps its default colour.
            stitle.ApplyFontTraits(NSFontTraitMask.Unbold, range);
            // range of the icon
            stitle.AddAttribute
                (
                NSStringAttributeKey.Font,
                NSFont.FromFontName("HPGlyph-Regular", (nfloat)20),
                range
                );
            //range of the text
            stitle.AddAttribute
                (
                NSStringAttributeKey.Font,
                NSFont.FromFontName("HPSimplified-Regular", (nfloat)15),
                range2
                );
            // Raises the 15-point text 5 points above the baseline it shares with the 20-point
            // icon.
            stitle.AddAttribute
                (
                NSStringAttributeKey.BaselineOffset,
                new NSNumber(5),
                range2
                );

            // setting color for range
            stitle.AddAttribute
                (
                    NSStringAttributeKey.ForegroundColor,
                    NSColor.Black,
                    range2
                );

            
            AttributedTitle = stitle;

            Layer.Frame = new CGRect(Layer.Frame.Location, new CGSize(Layer.Frame.Width, Layer.Frame.Height));
            // The previous draw's area is removed first, so areas do not pile up one per draw.
            if (hoverTrackingArea != null)
            {
                RemoveTrackingArea(hoverTrackingArea);
            }
            var trackingArea = new NSTrackingArea(new CGRect(Layer.Frame.Location.X, Layer.Frame.Location.Y,
                                Layer.Frame.Width, Layer.Frame.Height), trackingOptions, Self, null);
            hoverTrackingArea = trackingArea;
            AddTrackingArea(trackingArea);
        }

        /// <summary>
        /// Both hover handlers set the same white that the draw uses, so hovering leaves the
        /// background unchanged.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            if (Enabled)
            {
                Layer.BackgroundColor = NSColor.White.CGColor;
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
        
    }
}
