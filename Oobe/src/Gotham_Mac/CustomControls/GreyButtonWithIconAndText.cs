/*
 * Defines a cell class that passes highlighting straight to NSButtonCell, and a borderless
 * NSButton whose background and title colours follow a per-instance mouse state. The mouse
 * overrides record each new state and request a redraw only when the state actually changes.
 * ViewWillDraw then picks the colours from that state, rebuilds the title through SetTitle and
 * replaces the hover tracking area. A static flag shared by all instances can stop hover from
 * being recorded, and SetDefaultColor repaints the idle look without touching mouseState.
 */
using Gotham_CustomControls;
using CoreAnimation;
using CoreGraphics;
using System;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace Gotham_Mac.CustomControls
{
    [Register("GreyButtonWithIconAndTextCell")]

    public class GreyButtonWithIconAndTextCell : NSButtonCell
    {
        public GreyButtonWithIconAndTextCell()
        {
        }

        public GreyButtonWithIconAndTextCell(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public GreyButtonWithIconAndTextCell(NSCoder coder)
             : base(coder)
        {

        }

        /// <summary>
        /// Forwards unchanged, so overriding it adds nothing to NSButtonCell's own highlighting.
        /// </summary>
        public override void Highlight(bool highlight, CGRect withFrame, NSView inView)
        {
            base.Highlight(highlight, withFrame, inView);
        }
    }

    [Register("GreyButtonWithIconAndText")]
    public class GreyButtonWithIconAndText : NSButton
     {
        /// <summary>
        /// Per instance, so hovering one button changes how only that one draws.
        /// </summary>
        public MouseState mouseState = MouseState.MouseNormal;
        /// <summary>
        /// Static, so one value governs every instance: while it is false, MouseEntered leaves
        /// mouseState alone and hover colours never appear.
        /// </summary>
        public static bool IsbuttonsLoaded = true;

        /// <summary>
        /// Holds the area added by the last draw so that the next draw can remove it.
        /// </summary>
        private NSTrackingArea trackingArea;

        public GreyButtonWithIconAndText()
        {
            Initialize();
        }

        public GreyButtonWithIconAndText(CGRect frame) : base(frame)
        {
            Initialize();
        }

        public GreyButtonWithIconAndText(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public GreyButtonWithIconAndText(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        public override void ViewDidMoveToSuperview()
        {
            base.ViewDidMoveToSuperview();
            // Resets the button's state whenever it is added to or removed from a superview.
            mouseState = MouseState.MouseNormal;
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            // WantsLayer is set before the layer is written, so the layer exists on the first draw.
            this.WantsLayer = true;
            // Clear is the default background; only the pressed and hovered states below replace
            // it.
            this.Layer.BackgroundColor = NSColor.Clear.CGColor;
            Bordered = false;
       
            // Title colour for the idle states; the switch overrides it for pressed and hovered,
            // and a disabled button always uses the lighter colour set in the else branch.
            NSColor titleColor = NSColor.FromRgb(78, 78, 78);

            // A disabled button keeps the clear background regardless of mouseState; only its
            // title colour changes.
            if (Enabled)
            {
                switch (mouseState)
                {
                    case MouseState.MouseNormal:

                        titleColor = NSColor.FromRgb(78, 78, 78);
                        break;
                    case MouseState.MouseDown:
                        if (Enabled)
                        {
                            Layer.BackgroundColor = NSColor.FromRgb(74, 124, 187).CGColor;
                        }
                        titleColor = NSColor.White;
                        break;
                    case MouseState.MouseEntered:
                        if (Enabled)
                        {
                            Layer.BackgroundColor = NSColor.FromRgb(0, 179, 227).CGColor;
                        }
                        titleColor = NSColor.White;
                        break;
                    case MouseState.MouseExited:
                        if (Enabled)
                        {
                            Layer.BackgroundColor = NSColor.Clear.CGColor;
                        }
                        titleColor = NSColor.FromRgb(78, 78, 78);
                        break;
                    case MouseState.MouseUp:
                        if (Enabled)
                        {
                            Layer.BackgroundColor = NSColor.Clear.CGColor;
                        }
                        titleColor = NSColor.FromRgb(78, 78, 78);
                        break;
                }
            }
            else
            {
                titleColor = NSColor.FromRgb(188, 188, 188);
            }

            SetTitle(titleColor);

            // Runs on every draw and replaces the tracking area added by the previous draw.
            // InVisibleRect makes the system track the visible area whatever rect is passed.
            var trackingOptions = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved
                    | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
            if (trackingArea != null)
            {
                RemoveTrackingArea(trackingArea);
            }
            trackingArea = new NSTrackingArea(new CGRect(Layer.Frame.Location.X, Layer.Frame.Location.Y,
                                Layer.Frame.Width, Layer.Frame.Height), trackingOptions, Self, null);
            AddTrackingArea(trackingArea);
        }

        /// <summary>
        /// Treats the first character of Title as the icon, set in the 20-point glyph font, and the
        /// rest as 14-point text. For a title of length 5, range1 is index 0 and range2 covers
        /// indices 1 to 4. A one-character title gives range2 a length of zero. Colour, centring
        /// and tail truncation apply to the whole string.
        /// </summary>
        private void SetTitle(NSColor textColor)
        {
            var title = Title;

            // A null or empty Title leaves AttributedTitle as it was, so the new colour is not
            // applied.
            if (!string.IsNullOrEmpty(title))
            {
                NSMutableAttributedString stitle = new NSMutableAttributedString(title);

                var length = stitle.Length;
                var range = new NSRange(0, length);
                var range1 = new NSRange(0, 1);
                var range2 = new NSRange(1, length - 1);
                stitle.ApplyFontTraits(NSFontTraitMask.Unbold, range);

                stitle.AddAttribute(
                    NSStringAttributeKey.Font,
                    NSFont.FromFontName("HPGlyph-Regular", (nfloat)20),
                    range1
                    );

                stitle.AddAttribute(
                    NSStringAttributeKey.Font,
                    NSFont.FromFontName("HPSimplified-Regular", (nfloat)14),
                    range2
                );

                // setting color for range
                stitle.AddAttribute(
                   NSStringAttributeKey.ForegroundColor,
                    textColor,
                    range
                );

                var paragraphStyle = new NSMutableParagraphStyle();
                paragraphStyle.Alignment = NSTextAlignment.Center;
                paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;

                stitle.AddAttribute(
                    NSStringAttributeKey.ParagraphStyle,
                    paragraphStyle,
                    range
                );

                AttributedTitle = stitle;
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            // Only a change of state marks the view for redraw; repeated events of the same kind
            // do no extra work.
            if (mouseState != MouseState.MouseEntered)
            {
                if (IsbuttonsLoaded==true)
                {
                    mouseState = MouseState.MouseEntered;
                    NeedsDisplay = true;
                }
            }
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            // Exit is recorded even while IsbuttonsLoaded is false, so on the next draw of an
            // enabled button it returns the background to clear.
            if (mouseState != MouseState.MouseExited)
            {
                mouseState = MouseState.MouseExited;
                NeedsDisplay = true;
            }
            base.MouseExited(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // The pressed colours come from ViewWillDraw, which runs on the redraw requested here.
            if (mouseState != MouseState.MouseDown)
            {
                mouseState = MouseState.MouseDown;
                NeedsDisplay = true;
            }
            base.MouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (mouseState != MouseState.MouseUp)
            {
                mouseState = MouseState.MouseUp;
                NeedsDisplay = true;
            }
            base.MouseUp(theEvent);
        }
        #region "LocRTL"

        /// <summary>
        /// Paints the idle look directly, with a clear background and the normal title colour.
        /// mouseState is left as it is, so the next ViewWillDraw recolours the button from whatever
        /// state it holds.
        /// </summary>
        public void SetDefaultColor()
        {
            this.WantsLayer = true;
            if(Layer!=null)
            {
                this.Layer.BackgroundColor = NSColor.Clear.CGColor;
                NSColor titleColor = NSColor.FromRgb(78, 78, 78);
                SetTitle(titleColor);
            }
        }

        #endregion
    }
}
