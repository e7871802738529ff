/*
 * Image view that shows a CGImage, rotates it in place about its centre, and optionally scales it
 * so the whole rotated image fits. SetImageAndProperties sets the image and records the geometry
 * baseline: the fitted image rect, the half-diagonal, and the layer position that later rotations
 * offset from. Rotation calls store the angle, update the zoom, set FrameRotation, and move the
 * layer so the centre stays put. RotatedImage returns a copy of the image, redrawn into a bitmap
 * when scale-to-fit is on. A double-click raises Image_DoubleClick instead of opening the built-in
 * edit panel, and a small data source class forwards the image to and from the view.
 */
using System;
using AppKit;
using CoreGraphics;
using System.Diagnostics;
using CoreAnimation;
using Foundation;
using CoreImage;
using ImageKit;

namespace Gotham_CustomControls
{
    [Register("IKClickableImage")]
    public class IKClickableImage : IKImageView, IIKImageEditPanelDataSource
    {
        #region member variables

        /// <summary>
        /// Current rotation in degrees. It is set by UpdateRotation and read by the zoom and export
        /// code.
        /// </summary>
        nfloat _angle;

        bool _scaleToFit;

        /// <summary>
        /// The angle from the frame's corner to its centre, atan2(h/2, w/2). Together with _hypo it
        /// gives the centre's offset at any rotation.
        /// </summary>
        nfloat _origCentreAngle;
        /// <summary>
        /// Half the frame's diagonal. For a 300×400 frame the angle is about 53.13°, its sine is
        /// 0.8, and _hypo is 200 / 0.8 = 250.
        /// </summary>
        nfloat _hypo;
        /// <summary>
        /// Layer position captured at the last baseline; rotations offset from this, not from the
        /// current position.
        /// </summary>
        public nfloat _origLayerX;
        public nfloat _origLayerY;

        #endregion

        #region properties
        public nint Index { get; set; }

        /// <summary>
        /// The zoom is recomputed only when the value actually changes.
        /// </summary>
        public bool ScaleToFit
        {
            get { return _scaleToFit; }
            set
            {
                if (_scaleToFit != value)
                {
                    _scaleToFit = value;
                    UpdateZoomFactor();
                }
            }
        }
        /// <summary>
        /// The aspect-fit rectangle of the image inside the frame. It is recomputed whenever an
        /// image is set through the view.
        /// </summary>
        public CGRect OriginalImageRect { get; private set; }

        #endregion

        #region member events

        public EventHandler Image_DoubleClick = (c, d) => { };

        #endregion

        #region constructors

        public IKClickableImage()
        {
            Initialize();
        }

        public IKClickableImage(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public IKClickableImage(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #endregion

        #region override events and event handlers

        private void Initialize()
        {
            // A layer is required, because rotation works by moving Layer.Position.
            this.WantsLayer = true;
            Autoresizes = true;

            // Setup member data
            _angle = 0;
            _scaleToFit = false;
            this.BackgroundColor = NSColor.WindowBackground;

            // IK's own double-click action is turned off so that the gesture recognizer below
            // handles double-clicks instead.
            DoubleClickOpensImageEditPanel = false;

            // Setup the event handling for the double-clicks - don't want IK to freak out.
            NSClickGestureRecognizer doubleClickGestureRecognizer = new NSClickGestureRecognizer(() =>
            {
                RaiseImage_DoubleClicked();
            });

            // The recognizer only fires after two clicks, so single clicks still reach the view as
            // usual.
            doubleClickGestureRecognizer.NumberOfClicksRequired = 2;
            this.AddGestureRecognizer(doubleClickGestureRecognizer);
        }


        #endregion

        #region methods

        public void SetImageAndProperties(CGImage image, NSDictionary metaData)
        {
            // If the passed in metaData isn't valid, then supply an empty dictionary.
            // The data source needs to have a non-null dictionary.
            SetImageimageProperties(image, metaData ?? new NSDictionary());
            // The fit rectangle must come first, because UpdateZoomFactor reads OriginalImageRect.
            SetOriginalImageRect();
            UpdateZoomFactor();
            // The rotation baseline is captured from the current frame and layer position, so the
            // frame should be in its final size before this call.
            _origCentreAngle = (nfloat)Math.Atan2((double)(Frame.Height / 2), (double)(Frame.Width / 2));
            _origLayerX = this.Layer.Position.X;
            _origLayerY = this.Layer.Position.Y;
            _hypo = (Frame.Height / 2) / (nfloat)Math.Sin(_origCentreAngle);
        }

        public void RotateRightByDegrees(nfloat degrees)
        {
            // A right turn is a left turn by the negated angle, because positive degrees mean left
            // here.
            RotateLeftByDegrees(-degrees);
        }

        public void RotateLeftByDegrees(nfloat degrees)
        {
            DisplayRotation(degrees);
        }

        void DisplayRotation(nfloat degrees)
        {
            try
            {
                // Angles within 0.1 degree of the current FrameRotation are ignored, so repeated
                // requests do not shift the layer again.
                if (Math.Abs(FrameRotation - degrees) < 0.1)
                {
                    return;
                }
                UpdateRotation(degrees);
                if (this.Layer != null)
                {
                    var radians = degrees * Math.PI / 180;

                    // Rotating the corner-to-centre vector moves the centre. Subtracting the
                    // unrotated half-sizes leaves just the shift to undo. At 0° on a 300×400
                    // frame, 250·sin 53.13° − 200 = 0 and 250·cos 53.13° − 150 = 0, so the layer
                    // stays where it is.
                    double angle = _origCentreAngle + radians;
                    double deltaX = _hypo * Math.Sin(angle) - (Frame.Height / 2);
                    double deltaY = _hypo * Math.Cos(angle) - (Frame.Width / 2);
                    // The cosine-based shift is taken from X and the sine-based shift from Y, both
                    // relative to the stored baseline.
                    this.Layer.Position = new CGPoint(_origLayerX - (nfloat)deltaY, _origLayerY - (nfloat)deltaX);
                }
                this.LayoutSubtreeIfNeeded();
                this.NeedsDisplay = true;
            }
            catch (Exception exp)
            {
                // A failure is only written to the console, so the rotation may be left partly
                // applied.
                Console.WriteLine("EXception {0}", exp.StackTrace);
            }


        }

        /// <summary>
        /// This resets the baseline from the current frame and layer position, then applies the
        /// shift for the negated angle. It does not change FrameRotation or the zoom.
        /// </summary>
        public void UpdateLayerPosition(nfloat degrees)
        {
            _origCentreAngle = (nfloat)Math.Atan2((double)(Frame.Height / 2), (double)(Frame.Width / 2));
            _origLayerX = this.Layer.Position.X;
            _origLayerY = this.Layer.Position.Y;
            _hypo = (Frame.Height / 2) / (nfloat)Math.Sin(_origCentreAngle);
            if (this.Layer != null)
            {
                var radians = (-degrees) * Math.PI / 180;

                double angle = _origCentreAngle + radians;
                double deltaX = _hypo * Math.Sin(angle) - (Frame.Height / 2);
                double deltaY = _hypo * Math.Cos(angle) - (Frame.Width / 2);
                this.Layer.Position = new CGPoint(_origLayerX - (nfloat)deltaY, _origLayerY - (nfloat)deltaX);
            }

            this.NeedsDisplay = true;
        }

        /// <summary>
        /// The angle is stored before the zoom update, because UpdateZoomFactor reads _angle.
        /// </summary>
        void UpdateRotation(nfloat degrees)
        {
            _angle = degrees;
            UpdateZoomFactor();

            this.FrameRotation = degrees;
        }

        void UpdateZoomFactor()
        {
            // Without an image nothing is scaled, so it is fine to toggle ScaleToFit before an
            // image is set.
            if (Image == null)
            {
                return;
            }
            if (_scaleToFit)
            {
                // From the current angles, work out the required scale.
                double radians = _angle * Math.PI / 180;
                // This is the bounding box of the rotated image. At 90°, a 400×300 image needs 300
                // wide and 400 high.
                double newWidth = (Image.Width * Math.Abs((Math.Cos(radians)))) + (Image.Height * Math.Abs(Math.Sin(radians)));
                double newHeight = (Image.Width * Math.Abs(Math.Sin(radians))) + (Image.Height * Math.Abs(Math.Cos(radians)));

                // The smaller ratio keeps both sides inside the fit rectangle. For a 400×300
                // rectangle at 90°, min(400/300, 300/400) gives 0.75.
                ZoomFactor = (nfloat)Math.Min((double)OriginalImageRect.Size.Width / newWidth, (double)OriginalImageRect.Size.Height / newHeight);
            }
            else
            {
                // When not fitting, the zoom is the unrotated aspect fit, so rotated corners can
                // extend past the rectangle.
                ZoomFactor = (nfloat)Math.Min(OriginalImageRect.Size.Width / (nfloat)Image.Width, OriginalImageRect.Size.Height / (nfloat)Image.Height);
            }
        }

        void SetOriginalImageRect()
        {
            // Compare the ratios
            nfloat viewWidthRatio = Frame.Width / (nfloat)Image.Width;
            nfloat viewHeightRatio = Frame.Height / (nfloat)Image.Height;

            nfloat originX = Frame.X;
            nfloat originY = Frame.Y;
            nfloat imageWidth = Frame.Width;
            nfloat imageHeight = Frame.Height;

            // The smaller ratio is the side that limits the fit. For a 400×400 frame and an
            // 800×400 image, the ratios are 0.5 and 1, so the width limits and the height becomes
            // 200.
            if (viewWidthRatio < viewHeightRatio)
            {
                // Width is the limiting factor.
                originX = Frame.X;

                // Image height is the ratio of the width to the image height.
                imageHeight = (nfloat)Image.Height * viewWidthRatio;
                // The leftover height is split evenly; in that example the rectangle starts 100
                // above the frame's Y.
                originY = Frame.Y + (Frame.Height - imageHeight) / 2;
            }
            else
            {
                // Height is the limiting factor.
                imageWidth = (nfloat)Image.Width * viewHeightRatio;
                originX = Frame.X + (Frame.Width - imageWidth) / 2;

                originY = Frame.Y;
            }
            OriginalImageRect = new CGRect(originX, originY, imageWidth, imageHeight);
        }

        /// <summary>
        /// This returns null if anything throws. RotationAngle is set to the current angle during
        /// the export and reset to 0 before returning.
        /// </summary>
        public CGImage RotatedImage()
        {
            try
            {
                nfloat radians = (nfloat)(_angle * Math.PI / 180);
                CGImage ret;
                if (_scaleToFit)
                {
                    var origImg = Image.Clone();
                    var width = Image.Width;
                    var height = Image.Height;
                    RotationAngle = radians;

                    // The bitmap is the image's own size, with 8 bits per component and 4 bytes
                    // per pixel, using premultiplied alpha stored first.
                    using (CGBitmapContext gc = new CGBitmapContext(null, (int)width, (int)height, 8, (int)width * 4, CGColorSpace.CreateGenericRgb(), CGImageAlphaInfo.PremultipliedFirst))
                    {
                        int drawX = 0;
                        int drawY = 0;
                        // The image is letterboxed by comparing integer-truncated aspect ratios;
                        // the offset centres it on the axis that has slack.
                        if ((int)((float)Image.Width / (float)Image.Height) > (int)((float)width / (float)height))
                        {
                            int newHeight = (int)width * (int)Image.Height / (int)Image.Width;

                            drawY = ((int)height - (int)newHeight) / 2;
                            height = newHeight;
                        }
                        else
                        {
                            int newWidth = (int)height * (int)Image.Width / (int)Image.Height;

                            drawX = ((int)width - (int)newWidth) / 2;
                            width = newWidth;
                        }
                        gc.DrawImage(new CGRect(drawX, drawY, width, height), Image);
                        ret = gc.ToImage();
                    }
                }
                else
                {
                    RotationAngle = radians;
                    // Without scale-to-fit, the export is a plain clone of the displayed image.
                    ret = Image.Clone();
                }
                RotationAngle = 0;
                return ret;
            }
            catch (Exception exp)
            {
                return null;
            }
        }

        private void RaiseImage_DoubleClicked()
        {
            Image_DoubleClick(this, EventArgs.Empty);
        }

        #endregion
    }
    /// <summary>
    /// Edit-panel data source backed by an IKClickableImage. Reads return the view's image. Writes
    /// set the image and properties directly, without the fit and baseline recompute done by the
    /// view's own SetImageAndProperties.
    /// </summary>
    public class IKClickableImageDataSource : IKImageEditPanelDataSource
    {
        private IKClickableImage _imageView;

        public IKClickableImageDataSource(IKClickableImage imageView)
        {
            _imageView = imageView;
        }

        #region Overloads
        public override CGImage Image
        {
            get
            {
                return _imageView.Image;
            }
        }

        public override void SetImageAndProperties(CGImage image, NSDictionary metaData)
        {
            // Null metadata is replaced with an empty dictionary here too, matching the view's own
            // setter.
            _imageView.SetImageimageProperties(image, metaData ?? new NSDictionary());
        }
        #endregion
    }
}
