// Stands in for Xamarin.Mac (ImageKit): an image view that keeps its image and its zoom and
// rotation. Nothing is drawn.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using AppKit;

namespace ImageKit
{
	public interface IIKImageEditPanelDataSource
	{
	}

	public class IKImageEditPanelDataSource : NSObject, IIKImageEditPanelDataSource
	{
		public virtual CGImage Image => null;
		public virtual NSDictionary ImageProperties => null;
		public virtual void SetImageAndProperties (CGImage image, NSDictionary metaData) { }
	}

	public class IKImageView : NSView
	{
		public IKImageView () { }
		public IKImageView (IntPtr handle) : base (handle) { }
		public IKImageView (NSCoder coder) : base (coder) { }
		protected IKImageView (NSObjectFlag t) : base (t) { }
		public IKImageView (CGRect frame) : base (frame) { }

		CGImage image;

		public virtual CGImage Image => image;
		public virtual NSDictionary ImageProperties { get; private set; }
		public virtual CGSize ImageSize => image == null ? CGSize.Empty : new CGSize (image.Width, image.Height);
		public virtual nfloat ZoomFactor { get; set; } = 1;
		public virtual nfloat RotationAngle { get; set; }
		public virtual bool Autoresizes { get; set; }
		public virtual bool AutoHidesScrollers { get; set; }
		public virtual bool HasHorizontalScroller { get; set; }
		public virtual bool HasVerticalScroller { get; set; }
		public virtual bool Editable { get; set; }
		public virtual bool SupportsDragAndDrop { get; set; }
		public virtual bool DoubleClickOpensImageEditPanel { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual string CurrentToolMode { get; set; }
		public virtual NSObject Delegate { get; set; }

		public virtual void SetImage (CGImage image, NSDictionary metaData)
		{
			this.image = image;
			ImageProperties = metaData;
		}

		/// <summary>
		/// The metadata dictionary is stored but does nothing here; a real IKImageView uses it for
		/// things like orientation.
		/// </summary>
		public virtual void SetImageimageProperties (CGImage image, NSDictionary metaData) => SetImage (image, metaData);

		public virtual void SetImage (NSUrl url) => SetImage (new NSImage (url).CGImage, null);

		/// <summary>
		/// Empty in this stub; the real view scales the image to fit its bounds.
		/// </summary>
		public virtual void ZoomImageToFit (NSObject sender) { }
		public virtual void ZoomImageToActualSize (NSObject sender) => ZoomFactor = 1;
		public virtual void ZoomIn (NSObject sender) => ZoomFactor *= 2;
		public virtual void ZoomOut (NSObject sender) => ZoomFactor /= 2;
		public virtual void RotateImageLeft (NSObject sender) => RotationAngle += (nfloat) (Math.PI / 2);
		public virtual void RotateImageRight (NSObject sender) => RotationAngle -= (nfloat) (Math.PI / 2);
		/// <summary>
		/// Both conversions return the point unchanged, ignoring zoom and rotation, unlike the real
		/// view.
		/// </summary>
		public virtual CGPoint ConvertViewPointToImagePoint (CGPoint viewPoint) => viewPoint;
		public virtual CGPoint ConvertImagePointToViewPoint (CGPoint imagePoint) => imagePoint;
		public virtual void SetImageZoomFactor (nfloat zoomFactor, CGPoint centerPoint) => ZoomFactor = zoomFactor;
	}
}
