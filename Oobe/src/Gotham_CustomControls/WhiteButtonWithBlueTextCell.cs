/*
 * Provides a layer-backed button with a white background and blue text whose corner radius, font
 * size, text colour and border colour follow the button's height, enabled state and mouse state.
 * It also has an empty button cell subclass. Mouse tracking updates the stored state and marks the
 * view dirty, and ViewWillDraw rebuilds the look from that state. ViewWillDraw also resizes the
 * button to fit its title and replaces its tracking area on each pass.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;


namespace Gotham_CustomControls
{
    [Register("WhiteButtonWithBlueTextCell")]
    public class WhiteButtonWithBlueTextCell : AppKit.NSButtonCell
    {
        public WhiteButtonWithBlueTextCell() : base()
        {
        }
        public WhiteButtonWithBlueTextCell(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public WhiteButtonWithBlueTextCell(Foundation.NSCoder coder) : base(coder)
        {
        }
    }


    [Register("WhiteButtonWithBlueText")]
    public class WhiteButtonWithBlueText : AppKit.NSButton
    {
        /// <summary>
        /// Written only by the mouse event overrides and read in ViewWillDraw to choose the
        /// colours.
        /// </summary>
        private MouseState mouseState;
        string _identifier = "view";
        /// <summary>
        /// Replaced on every draw by a size taken from the shared button data.
        /// </summary>
        int fontSize = 13;
        NSTrackingArea tracker;

        public WhiteButtonWithBlueText() : base()
        {
        }

        public WhiteButtonWithBlueText(CGRect frame):base(frame)
        {
            Initialize();
        }

        public WhiteButtonWithBlueText(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public WhiteButtonWithBlueText(Foundation.NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Raises KVO notifications so bindings to this identifier update.
        /// </summary>
        [Export("TrackAreaIdentifier")]
        public string TrackAreaIdentifier
        {
            get
            {
                return this._identifier;
            }
            set
            {
                this.WillChangeValue("TrackAreaIdentifier");

                _identifier = value;

                this.DidChangeValue("TrackAreaIdentifier");
            }
        }

        void Initialize()
        {
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
            this.WantsLayer = true;
            // Picks styling from the height: 35 or more gets radius 12 and the large font; above
            // 25, up to 35, gets radius 8 and the medium font; 25 or less gets radius 5 and the
            // small font. A 30 point button therefore gets radius 8.
            if(this.Frame.Height >= 35)
            {
                Layer.CornerRadius = 12;
                fontSize = SmartUltronSharedData.ButtonData.LargeFont;
            }
            else if(this.Frame.Height > 25)
            {
                Layer.CornerRadius = 8;
                fontSize = SmartUltronSharedData.ButtonData.MediumFont;
            }
            else
            {
                Layer.CornerRadius = 5;
                fontSize = SmartUltronSharedData.ButtonData.SmallFont;
            }

            this.Bordered = false;
            this.Layer.BorderWidth = 1.0f;
            this.Layer.BackgroundColor = NSColor.White.CGColor;

            // Starting colour, kept only if mouseState matches none of the cases below.
            var color = NSColor.FromRgb(0, 150, 214);
            if (this.Enabled)
            {
                switch (mouseState)
                {
                    case MouseState.MouseNormal:
					color = NSColor.FromRgb(2, 122, 174);
                    this.Layer.BorderColor = color.CGColor;
                        break;
                    case MouseState.MouseDown:
						color = NSColor.FromRgb(0, 79, 116);
                        this.Layer.BorderColor = color.CGColor;
                        break;
                    case MouseState.MouseEntered:
						color = NSColor.FromRgb(0, 102, 145);
                        this.Layer.BorderColor = color.CGColor;
                        break;
                    case MouseState.MouseExited:
						color = NSColor.FromRgb(2, 122, 174);
                        this.Layer.BorderColor = color.CGColor;
                        break;
                    // Mouse up changes only the text colour, so the border keeps the colour set by
                    // the previous state.
                    case MouseState.MouseUp:
						color = NSColor.FromRgb(2, 122, 174);
                        break;
                }
            }
            else
            {
				// Disabled buttons get grey text and leave the border colour untouched.
				color = NSColor.FromRgb(188, 188, 188);
            }
                    this.Layer.MasksToBounds = false;

            if (!string.IsNullOrEmpty(Title))
            {
                var attris = new NSMutableAttributedString(Title);
                NSRange all = new NSRange(0, attris.Length);

                attris.ApplyFontTraits(AppKit.NSFontTraitMask.Unbold, all);
                attris.AddAttribute(NSAttributedString.FontAttributeName, NSFont.FromFontName("HPSimplified-Regular", fontSize), all);
                attris.AddAttribute(NSAttributedString.ForegroundColorAttributeName, color, all);               

                NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
                paragraphStyle.Alignment = NSTextAlignment.Center;
                attris.AddAttribute(NSAttributedString.ParagraphStyleAttributeName, paragraphStyle, all);
                var titleSize = attris.Size;
                // Pads the title width by 14 points plus both borders and enforces a 100 point
                // minimum. For example, a 60 point title gives 60 + 14 + 2 = 76, which becomes
                // 100.
                var width = titleSize.Width + 14 + Layer.BorderWidth * 2;
                width = width < 100 ? 100 : width;

                // On OS version 1013 the button never shrinks below its current frame width;
                // elsewhere the width follows the title.
                if(Gotham_Mac.SysUtils.GetOsVersion() == 1013)
                {
                    width = this.Frame.Width < width ? width : this.Frame.Width;
                }


                // Resizes the button during drawing, keeping its layer origin and height.
                Frame = new CGRect(Layer.Frame.Location, new CGSize(width, Layer.Frame.Height));
                this.AttributedTitle = attris;
            }
            var options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
            // The previous tracking area is replaced on every draw pass.
            if (tracker != null)
                this.RemoveTrackingArea(tracker);
            // The area covers the layer frame and delivers enter, exit and move events only while
            // the window is key.
            tracker = new NSTrackingArea(new CGRect(Layer.Frame.Location.X, Layer.Frame.Location.Y, Layer.Frame.Width, Layer.Frame.Height), options, this, null);
            
            this.AddTrackingArea(tracker);
        }
        
        public override void MouseEntered(NSEvent theEvent)
        {
            // Redraws only on a real state change, which avoids repeated redraws for the same
            // event type.
            if (mouseState != MouseState.MouseEntered)
            {
                mouseState = MouseState.MouseEntered;
                NeedsDisplay = true;
            }
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (mouseState != MouseState.MouseExited)
            {
                mouseState = MouseState.MouseExited;
                NeedsDisplay = true;
            }
            base.MouseExited(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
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

        /// <summary>
        /// Reports the current frame once the layer exists; before the first ViewWillDraw turns
        /// layers on, it returns an empty size.
        /// </summary>
        public override CGSize IntrinsicContentSize{
            get
            {
                if (this.Layer != null)
                    return new CGSize(this.Frame.Width, this.Frame.Height);
                else
                    return CGSize.Empty;
            }
        }
    }
}
