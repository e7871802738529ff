/*
 * Transforms images held in WorkingImage buffers, where each pixel takes 4 bytes and rows start
 * Stride bytes apart; the routines that copy or change pixels touch the first three bytes of each
 * and leave the fourth alone. Invert and ApplyLut, fed by CreateLUT, edit a buffer in place, while
 * Resample, the right-angle rotations, the crops and the straighteners size the destination with
 * SetSize and fill it from the source. Straighten and FastStraighten first store the angle's sine
 * and cosine and both images' centres in instance fields, as doubles and in fixed point scaled by
 * 1 << factor, and Reflect10000 reads them for every pixel. CropStraighten chains CropPad, a
 * straightener and CenterCrop, and the Auto methods pass the raw buffer to ProcessImage.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Chimera.APIHelper;
using IXVEVO.Jarvis.Logger;

namespace Chimera.ImageProcessing
{
    public class Xform
    {
        /// <summary>
        /// Milliseconds that a FastStraighten call may take before it sets its
        /// recommendFastStraighten output.
        /// </summary>
        const int FastStraightenTimeThreshold = 300;

        /// <summary>
        /// Fixed-point shift: fields and locals with 10000 in their names hold values multiplied by
        /// 1 &lt;&lt; factor, which is 512, so sub-pixel positions carry 9 fractional bits.
        /// </summary>
        private int factor = 9;
        /// <summary>
        /// Straighten and FastStraighten write these fields on each call and Reflect10000 reads
        /// them, so each straighten call relies on them staying unchanged until its pixel loop
        /// ends.
        /// </summary>
        private double _dstCenterX;
        private double _dstCenterY;
        private double _srcCenterX;
        private double _srcCenterY;
        private double _sinAng;
        private double _cosAng;
        /// <summary>
        /// Fixed-point copies of the values above, rounded at scale 512; these, not the doubles,
        /// drive the per-pixel mapping in Reflect10000.
        /// </summary>
        private int _sinAng10000;
        private int _cosAng10000;
        private int _dstCenterX10000;
        private int _dstCenterY10000;
        private int _srcCenterX10000;
        private int _srcCenterY10000;

        public string TestFilename { get; set; }

        /// <summary>
        /// Hands the image's size, resolution and data to a BitmapImage named by filename and
        /// awaits SaveFile; the using blocks dispose the bitmap and the logging scope afterwards.
        /// </summary>
        private async Task SaveWorkingImage(WorkingImage Img, string filename)
        {
            using (Logging l = new Logging(this))
            {
                using (BitmapImage bmp = new BitmapImage(filename, Img.Width, Img.Height))
                {
                    bmp.Width = Img.Width;
                    bmp.Height = Img.Height;
                    bmp.Resolution = Img.Resolution;
                    bmp.Data = Img.Data;
                    await bmp.SaveFile();
                }
            }
        }
        /// <summary>
        /// In place invert will invert the image to produce a negative image
        /// </summary>
        /// <param name="img"></param>
        public void Invert(WorkingImage img)
        {
            using (Logging l = new Logging(this))
            {
                int x;
                int srcRowOffset = 0;

                for (int y = 0; y < img.Height; y++)
                {
                    // Each row start is taken from Stride, so bytes between a row's last pixel and
                    // the next row are skipped. A channel value of 200 becomes 55.
                    srcRowOffset = y * img.Stride;
                    for (x = 0; x < img.Width; x++)
                    {
                        img.Data[srcRowOffset] = (byte)(255 - img.Data[srcRowOffset]);
                        img.Data[srcRowOffset + 1] = (byte)(255 - img.Data[srcRowOffset + 1]);
                        img.Data[srcRowOffset + 2] = (byte)(255 - img.Data[srcRowOffset + 2]);
                        srcRowOffset += 4; // uint is 4 bytes per pixel
                    }
                }
            }
        }
        /// <summary>
        /// create a linear lookup table for brightness and contrast
        /// </summary>
        /// <param name="img"></param>
        /// <param name="brightness"></param>
        /// <param name="contrast"></param>
        /// <param name="LUT"></param>
        public void CreateLUT(WorkingImage img, int brightness, int contrast, ref byte[] LUT)
        {
            // The table is a line of slope M through the point (threshold, 128): brightness only
            // moves threshold and contrast only sets M. For brightness 20 and contrast 0,
            // threshold is 108, M is near 0.999, and entry 200 becomes (int)(92 * 0.999 + 128) =
            // 219.
            int[] tmpLUT = new int[256];
            // get initial values
            for (int i = 0; i < 256; i++)
            {
                tmpLUT[i] = i + brightness;
            }
            // parse for threshold value

            int threshold = 0;
            // threshold is the first input whose shifted value reaches 128, that is 128 -
            // brightness; brightness of 128 or more leaves it at 0, and below -127 no entry
            // qualifies, so it also stays 0.
            for (int i = 0; i < 256; i++)
            {
                if (tmpLUT[i] >= 128)
                {
                    threshold = i;
                    break;
                }
            }
            // adjust contrasts
            double M = Math.Tan((45 + contrast * 45 / 100) * 3.14 / 180);
            // contrast * 45 / 100 uses integer division, so the angle moves in whole degrees:
            // contrast 50 gives 67 degrees and M of about 2.36, while contrast -100 gives 0
            // degrees and a flat table of 128. Above 100 the angle passes 90 degrees, where tan is
            // negative, and the sign is dropped here.
            if (M < 0)
            {
                M = -M;
            }
            for (int i = 0; i < 256; i++)
            {
                double x = i - threshold;
                tmpLUT[i] = (int)(x * M + 128);
            }
            // Clamping to 0..255 before the byte cast stops values from wrapping; LUT must hold at
            // least 256 entries.
            for (int i = 0; i < 256; i++)
            {
                int x = tmpLUT[i];
                if (x < 0) x = 0;
                if (x > 255) x = 255;
                LUT[i] = (byte)x;
            }
        }
        /// <summary>
        /// this will apply the LUT to the image
        /// </summary>
        /// <param name="img"></param>
        /// <param name="LUT"></param>
        public void ApplyLut(WorkingImage img, byte[] LUT)
        {
            using (Logging l = new Logging(this))
            {
                int x;
                int srcRowOffset = 0;

                for (int y = 0; y < img.Height; y++)
                {
                    // Each of the first three bytes is replaced by its table entry; the fourth
                    // byte and any row padding stay unchanged.
                    srcRowOffset = y * img.Stride;
                    for (x = 0; x < img.Width; x++)
                    {
                        img.Data[srcRowOffset] = LUT[img.Data[srcRowOffset]];
                        img.Data[srcRowOffset + 1] = LUT[img.Data[srcRowOffset + 1]];
                        img.Data[srcRowOffset + 2] = LUT[img.Data[srcRowOffset + 2]];
                        srcRowOffset += 4; // uint is 4 bytes per pixel
                    }
                }
            }
        }
        /// <summary>
        /// calculate scale fator for resizing with BiDirection set to true, 
        /// crop and pad operations can be done in one target space of size destWidth, destHeight.
        /// If BiDirection is false the scale factor will maintain aspect ratio.
        /// </summary>
        /// <param name="srcWidth"></param>
        /// <param name="srcHeight"></param>
        /// <param name="dstWidth"></param>
        /// <param name="dstHeight"></param>
        /// <param name="BiDirection"></param>
        /// <returns></returns>
        public double CalcScaleFactor(int srcWidth, int srcHeight, int dstWidth, int dstHeight, bool BiDirection) {

            // Without BiDirection the result is the smaller of dstWidth / srcWidth and dstHeight /
            // srcHeight, so the scaled source fits inside the target: 2000x1000 into 800x600 gives
            // 0.4, producing 800x400.
            double dstRatio = (double)dstHeight / (double)dstWidth;
            double srcRatio = (double)srcHeight / (double)srcWidth;
            
            double scaleOut = (double)dstWidth / (double)srcWidth;
            
            if (srcRatio > dstRatio)
            {
                scaleOut = (double)dstHeight / (double)srcHeight;
            }

            if (BiDirection)
            {
                // BiDirection also fits the source turned 90 degrees, with width and height
                // swapped, and keeps the larger scale: 1000x2000 into 800x600 gives 0.3 upright
                // but 0.4 turned, so 0.4 is returned.
                double srcRatioBi = (double)srcWidth / (double)srcHeight;
                double scaleOutBi = (double)dstWidth / (double)srcHeight;
                
                if (srcRatioBi > dstRatio)
                {
                    scaleOutBi = (double)dstHeight / (double)srcWidth;
                }
                if (scaleOutBi > scaleOut)
                {
                    scaleOut = scaleOutBi;
                }

            }
            return scaleOut;
        }
        
        /// <summary>
        /// calculates the desired size and resamples dstImg using fast or high quality, true is nearest neighbor
        /// </summary>
        /// <param name="srcImg"></param>
        /// <param name="dstImg"></param>
        /// <param name="Dim"></param>
        /// <param name="fast"></param>
        /// <param name="BiDirection"></param>
        /// <param name="outScale"></param>
        /// <returns></returns>
        public bool Resample(WorkingImage srcImg, WorkingImage dstImg, Rect Dim, bool fast, bool BiDirection, ref double outScale)
        {
            using (Logging lo = new Logging(this))
            {
                outScale = CalcScaleFactor(srcImg.Width, srcImg.Height, Dim.Width, Dim.Height, BiDirection);

                // Sizes are truncated: a source 1999 pixels high at scale 0.4 gives 799 rows.
                int destHeight = (int)(srcImg.Height * outScale);
                int destWidth = (int)(srcImg.Width * outScale);

                dstImg.SetSize(destWidth, destHeight);
                dstImg.Resolution = srcImg.Resolution;

                // The averaging path only handles shrinking, so any scale of 1 or more uses
                // nearest neighbour whatever fast says.
                if (fast || (outScale >= 1.0))
                {
                    ResampleNearestNeighbor(srcImg, dstImg);
                }
                else
                {
                    ResampleAverging(srcImg, dstImg);
                }

                return true;
            }
        }

        private bool ResampleNearestNeighbor(WorkingImage srcImg, WorkingImage dstImg)
        {
            Logging.Write("Resample Nearest Neighbor to W={0}  H={1}", dstImg.Width, dstImg.Height);
            double xScale = (double)dstImg.Width / (double)srcImg.Width;
            double yScale = (double)dstImg.Height / (double)srcImg.Height;
			int dstOffset;
			int srcOffset;

            for (int y = 0; y < dstImg.Height; y++)
            {
                for (int x = 0; x < dstImg.Width; x++)
                {
                    dstOffset = (y * dstImg.Stride) + (x * 4);
                    // Each output pixel copies the source pixel at its coordinate divided by the
                    // scale, truncated: shrinking 1000 columns to 400 maps column 399 to (int)(399
                    // / 0.4) = 997.
                    srcOffset = ((int)(y / yScale) * srcImg.Stride) + ((int)(x / xScale) * 4);
 					dstImg.Data[dstOffset] = srcImg.Data[srcOffset];
					dstImg.Data[dstOffset + 1] = srcImg.Data[srcOffset + 1];
					dstImg.Data[dstOffset + 2] = srcImg.Data[srcOffset + 2];
                }
            }

            return true;
        }

        private bool ResampleAverging(WorkingImage srcImg, WorkingImage dstImg)
        {
            Logging.Write("Resample Averaging to W={0}  H={1}", dstImg.Width, dstImg.Height);
            // Two box-filter passes: the first averages along each source row into
            // theIntermediate, a buffer dstImg.Stride bytes per row and srcImg.Height rows tall;
            // the second averages down each column of that buffer into dstImg. xScale and yScale
            // are source pixels per output pixel, at least 1 when called from Resample.
            double xScale = (double)srcImg.Width / (double)dstImg.Width;
            double yScale = (double)srcImg.Height / (double)dstImg.Height;

            var theIntermediate = new byte[dstImg.Stride * srcImg.Height];
            double xWeight = 0.0;
			int x,y;
            double xRemainder = 0.0;
            double xRemainPrev = 1.0;
            int xNext;
            int iPixelCnt;
            double yWeight = 0.0;
            double yRemainder = 0.0;
            int sPixelCnt;
            double yRemainPrev = 1.0;
            int yNext;
            double rsum;
            double gsum;
            double bsum;
            int xdiv = dstImg.Width - 1;
            int ydiv = dstImg.Height - 1;
            int iSrcPixel;
            int iDstPixel;

            try
            {
                for (y = 0; y < srcImg.Height; y++)
                {
                    iSrcPixel = y * srcImg.Stride;
                    iDstPixel = y * dstImg.Stride;
                    // For each row, xRemainPrev is the part of the current source pixel not yet
                    // used, starting as a whole pixel.
                    xRemainder = 0.0;
                    xRemainPrev = 1.0;
                    iPixelCnt = 0;
                    for (x = 0; x < dstImg.Width; x++)
                    {
                        double xTmp = xScale;
                        // Each output pixel covers xScale source pixels. If the unused part of the
                        // current pixel exceeds that span, that pixel alone gives the whole
                        // weight; otherwise its remaining part is used, then xNext whole pixels,
                        // then the fraction xRemainder of the one after. With xScale 2.5 the first
                        // output sums p0 + p1 + 0.5 * p2 and the second 0.5 * p2 + p3 + p4, each
                        // divided by 2.5.
                        if (xRemainPrev > xTmp)
                        {
                            xWeight = xTmp;
                            xRemainPrev = xRemainPrev - xTmp;
                            xNext = 0;
                            xRemainder = 0.0;
                        }
                        else
                        {
                            xWeight = xRemainPrev;
                            xTmp = xTmp - xWeight;
                            xNext = (int)xTmp;
                            xRemainder = xTmp - xNext;
                            xRemainPrev = 1.0 - xRemainder;
                        }
                        rsum = srcImg.Data[iSrcPixel] * xWeight;
                        gsum = srcImg.Data[iSrcPixel + 1] * xWeight;
                        bsum = srcImg.Data[iSrcPixel + 2] * xWeight;


                        // Moves past the current pixel only when more source is needed; otherwise
                        // the next output keeps drawing on it.
                        if ((xNext > 0) || (xRemainder > 0.01))
                        {
                            iSrcPixel += 4;
                            iPixelCnt += 1;
                        }
                        for (int i = 0; i < xNext; i++)
                        {
                            rsum += srcImg.Data[iSrcPixel];
                            gsum += srcImg.Data[iSrcPixel + 1];
                            bsum += srcImg.Data[iSrcPixel + 2];
                            iSrcPixel += 4;
                            iPixelCnt += 1;
                        }
                        // Fractions of 0.01 or less are not added.
                        if (xRemainder > 0.01)
                        {
                            rsum += srcImg.Data[iSrcPixel] * xRemainder;
                            gsum += srcImg.Data[iSrcPixel + 1] * xRemainder;
                            bsum += srcImg.Data[iSrcPixel + 2] * xRemainder;
                        }
                        // Dividing by xScale turns the weighted sum into an average; the byte cast
                        // truncates it.
                        theIntermediate[iDstPixel] = (byte)(rsum / xScale);
                        theIntermediate[iDstPixel + 1] = (byte)(gsum / xScale);
                        theIntermediate[iDstPixel + 2] = (byte)(bsum / xScale);
                        iDstPixel += 4;
                    }
                }
            }
            catch (System.Exception e)
            {
                // An exception ends this pass and is logged; the column pass and the true result
                // still follow.
                Logging.WriteException(e);
            }

            try
            {
                // Row step shared by theIntermediate and dstImg, used to move one row down a
                // column.
                int width = dstImg.Stride;	// Offset pointer by current x pixel

                for (x = 0; x < dstImg.Width; x++)
                {
                    iSrcPixel = x * 4;
                    iDstPixel = x * 4;
                    yRemainder = 0.0;
                    yRemainPrev = 1.0;
                    iPixelCnt = 0;
                    for (int j = 0; j < dstImg.Height; j++)
                    {
                        // Same span bookkeeping as the row pass, now running down each column of
                        // the intermediate buffer.
                        double yTmp = yScale;
                        if (yRemainPrev > yTmp)
                        {
                            yWeight = yTmp;
                            yRemainPrev = yRemainPrev - yTmp;
                            yNext = 0;
                            yRemainder = 0.0;
                        }
                        else
                        {
                            yWeight = yRemainPrev;
                            yTmp = yTmp - yWeight;
                            yNext = (int)yTmp;
                            yRemainder = yTmp - yNext;
                            yRemainPrev = 1.0 - yRemainder;
                        }
                        rsum = theIntermediate[iSrcPixel] * yWeight;
                        gsum = theIntermediate[iSrcPixel + 1] * yWeight;
                        bsum = theIntermediate[iSrcPixel + 2] * yWeight;

                        if ((yNext > 0) || (yRemainder != 0.0))
                        {
                            iSrcPixel += width;
                            iPixelCnt += 1;
                        }
                        for (int i = 0; i < yNext; i++)
                        {
                            rsum += theIntermediate[iSrcPixel];
                            gsum += theIntermediate[iSrcPixel + 1];
                            bsum += theIntermediate[iSrcPixel + 2];
                            iSrcPixel += width;
                            iPixelCnt += 1;
                        }
                        if (yRemainder > 0.01)
                        {
                            rsum += theIntermediate[iSrcPixel] * yRemainder;
                            gsum += theIntermediate[iSrcPixel + 1] * yRemainder;
                            bsum += theIntermediate[iSrcPixel + 2] * yRemainder;
                        }
                        dstImg.Data[iDstPixel] = (byte)(rsum / yScale);
                        dstImg.Data[iDstPixel + 1] = (byte)(gsum / yScale);
                        dstImg.Data[iDstPixel + 2] = (byte)(bsum / yScale);

                        iDstPixel += width;
                    }
                }
            }
            catch (System.Exception e)
            {
                Logging.WriteException(e);
            }
            // Returns true even after a logged exception.
            return true;
        }

        /// <summary>
        /// Rotates image from srcImg into dstImg by Angle specified, only values of 90, 180, 270, or 360 supported
        /// <para/> any other angle returns the original image
        /// </summary>
        /// <param name="srcImg"></param>
        /// <param name="dstImg"></param>
        /// <param name="Angle"></param>
        /// <returns></returns>
        public int Rotate(WorkingImage srcImg, WorkingImage dstImg, int Angle)
        {
            using (Logging lo = new Logging(this))
            {
                // Only exactly 90, 180 and 270 rotate; every other value, 0 and 360 included,
                // takes the Crop branch. The result is 0 in every case.
                if (Angle == 90)
                {
                    Rotate90(srcImg, dstImg);
                }
                else if (Angle == 180)
                {
                    Rotate180(srcImg, dstImg);
                }
                else if (Angle == 270)
                {
                    Rotate270(srcImg, dstImg);
                }
                else
                {
                    // Copies the whole source into the caller's destination object.
                    Crop(srcImg, dstImg, new Rect(0, 0, srcImg.Width, srcImg.Height));
                }
                return 0;
            }
        }
        /// <summary>
        /// Rotate image from srcImg into dstImg by 90 degrees
        /// </summary>
        /// <param name="srcImg"></param>
        /// <param name="dstImg"></param>
        private void Rotate90(WorkingImage srcImg, WorkingImage dstImg)
        {
            int srcOffset;
            int dstOffset;
            int dstColumnOffset;

            // Width and height swap. Source pixel (x, y) lands at column dstImg.Width - 1 - y, row
            // x, so the top-left corner ends up at the top right, a clockwise turn. In a 4x3
            // source, (1, 0) goes to column 2, row 1.
            dstImg.SetSize(srcImg.Height, srcImg.Width);
            dstImg.Resolution = srcImg.Resolution;

            for (int y = 0; y < srcImg.Height; y++)
            {
                srcOffset = y * srcImg.Stride;
                dstColumnOffset = (dstImg.Width - 1 - y) * 4;
                for (int x = 0; x < srcImg.Width; x++)
                {
                    dstOffset = x * dstImg.Stride + dstColumnOffset;
                    dstImg.Data[dstOffset] = srcImg.Data[srcOffset];
                    dstImg.Data[dstOffset + 1] = srcImg.Data[srcOffset + 1];
                    dstImg.Data[dstOffset + 2] = srcImg.Data[srcOffset + 2];

                    srcOffset += 4; // 4 bytes per pixel
                }
            }
        }
        /// <summary>
        /// Rotate image from srcImg into dstImg by 180 degrees
        /// </summary>
        /// <param name="srcImg"></param>
        /// <param name="dstImg"></param>
		private void Rotate180(WorkingImage srcImg, WorkingImage dstImg)
        {
			int srcOffset;
			int dstOffset;
			int dstRowOffset;
		
			dstImg.SetSize(srcImg.Width, srcImg.Height);
            dstImg.Resolution = srcImg.Resolution;

            for (int y = 0; y < srcImg.Height; y++)
            {
                srcOffset = y * srcImg.Stride;
                // (x, y) goes to (Width - 1 - x, Height - 1 - y); the column is found by counting
                // (x + 1) pixels back from the end of a Stride-wide row.
                dstRowOffset = (dstImg.Height - 1 - y);
                for (int x = 0; x < srcImg.Width; x++)
                {
                    dstOffset = dstRowOffset * dstImg.Stride + (dstImg.Stride - (x + 1) * 4);
                    dstImg.Data[dstOffset] = srcImg.Data[srcOffset];
                    dstImg.Data[dstOffset + 1] = srcImg.Data[srcOffset + 1];
                    dstImg.Data[dstOffset + 2] = srcImg.Data[srcOffset + 2];

                    srcOffset += 4; // 4 bytes per pixel
                }
            }
        }
        /// <summary>
        /// Rotate image from srcImg into dstImg by 270 degrees
        /// </summary>
        /// <param name="srcImg"></param>
        /// <param name="dstImg"></param>
        private void Rotate270(WorkingImage srcImg, WorkingImage dstImg)
        {
            int srcOffset;
            int dstOffset;
            int srcColumnOffset;

            // (x, y) goes to column y, row dstImg.Height - 1 - x, which puts the top-left corner
            // at the bottom left, a counter-clockwise turn. In a 4x3 source, (1, 0) lands at
            // column 0, row 2.
            dstImg.SetSize(srcImg.Height, srcImg.Width);
            dstImg.Resolution = srcImg.Resolution;

            for (int y = 0; y < srcImg.Height; y++)
            {
                srcOffset = y * srcImg.Stride;
                srcColumnOffset = y * 4; // 4 bytes per pixel
                for (int x = 0; x < srcImg.Width; x++)
                {
                    dstOffset = (dstImg.Height - 1 - x) * dstImg.Stride + srcColumnOffset;
                    dstImg.Data[dstOffset] = srcImg.Data[srcOffset];
                    dstImg.Data[dstOffset + 1] = srcImg.Data[srcOffset + 1];
                    dstImg.Data[dstOffset + 2] = srcImg.Data[srcOffset + 2];

                    srcOffset += 4; // 4 bytes per pixel
                }
            }
        }

        public void Crop(WorkingImage srcImg, WorkingImage dstImg, Rect cropRect)
		{
			using (Logging l = new Logging(this))
			{
				int dstOffsetIn, srcOffsetInStart;
				try
				{
					// If Right or Bottom lies past the source, the exception is caught and logged
					// below; SetSize has not run yet, so dstImg keeps its previous size and data.
					if (cropRect.Right > srcImg.Width || cropRect.Bottom >  srcImg.Height)
					{
						throw new ArgumentException("Invlaid Crop Rect");
					}
					dstImg.SetSize(cropRect.Width, cropRect.Height);
                    dstImg.Resolution = srcImg.Resolution;

                    // Copying starts at row Top, Left pixels in, and moves down one source row per
                    // output row.
                    int srcRowOffset = cropRect.Top;
                    for (int y = 0; y < dstImg.Height; y++)
                    {
                        srcOffsetInStart = srcRowOffset*srcImg.Stride + cropRect.Left * 4;
                        dstOffsetIn = y * dstImg.Stride;
                        for (int x = 0; x < dstImg.Width; x++)
                        {
                            dstImg.Data[dstOffsetIn] = srcImg.Data[srcOffsetInStart];
                            dstImg.Data[dstOffsetIn + 1] = srcImg.Data[srcOffsetInStart + 1];
                            dstImg.Data[dstOffsetIn + 2] = srcImg.Data[srcOffsetInStart + 2];
                            srcOffsetInStart += 4; // 4 bytes per pixel
                            dstOffsetIn += 4;
                        }
                        srcRowOffset++;
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
		}
		public void CropPad(WorkingImage srcImg, WorkingImage dstImg, Rect cropRect)
        {
            using (Logging l = new Logging(this))
			{
				int dstOffsetIn, srcOffsetInStart;
                try
                {
                    Logging.Write("Crop {0}, {1}, {2}, {3} from {4}, {5}", 
                        cropRect.Left, cropRect.Top, cropRect.Width, cropRect.Height,
                        srcImg.Width, srcImg.Height);

					// Unlike Crop, the rectangle may reach past any source edge: only the overlap
					// is copied, shifted into place, and the rest of the output is left as Clear
					// leaves it.
					dstImg.SetSize(cropRect.Width, cropRect.Height);
                    dstImg.Resolution = srcImg.Resolution;

                    bool paddingNeeded = false;
                    int yStart = cropRect.Top;
                    int yDstStart = 0;

                    int xStart = cropRect.Left;
                    int xDstStart = 0;

                    int resultHeight = cropRect.Height;
                    int resultWidth = cropRect.Width;
                    if (cropRect.Top < 0)
                    {
                        yStart = 0;
                        yDstStart = -cropRect.Top;
                        resultHeight = cropRect.Height - yDstStart;
                        paddingNeeded = true;
                    }
                    // When both vertical edges overflow, this replaces the height set by the Top
                    // branch with the rows available from yStart to the source bottom.
                    if (cropRect.Bottom > srcImg.Height)
                    {
                        resultHeight = srcImg.Height - yStart;
                        paddingNeeded = true;
                    }
                    // Example: Left of -10 and Right of 90 on a source 50 pixels wide gives xStart
                    // 0 and xDstStart 10. The right-edge check then sets resultWidth to 50 - 0 =
                    // 50, so output columns 10 to 59 receive source columns 0 to 49.
                    if (cropRect.Left < 0)
                    {
                        xStart = 0;
                        xDstStart = -cropRect.Left;
                        resultWidth = cropRect.Width - xDstStart;
                        paddingNeeded = true;
                    }
                    if (cropRect.Right > srcImg.Width)
                    {
                        resultWidth = srcImg.Width - xStart;
                        paddingNeeded = true;
                    }

                    // Clear runs only when some output area gets no source pixel; otherwise the
                    // copy below writes every pixel's first three bytes.
                    if (paddingNeeded)
                    {
                        dstImg.Clear();
                    }

                    int srcRowOffset = yStart;
                    int dstRowOffset = yDstStart;
                    for (int y = 0; y < resultHeight; y++)
                    {
                        srcOffsetInStart = srcRowOffset * srcImg.Stride + xStart * 4;
                        dstOffsetIn = dstRowOffset * dstImg.Stride + xDstStart * 4;
                        for (int x = 0; x < resultWidth; x++)
                        {
                            dstImg.Data[dstOffsetIn] = srcImg.Data[srcOffsetInStart];
                            dstImg.Data[dstOffsetIn + 1] = srcImg.Data[srcOffsetInStart + 1];
                            dstImg.Data[dstOffsetIn + 2] = srcImg.Data[srcOffsetInStart + 2];
                            srcOffsetInStart += 4; // 4 bytes per pixel
                            dstOffsetIn += 4;
                        }
                        srcRowOffset++;
                        dstRowOffset++;
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
			}
        }

        /// <summary>
        /// Crop the srcImg to dstImg to cropRect size, adding needed padding if the cropRect extends past the srcImg bounds.  cropRect
        /// will always be centered
        /// </summary>
        /// <param name="srcImg"></param>
        /// <param name="dstImg"></param>
        /// <param name="cropRect"></param>
        public void CenterCrop(WorkingImage srcImg, WorkingImage dstImg, Rect cropRect)
        {
			using (Logging l = new Logging(this))
			{
				try
				{
                    Logging.Write("Center Crop {0}, {1} from {2}, {3} ",
                        cropRect.Width, cropRect.Height, srcImg.Width, srcImg.Height);


                    dstImg.SetSize(cropRect.Width, cropRect.Height);
                    dstImg.Resolution = srcImg.Resolution;

                    bool paddingNeeded = false;
                    // Where the source is larger, the window is centred in it: a source 1000 wide
                    // cropped to 800 starts at column 100. Where the source is smaller, the source
                    // is centred in the output instead: 600 into 800 starts at output column 100
                    // and copies all 600 columns.
                    int yStart = (srcImg.Height - cropRect.Height) / 2;
                    int yDstStart = 0;
                    int resultHeight = cropRect.Height;

                    if (srcImg.Height < cropRect.Height)
                    {
                        yStart = 0;
                        yDstStart = (cropRect.Height - srcImg.Height) / 2;
                        resultHeight = srcImg.Height;

                        paddingNeeded = true;
                    }

                    int xStart = (srcImg.Width - cropRect.Width) / 2;
                    int xDstStart = 0;
                    int resultWidth = cropRect.Width;

                    if (srcImg.Width < cropRect.Width)
                    {
                        xStart = 0;
                        xDstStart = (cropRect.Width - srcImg.Width) / 2;
                        resultWidth = srcImg.Width;

                        paddingNeeded = true;
                    }

                    if (paddingNeeded)
                    {
                        dstImg.Clear();
                    }

                    int srcRowOffset = yStart;
                    int dstRowOffset = yDstStart;
                    for (int y = 0; y < resultHeight; y++)
                    {
                        int srcOffsetInStart = srcRowOffset*srcImg.Stride + xStart*4;
                        int dstOffsetIn = dstRowOffset*dstImg.Stride + xDstStart*4;
                        for (int x = 0; x < resultWidth; x++)
                        {
                            dstImg.Data[dstOffsetIn] = srcImg.Data[srcOffsetInStart];
                            dstImg.Data[dstOffsetIn + 1] = srcImg.Data[srcOffsetInStart + 1];
                            dstImg.Data[dstOffsetIn + 2] = srcImg.Data[srcOffsetInStart + 2];
                            srcOffsetInStart += 4; // 4 bytes per pixel
                            dstOffsetIn += 4;
                        }
                        srcRowOffset++;
                        dstRowOffset++;
                    }
                }
				catch (Exception e)
				{
					Logging.WriteException(e);
				}
			}
        }
		/// <summary>
		/// Straighten then crop the srcImg, uses the Fast bool to set speed or quality for image processing.
		/// <para/> Returns the image scaled to fit the desired output size and to correctly represent the aspect ratio of 
		/// <para/>cropRect.  Resulting dstImg will be resized to the crop rect ratio.
		/// </summary>
		/// <param name="srcImg"></param>
		/// <param name="dstImg"></param>
		/// <param name="CropRect"></param>
		/// <param name="Angle"></param>
		/// <param name="Fast"></param>
		/// <returns></returns>
        public bool CropStraighten(WorkingImage srcImg, WorkingImage dstImg, Rect CropRect, double Angle, bool Fast)
        {
            using (Logging lo = new Logging(this))
			{
				try
				{
					// A zero angle needs no rotation, so a plain CropPad gives the result.
					if (Angle == 0)
					{
						CropPad(srcImg, dstImg, CropRect);
					}
					else
					{
						double theta = Angle * Math.PI / 180.0;

                        //precalculate these cos and sin values

						_cosAng = Math.Cos(-theta);
						// These values, from the negated angle, feed only the padded size below,
						// where just their magnitudes count; the straightener called later
						// replaces both fields.
						_sinAng = Math.Sin(-theta);

						double srcAxisXd = srcImg.Width / 2.0;
						double srcAxisYd = srcImg.Height / 2.0;

						// make sure the center of the cropped rect stays that that
						double dx = (CropRect.Left + CropRect.Width / 2) - srcAxisXd;
						double dy = (CropRect.Top + CropRect.Height / 2) - srcAxisYd;

						// The centre offset is converted to polar form, with the axis cases
						// handled separately so Atan never divides by zero. dx 3 and dy 4 give an
						// angle of atan(4/3), about 0.927 rad, and a radius of 3 / 0.6 = 5. For
						// negative dx the radius comes out negative, which with Atan's range still
						// describes the same point.
						double radius;
						double angle;
						if (dx == 0)
						{
							radius = Math.Abs(dy);
							angle = dy > 0 ? Math.PI / 2.0 : -Math.PI / 2.0;
						}
						else if (dy == 0)
						{
							radius = Math.Abs(dx);
							angle = dx > 0 ? 0 : Math.PI;
						}
						else
						{
							angle = Math.Atan(dy / dx);
							radius = dx / Math.Cos(angle);
						}

                        // The offset is turned by -theta, and the padded window is centred on the
                        // resulting point.
                        angle -= theta;

						double newDx = radius * Math.Cos(angle);
						double newDy = radius * Math.Sin(angle);

						// The padded size bounds the crop rectangle turned by the angle, so after
						// straightening it still covers the whole crop: 1000x500 at 10 degrees
						// gives about 1071.6 by 666.0.
						double padWidth = CropRect.Width * Math.Abs(_cosAng) + CropRect.Height * Math.Abs(_sinAng);
						double padHeight = CropRect.Height * Math.Abs(_cosAng) + CropRect.Width * Math.Abs(_sinAng);

						Rect PaddedRect = new Rect(srcAxisXd + newDx - padWidth / 2.0,
							srcAxisYd + newDy - padHeight / 2.0, padWidth, padHeight);

						WorkingImage padedImage = new WorkingImage();
						CropPad(srcImg, padedImage, PaddedRect);

						WorkingImage rotatedImage = new WorkingImage();
						if (Fast)
						{
							bool tmp;
							FastStraighten(padedImage, rotatedImage, Angle, out tmp);
						}
						else
						{
							Straighten(padedImage, rotatedImage, Angle);
						}
						// Straightening enlarges the image to its rotated bounds; CenterCrop then
						// cuts CropRect's size from the middle.
						CenterCrop(rotatedImage, dstImg, CropRect);
					}
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
				}
			}
            // Returns true even when an exception was logged above.
            return true;
        }
		
        /// <summary>
        /// Straighten srcImg to dstImg at fast resolution but the image will be larger than the area the source image was.  EDGE test if Exception.
        /// </summary>
        /// <param name="srcImg"></param>
        /// <param name="dstImg"></param>
        /// <param name="Angle"></param>
        /// <returns></returns>
        public bool FastStraighten(WorkingImage srcImg, WorkingImage dstImg, double Angle, out bool recommendFastStraighten)
        {
            using (Logging lo = new Logging(this))
			{
				int startTime = System.Environment.TickCount;
				try
				{
					Logging.Write("Straighten  {0}", Angle);
					double theta = Angle * Math.PI / 180.0;
					
					_cosAng = Math.Cos(theta);
					double cosAbs = Math.Abs(Math.Cos(theta));
					_sinAng = Math.Sin(theta);
					double sinAbs = Math.Abs(_sinAng);

					// Fixed-point sine and cosine are rounded half away from zero at scale 512: at
					// 10 degrees, 0.9848 * 512 + 0.5 gives 504 and 0.1736 * 512 + 0.5 gives 89.
					_cosAng10000 = (int)(_cosAng * (1 << factor) + (_cosAng < 0 ? -0.5 : 0.5));
					_sinAng10000 = (int)(_sinAng * (1 << factor) + (_sinAng < 0 ? -0.5 : 0.5));

					// The output is the bounding box of the rotated source, truncated: 1000x500 at
					// 10 degrees gives 1071x666.
					int destWidth = (int)(cosAbs * srcImg.Width + sinAbs * srcImg.Height);
					int destHeight = (int)(sinAbs * srcImg.Width + cosAbs * srcImg.Height);

                    dstImg.SetSize(destWidth, destHeight);
                    dstImg.Resolution = srcImg.Resolution;

					_dstCenterX = dstImg.Width / 2.0;
					_dstCenterY = dstImg.Height / 2.0;
					_srcCenterX = srcImg.Width / 2.0;
					_srcCenterY = srcImg.Height / 2.0;

					_dstCenterX10000 = (int)(_dstCenterX * (1 << factor) + 0.5);
					_dstCenterY10000 = (int)(_dstCenterY * (1 << factor) + 0.5);

					_srcCenterX10000 = (int)(_srcCenterX * (1 << factor) + 0.5);
					_srcCenterY10000 = (int)(_srcCenterY * (1 << factor) + 0.5);

					// The limits stop one pixel short of the far edges, so the rounding step
					// below, which may add one column and one row, stays inside the source.
					int limit10000X = (srcImg.Width - 1) << factor;
					int limit10000Y = (srcImg.Height - 1) << factor;

					int dstOffset;
						
					// Shift binds more loosely than subtraction, so this is 1 << 8 = 256, half a
					// pixel at scale 512.
					int half = 1 << factor - 1;

					for (int y = 0; y < dstImg.Height; y++)
					{
						for (int x = 0; x < dstImg.Width; x++)
						{
							int sourceX10000 = 0;
							int sourceY10000 = 0;

							// Reflect10000 gives the source point behind this output pixel; points
							// outside the allowed range are painted white.
							Reflect10000(x, y, ref sourceX10000, ref sourceY10000);

							dstOffset = y * dstImg.Stride + x * 4;
							int sourceX = sourceX10000 >> factor;
							int sourceY = sourceY10000 >> factor;
							if (sourceX10000 < 0 || sourceX10000 >= limit10000X ||
								sourceY10000 < 0 || sourceY10000 >= limit10000Y)
							{
								dstImg.Data[dstOffset] = 255;
								dstImg.Data[dstOffset + 1] = 255;
								dstImg.Data[dstOffset + 2] = 255;
							}
							else
							{
								int xStep = 4;
								// Nearest neighbour: a fraction of half a pixel or more steps to
								// the next column or row, so a point 3.6 pixels across reads
								// column 4.
								int xFrac = sourceX10000 - (sourceX << factor) < half ? 0 : xStep;
								int yFrac = sourceY10000 - (sourceY << factor) < half ? 0 : srcImg.Stride;
								int srcOffset = sourceY * srcImg.Stride + sourceX * xStep + xFrac + yFrac;
								dstImg.Data[dstOffset] = srcImg.Data[srcOffset];
								dstImg.Data[dstOffset + 1] = srcImg.Data[srcOffset + 1];
								dstImg.Data[dstOffset + 2] = srcImg.Data[srcOffset + 2];
							}
						}
					}
				}
				catch (Exception e)
				{
					Logging.WriteException(e);
				}
				// Elapsed time covers the whole call, including a caught exception; more than
				// FastStraightenTimeThreshold ms sets the output flag.
				recommendFastStraighten = (System.Environment.TickCount - startTime) > FastStraightenTimeThreshold;
				if (recommendFastStraighten)
				{
					Logging.Write("FastStraighten took longer that {0} ms, actual was {1} ms, recommending FastStraighten for display", FastStraightenTimeThreshold, (System.Environment.TickCount - startTime));
				}
			}
            return true;
        }
        /// <summary>
        /// Straighten srcImg to dstImg with high quality; will be resized to the bounds of the rotated image
        /// </summary>
        /// <param name="srcImg"></param>
        /// <param name="dstImg"></param>
        /// <param name="Angle"></param>
        /// <returns></returns>
        public bool Straighten(WorkingImage srcImg, WorkingImage dstImg, double Angle)
        {
            using (Logging lo = new Logging(this))
			{
				try
				{
					// Sizing and fixed-point setup match FastStraighten; only the per-pixel
					// sampling differs, using bilinear blending in MapPixel10000.
					double theta = Angle * Math.PI / 180.0;

					_cosAng = Math.Cos(theta);
					double cosAbs = Math.Abs(Math.Cos(theta));
					_sinAng = Math.Sin(theta);
					double sinAbs = Math.Abs(_sinAng);

					_cosAng10000 = (int)(_cosAng * (1 << factor) + (_cosAng < 0 ? -0.5 : 0.5));
					_sinAng10000 = (int)(_sinAng * (1 << factor) + (_sinAng < 0 ? -0.5 : 0.5));

					int destWidth = (int)(cosAbs * srcImg.Width + sinAbs * srcImg.Height);
					int destHeight = (int)(sinAbs * srcImg.Width + cosAbs * srcImg.Height);

                    dstImg.SetSize(destWidth, destHeight);
                    dstImg.Resolution = srcImg.Resolution;

					_dstCenterX = dstImg.Width / 2.0;
					_dstCenterY = dstImg.Height / 2.0;
					_srcCenterX = srcImg.Width / 2.0;
					_srcCenterY = srcImg.Height / 2.0;

					_dstCenterX10000 = (int)(_dstCenterX * (1 << factor) + 0.5);
					_dstCenterY10000 = (int)(_dstCenterY * (1 << factor) + 0.5);

					_srcCenterX10000 = (int)(_srcCenterX * (1 << factor) + 0.5);
					_srcCenterY10000 = (int)(_srcCenterY * (1 << factor) + 0.5);

					for (int y = 0; y < dstImg.Height; y++)
					{
						for (int x = 0; x < dstImg.Width; x++)
						{
							int sourceX10000 = 0;
							int sourceY10000 = 0;

							Reflect10000(x, y, ref sourceX10000, ref sourceY10000);

							int dstOffset = y * dstImg.Stride + x * 4;

							MapPixel10000(dstImg.Data, dstOffset, sourceX10000, sourceY10000, srcImg);
						}
					}
				}
				catch (Exception e)
				{
					Logging.WriteException(e);
				}
			}
            return true;
        }

        /// <summary>
        /// This is used to shift destination coordinate positions into source image reference
        /// coordinate space. Used for straightening function. Actually it is used to account for
        /// the offset from dst to src space. Coordinates are scaled by (1 << factor) in order to
        /// calculate pixel interpolation improving the overal quality at the cost of some
        /// additional cycles.
        /// </summary>
        /// <param name="Xd"></param>
        /// <param name="Yd"></param>
        /// <param name="Xs"></param>
        /// <param name="Ys"></param>
        private void Reflect10000(int Xd, int Yd, ref int Xs, ref int Ys)
		{
			// Inverse mapping: the output pixel is taken relative to the output centre, rotated
			// back by the stored angle and moved to the source centre, all at scale 512. Each
			// product of two scaled values is at scale 512 * 512, and the final >> factor, which
			// applies to the whole sum because + binds more tightly, brings it back to 512.
			int Xd10 = Xd << factor;
			int Yd10 = Yd << factor;

			// Values stay within int range while the pixel lies less than 8192 pixels from the
			// output centre, since 8192 * 512 * 512 is 2^31.
			int d_prime_x = (Xd10 - _dstCenterX10000) * _cosAng10000 + 
				(Yd10 - _dstCenterY10000) * _sinAng10000 >> factor;

			int d_prime_y = (Yd10 - _dstCenterY10000) * _cosAng10000 - 
				(Xd10 - _dstCenterX10000) * _sinAng10000 >> factor;
			
			Xs = d_prime_x + _srcCenterX10000;
			Ys = d_prime_y + _srcCenterY10000;
		}

        /// <summary>
        /// Given a point from the destination image, return the nearest pixel value from the source image.
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="ImgSrc"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        private byte MapNearestPixel(double X, double Y, WorkingImage ImgSrc, int color)
        {
            // Truncates to the upper-left neighbour, then adds one column or one row when the
            // fraction is 0.5 or more; color selects the byte within the pixel. Points in the last
            // column or row, or outside, return 255, which keeps the one-pixel steps inside the
            // buffer.
            int ix = (int)X;        // top left point
            int iy = (int)Y;        // top left point

            if (ix < 0 || ix >= (ImgSrc.Width - 1) || iy < 0 || iy >= (ImgSrc.Height - 1))
            {
                return 255;
            }

			int xStep = 4;
            int xOffset = (X - ix) < 0.5 ? 0 : xStep;
            int yOffset = (Y - iy) < 0.5 ? 0 : ImgSrc.Stride;

			int offsetBuf = iy * ImgSrc.Stride + ix * xStep;

            return ImgSrc.Data[offsetBuf + xOffset + yOffset + color];
        }
        /// <summary>
        /// Given a point from the destination image, return the 
        /// pixel from the source image. Used by straighten function.
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        /// <param name="ImgSrc"></param>
        private void MapPixel10000(byte[] data, int offset, int X, int Y, WorkingImage ImgSrc)
        {
			// Bilinear sampling at scale 512: x and y give the upper-left source pixel, and dx and
			// dy are the 9-bit fractions from 0 to 511. Points with no right or lower neighbour
			// inside the source produce white.
			int x = X >> factor;
			int y = Y >> factor;

			if (x < 0 || x >= (ImgSrc.Width - 1) || y < 0 || y >= (ImgSrc.Height - 1))
			{
				data[offset] = data[offset + 1] = data[offset + 2] = 255;
				return;
			}

			int dx = X - (x << factor);
			int dy = Y - (y << factor);			

			int tl;				// closest point from source to destination
			int tr;				// closest point in x from closest point
			int bl;				// closest point in y from closest point
			int br;				// closest point in x and y from closest point
			int prfsx;			// tl + x sub pel * (tr - tl)
			int prfsy;			// bl + x sub pel * (br - bl)
			int fin;			// prfsx + y sub pel * (prfsy - prfsx)

			int xStep = 4;
			int offsetBuf = y * ImgSrc.Stride + x * xStep; 
			for (int i = 0; i < 3; i++)
			{
				tl = ImgSrc.Data[offsetBuf + i];
				tr = ImgSrc.Data[offsetBuf + xStep + i];		
                bl = ImgSrc.Data[offsetBuf + ImgSrc.Stride + i];		
                br = ImgSrc.Data[offsetBuf + ImgSrc.Stride + xStep + i];		

				// Blends across, then down. With tl 100, tr 200 and dx 256, prfsx is 100 + (256 *
				// 100 >> 9) = 150; for negative differences the arithmetic shift rounds toward
				// minus infinity.
				prfsx = tl + ((dx * (tr - tl)) >> factor);
				prfsy = bl + ((dx * (br - bl)) >> factor);
				fin = prfsx + ((dy * (prfsy - prfsx)) >> factor);

				// Clamping keeps the byte cast from wrapping.
				if (fin > 255)
				{
					fin = 255;
				}
				if (fin < 0)
				{
					fin = 0;
				}
				data[offset + i] = (byte)fin;
			}
		}

		public async Task<int> AutoOrient(WorkingImage workingImage)
		{
			// Passes the image geometry and raw buffer to ProcessImage and awaits its orientation
			// result.
			var p = new ProcessImage();
			return await p.GetOrientaion(workingImage.Width, workingImage.Height, workingImage.Stride, workingImage.Resolution, workingImage.Data);
		}

		public Task<double> AutoDeskew(WorkingImage workingImage)
		{
			// Returns ProcessImage's task directly without awaiting it, so its result or fault
			// reaches the caller's await.
			var p = new ProcessImage();
			return p.GetDeskewAngle(workingImage.Width, workingImage.Height, workingImage.Stride, workingImage.Resolution, workingImage.Data);
		}

		public Task<byte[]> AutoTone(WorkingImage workingImage)
		{
			// Likewise returns ProcessImage's task; the byte array it yields is produced there.
			var p = new ProcessImage();
			return p.AutoTone(workingImage.Width, workingImage.Height, workingImage.Stride, workingImage.Resolution, workingImage.Data);
		}

    }
}
