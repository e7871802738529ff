/*
 * Grey link variant without an underline. It replaces the title with an attributed copy that
 * carries only the state colour and the button's current font, and uses the resting grey when null
 * is passed.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
namespace Gotham_CustomControls
{
    [Register("HyperLinkGreyText")]
    public class HyperLinkGreyText : HyperLinkGreyBase
    {
        #region constructors

        public HyperLinkGreyText()
        {

        }

        public HyperLinkGreyText(IntPtr handle) : base(handle)
        {

        }

        [Export("initWithCoder:")]
        public HyperLinkGreyText(NSCoder coder) : base(coder)
        {

        }

        #endregion

        #region methods

        /// <summary>
        /// The color argument comes from the base class's state handling; null selects the resting
        /// grey.
        /// </summary>
        public override void SetDefaultLook(NSColor color = null)
        {
            NSMutableAttributedString hyperlinkString = new NSMutableAttributedString(this.Title);
            if (color == null)
            {
                color = NSColor.FromRgb(78, 78, 78);//dark black
            }

            var range = new NSRange(0, hyperlinkString.Length);
            hyperlinkString.BeginEditing();
            hyperlinkString.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);

            // The font is copied from the control, because setting AttributedTitle would otherwise
            // drop it.
            hyperlinkString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(this.Font.FontName, this.Font.PointSize), range);
            hyperlinkString.EndEditing();

            this.AttributedTitle = hyperlinkString;
        }


        #endregion

    }
}
