/*
 * Button restyled on every draw pass. ViewWillDraw picks a corner radius and font size from the
 * frame height and draws a white, bordered background. It colors the title and border by the
 * tracked mouse state, or a disabled color, widens the frame to fit the title, and re-creates the
 * mouse tracking area. The mouse overrides store the latest state and request a redraw only when
 * it changes. IntrinsicContentSize reports the frame size, so layout keeps the width set here.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
    [Register("SecondaryButton")]
    public class SecondaryButton : NSButton
    {
        /// <summary>
        /// Backing value for TrackAreaIdentifier, defaulting to "view".
        /// </summary>
        private string _identifier = "view";
        /// <summary>
        /// Default 13, replaced in ViewWillDraw by the size tier.
        /// </summary>
        int fontSize = 13;
        /// <summary>
        /// Latest mouse event; ViewWillDraw reads it to choose colors.
        /// </summary>
        MouseState mouseState;
        NSTrackingArea trackingArea;

        public SecondaryButton()
        {
        }

        public SecondaryButton(CGRect frame) : base(frame)
        {
            Initialize();
        }

        public SecondaryButton(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SecondaryButton(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        [Export("TrackAreaIdentifier")]
        public string TrackAreaIdentifier
        {
            get
            {
                return _identifier;
            }

            set
            {
                WillChangeValue("TrackAreaIdentifier");
                _identifier = value;
                DidChangeValue("TrackAreaIdentifier");
            }
        }

        void Initialize()
        {
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            WantsLayer = true;
            // Tiers: 35 or more is large, above 25 up to 35 is medium, otherwise small; for
            // example, height 30 gives radius 8 and the medium font.
            if (this.Frame.Height >= 35)
            {
                this.Layer.CornerRadius = 12;
                this.fontSize = ButtonData.LargeFont;

            }
            else if (this.Frame.Height > 25)
            {
                this.Layer.CornerRadius = 8;
                this.fontSize = ButtonData.MediumFont;
            }
            else
            {
                this.Layer.CornerRadius = 5;
                this.fontSize = ButtonData.SmallFont;
            }
            Bordered=false;
            Layer.BorderWidth = 1.0f;

            Layer.BackgroundColor = NSColor.White.CGColor;

            // This color is used only if the enabled state matches none of the cases below.
            NSColor textColor = NSColor.FromRgb(0x00, 0x96, 0xD6);
            if (Enabled)
            {
                switch (this.mouseState)
                {
                    case MouseState.MouseNormal:
                        textColor = NSColor.FromRgb(0x02, 0x7A, 0xAE);                  
                        Layer.BorderColor = textColor.CGColor;
                        break;
                    case MouseState.MouseDown:
                        textColor = NSColor.FromRgb(0x00, 0x4F, 0x74);
                        Layer.BorderColor = textColor.CGColor;
                        break;
                    case MouseState.MouseEntered:
                        textColor = NSColor.FromRgb(0x00, 0x66, 0x91);
                        Layer.BorderColor = textColor.CGColor;
                        break;
                    case MouseState.MouseExited:
                        textColor = NSColor.FromRgb(0x02, 0x7A, 0xAE);                  
                        Layer.BorderColor = textColor.CGColor;
                        break;
                    case MouseState.MouseUp:
                        // Mouse-up changes only the text color; the border keeps the color from
                        // the previous state.
                        textColor = NSColor.FromRgb(0x02, 0x7A, 0xAE);
                        break;
                }
            }
            else
            {
                // Disabled buttons change the text color only; the border keeps its last color.
                textColor = NSColor.FromRgb(0xBC, 0xBC, 0xBC);
            }
            Layer.MasksToBounds = false;

            if (!string.IsNullOrEmpty(Title))
            {
                var attributedString = new NSMutableAttributedString(this.Title);
                var range = new NSRange(0, attributedString.Length);
                attributedString.ApplyFontTraits(NSFontTraitMask.Unbold, range);
                attributedString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", fontSize), range);
                attributedString.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, range);
                NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
                paragraphStyle.Alignment= NSTextAlignment.Center;
                //Add the paragraph style to the text we will use.
                attributedString.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);
                var stringSize = attributedString.Size;
                // Text width plus 14 of padding plus both borders, with a floor of 100; a 60-point
                // title gives 76, which is raised to 100.
                nfloat optimalWidth = stringSize.Width + 14 + this.Layer.BorderWidth*2;
                optimalWidth = optimalWidth < 100 ? 100 : optimalWidth;
                if(Gotham_Mac.SysUtils.GetOsVersion() == 1013)
                {
                    // When GetOsVersion returns 1013, the button never shrinks below its current
                    // frame width.
                    optimalWidth = this.Frame.Width < optimalWidth ? optimalWidth : this.Frame.Width;
                }
                // Only the width changes; origin and height come from the layer frame.
                this.Frame = new CGRect(this.Layer.Frame.Location, new CGSize(optimalWidth, this.Layer.Frame.Height));
                AttributedTitle = attributedString;
            }

                // The tracking area is replaced on every draw pass; the previous one is removed first.
                var options = (NSTrackingAreaOptions)(NSTrackingAreaOptions.MouseEnteredAndExited |
                                                        NSTrackingAreaOptions.MouseMoved |
                                                        NSTrackingAreaOptions.ActiveInKeyWindow |
                                                        NSTrackingAreaOptions.InVisibleRect
                                                        );
                
                if (trackingArea != null)
                    this.RemoveTrackingArea(trackingArea);
                // The tracking rectangle matches the layer frame, and this view is the owner, so
                // the overrides below receive the entered and exited events.
                trackingArea = new NSTrackingArea(new CGRect(
                    this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, 
                    this.Layer.Frame.Width, this.Layer.Frame.Height), options,
                                                        this.Self,
                                                        null);
                this.AddTrackingArea(trackingArea);               
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            // Redraws only when the state actually changes, so repeated events of the same kind do
            // not restyle the button.
            if(mouseState != MouseState.MouseEntered)
            {
                mouseState = MouseState.MouseEntered;
                this.NeedsDisplay= true;
            }
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (mouseState != MouseState.MouseExited)
            {
                mouseState = MouseState.MouseExited;
                this.NeedsDisplay = true;
            }
            base.MouseExited(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (mouseState != MouseState.MouseDown)
            {
                mouseState = MouseState.MouseDown;
                this.NeedsDisplay = true;
            }
            base.MouseDown(theEvent);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (mouseState != MouseState.MouseUp)
            {
                mouseState = MouseState.MouseUp;
                this.NeedsDisplay = true;
            }
            base.MouseUp(theEvent);
        }

        public override CGSize IntrinsicContentSize {
            get {
                // The size is empty until a layer exists; ViewWillDraw turns on WantsLayer.
                if(Layer!=null)
                    {
                    return new CGSize(this.Frame.Width, this.Frame.Height);
                }
                 return CGSize.Empty;
            }
        }
        
    }
}
