/*
 * Draws a paper-tray level gauge as layers. BuildControl replaces the view's layer with a rounded
 * outline whose stroke warns at low levels, stacks five horizontal bars that light up in 20%
 * steps, and places the paper icon above them. Only the frame-and-percent constructor records the
 * size and builds the gauge; BuildControl can be called again with a new percent to redraw it.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;

namespace Gotham_CustomControls
{
	[Register ("CustomPaperView")]
	public class CustomPaperView : NSView
	{
		/// <summary>
		/// Set only by the frame constructor; views made from a nib keep an empty rect and a zero
		/// intrinsic size.
		/// </summary>
		CGRect _rect;
		NSColor _paperLevelColor;
		int _percent;
		NSColor _disableColor = NSColor.FromRgb (221, 221, 221);
		NSColor _strokeColor;
		NSColor _enableColor = NSColor.Gray;
		nfloat _strokeWidth = (nfloat)0;
		float _cornerRadius = 5;
		/// <summary>
		/// Must match the five iterations of the bar loop, because it divides the bar area into
		/// that many steps.
		/// </summary>
		int _paperBarCount = 5;

		public CustomPaperView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public CustomPaperView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}

		public CustomPaperView(CGRect frameRect, int percent) : base(frameRect) {
			_rect = frameRect;
			_percent = percent;

			BuildControl (_percent);
		}

		public override CGSize IntrinsicContentSize {
			get {
				return _rect.Size;
			}
		}

		public void BuildControl(int percent) {
			_percent = percent;

			// A percent of 0 gives a red 2-point outline, and 1 to 20 (or any negative value) an
			// orange one. Above 20 the outline is clear, and the stroke width keeps its previous
			// value, which is 0 on the first build.
			if (_percent == 0) {
				_strokeColor = NSColor.Red;
				_strokeWidth = (nfloat)2;
			} else if (_percent <= 20) {
				_strokeColor = NSColor.Orange;
				_strokeWidth = (nfloat)2;
			} else {
				_strokeColor = NSColor.Clear;
			}

			WantsLayer = true;

			// padding from bottom-left corner for border
			CGRect paddedPaperRect = new CGRect (_strokeWidth, _strokeWidth, _rect.Width - _strokeWidth - 1, _rect.Height - _strokeWidth - 1);

			// used for rounded corners / strokewidth
			NSBezierPath paperPath = new NSBezierPath();
			paperPath.AppendPathWithRoundedRect (paddedPaperRect, _cornerRadius, _cornerRadius);

			CAShapeLayer baseLayer = new CAShapeLayer ();
			baseLayer.FillColor = NSColor.Clear.CGColor;
			baseLayer.LineWidth = _strokeWidth;
			baseLayer.Path = ToCGPath (paperPath);
			baseLayer.StrokeColor = _strokeColor.CGColor;
			Layer = baseLayer;

			// call this if you need to redraw the control.
			ClearSubLayers ();

			// The bars occupy the lower two thirds. With a height of 60, the level area is 40 and
			// each step 8, so the bars sit at y 8, 16, 24, 32 and 40, and the icon starts at 48.
			nfloat paperLevelHeight = _rect.Height - _rect.Height/3;

			nfloat stepHeight = paperLevelHeight/_paperBarCount;

			nfloat yCoor = 8;
			int paddingForPaperLevel = 5;
			// i takes the values 1, 21, 41, 61 and 81, and a bar is lit when i is at most the
			// percent: 50 lights the lowest three bars, and 0 lights none.
			for (int i = 1; i < 100; i += 20) {
				if (i <= _percent) {
					_paperLevelColor = _enableColor;
				} else {
					_paperLevelColor = _disableColor;
				}

				CGRect rect = new CGRect(paddedPaperRect.X + paddingForPaperLevel, yCoor, paddedPaperRect.Width - paddingForPaperLevel * 2, paddingForPaperLevel);
				CAShapeLayer lineLayer = new CAShapeLayer ();
				lineLayer.LineCap = CAShapeLayer.CapRound;
				lineLayer.LineWidth = 3;
				lineLayer.StrokeColor = _paperLevelColor.CGColor;
				CGPath path = new CGPath ();
				path.MoveToPoint (rect.X, rect.Y);
				path.AddLineToPoint (rect.GetMaxX (), rect.Y);
				lineLayer.Path = path;
				Layer.AddSublayer (lineLayer);
				yCoor = yCoor + stepHeight;
			}

			NSImage paper_icon = NSImage.ImageNamed ("paper_icon");
			// The icon width is the view width minus the inset on both sides; its height keeps the
			// image's pixel aspect ratio.
			nfloat imgWidth = _rect.Width - (paddedPaperRect.X + paddingForPaperLevel) * 2;
			float imgHeight = getAspectHeightFromWidth((float)imgWidth, paper_icon);
			CGRect rectImg = new CGRect (paddedPaperRect.X + paddingForPaperLevel, yCoor, imgWidth, imgHeight);
			CALayer imgLayer = new CALayer ();
			imgLayer.Frame = rectImg;
			imgLayer.Contents = paper_icon.CGImage;
			Layer.AddSublayer (imgLayer);
		}

		void ClearSubLayers() {
			// if there are sublayers, we need to remove them
			if (Layer.Sublayers != null) {
				foreach (CALayer subLayer in Layer.Sublayers) {
					subLayer.RemoveFromSuperLayer ();
				}
			}
		}

		/// <summary>
		/// Copies an NSBezierPath into a CGPath element by element so a CAShapeLayer can use it;
		/// CurveTo supplies two control points and the end point.
		/// </summary>
		CGPath ToCGPath(NSBezierPath nsPath)
		{
			CGPath path = new CGPath();
			CGPoint[] points = null;
			for (int i = 0; i < nsPath.ElementCount; i++)
			{
				var isClosed = nsPath.ElementAt(i, out points);
				switch(isClosed)
				{
					case NSBezierPathElement.MoveTo:
						path.MoveToPoint(points[0]);
						break;
					case NSBezierPathElement.LineTo:
						path.AddLineToPoint(points[0]);
						break;
					case NSBezierPathElement.CurveTo:
						path.AddCurveToPoint(points[0], points[1], points[2]);
						break;
					case NSBezierPathElement.ClosePath:
						path.CloseSubpath();
						break;
				}
			}
			return path;
		}

		/// <summary>
		/// Scales by the pixel size of the first representation: a 40 by 50 pixel image at width 20
		/// gets a height of 25.
		/// </summary>
		float getAspectHeightFromWidth(float newWidth, NSImage image){
			NSImageRep rep = image.Representations () [0];
			CGSize imgSize = new CGSize (rep.PixelsWide, rep.PixelsHigh); 
			float iw = (float)imgSize.Width;
			float ih = (float)imgSize.Height;

			float ratio = newWidth / iw;

			return (ih * ratio);
		}
	}
}
