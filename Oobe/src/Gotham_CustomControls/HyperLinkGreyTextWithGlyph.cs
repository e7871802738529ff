/*
 * Grey link whose first title character is drawn as an icon from a separate glyph font and the
 * rest as ordinary text. The glyph is enlarged and lowered so it sits level with the text, and the
 * button is resized to the result.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Gotham_CustomControls
{
    [Register("HyperLinkGreyTextWithGlyph")]
    public class HyperLinkGreyTextWithGlyph : HyperLinkGreyBase
    {
        #region constructors

        public HyperLinkGreyTextWithGlyph()
        {

        }

        public HyperLinkGreyTextWithGlyph(IntPtr handle) : base(handle)
        {

        }

        [Export("initWithCoder:")]
        public HyperLinkGreyTextWithGlyph(NSCoder coder) : base(coder)
        {

        }

        #endregion

        #region methods

        /// <summary>
        /// The title must be non-empty, because the glyph range is index 0 alone and the text range
        /// runs from index 1 to the end.
        /// </summary>
        public override void SetDefaultLook(NSColor color = null)
        {
            NSMutableAttributedString hyperlinkString = new NSMutableAttributedString(this.Title);
            if (color == null)
            {
                color = NSColor.FromRgb(78, 78, 78);//dark black
            }

            var glyphRange = new NSRange(0, 1);
            var TextRange = new NSRange(1, hyperlinkString.Length - 1);
            //The glyph is 1.5 times the text size; the baseline is shifted by half the size difference plus 2 pt.
            nfloat GlyphSize = (nfloat)(1.5 * (double)Font.PointSize);
            // For example, at a 12-point font the glyph is 18 points, the offset is (18 − 12) / 2
            // + 2 = 5, and the glyph baseline drops by 5.
            double Offset = ((double)GlyphSize - Font.PointSize) / 2 + 2;
            hyperlinkString.BeginEditing();
            hyperlinkString.AddAttribute(NSStringAttributeKey.ForegroundColor, color, glyphRange);
            // The glyph font is looked up by name at the enlarged size; both ranges get the same
            // colour so the icon and text change state together.
            hyperlinkString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName("HPGlyph-Regular", GlyphSize), glyphRange);
            hyperlinkString.AddAttribute(NSStringAttributeKey.BaselineOffset, new NSNumber(-Offset), glyphRange);

            hyperlinkString.AddAttribute(NSStringAttributeKey.ForegroundColor, color, TextRange);
            hyperlinkString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(this.Font.FontName, this.Font.PointSize), TextRange);

            hyperlinkString.EndEditing();
            this.AttributedTitle = hyperlinkString;
            // The enlarged glyph can change the title's width, so the button is refitted right
            // after the title is set.
            this.SizeToFit();
        }


        #endregion

    }
}
