/*
 * Draws a borderless, rounded, white-backed NSButton whose background colour follows the last
 * mouse event, and whose title is restyled in black HPSimplified-Regular on every draw. The mouse
 * overrides record each event in mouseState, and the enter and exit handlers also recolour the
 * layer at once. ViewWillDraw later rebuilds the colour from mouseState, restyles the title and
 * replaces the tracking area that delivers the enter and exit events.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Gotham_CustomControls;
using ObjCRuntime;

namespace Gotham_Mac.CustomControls
{
	/// <summary>
	/// Exposes the class to the Objective-C runtime under this name, so a nib or storyboard can
	/// name it as a custom class.
	/// </summary>
	[Register("ButtonWithImageHover")]
    public class ButtonWithImageHover : NSButton
    {
        /// <summary>
        /// Last pointer event seen, which ViewWillDraw maps to a background colour; it starts as
        /// MouseNormal, which draws white.
        /// </summary>
        MouseState mouseState = MouseState.MouseNormal;
        /// <summary>
        /// Kept between draws so that each ViewWillDraw can remove the area it added last time
        /// before adding a new one.
        /// </summary>
        NSTrackingArea trackingArea;

        #region Constructors
        public ButtonWithImageHover() { }

        public ButtonWithImageHover(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Used when the button is loaded from a nib or storyboard; the IntPtr constructor wraps an
        /// existing native object.
        /// </summary>
        [Export("initWithCoder:")]
        public ButtonWithImageHover(NSCoder coder) : base(coder) { }
        #endregion

        #region Overridden Methods

        public override void ViewWillDraw()
        {
            this.WantsLayer = true;
            this.Layer.CornerRadius = 3;
            Bordered = false;
            Layer.BackgroundColor = NSColor.White.CGColor;
            Layer.MasksToBounds = false;
            // A disabled button skips the switch and keeps the white set just above, whatever
            // mouseState holds.
            if (Enabled)
            {
                switch (mouseState)
                {
                    case MouseState.MouseNormal:
                        Layer.BackgroundColor = NSColor.White.CGColor;
                        break;
                    case MouseState.MouseDown:
                        Layer.BackgroundColor = NSColor.LightGray.CGColor;
                        break;
                    case MouseState.MouseEntered:
                        Layer.BackgroundColor = NSColor.DarkGray.CGColor;
                        break;
                    case MouseState.MouseExited:
                        Layer.BackgroundColor = NSColor.White.CGColor;
                        break;
                    case MouseState.MouseUp:
                        Layer.BackgroundColor = NSColor.White.CGColor;
                        break;
                }
            }

            //Setting text color as Black
            NSMutableAttributedString stitle = new NSMutableAttributedString(Title);
            var length = stitle.Length;
            var range = new NSRange(0, length);
            // The title is measured again from Title on each draw, so an empty title gives
            // zero-length ranges and the attributes apply to nothing.
            stitle.ApplyFontTraits(NSFontTraitMask.Unbold, range);
            //range of the text
            var textRange = new NSRange(0, length);
            // The size follows the button's current Font, so a change to Font.PointSize changes
            // the title size on the next draw.
            stitle.AddAttribute
                (
                NSStringAttributeKey.Font,
                NSFont.FromFontName("HPSimplified-Regular", Font.PointSize),
                textRange
                );
            // setting color for range
            stitle.AddAttribute
                (
                    NSStringAttributeKey.ForegroundColor,
                    NSColor.Black,
                    textRange
                );

            
            AttributedTitle = stitle;

            Layer.Frame = new CGRect(Layer.Frame.Location, new CGSize(Layer.Frame.Width, Layer.Frame.Height));
            // Runs on every draw and replaces the previous tracking area. InVisibleRect makes
            // the system track the visible area whatever rect is passed.
            var trackingOptions = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved
                    | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
            if (trackingArea != null)
                RemoveTrackingArea(trackingArea);
            trackingArea = new NSTrackingArea(new CGRect(Layer.Frame.Location.X, Layer.Frame.Location.Y,
                                Layer.Frame.Width, Layer.Frame.Height), trackingOptions, Self, null);
            AddTrackingArea(trackingArea);
        }

		public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            // Only when enabled, this records the hover and paints the layer immediately; the next
            // ViewWillDraw repaints the layer from mouseState.
            if (Enabled)
            {
                mouseState = MouseState.MouseEntered;
                Layer.BackgroundColor = NSColor.LightGray.CGColor;
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            if (Enabled)
            {
                mouseState = MouseState.MouseExited;
                Layer.BackgroundColor = NSColor.White.CGColor;
            }
        }


        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            if (Enabled)
            {
                mouseState = MouseState.MouseDown;
            }
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);
            // Unlike the other handlers, this one ignores Enabled, so a disabled button still ends
            // up with MouseUp in mouseState.
            mouseState = MouseState.MouseUp;
        }
        #endregion
    }
}
