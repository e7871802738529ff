/*
 * Holds the round, draggable marker for one quadrangle corner and remembers which corner it is. A
 * pointing-hand cursor shows over its whole bounds.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using static Gotham_CustomControls.ResizableQuadrangle;

namespace Gotham_CustomControls
{
    public class QuadHandleView : NSView
    {
        public ResizableQuadrangle.Corner Corner { get; private set; }

        public QuadHandleView (CGRect rect, ResizableQuadrangle.Corner corner) : base(rect)
        {
            Corner = corner;
        }

        public override void ResetCursorRects()
        {
            AddCursorRect(Bounds, NSCursor.PointingHandCursor);
        }
    }
}
