using System;
using System.Diagnostics.CodeAnalysis;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
    #region blue link text label

    /// <summary>
    ///     Base button for hyperlink.
    /// </summary>
    public class HyperLinkBase : NSButton
    {
        /// <summary>
        /// Static, so setting it switches the hover colour for every HyperLinkBase at once, not per
        /// instance.
        /// </summary>
        public static bool IsVeneerBlueNeeded;
        /// <summary>
        ///     Hyper link event handler.
        /// </summary>
        public EventHandler<EventArgs> HyperLink_Click = delegate { };

        private bool _mouseDown;
        private bool _mouseEntered;
        private NSTrackingArea _trackingArea;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkBase" /> class.
        /// </summary>
        public HyperLinkBase()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkBase" /> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public HyperLinkBase(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkBase" /> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public HyperLinkBase(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        ///     Reset cursor rect.
        /// </summary>
        public override void ResetCursorRects()
        {
            // Uses the whole bounds, so the hand cursor shows anywhere over the button, including
            // padding left by SizeToFit.
            AddCursorRect(Bounds, NSCursor.PointingHandCursor);
        }

        /// <summary>
        ///     View will draw.
        /// </summary>
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
            // Alignment and Frame are captured before SizeToFit so the size change can be measured
            // against the old frame.
            var alignment = Alignment;
            var frame = Frame;

            Bordered = false;
            SizeToFit();
            // For centred text, the shrunk frame is moved back to the middle of the old one.
            // Example: old width 100 and fitted width 60 give nx = 40, so X moves right by 20.
            if (alignment == NSTextAlignment.Center)
            {
                nfloat nx = frame.Width - Frame.Width;
                nfloat ny = frame.Height - Frame.Height;

                Frame = new CGRect(Frame.X + nx / 2, Frame.Y + ny / 2, Frame.Width, Frame.Height);
            }

            // Chooses the colour again on every draw, so a redraw keeps the pressed or hover
            // colour instead of resetting to the default.
            if (_mouseDown)
            {
                SetDefaultLook(NSColor.FromRgb(74, 124, 187));
            }
            else if (_mouseEntered)
            {
                if (IsVeneerBlueNeeded)
                {
                    SetDefaultLook(NSColor.FromRgb(0, 102, 145));
                }
                else
                {
                    SetDefaultLook(NSColor.FromRgb(0, 179, 227));
                }
            }
            else
            {
                SetDefaultLook();
            }

            // InVisibleRect makes AppKit track the visible part of the view, so entered and exited
            // events follow the fitted size.
            var options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;

            var area = new NSTrackingArea(new CGRect(Layer.Frame.Location.X, Layer.Frame.Location.Y, Layer.Frame.Width, Layer.Frame.Height), options, Self, null);
            if (_trackingArea != null)
                RemoveTrackingArea(_trackingArea);
            _trackingArea = area;
            AddTrackingArea(area);
        }

        /// <summary>
        ///     Mouse down event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void MouseDown(NSEvent theEvent)
        {
            // Only the first MouseDown applies the pressed colour; later ones while held change
            // nothing.
            if (!_mouseDown)
            {
                _mouseDown = true;
                SetDefaultLook(NSColor.FromRgb(74, 124, 187));
            }
        }

        /// <summary>
        ///     Mouse up event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void MouseUp(NSEvent theEvent)
        {
            // The pressed state is cleared before the hit test, so the button returns to its
            // default look even when the release is outside it.
            _mouseDown = false;
            SetDefaultLook();
            // LocationInWindow is in window coordinates, so the frame is converted into the key
            // window's content view to compare both in the same space.
            var location = theEvent.LocationInWindow;

            // With no key window there is nothing to test against, so the release is ignored and
            // no click is raised.
            if (NSApplication.SharedApplication.KeyWindow != null)
            {
                var keyWindow = NSApplication.SharedApplication.KeyWindow.ContentView;
                var frame = Superview.ConvertRectToView(Frame, keyWindow);

                // The click is raised only when IsMouseInRect accepts the release point, so
                // dragging off the link before releasing cancels it.
                if (IsMouseInRect(location, frame))
                {
                    RaiseHyperLink_Clicked();
                }
            }
        }

        /// <summary>
        ///     Mouse entered event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        public override void MouseEntered(NSEvent theEvent)
        {
            // The flag keeps repeated entered events from reapplying the hover colour.
            if (!_mouseEntered)
            {
                _mouseEntered = true;
                if (IsVeneerBlueNeeded)
                {
                    SetDefaultLook(NSColor.FromRgb(0, 102, 145));
                }
                else
                {
                    SetDefaultLook(NSColor.FromRgb(0, 179, 227));
                }
                NeedsDisplay = true;
            }
            base.MouseEntered(theEvent);
        }

        /// <summary>
        ///     Mouse exited event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        [SuppressMessage("ReSharper", "NotAccessedField.Local")]
        public override void MouseExited(NSEvent theEvent)
        {
            // On exit the title is redrawn with an explicit colour rather than through the null
            // default of SetDefaultLook.
            if (_mouseEntered)
            {
                _mouseEntered = false;
                SetDefaultLook(NSColor.FromRgb(0, 150, 214));
                NeedsDisplay = true;
            }
            base.MouseExited(theEvent);
        }

        /// <summary>
        ///     Sets default look.
        /// </summary>
        /// <param name="color">Color.</param>
        public virtual void SetDefaultLook(NSColor color = null)
        {
        }

        private void RaiseHyperLink_Clicked()
        {
            HyperLink_Click(this, EventArgs.Empty);
        }
    }

    /// <summary>
    ///     Grey hyperlink button.
    /// </summary>
    [Register("HyperLinkGreyButton")]
    public class HyperLinkGreyButton : HyperLinkGreyBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyButton" /> class.
        /// </summary>
        public HyperLinkGreyButton()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyButton" /> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public HyperLinkGreyButton(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyButton" /> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public HyperLinkGreyButton(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        ///     Sets default look.
        /// </summary>
        /// <param name="color">Color.</param>
        public override void SetDefaultLook(NSColor color = null)
        {
            // Tail truncation keeps a long title on one line, ending in an ellipsis when it does
            // not fit.
            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;

            var linkStr = new NSMutableAttributedString(Title);
            // Null means the resting state, which is drawn in grey 78,78,78.
            if (color == null)
            {
                color = NSColor.FromRgb(78, 78, 78);
            }
            var range = new NSRange(0, linkStr.Length);
            linkStr.BeginEditing();
            linkStr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);
            // The underline style is passed as an NSNumber, because attributed string attributes
            // take objects.
            var nsUnderline = NSNumber.FromInt32((int)NSUnderlineStyle.Single);
            linkStr.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);
            linkStr.AddAttribute(NSStringAttributeKey.UnderlineStyle, nsUnderline, range);
            linkStr.AddAttribute(NSStringAttributeKey.UnderlineColor, color, range);
            // The font is set again from the button's own font so the attributed title keeps the
            // size and face set in the designer.
            linkStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(Font.FontName, Font.PointSize), range);

            linkStr.EndEditing();
            AttributedTitle = linkStr;
        }
    }

    /// <summary>
    ///     Grey hyperlink label.
    /// </summary>
    [Register("HyperLinkGreyText")]
    public class HyperLinkGreyText : HyperLinkGreyBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyText" /> class.
        /// </summary>
        public HyperLinkGreyText()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyText" /> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public HyperLinkGreyText(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyText" /> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public HyperLinkGreyText(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        ///     Sets default look.
        /// </summary>
        /// <param name="color">Color.</param>
        public override void SetDefaultLook(NSColor color = null)
        {
            // Same as the grey button, but without the underline or truncation, so it looks like
            // plain text.
            var linkStr = new NSMutableAttributedString(Title);
            if (color == null)
            {
                color = NSColor.FromRgb(78, 78, 78);
            }
            var range = new NSRange(0, linkStr.Length);
            linkStr.BeginEditing();
            linkStr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);
            linkStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(Font.FontName, Font.PointSize), range);

            linkStr.EndEditing();
            AttributedTitle = linkStr;
        }
    }

    /// <summary>
    ///     Grey hyperlink label with a leading glyph.
    /// </summary>
    [Register("HyperLinkGreyTextWithGlyph")]
    public class HyperLinkGreyTextWithGlyph : HyperLinkGreyBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyTextWithGlyph" /> class.
        /// </summary>
        public HyperLinkGreyTextWithGlyph()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyTextWithGlyph" /> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public HyperLinkGreyTextWithGlyph(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyTextWithGlyph" /> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public HyperLinkGreyTextWithGlyph(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        ///     Sets default look.
        /// </summary>
        /// <param name="color">Color.</param>
        public override void SetDefaultLook(NSColor color = null)
        {
            var linkStr = new NSMutableAttributedString(Title);
            if (color == null)
            {
                color = NSColor.FromRgb(78, 78, 78);
            }
            // The first character is drawn in the glyph font and the rest in the button font, so
            // the title must have at least one character.
            var range1 = new NSRange(0, 1);
            // The glyph is 1.5 times the text size. Example: 12 pt text gives an 18 pt glyph.
            var glyphSize = (nfloat)((float)1.5 * Font.PointSize);
            // Lowers the larger glyph so it sits centred on the text line. Example: for 12 pt
            // text, (18 - 12) / 2 + 2 = 5, so the baseline offset is -5.
            var offset = (glyphSize - Font.PointSize) / 2 + 2;
            var range2 = new NSRange(1, linkStr.Length - 1);

            linkStr.BeginEditing();
            linkStr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range1);
            linkStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", glyphSize), range1);
            linkStr.AddAttribute(NSStringAttributeKey.BaselineOffset, new NSNumber(-offset), range1);

            linkStr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range2);
            linkStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(Font.FontName, Font.PointSize), range2);

            linkStr.EndEditing();
            this.AttributedTitle = linkStr;
            // Resizes right away because the larger glyph changes the width the title needs.
            this.SizeToFit();
        }
    }

    /// <summary>
    ///     Base button for hyperlink.
    /// </summary>
    public class HyperLinkGreyBase : NSButton
    {
        /// <summary>
        ///     Hyper link event handler.
        /// </summary>
        public EventHandler<EventArgs> HyperLink_Click = delegate { };

        private bool _mouseDown;
        private bool _mouseEntered;
        private NSTrackingArea _trackingArea;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyBase" /> class.
        /// </summary>
        public HyperLinkGreyBase()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyBase" /> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public HyperLinkGreyBase(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperLinkGreyBase" /> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public HyperLinkGreyBase(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        ///     Reset cursor rect.
        /// </summary>
        public override void ResetCursorRects()
        {
            AddCursorRect(Bounds, NSCursor.PointingHandCursor);
        }

        /// <summary>
        ///     View will draw.
        /// </summary>
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
            var alignment = Alignment;
            var frame = Frame;

            Bordered = false;
            SizeToFit();
            if (alignment == NSTextAlignment.Center)
            {
                nfloat nx = frame.Width - Frame.Width;
                nfloat ny = frame.Height - Frame.Height;

                Frame = new CGRect(Frame.X + nx / 2, Frame.Y + ny / 2, Frame.Width, Frame.Height);
            }

            // Pressed is darker (22,22,22). Hover and the resting default both use 78,78,78, so
            // hovering does not change the colour of the grey links.
            if (_mouseDown)
            {
                SetDefaultLook(NSColor.FromRgb(22, 22, 22));
            }
            else if (_mouseEntered)
            {
                SetDefaultLook(NSColor.FromRgb(78, 78, 78));
            }
            else
            {
                SetDefaultLook();
            }

            var options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;

            var area = new NSTrackingArea(new CGRect(Layer.Frame.Location.X, Layer.Frame.Location.Y, Layer.Frame.Width, Layer.Frame.Height), options, Self, null);
            if (_trackingArea != null)
                RemoveTrackingArea(_trackingArea);
            _trackingArea = area;
            AddTrackingArea(area);
        }

        /// <summary>
        ///     Mouse down event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void MouseDown(NSEvent theEvent)
        {
            // Only the first MouseDown applies the pressed colour.
            if (!_mouseDown)
            {
                _mouseDown = true;
                SetDefaultLook(NSColor.FromRgb(22, 22, 22));
            }
        }

        /// <summary>
        ///     Mouse up event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void MouseUp(NSEvent theEvent)
        {
            // Clears the pressed look before the hit test, so a release outside still restores the
            // normal colour.
            _mouseDown = false;
            SetDefaultLook();
            var location = theEvent.LocationInWindow;

            // The hit test needs the key window's content view. With no key window, no click is
            // raised.
            if (NSApplication.SharedApplication.KeyWindow != null)
            {
                var keyWindow = NSApplication.SharedApplication.KeyWindow.ContentView;
                var frame = Superview.ConvertRectToView(Frame, keyWindow);

                if (IsMouseInRect(location, frame))
                {
                    RaiseHyperLink_Clicked();
                }
            }
        }

        /// <summary>
        ///     Mouse entered event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (!_mouseEntered)
            {
                _mouseEntered = true;
                SetDefaultLook(NSColor.FromRgb(78, 78, 78));
                NeedsDisplay = true;
            }
            base.MouseEntered(theEvent);
        }

        /// <summary>
        ///     Mouse exited event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void MouseExited(NSEvent theEvent)
        {
            if (_mouseEntered)
            {
                _mouseEntered = false;
                SetDefaultLook(NSColor.FromRgb(78, 78, 78));
                NeedsDisplay = true;
            }
            base.MouseExited(theEvent);
        }

        /// <summary>
        ///     Sets default look.
        /// </summary>
        /// <param name="color">Color.</param>
        public virtual void SetDefaultLook(NSColor color = null)
        {
        }

        private void RaiseHyperLink_Clicked()
        {
            HyperLink_Click(this, EventArgs.Empty);
        }
    }
    #endregion

    #region HyperlinkText

    /// <summary>
    ///     Hyperlink text button.
    /// </summary>
    [Register("HyperlinkTextButton")]
    public class HyperlinkTextButton : NSButton
    {
        /// <summary>
        /// Only press state is tracked; this button has no hover colour.
        /// </summary>
        private bool _mouseDown;

        /// <summary>
        ///     Mouse click event.
        /// </summary>
        public EventHandler<EventArgs> HyperlinkTextButton_Click = delegate { };

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperlinkTextButton" /> class.
        /// </summary>
        public HyperlinkTextButton()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperlinkTextButton" /> class.
        /// </summary>
        /// <param name="frame">Frame.</param>
        public HyperlinkTextButton(CGRect frame)
            : base(frame)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperlinkTextButton" /> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public HyperlinkTextButton(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.HyperlinkTextButton" /> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public HyperlinkTextButton(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        ///     Resets the cursor rect.
        /// </summary>
        public override void ResetCursorRects()
        {
            AddCursorRect(Bounds, NSCursor.PointingHandCursor);
        }

        /// <summary>
        ///     View will draw event handler.
        /// </summary>
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            Bordered = false;
            // Reapplies the pressed colour on redraw so a redraw during a press does not drop it.
            if (_mouseDown)
            {
                SetDefaultLook(NSColor.FromRgb(51, 100, 200));
            }
            else
            {
                SetDefaultLook();
            }
        }

        /// <summary>
        ///     Mouse down event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void MouseDown(NSEvent theEvent)
        {
            // Unlike the hyperlink bases, this sets the pressed look on every MouseDown, even when
            // already pressed.
            _mouseDown = true;
            SetDefaultLook(NSColor.FromRgb(51, 100, 200));
        }

        /// <summary>
        ///     Mouse up event handler.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void MouseUp(NSEvent theEvent)
        {
            _mouseDown = false;
            SetDefaultLook();
            var location = theEvent.LocationInWindow;

            // Same hit test as the hyperlink bases: window coordinates compared with the frame
            // converted to the key window's content view.
            if (NSApplication.SharedApplication.KeyWindow != null)
            {
                var keyWindow = NSApplication.SharedApplication.KeyWindow.ContentView;
                var frame = Superview.ConvertRectToView(Frame, keyWindow);

                if (IsMouseInRect(location, frame))
                {
                    RaiseHyperLink_Clicked();
                }
            }
        }

        /// <summary>
        ///     Sets the default look.
        /// </summary>
        /// <param name="color">Color.</param>
        public virtual void SetDefaultLook(NSColor color = null)
        {
            var linkStr = new NSMutableAttributedString(Title);
            // An empty or null title gets no attributes and is set as an empty attributed title.
            if (!string.IsNullOrEmpty(Title))
            {
                if (color == null)
                {
                    // The resting link colour is 0,150,214. Pressed uses 51,100,200.
                    color = NSColor.FromRgb(0, 150, 214);
                }
                var range = new NSRange(0, linkStr.Length);
                linkStr.BeginEditing();
                linkStr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);
                linkStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(Font.FontName, Font.PointSize), range);

                linkStr.EndEditing();
            }
            AttributedTitle = linkStr;
        }

        private void RaiseHyperLink_Clicked()
        {
            HyperlinkTextButton_Click(this, EventArgs.Empty);
        }
    }

    /// <summary>
    ///     Click able image.
    /// </summary>
    [Register("IKClickableImage")]
    public class IKClickableImage : ImageKit.IKImageView, ImageKit.IIKImageEditPanelDataSource
    {
        /// <summary>
        /// _angle is in degrees and drives the zoom calculation. It only changes through
        /// UpdateRotation.
        /// </summary>
        private nfloat _angle;
        private bool _scaleToFit;
        /// <summary>
        /// Angle from the frame origin to the frame centre, and the distance between them (_hypo),
        /// used to move the layer so the image stays centred when rotated.
        /// </summary>
        private nfloat _origCentreAngle;
        private nfloat _hypo;
        /// <summary>
        /// Layer position captured when the image is set. Rotation offsets are measured from it.
        /// </summary>
        public nfloat _origLayerX;
        public nfloat _origLayerY;

        /// <summary>
        ///     Index.
        /// </summary>
        public nint Index { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="Gotham_CustomControls.IKClickableImage" /> scale to fit.
        /// </summary>
        /// <value><c>true</c> if scale to fit; otherwise, <c>false</c>.</value>
        public bool ScaleToFit
        {
            get
            {
                return _scaleToFit;
            }
            set
            {
                // The zoom is recalculated only when the value really changes.
                if (_scaleToFit != value)
                {
                    _scaleToFit = value;
                    UpdateZoomFactor();
                }
            }
        }

        /// <summary>
        ///     Gets the original image rect.
        /// </summary>
        /// <value>The original image rect.</value>
        public CGRect OriginalImageRect { get; private set; }

        /// <summary>
        ///     Mouse click event.
        /// </summary>
        public EventHandler Image_DoubleClick = delegate { };

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.IKClickableImage" /> class.
        /// </summary>
        public IKClickableImage()
        {
            Initialize();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.IKClickableImage" /> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public IKClickableImage(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.IKClickableImage" /> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public IKClickableImage(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
            WantsLayer = true;
            Autoresizes = true;
            _angle = 0;
            _scaleToFit = false;
            BackgroundColor = NSColor.WindowBackground;
            // Image double click has issues with onscreen keyboard on
            DoubleClickOpensImageEditPanel = false;
            var click = new NSClickGestureRecognizer(RaiseImage_DoubleClicked);
            // Two clicks are required, so single clicks pass through to the image view.
            click.NumberOfClicksRequired = 2;
            AddGestureRecognizer(click);
        }

        /// <summary>
        ///     Sets the image and properties.
        /// </summary>
        /// <returns>The image and properties.</returns>
        /// <param name="image">Image.</param>
        /// <param name="metaData">Meta data.</param>
        public void SetImageAndProperties(CGImage image, NSDictionary metaData)
        {
            // A null metadata dictionary is replaced by an empty one before it is passed on.
            SetImageimageProperties(image, metaData == null ? new NSDictionary() : metaData);

            // set image frame
            SetOriginalImageRect();
            UpdateZoomFactor();
            // Example: a 200x100 frame gives atan2(50, 100) ≈ 0.4636 rad, and _hypo = 50 /
            // sin(0.4636) ≈ 111.8, which is half the diagonal.
            _origCentreAngle = (nfloat)Math.Atan2((Frame.Height / 2), (Frame.Width / 2));
            _origLayerX = Layer.Position.X;
            _origLayerY = Layer.Position.Y;
            _hypo = Frame.Height / 2 / (nfloat)Math.Sin(_origCentreAngle);
        }

        /// <summary>
        ///     Rotates the right by degrees.
        /// </summary>
        /// <param name="degrees">Degrees.</param>
        public void RotateRightByDegrees(nfloat degrees)
        {
            // Right rotation is left rotation with the sign flipped, so positive degrees turn
            // counter-clockwise.
            RotateLeftByDegrees(-degrees);
        }

        /// <summary>
        ///     Rotates the left by degrees.
        /// </summary>
        /// <param name="degrees">Degrees.</param>
        public void RotateLeftByDegrees(nfloat degrees)
        {
            DisplayRotation(degrees);
        }

        private void DisplayRotation(nfloat degrees)
        {
            try
            {
                // A request within 0.1 degree of the current FrameRotation is skipped, so repeated
                // calls with the same angle do nothing.
                if (Math.Abs(FrameRotation - degrees) < 0.1)
                {
                    return;
                }
                UpdateRotation(degrees);
                if (Layer != null)
                {
                    // Moves the layer by the change in the centre's position after rotating around
                    // the origin, which keeps the centre fixed. At 0 degrees x and y are both 0,
                    // so the layer stays at its original position.
                    var radiansRot = degrees * Math.PI / 180;
                    var radiants = _origCentreAngle + radiansRot;
                    var y = _hypo * (nfloat)Math.Sin(radiants) - (Frame.Height / 2);
                    var x = _hypo * (nfloat)Math.Cos(radiants) - (Frame.Width / 2);
                    Layer.Position = new CGPoint(_origLayerX - x, _origLayerY - y);
                }
                LayoutSubtreeIfNeeded();
                NeedsDisplay = true;
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, so a failed rotation leaves the view as
                // it was when the error happened.
                Console.WriteLine("EXception {0}", ex.StackTrace);
            }
        }

        /// <summary>
        /// Captures the current frame and layer position as the new baseline, then offsets by
        /// -degrees, the opposite sign to DisplayRotation.
        /// </summary>
        public void UpdateLayerPosition(nfloat degrees)
        {
            _origCentreAngle = (nfloat)Math.Atan2((Frame.Height / 2), (Frame.Width / 2));
            _origLayerX = Layer.Position.X;
            _origLayerY = Layer.Position.Y;
            _hypo = Frame.Height / 2 / (nfloat)Math.Sin(_origCentreAngle);
            if (Layer != null)
            {
                var radiansRot = -degrees * Math.PI / 180;
                var radiants = _origCentreAngle + radiansRot;
                var y = _hypo * (nfloat)Math.Sin(radiants) - (Frame.Height / 2);
                var x = _hypo * (nfloat)Math.Cos(radiants) - (Frame.Width / 2);
                Layer.Position = new CGPoint(_origLayerX - x, _origLayerY - y);
            }
            NeedsDisplay = true;
        }

        private void UpdateRotation(nfloat degrees)
        {
            _angle = degrees;
            UpdateZoomFactor();
            FrameRotation = degrees;
        }

        /// <summary>
        /// With scale to fit, the zoom fits the bounding box of the rotated image. Example: a
        /// 400x300 image at 90 degrees fills 300x400, so zoom = min(rectW / 300, rectH / 400).
        /// </summary>
        private void UpdateZoomFactor()
        {
            if (Image == null)
            {
                return;
            }
            if (_scaleToFit)
            {
                var angleRadians = _angle * Math.PI / 180;
                var currWidth = Image.Width * Math.Abs(Math.Cos(angleRadians)) + Image.Height * Math.Abs(Math.Sin(angleRadians));
                var currheight = Image.Width * Math.Abs(Math.Sin(angleRadians)) + Image.Height * Math.Abs(Math.Cos(angleRadians));
                ZoomFactor = (nfloat)Math.Min(OriginalImageRect.Size.Width / currWidth, OriginalImageRect.Size.Height / currheight);
            }
            else
            {
                // Without scale to fit, rotation is ignored and the unrotated image is fitted into
                // OriginalImageRect.
                ZoomFactor = (nfloat)Math.Min(OriginalImageRect.Size.Width / Image.Width, OriginalImageRect.Size.Height / Image.Height);
            }
        }

        /// <summary>
        /// Letterboxes the image inside the frame while keeping its aspect ratio. Example: a
        /// 200x100 frame and a 400x400 image give factors 0.5 and 0.25, so the width becomes 100,
        /// centred at X + 50.
        /// </summary>
        private void SetOriginalImageRect()
        {
            nfloat wFactor = Frame.Width / Image.Width;
            nfloat hFactor = Frame.Height / Image.Height;
            nfloat bestX = Frame.X;
            nfloat bestY = Frame.Y;
            nfloat bestWidth = Frame.Width;
            nfloat bestHeight = Frame.Height;
            if (wFactor < hFactor)
            {
                bestX = Frame.X;
                bestHeight = Image.Height * wFactor;
                bestY = Frame.Y + ((Frame.Height - bestHeight) / 2);
            }
            else
            {
                bestWidth = Image.Width * hFactor;
                bestX = Frame.X + ((Frame.Width - bestWidth) / 2);
                bestY = Frame.Y;
            }
            OriginalImageRect = new CGRect(bestX, bestY, bestWidth, bestHeight);
        }

        /// <summary>
        ///     Rotateds the image.
        /// </summary>
        /// <returns>The image.</returns>
        public CGImage RotatedImage()
        {
            try
            {
                // RotationAngle is set only for the copy and always reset to 0 before returning,
                // so the view is shown unrotated afterwards.
                nfloat angleRadians = (nfloat)(_angle * Math.PI / 180);
                CGImage img;
                if (_scaleToFit)
                {
                    using (Image.Clone())
                    {
                        var realWidth = Image.Width;
                        var realHeight = Image.Height;
                        RotationAngle = angleRadians;
                        // 8 bits per component and 4 bytes per pixel, matching premultiplied ARGB
                        // in generic RGB.
                        using (var rotatedContext = new CGBitmapContext(null, realWidth, realHeight, 8, realWidth * 4, CGColorSpace.CreateGenericRgb(), CGImageAlphaInfo.PremultipliedFirst))
                        {
                            nint topX = 0, topY = 0;
                            // Chooses which side limits the drawn size, and centres the image on
                            // the other axis by topX or topY.
                            if ((Image.Width / Image.Height) > (realWidth / realHeight))
                            {
                                //limit to hWidth
                                var newHeight = realWidth * Image.Height / Image.Width;
                                topY = (realHeight - newHeight) / 2;
                                realHeight = newHeight;
                            }
                            else
                            {
                                var newWidth = realHeight * Image.Width / Image.Height;
                                topX = (realWidth - newWidth) / 2;
                                realWidth = newWidth;
                            }
                            rotatedContext.DrawImage(new CGRect(topX, topY, realWidth, realHeight), Image);
                            img = rotatedContext.ToImage();
                        }
                    }
                }
                else
                {
                    RotationAngle = angleRadians;
                    img = Image.Clone();
                }

                RotationAngle = 0;
                return img;
            }
            catch (Exception)
            {
                // Any failure returns null, so callers must handle a missing image.
                return null;
            }
        }

        private void RaiseImage_DoubleClicked()
        {
            Image_DoubleClick(this, EventArgs.Empty);
        }
    }

    /// <summary>
    ///     Clickable image data source.
    /// </summary>
    public class IKClickableImageDataSource : ImageKit.IKImageEditPanelDataSource
    {
        private IKClickableImage _imageView;
        /// <summary>
        /// Initializes a new instance of the <see cref="Gotham_CustomControls.IKClickableImageDataSource"/> class.
        /// </summary>
        /// <param name="imageView">Image view.</param>
        public IKClickableImageDataSource(IKClickableImage imageView)
        {
            _imageView = imageView;
        }

        /// <summary>
        ///     Image.
        /// </summary>
        public override CGImage Image
        {
            get
            {
                return _imageView.Image;
            }
        }

        /// <summary>
        ///     Sets image and properties.
        /// </summary>
        /// <returns>Image and properties.</returns>
        /// <param name="image">Image.</param>
        /// <param name="metaData">Meta data.</param>
        public override void SetImageAndProperties(CGImage image, NSDictionary metaData)
        {
            // Null metadata becomes an empty dictionary, as in
            // IKClickableImage.SetImageAndProperties.
            _imageView.SetImageimageProperties(image, metaData == null ? new NSDictionary() : metaData);
        }
    }
    #endregion

    #region Message box

    /// <summary>
    ///     Message box view.
    /// </summary>
    [Register("MsgBoxView")]
    public class MsgBoxView : NSView
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.MsgBoxView" /> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public MsgBoxView(IntPtr handle)
            : base(handle)
        {
                Initialize();
            }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.MsgBoxView" /> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public MsgBoxView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }

    /// <summary>
    ///     Message box view controller.
    /// </summary>
    [Register("MsgBoxViewController")]
    public class MsgBoxViewController : NSViewController
    {
        private NSViewController _presentor;
        private string _msgBoxTitle;
        private string _msgBoxText;

        /// <summary>
        ///     Presentor for the Message Box.
        /// </summary>
        public NSViewController Presentor
        {
            get
            {
                return _presentor;
            }
            set
            {
                _presentor = value;
            }
        }

        /// <summary>
        ///     Message box display title.
        /// </summary>
        [Export("MsgBoxTitle")]
        public string MsgBoxTitle
        {
            get
            {
                return _msgBoxTitle;
            }
            set
            {
                // Will and DidChangeValue raise key-value notifications so bindings to MsgBoxTitle
                // refresh.
                WillChangeValue("MsgBoxTitle");
                _msgBoxTitle = value;
                DidChangeValue("MsgBoxTitle");
            }
        }

        /// <summary>
        ///     Message box display text.
        /// </summary>
        [Export("MsgBoxText")]
        public string MsgBoxText
        {
            get
            {
                return _msgBoxText;
            }
            set
            {
                // Raises the same notifications for MsgBoxText so bound text fields update.
                WillChangeValue("MsgBoxText");
                _msgBoxText = value;
                DidChangeValue("MsgBoxText");
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.MsgBoxViewController" /> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public MsgBoxViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.MsgBoxViewController" /> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public MsgBoxViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Gotham_CustomControls.MsgBoxViewController" /> class.
        /// </summary>
        public MsgBoxViewController()
            : base("MsgBoxView", NSBundle.MainBundle)
        {
            Initialize();
        }

        private void Initialize()
        {
            
        }

        /// <summary>
        ///     View did load event handler.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // A layer is needed before its background colour can be set.
            View.WantsLayer = true;

            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        /// <summary>
        ///     View will appear event handler.
        /// </summary>
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Lays the view out first so the preferred content size reflects the final frame.
            View.LayoutSubtreeIfNeeded();
            PreferredContentSize = View.Frame.Size;
        }

        /// <summary>
        ///     Gets the view.
        /// </summary>
        /// <value>The view.</value>
        public new MsgBoxView View
        {
            get
            {
                // The cast throws if the nib's view is not a MsgBoxView.
                return (MsgBoxView)base.View;
            }
        }

        /// <summary>
        ///    On OK button clicked event handler
        /// </summary>
        /// <param name="sender">Sender.</param>
        #pragma warning disable 0612
        #pragma warning disable 0618
        [Action("OnOk_Click:")]
        private void OnOk_Click(NSObject sender)
        {
            //dismiss message
            Presentor.DismissViewController(this);
        }
        #pragma warning restore 612
        #pragma warning restore 618

        private void ReleaseDesignerOutlets()
        {

        }
    }
    #endregion

    #region NonGradientSegmentedControl
    /// <summary>
    ///     non gradient segmented control as custom in segmented control in default style.
    /// </summary>
    [Register("NonGradientSegmentedControl")]
    public class NonGradientSegmentedControl : AppKit.NSSegmentedControl
    {
        public NonGradientSegmentedControl()
        {
            Initialize();

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Gotham_CustomControls.NonGradientSegmentedControl"/> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public NonGradientSegmentedControl(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }
        /// <summary>Initializes a new instance of the <see cref="Gotham_CustomControls.NonGradientSegmentedControl"/> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public NonGradientSegmentedControl(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }
         
        private void Initialize()
        {
            // The filter is added once, from every constructor.
            AddFilter();
           
        }

        /// <summary>
        /// This function is invoked before drawing the view
        /// </summary>
        public override void ViewWillDraw()
        {
            // Layer styling is reapplied on every draw, so changes made elsewhere to these layer
            // properties are overwritten.
            this.WantsLayer = true;
            this.Layer.CornerRadius = 3;
            this.Layer.BackgroundColor = NSColor.FromRgb(255, 255, 255).CGColor;
            // A zero radius with a tiny offset gives a hard, nearly flush shadow edge.
            this.Layer.ShadowOffset = new CGSize(0.05f, 0.05f);
            this.Layer.ShadowColor = NSColor.FromRgba(0, 0, 0, 0.2f).CGColor;
            this.Layer.BorderColor = NSColor.FromRgba(0, 0, 0, 0.15f).CGColor;
            this.Layer.ShadowOpacity = 0.3f;
            this.Layer.ShadowRadius = 0f;
            // Not masking to bounds lets the shadow draw outside the rounded corners.
            this.Layer.MasksToBounds = false;
            this.Font = NSFont.FromFontName("HPSimplified-Regular", 13);
        }
        /// <summary>
        /// Designing of selected segment is done here.
        /// </summary>
        private void AddFilter()
        {
            // set selected tab color
            CoreImage.CIFilter falseColor = CoreImage.CIFilter.FromName("CIFalseColor");

            falseColor.SetDefaults();
            falseColor.SetValueForKey(new CoreImage.CIColor(NSColor.FromRgb(9,148,221)), new Foundation.NSString("inputColor0"));
            falseColor.SetValueForKey(new CoreImage.CIColor(NSColor.Clear), new Foundation.NSString("inputColor1"));

            this.ContentFilters = new CoreImage.CIFilter[] { falseColor };
            
        }
    
    }
    /// <summary>
    /// Non gradient segmented cell.
    /// </summary>
    [Register("NonGradientSegmentedCell")]
    public class NonGradientSegmentedCell : NSSegmentedCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Gotham_CustomControls.NonGradientSegmentedCell"/> class.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public NonGradientSegmentedCell(IntPtr handle):base(handle)
        {
            Initialize();
        }

        /// <summary>Initializes a new instance of the <see cref="Gotham_CustomControls.NonGradientSegmentedCell"/> class.
        /// </summary>
        /// <param name="coder">Coder.</param>
        [Export("initWithCoder:")]
        public NonGradientSegmentedCell(NSCoder coder): base(coder)
        {
            Initialize();
        } 
        /// <summary>
        /// Initializes a new instance of the <see cref="Gotham_CustomControls.NonGradientSegmentedCell"/> class.
        /// </summary>
        public NonGradientSegmentedCell()
        {
            Initialize();
        }

        private void Initialize()
        {



        }



    }
    #endregion    
}
