/*
 * Moves one corner or side handle of a crop rectangle over an image as the mouse drags it. It then
 * moves the neighbouring handles and resizes the box so that all of them stay aligned. Each
 * instance is bound to one handle position, and MouseDragged runs only that position's branch. The
 * branch clamps the event's delta to limits taken from the image rectangle and a minimum size,
 * then rewrites the frames of the other handles it finds in the handle list. After every drag
 * step, and whenever the box reports a drag of its own, SetDraggableBoxlocation writes the box's
 * size ratios, location and vertical placement to static members of ResizableRectangle.
 */
using System;
using System.Collections.Generic;
using CoreAnimation;
using CoreGraphics;
using AppKit;

namespace Gotham_CustomControls
{
    /// <summary>
    /// Gesture recognizer to recognize mouse events for resizable rectangle.
    /// </summary>
    public class RectGestureRecognizer : NSGestureRecognizer
	{
		/// <summary>
		/// Names the handle this recognizer moves and decides which branch MouseDragged takes.
		/// </summary>
		private ResizableRectangle.HANDLE _location;
		/// <summary>
		/// The box edge lies this far past the handle frame's origin on each axis, so box
		/// coordinates are handle origin plus this value.
		/// </summary>
		private readonly float _radius;
		private readonly ResizableDraggableBox _box;

		/// <summary>
		/// Every handle of the rectangle, looked up by Location on each drag step so neighbours can
		/// be realigned.
		/// </summary>
		private readonly List<HandleView> _handles;
		/// <summary>
		/// The smallest distance allowed between the origins of opposite handles before a move on
		/// that axis is refused.
		/// </summary>
		private readonly float _minSize;

		/// <summary>
		/// Limits on a handle's origin, set once from the image rectangle shifted by the radius.
		/// </summary>
		private readonly nfloat _minX;
		private readonly nfloat _minY;
		private readonly nfloat _maxX;
		private readonly nfloat _maxY;

		/// <summary>
		/// Supplies the image rectangle used for the limits here and for the ratios in
		/// SetDraggableBoxlocation.
		/// </summary>
		private IKClickableImage _imageview;

        /// <summary>
        /// Limits and minimum size are fixed in readonly fields at construction, so a later change
        /// to the image rectangle does not reach them.
        /// </summary>
        public RectGestureRecognizer(ResizableRectangle.HANDLE location, CGRect boundsRect, float radius, ResizableDraggableBox box, List<HandleView> handles, IKClickableImage imageview)
        {
            _location = location;
            _box = box;
            _radius = radius;
            _handles = handles;
			

			// Example: an image at X 100 with width 400 and radius 5 gives _minX 95 and _maxX 495.
			_minX = imageview.OriginalImageRect.X - radius;
			_minY = imageview.OriginalImageRect.Y - radius;
            _maxX = imageview.OriginalImageRect.X + imageview.OriginalImageRect.Width - radius; 
            _maxY = imageview.OriginalImageRect.Y + imageview.OriginalImageRect.Height - radius; 

            // With radius 5 this is 15.
            _minSize = 2.0f * (radius) +5.0f;
			_imageview = imageview;
			
			// Dragging the whole box moves no handle here, but it still marks the selection as
			// done by mouse dragging and refreshes the shared crop values.
			_box.BoxDraggedEvent += (ctrl, e) =>
			{	
				ResizableRectangle.Image_Selection_type = ResizableRectangle.ImageSelectionType.SelectionByMouseDragging;
				SetDraggableBoxlocation();
			};
        }

        /// <summary>
        /// One drag step runs in this order: clamp the new origin, test the minimum size, move this
        /// handle, realign its neighbours, resize the box, then publish the crop values.
        /// </summary>
        public override void MouseDragged(NSEvent mouseEvent)
        {			
			ResizableRectangle.Image_Selection_type = ResizableRectangle.ImageSelectionType.SelectionByMouseDragging;
			// Find returns null when no handle has that location, which is why each neighbour
			// update below checks for null.
			HandleView LL = _handles.Find(handle => handle.Location == ResizableRectangle.HANDLE.LL);
            HandleView UL = _handles.Find(handle => handle.Location == ResizableRectangle.HANDLE.UL);
            HandleView UR = _handles.Find(handle => handle.Location == ResizableRectangle.HANDLE.UR);
            HandleView LR = _handles.Find(handle => handle.Location == ResizableRectangle.HANDLE.LR);
            HandleView LEFT = _handles.Find(handle => handle.Location == ResizableRectangle.HANDLE.LEFT);
            HandleView TOP = _handles.Find(handle => handle.Location == ResizableRectangle.HANDLE.TOP);
            HandleView RIGHT = _handles.Find(handle => handle.Location == ResizableRectangle.HANDLE.RIGHT);
            HandleView BOTTOM = _handles.Find(handle => handle.Location == ResizableRectangle.HANDLE.BOTTOM);

			// DeltaX is added and DeltaY subtracted, so the vertical delta is flipped before it is
			// applied to the frame's Y.
			nfloat deltaX = mouseEvent.DeltaX;
			nfloat deltaY = mouseEvent.DeltaY;

			nfloat newX;
			nfloat newY;
			newX = View.Frame.X + deltaX;
			newY = View.Frame.Y - deltaY;


				// Each axis is clamped separately, so an out-of-range X falls back to the current
				// X while Y can still move. Example: with _maxX 495, current X 490 and deltaX 10,
				// newX 500 is rejected and X stays 490.
				if (newX < _minX || newX > _maxX)
			{
				newX = View.Frame.X;
			}
			if(newY <_minY || newY >_maxY)
			{
				newY = View.Frame.Y;
			}



            // Box origin before this step. Some branches reuse it as the origin of the new box
            // frame.
            nfloat right = _box.Frame.X;
            nfloat top = _box.Frame.Y;

			if (_location == ResizableRectangle.HANDLE.LL)
			{
				// An axis moves only if more than _minSize remains between this handle and the
				// opposite one, and if only one axis passes, only that one changes. Example: LR at
				// X 200, _minSize 15 and newX 190 leave 10, so X stays.
				bool x = LR.Frame.X - newX > _minSize;
				bool y = UL.Frame.Y - newY > _minSize;
				if (x || y)
				{
					View.Frame = new CGRect(x ? newX : View.Frame.X, y ? newY : View.Frame.Y, View.Frame.Width, View.Frame.Height);
					if (UL != null)
					{
						UL.Frame = new CGRect(View.Frame.X, UL.Frame.Y, UL.Frame.Width, UL.Frame.Height);
					}
					if (LR != null)
					{
						LR.Frame = new CGRect(LR.Frame.X, View.Frame.Y, LR.Frame.Width, LR.Frame.Height);
					}
					if (LEFT != null)
					{
						// Side handles are placed at the midpoint between the two corners that
						// bound their side.
						LEFT.Frame = new CGRect(View.Frame.X, View.Frame.Y + (UL.Frame.Y - View.Frame.Y) / 2, LEFT.Frame.Width, LEFT.Frame.Height);
					}
					if (TOP != null)
					{
						TOP.Frame = new CGRect(View.Frame.X + (LR.Frame.X - View.Frame.X) / 2, TOP.Frame.Y, TOP.Frame.Width, TOP.Frame.Height);
					}
					if (RIGHT != null)
					{
						RIGHT.Frame = new CGRect(RIGHT.Frame.X, View.Frame.Y + (UL.Frame.Y - View.Frame.Y) / 2, RIGHT.Frame.Width, RIGHT.Frame.Height);
					}
					if (BOTTOM != null)
					{
						BOTTOM.Frame = new CGRect(View.Frame.X + (LR.Frame.X - View.Frame.X) / 2, View.Frame.Y, BOTTOM.Frame.Width, BOTTOM.Frame.Height);
					}
					// The box origin is this handle's origin plus the radius, and its width and
					// height are the spans from here to LR and to UL.
					_box.Frame = new CGRect(View.Frame.X + _radius, View.Frame.Y + _radius, LR.Frame.X - View.Frame.X, UL.Frame.Y - View.Frame.Y);
				}
			}
			else if (_location == ResizableRectangle.HANDLE.LEFT)
			{
				
				// A side handle tests only the horizontal span, so any vertical part of the drag
				// is ignored.
				bool y = UR.Frame.X - newX > _minSize;
                if (y)
                {
					View.Frame = new CGRect(y ? newX : View.Frame.X, View.Frame.Y , View.Frame.Width, View.Frame.Height);
					if (UL != null)
					{
						UL.Frame = new CGRect(View.Frame.X, UL.Frame.Y, UL.Frame.Width, UL.Frame.Height);
					}
					if (LL != null)
					{
						LL.Frame = new CGRect(View.Frame.X, LL.Frame.Y, LL.Frame.Width, LL.Frame.Height);
					}
					if (TOP != null)
					{
						TOP.Frame = new CGRect(View.Frame.X + (UR.Frame.X - View.Frame.X) / 2, TOP.Frame.Y, TOP.Frame.Width, TOP.Frame.Height);
					}
					if (BOTTOM != null)
					{
						BOTTOM.Frame = new CGRect(View.Frame.X +(UR.Frame.X - View.Frame.X)/2, BOTTOM.Frame.Y, BOTTOM.Frame.Width, BOTTOM.Frame.Height);
					}
					// The box keeps its Y and height, and only its left edge and width follow the
					// handle.
					_box.Frame = new CGRect(View.Frame.X + _radius, top, UR.Frame.X - View.Frame.X, _box.Frame.Height);

                }
            }
            else if (_location == ResizableRectangle.HANDLE.UL)
            {
                
				// In this branch x tests the vertical span and y the horizontal one.
				bool y = UR.Frame.X - newX > _minSize;
				bool x = newY - LL.Frame.Y > _minSize;
				if (x||y)
				{
					View.Frame = new CGRect(y ? newX : View.Frame.X, x ? newY : View.Frame.Y, View.Frame.Width, View.Frame.Height);
					if (UR != null)
					{
						UR.Frame = new CGRect(UR.Frame.X, View.Frame.Y, UR.Frame.Width, UR.Frame.Height);
					}
					if (LL != null)
					{
						LL.Frame = new CGRect(View.Frame.X, LL.Frame.Y, LL.Frame.Width, LL.Frame.Height);
					}
					if (LEFT != null)
					{
						LEFT.Frame = new CGRect(View.Frame.X, LL.Frame.Y + (View.Frame.Y - LL.Frame.Y) / 2, LEFT.Frame.Width, LEFT.Frame.Height);
					}
					if (TOP != null)
					{
						TOP.Frame = new CGRect(View.Frame.X + (UR.Frame.X - View.Frame.X) / 2, View.Frame.Y, TOP.Frame.Width, TOP.Frame.Height);
					}
					if (RIGHT != null)
					{
						RIGHT.Frame = new CGRect(RIGHT.Frame.X, LR.Frame.Y + (View.Frame.Y - LR.Frame.Y) / 2, RIGHT.Frame.Width, RIGHT.Frame.Height);
					}
					if (BOTTOM != null)
					{
						BOTTOM.Frame = new CGRect(View.Frame.X + (LR.Frame.X - View.Frame.X) / 2, BOTTOM.Frame.Y, BOTTOM.Frame.Width, BOTTOM.Frame.Height);
					}
					// The box keeps its previous Y, and its height is the span between this handle
					// and LL.
					_box.Frame = new CGRect(View.Frame.X + _radius, top, UR.Frame.X - View.Frame.X, View.Frame.Y - LL.Frame.Y);
				}
            }
            else if (_location == ResizableRectangle.HANDLE.TOP)
            {
				
				bool y = newY - LL.Frame.Y > _minSize;               
				if (y)
				{
					View.Frame = new CGRect(View.Frame.X ,y ? newY : View.Frame.Y, View.Frame.Width, View.Frame.Height);
					if (UL != null)
					{
						UL.Frame = new CGRect(UL.Frame.X, View.Frame.Y, UL.Frame.Width, UL.Frame.Height);
					}
					if (UR != null)
					{
						UR.Frame = new CGRect(UR.Frame.X, View.Frame.Y, UR.Frame.Width, UR.Frame.Height);
					}
					if (LEFT != null)
					{
						LEFT.Frame = new CGRect(LEFT.Frame.X, LL.Frame.Y + (View.Frame.Y - LL.Frame.Y) / 2, LEFT.Frame.Width, LEFT.Frame.Height);
					}
					if (RIGHT != null)
					{
						RIGHT.Frame = new CGRect(RIGHT.Frame.X, LR.Frame.Y + (View.Frame.Y - LR.Frame.Y) / 2, RIGHT.Frame.Width, RIGHT.Frame.Height);
					}
					// The new upper edge is the handle's Y plus the radius, so the height is that
					// edge minus the unchanged box Y.
					_box.Frame = new CGRect(_box.Frame.X, _box.Frame.Y, _box.Frame.Width, View.Frame.Y - _box.Frame.Y + _radius);
				}
			}
            else if (_location == ResizableRectangle.HANDLE.UR)
            {                
				bool x = newX - UL.Frame.X > _minSize;
				bool y = newY - LR.Frame.Y > _minSize;
				if (x||y)
				{
					View.Frame = new CGRect( x ? newX : View.Frame.X, y ? newY : View.Frame.Y, View.Frame.Width, View.Frame.Height);
					if (UL != null)
					{
						UL.Frame = new CGRect(UL.Frame.X, View.Frame.Y, UL.Frame.Width, UL.Frame.Height);
					}
					if (LR != null)
					{
						LR.Frame = new CGRect(View.Frame.X, LR.Frame.Y, LR.Frame.Width, LR.Frame.Height);
					}
					if (LEFT != null)
					{
						LEFT.Frame = new CGRect(LEFT.Frame.X, LL.Frame.Y + (View.Frame.Y - LL.Frame.Y) / 2, LEFT.Frame.Width, LEFT.Frame.Height);
					}
					if (TOP != null)
					{
						TOP.Frame = new CGRect(UL.Frame.X + (View.Frame.X - UL.Frame.X) / 2, View.Frame.Y, TOP.Frame.Width, TOP.Frame.Height);
					}
					if (RIGHT != null)
					{
						RIGHT.Frame = new CGRect(View.Frame.X, LR.Frame.Y + (View.Frame.Y - LR.Frame.Y) / 2, RIGHT.Frame.Width, RIGHT.Frame.Height);
					}
					if (BOTTOM != null)
					{
						BOTTOM.Frame = new CGRect(LL.Frame.X + (View.Frame.X - LL.Frame.X) / 2, BOTTOM.Frame.Y, BOTTOM.Frame.Width, BOTTOM.Frame.Height);
					}
					// The box origin stays where it was, and its width and height come from the
					// spans to UL and LR.
					_box.Frame = new CGRect(right, top, View.Frame.X - UL.Frame.X, View.Frame.Y - LR.Frame.Y);
				}
			}
            else if (_location == ResizableRectangle.HANDLE.RIGHT)
            {
                bool y = newX - UL.Frame.X > _minSize;
				if (y)
				{
					View.Frame = new CGRect(y ? newX : View.Frame.X, View.Frame.Y, View.Frame.Width, View.Frame.Height);					
					if (UR != null)
						UR.Frame = new CGRect(View.Frame.X, UR.Frame.Y, UR.Frame.Width, UR.Frame.Height);
					if (LR != null)
						LR.Frame = new CGRect(View.Frame.X, LR.Frame.Y, LR.Frame.Width, LR.Frame.Height);
					if (TOP != null)
						TOP.Frame = new CGRect(UL.Frame.X + (View.Frame.X - UL.Frame.X) / 2, TOP.Frame.Y, TOP.Frame.Width, TOP.Frame.Height);
					if (BOTTOM != null)
						BOTTOM.Frame = new CGRect(LL.Frame.X + (View.Frame.X - LL.Frame.X) / 2, BOTTOM.Frame.Y, BOTTOM.Frame.Width, BOTTOM.Frame.Height);
					// The width is the new right edge (handle X plus radius) minus the unchanged
					// box X.
					_box.Frame = new CGRect(_box.Frame.X, _box.Frame.Y, View.Frame.X - _box.Frame.X + _radius, _box.Frame.Height);
				}
			}
            else if (_location == ResizableRectangle.HANDLE.LR)
            {				
				// Horizontal span is measured from LL and vertical span from UR.
				bool x = newX - LL.Frame.X > _minSize;
                bool y = UR.Frame.Y - newY > _minSize;
				
				if (x||y)
				{
					View.Frame = new CGRect(x ? newX : View.Frame.X, y ? newY : View.Frame.Y, View.Frame.Width, View.Frame.Height);
					if (UR != null)
						UR.Frame = new CGRect(View.Frame.X, UR.Frame.Y, UR.Frame.Width, UR.Frame.Height);
					if (LL != null)
						LL.Frame = new CGRect(LL.Frame.X, View.Frame.Y, LL.Frame.Width, LL.Frame.Height);
					if (LEFT != null)
						LEFT.Frame = new CGRect(LEFT.Frame.X, View.Frame.Y + (UL.Frame.Y - View.Frame.Y) / 2, LEFT.Frame.Width, LEFT.Frame.Height);
					if (TOP != null)
						TOP.Frame = new CGRect(UL.Frame.X + (View.Frame.X - UL.Frame.X) / 2, TOP.Frame.Y, TOP.Frame.Width, TOP.Frame.Height);
					if (RIGHT != null)
						RIGHT.Frame = new CGRect(View.Frame.X, View.Frame.Y + (UR.Frame.Y - View.Frame.Y) / 2, RIGHT.Frame.Width, RIGHT.Frame.Height);
					if (BOTTOM != null)
						BOTTOM.Frame = new CGRect(LL.Frame.X + (View.Frame.X - LL.Frame.X) / 2, View.Frame.Y, BOTTOM.Frame.Width, BOTTOM.Frame.Height);
					// The box X stays the same, its lower edge follows this handle, and its height
					// is measured up to UR.
					_box.Frame = new CGRect(right, View.Frame.Y + _radius, View.Frame.X - LL.Frame.X, UR.Frame.Y - View.Frame.Y);
				}
			}
			else if (_location == ResizableRectangle.HANDLE.BOTTOM)
			{
				// The vertical span for the lower side is measured against the TOP handle.
				bool y = TOP.Frame.Y - newY > _minSize;
				if (y)
				{
					View.Frame = new CGRect(View.Frame.X, y ? newY : View.Frame.Y, View.Frame.Width, View.Frame.Height);
					if (LL != null)
						LL.Frame = new CGRect(LL.Frame.X, View.Frame.Y, LR.Frame.Width, LR.Frame.Height);
					if (LR != null)
						LR.Frame = new CGRect(LR.Frame.X, View.Frame.Y, LR.Frame.Width, LR.Frame.Height);
					if (LEFT != null)
						LEFT.Frame = new CGRect(LEFT.Frame.X, View.Frame.Y + (UL.Frame.Y - View.Frame.Y) / 2, LEFT.Frame.Width, LEFT.Frame.Height);
					if (RIGHT != null)
						RIGHT.Frame = new CGRect(RIGHT.Frame.X, View.Frame.Y + (UR.Frame.Y - View.Frame.Y) / 2, RIGHT.Frame.Width, RIGHT.Frame.Height);
					_box.Frame = new CGRect(_box.Frame.X, View.Frame.Y + _radius, _box.Frame.Width, UR.Frame.Y - View.Frame.Y);
				}
            }

			// This runs after every drag step, including steps where no branch moved anything, so
			// the published values always describe the current box.
			SetDraggableBoxlocation();
        }

		/// <summary>
		/// Sets ration and location of draggable box to be cropped.
		/// </summary>
		private void SetDraggableBoxlocation()
		{
			if (_box != null && _imageview != null)
			{
				// Ratios are box size over image size, so a box 200 wide on an image 400 wide
				// gives 0.5.
				ResizableRectangle.WidthRatio = (float)(_box.Frame.Width / _imageview.OriginalImageRect.Width);
				ResizableRectangle.HeightRatio = (float)(_box.Frame.Height / _imageview.OriginalImageRect.Height);
				// Stored in the same coordinates as the box frame, not relative to the image.
				ResizableRectangle.BoxLocation = _box.Frame.Location;

				// heightDif is the gap between the max-Y edges of image and box, and topDif is the
				// gap between their origin Y values.
				int heightDif = (int)Math.Abs(_imageview.OriginalImageRect.Y + _imageview.OriginalImageRect.Height - (_box.Frame.Location.Y + _box.Frame.Height));
				int topDif = (int)Math.Abs(_imageview.OriginalImageRect.Y - _box.Frame.Location.Y);
				// The nearer edge decides the result. Example: image Y 0 with height 300 and box Y
				// 80 with height 200 give heightDif 20 and topDif 80, so IsBoxPositonAtTop is true
				// and HeightDifference is 20. On a tie the second branch runs.
				if(heightDif < topDif)
				{
					ResizableRectangle.IsBoxPositonAtTop = true;
					ResizableRectangle.HeightDifference = (int)Math.Abs(_imageview.OriginalImageRect.Y + _imageview.OriginalImageRect.Height - (_box.Frame.Location.Y + _box.Frame.Height));
				}
				else if(heightDif >= topDif)
				{
					// HeightDifference then holds the gap at the origin side instead.
					ResizableRectangle.IsBoxPositonAtTop = false;
					ResizableRectangle.HeightDifference = (int)Math.Abs(_imageview.OriginalImageRect.Y - _box.Frame.Location.Y);

				}
			}
		}
    }
}
