/*
 * Provides AppKit views, buttons and cells that give the setup screens a shared look. The set
 * includes a transparent web view that loads HTML strings and routes link clicks back into C#, and
 * layer-backed buttons restyled on every ViewWillDraw pass. It also has a checkbox, a scroll view
 * flag, a right-click gesture recognizer, and hyperlink buttons whose SetDefaultLook builds the
 * attributed title. The registered classes are exported to Objective-C under their own names, so
 * storyboards can create them through initWithCoder:. The buttons rebuild AttributedTitle from
 * Title on each draw, so a Title change appears on the next draw. The web view's link callbacks
 * work only after SetWebViewContent has put the view into the page's window object and the load
 * has finished.
 */
using System;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using WebKit;
using Gotham_Mac;

namespace Gotham_CustomControls
{
    /// <summary>
    /// A WebView that draws no background and, after each load, injects a script that turns every
    /// anchor into a white underlined link reporting its id, and for real links its URL, back to
    /// C#.
    /// </summary>
    [RegisterAttribute("EmbeddedWhiteLinksWebView")]
    public class EmbeddedWhiteLinksWebView : WebView
    {
        /// <summary>
        /// Starts with an empty delegate, so RaiseLinkIdEvent can invoke it with no null check even
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler<LinkIdEventArgs> LinkIdEvent = (object sender, LinkIdEventArgs e) => { };

        public EmbeddedWhiteLinksWebView()
        {
            this.Initialize();
        }

        public EmbeddedWhiteLinksWebView(IntPtr handle)
            : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public EmbeddedWhiteLinksWebView(NSCoder coder)
            : base(coder)
        {
            this.Initialize();
        }

        void Initialize()
        {
            // With no background drawn, the page shows over whatever lies behind the view; the
            // injected script makes the text white so it reads on that backdrop.
            DrawsBackground = false;
        }

        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            // WebKit's script bridge asks this for each selector a page script tries to call, and
            // returning false exposes it. Only showMessage:, showMessageNS: and alert: pass; every
            // other selector stays hidden. In JavaScript the colon becomes an underscore, which is
            // why the injected script calls showMessage_ and showMessageNS_.
            if (aSelector.Name == "showMessage:" || aSelector.Name == "showMessageNS:")
            {
                return false;
            }
            if (aSelector.Name == "alert:")
            {
                return false;
            }

            return true;
        }

        [Export("showMessage:")]
        public void ShowMessage(NSString url)
        {
            // Receives a link's href from its onclick handler and hands it to NSWorkspace, so the
            // URL opens in the system's default handler instead of inside this view.
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl((string)url));
        }

        [Export("showMessageNS:")]
        public void ShowMessageNS(NSString id)
        {
            // Receives the anchor's id from its onclick handler; the DOM id property is an empty
            // string when the anchor has no id attribute, so subscribers can get "".
            this.RaiseLinkIdEvent((string)id);
        }

        /// <summary>
        /// Loads the given HTML, exposes this object to the page's scripts, and hooks ChangeColor
        /// to the end of loading; the styling can only happen after the DOM exists.
        /// </summary>
        public void SetWebViewContent(string content)
        {
            // Translations to RTL languages require divs around the content in the browser because they have Bidirectional RTL text.
            if (UILayoutUtils.UILayoutIsRTL())
            {
                // Only bare fragments are wrapped. A string containing an html tag, checked in
                // all-lowercase or all-uppercase only, is left as is, so a full document keeps its
                // own root element.
                if (!content.Contains("<html>") && !content.Contains("<HTML>"))
                    content = "<div dir=\"rtl\">" + content + "</div>";
            }
            // Each CR LF pair becomes a break tag, so "a\r\nb" turns into "a</br>b"; a lone \n or
            // \r does not match and passes through unchanged.
            content = Regex.Replace(content, "\\r\\n", "</br>");
            MainFrame.LoadHtmlString(content, null);

            // This key becomes window.EmbeddedWhiteLinksWebView in the page, the exact name the
            // onclick handlers written by ChangeColor call into.
            WindowScriptObject.SetValueForKey(this, (NSString)"EmbeddedWhiteLinksWebView");
            // ChangeColor is deferred to FinishedLoad because the anchors it rewrites are not in
            // the DOM until the HTML string has loaded.
            FinishedLoad += (object sender, WebFrameEventArgs e) => { ChangeColor(); };
        }

        /// <summary>
        /// Styles the loaded page by script: the body gets 14px centred white text in the custom
        /// font, and every anchor is rewritten as a clickable white link.
        /// </summary>
        void ChangeColor()
        {
            WebScriptObject windowScript = WindowScriptObject;
            // Anchors whose href is non-empty report their id and then their URL, and return false
            // so the page does not navigate itself. Anchors with no href attribute report only
            // their id and have their text italicised. Anchors with an href attribute whose value
            // is empty get no onclick. All anchors get underline, pointer cursor and white colour.
            String scriptOuput = "\n" +
                "\t\t\tdocument.getElementsByTagName('body')[0].setAttribute(\"style\", \"font-size: 14px; font-family:HPSimplified-Regular; text-align: center; color:white;\");\n" +
                "\t\t\tvar links = document.getElementsByTagName('a');\n" +
                "\t\t\tvar i;\n" +
                "\t\t\tfor (i = 0; i < links.length; i++)\n" +
                "\t\t\t{\n" +
                "\t\t\t\tif(links[i].hasAttribute('href'))\n" +
                "\t\t\t\t{\n" +
                "\t\t\t\t\tif(links[i].href != '')\n" +
                "\t\t\t\t\t{\n" +
                "\t\t\t\t\t\tlinks[i].setAttribute('onclick','window.EmbeddedWhiteLinksWebView.showMessageNS_(\"'+links[i].id+'\");window.EmbeddedWhiteLinksWebView.showMessage_(\"'+links[i].href+'\");return false;'); \n" +
                "\t\t\t\t\t}\n" +
                "\t\t\t\t}\n" +
                "\t\t\t\telse\n" +
                "\t\t\t\t{\n" +
                "\t\t\t\t\tlinks[i].setAttribute('onclick','window.EmbeddedWhiteLinksWebView.showMessageNS_(\"'+links[i].id+'\");');\n" +
                "\t\t\t\t\tlinks[i].innerHTML = links[i].innerHTML.italics()\n" +
                "\t\t\t\t}\t\n" +
                "\t\t\t\tlinks[i].style.textDecoration = 'underline';\n" +
                "\t\t\t\tlinks[i].style.cursor = 'pointer';\t\n" +
                "\t\t\t\tlinks[i].style.color = 'white';\t\n" +
                "\n" +
                "\t\t\t}";

            // The script's return value is not used; only its side effects on the DOM matter.
            windowScript.EvaluateWebScript(scriptOuput);
        }
        /// <summary>
        /// Public, so other code can raise the same LinkIdEvent that a link click raises through
        /// ShowMessageNS.
        /// </summary>
        public void RaiseLinkIdEvent(string id)
        {
            LinkIdEvent(this, new LinkIdEventArgs(id));
        }
    }

    /// <summary>
    /// A rounded, bordered, filled box. Only the initWithCoder: constructor is declared, so
    /// instances come from unarchiving a storyboard or nib.
    /// </summary>
    [RegisterAttribute("GrayCustomBoxView")]
    public class GrayCustomBoxView : NSView
    {
        [Export("initWithCoder:")]
        public GrayCustomBoxView(NSCoder coder)
            :base(coder)
        {
            this.Initialize();
        }

        void Initialize()
        {
            // WantsLayer is set first so that Layer exists before its properties are assigned
            // below.
            WantsLayer = true;
            Layer.CornerRadius = 5;
            // Clipping to bounds keeps subviews inside the rounded corners.
            Layer.MasksToBounds = true;
            Layer.BorderColor = NSColor.FromRgb(225, 225, 225).CGColor;
            Layer.BorderWidth = 2;
            Layer.BackgroundColor = NSColor.FromRgb(245, 245, 245).CGColor;
        }
    }

    /// <summary>
    /// A button cell whose highlighting paints the hosting view's layer instead of drawing the
    /// standard highlight.
    /// </summary>
    [Register("GreyButtonWithTextCell")]
    public class GreyButtonWithTextCell : NSButtonCell
    {
        public GreyButtonWithTextCell()
        {

        }

        public GreyButtonWithTextCell(IntPtr handle)
            : base(handle)
        {

        }

        [Export("initWithCoder:")]
        public GreyButtonWithTextCell(NSCoder coder)
            : base(coder)
        {

        }

        /// <summary>
        /// Does not call the base method. It assigns one fixed colour to the view's layer whatever
        /// the value of highlight, and nothing in this cell sets a different colour back.
        /// </summary>
        public override void Highlight(bool highlight, CGRect withFrame, NSView inView)
        {
            inView.WantsLayer = true;
            inView.Layer.BackgroundColor = NSColor.FromRgb(123, 123, 123).CGColor;
        }
    }

    /// <summary>
    /// A borderless grey button with a drop shadow and a bold white centred title, all reapplied
    /// before every draw.
    /// </summary>
    [RegisterAttribute("GreyButtonWithText")]
    public class GreyButtonWithText : NSButton
    {
        public GreyButtonWithText()
        {
            this.Initialize();
        }

        public GreyButtonWithText(CGRect frame)
            : base(frame)
        {
            this.Initialize();
        }

        public GreyButtonWithText(IntPtr handle)
            : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public GreyButtonWithText(NSCoder coder)
            : base(coder)
        {
            this.Initialize();
        }

        void Initialize()
        {
            
        }

        /// <summary>
        /// Running on each draw pass lets the corner radius follow the current frame height and the
        /// title follow the current Title and font size.
        /// </summary>
        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            this.WantsLayer = true;
            // Radius by height: a 40-point button gets 12, a 30-point one gets 8, and a 25-point
            // one gets 5, since 25 is not greater than 25.
            if (Frame.Height >= 35)
            {
                this.Layer.CornerRadius = 12;
            }
            else if (Frame.Height > 25)
            {
                this.Layer.CornerRadius = 8;
            }
            else
            {
                this.Layer.CornerRadius = 5;
            }
            // Turning off the bezel lets the layer's background, corners and shadow be what the
            // user sees.
            this.Bordered = false;
            this.Layer.BackgroundColor = NSColor.FromRgb(138, 138, 138).CGColor;
            this.Layer.ShadowOffset = new CGSize(3, 3);
            this.Layer.ShadowColor = NSColor.LightGray.CGColor;
            this.Layer.ShadowOpacity = 0.3f;
            this.Layer.ShadowRadius = 0;
            // The layer must not clip, or the shadow offset by 3 points would be cut off at the
            // bounds.
            this.Layer.MasksToBounds = false;

            // An empty or null Title leaves AttributedTitle as it was. Otherwise the title is
            // rebuilt in bold, in the custom font at the button's current point size, white and
            // centred.
            if (!string.IsNullOrEmpty(this.Title))
            {
                NSMutableAttributedString str = new NSMutableAttributedString(this.Title);
                var length = str.Length;
                var range = new NSRange(0, length);
                str.ApplyFontTraits(NSFontTraitMask.Bold, range);
                str.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", this.Font.PointSize), range);
                str.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.White, range);
                var textAlignment = new NSMutableParagraphStyle();
                textAlignment.Alignment = NSTextAlignment.Center;
                str.AddAttribute(NSStringAttributeKey.ParagraphStyle, textAlignment, range);
                this.AttributedTitle = str;
            }
        }
    }

    /// <summary>
    /// Same shape rules as GreyButtonWithText but with no shadow and a dark grey title. The class
    /// never reads or sets Enabled; it only changes the look.
    /// </summary>
    [RegisterAttribute("GreyDisabledButtonWithText")]
    public class GreyDisabledButtonWithText : NSButton
    {
        public GreyDisabledButtonWithText()
        {
            this.Initialize();
        }

        public GreyDisabledButtonWithText(CGRect frame)
            : base(frame)
        {
            this.Initialize();
        }

        public GreyDisabledButtonWithText(IntPtr handle)
            : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public GreyDisabledButtonWithText(NSCoder coder)
            : base(coder)
        {
            this.Initialize();
        }

        void Initialize()
        {

        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            this.WantsLayer = true;
            if (Frame.Height >= 35)
            {
                this.Layer.CornerRadius = 12;
            }
            else if (Frame.Height > 25)
            {
                this.Layer.CornerRadius = 8;
            }
            else
            {
                this.Layer.CornerRadius = 5;
            }
            this.Bordered = false;
            this.Layer.BackgroundColor = NSColor.FromRgb(138, 138, 138).CGColor;
            this.Layer.MasksToBounds = false;

            if (!string.IsNullOrEmpty(this.Title))
            {
                NSMutableAttributedString str = new NSMutableAttributedString(this.Title);
                var length = str.Length;
                var range = new NSRange(0, length);
                // The title gets the same bold, custom-font, centred treatment as the enabled
                // button, differing only in its dark grey colour.
                str.ApplyFontTraits(NSFontTraitMask.Bold, range);
                str.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", this.Font.PointSize), range);
                str.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.DarkGray, range);
                var textAlignment = new NSMutableParagraphStyle();
                textAlignment.Alignment = NSTextAlignment.Center;
                str.AddAttribute(NSStringAttributeKey.ParagraphStyle, textAlignment, range);
                this.AttributedTitle = str;
            }
        }
    }

    /// <summary>
    /// A transparent button with a grey one-point border, shadow and grey title, whose layer is
    /// widened to fit the title on each draw.
    /// </summary>
    [RegisterAttribute("BorderedButtonWithGrayText")]
    public class BorderedButtonWithGrayText : NSButton
    {
        public BorderedButtonWithGrayText()
        {
            this.Initialize();
        }

        public BorderedButtonWithGrayText(CGRect frame)
            : base(frame)
        {
            this.Initialize();
        }

        public BorderedButtonWithGrayText(IntPtr handle)
            : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public BorderedButtonWithGrayText(NSCoder coder)
            : base(coder)
        {
            this.Initialize();
        }

        void Initialize()
        {

        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            this.WantsLayer = true;
            this.Layer.ShadowOffset = new CGSize(3, 3);
            this.Layer.ShadowColor = NSColor.LightGray.CGColor;
            this.Layer.ShadowOpacity = 0.3f;
            this.Layer.ShadowRadius = 0;
            this.Layer.MasksToBounds = false;

            this.Layer.BackgroundColor = NSColor.Clear.CGColor;
            this.Layer.BorderColor = NSColor.Gray.CGColor;
            this.Layer.BorderWidth = 1;

            // Same thresholds as the grey buttons: at least 35 gives 12, above 25 gives 8,
            // anything else gives 5.
            if (Frame.Height >= 35)
            {
                this.Layer.CornerRadius = 12;
            }
            else if (Frame.Height > 25)
            {
                this.Layer.CornerRadius = 8;
            }
            else
            {
                this.Layer.CornerRadius = 5;
            }

            if (!string.IsNullOrEmpty(this.Title))
            {
                NSMutableAttributedString str = new NSMutableAttributedString(this.Title);
                var length = str.Length;
                var range = new NSRange(0, length);
                str.ApplyFontTraits(NSFontTraitMask.Unbold, range);
                str.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", this.Font.PointSize), range);
                str.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Gray, range);
                var textAlignment = new NSMutableParagraphStyle();
                textAlignment.Alignment = NSTextAlignment.Center;
                str.AddAttribute(NSStringAttributeKey.ParagraphStyle, textAlignment, range);
                this.AttributedTitle = str;

                // The measured width of the styled title drives the layer width below, so it is
                // taken after font and traits are applied.
                var size = str.Size;

                // Adds 14 points of padding, then enforces a 100-point minimum. A 60-point title
                // gives 74 and is raised to 100, while a 120-point title gives 134.
                var paddedWidth = size.Width + 14;

                this.AttributedTitle = str;
                if (paddedWidth < 100)
                {
                    paddedWidth = 100;
                }

                this.Alignment = NSTextAlignment.Center;

                // Only the layer's frame is resized, keeping its origin and height; the view's
                // Frame is not changed here.
                this.Layer.Frame = new CGRect(Layer.Frame.Location, new CGSize(paddedWidth, Layer.Frame.Height));
            }
        }
    }

    /// <summary>
    /// Registered under its own name; its Highlight simply defers to the base, so it behaves like a
    /// plain NSButtonCell.
    /// </summary>
    [Register("GreySquareButtonWithTextCell")]
    public class GreySquareButtonWithTextCell : NSButtonCell
    {
        public GreySquareButtonWithTextCell()
        {

        }

        public GreySquareButtonWithTextCell(IntPtr handle)
            : base(handle)
        {

        }

        [Export("initWithCoder:")]
        public GreySquareButtonWithTextCell(NSCoder coder)
            : base(coder)
        {

        }

        public override void Highlight(bool highlight, CGRect withFrame, NSView inView)
        {
            base.Highlight(highlight, withFrame, inView);
        }
    }

    /// <summary>
    /// A white square button whose first title character is drawn in a glyph font and the rest in
    /// the text font. Its background colour follows the mouse through a tracking area rebuilt on
    /// each draw.
    /// </summary>
    [RegisterAttribute("GreySquareButtonWithText")]
    public class GreySquareButtonWithText : NSButton
    {
        public GreySquareButtonWithText()
        {
            this.Initialize();
        }

        public GreySquareButtonWithText(CGRect frame)
            : base(frame)
        {
            this.Initialize();
        }

        public GreySquareButtonWithText(IntPtr handle)
            : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public GreySquareButtonWithText(NSCoder coder)
            : base(coder)
        {
            //Will be invoked when called from Storyboard…
            this.Initialize();
        }

        /// <summary>
        /// Kept between draws so each ViewWillDraw can remove the area it added last time before
        /// adding a new one.
        /// </summary>
        NSTrackingArea trackingArea;

        void Initialize()
        {
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            this.WantsLayer = true;
            this.Bordered = false;
            this.Layer.BackgroundColor = NSColor.White.CGColor;
            // The title colour is chosen from Enabled at draw time, so enabling or disabling the
            // button shows after the next draw.
            var titleColor = this.Enabled ? NSColor.FromRgb(78, 78, 78) : NSColor.FromRgb(188, 188, 188);
            if (!string.IsNullOrEmpty(this.Title))
            {
                NSMutableAttributedString str = new NSMutableAttributedString(this.Title);
                var length = str.Length;
                var range = new NSRange(0, length);
                // The first character gets the 20-point glyph font and the rest the 13-point text
                // font. For the title "Xabc", length 4 gives range1 (0,1) and range2 (1,3); a
                // one-character title gives range2 (1,0).
                var range1 = new NSRange(0, 1);
                var range2 = new NSRange(1, length - 1);
                str.ApplyFontTraits(NSFontTraitMask.Unbold, range);
                str.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", 20), range1);
                str.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 13), range2);
                str.AddAttribute(NSStringAttributeKey.ForegroundColor, titleColor, range);
                var textAlignment = new NSMutableParagraphStyle();
                textAlignment.Alignment = NSTextAlignment.Center;
                // The title is cut at the tail with an ellipsis when it is wider than the button,
                // instead of wrapping.
                textAlignment.LineBreakMode = NSLineBreakMode.ByTruncatingTail;
                str.AddAttribute(NSStringAttributeKey.ParagraphStyle, textAlignment, range);
                this.AttributedTitle = str;
            }

            NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow | NSTrackingAreaOptions.InVisibleRect;
            // With InVisibleRect, AppKit ignores the rectangle passed here and keeps the area
            // matched to the visible rect. The area added by the previous draw is replaced.
            if (trackingArea != null)
                RemoveTrackingArea(trackingArea);
            // The owner is this view, so AppKit delivers the enter, exit and move events to the
            // overrides below. ActiveInKeyWindow means they arrive only while the window is key.
            trackingArea = new NSTrackingArea(new CGRect(Layer.Frame.Location.X, Layer.Frame.Location.Y, Layer.Frame.Width, Layer.Frame.Height), options, this.Self, null);
            AddTrackingArea(trackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);

            // Each mouse handler changes the background only when enabled: enter and release give
            // the hover colour, press gives the pressed colour, and exit restores white. A
            // disabled button keeps whatever colour it has.
            if (this.Enabled)
            {
                this.Layer.BackgroundColor = NSColor.FromRgb(0, 179, 227).CGColor;
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);

            if (this.Enabled)
            {
                this.Layer.BackgroundColor = NSColor.White.CGColor;
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            if (this.Enabled)
            {
                this.Layer.BackgroundColor = NSColor.FromRgb(17, 89, 160).CGColor;
            }
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);

            if (this.Enabled)
            {
                this.Layer.BackgroundColor = NSColor.FromRgb(0, 179, 227).CGColor;
            }
        }
    }

    /// <summary>
    /// Registered under its own name and declaring only constructors, so it behaves as a plain
    /// NSButtonCell.
    /// </summary>
    [RegisterAttribute("CheckBoxWithTextCell")]
    public class CheckBoxWithTextCell : NSButtonCell
    {
        public CheckBoxWithTextCell()
        {

        }

        public CheckBoxWithTextCell(IntPtr handle)
            : base(handle)
        {

        }

        [Export("initWithCoder:")]
        public CheckBoxWithTextCell(NSCoder coder)
            : base(coder)
        {

        }
    }

    /// <summary>
    /// A button whose title is restyled before every draw; its button type and state are not
    /// touched here.
    /// </summary>
    [RegisterAttribute("CheckBoxWithText")]
    public class CheckBoxWithText : NSButton
    {
        public CheckBoxWithText()
        {
            this.Initialize();
        }

        public CheckBoxWithText(CGRect frame)
            : base(frame)
        {
            this.Initialize();
        }

        public CheckBoxWithText(IntPtr handle)
            : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public CheckBoxWithText(NSCoder coder)
            : base(coder)
        {
            //Will be invoked when called from Storyboard…
            this.Initialize();
        }

        void Initialize()
        {
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();

            // An empty Title is left alone. Otherwise the text gets the 14-point custom font in a
            // fixed grey, left-aligned so it sits next to the checkbox.
            if (!string.IsNullOrEmpty(this.Title))
            {
                NSMutableAttributedString str = new NSMutableAttributedString(this.Title);
                var length = str.Length;
                var range = new NSRange(0, length);
                str.ApplyFontTraits(NSFontTraitMask.Unbold, range);
                str.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPSimplified-Regular", 14), range);
                str.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.FromRgb(78, 78, 78), range);
                var textAlignment = new NSMutableParagraphStyle();
                textAlignment.Alignment = NSTextAlignment.Left;
                str.AddAttribute(NSStringAttributeKey.ParagraphStyle, textAlignment, range);
                this.AttributedTitle = str;
            }
        }
    }

    /// <summary>
    /// A scroll view carrying a ScrollingEnabled flag that both constructors set to true through
    /// Initialize.
    /// </summary>
    [RegisterAttribute("HandleScrollScrollView")]
    public class HandleScrollScrollView : NSScrollView
    {
        /// <summary>
        /// The public field and the property read and write the same value, so setting either one
        /// changes both.
        /// </summary>
        public bool _scrollingEnabled;
        public bool ScrollingEnabled
        {
            get
            {
                return _scrollingEnabled;
            }
            set
            {
                _scrollingEnabled = value;
            }
        }

        public HandleScrollScrollView(IntPtr handle)
            : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public HandleScrollScrollView(NSCoder coder)
            : base(coder)
        {
            this.Initialize();
        }

        void Initialize()
        {
            this.ScrollingEnabled = true;
        }
    }

    /// <summary>
    /// Raises DisplayHiddenFeature when the right mouse button is released with the Control and
    /// Option keys both held.
    /// </summary>
    public class HiddenFeatureGestureRecognizer : NSGestureRecognizer
    {
        public override void RightMouseUp(NSEvent mouseEvent)
        {
            base.RightMouseUp(mouseEvent);

            var keyModifiers = mouseEvent.ModifierFlags;
            // Both modifier bits must be set; other keys do not matter, so Control+Option+Shift
            // with a right-click still fires the event.
            if (((keyModifiers & NSEventModifierMask.ControlKeyMask) != 0) && ((keyModifiers & NSEventModifierMask.AlternateKeyMask) != 0))
            {
                DisplayHiddenFeature(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts with an empty delegate, so RightMouseUp can invoke it with no null check.
        /// </summary>
        public event EventHandler<EventArgs> DisplayHiddenFeature = (object sender, EventArgs e) => { };
    }

    [Register("HyperLinkButton")]
    public class HyperLinkButton : HyperLinkBase
    {
        public HyperLinkButton()
            : base()
        {
        }

        public HyperLinkButton(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public HyperLinkButton(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        /// Rebuilds the title in the given colour, or the default colour when null. The title is
        /// underlined in that same colour, truncated at the tail, and keeps the control's current
        /// font name and size.
        /// </summary>
        public override void SetDefaultLook(NSColor color = null)
        {
            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.LineBreakMode = NSLineBreakMode.ByTruncatingTail;

            var attrStr = new NSMutableAttributedString(this.Title);

            if (color == null)
            {
                color = NSColor.FromRgb(0, 150, 214);
            }
            var fullRange = new NSRange(0, attrStr.Length);
            // BeginEditing and EndEditing group the attribute changes, so the string handles them
            // as one edit.
            attrStr.BeginEditing();
            attrStr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, fullRange);
            var num = NSNumber.FromInt32((int)NSUnderlineStyle.Single);
            attrStr.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, fullRange);
            attrStr.AddAttribute(NSStringAttributeKey.UnderlineStyle, num, fullRange);
            attrStr.AddAttribute(NSStringAttributeKey.UnderlineColor, color, fullRange);
            attrStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(this.Font.FontName, this.Font.PointSize), fullRange);
            attrStr.EndEditing();
            this.AttributedTitle = attrStr;
        }
    }

    [Register("HyperLinkText")]
    public class HyperLinkText : HyperLinkBase
    {
        public HyperLinkText()
            : base()
        {
        }

        public HyperLinkText(IntPtr handle)
            : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public HyperLinkText(NSCoder coder)
            : base(coder)
        {
        }

        /// <summary>
        /// Like HyperLinkButton's look, with the same default colour and font, but with no
        /// underline and no truncation style.
        /// </summary>
        public override void SetDefaultLook(NSColor color = null)
        {
            var attrStr = new NSMutableAttributedString(this.Title);

            if (color == null)
            {
                color = NSColor.FromRgb(0, 150, 214);
            }
            var fullRange = new NSRange(0, attrStr.Length);
            attrStr.BeginEditing();
            attrStr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, fullRange);
            attrStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(this.Font.FontName, this.Font.PointSize), fullRange);
            attrStr.EndEditing();
            this.AttributedTitle = attrStr;
        }
    }

    /// <summary>
    /// A link whose title starts with one glyph character drawn larger than the text and lowered
    /// toward the text baseline.
    /// </summary>
    [Register("HyperLinkTextWithGlyph")]
    public class HyperLinkTextWithGlyph : HyperLinkBase
    {
        public HyperLinkTextWithGlyph()
            : base()
        {
        }

        public HyperLinkTextWithGlyph(IntPtr handle)
            : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public HyperLinkTextWithGlyph(NSCoder coder)
            : base(coder)
        {
        }

        public override void SetDefaultLook(NSColor color = null)
        {
            var attrStr = new NSMutableAttributedString(this.Title);

            // The default colour depends on the static HyperLinkBase.IsVeneerBlueNeeded flag; an
            // explicitly passed colour is used unchanged.
            if (color == null)
            {
                if (HyperLinkBase.IsVeneerBlueNeeded)
                {
                    color = NSColor.FromRgb(2, 122, 174);
                }
                else
                {
                    color = NSColor.FromRgb(0, 150, 214);
                }
            }

            var firstChar = new NSRange(0, 1);
            // The rest of the title, after the glyph character, keeps the control's own font.
            var fullRest = new NSRange(1, attrStr.Length - 1);
            // The glyph is 1.5 times the font size and is lowered by half the extra height plus 2.
            // A 12-point font gives an 18-point glyph and an offset of (18-12)/2+2 = 5, applied as
            // -5.
            var glyphSize = this.Font.PointSize * 1.5f;
            var baselineOffsetDouble = ((double)glyphSize - (double)this.Font.PointSize) / 2.0 + 2;

            attrStr.BeginEditing();
            attrStr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, firstChar);
            attrStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", glyphSize), firstChar);
            attrStr.AddAttribute(NSStringAttributeKey.BaselineOffset, new NSNumber(-baselineOffsetDouble), firstChar);
            attrStr.AddAttribute(NSStringAttributeKey.ForegroundColor, color, fullRest);
            attrStr.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(this.Font.FontName, this.Font.PointSize), fullRest);
            attrStr.EndEditing();
            this.AttributedTitle = attrStr;
            // SizeToFit resizes the control to the rebuilt title, since the larger glyph changes
            // its width and height.
            this.SizeToFit();
        }
    }
}
