/*
 * Contract for an image that loads from a stream, a byte array or a file name, exposes its size
 * and pixel bytes, and encodes to JPEG.
 */
using System.IO;
using System.Threading.Tasks;

namespace IXVEVO.PageLiftProxy.Abstractions
{
	public interface IDocEnhanceImage
	{
		int Width { get; set; }
		int Height { get; set; }
		byte[] PixelBytes { get; set; }

		Task<bool> Init(Stream stream);
		Task<bool> Init(byte[] imgBytes);
		Task<bool> Init(string filename);
		Task<Stream> ToJpeg();
	}
}
