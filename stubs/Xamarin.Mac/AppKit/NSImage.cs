// Stands in for Xamarin.Mac (AppKit.NSImage and image representations): an image keeps its bytes
// and its size, read from the PNG, JPEG, GIF or BMP header. Nothing is decoded for display.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSImage : NSObject
	{
		readonly List<NSImageRep> reps = new List<NSImageRep> ();
		byte [] data;
		CGImage cgImage;

		public NSImage () { }
		public NSImage (IntPtr handle) : base (handle) { }
		public NSImage (NSCoder coder) { }
		public NSImage (CGSize aSize) { Size = aSize; }

		public NSImage (string fileName) : this (fileName, false) { }

		public NSImage (string fileName, bool lazy)
		{
			if (File.Exists (fileName))
				Load (File.ReadAllBytes (fileName));
		}

		public NSImage (NSData data)
		{
			if (data != null)
				Load (data.ToArray ());
		}

		public NSImage (NSUrl url) : this (NSData.FromUrl (url)) { }

		public NSImage (CGImage cgImage, CGSize size)
		{
			this.cgImage = cgImage;
			data = cgImage?.Encoded;
			Size = size.IsEmpty && cgImage != null ? new CGSize (cgImage.Width, cgImage.Height) : size;
			reps.Add (new NSBitmapImageRep (cgImage));
		}

		public static NSImage FromStream (Stream stream) => stream == null ? null : new NSImage (NSData.FromStream (stream));

		public static NSImage FromFile (string path) => File.Exists (path) ? new NSImage (path) : null;

		static readonly Dictionary<string, NSImage> named = new Dictionary<string, NSImage> ();

		/// <summary>Finds the named image among the program's files; null when there is none.</summary>
		public static NSImage ImageNamed (string name)
		{
			if (name == null)
				return null;
			lock (named) {
				if (named.TryGetValue (name, out var image))
					return image;
				var path = NSBundle.MainBundle.PathForImageResource (name);
				if (path == null)
					return null;
				image = new NSImage (path) { Name = name };
				named [name] = image;
				return image;
			}
		}

		void Load (byte [] bytes)
		{
			data = bytes;
			Size = ReadSize (bytes);
			reps.Add (new NSBitmapImageRep (NSData.FromArray (bytes)));
		}

		/// <summary>Pixel size from the file header of a PNG, GIF, BMP or JPEG.</summary>
		internal static CGSize ReadSize (byte [] b)
		{
			if (b.Length > 24 && b [0] == 0x89 && b [1] == 'P' && b [2] == 'N' && b [3] == 'G')
				return new CGSize ((b [16] << 24) | (b [17] << 16) | (b [18] << 8) | b [19], (b [20] << 24) | (b [21] << 16) | (b [22] << 8) | b [23]);
			if (b.Length > 10 && b [0] == 'G' && b [1] == 'I' && b [2] == 'F')
				return new CGSize (b [6] | (b [7] << 8), b [8] | (b [9] << 8));
			if (b.Length > 26 && b [0] == 'B' && b [1] == 'M')
				return new CGSize (BitConverter.ToInt32 (b, 18), Math.Abs (BitConverter.ToInt32 (b, 22)));
			if (b.Length > 4 && b [0] == 0xFF && b [1] == 0xD8) {
				int i = 2;
				while (i + 9 < b.Length && b [i] == 0xFF) {
					var marker = b [i + 1];
					var len = (b [i + 2] << 8) | b [i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
						return new CGSize ((b [i + 7] << 8) | b [i + 8], (b [i + 5] << 8) | b [i + 6]);
					i += 2 + len;
				}
			}
			return CGSize.Empty;
		}

		public virtual CGSize Size { get; set; }
		public virtual string Name { get; set; }
		public virtual bool Template { get; set; }
		public virtual string AccessibilityDescription { get; set; }
		public virtual bool IsValid => Size.Width > 0 || data != null || cgImage != null;
		public virtual NSImageRep [] Representations () => reps.ToArray ();
		public virtual void AddRepresentation (NSImageRep imageRep) => reps.Add (imageRep);
		public virtual void RemoveRepresentation (NSImageRep imageRep) => reps.Remove (imageRep);

		public virtual CGImage CGImage => cgImage ??= new CGImage ((nint) (double) Size.Width, (nint) (double) Size.Height, 4, null) { Encoded = data };

		public virtual CGImage AsCGImage (ref CGRect proposedDestRect, NSGraphicsContext referenceContext, NSDictionary hints) => CGImage;

		/// <summary>
		/// Gives the bytes stored for the image in their own format; AppKit encodes TIFF.
		/// </summary>
		public virtual NSData AsTiff () => data != null ? NSData.FromArray (data) : null;

		public virtual NSData AsTiff (NSTiffCompression comp, float aFloat) => AsTiff ();

		internal byte [] Bytes => data;

		public virtual void LockFocus () { }
		public virtual void UnlockFocus () { }
		/// <summary>
		/// Drawing does nothing in this stub; AppKit draws the image into the current context.
		/// </summary>
		public virtual void Draw (CGRect rect) { }
		public virtual void Draw (CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha) { }
		public virtual void DrawInRect (CGRect rect, CGRect fromRect, NSCompositingOperation op, nfloat delta) { }

		/// <summary>
		/// The copy in this stub has no representations; an AppKit copy keeps them.
		/// </summary>
		public virtual NSObject Copy () => new NSImage { data = data, Size = Size, cgImage = cgImage, Name = Name };
	}

	public enum NSTiffCompression : ulong { None = 1, CcittFax3 = 3, CcittFax4 = 4, Lzw = 5, Jpeg = 6, Next = 32766, PackBits = 32773, OldJpeg = 32865 }

	public class NSImageRep : NSObject
	{
		public NSImageRep () { }
		public virtual CGSize Size { get; set; }
		public virtual nint PixelsWide { get; set; }
		public virtual nint PixelsHigh { get; set; }
		public virtual bool HasAlpha { get; set; }
		public virtual nint BitsPerSample { get; set; } = 8;
		public virtual bool Draw () => true;
		public virtual bool DrawInRect (CGRect rect) => true;
	}

	public class NSBitmapImageRep : NSImageRep
	{
		public static readonly NSString CompressionFactor = new NSString ("NSImageCompressionFactor");
		public static readonly NSString CompressionMethod = new NSString ("NSImageCompressionMethod");
		public static readonly NSString FallbackBackgroundColor = new NSString ("NSImageFallbackBackgroundColor");

		readonly byte [] encoded;

		public NSBitmapImageRep (CGImage cgImage)
		{
			CGImage = cgImage;
			encoded = cgImage?.Encoded;
			PixelsWide = cgImage?.Width ?? 0;
			PixelsHigh = cgImage?.Height ?? 0;
			Size = new CGSize (PixelsWide, PixelsHigh);
		}

		public NSBitmapImageRep (NSData data)
		{
			encoded = data?.ToArray ();
			Size = encoded == null ? CGSize.Empty : NSImage.ReadSize (encoded);
			PixelsWide = (nint) (double) Size.Width;
			PixelsHigh = (nint) (double) Size.Height;
		}

		public NSBitmapImageRep (IntPtr planes, nint width, nint height, nint bps, nint spp, bool alpha, bool isPlanar, string colorSpaceName, nint rBytes, nint pBits)
		{
			PixelsWide = width;
			PixelsHigh = height;
			Size = new CGSize (width, height);
			CGImage = new CGImage (width, height, 4, null);
		}

		public static NSBitmapImageRep ImageRepFromData (NSData data) => new NSBitmapImageRep (data);

		public virtual CGImage CGImage { get; private set; }

		public virtual nint BytesPerRow => PixelsWide * 4;

		/// <summary>The image's bytes in the file type asked for. An image read from a file keeps its
		/// own encoding; pixel images are written as an uncompressed BMP.</summary>
		public virtual NSData RepresentationUsingTypeProperties (NSBitmapImageFileType storageType, NSDictionary properties = null)
		{
			if (encoded != null)
				return NSData.FromArray (encoded);
			var img = CGImage;
			if (img == null)
				return null;
			using (var ms = new MemoryStream ())
			using (var w = new BinaryWriter (ms)) {
				int width = (int) img.Width, height = (int) img.Height, stride = width * 4;
				w.Write ((byte) 'B'); w.Write ((byte) 'M');
				w.Write (54 + stride * height); w.Write (0); w.Write (54);
				w.Write (40); w.Write (width); w.Write (-height); w.Write ((short) 1); w.Write ((short) 32);
				w.Write (0); w.Write (stride * height); w.Write (2835); w.Write (2835); w.Write (0); w.Write (0);
				Span<byte> px = stackalloc byte [4];
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++) {
						img.GetPixel (x, y, px);
						w.Write (px [2]); w.Write (px [1]); w.Write (px [0]); w.Write (px [3]);
					}
				w.Flush ();
				return NSData.FromArray (ms.ToArray ());
			}
		}

		public virtual NSData TiffRepresentation => RepresentationUsingTypeProperties (NSBitmapImageFileType.Tiff);
	}
}
