/*
 * Simple blue text link with no hover tracking. A press tints the title a darker blue, and
 * releasing inside the button raises HyperlinkTextButton_Click. ViewWillDraw reapplies the look
 * from the pressed flag. Unlike the hover-aware bases, SetDefaultLook here does the styling
 * itself, with a blue default colour.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace Gotham_CustomControls
{
    [Register("HyperlinkTextButton")]
    public class HyperlinkTextButton : NSButton
    {
        #region member variables

        /// <summary>
        /// Only a press is tracked, so there is no hover state to restore.
        /// </summary>
        bool _mouseDown;

        #endregion

        #region member events

        /// <summary>
        /// This is a public delegate field, not an event. Its no-op default keeps invocation valid
        /// until handlers are added with += or the field is replaced with =.
        /// </summary>
        public EventHandler<EventArgs> HyperlinkTextButton_Click = (c, d) => { };

        #endregion

        #region constructors

        public HyperlinkTextButton()
        {
        }

        public HyperlinkTextButton( CGRect frame ) : base( frame )
        {
        }

        public HyperlinkTextButton(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public HyperlinkTextButton(NSCoder coder) : base(coder)
        {
        }

        #endregion

        #region overrides and event handlers

        public override void ResetCursorRects()
        {
            this.AddCursorRect(this.Bounds, NSCursor.PointingHandCursor);
        }

        public override void ViewWillDraw()
        {
            base.ViewWillDraw();
            // Borderless is reasserted on every draw, so the button keeps drawing as plain text.
            Bordered = false;

            if (_mouseDown == true)
            {
                this.SetDefaultLook(NSColor.FromRgb(51, 100, 200)); //bluish look
            }
            else
            {
                this.SetDefaultLook(null);
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Unlike the hover-aware bases, this has no guard, so every press event restyles.
            _mouseDown = true;
            this.SetDefaultLook(NSColor.FromRgb(51, 100, 200));
        }

        public override void MouseUp(NSEvent theEvent)
        {
            _mouseDown = false;
            this.SetDefaultLook(null);

            CGPoint mouseLoc = theEvent.LocationInWindow;
            if (NSApplication.SharedApplication.KeyWindow != null)
            {
                var window = NSApplication.SharedApplication.KeyWindow;
                NSView parent = window.ContentView;
                // The frame is mapped into the content view so it matches the window-relative
                // event location. No click is raised without a key window.
                CGRect tRect = Superview.ConvertRectToView(Frame, parent);
                if (this.IsMouseInRect(mouseLoc, tRect))
                {
                    RaiseHyperLink_Clicked();
                }
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// default look of a hyperlink
        /// default look has a blue usual color
        /// </summary>
        public virtual void SetDefaultLook(NSColor color = null)
        {

            NSMutableAttributedString hyperlinkString = new NSMutableAttributedString(this.Title);

            // An empty title skips the styling and is set as a plain attributed string.
            if (!string.IsNullOrEmpty(Title))
            {
                if (color == null)
                {
                    // null selects this resting blue; the pressed state passes its own colour.
                    color = NSColor.FromRgb(0, 150, 214);//blue
                }

                var range = new NSRange(0, hyperlinkString.Length);
                hyperlinkString.BeginEditing();
                hyperlinkString.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);

                // The control's font is carried into the attributed title so the text size stays
                // the same after restyling.
                hyperlinkString.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(this.Font.FontName, this.Font.PointSize), range);
                hyperlinkString.EndEditing();
            }

            this.AttributedTitle = hyperlinkString;

        }


        private void RaiseHyperLink_Clicked()
        {
            HyperlinkTextButton_Click(this, EventArgs.Empty);
        }

        #endregion
    }
}
