/*
 * Declares the P/Invoke entry points of the native page library and two helpers that move pixel
 * data across the boundary. The native API works on opaque handles: RGB and RGBA images, quads,
 * page contours and their arrays, and page sizes and their arrays. Functions with Copy or Create
 * in their names return new handles, which the caller later hands to the matching Release
 * function. CreateRGBAImage copies a managed buffer into a new native RGBA image, and
 * GetImageBytes copies the pixels of an RGBA image back into a managed array.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.PageLiftProxy
{
	public sealed partial class PageLift
	{
		#region Structures

		/// <summary>
		/// Sequential layout makes the corner getters return this struct by value as two doubles, x
		/// first and y second.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Point
		{
			public double x, y;
		}

		#endregion

		#region DLL Entry

		// RGB Image

		[DllImport(LibraryPath, EntryPoint = "PLRGBImageCopyEnhanced")]
		public static extern System.IntPtr PLRGBImageCopyEnhanced(System.IntPtr rgbImage);

		/// <summary>
		/// Binds the same native entry point as the overload above, but this one also passes the
		/// hole-punch removal flag. Image.Enhance calls this overload.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "PLRGBImageCopyEnhanced")]
		public static extern System.IntPtr PLRGBImageCopyEnhanced(System.IntPtr rgbImage, bool inRemoveHolePunch);

		[DllImport(LibraryPath, EntryPoint = "PLRGBImageCopyDetectedPageQuad")]
		public static extern System.IntPtr PLRGBImageCopyDetectedPageQuad(System.IntPtr rgbImage);
		
		[DllImport(LibraryPath, EntryPoint = "PLRGBImageCopyAllDetectedPageQuads")]
		public static extern System.IntPtr PLRGBImageCopyAllDetectedPageQuads(System.IntPtr rgbImage);

		[DllImport(LibraryPath, EntryPoint = "PLRGBImageCopyDetectedPageContour")]
		public static extern System.IntPtr PLRGBImageCopyDetectedPageContour(System.IntPtr rgbImage);

		[DllImport(LibraryPath, EntryPoint = "PLRGBImageCopyAllDetectedPageContours")]
		public static extern System.IntPtr PLRGBImageCopyAllDetectedPageContours(System.IntPtr rgbImage);

		/// <summary>
		/// The second argument is a quad handle, such as Quad.Pointer. The result is a new RGB
		/// image handle.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "PLRGBImageCreateRectifyingPageFromRGBImage")]
		public static extern System.IntPtr PLRGBImageCreateRectifyingPageFromRGBImage(System.IntPtr rgbImage, System.IntPtr quadPointer);

		[DllImport(LibraryPath, EntryPoint = "PLRGBImageCreateDewarpingPageFromRGBImage")]
		public static extern System.IntPtr PLRGBImageCreateDewarpingPageFromRGBImage(System.IntPtr rgbImage, System.IntPtr pageContour);

		/// <summary>
		/// The country code is marshalled as a string. The returned size array is wrapped by
		/// PageSizeArray, which releases it.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "PLQuadCopyDetectedPageSizes")]
		public static extern System.IntPtr PLQuadCopyDetectedPageSizes(System.IntPtr quad, string countryCode);

		/// <summary>
		/// Converts an RGBA handle into a new RGB handle. The Image class uses this to get an RGB
		/// handle lazily for detection calls.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "PLRGBImageCreateFromRGBAImage")]
		public static extern System.IntPtr PLRGBImageCreateFromRGBAImage(System.IntPtr rgbImage);

		/// <summary>
		/// Frees an RGB image handle. The Image class calls it for every RGB handle it holds,
		/// whether the handle was passed in or converted.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "PLRGBImageRelease")]
		public static extern void PLRGBImageRelease(System.IntPtr rgbImage);

		[DllImport(LibraryPath, EntryPoint = "PLRGBImageGetWidth")]
		public static extern int PLRGBImageGetWidth(System.IntPtr rgbImage);

		[DllImport(LibraryPath, EntryPoint = "PLRGBImageGetHeight")]
		public static extern int PLRGBImageGetHeight(System.IntPtr rgbImage);


		// RGBA Image

		[DllImport(LibraryPath, EntryPoint = "PLRGBAImageCreate")]
		public static extern System.IntPtr PLRGBAImageCreate(int width, int height);

		[DllImport(LibraryPath, EntryPoint = "PLRGBAImageCreateFromRGBImage")]
		public static extern System.IntPtr PLRGBAImageCreateFromRGBImage(System.IntPtr rgbImage);

		[DllImport(LibraryPath, EntryPoint = "PLRGBAImageRelease")]
		public static extern void PLRGBAImageRelease(System.IntPtr rgbaImage);

		/// <summary>
		/// Returns a pointer to the image's own pixel storage. CreateRGBAImage writes through this
		/// pointer and GetImageBytes reads through it.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "PLRGBAImageGetBytes")]
		public static extern System.IntPtr PLRGBAImageGetBytes(System.IntPtr rgbaImage);

		[DllImport(LibraryPath, EntryPoint = "PLRGBAImageGetWidth")]
		public static extern int PLRGBAImageGetWidth(System.IntPtr rgbaImage);

		[DllImport(LibraryPath, EntryPoint = "PLRGBAImageGetHeight")]
		public static extern int PLRGBAImageGetHeight(System.IntPtr rgbaImage);

		/// <summary>
		/// The row stride, not the width, is what buffer sizes are computed from in this file.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "PLRGBAImageGetBytesPerRow")]
		public static extern int PLRGBAImageGetBytesPerRow(System.IntPtr rgbaImage);


		// Quad Array

		[DllImport(LibraryPath, EntryPoint = "PLQuadArrayRelease")]
		public static extern bool PLQuadArrayRelease(System.IntPtr quadList);

		[DllImport(LibraryPath, EntryPoint = "PLQuadArrayGetCount")]
		public static extern int PLQuadArrayGetCount(System.IntPtr quadList);

		/// <summary>
		/// Returns an element handle. The wrappers treat it as borrowed from the array and never
		/// release it separately.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "PLQuadArrayGetQuadAtIndex")]
		public static extern System.IntPtr PLQuadArrayGetQuadAtIndex(System.IntPtr quadList, int index);


		// Quad

		[DllImport(LibraryPath, EntryPoint = "PLQuadRelease")]
		public static extern void PLQuadRelease(System.IntPtr quad);
		[DllImport(LibraryPath, EntryPoint = "PLQuadGetUpperLeftCorner")]
		public static extern Point PLQuadGetUpperLeftCorner(System.IntPtr quad);

		[DllImport(LibraryPath, EntryPoint = "PLQuadGetLowerLeftCorner")]
		public static extern Point PLQuadGetLowerLeftCorner(System.IntPtr quad);

		[DllImport(LibraryPath, EntryPoint = "PLQuadGetLowerRightCorner")]
		public static extern Point PLQuadGetLowerRightCorner(System.IntPtr quad);

		[DllImport(LibraryPath, EntryPoint = "PLQuadGetUpperRightCorner")]
		public static extern Point PLQuadGetUpperRightCorner(System.IntPtr quad);

		/// <summary>
		/// The corner arguments run upper-left, lower-left, lower-right, upper-right, the same
		/// order as the PLQuadGet*Corner getters.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "CreateQuadrilateral")]
		public static extern System.IntPtr CreateQuadrilateral(
			int width, int height,
			int ulX, int ulY,
			int llX, int llY,
			int lrX, int lrY,
			int urX, int urY);

		// Page Contour Array

		[DllImport(LibraryPath, EntryPoint = "PLPageContourArrayRelease")]
		public static extern bool PLPageContourArrayRelease(System.IntPtr contourList);

		[DllImport(LibraryPath, EntryPoint = "PLPageContourArrayGetCount")]
		public static extern int PLPageContourArrayGetCount(System.IntPtr contourList);

		[DllImport(LibraryPath, EntryPoint = "PLPageContourArrayGetContourAtIndex")]
		public static extern System.IntPtr PLPageContourArrayGetContourAtIndex(System.IntPtr contourList, int index);

		// Page Contour

		[DllImport(LibraryPath, EntryPoint = "PLPageContourGetUpperLeftCorner")]
		public static extern Point PLPageContourGetUpperLeftCorner(System.IntPtr contour);

		[DllImport(LibraryPath, EntryPoint = "PLPageContourGetLowerLeftCorner")]
		public static extern Point PLPageContourGetLowerLeftCorner(System.IntPtr contour);

		[DllImport(LibraryPath, EntryPoint = "PLPageContourGetLowerRightCorner")]
		public static extern Point PLPageContourGetLowerRightCorner(System.IntPtr contour);

		[DllImport(LibraryPath, EntryPoint = "PLPageContourGetUpperRightCorner")]
		public static extern Point PLPageContourGetUpperRightCorner(System.IntPtr contour);

		[DllImport(LibraryPath, EntryPoint = "PLPageContourRelease")]
		public static extern void PLPageContourRelease(System.IntPtr pageContour);

		// Page Size

		[DllImport(LibraryPath, EntryPoint = "PLPageSizeArrayRelease")]
		public static extern void PLPageSizeArrayRelease(System.IntPtr pageSizeArray);

		[DllImport(LibraryPath, EntryPoint = "PLPageSizeArrayGetCount")]
		public static extern int PLPageSizeArrayGetCount(System.IntPtr inPageSizeArray);

		[DllImport(LibraryPath, EntryPoint = "PLPageSizeArrayGetPageSizeAtIndex")]
		public static extern System.IntPtr PLPageSizeArrayGetPageSizeAtIndex(System.IntPtr pageSizeArray, int index);

		[DllImport(LibraryPath, EntryPoint = "PLPageSizeGetWidth")]
		public static extern double PLPageSizeGetWidth(System.IntPtr pageSize);

		[DllImport(LibraryPath, EntryPoint = "PLPageSizeGetHeight")]
		public static extern double PLPageSizeGetHeight(System.IntPtr pageSize);

		/// <summary>
		/// Returns a pointer to a C string, which PageSize.PwgName reads as ANSI.
		/// </summary>
		[DllImport(LibraryPath, EntryPoint = "PLPageSizeGetPWGName")]
		public static extern System.IntPtr PLPageSizeGetPWGName(System.IntPtr pageSize);
		#endregion

		/// <summary>
		/// Returns a new RGBA handle owned by the caller, or IntPtr.Zero when the input is null,
		/// creation fails, or the buffer size does not match. The buffer must hold exactly
		/// bytesPerRow × height bytes, using the stride the native image reports. For example, a
		/// stride of 400 and a height of 50 require 20000 bytes.
		/// </summary>
		public static System.IntPtr CreateRGBAImage(byte[] inputBytes, int width, int height)
		{
			if (null == inputBytes)
			{
				return System.IntPtr.Zero;
			}

			// Create New RGBA image
			System.IntPtr imageRef = PageLift.PLRGBAImageCreate(width, height);
			if (System.IntPtr.Zero == imageRef)
			{
				return System.IntPtr.Zero;
			}

			// Validate that byte buffer is large enough for the image
			if (PageLift.PLRGBAImageGetBytesPerRow(imageRef) * height != inputBytes.Length)
			{
				// Frees the image that was just created so a size mismatch does not leak the
				// handle.
				PageLift.PLRGBAImageRelease(imageRef);
				return System.IntPtr.Zero;
			}
			// Copy byte data into image structure
			System.IntPtr imageBytesPointer = PageLift.PLRGBAImageGetBytes(imageRef);

			// Copies the whole buffer straight into the native pixel storage. The size check above
			// makes this exactly fill the image.
			Marshal.Copy(inputBytes, 0, imageBytesPointer, inputBytes.Length);

			return imageRef;
		}

		/// <summary>
		/// Returns a fresh managed copy of the pixels, sized as stride × height. It returns null
		/// for a zero handle, a zero byte count, or a null pixel pointer. Later changes to the
		/// native image are not reflected in the returned array.
		/// </summary>
		public static byte[] GetImageBytes(System.IntPtr rgbaImage)
		{
			if (System.IntPtr.Zero == rgbaImage)
			{
				return null;
			}
			int height = PageLift.PLRGBAImageGetHeight(rgbaImage);
			// A reported height or stride of zero gives zero here, which leads to the null return
			// below.
			int bytesCount = PageLift.PLRGBAImageGetBytesPerRow(rgbaImage) * height;
			if (0 == bytesCount)
			{
				return null;
			}

			System.IntPtr imageBytesPointer = PageLift.PLRGBAImageGetBytes(rgbaImage);

			if (System.IntPtr.Zero == imageBytesPointer)
			{
				return null;
			}

			byte[] rgbaByteArray = new byte[bytesCount];
			Marshal.Copy(imageBytesPointer, rgbaByteArray, 0, bytesCount);

			return rgbaByteArray;
		}
	}
}
