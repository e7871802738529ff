/*
 * Prints a list of image files, one image per page. The print operation asks KnowsPageRange for
 * the page count, RectForPage for each page rectangle, and BeginPage before drawing. RectForPage
 * fits the page's image within the imageable area and centers it. BeginPage loads that image and
 * can convert it to grayscale. With DoAutoRotation on, both steps switch the print orientation to
 * suit each image's shape.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
    [Register("PrintableImageView")]
    public class PrintableImageView : NSImageView
    {
        public NSUrl[] SourceUrls;
        public bool DoAutoRotation;
        /// <summary>
        /// Set in Initialize: oversized images shrink to fit, and smaller ones are never enlarged.
        /// </summary>
        bool allowScaleUpToFitPage;
        bool allowScaleDownToFitPage;
        public bool Greyscale;
        NSPrintInfo CurrentPrintInfo;

        public PrintableImageView()
        {
            Initialize();
        }

        public PrintableImageView(System.IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PrintableImageView(Foundation.NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            allowScaleUpToFitPage = false;
            allowScaleDownToFitPage = true;
            CurrentPrintInfo = NSPrintInfo.SharedPrintInfo;
            Greyscale = false;
            // The initial frame is the shared paper size; RectForPage later resets it to the
            // imageable bounds.
            this.Frame = new CGRect(0.0f, 0.0f, CurrentPrintInfo.PaperSize.Width, CurrentPrintInfo.PaperSize.Height);
        }
       
        public override bool KnowsPageRange(ref NSRange aRange)
        {
            // Pages are 1-based, so three URLs give first page 1 and length 3; SourceUrls must be
            // set before printing.
            aRange = new NSRange(1, SourceUrls.Length);
            return true;
        }

        public override void BeginPage(CGRect rect, CGPoint placement)
        {
            var currentPage = NSPrintOperation.CurrentOperation.CurrentPage;
            // Page n shows SourceUrls[n - 1]; at page 0 the current image is kept.
            if (currentPage > 0)
            {
                Image = new NSImage(SourceUrls[currentPage - 1].Path);
            }
            LayoutSubtreeIfNeeded();

            if (DoAutoRotation)
            {
                var desiredOrientation = NativePrintHelper.BestOrientationForSize(Image.Size);
                if (desiredOrientation != NSPrintOperation.CurrentOperation.PrintInfo.Orientation)
                {
                    NSPrintOperation.CurrentOperation.PrintInfo.Orientation = desiredOrientation;
                }
            }

            if (Greyscale)
            {
                // Grayscale replaces Image after the orientation check, on every page.
                Image = NativePrintHelper.GetGrayScaleImage(Image);
            }
            base.BeginPage(rect, placement);
        }
                
        public override CGRect RectForPage(nint pageNumber)
        {
            CurrentPrintInfo = NSPrintOperation.CurrentOperation.PrintInfo;
            // The bounds are read before any orientation change made below.
            CGRect pageRect = CurrentPrintInfo.ImageablePageBounds;
            var image = new NSImage(SourceUrls[pageNumber - 1].Path);
            CGSize fittedImageSize = image.Size;

            // For an 800 x 600 image while in portrait, the orientation becomes landscape and the
            // fitted size is taken as 600 x 800.
            if (DoAutoRotation)
            {
                var desiredOrientation = NativePrintHelper.BestOrientationForSize(fittedImageSize);
                if (desiredOrientation != NSPrintOperation.CurrentOperation.PrintInfo.Orientation)
                {
                    NSPrintOperation.CurrentOperation.PrintInfo.Orientation = desiredOrientation;
                    // The page bounds were read in the previous orientation, so the width and
                    // height are swapped only when the orientation changes.
                    fittedImageSize.Height = image.Size.Width;
                    fittedImageSize.Width = image.Size.Height;
                    image.Size = fittedImageSize;
                }
            }

            // Ratios of image to page; a value above 1 means the image overflows that dimension.
            nfloat widthScale = fittedImageSize.Width / pageRect.Width;
            nfloat heightScale = fittedImageSize.Height / pageRect.Height;

            if (allowScaleDownToFitPage)
            {
                // Dividing both sides by the larger ratio keeps the aspect ratio and makes the
                // tighter side fit. A 1200 x 900 image on a 600 x 800 area has ratios 2 and 1.125,
                // so it becomes 600 x 450.
                if ((widthScale) > 1.0f || heightScale > 1.0f)
                {
                    nfloat biggestScale = ((widthScale > heightScale) ? widthScale : heightScale);
                    nfloat updatedwidth = (fittedImageSize.Width / biggestScale);
                    nfloat updatedheight = (fittedImageSize.Height / biggestScale);

                    fittedImageSize.Width = updatedwidth;
                    fittedImageSize.Height = updatedheight;
                }
            }

            if (allowScaleUpToFitPage)
            {
                // Dividing by the larger ratio (below 1) would grow the image until one side meets
                // the page edge.
                if (widthScale < 1.0f && heightScale < 1.0f)
                {
                    nfloat biggestScale = ((widthScale > heightScale) ? widthScale : heightScale);
                    nfloat updatedwidth = (fittedImageSize.Width / biggestScale);
                    nfloat updatedheight = (fittedImageSize.Height / biggestScale);

                    fittedImageSize.Width = updatedwidth;
                    fittedImageSize.Height = updatedheight;
                }
            }

            // centering the page on the X axis
            nfloat minXToCenterImage = (pageRect.Size.Width - fittedImageSize.Width) / 2.0f;

            // centering the image on the Y axis
            nfloat minYToCenterImage = (pageRect.Size.Height - fittedImageSize.Height) / 2.0f;

            // What should be the bounds of the image in Print operation
            CGRect frameBoundsForImageView = new CGRect(minXToCenterImage, minYToCenterImage, fittedImageSize.Width, fittedImageSize.Height);

            // The view frame follows each page's imageable size. Continuing the example above, 600
            // x 450 on 600 x 800 returns origin (0, 175).
            this.Frame = new CGRect(0.0f, 0.0f, pageRect.Size.Width, pageRect.Size.Height);

            return frameBoundsForImageView;
        }
    }
}
