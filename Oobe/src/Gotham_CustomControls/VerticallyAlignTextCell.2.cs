/*
 * Text field cell that centers its text vertically. TitleRectForBounds and DrawingRectForBounds
 * both move the rectangle's Y so the text height sits midway in the cell. DrawInteriorWithFrame
 * draws into the centered title rectangle on the main thread. Exceptions during drawing or title
 * layout are logged, not rethrown.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using IXVEVO.Jarvis.Logger;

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
        public VerticallyAlignTextCell(NSCoder coder): base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            _logHelper = Logging.LogHelperSingleton;
        }

        public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
            try
            {
                // Drawing is always run through the main thread.
                InvokeOnMainThread(() =>
                    {
                        CGRect r = TitleRectForBounds(cellFrame);
                        base.DrawInteriorWithFrame(r, inView);
                    }
                );
            }
            catch (Exception e)
            {
                this._logHelper?.LogException("Vertical Align text cell exception", e);
            }
        }


        public override CGRect TitleRectForBounds(CGRect theRect)
        {
            try
            {
                // Text wider than the cell skips centering and uses the whole bounds.
                if (AttributedStringValue.Size.Width > theRect.Width)
                {
                    return theRect;
                }

                var titleRect = AttributedStringValue.Size.Height;
                var rect = base.TitleRectForBounds(theRect);
                var minY = theRect.Y;
                // With bounds Y=0 and height 30 and text height 16, Y becomes 7; the height then
                // shrinks by the same 7-point offset.
                rect.Y = theRect.Y + (theRect.Size.Height - titleRect) / 2.0f;
                rect.Height = rect.Size.Height - (rect.Y - minY);
                return rect;
            }
            catch (Exception e)
            {
                this._logHelper?.LogException("Vertical Align text cell exception", e);
                // Returning an empty rectangle means nothing is drawn after an error.
                return CGRect.Empty;
            }

        }

        public override CGRect DrawingRectForBounds(CGRect theRect)
        {
            CGRect newRect = new CGRect(theRect.X, theRect.Y,
                theRect.Width, theRect.Height);

            // Get our ideal size for current text  
            var textSize = CellSize.Height;
            // Center in the proposed rect  
            newRect.Y = theRect.Y + (theRect.Size.Height - textSize) / 2.0f;
            return base.DrawingRectForBounds(newRect);
        }
    }
}
