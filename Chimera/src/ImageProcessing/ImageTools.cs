/*
 * Reads and patches the frame height and width held in a JPEG file's SOF0 segment, finding byte
 * patterns by linear search in a 500-byte window. PatchJpegHeader reads the last 500 bytes for a
 * DNL pattern and its height, falling back to actualHeight, then reads the first 500 bytes to find
 * SOF0 and overwrites its two big-endian height bytes in place. GetJpegWidthHeight reads the same
 * position without writing. Both rely on FindFirstOccurrence, whose optional tips list requires a
 * particular byte right after the pattern. GetRandomImageFilename builds a name from the current
 * clock.
 */
using IXVEVO.Jarvis.Logger;
using PCLStorage;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using FileAccess = PCLStorage.FileAccess;

namespace Chimera.ImageProcessing
{
	public sealed class ImageTools
	{
        public class Dimensions
		{
			public int Width;
			public int Height;
		}

		public enum ImageConvertStatus
		{
			Success,
			Failed,
			OutOfMemory
		}

		public enum JpegCompressAmount
		{
			Low,
			Medium,
			High
		}

		/// <summary>
		/// Looks for a DNL header in the jpeg 500 bytes from the end and replaces the height in
		/// the SOF0 header with the DNL value or if that does not exist the passed in height
		/// because the Micro interconnect will send 0 in the SOF0 header.
		/// </summary>
		/// <param name="file"></param>
		/// <param name="actualHeight"></param>
		/// <returns></returns>
        public static async Task<int> PatchJpegHeader(IFile file, int actualHeight = 0)
		{
			byte[] DNL = new byte[] { 0xFF, 0XDC, 0x00, 0x04 };
			byte[] SOF0 = new byte[] { 0xFF, 0XC0, 0x00 };
			// A SOF0 match counts only if the byte right after the pattern equals one of these
			// values, so look-alike byte runs are passed over.
			byte[] SOF0tips = new byte[] { 0x0B, 0x11 };
			int height = 0;
			using (Stream stream = await file.OpenAsync(FileAccess.ReadAndWrite))
			{
				if (stream == null)
				{
					// A null stream returns 0, the same value returned when there is no DNL and no
					// actualHeight.
					return height;
				}
				byte[] buf = new byte[500];
				stream.Seek(stream.Length - 500, SeekOrigin.Begin);
				await stream.ReadAsync(buf, 0, 500);
				int i = FindFirstOccurrence(buf, DNL, null);
				if (i > 0 && i + DNL.Length + 1 < 500)
				{
					// The two bytes after the DNL pattern are read big-endian: 0x04 then 0xB0
					// gives 4 * 256 + 176 = 1200.
					height = buf[i + DNL.Length] * 0x100 + buf[i + DNL.Length + 1];
					Logging.Write("PatchJpegHeader: DNL found, height in jpeg is {0}", height);
				}
				else
				{
					Logging.Write("PatchJpegHeader: DNL not found, using height of {0}", height);
					// With no DNL and an actualHeight of 0 the file is left unchanged.
					if (actualHeight == 0)
					{
						return height;
					}
					else
					{
						height = actualHeight;
					}
				}
				stream.Seek(0, SeekOrigin.Begin);
				await stream.ReadAsync(buf, 0, 500);
				i = FindFirstOccurrence(buf, SOF0, SOF0tips);
				if (i > 0)
				{
					// Skips the three pattern bytes and the two bytes after them, landing on the
					// big-endian height.
					stream.Seek(i + SOF0.Length + 2, SeekOrigin.Begin);
					var binStream = new BinaryWriter(stream);
					binStream.Write((byte)((height >> 8) & 0xFF));
					binStream.Write((byte)(height & 0xFF));
					stream.Flush();
				}
			}
			// The height is returned even when no SOF0 match was found and nothing was written.
			return height;
		}

		public static async Task<Dimensions> GetJpegWidthHeight(IFile file)
		{
			byte[] SOF0 = new byte[] { 0xFF, 0xC0, 0x00 };
			byte[] SOF0tips = new byte[] { 0x0B, 0x11 };
			Dimensions dims = null;
			using (Stream stream = await file.OpenAsync(FileAccess.ReadAndWrite))
			{
				if (stream == null)
				{
					return null;
				}
				byte[] buf = new byte[500];
				stream.Seek(0, SeekOrigin.Begin);
				await stream.ReadAsync(buf, 0, 500);
				int i = FindFirstOccurrence(buf, SOF0, SOF0tips);
				if (i > 0)
				{
					stream.Seek(i + SOF0.Length + 2, SeekOrigin.Begin);
					var binStream = new BinaryReader(stream);
					int heightHi = binStream.ReadByte();
					int heightLo = binStream.ReadByte();
					int height =  heightHi * 0x100 + heightLo;
					int widthHi = binStream.ReadByte();
					int widthLo = binStream.ReadByte();
					int width = widthHi * 0x100 + widthLo;
					dims = new Dimensions
					{
						Height = height,
						Width = width
					};
					stream.Flush();
				}
			}
			// Stays null when the stream is null or no SOF0 match lies in the first 500 bytes.
			return dims;
		}

		/// <summary>
		/// Returns the index of the first full needle match, or -1 if none; the needle must be
		/// non-empty, because needle[0] is read at every haystack position.
		/// </summary>
		public static int FindFirstOccurrence(byte[] haystack, byte[] needle, byte[] tips)
		{
			int pos = -1;
			for (int i = 0; i < haystack.Length; i++)
			{
				// Check if matched
				if (needle[0] == haystack[i])
				{
					// k walks the haystack beside the needle; after a full match it points at the
					// byte just past the pattern, which the tips check reads.
					bool matched = true;

					int k = i;
					for (int j = 0; j < needle.Length; j++)
					{
						if (k < haystack.Length && needle[j] == haystack[k])
						{
							k++;
							continue;
						}
						matched = false;
						break;
					}

					// Found a match
					if (matched)
					{
						// Check for tips
						if (tips != null)
						{
							// Found a tips match
							if (k < haystack.Length && tips.Any(tip => tip == haystack[k]))
							{
								pos = i;
								break;
							}
							// Tips not found, need to search again
							continue;
						}
						// Reached only when tips is null, so the first full match wins.
						pos = i;
						break;
					}
				}
			}
			return pos;
		}

		public static string GetRandomImageFilename()
		{
			DateTime time = DateTime.Now;
			// Fields are not zero-padded, so 9:05:03.042 gives "scan95342.jpg".
			return string.Format("scan{0}{1}{2}{3}.jpg", time.Hour, time.Minute, time.Second, time.Millisecond);
		}
    }
}
