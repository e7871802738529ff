// Stands in for Xamarin.Mac (CoreGraphics): colours, colour spaces, images as pixel buffers, bitmap
// contexts that copy images into their buffer, and paths that keep their elements. Nothing is
// shown on a screen.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace CoreGraphics
{
	public class CGColor : IDisposable
	{
		public CGColor (nfloat red, nfloat green, nfloat blue, nfloat alpha) : this (CGColorSpace.CreateDeviceRGB (), new [] { red, green, blue, alpha }) { }

		public CGColor (nfloat red, nfloat green, nfloat blue) : this (red, green, blue, 1) { }

		public CGColor (nfloat gray, nfloat alpha) : this (CGColorSpace.CreateDeviceGray (), new [] { gray, alpha }) { }

		public CGColor (CGColorSpace colorspace, nfloat [] components)
		{
			ColorSpace = colorspace;
			Components = (nfloat []) components.Clone ();
		}

		public CGColor (CGColor source, nfloat alpha) : this (source.ColorSpace, WithAlpha (source.Components, alpha)) { }

		static nfloat [] WithAlpha (nfloat [] components, nfloat alpha)
		{
			var c = (nfloat []) components.Clone ();
			c [c.Length - 1] = alpha;
			return c;
		}

		public IntPtr Handle { get; } = Foundation.NSObject.NewHandle ();
		public CGColorSpace ColorSpace { get; }
		public nfloat [] Components { get; }
		public nint NumberOfComponents => Components.Length;
		public nfloat Alpha => Components [Components.Length - 1];

		public static CGColor CreateSrgb (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new CGColor (red, green, blue, alpha);

		public static bool operator == (CGColor a, CGColor b) => a is null ? b is null : a.Equals (b);
		public static bool operator != (CGColor a, CGColor b) => !(a == b);
		/// <summary>
		/// Only the components are compared, so equal numbers in different colour spaces count as
		/// equal here. Core Graphics compares the colour spaces too.
		/// </summary>
		public override bool Equals (object o) => o is CGColor c && c.Components.AsSpan ().SequenceEqual (Components);
		public override int GetHashCode () => Components.Length;
		public void Dispose () { }
	}

	public enum CGColorSpaceModel
	{
		Unknown = -1,
		Monochrome = 0,
		RGB = 1,
	}

	public class CGColorSpace : IDisposable
	{
		CGColorSpace (CGColorSpaceModel model, nint components)
		{
			Model = model;
			Components = components;
		}

		public static CGColorSpace CreateDeviceRGB () => new CGColorSpace (CGColorSpaceModel.RGB, 3);
		public static CGColorSpace CreateGenericRgb () => new CGColorSpace (CGColorSpaceModel.RGB, 3);
		public static CGColorSpace CreateSrgb () => new CGColorSpace (CGColorSpaceModel.RGB, 3);
		public static CGColorSpace CreateDeviceGray () => new CGColorSpace (CGColorSpaceModel.Monochrome, 1);
		public static CGColorSpace CreateGenericGray () => new CGColorSpace (CGColorSpaceModel.Monochrome, 1);

		public CGColorSpaceModel Model { get; }
		public nint Components { get; }
		public void Dispose () { }
	}

	public enum CGImageAlphaInfo : uint
	{
		None,
		PremultipliedLast,
		PremultipliedFirst,
		Last,
		First,
		NoneSkipLast,
		NoneSkipFirst,
		Only,
	}

	[Flags]
	public enum CGBitmapFlags : uint
	{
		None,
		PremultipliedLast,
		PremultipliedFirst,
		Last,
		First,
		NoneSkipLast,
		NoneSkipFirst,
		Only,
		AlphaInfoMask = 0x1F,
		FloatComponents = (1 << 8),
		ByteOrderMask = 0x7000,
		ByteOrderDefault = (0 << 12),
		ByteOrder16Little = (1 << 12),
		ByteOrder32Little = (2 << 12),
		ByteOrder16Big = (3 << 12),
		ByteOrder32Big = (4 << 12),
	}

	/// <summary>An image as rows of pixels: RGBA, 8 bits each, or one gray byte a pixel.</summary>
	public class CGImage : IDisposable
	{
		internal readonly byte [] Pixels;

		internal CGImage (nint width, nint height, nint bytesPerPixel, byte [] pixels)
		{
			Width = width;
			Height = height;
			BitsPerComponent = 8;
			BitsPerPixel = bytesPerPixel * 8;
			BytesPerRow = width * bytesPerPixel;
			Pixels = pixels ?? new byte [(int) (BytesPerRow * height)];
			ColorSpace = bytesPerPixel == 1 ? CGColorSpace.CreateDeviceGray () : CGColorSpace.CreateDeviceRGB ();
			AlphaInfo = bytesPerPixel == 1 ? CGImageAlphaInfo.None : CGImageAlphaInfo.PremultipliedLast;
		}

		/// <summary>The file bytes the image was read from, when it came from a file.</summary>
		internal byte [] Encoded;

		public IntPtr Handle { get; } = Foundation.NSObject.NewHandle ();
		public nint Width { get; }
		public nint Height { get; }
		public nint BitsPerComponent { get; }
		public nint BitsPerPixel { get; }
		public nint BytesPerRow { get; }
		public CGColorSpace ColorSpace { get; }
		public CGImageAlphaInfo AlphaInfo { get; }

		/// <summary>RGBA of the pixel at x, y (from the top-left corner).</summary>
		internal void GetPixel (nint x, nint y, Span<byte> rgba)
		{
			var bpp = (int) (BitsPerPixel / 8);
			var i = (int) (y * BytesPerRow + x * bpp);
			if (bpp == 1) {
				rgba [0] = rgba [1] = rgba [2] = Pixels [i];
				rgba [3] = 255;
			} else {
				Pixels.AsSpan (i, 4).CopyTo (rgba);
			}
		}

		public CGImage Clone () => new CGImage (Width, Height, BitsPerPixel / 8, (byte []) Pixels.Clone ()) { Encoded = Encoded };

		/// <summary>
		/// A rect wholly outside the image gives a 0 by 0 image here, because Intersect returns
		/// Empty. Core Graphics returns no image in that case.
		/// </summary>
		public CGImage WithImageInRect (CGRect rect)
		{
			var r = CGRect.Intersect (rect, new CGRect (0, 0, Width, Height));
			var bpp = (int) (BitsPerPixel / 8);
			var w = (nint) (double) r.Width;
			var h = (nint) (double) r.Height;
			var img = new CGImage (w, h, bpp, null);
			for (nint y = 0; y < h; y++)
				Array.Copy (Pixels, (int) (((nint) (double) r.Y + y) * BytesPerRow + (nint) (double) r.X * bpp), img.Pixels, (int) (y * img.BytesPerRow), (int) img.BytesPerRow);
			return img;
		}

		public void Dispose () { }
	}

	public enum CGLineCap { Butt, Round, Square }
	public enum CGLineJoin { Miter, Round, Bevel }
	public enum CGInterpolationQuality { Default, None, Low, High, Medium }

	/// <summary>A drawing target. Drawing into it is not shown anywhere; only the state is kept.</summary>
	public class CGContext : IDisposable
	{
		public IntPtr Handle { get; } = Foundation.NSObject.NewHandle ();
		public CGInterpolationQuality InterpolationQuality { get; set; }

		public virtual void DrawImage (CGRect rect, CGImage image) { }
		public void SaveState () { }
		public void RestoreState () { }
		/// <summary>
		/// No transform is kept, so CGBitmapContext.DrawImage ignores earlier translate, scale and
		/// rotate calls. Core Graphics applies the CTM to later drawing.
		/// </summary>
		public void TranslateCTM (nfloat tx, nfloat ty) { }
		public void ScaleCTM (nfloat sx, nfloat sy) { }
		public void RotateCTM (nfloat angle) { }
		public void SetFillColor (CGColor color) { }
		public void SetStrokeColor (CGColor color) { }
		public void SetLineWidth (nfloat w) { }
		public void FillRect (CGRect rect) { }
		public void StrokeRect (CGRect rect) { }
		public void AddPath (CGPath path) { }
		public void FillPath () { }
		public void StrokePath () { }
		public void ClipToRect (CGRect rect) { }
		public void Dispose () { }
	}

	/// <summary>A context over a pixel buffer: DrawImage scales the image into the buffer and
	/// ToImage gives the buffer back as an image.</summary>
	public class CGBitmapContext : CGContext
	{
		byte [] pixels;
		readonly IntPtr external;
		readonly int bytesPerPixel;

		public CGBitmapContext (IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
			: this (data, width, height, bitsPerComponent, bytesPerRow, colorSpace, (CGBitmapFlags) bitmapInfo) { }

		public CGBitmapContext (byte [] data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
			: this (IntPtr.Zero, width, height, bitsPerComponent, bytesPerRow, colorSpace, (CGBitmapFlags) bitmapInfo)
		{
			if (data != null)
				pixels = data;
		}

		public CGBitmapContext (byte [] data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGBitmapFlags bitmapInfo)
			: this (IntPtr.Zero, width, height, bitsPerComponent, bytesPerRow, colorSpace, bitmapInfo)
		{
			if (data != null) {
				Array.Copy (data, pixels, Math.Min (data.Length, pixels.Length));
				// If the array's length is not BytesPerRow times Height, drawing goes to a private
				// buffer the caller's array never sees. Core Graphics draws into the given array.
				pixels = data.Length == pixels.Length ? data : pixels;
			}
		}

		public CGBitmapContext (IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGBitmapFlags bitmapInfo)
		{
			Width = width;
			Height = height;
			ColorSpace = colorSpace;
			bytesPerPixel = colorSpace?.Model == CGColorSpaceModel.Monochrome && ((CGImageAlphaInfo) (bitmapInfo & CGBitmapFlags.AlphaInfoMask)) == CGImageAlphaInfo.None ? 1 : 4;
			BytesPerRow = bytesPerRow == 0 ? width * bytesPerPixel : bytesPerRow;
			external = data;
			pixels = new byte [(int) (BytesPerRow * height)];
			if (data != IntPtr.Zero)
				Marshal.Copy (data, pixels, 0, pixels.Length);
		}

		public nint Width { get; }
		public nint Height { get; }
		public nint BytesPerRow { get; }
		public CGColorSpace ColorSpace { get; }

		/// <summary>
		/// This takes the nearest source pixel and overwrites the destination, ignoring
		/// InterpolationQuality and alpha. Core Graphics interpolates and blends over existing
		/// pixels.
		/// </summary>
		public override void DrawImage (CGRect rect, CGImage image)
		{
			if (image == null)
				return;
			Span<byte> rgba = stackalloc byte [4];
			// Core Graphics puts the origin at the bottom left; rows of the buffer go from the top.
			var x0 = (int) Math.Round ((double) rect.X);
			var y0 = (int) Math.Round ((double) (Height - rect.Y - rect.Height));
			var w = (int) Math.Round ((double) rect.Width);
			var h = (int) Math.Round ((double) rect.Height);
			for (int y = Math.Max (0, y0); y < Math.Min ((int) Height, y0 + h); y++) {
				for (int x = Math.Max (0, x0); x < Math.Min ((int) Width, x0 + w); x++) {
					image.GetPixel ((nint) ((long) (x - x0) * image.Width / w), (nint) ((long) (y - y0) * image.Height / h), rgba);
					var i = (int) (y * BytesPerRow + x * bytesPerPixel);
					if (bytesPerPixel == 1)
						pixels [i] = (byte) ((rgba [0] * 299 + rgba [1] * 587 + rgba [2] * 114) / 1000);
					else
						rgba.CopyTo (pixels.AsSpan (i, 4));
				}
			}
			// The whole buffer is copied back over the caller's memory only here, so writes made
			// to that memory since the last draw are lost. Core Graphics draws into it directly.
			if (external != IntPtr.Zero)
				Marshal.Copy (pixels, 0, external, pixels.Length);
		}

		public CGImage ToImage ()
		{
			var img = new CGImage (Width, Height, bytesPerPixel, null);
			for (nint y = 0; y < Height; y++)
				Array.Copy (pixels, (int) (y * BytesPerRow), img.Pixels, (int) (y * img.BytesPerRow), (int) img.BytesPerRow);
			return img;
		}
	}

	public enum CGPathElementType
	{
		MoveToPoint,
		AddLineToPoint,
		AddQuadCurveToPoint,
		AddCurveToPoint,
		CloseSubpath,
	}

	public struct CGPathElement
	{
		public CGPathElementType Type;
		public CGPoint Point1;
		public CGPoint Point2;
		public CGPoint Point3;

		public CGPathElement (int t) { Type = (CGPathElementType) t; Point1 = Point2 = Point3 = CGPoint.Empty; }
	}

	/// <summary>A path that keeps its elements and its bounding box.</summary>
	public class CGPath : IDisposable
	{
		internal readonly List<CGPathElement> Elements = new List<CGPathElement> ();

		public CGPath () { }

		public CGPath (CGPath reference) { Elements.AddRange (reference.Elements); }

		public IntPtr Handle { get; } = Foundation.NSObject.NewHandle ();

		public static CGPath FromRect (CGRect rectangle)
		{
			var p = new CGPath ();
			p.AddRect (rectangle);
			return p;
		}

		/// <summary>
		/// The corners are ignored and a plain rectangle is stored, unlike Core Graphics.
		/// AddEllipseInRect likewise stores a rectangle.
		/// </summary>
		public static CGPath FromRoundedRect (CGRect rectangle, nfloat cornerWidth, nfloat cornerHeight) => FromRect (rectangle);

		/// <summary>
		/// After CloseSubpath this gives (0, 0), since a close element keeps no point. Core
		/// Graphics gives the start of the closed subpath.
		/// </summary>
		public CGPoint CurrentPoint => Elements.Count == 0 ? CGPoint.Empty : Elements [Elements.Count - 1].Point1;

		public bool IsEmpty => Elements.Count == 0;

		/// <summary>
		/// Only stored end points count: curves keep no control points, and arcs keep only two
		/// lines. Core Graphics counts control points here and the real curve in PathBoundingBox.
		/// </summary>
		public CGRect BoundingBox {
			get {
				if (Elements.Count == 0)
					return CGRect.Null;
				double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
				foreach (var e in Elements) {
					if (e.Type == CGPathElementType.CloseSubpath)
						continue;
					minX = Math.Min (minX, e.Point1.X); maxX = Math.Max (maxX, e.Point1.X);
					minY = Math.Min (minY, e.Point1.Y); maxY = Math.Max (maxY, e.Point1.Y);
				}
				return new CGRect (minX, minY, maxX - minX, maxY - minY);
			}
		}

		public CGRect PathBoundingBox => BoundingBox;

		void Add (CGPathElementType type, CGPoint p) => Elements.Add (new CGPathElement ((int) type) { Point1 = p });

		public void MoveToPoint (nfloat x, nfloat y) => Add (CGPathElementType.MoveToPoint, new CGPoint (x, y));
		public void MoveToPoint (CGPoint point) => Add (CGPathElementType.MoveToPoint, point);
		public void AddLineToPoint (nfloat x, nfloat y) => Add (CGPathElementType.AddLineToPoint, new CGPoint (x, y));
		public void AddLineToPoint (CGPoint point) => Add (CGPathElementType.AddLineToPoint, point);
		public void AddQuadCurveToPoint (nfloat cpx, nfloat cpy, nfloat x, nfloat y) => Add (CGPathElementType.AddQuadCurveToPoint, new CGPoint (x, y));
		public void AddCurveToPoint (CGPoint cp1, CGPoint cp2, CGPoint point) => Add (CGPathElementType.AddCurveToPoint, point);
		public void AddCurveToPoint (nfloat cp1x, nfloat cp1y, nfloat cp2x, nfloat cp2y, nfloat x, nfloat y) => Add (CGPathElementType.AddCurveToPoint, new CGPoint (x, y));
		public void CloseSubpath () => Elements.Add (new CGPathElement ((int) CGPathElementType.CloseSubpath));

		public void AddRect (CGRect rect)
		{
			MoveToPoint (rect.X, rect.Y);
			AddLineToPoint (rect.Right, rect.Y);
			AddLineToPoint (rect.Right, rect.Bottom);
			AddLineToPoint (rect.X, rect.Bottom);
			CloseSubpath ();
		}

		public void AddLines (CGPoint [] points)
		{
			for (int i = 0; i < points.Length; i++)
				Add (i == 0 ? CGPathElementType.MoveToPoint : CGPathElementType.AddLineToPoint, points [i]);
		}

		public void AddArc (nfloat x, nfloat y, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise)
		{
			Add (CGPathElementType.AddLineToPoint, new CGPoint (x + radius * Math.Cos (startAngle), y + radius * Math.Sin (startAngle)));
			Add (CGPathElementType.AddLineToPoint, new CGPoint (x + radius * Math.Cos (endAngle), y + radius * Math.Sin (endAngle)));
		}

		public void AddEllipseInRect (CGRect rect) => AddRect (rect);

		public void AddArcToPoint (nfloat x1, nfloat y1, nfloat x2, nfloat y2, nfloat radius)
		{
			Add (CGPathElementType.AddLineToPoint, new CGPoint (x1, y1));
			Add (CGPathElementType.AddLineToPoint, new CGPoint (x2, y2));
		}

		public void AddPath (CGPath path) => Elements.AddRange (path.Elements);

		public void Dispose () { }
	}
}
