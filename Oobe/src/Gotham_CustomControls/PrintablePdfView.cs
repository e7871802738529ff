/*
 * Prints a PdfDocument page by page. Each PDF page is rendered into an NSImage shown by this image
 * view. KnowsPageRange declares the document's page count. RectForPage and BeginPage both reload
 * the page image and, when DoAutoRotation is on, switch the shared print info's orientation to
 * match the page's shape. RectForPage returns the full imageable bounds of the page.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using PdfKit;
using IXVEVO.Jarvis.Logger;
using IXVEVO.CrashTracker;
using Gotham_Mac;
using IXVEVO.Jarvis.Discovery;

namespace Gotham_CustomControls
{
    [Register("PrintablePdfView")]
    public class PrintablePdfView : AppKit.NSImageView
    {
        /// <summary>
        /// Set only by the PdfDocument constructor; the handle and coder constructors leave it
        /// null, and page counting then fails.
        /// </summary>
        PdfDocument _pdfDoc;
        public bool DoAutoRotation;
        NSPrintInfo CurrentPrintInfo;

        public PrintablePdfView(PdfDocument pdfDoc)
        {
            _pdfDoc = pdfDoc;
            Initialize();
        }

        public PrintablePdfView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PrintablePdfView(Foundation.NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            CurrentPrintInfo = NSPrintInfo.SharedPrintInfo;
            Frame = new CGRect(0f, 0f, CurrentPrintInfo.PaperSize.Width, CurrentPrintInfo.PaperSize.Height);
        }

        public override bool KnowsPageRange(ref NSRange aRange)
        {
            // One print page per PDF page; print page n maps to PDF page index n - 1.
            aRange = new NSRange(1, _pdfDoc.PageCount);
            return true;
        }

        public override void BeginPage(CGRect rect, CGPoint placement)
        {
            var currentPage = NSPrintOperation.CurrentOperation.CurrentPage;

            if (currentPage > 0)
            {
                PdfPage page = _pdfDoc.GetPage(currentPage-1);
                // Converts the page's PDF data to an image, which keeps it as vector content.
                Image = new NSImage(page.DataRepresentation);
                LayoutSubtreeIfNeeded();
            }

            // Captured before the rotation check; the orientation is then changed on the live
            // print info of the current operation.
            CurrentPrintInfo = NSPrintOperation.CurrentOperation.PrintInfo;

            if (DoAutoRotation)
            {
                var newOrientation = NativePrintHelper.BestOrientationForSize(Image.Size);
                if (newOrientation != NSPrintOperation.CurrentOperation.PrintInfo.Orientation)
                    NSPrintOperation.CurrentOperation.PrintInfo.Orientation = newOrientation;
            }

            base.BeginPage(rect, placement);
        }

        public override CGRect RectForPage(nint pageNumber)
        {
            CurrentPrintInfo = NSPrintOperation.CurrentOperation.PrintInfo;

            if (DoAutoRotation)
            {
                // The page image is loaded here only when auto-rotation needs its size; otherwise
                // BeginPage loads it later.
                var currentPage = pageNumber;

                if (currentPage > 0)
                {
                    PdfPage page = _pdfDoc.GetPage(currentPage - 1);
                    Image = new NSImage(page.DataRepresentation);
                }

                var newOrientation = NativePrintHelper.BestOrientationForSize(Image.Size);
                if (newOrientation != NSPrintOperation.CurrentOperation.PrintInfo.Orientation)
                    NSPrintOperation.CurrentOperation.PrintInfo.Orientation = newOrientation;
            }

            // The bounds are read after any orientation change above, so the returned rect
            // reflects the chosen orientation.
            CGRect printBoundsRect = CurrentPrintInfo.ImageablePageBounds;
            // Resizes the view to the full paper size while returning only the imageable bounds as
            // the page rect.
            Frame = new CGRect(0f, 0f, CurrentPrintInfo.PaperSize.Width, CurrentPrintInfo.PaperSize.Height);
            return printBoundsRect;
        }
    }
}
