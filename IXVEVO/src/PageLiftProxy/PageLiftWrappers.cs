/*
 * Wraps the PageLift native handles in disposable classes that release them through the matching
 * interop call. Image is the entry point: it holds an RGB or RGBA handle and runs detection,
 * rectification, dewarping and enhancement. Detection returns Quad, QuadArray, Contour or
 * ContourArray wrappers, and transforms return new Image objects. A Quad can produce a
 * PageSizeArray of PageSize items. Elements taken from an array are non-owning views, while
 * results of detection and creation own their handles. Every disposable wrapper frees its handle
 * on Dispose or, failing that, in its finalizer.
 */
using System;

namespace IXVEVO.PageLiftProxy
{
	public sealed partial class PageLift
	{
		#region PageLift Quad wrapper

		/// <summary>
		/// Wraps a quad handle. Whether Dispose frees the handle depends on who created the
		/// wrapper.
		/// </summary>
		public class Quad : IDisposable
		{
			/// <summary>
			/// False for quads taken from a QuadArray, whose handles the array releases itself.
			/// </summary>
			private bool _ownsPointer;
			private bool _disposed;

			public System.IntPtr Pointer { get; private set; }

			/// <summary>
			/// By default the wrapper takes ownership of the handle and frees it when disposed.
			/// </summary>
			public Quad(System.IntPtr quadPointer, bool ownsPointer = true)
			{
				Pointer = quadPointer;
				_ownsPointer = ownsPointer;
			}

			/// <summary>
			/// Builds an owning quad from integer corners via CreateQuadrilateral, passing the
			/// arguments in the same order.
			/// </summary>
			public static Quad Create(int width, int height, int ulX, int ulY, int llX, int llY, int lrX, int lrY, int urX, int urY)
			{
				return new Quad(PageLift.CreateQuadrilateral(width, height, ulX, ulY, llX, llY, lrX, lrY, urX, urY));
			}

			~Quad()
			{
				Dispose(false);
			}

			/// <summary>
			/// Returns an owning PageSizeArray that the caller should dispose, or null when the
			/// native call returns no array.
			/// </summary>
			public PageSizeArray DetectPageSizes(string countryCode)
			{
				System.IntPtr pageSizeArrayPointer = PageLift.PLQuadCopyDetectedPageSizes(Pointer, countryCode);

				if (System.IntPtr.Zero != pageSizeArrayPointer)
				{
					return new PageSizeArray(pageSizeArrayPointer);
				}
				return null;
			}

			#region IDisposable Support

			/// <summary>
			/// Runs its body only once, guarded by _disposed. It frees the handle only when the
			/// wrapper owns it, but always zeroes Pointer so later native calls see IntPtr.Zero.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					if (System.IntPtr.Zero != Pointer)
					{
						if (_ownsPointer)
						{
							PageLift.PLQuadRelease(Pointer);
						}
						Pointer = System.IntPtr.Zero;
					}

					_disposed = true;

					if (disposing)
					{
						// After an explicit Dispose the handle is already handled, so the
						// finalizer is suppressed.
						GC.SuppressFinalize(this);
					}
				}
			}

			// Code added to correctly implement the disposable pattern.
			public void Dispose()
			{
				// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
				Dispose(true);
			}
			#endregion // IDisposable Support
		}
		#endregion

		#region PageLift QuadArray wrapper

		/// <summary>
		/// Wraps an owned array of quad handles. Dispose frees the array along with the quads it
		/// holds.
		/// </summary>
		public class QuadArray : IDisposable
		{
			private int _length;
			private bool _disposed;

			public System.IntPtr Pointer { get; private set; }

			/// <summary>
			/// Caches the count on first read. Because zero marks "not fetched", an empty array is
			/// asked for its count again on every read.
			/// </summary>
			public int Length
			{
				get
				{
					if (0 == _length)
					{
						_length = PageLift.PLQuadArrayGetCount(Pointer);
					}
					return _length;
				}
			}

			#region Constructors / Destructor

			public QuadArray(System.IntPtr quadPointer)
			{
				Pointer = quadPointer;
			}

			~QuadArray()
			{
				Dispose(false);
			}

			#endregion // Constructors / Destructor

			/// <summary>
			/// Creates a new non-owning Quad on each access. The index goes to the native call
			/// without a range check here.
			/// </summary>
			public Quad this[int index]
			{
				get
				{
					return new Quad(PageLift.PLQuadArrayGetQuadAtIndex(Pointer, index), false);
				}
			}

			#region IDisposable Support

			/// <summary>
			/// Frees the array handle once and zeroes it. Quad wrappers obtained from the indexer
			/// keep their copy of the element pointer.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					if (System.IntPtr.Zero != Pointer)
					{
						PageLift.PLQuadArrayRelease(Pointer);
						Pointer = System.IntPtr.Zero;
					}

					_disposed = true;

					if (disposing)
					{
						GC.SuppressFinalize(this);
					}
				}
			}

			// Code added to correctly implement the disposable pattern.
			public void Dispose()
			{
				// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
				Dispose(true);
			}
			#endregion // IDisposable Support
		}
		#endregion

		#region PageLift Contour wrapper

		/// <summary>
		/// Wraps a page contour handle with the same ownership rule as Quad. Contours from a
		/// ContourArray are not freed by the wrapper.
		/// </summary>
		public class Contour : IDisposable
		{
			private bool _ownsPointer;
			private bool _disposed;

			public System.IntPtr Pointer { get; private set; }

			public Contour(System.IntPtr contourPointer, bool ownsPointer = true)
			{
				Pointer = contourPointer;
				_ownsPointer = ownsPointer;
			}

			~Contour()
			{
				Dispose(false);
			}

			#region IDisposable Support

			protected virtual void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					if (System.IntPtr.Zero != Pointer)
					{
						if (_ownsPointer)
						{
							PageLift.PLPageContourRelease(Pointer);
						}
						Pointer = System.IntPtr.Zero;
					}

					_disposed = true;

					if (disposing)
					{
						GC.SuppressFinalize(this);
					}
				}
			}

			// Code added to correctly implement the disposable pattern.
			public void Dispose()
			{
				// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
				Dispose(true);
			}
			#endregion // IDisposable Support
		}
		#endregion

		#region PageLift Contour Array wrapper

		/// <summary>
		/// Wraps an owned array of page contours. It mirrors QuadArray, with zero-cached Length and
		/// non-owning elements.
		/// </summary>
		public class ContourArray : IDisposable
		{
			private int _length;
			private bool _disposed;

			public System.IntPtr Pointer { get; private set; }

			public int Length
			{
				get
				{
					if (0 == _length)
					{
						_length = PageLift.PLPageContourArrayGetCount(Pointer);
					}
					return _length;
				}
			}

			#region Constructors / Destructor

			public ContourArray(System.IntPtr contourArrayPointer)
			{
				Pointer = contourArrayPointer;
			}

			~ContourArray()
			{
				Dispose(false);
			}

			#endregion // Constructors / Destructor

			/// <summary>
			/// Returns a fresh non-owning Contour on each access.
			/// </summary>
			public Contour this[int index]
			{
				get
				{
					return new Contour(PageLift.PLPageContourArrayGetContourAtIndex(Pointer, index), false);
				}
			}

			#region IDisposable Support

			protected virtual void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					if (System.IntPtr.Zero != Pointer)
					{
						PageLift.PLPageContourArrayRelease(Pointer);
						Pointer = System.IntPtr.Zero;
					}

					_disposed = true;

					if (disposing)
					{
						GC.SuppressFinalize(this);
					}
				}
			}

			// Code added to correctly implement the disposable pattern.
			public void Dispose()
			{
				// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
				Dispose(true);
			}
			#endregion // IDisposable Support
		}
		#endregion

		#region PageLift PageSize wrapper

		/// <summary>
		/// A read-only view of one page size, fetched lazily from native getters. It is not
		/// disposable and never releases its pointer.
		/// </summary>
		public class PageSize
		{
			private System.IntPtr _pointer;
			private double _width;
			private double _height;
			private string _pwgName;

			public double Width
			{
				get
				{
					// Zero marks "not fetched", so a native width of exactly 0.0 is fetched again
					// on every read. Height does the same.
					if (0.0 == _width)
					{
						_width = PageLift.PLPageSizeGetWidth(_pointer);
					}
					return _width;
				}
			}

			public double Height
			{
				get
				{
					if (0.0 == _height)
					{
						_height = PageLift.PLPageSizeGetHeight(_pointer);
					}
					return _height;
				}
			}

			public string PwgName
			{
				get
				{
					if (null == _pwgName)
					{
						System.IntPtr resultPointer = PageLift.PLPageSizeGetPWGName(_pointer);

						// Marshal.PtrToStringAnsi returns null for a zero pointer, so in that case
						// _pwgName stays null and the name is fetched again on the next read.
						_pwgName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(resultPointer);
					}
					return _pwgName;
				}
			}

			public PageSize(System.IntPtr pageSizePointer)
			{
				_pointer = pageSizePointer;
			}
		}
		#endregion

		#region PageLift PageSizeArray wrapper

		/// <summary>
		/// Owns a page size array returned by Quad.DetectPageSizes. Dispose frees it.
		/// </summary>
		public class PageSizeArray : IDisposable
		{
			private int _length;
			private System.IntPtr _pointer;
			private bool _disposed;

			public int Length
			{
				get
				{
					if (0 == _length)
					{
						_length = PageLift.PLPageSizeArrayGetCount(_pointer);
					}
					return _length;
				}
			}

			public PageSizeArray(System.IntPtr pageSizeArrayPointer)
			{
				_pointer = pageSizeArrayPointer;
			}

			~PageSizeArray()
			{
				Dispose(false);
			}

			/// <summary>
			/// Builds a new PageSize over the element pointer on each access.
			/// </summary>
			public PageSize this[int index]
			{
				get
				{
					return new PageSize(PageLift.PLPageSizeArrayGetPageSizeAtIndex(_pointer, index));
				}
			}

			#region IDisposable Support

			// IDisposable
			protected virtual void Dispose(bool disposing)
			{
				// Frees the array once and zeroes the pointer.
				if (!_disposed)
				{
					if (System.IntPtr.Zero != _pointer)
					{
						PageLift.PLPageSizeArrayRelease(_pointer);
						_pointer = System.IntPtr.Zero;
					}

					_disposed = true;

					if (disposing)
					{
						GC.SuppressFinalize(this);
					}
				}
			}

			// Code added to correctly implement the disposable pattern.
			public void Dispose()
			{
				// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
				Dispose(true);
			}
			#endregion // IDisposable Support
		}
		#endregion

		#region PageLift Image wrapper

		/// <summary>
		/// Owns one native image that starts as RGB or RGBA, and creates the other format lazily
		/// when first needed. Both handles are freed on Dispose. Public constructors take an RGBA
		/// handle, while Rectify, DewarpPage and Enhance return new owning Images built from RGB
		/// handles. DPI values are carried unchanged into each result.
		/// </summary>
		public class Image : IDisposable
		{
			/// <summary>
			/// Selects which of the two handle fields the private constructor fills.
			/// </summary>
			public enum ImageType
			{
				RGB = 0,
				RGBA = 1,
			};

			private int _width;
			private int _height;
			private byte[] _pixelBytes;
			private int _bytesPerRow;
			/// <summary>
			/// At most one of these two fields is set at construction. The other is filled by the
			/// converting properties below, and both are released in Dispose.
			/// </summary>
			private System.IntPtr _rgbImagePointer;
			private System.IntPtr _rgbaImagePointer;
			private bool _disposed;

			public int Width
			{
				get
				{
					if (0 == _width)
					{
						// Reads from the RGBA handle if one exists, otherwise from the RGB handle,
						// and caches the result. A width of zero is fetched again on every read.
						_width = System.IntPtr.Zero == _rgbaImagePointer ? PageLift.PLRGBImageGetWidth(_rgbImagePointer) : PageLift.PLRGBAImageGetWidth(_rgbaImagePointer);
					}
					return _width;
				}
				private set
				{
					_width = value;
				}
			}

			public int Height
			{
				get
				{
					if (0 == _height)
					{
						_height = System.IntPtr.Zero == _rgbaImagePointer ? PageLift.PLRGBImageGetHeight(_rgbImagePointer) : PageLift.PLRGBAImageGetHeight(_rgbaImagePointer);
					}
					return _height;
				}
				private set { _height = value; }
			}

			public int DpiX { get; private set; }

			public int DpiY { get; private set; }

			/// <summary>
			/// For an RGB-only image, the first read converts it to RGBA through RGBAImagePointer.
			/// It then caches a managed copy, which does not follow later native changes.
			/// </summary>
			public byte[] PixelBytes
			{
				get
				{
					if (null == _pixelBytes && System.IntPtr.Zero != RGBAImagePointer)
					{
						_pixelBytes = PageLift.GetImageBytes(RGBAImagePointer);
					}
					return _pixelBytes;
				}
				private set
				{
					_pixelBytes = value;
				}
			}

			public int BytesPerRow
			{
				get
				{
					if (0 == _bytesPerRow && System.IntPtr.Zero != RGBAImagePointer)
					{
						_bytesPerRow = PageLift.PLRGBAImageGetBytesPerRow(RGBAImagePointer);
					}
					return _bytesPerRow;
				}

				private set
				{
					_bytesPerRow = value;
				}
			}

			/// <summary>
			/// On first need, converts the RGBA handle to a new RGB handle and stores it. The Image
			/// then owns both handles. It stays zero when neither handle exists.
			/// </summary>
			private System.IntPtr RGBImagePointer
			{
				get
				{
					if (System.IntPtr.Zero == _rgbImagePointer && System.IntPtr.Zero != _rgbaImagePointer)
					{
						_rgbImagePointer = PageLift.PLRGBImageCreateFromRGBAImage(_rgbaImagePointer);
					}
					return _rgbImagePointer;
				}

				set
				{
					_rgbImagePointer = value;
				}
			}

			/// <summary>
			/// The reverse conversion, RGB to RGBA, used by PixelBytes and BytesPerRow. It is
			/// stored and released in the same way.
			/// </summary>
			private System.IntPtr RGBAImagePointer
			{
				get
				{
					if (System.IntPtr.Zero == _rgbaImagePointer && System.IntPtr.Zero != _rgbImagePointer)
					{
						_rgbaImagePointer = PageLift.PLRGBAImageCreateFromRGBImage(_rgbImagePointer);
					}
					return _rgbaImagePointer;
				}

				set
				{
					_rgbaImagePointer = value;
				}
			}

			private Image()
			{
			}

			/// <summary>
			/// Stores the handle in the field matching the type and leaves the other zero. The new
			/// Image takes ownership of the handle.
			/// </summary>
			private Image(System.IntPtr imagePointer, int dpiX, int dpiY, ImageType type)
			{
				_rgbImagePointer = ImageType.RGB == type ? imagePointer : System.IntPtr.Zero;
				_rgbaImagePointer = ImageType.RGBA == type ? imagePointer : System.IntPtr.Zero;
				DpiX = dpiX;
				DpiY = dpiY;
			}

			/// <summary>
			/// Wraps an RGBA handle with known DPI and takes ownership of it.
			/// </summary>
			public Image(System.IntPtr imagePointer, int dpiX, int dpiY) : this(imagePointer, dpiX, dpiY, ImageType.RGBA)
			{
			}

			/// <summary>
			/// Wraps an RGBA handle with DPI set to zero.
			/// </summary>
			public Image(System.IntPtr imagePointer) : this(imagePointer, 0, 0, ImageType.RGBA)
			{
			}

			~Image()
			{
				Dispose(false);
			}

			/// <summary>
			/// Detection runs on the RGB handle, so for an RGBA image this first performs the lazy
			/// conversion. It returns an owning Quad, or null.
			/// </summary>
			public Quad DetectQuad()
			{
				if (System.IntPtr.Zero == RGBImagePointer)
				{
					return null;
				}

				System.IntPtr result = PageLift.PLRGBImageCopyDetectedPageQuad(RGBImagePointer);
				if (System.IntPtr.Zero != result)
				{
					return new Quad(result);
				}
				return null;
			}

			public QuadArray DetectAllQuads()
			{
				if (System.IntPtr.Zero == RGBImagePointer)
				{
					return null;
				}

				System.IntPtr result = PageLift.PLRGBImageCopyAllDetectedPageQuads(RGBImagePointer);
				if (System.IntPtr.Zero != result)
				{
					return new QuadArray(result);
				}
				return null;
			}

			public ContourArray DetectAllContours()
			{
				if (System.IntPtr.Zero == RGBImagePointer)
				{
					return null;
				}

				System.IntPtr result = PageLift.PLRGBImageCopyAllDetectedPageContours(RGBImagePointer);
				if (System.IntPtr.Zero != result)
				{
					return new ContourArray(result);
				}
				return null;
			}
			/// <summary>
			/// Returns null for a missing image, a null quad, or a disposed quad. Otherwise it
			/// returns a new RGB Image. The quad is not consumed and still needs disposing.
			/// </summary>
			public Image Rectify(Quad quad)
			{
				if (System.IntPtr.Zero == RGBImagePointer || null == quad || System.IntPtr.Zero == quad.Pointer)
				{
					return null;
				}

				System.IntPtr result = PageLift.PLRGBImageCreateRectifyingPageFromRGBImage(RGBImagePointer, quad.Pointer);

				if (System.IntPtr.Zero != result)
				{
					return new Image(result, DpiX, DpiY, ImageType.RGB);
				}
				return null;
			}

			public Contour DetectPageContour()
			{
				if (System.IntPtr.Zero == RGBImagePointer)
				{
					return null;
				}

				System.IntPtr result = PageLift.PLRGBImageCopyDetectedPageContour(RGBImagePointer);
				if (System.IntPtr.Zero != result)
				{
					return new Contour(result);
				}
				return null;
			}

			/// <summary>
			/// Checks the contour for null but passes its Pointer through as is. The result is a
			/// new RGB Image that the caller owns.
			/// </summary>
			public Image DewarpPage(Contour pageContour)
			{
				if (System.IntPtr.Zero == RGBImagePointer || null == pageContour)
				{
					return null;
				}

				System.IntPtr result = PageLift.PLRGBImageCreateDewarpingPageFromRGBImage(RGBImagePointer, pageContour.Pointer);

				if (System.IntPtr.Zero != result)
				{
					return new Image(result, DpiX, DpiY, ImageType.RGB);
				}
				return null;
			}

			/// <summary>
			/// The flag goes to the two-argument PLRGBImageCopyEnhanced overload. The enhanced copy
			/// is a new Image. This Image is unchanged and must still be disposed.
			/// </summary>
			public Image Enhance(bool IsAutoHeal)
			{
				if (System.IntPtr.Zero == RGBImagePointer)
				{
					return null;
				}

				System.IntPtr result = PageLift.PLRGBImageCopyEnhanced(RGBImagePointer, IsAutoHeal);
				if (System.IntPtr.Zero != result)
				{
					return new Image(result, DpiX, DpiY, ImageType.RGB);
				}
				return null;
			}

			#region IDisposable Support

			/// <summary>
			/// Drops the cached bytes and frees whichever handles exist, including any created by
			/// lazy conversion. Each handle is zeroed so a repeated call cannot free it twice.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					_pixelBytes = null;

					if (System.IntPtr.Zero != _rgbImagePointer)
					{
						PageLift.PLRGBImageRelease(_rgbImagePointer);
						_rgbImagePointer = System.IntPtr.Zero;
					}
					if (System.IntPtr.Zero != _rgbaImagePointer)
					{
						PageLift.PLRGBAImageRelease(_rgbaImagePointer);
						_rgbaImagePointer = System.IntPtr.Zero;
					}

					_disposed = true;

					if (disposing)
					{
						GC.SuppressFinalize(this);
					}
				}
			}

			// Code added to correctly implement the disposable pattern.
			public void Dispose()
			{
				// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
				Dispose(true);
			}
			#endregion // IDisposable Support
		}
		#endregion
	}
}
