/*
 * Centres a text field cell's text vertically by moving the title and drawing rectangles down by
 * half the spare height. Drawing is sent to the main thread, and failures during drawing or layout
 * are logged instead of thrown.
 */
using System;
using AppKit;
using CoreGraphics;
using IXVEVO.Jarvis.Logger;
using Foundation;

namespace Gotham_CustomControls
{
    [Register("VerticallyAlignTextCell")]
    public class VerticallyAlignTextCell : NSTextFieldCell
    {
        private ILogHelper _logHelper;
        public VerticallyAlignTextCell(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public VerticallyAlignTextCell(Foundation.NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            // Holds a shared logger; the null-conditional calls below tolerate it being unset.
            _logHelper = IXVEVO.Jarvis.Logger.Logging.LogHelperSingleton;
        }

        public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
            try
            {
                InvokeOnMainThread(() =>
                {
                    // Draws into the centred title rect rather than the full cell frame.
                    base.DrawInteriorWithFrame(this.TitleRectForBounds(cellFrame), inView);
                });
            }
            catch (Exception exc)
            {
                _logHelper?.LogException("Vertical Align text cell exception", exc);
            }

        }

        public override CGRect TitleRectForBounds(CGRect theRect)
        {
            try
            {
                // Text wider than the cell is left at the original rect, with no vertical
                // centring.
                if(this.AttributedStringValue.Size.Width > theRect.Width)
                {
                    return theRect;
                }
                var height = this.AttributedStringValue.Size.Height;
                
                CGRect titleRect = base.TitleRectForBounds(theRect);
                var oldOriginY = theRect.Y;
                // Offsets by half the unused height. For example, a 30 point tall rect with 16
                // point text moves the title down 7 points, and the height shrinks by those same 7
                // points.
                titleRect.Y = theRect.Y + (theRect.Size.Height - height) / 2.0f;
                titleRect.Height = titleRect.Size.Height - (titleRect.Y - oldOriginY);
                return titleRect;
            }
            catch(Exception exc)
            {
                _logHelper?.LogException("Vertical Align text cell exception", exc);
                // A failure yields an empty rect, so nothing is drawn in that pass.
                return CGRect.Empty;
            }
        }

        public override CGRect DrawingRectForBounds(CGRect theRect)
        {
            CGRect newRect = new CGRect(theRect.X, theRect.Y, theRect.Width, theRect.Height);
            // Uses the cell's natural height rather than the attributed string's height, so this
            // centring can differ slightly from TitleRectForBounds.
            nfloat titleHeight = this.CellSize.Height;
            newRect.Y = theRect.Y + (theRect.Size.Height - titleHeight) / 2.0f;
            return base.DrawingRectForBounds(newRect);
        }

    }
}
