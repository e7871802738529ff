/*
 * Lets a drag move a box's view around, held inside the bounds rectangle captured at construction.
 * On each drag event the recognizer shifts the box by the mouse delta on each axis where the whole
 * frame still fits, and it shifts every handle in the supplied list by the same amount. This keeps
 * the handles moving with the box.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

namespace Gotham_CustomControls
{
    public class BoxGestureRecognizer : NSGestureRecognizer
    {
        private readonly ResizableDraggableBox _box;
        private readonly List<HandleView> _handles;

        private readonly nfloat _minX;
        private readonly nfloat _minY;
        private readonly nfloat _maxX;
        private readonly nfloat _maxY;

        public BoxGestureRecognizer(CGRect boundsRect, ResizableDraggableBox box, List<HandleView> handles)
        {
            _box = box;
            _handles = handles;

            _minX = boundsRect.GetMinX();
            _minY = boundsRect.GetMinY();
            _maxX = boundsRect.GetMaxX();
            _maxY = boundsRect.GetMaxY();
        }

        public override void MouseDragged(NSEvent mouseEvent)
        {
            nfloat dx = mouseEvent.DeltaX;
            nfloat dy = mouseEvent.DeltaY;
            nfloat oldX = _box.Frame.X;
            nfloat oldY = _box.Frame.Y;
            nfloat width = _box.Frame.Width;
            nfloat height = _box.Frame.Height;

            nfloat newX = oldX + dx;
            // The vertical delta is subtracted because it runs opposite to the frame's y axis.
            nfloat newY = oldY - dy;

            // Each axis is judged on its own, so a drag into a wall still slides along it. With
            // bounds 0..100, width 20, X 75 and dx 10, newX is 85, and 85+20=105 exceeds 100, so X
            // stays 75.
            newX = (newX >= _minX && newX + width <= _maxX) ? newX : oldX;
            newY = (newY >= _minY && newY + height <= _maxY) ? newY : oldY;

            _box.Frame = new CGRect(newX, newY, width, height);

            // Handles move only on an axis whose box coordinate changed, so they stay lined up
            // with a box that was held back.
            foreach (var handle in _handles)
            {
                handle.Frame = new CGRect(
                    handle.Frame.X + ((newX != oldX) ? dx : 0),
                    handle.Frame.Y - ((newY != oldY) ? dy : 0),
                    handle.Frame.Width,
                    handle.Frame.Height);
            }
        }
    }
}
