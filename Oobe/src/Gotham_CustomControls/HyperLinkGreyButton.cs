/*
 * Grey, underlined link button. It rebuilds the title as an attributed string with one colour
 * applied to both the text and its underline, tail truncation, and the button's current font. When
 * null is passed, the hook falls back to its resting grey.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
namespace Gotham_CustomControls
{
    [Register("HyperLinkGreyButton")]
    public class HyperLinkGreyButton : HyperLinkGreyBase
    {
        #region constructors

        public HyperLinkGreyButton()
        {
            
        }

        public HyperLinkGreyButton(IntPtr handle) : base(handle)
        {

        }

        [Export("initWithCoder:")]
        public HyperLinkGreyButton(NSCoder coder) : base(coder)
        {

        }

        #endregion

        #region methods

        /// <summary>
        /// This is called by the base class on every draw, press, hover and release. The color
        /// argument selects the state look, and null means the resting look.
        /// </summary>
        public override void SetDefaultLook(NSColor color = null)
        {
            NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
            // Tail truncation cuts an overlong title with an ellipsis instead of wrapping it.
            paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;

            NSMutableAttributedString hyperlinkString = new NSMutableAttributedString(this.Title);
            if (color == null)
            {
                color = NSColor.FromRgb(78, 78, 78);//dark black
            }

            // The range covers the whole title, so every character gets each attribute below.
            var range = new NSRange(0, hyperlinkString.Length);
            hyperlinkString.BeginEditing();
            hyperlinkString.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);
            hyperlinkString.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, range);
            var num = NSNumber.FromInt32((int)NSUnderlineStyle.Single);
            hyperlinkString.AddAttribute(NSStringAttributeKey.UnderlineStyle, num, range);
            // The underline is given the same colour as the text, so both change together across
            // states.
            hyperlinkString.AddAttribute(NSStringAttributeKey.UnderlineColor, color, range);
            // The button's own font is reapplied explicitly, because an attributed title uses its
            // attributes instead of the control's Font.
            hyperlinkString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(this.Font.FontName, this.Font.PointSize), range);
            hyperlinkString.EndEditing();

            this.AttributedTitle = hyperlinkString;


        }
     

        #endregion

    }
}
