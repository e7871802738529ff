using System;
using System.Collections.Generic;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using IXVEVO.ExtensionsVm.ScanCapture.DataClasses;

namespace Gotham_CustomControls
{
    /// <summary>
    /// Draws a four-corner outline over an image that is scaled to fit inside a view. In quad mode
    /// each corner handle can be dragged; in contour mode the handles are hidden.
    /// </summary>
    public class ResizableQuadrangle
    {
        /// Radius of the draggable handles
        private static float kDiameter = 15.0f;
        /// <summary>
        /// Handle frames are positioned by their origin, so half the diameter is subtracted to
        /// centre a handle on its point.
        /// </summary>
        private static float kRadius = kDiameter / 2;

        /// <summary>
        /// Occors when the determined state of the ResizableQuadrangle changes
        /// </summary>
        public event QuadrangleValidityDelegate QuadrangleValidityChanged = delegate { };

        /// <summary>
        /// Represents the state of the ResizableQuadrangle; when it can determine a valid shift it becomes True
        /// </summary>
        private bool _valid;

        public bool Valid
        {
            get { return _valid; }
            private set
            {
                // The event fires only when validity actually changes, even though the recognizers
                // report on every drag.
                if (_valid != value)
                {
                    _valid = value;
                    QuadrangleValidityChanged(_valid);
                }
            }
        }

        bool ISQuad;

        public enum Corner
        {
            LL,
            UL,
            UR,
            LR
        }

        /// The four corners of the screenshot
        private Corner[] _corners = { Corner.LL, Corner.UL, Corner.UR, Corner.LR };

        public delegate void QuadrangleValidityDelegate(bool valid);

        /// The native view reference
        private NSView _view;

        /// The core animation layer reference
        private CAShapeLayer _quad;

        private NSColor kHandleColor = NSColor.FromRgb(58, 180, 235);

        /// List of draggable handles
        private List<QuadHandleView> _handles;

        private CGSize _imageSize;

        private Quad _q;
        private IXVEVO.ExtensionsVm.ScanCapture.DataClasses.Contour _contour;

        private QuadGestureRecognizer recognizer;

        /// <param name="view">The view to draw within</param>
        /// <param name="imageView">The view containing the image</param>
        /// <param name="q">Underlying quad</param>
        /// <param name="isQuad">Is it a quad or a contour?</param>
        public ResizableQuadrangle(NSView view, NSImageView imageView, Quad q, bool isQuad, Contour c)
        {
            _view = view;
            ISQuad = isQuad;
            _view.WantsLayer = true;                

            _quad = new CAShapeLayer();            

            _handles = new List<QuadHandleView>();

            imageView.ImageScaling = NSImageScale.ProportionallyUpOrDown;
            imageView.ImageFrameStyle = NSImageFrameStyle.Photo;          
            // Taken once, at construction. GetImageFitRect depends on it, so a different image
            // needs a new instance.
            _imageSize = new CGSize(imageView.Image.Size);

            if (ISQuad)
            {
                _q = q;
            }
            else
            {
                _contour = c;
            }
        }

        public void Clear()
        {
            if (_quad != null)
            {
                _quad.Path = null;
                foreach (var handle in _handles)
                {
                    handle.RemoveFromSuperview();
                }
                _handles.Clear();
                _quad.RemoveFromSuperLayer();
            }
        }

        public CGPoint[] GetPoints(CGRect frame)
        {
            var _imageRect = GetImageFitRect(frame);

            nfloat _aspectRatio;

            if (ISQuad)
            {
                 // Points are scaled against the Quad's or Contour's height, not the image's, so
                 // those heights must be non-zero and in the same units as the points.
                 _aspectRatio = _imageRect.Height / _q.Height;
            }
            else
            {
                _aspectRatio = _imageRect.Height / _contour.Height;
            }
            
            var points = new CGPoint[4];

            foreach (var corner in _corners)
            {
                var handle = _handles[(int)corner];
                var handleFrame = handle.Frame;

                var _mx = handleFrame.X + handleFrame.Width / 2;
                var _my = handleFrame.Y + handleFrame.Height / 2;

                points[(int)corner].X = (_mx - _imageRect.X) / _aspectRatio;
                points[(int)corner].Y = (_my - _imageRect.Y) / _aspectRatio;
            }

            return points;
        }

        public void UpdateQuadrangle(CGRect frame, CGPoint[] points)
        {
            //Clear the quadrangle
            Clear();

            //Determine the local aspect ratio of the image; this is the amount by which the image to be scaled to fit the frame
            var _imageRect = GetImageFitRect(frame);

            /// The global zoom ratio for the image
            nfloat _aspectRatio;

            //Depending on whether perimeter or content area scanning, use different attributes of the quad for dimensional information
            if (ISQuad)
            {
                _aspectRatio = _imageRect.Height / _q.Height;
            }
            else
            {
                _aspectRatio = _imageRect.Height / _contour.Height;
            }

            foreach (var corner in _corners)
            {
                var point = new CGPoint(
                    (_imageRect.X + _aspectRatio * points[(int)corner].X),
                (_imageRect.Y + _aspectRatio * points[(int)corner].Y)
                    );

                var handle = GetNewHandle(point, corner);
                // Handles are added in LL, UL, UR, LR order; path drawing and GetPoints index by
                // that order.
                _handles.Add(handle);
            }

            UpdateShape(_quad, _handles);

            // Dropping every sublayer also removes any other layers on this view. The add then
            // runs asynchronously, after the setup below has already finished.
            _view.Layer.Sublayers = null;
            _view.Layer.BeginInvokeOnMainThread(() => {
                _view.Layer.AddSublayer(_quad);
                // The layer has just been added, so inserting it again only moves it; its index
                // and ZPosition are then set to the current sublayer count to draw it above the
                // others.
                _view.Layer.InsertSublayer(_quad, (int)_view.Layer.Sublayers.Length);
                _quad.ZPosition = _view.Layer.Sublayers.Length;
            });

            CGRect clampingRect;

            //The "clamping rect" is the smallest frame that can contain the area enclosed by the quadrangle
            //The mouse driven translations are clamped to this frame
            if (ISQuad)
            {
                // Covers the whole scaled Quad area, starting at the image's origin inside the
                // view; each handle's drag is limited to this rectangle.
                clampingRect = new CGRect(_imageRect.X, _imageRect.Y, _aspectRatio * _q.Width, _aspectRatio * _q.Height);
            }
            else
            {
                clampingRect = new CGRect(_imageRect.X, _imageRect.Y, _aspectRatio * _contour.Width, _aspectRatio * _contour.Height);
            }



            // Starts as valid for each new outline; the recognizers correct it once dragging
            // begins.
            Valid = true;

            // The collection is enumerated while its items are removed from the superview.
            foreach (NSView view in _view.Subviews)
            {
                //Remove pre-existing handles
                if (view is QuadHandleView)
                {
                    view.RemoveFromSuperview();
                }
            }
            var imageFitRect = GetImageFitRect(frame);
            foreach (var handle in _handles)
            {
                if (ISQuad)
                {
                    // Each handle gets its own recognizer, but all of them share the same handle
                    // list, layer and Quad. The field keeps only the last one created.
                    recognizer = new QuadGestureRecognizer(
                            clampingRect,
                            _quad,
                            kHandleColor,
                            kRadius,
                            _handles,
                            this._imageSize,
                            imageFitRect,
                            _q
                        );
                    recognizer.QuadrangleValidityChanged += QuadValidityChanged;
                    handle.AddGestureRecognizer(recognizer);
                }
                else
                {
                    //For contour quadrangle mode, the handles will not be dragable
                    handle.Hidden = true;
                }
                _view.AddSubview(handle);
            }
        }

        private void QuadValidityChanged(bool valid)
        {
            Valid = valid;
        }

        /// <summary>
        /// After NSImageScale.ProportionallyUpOrDown is set, the portion of the reserved frame that*
        /// the image resides in can still contain large amounts of space around it. Since this view is* 
        /// meant to draw a quadrangle around an area that MUST be contained within the image, padding around*
        /// the image is unwanted. That is the reason for calculating this rect.
        /// The only way to get the frame of the image after its scale is set ("non-grayed" area)
        /// would be via KVO; that seems like overkill
        /// </summary>
        private CGRect GetImageFitRect(CGRect frame)
        {
            nfloat _widthRatio = frame.Width / _imageSize.Width;
            nfloat _heightRatio = frame.Height / _imageSize.Height;

            nfloat _posX = frame.Location.X;
            nfloat _posY = frame.Location.Y;

            nfloat _width = frame.Width;
            nfloat _height = frame.Height;

            // The smaller ratio sets the scale, and the image is centred along the other axis.
            // Example: a 400x400 frame and an 800x400 image give ratios 0.5 and 1, so the height
            // is 200 and Y moves up by 100.
            if (_widthRatio < _heightRatio)
            {
                _height = _imageSize.Height * _widthRatio;
                _posY += (nfloat)(frame.Height - _height) / 2.0f;
            }
            else
            {
                _width = _imageSize.Width * _heightRatio;
                _posX += (nfloat)(frame.Width - _width) / 2.0f;
            }

            // The rect starts at the full frame size and is then trimmed on one axis by the
            // aspect-ratio test below. This gives the same fitted size as the ratio test above.
            var _rect = new CGRect(_posX, _posY, frame.Width, frame.Height);

            nfloat _aspectRatio = _imageSize.Height / _imageSize.Width;

            if(frame.Height / frame.Width > _aspectRatio)
            {
                _rect.Height = _aspectRatio * frame.Width;
            }
            else
            {
                _rect.Width = frame.Height / _aspectRatio;
            }

            return _rect;
        }

        /// <summary>
        /// Connects the handles together to form a ring, which represents the border points of the original picutre / scaled version
        /// </summary>
        private void UpdateShape(CAShapeLayer quad, List<QuadHandleView> handles)
        {
            var path = new CGPath();
      
            path.MoveToPoint(new CGPoint(handles[0].Frame.GetMidX(), handles[0].Frame.GetMidY()));
            path.AddLineToPoint(new CGPoint(handles[1].Frame.GetMidX(), handles[1].Frame.GetMidY()));
            path.AddLineToPoint(new CGPoint(handles[2].Frame.GetMidX(), handles[2].Frame.GetMidY()));
            path.AddLineToPoint(new CGPoint(handles[3].Frame.GetMidX(), handles[3].Frame.GetMidY()));
            path.CloseSubpath();

            quad.Path = path;
            quad.BackgroundColor = NSColor.Clear.CGColor;
            quad.FillColor = NSColor.Clear.CGColor;
            quad.StrokeColor = kHandleColor.CGColor;
            quad.LineWidth = 3;
        }

        private QuadHandleView GetNewHandle(CGPoint point, ResizableQuadrangle.Corner corner)
        {
            nfloat x = point.X - kRadius;
            nfloat y = point.Y - kRadius;

            var handle = new QuadHandleView(new CGRect(x, y, kDiameter, kDiameter), corner)
            {
                WantsLayer = true,
                Layer = {
                    CornerRadius = kRadius,
                    MasksToBounds = false,
                    BackgroundColor = kHandleColor.CGColor
                }
            };

            return handle;
        }
    }
}
