/*
 * Drives one draggable corner handle of a quadrangle drawn over a scaled image. Each drag moves
 * the handle view the recognizer is attached to, inside its clamping bounds. It then rebuilds the
 * layer's closed path through all four handle centres and recolours the outline and handles.
 * Validity is judged after mapping handle centres back to image pixel coordinates. A shape is good
 * only if the external area-frame check accepts the written Quad and the four points form a convex
 * polygon. The handle list must be ordered LL, UL, UR, LR, because both the path code and the
 * point mapping index it by position.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using IXVEVO.ExtensionsVm.ScanCapture.DataClasses;
using IXVEVO.ExtensionsVm.ScanCapture.Utils;

namespace Gotham_CustomControls
{
    public class QuadGestureRecognizer : NSGestureRecognizer
    {
        /// <summary>
        /// Occors when the determined state of the ResizableQuadrangle changes
        /// </summary>
        public event QuadrangleValidityDelegate QuadrangleValidityChanged = delegate { };

        private CGRect _boundsRect;
        private CAShapeLayer _quad;
        private NSColor _defaultColor;

        public enum Corner
        {
            LL,
            UL,
            UR,
            LR
        }
        /// The four corners of the screenshot
        private Corner[] _corners = { Corner.LL, Corner.UL, Corner.UR, Corner.LR };

        /// <summary>
        /// Receives true when the current shape passes both the area-frame check and the convexity
        /// test.
        /// </summary>
        public delegate void QuadrangleValidityDelegate(bool valid);

        private List<QuadHandleView> _handles;
        private Quad _q;

        private readonly nfloat _minX;
        private readonly nfloat _minY;
        private readonly nfloat _maxX;
        private readonly nfloat _maxY;
        private QuadHandleView _llHandle;
        private QuadHandleView _ulHandle;
        private QuadHandleView _urHandle;
        private QuadHandleView _lrHandle;
        private CGSize _imageSize;
        private CGRect _imageRect;

        /// <summary>
        /// Runs the validity check once at construction, so the outline and handle colours match
        /// the starting shape before any drag happens.
        /// </summary>
        public QuadGestureRecognizer(
            CGRect boundsRect,
            CAShapeLayer quad,
            NSColor color,
            float radius,
            List<QuadHandleView> handles,
            CGSize imagesize,
            CGRect ImageRect,
            Quad q)
        {
            _boundsRect = boundsRect;
            _quad = quad;
            _defaultColor = color;
            _handles = handles;
            _imageSize = imagesize;
            _imageRect = ImageRect;
            // All four limits are shifted by the handle radius, so the handle's origin may range
            // over the bounds offset by half its size. This keeps its centre, which is the actual
            // polygon vertex, near the clamping rect.
            _minX = _boundsRect.GetMinX() - (nfloat)radius;
            _minY = _boundsRect.GetMinY() - (nfloat)radius;
            _maxX = _boundsRect.GetMaxX() - (nfloat)radius;
            _maxY = _boundsRect.GetMaxY() - (nfloat)radius;
            // List.Find yields null for a corner with no matching handle.
            _llHandle = _handles.Find(handle => handle.Corner == ResizableQuadrangle.Corner.LL);
            _ulHandle = _handles.Find(handle => handle.Corner == ResizableQuadrangle.Corner.UL);
            _urHandle = _handles.Find(handle => handle.Corner == ResizableQuadrangle.Corner.UR);
            _lrHandle = _handles.Find(handle => handle.Corner == ResizableQuadrangle.Corner.LR);
            _q = q;
            SetQuadValidityAppearance();
        }

        /// <summary>
        /// Here View is the single handle this recognizer was added to, not the whole quadrangle.
        /// </summary>
        public override void MouseDragged(NSEvent mouseEvent)
        {
            nfloat dx = mouseEvent.DeltaX;
            nfloat dy = mouseEvent.DeltaY;
            nfloat oldX = View.Frame.X;
            nfloat oldY = View.Frame.Y;
            nfloat width = View.Frame.Width;
            nfloat height = View.Frame.Height;

            nfloat newX = oldX + dx;
            nfloat newY = oldY - dy;

            // Unlike the box recognizer, only the origin is tested, and each axis is kept
            // independently. A move past a limit leaves that axis unchanged while the other can
            // still change.
            if (newX < _minX || newX > _maxX)
            {
                newX = oldX;
            }
            if (newY < _minY || newY > _maxY)
            {
                newY = oldY;
            }

            View.Frame = new CGRect(newX, newY, width, height);
            // The path is rebuilt from all handles on every drag, so the outline follows the moved
            // vertex immediately.
            _quad.Path = GetNewPath(_handles);
            SetQuadValidityAppearance();
        }
        /// <summary>
        /// Draws a polygon from the middle of each handle
        /// poins are connected in the order: LowerLeft -> UpperLeft -> UpperRight -> LowerRight
        /// </summary>
        /// <param name="handles">A list of handles</param>
        /// <returns>A CGPath</returns>
        private CGPath GetNewPath(List<QuadHandleView> handles)
        {
            var path = new CGPath();

            path.MoveToPoint(new CGPoint(handles[0].Frame.GetMidX(), handles[0].Frame.GetMidY()));
            path.AddLineToPoint(new CGPoint(handles[1].Frame.GetMidX(), handles[1].Frame.GetMidY()));
            path.AddLineToPoint(new CGPoint(handles[2].Frame.GetMidX(), handles[2].Frame.GetMidY()));
            path.AddLineToPoint(new CGPoint(handles[3].Frame.GetMidX(), handles[3].Frame.GetMidY()));
            path.CloseSubpath();

            return path;
        }

        private void SetQuadValidityAppearance()
        {
            bool good = true;

            // Because of the short-circuit, convexity is tested only when the area-frame check
            // passes. An invalid shape is drawn as a red dashed outline with red handles.
            if (IsGoodPath() && PolygonIsConvex())
            {
                _quad.StrokeColor = _defaultColor.CGColor;
                _quad.LineDashPattern = null;

                foreach(var handle in _handles)
                {
                    handle.Layer.BackgroundColor = _defaultColor.CGColor;//set handle color to default
                }
            }
            else
            {
                good = false;
                _quad.StrokeColor = NSColor.Red.CGColor;
                _quad.LineDashPattern = new NSNumber[] { 5, 5 };

                foreach (var handle in _handles)
                {
                    handle.Layer.BackgroundColor = NSColor.Red.CGColor;
                }
            }

            // The event is raised on every call, even if validity did not change, so subscribers
            // must ignore repeats themselves.
            QuadrangleValidityChanged(good);
        }

        /// <summary>
        /// Determines if all of the internal angles of the polygon are less than 180 degrees
        /// </summary>
        /// <returns>True if the drawn polygon is convex</returns>
        private bool PolygonIsConvex()
        {
            var _points = new CGPoint[4];
            if (View == null)
            {
                return true;
            }

            // The points are rotated to start at UL and end at LL, and y is flipped against the
            // image height. Casting to int truncates fractional pixels before the test.
            var points = GetPoints(View.Frame);
            _points[0] = new CGPoint((int)points[1].X, _imageSize.Height - (int)points[1].Y);
            _points[1] = new CGPoint((int)points[2].X, _imageSize.Height - (int)points[2].Y);
            _points[2] = new CGPoint((int)points[3].X, _imageSize.Height - (int)points[3].Y);
            _points[3] = new CGPoint((int)points[0].X, _imageSize.Height - (int)points[0].Y);

            // The cross-product sign at each vertex gives its turn direction. Any mix of left and
            // right turns means a reflex angle, while zero (collinear) results count as neither.
            bool gotNeg = false, gotPos = false;
            int numPoints = _points.Length;
            for (int i = 0, j, k; i < numPoints; i++)
            {
                j = (i + 1) % numPoints;
                k = (j + 1) % numPoints;
                float z = CrossProductLength((float)_points[i].X, (float)_points[i].Y, (float)_points[j].X, (float)_points[j].Y, (float)_points[k].X, (float)_points[k].Y);
                if (z < 0)
                {
                    gotNeg = true;
                }
                else if (z > 0)
                {
                    gotPos = true;
                }

                if ((gotNeg) && (gotPos))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the z component of BA × BC. For A(0,0), B(1,0), C(1,1): BA=(-1,0), BC=(0,1),
        /// result -1*1 - 0*0 = -1.
        /// </summary>
        private static float CrossProductLength(float Ax, float Ay, float Bx, float By, float Cx, float Cy)
        {
            // Get the vectors' coordinates.
            float BAx = Ax - Bx;
            float BAy = Ay - By;
            float BCx = Cx - Bx;
            float BCy = Cy - By;
            return (BAx * BCy - BAy * BCx);
        }

        /// <summary>
        /// Maps each handle centre from view space into image pixels. It subtracts the displayed
        /// image origin and divides by the display scale. With image rect Y 10, height 200 and
        /// image height 400, the scale is 0.5, so a centre at y 60 maps to (60-10)/0.5 = 100.
        /// </summary>
        private CGPoint[] GetPoints(CGRect frame)
        {
            var _aspectRatio = _imageRect.Height / _imageSize.Height;
            var points = new CGPoint[4];

            foreach (var corner in _corners)
            {
                // Indexing by the enum value assumes the list position equals the corner order.
                var handle = _handles[(int)corner];
                var handleFrame = handle.Frame;

                var _mx = handleFrame.X + handleFrame.Width / 2;
                var _my = handleFrame.Y + handleFrame.Height / 2;

                points[(int)corner].X = (_mx - _imageRect.X) / _aspectRatio;
                points[(int)corner].Y = (_my - _imageRect.Y) / _aspectRatio;
            }

            return points;
        }


        public bool IsGoodPath()
        {
            if(View == null)
            {
                return true;
            }

            var points = GetPoints(View.Frame);
            // The Quad's corners are overwritten with the truncated pixel points, and y is flipped
            // against the Quad's own height.
            _q.LowerLeftCorner.x = (int)points[0].X;
            _q.LowerLeftCorner.y = (int)((nfloat)_q.Height - points[0].Y);
            _q.UpperLeftCorner.x = (int)points[1].X;
            _q.UpperLeftCorner.y = (int)((nfloat)_q.Height - points[1].Y);
            _q.UpperRightCorner.x = (int)points[2].X;
            _q.UpperRightCorner.y = (int)((nfloat)_q.Height - points[2].Y);
            _q.LowerRightCorner.x = (int)points[3].X;
            _q.LowerRightCorner.y = (int)((nfloat)_q.Height - points[3].Y);

            // The verdict itself comes from the external check on the updated Quad.
            return PageLiftTools.IsAreaFrameValid(_q);
        }
    }
}
