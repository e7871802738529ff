/*
 * Holds an uncompressed raster as a flat byte array sized at four bytes per pixel, with an id
 * taken from a static counter. The constructors and SetSize allocate the buffer from Width and
 * Height. Copy takes another image's size, pixels and id, and reuses its own buffer when the byte
 * count is unchanged. Clear fills the buffer with 255.
 */
namespace Chimera.ImageProcessing
{
    using System;
    using System.Collections.Generic;
    using IXVEVO.Jarvis.DeviceSvcs;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using IXVEVO.Jarvis.Logger;

    public class WorkingImage
    {
        public int Width;
        public int Height;
        public int Resolution;
        public byte[] Data;

        /// <summary>
        /// Four bytes per pixel with no row padding, so a 100-pixel-wide row is 400 bytes.
        /// </summary>
        public int Stride { get { return (Width * 4); } }
        public int Size { get { return (Height * Stride); } }

        public int id;
        /// <summary>
        /// Shared by every instance; each constructor takes the next value, while Copy takes the
        /// source's id instead.
        /// </summary>
        static int ids = 0;

        public WorkingImage()
        {
            Width = 1;
            Height = 1;
            Resolution = 200;
            Data = new byte[4];
            id = ids++;
        }
        public WorkingImage(WorkingImage src)
        {
            Width = src.Width;
            Height = src.Height;
            Resolution = src.Resolution;
            Data = new byte[Size];
            src.Data.CopyTo(Data, 0);
            id = ids++;
        }
        public void SetSize(int W, int h)
        {
            Width = W;
            Height = h;
            // Earlier pixel data is discarded and the new buffer starts as all zeros.
            Data = new byte[Size];
        }

        public void Copy(WorkingImage src)
        {
            int origSize = Size;

            Width   = src.Width;
            Height  = src.Height;
            Resolution = src.Resolution;
            // A 100x50 image copied from a 50x100 one keeps its 20000-byte array, because only a
            // change in byte count reallocates.
            if (Size != origSize)
                Data = new byte[Size];
            try { src.Data.CopyTo(Data, 0); }
            catch (Exception e) { Logging.WriteException(e); }
            id = src.id;
        }

        public void Clear()
        {
            int sz = Size;
            for (int i = 0; i < sz; i++)
                Data[i] = 255;
        }        

    }
}
