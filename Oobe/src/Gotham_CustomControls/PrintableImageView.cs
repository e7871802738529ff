/*
 * Prints one image file per page by acting as the print operation's view. KnowsPageRange declares
 * one page per SourceUrls entry. RectForPage loads each image, optionally flips the page
 * orientation to suit it, and fits it on the page. BeginPage then loads the image for the page
 * being drawn, applies the same orientation choice and optional greyscale conversion, and lets
 * NSImageView render it.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

using IXVEVO.Jarvis.Logger;
using IXVEVO.CrashTracker;
using Gotham_Mac;

namespace Gotham_CustomControls
{
    [Register("PrintableImageView")]
    public class PrintableImageView : AppKit.NSImageView
    {
        public NSUrl[] SourceUrls;
        public bool DoAutoRotation;
        /// <summary>
        /// Kept false by Initialize, so images smaller than the page are not enlarged.
        /// </summary>
        bool allowScaleUpToFitPage;
        bool allowScaleDownToFitPage;
        public bool Greyscale;
        NSPrintInfo CurrentPrintInfo;

        public PrintableImageView()
        {
            Initialize();
        }

        public PrintableImageView(IntPtr handle) : base(handle)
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

            // Starts the view at the shared paper size; RectForPage later resizes it to the
            // imageable bounds.
            Frame = new CGRect(0f, 0f, CurrentPrintInfo.PaperSize.Width, CurrentPrintInfo.PaperSize.Height);
        }

        public override bool KnowsPageRange(ref NSRange aRange)
        {
            // Pages are numbered from 1, so page n prints SourceUrls[n - 1].
            aRange = new NSRange(1, SourceUrls.Length);
            return true;
        }

        public override void BeginPage(CGRect rect, CGPoint placement)
        {
            var currentPage = NSPrintOperation.CurrentOperation.CurrentPage;

            // Page numbers below 1 keep the previously loaded image.
            if (currentPage > 0)
                Image = new NSImage(SourceUrls[currentPage-1].Path);

            LayoutSubtreeIfNeeded();

            if (DoAutoRotation)
            {
                var newOrientation = NativePrintHelper.BestOrientationForSize(Image.Size);
                if (newOrientation != NSPrintOperation.CurrentOperation.PrintInfo.Orientation)
                    NSPrintOperation.CurrentOperation.PrintInfo.Orientation = newOrientation;
            }

            // Converting after the orientation check means rotation is judged on the original
            // image size.
            if (Greyscale)
                Image = NativePrintHelper.GetGrayScaleImage(Image);

            base.BeginPage(rect, placement);
        }

        public override CGRect RectForPage(nint pageNumber)
        {
            CurrentPrintInfo = NSPrintOperation.CurrentOperation.PrintInfo;
            CGRect printBoundsRect = CurrentPrintInfo.ImageablePageBounds;
            // Each page image is loaded again from its path here, separately from the load in
            // BeginPage.
            var img = new NSImage(SourceUrls[pageNumber-1].Path);
            var imageSize = img.Size;

            if (DoAutoRotation)
            {
                var newOrientation = NativePrintHelper.BestOrientationForSize(imageSize);
                if (newOrientation != NSPrintOperation.CurrentOperation.PrintInfo.Orientation)
                {
                    NSPrintOperation.CurrentOperation.PrintInfo.Orientation = newOrientation;

                    // The page bounds were read in the previous orientation, so the width and
                    // height are swapped before fitting only when the orientation changes.
                    imageSize.Height = img.Size.Width;
                    imageSize.Width = img.Size.Height;
                    img.Size = imageSize;
                }
            }

            // Factors above 1 mean the image is larger than the printable area in that direction.
            var widthScaleFactor = imageSize.Width / printBoundsRect.Width;
            var heightScaleFactor = imageSize.Height / printBoundsRect.Height;

            if (allowScaleDownToFitPage)
            {
                if (widthScaleFactor > 1.0 || heightScaleFactor > 1.0)
                {
                    // Divides by the larger factor so both sides fit while keeping the aspect
                    // ratio. For example, an image of 1200 by 900 on bounds of 600 by 800 gives
                    // factors 2 and 1.125, so the image is scaled to 600 by 450.
                    var scaleFactor = (widthScaleFactor > heightScaleFactor) ? widthScaleFactor : heightScaleFactor;

                    var newWidth = imageSize.Width / scaleFactor;
                    var newHeight = imageSize.Height / scaleFactor;

                    imageSize.Width = newWidth;
                    imageSize.Height = newHeight;
                }
            }

            if (allowScaleUpToFitPage)
            {
                if (widthScaleFactor < 1.0 && heightScaleFactor < 1.0)
                {
                    // Only reached when allowScaleUpToFitPage is true and the image is smaller
                    // than the page both ways. Dividing by the larger factor, which is under 1,
                    // enlarges the image until one side meets the page edge.
                    var scaleFactor = (widthScaleFactor > heightScaleFactor) ? widthScaleFactor : heightScaleFactor;
                    var newWidth = imageSize.Width / scaleFactor;
                    var newHeight = imageSize.Height / scaleFactor;

                    imageSize.Width = newWidth;
                    imageSize.Height = newHeight;
                }
            }

            // Centres the image within the bounds size measured from zero; the 600 by 450 example
            // on 600 by 800 bounds gets an origin of (0, 175).
            var originX = (printBoundsRect.Size.Width - imageSize.Width) / 2.0f;
            var originY = (printBoundsRect.Size.Height - imageSize.Height) / 2.0f;

            var newRect = new CGRect(originX, originY, imageSize.Width, imageSize.Height);

            // The view is resized to the imageable size so the returned rect falls inside it.
            Frame = new CGRect(0f, 0f, printBoundsRect.Size.Width, printBoundsRect.Size.Height);

            return newRect;
        }
    }
}
