using System;
using AppKit;
using Foundation;
using ImageKit;
using CoreGraphics;
using System.Diagnostics;
using ObjCRuntime;

namespace Gotham_CustomControls
{
	/// <summary>
	/// Image view for a scan that can be rotated, scaled to the view and double clicked.
	/// </summary>
	[Register ("CustomIKImageView")]
	public class CustomIKImageView : IKImageView, IIKImageEditPanelDataSource
	{
		public nint Index { get; set; }
		private nfloat _angle;
		public bool ScaleToFit {
			get {
				return _scaleToFit;
			}
			set {
				if (_scaleToFit != value) {
					_scaleToFit = value;
				}
			}
		}

		public bool AnimationNeeded {
			get { return _animationNeeded; }
			set { _animationNeeded = value; }
		}

		private bool _scaleToFit;
		// Detects the double click and fires off the appropriate event
		public EventHandler Image_DoubleClick = (c, d) => { };
		private nfloat _origCentreAngle;
		private nfloat _hypo;
		public nfloat _origLayerX;
		public nfloat _origLayerY;
		private bool _animationNeeded;

		public CGRect OriginalImageRect { get; private set; }

		#region Constuctors
		public CustomIKImageView ()
		{
			Initialize ();
		}

		public CustomIKImageView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public CustomIKImageView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		#endregion

		/// <summary>
		/// Runs after the Constructor. Handles custom initialization.
		/// </summary>

		void Initialize ()
		{
			this.WantsLayer = true;
			this.Autoresizes = true;
			_angle = 0.0f;
			_scaleToFit = false;

			this.BackgroundColor = NSColor.Clear;
			// Disable the double click editor panel open so we can catch the double click ourselves
			this.DoubleClickOpensImageEditPanel = false;

			// Create the double click implementation
			NSClickGestureRecognizer clicker = new NSClickGestureRecognizer (() => {
				RaiseImage_DoubleClicked ();
			});

			// Only trigger on double click
			clicker.NumberOfClicksRequired = 2;
			// Attach to our instance
			this.AddGestureRecognizer (clicker);
		}

		public void SetImageAndProperties(CGImage image, NSDictionary metaData) 
		{
			// A null metaData becomes an empty dictionary before it is passed on.
			SetImageimageProperties (image, metaData == null ? new NSDictionary () : metaData);
			// Fits the image to its own pixel size, so the zoom factor here is 1.
			UpdateZoomFactor (image.Width, image.Height);
			LayoutSubtreeIfNeeded ();
            NeedsDisplay = true;
		}

		public void ResetSetLayerPosition (CGRect frame)
		{
			// Returns the view to half zoom and clears the stored centre angle and layer origin.
			ZoomFactor = 0.5f;
			_origCentreAngle = 0;
			_origLayerX = 0;
			_origLayerY = 0;
			Layer.Position = new CoreGraphics.CGPoint (this.Frame.X,
				this.Frame.Y);

			Layer.Frame = this.Frame;
			LayoutSubtreeIfNeeded ();
			NeedsDisplay = true;
		}


		public void RotateRightByDegrees(nfloat degrees, float width, float height) {

			RotateLeftByDegrees (-degrees, width, height);
		}

		public void RotateLeftByDegrees(nfloat degrees, float width, float height) {
			DisplayRotation (degrees, width, height);
		}

		private void DisplayRotation (nfloat degrees, float width, float height) 
		{
			try 
			{
				// Ignore rotation changes smaller than the threshold
				if (Math.Abs (FrameRotation - degrees) < 0.1) {
					return;
				}
				UpdateRotation (degrees, width, height);

				if (Layer != null)
				{
					// Centres the layer on the frame so the rotation pivots about the middle of
					// the view.
					Layer.Position = new CGPoint (Frame.GetMidX(), Frame.GetMidY());
				}

				LayoutSubtreeIfNeeded ();
				NeedsDisplay = true;
			} 
			catch (Exception ex) 
			{

				// Errors are only logged, so a failed rotation leaves the previous angle and zoom
				// in place.
				System.Console.WriteLine ("EXception {0}", ex.StackTrace);
			}

		}

		public void UpdateLayerPosition(nfloat degrees)
		{
			// Angle from the frame centre to its corner; for a 200x100 frame this is atan2(50,
			// 100), about 0.46 rad.
			_origCentreAngle = NMath.Atan2 (this.Frame.Height / 2, this.Frame.Width / 2);
			_origLayerX = Layer.Position.X;
			_origLayerY = Layer.Position.Y;

			// Half the diagonal: 50 / sin(0.46) is about 111.8 for that 200x100 frame.
			_hypo = this.Frame.Height / 2 / NMath.Sin(_origCentreAngle);

			// Rotate around the centre, so we need to use trig to work out how far to move it
			// The image doesn't move because it rotates around the middle
			
			if (Layer != null) 
			{
				var angle = -degrees * NMath.PI / 180;
				var newAngle = _origCentreAngle + angle;
				var y = _hypo * NMath.Sin (newAngle) - (this.Frame.Height / 2);
				var x = _hypo * NMath.Cos (newAngle) - (this.Frame.Width / 2);

				// Moves the layer by the corner's displacement after rotating it about the centre,
				// so the image stays centred.
				Layer.Position = new CGPoint (_origLayerX - x, _origLayerY - y); 
			}

			NeedsDisplay = true;
		}

		/// <summary>
		/// Updates the rotation in degrees, and recalculates the zoom factor and image rect
		/// </summary>
		/// <param name="degrees">Degrees.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height of the view.</param>
		private void UpdateRotation(nfloat degrees, float width, float height) 
		{
			_angle = degrees;
			// The zoom is recalculated before FrameRotation is set, so the fitted size belongs to
			// the new angle.
			UpdateZoomFactor(width, height);
			FrameRotation = degrees;
		}

		public void UpdateZoomFactor(float width, float height) 
		{
			// Uses the smaller ratio so the whole image fits; a 1000x500 image in 400x400 gives
			// min(0.4, 0.8) = 0.4.
			ZoomFactor = (float)Math.Min ((float)width / (float)Image.Width, (float)height / (float)Image.Height);
		}
		private void SetOriginalImageRect() 
		{
			var scaleX = this.Frame.Width / Image.Width;
			var scaleY = this.Frame.Height / Image.Height;
			nfloat offsetX = this.Frame.X;
			nfloat offsetY = this.Frame.Y;
			var imageWidth = this.Frame.Width;
			var imageHeight = this.Frame.Height;

			// The image fills the limiting side and the leftover space on the other side is split
			// evenly as margins.
			if (scaleX < scaleY) {
				offsetX = this.Frame.X;
				imageHeight = Image.Height * scaleX;
				offsetY = this.Frame.Y + (this.Frame.Height - imageHeight) / 2;
			} else {
				imageWidth = Image.Width * scaleY;
				offsetX = this.Frame.X + (this.Frame.Width - imageWidth) / 2;
				offsetY = this.Frame.Y;
			}

			OriginalImageRect = new CGRect (offsetX, offsetY, imageWidth, imageHeight);
		}

		/// <summary>
		/// Rotates the image, and aligns it inside the frame so that it fits correctly.
		/// </summary>
		/// <returns>The image.</returns>
		public CGImage RotatedImage() {
			try 
			{
				// Stored in degrees; RotationAngle takes radians.
				var angle = _angle * NMath.PI / 180;

				CGImage newImg = null;
				if (ScaleToFit) 
				{
					// Resize image to fit the Original Dimensions otherwise, Mac crops it off or leaves space.
					// IKImageView always preserves the original aspect ratio, even if the UIImageView frame doesn't
					// 1.  Create a new context, with the original dimension, i.e. zoomfactor 1
					nint width = Image.Width;
					nint height = Image.Height;
					RotationAngle = angle;

					// The bitmap has the image's own pixel size with 8 bits per channel, 4 bytes
					// per pixel and alpha in the first byte.
					using (CGBitmapContext context = new CGBitmapContext(null, width, height, 8, width * 4, CGColorSpace.CreateGenericRgb(), CGImageAlphaInfo.PremultipliedFirst)) {
						nint adjustedWidth = 0;
						nint adjustedHeight = 0;

                        // Need to rotate the image and then fit it back within the frame
						if (Image.Width / Image.Height > width / height) 
						{
							var newHeight = width * Image.Height / Image.Width;
							adjustedHeight = (height - newHeight) / 2;
							height = newHeight;
						} 
						else 
						{
							var newWidth = height * Image.Width / Image.Height;
							adjustedWidth = (width - newWidth) / 2;
							width = newWidth;
						}
						CGRect newRect = new CGRect(adjustedWidth, adjustedHeight, width, height);

						// Draws the source image letterboxed into the computed rect, with
						// adjustedWidth or adjustedHeight as the margin.
						context.DrawImage (newRect, Image);

						newImg = context.ToImage ();
					}
				}
				else 
				{
					RotationAngle = angle;
					newImg = Image.Clone ();
				}
				// RotationAngle is cleared again after capture, so the view itself is not left
				// rotated.
				RotationAngle = 0;
				return newImg;
			} 
			catch (Exception ex) 
			{
				// Any failure returns null, so callers must check the result.
				return null;
			}
		}

		private void RaiseImage_DoubleClicked ()
		{
			Image_DoubleClick (this, EventArgs.Empty);
		}
	}

    /// <summary>
    /// Layer-backed image view with a clear background, used for ID card images.
    /// </summary>
    [Register("IDCardCustomIKImageView")]
    public class IDCardCustomIKImageView : IKImageView, IIKImageEditPanelDataSource
    {
        #region Constuctors
        public IDCardCustomIKImageView()
        {
            Initialize();
        }

        public IDCardCustomIKImageView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public IDCardCustomIKImageView(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        #endregion

        void Initialize()
        {
            MakeBackingLayer();
            WantsLayer = true;
            BackgroundColor = NSColor.Clear;
        }

        public void SetImageAndProperties(CGImage image, NSDictionary metaData)
        {
            SetImageimageProperties(image, metaData == null ? new NSDictionary() : metaData);
        }
    }
}
