/*
 * Custom AppKit controls that restyle themselves from the mouse. The two hover buttons and the
 * text field each keep a mouseState. Their MouseEntered, MouseExited, MouseDown and MouseUp
 * overrides update that state and mark the view dirty only when it changes. ViewWillDraw then
 * reads the state to pick the layer background, border, title color or image, and replaces the
 * view's tracking area so enter and exit events keep arriving. A separate cell class narrows text
 * by the same 30 points that the text field's clear button takes on the right. A background view
 * swallows clicks, and one button trims its dirty rect before drawing.
 */
using System;

using CoreAnimation;
using CoreGraphics;
using Foundation;
using AppKit;
using CoreImage;
using System.Drawing;
using Gotham_CustomControls;

namespace Gotham_Mac.CustomControls
{
    #region Gotham - Button

    /// <summary>
    /// Borderless button whose look is computed from mouseState at each draw. The first character
    /// of its title is drawn in a 20pt glyph font and the rest in 14pt text.
    /// </summary>
    [Register("SoftFaxButton")]
    public class SoftFaxButton : NSButton
    {
        /// <summary>
        /// Per instance, so hovering or pressing one button repaints only that one.
        /// </summary>
        public MouseState mouseState;
        /// <summary>
        /// Shared by every SoftFaxButton. While it is true, the hovered state keeps the clear
        /// background and gray title set before the switch, so no SoftFaxButton highlights on
        /// hover. TextExtractButton has its own separate flag.
        /// </summary>
        public static bool Disablehover = false;
        /// <summary>
        /// Tracking area added by the latest ViewWillDraw, kept so the next draw can remove it
        /// before adding a new one.
        /// </summary>
        NSTrackingArea trackingArea;
        public SoftFaxButton()
        {
            Initialize();
        }

        public SoftFaxButton(CGRect frame) : base(frame)
        {
            Initialize();
        }

        public SoftFaxButton(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SoftFaxButton(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        public override void ViewDidMoveToSuperview()
        {
            base.ViewDidMoveToSuperview();

            // Each time the button is added to a superview, its state goes back to normal.
            mouseState = MouseState.MouseNormal;
        }
        /// <summary>
        /// Runs before each draw, including the redraws requested when the mouse overrides set
        /// NeedsDisplay. It starts from a clear background and gray (78,78,78) text, and the switch
        /// then overrides those for the current state. A disabled button ignores the state and gets
        /// light gray (188,188,188) text on the clear background.
        /// </summary>
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            // WantsLayer is set before Layer is read, so the layer exists on the very first draw.
            this.WantsLayer = true;
            this.Layer.BackgroundColor = NSColor.Clear.CGColor;
            this.Bordered = false;

			NSColor textColor = NSColor.FromRgb(78, 78, 78);

			if (Enabled)
			{
                // Pressed draws white text on (74,124,187) and hovered draws white text on
                // (0,179,227). Normal, exited and released all fall back to gray text on clear.
                switch (mouseState)
                {
                    case MouseState.MouseNormal:
						textColor = NSColor.FromRgb(78, 78, 78);
                        break;

                    case MouseState.MouseDown:
                        if (Enabled)
                        {
                            this.Layer.BackgroundColor = NSColor.FromRgb(74, 124, 187).CGColor;
                        }
                        textColor = NSColor.White;
                        break;

                    case MouseState.MouseEntered:
						// When hover is disabled, break skips the highlight and leaves the
						// defaults from above, so a hovered button looks the same as an idle one.
						if (SoftFaxButton.Disablehover == true) break;
                        if (Enabled)
                        {
                            this.Layer.BackgroundColor = NSColor.FromRgb(0, 179, 227).CGColor;
                        }
                        textColor = NSColor.White;
                        break;

                    case MouseState.MouseExited:
                        if (Enabled)
                        {
                            this.Layer.BackgroundColor = NSColor.Clear.CGColor;
                        }
                        textColor = NSColor.FromRgb(78, 78, 78);
                        break;

                    case MouseState.MouseUp:
                        if (Enabled)
                        {
                            this.Layer.BackgroundColor = NSColor.Clear.CGColor;
                        }
                        textColor = NSColor.FromRgb(78, 78, 78);
                        break;
                }
			}
			else
			{
				textColor = NSColor.FromRgb(188, 188, 188);
			}

            // The attributed title is rebuilt from Title on every draw, so the color chosen above
            // is applied to whatever text the button currently has.
            this.SetTitle(textColor);

            // The tracking area from the previous draw is replaced, so only one is active.
            NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
            // The rect comes from the layer frame, but with InVisibleRect AppKit tracks the view's
            // visible rect and ignores the rect passed in. The owner is this view, so enter and
            // exit events reach the overrides below.
            NSTrackingArea area = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), options, this.Self, null);
            if (trackingArea != null)
                this.RemoveTrackingArea(trackingArea);
            trackingArea = area;

            this.AddTrackingArea(area);
        }
        /// <summary>
        /// Builds an attributed copy of Title and assigns it to AttributedTitle; a null or empty
        /// Title leaves the current attributed title untouched. All of it gets textColor, centering
        /// and tail truncation. For a title of length 5, Erange is (0,1) and Frange is (1,4), so
        /// one glyph is followed by four 14pt characters. For length 1, Frange is (1,0) and covers
        /// nothing.
        /// </summary>
        void SetTitle(NSColor textColor)
        {
			if (!string.IsNullOrEmpty(this.Title))
			{

				NSMutableAttributedString titleAttributedString = new NSMutableAttributedString(this.Title);
				nint strLen = titleAttributedString.Length;

				NSRange Drange = new NSRange(0, strLen);
				NSRange Erange = new NSRange(0, 1);
				NSRange Frange = new NSRange(1, strLen - 1);

				// Unbold is applied to the whole string first; the font attributes added next then
				// set the face and size for each range.
				titleAttributedString.ApplyFontTraits(NSFontTraitMask.Unbold, Drange);
				titleAttributedString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", 20), Erange);
				titleAttributedString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 14), Frange);
				titleAttributedString.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, Drange);

				NSMutableParagraphStyle style = new NSMutableParagraphStyle();
				style.Alignment = NSTextAlignment.Center;
				style.LineBreakMode = NSLineBreakMode.TruncatingTail;
				titleAttributedString.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, Drange);

				this.AttributedTitle = titleAttributedString;
			}
        }

        /// <summary>
        /// Each mouse override records the new state and requests a redraw only when the state
        /// actually changes, so a repeated event causes no extra draw. It then passes the event to
        /// NSButton so the base class still handles it.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (mouseState != MouseState.MouseEntered)
            {
                mouseState = MouseState.MouseEntered;
                this.NeedsDisplay = true;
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

        /// <summary>
        /// Resets look without touching the mouse state, so the next draw reapplies whatever
        /// that state says.
        /// </summary>
        public void SetDefaultColor()
        {
            // WantsLayer is set first so that Layer can exist before the null check; if there is
            // still no layer, nothing is changed.
            this.WantsLayer = true;
            if (this.Layer != null)
            {
                this.Layer.BackgroundColor = NSColor.Clear.CGColor;
                NSColor textColor = NSColor.FromRgb(78, 78, 78);
                SetTitle(textColor);
            }
        }
    }


    /// <summary>
    /// Same hover button as SoftFaxButton but with a black or white image beside a
    /// plain 14pt title.
    /// </summary>
    [Register("TextExtractButton")]
    public class TextExtractButton : NSButton
    {
        /// <summary>
        /// Per instance, so each button tracks its own hover.
        /// </summary>
        public MouseState mouseState;
        /// <summary>
        /// Separate from SoftFaxButton.Disablehover: setting this one affects only
        /// TextExtractButton instances, all of them at once.
        /// </summary>
        public static bool Disablehover = false;
        /// <summary>
        /// Tracking area from the latest draw, removed before the next one is added.
        /// </summary>
        NSTrackingArea trackingArea;
        public TextExtractButton()
        {
            Initialize();
        }

        public TextExtractButton(CGRect frame) : base(frame)
        {
            Initialize();
        }

        public TextExtractButton(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public TextExtractButton(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        public override void ViewDidMoveToSuperview()
        {
            base.ViewDidMoveToSuperview();

            mouseState = MouseState.MouseNormal;
        }
        /// <summary>
        /// Same flow as SoftFaxButton.ViewWillDraw, plus an image. The black image is set before
        /// the switch, so idle, exited, released, disabled and hover-disabled draws all keep it.
        /// Only the pressed and hovered states swap in the white image to match their white text.
        /// </summary>
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            this.WantsLayer = true;
            this.Layer.BackgroundColor = NSColor.Clear.CGColor;
            this.Bordered = false;

            NSColor textColor = NSColor.FromRgb(78, 78, 78);

            this.Image = NSImage.ImageNamed("textExtract_black.png");

            if (Enabled)
            {
                switch (mouseState)
                {
                    case MouseState.MouseNormal:
                        textColor = NSColor.FromRgb(78, 78, 78);
                        this.Image = NSImage.ImageNamed("textExtract_black.png");
                        break;

                    case MouseState.MouseDown:
                        if (Enabled)
                        {
                            this.Layer.BackgroundColor = NSColor.FromRgb(74, 124, 187).CGColor;
                        }
                        this.Image = NSImage.ImageNamed("TextExtract_White.png");
                        textColor = NSColor.White;
                        break;

                    case MouseState.MouseEntered:
                        if (TextExtractButton.Disablehover == true) break;
                        if (Enabled)
                        {
                            this.Layer.BackgroundColor = NSColor.FromRgb(0, 179, 227).CGColor;
                        }
                        textColor = NSColor.White;
                        this.Image = NSImage.ImageNamed("TextExtract_White.png");
                        break;

                    case MouseState.MouseExited:
                        if (Enabled)
                        {
                            this.Layer.BackgroundColor = NSColor.Clear.CGColor;
                        }
                        textColor = NSColor.FromRgb(78, 78, 78);
                        this.Image = NSImage.ImageNamed("textExtract_black.png");
                        break;

                    case MouseState.MouseUp:
                        if (Enabled)
                        {
                            this.Layer.BackgroundColor = NSColor.Clear.CGColor;
                        }
                        textColor = NSColor.FromRgb(78, 78, 78);
                        this.Image = NSImage.ImageNamed("textExtract_black.png");
                        break;
                }
            }
            else
            {
                textColor = NSColor.FromRgb(188, 188, 188);
            }

            // The title color is applied after the image is chosen, so text and image always come
            // from the same state.
            this.SetTitle(textColor);

            NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
            NSTrackingArea area = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), options, this.Self, null);
            if (trackingArea != null)
                this.RemoveTrackingArea(trackingArea);
            trackingArea = area;

            this.AddTrackingArea(area);
        }
        /// <summary>
        /// Unlike SoftFaxButton.SetTitle, the whole title uses one 14pt font and there is no
        /// separate first glyph. An empty title is left as it is.
        /// </summary>
        void SetTitle(NSColor textColor)
        {
            if (!string.IsNullOrEmpty(this.Title))
            {

                NSMutableAttributedString titleAttributedString = new NSMutableAttributedString(this.Title);
                nint strLen = titleAttributedString.Length;

                NSRange Drange = new NSRange(0, strLen);

                titleAttributedString.ApplyFontTraits(NSFontTraitMask.Unbold, Drange);
                titleAttributedString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 14), Drange);
                titleAttributedString.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, Drange);

                NSMutableParagraphStyle style = new NSMutableParagraphStyle();
                style.Alignment = NSTextAlignment.Center;
                style.LineBreakMode = NSLineBreakMode.TruncatingTail;
                titleAttributedString.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, Drange);

                this.AttributedTitle = titleAttributedString;
            }
        }

        /// <summary>
        /// Records the state only when it changes and then lets NSButton handle the event, as in
        /// SoftFaxButton.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (mouseState != MouseState.MouseEntered)
            {
                mouseState = MouseState.MouseEntered;
                this.NeedsDisplay = true;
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

        /// <summary>
        /// Clears the background and turns the title gray, but leaves Image and mouseState as they
        /// are, so the next ViewWillDraw reapplies both from the state.
        /// </summary>
        public void SetDefaultColor()
        {
            this.WantsLayer = true;
            if (this.Layer != null)
            {
                this.Layer.BackgroundColor = NSColor.Clear.CGColor;
                NSColor textColor = NSColor.FromRgb(78, 78, 78);
                SetTitle(textColor);
            }
        }
    }

    #endregion


    #region Gotham - Custom smart task button

    /// <summary>
    /// Button that draws through NSButton after shortening the dirty rect on its right side.
    /// </summary>
    [Register("CustomSmartTaskButton")]
    public class CustomSmartTaskButton : NSButton
    {
        public static MouseState mouseState;
        public CustomSmartTaskButton()
        {
            Initialize();
        }

        public CustomSmartTaskButton(CGRect frame) : base(frame)
        {
            Initialize();
        }
        public CustomSmartTaskButton(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CustomSmartTaskButton(NSCoder coder) : base (coder)
        {
            Initialize();
        }

        void Initialize() 
        {
        }

        /// <summary>
        /// The dirty rect loses 35 points of width before the base draw: a 200x40 rect at (0,0) is
        /// passed on as 165x40, with the same origin and height.
        /// </summary>
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            double helpIconWidth = 35;
            CGRect newDirtyRect = new CGRect(dirtyRect.X, dirtyRect.Y, dirtyRect.Size.Width - helpIconWidth, dirtyRect.Size.Height);
            base.DrawRect(newDirtyRect);
        }
    }

    /// <summary>
    /// Text field with a 2pt layer border colored by mouse state. It also has a clear button on its
    /// right edge that is shown only in the pressed state while there is text.
    /// </summary>
    [Register("TextFieldWithDeleteIcon")]
    public class TextFieldWithDeleteIcon : NSTextField
    {
        public bool isFocused = false;
        /// <summary>
        /// Nothing resets this when the field is added to a superview, so it holds
        /// default(MouseState) until the first mouse event.
        /// </summary>
        private MouseState mouseState;
        /// <summary>
        /// Created lazily on the first DrawRect; it is null until then, which is why every use
        /// checks it first.
        /// </summary>
        NSButton deleteButton;
        NSTrackingArea trackingArea;
        public TextFieldWithDeleteIcon(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        [Export("initWithCoder:")]
        public TextFieldWithDeleteIcon(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
        public TextFieldWithDeleteIcon() 
        {
            Initialize();
        }
        /// <summary>
        /// Adds the clear button only once, as a hidden 30x30 subview at x = width - 30, using the
        /// field's width at that moment. ViewWillDraw later shows or hides it.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
            if(this.deleteButton == null)
            {
                this.deleteButton = new NSButton();
                this.deleteButton.Frame = new CGRect(this.Frame.Size.Width - 30, -2, 30, 30);
                this.deleteButton.Title = "\ue743";   //Close
                this.deleteButton.ImageScaling = NSImageScale.None;
                this.deleteButton.ImagePosition = NSCellImagePosition.ImageLeft;
                this.deleteButton.Bordered = false;
                this.deleteButton.BezelStyle = NSBezelStyle.ShadowlessSquare;
                this.deleteButton.SetButtonType(NSButtonType.MomentaryPushIn);
                // clearText empties the field and hides this button again.
                this.deleteButton.Activated += clearText;
                this.AddSubview(this.deleteButton);
                NSMutableAttributedString titleAttributedString = new NSMutableAttributedString(deleteButton.Title);
                nint strLen = titleAttributedString.Length;
                NSRange range = new NSRange(0, strLen);
                // The one-character title is drawn in gray in the 20pt glyph font, the same font
                // SoftFaxButton uses for its first character.
                titleAttributedString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", 20), range);
                titleAttributedString.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Gray, range);
                this.deleteButton.AttributedTitle = titleAttributedString;
                this.deleteButton.Hidden = true;
            }
        }
        /// <summary>
        /// Adds an arrow cursor rect starting 30 points from the right edge, but only while the
        /// field has text, which is when the clear button can be shown.
        /// </summary>
        public override void ResetCursorRects()
        {
            base.ResetCursorRects();
            if(this.StringValue != "")
            this.AddCursorRect(new CGRect(this.Frame.Width - 30, this.Frame.Y, this.Frame.Width - 30, this.Frame.Height), NSCursor.ArrowCursor);
        }
        /// <summary>
        /// Empties the text and hides the button, keeping the rule that the button is visible only
        /// while StringValue is non-empty.
        /// </summary>
        void clearText(object sender, EventArgs e)
        {
            this.StringValue = "";
            if (this.deleteButton != null)
            {
                this.deleteButton.Hidden = true;
            }
        }
        /// <summary>
        /// Sets a 2pt border on each draw: blue (0,179,227) when hovered or pressed, and light
        /// (237,237,242) otherwise. The clear button is shown only when the state is pressed and
        /// there is text, and it is hidden on exit and release. Entering leaves its visibility as
        /// it was.
        /// </summary>
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
            this.WantsLayer = true;
            this.Layer.BorderWidth = 2;
            switch (mouseState)
            {
                case MouseState.MouseNormal:
                    this.Layer.BorderColor = NSColor.FromRgb(237, 237, 242).CGColor;
                    break;

                case MouseState.MouseDown:
                    if (this.deleteButton != null && this.StringValue.Length > 0)
                    {
                        this.deleteButton.Hidden = false;
                    }
                    this.Layer.BorderColor = NSColor.FromRgb(0, 179, 227).CGColor;
                    break;

                case MouseState.MouseEntered:
                    this.Layer.BorderColor = NSColor.FromRgb(0, 179, 227).CGColor;
                    break;

                case MouseState.MouseExited:
                    if (this.deleteButton != null)
                    {
                        this.deleteButton.Hidden = true;
                    } 
                    this.Layer.BorderColor = NSColor.FromRgb(237, 237, 242).CGColor;
                    break;

                case MouseState.MouseUp:
                    if (this.deleteButton != null)
                    {
                        this.deleteButton.Hidden = true;
                    }        
                    this.Layer.BorderColor = NSColor.FromRgb(237, 237, 242).CGColor;
                    break;
            }

            // Replaced on every draw, as in the buttons, so only one tracking area stays
            // registered.
            NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
            NSTrackingArea area = new NSTrackingArea(new CGRect(this.Layer.Frame.Location.X, this.Layer.Frame.Location.Y, this.Layer.Frame.Width, this.Layer.Frame.Height), options, this.Self, null);
            if (trackingArea != null)
                this.RemoveTrackingArea(trackingArea);
            trackingArea = area;

            this.AddTrackingArea(area);
        }

        /// <summary>
        /// Same change-only update as the buttons: a repeated event for the current state does not
        /// mark the view dirty again.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (mouseState != MouseState.MouseEntered)
            {
                mouseState = MouseState.MouseEntered;
                this.NeedsDisplay = true;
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
    }

    /// <summary>
    /// Cell that draws and lays out its text in a rect 30 points narrower than the cell, centered
    /// vertically on the text's own height.
    /// </summary>
    [Register("TextFieldWithDeleteIconCell")]
    public class TextFieldWithDeleteIconCell : NSTextFieldCell
    {
        public TextFieldWithDeleteIconCell(IntPtr handle): base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public TextFieldWithDeleteIconCell(NSCoder coder) : base (coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }
        /// <summary>
        /// Y is recomputed to center the text. For a cell 30 high at Y 0 with text 17 high,
        /// newFrame.Y is 0 + (30 - 17) / 2 = 6.5, while the height stays the full 30.
        /// </summary>
        public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
            CGRect newFrame = new CGRect(cellFrame.X, cellFrame.Y+5, cellFrame.Width-30, cellFrame.Height);
            nfloat height = this.AttributedStringValue.Size.Height;
            newFrame.Y = (cellFrame.Y) + (( cellFrame.Size.Height - height) / 2);      //centre
            base.DrawInteriorWithFrame(newFrame, inView);
        }
        /// <summary>
        /// Applies the same narrowed, centered rect before calling the base class, so the drawing
        /// rect matches what DrawInteriorWithFrame uses.
        /// </summary>
        public override CGRect DrawingRectForBounds(CGRect theRect)
        {
            CGRect newFrame = new CGRect(theRect.X, theRect.Y + 5, theRect.Width - 30, theRect.Height);
            nfloat height = this.AttributedStringValue.Size.Height;
            newFrame.Y = (theRect.Y) + ((theRect.Size.Height - height) / 2);      //centre
            return base.DrawingRectForBounds(newFrame);
        }
    }
    #endregion

    #region Gotham - view for Disabling user touch for sharing sheet

    /// <summary>
    /// Background view that absorbs mouse clicks landing on it.
    /// </summary>
    [Register("TouchDisabledBgView")]
    public class TouchDisabledBgView : NSView
    {
        public TouchDisabledBgView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        public TouchDisabledBgView(CGRect rect) : base(rect)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public TouchDisabledBgView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            AcceptsTouchEvents = true;
        }

        /// <summary>
        /// The empty body does not call base. NSView's default would pass the click up the
        /// responder chain, so leaving it out stops clicks on this view from going any further.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
        }
    }

    #endregion
}
