/*
 * Prints either a PDF document or a sequence of image files through the macOS print system, aiming
 * the job at an installed printer that matches a selected device when one can be found.
 * ShowNativePrintDialog calls Show. Show resolves the printer through GetInstalledPrinterName,
 * picks a printable view with margins to match, and builds an NSPrintOperation. When a
 * PrintDestination is given, it applies copies and duplex, then runs the operation and reports
 * start and completion to the tracker. Once Show returns, NavigateBack raises
 * PrintPanelDismissedEvent after a short delay. The static orientation and grayscale helpers are
 * also called by PrintableImageView while pages render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.SmartTasks;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.SmartTasks;
using PdfKit;
using PrintCore;
using DryIoc;
using static Pdsmq.Api;

namespace Gotham_CustomControls
{
    public class NativePrintHelper
    {
        readonly NSUrl[] _urls;
        readonly bool _isPdf;
        readonly PdfDocument _pdfDoc;
        NSViewController _installViewController;
        NativePrintPanelAccessoryViewController _nativePrintPanelAccessoryViewController;
        /// <summary>
        /// Auto-rotate setting handed to the printable view; it starts equal to the feature flag
        /// below and changes only through the accessory checkbox callback.
        /// </summary>
        bool _doAutoRotate;
        /// <summary>
        /// Starts with an empty delegate, so Invoke works even when nothing has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> PrintPanelDismissedEvent = delegate { };
        Container _theContainer;
        /// <summary>
        /// Feature flag: while false, no accessory controller is created and rotation stays off.
        /// </summary>
        bool _do_GOTH_2718 = false;

        /// <summary>
        /// Show reads _pdfDoc when isPdf is true and _urls[0] otherwise, so the argument for the
        /// chosen mode must be set.
        /// </summary>
        public NativePrintHelper(NSViewController installViewController, NSUrl[] urls, bool  isPdf, PdfDocument pdfDoc = null, Container theContainer = null) {           
            this._installViewController = installViewController;
            this._doAutoRotate = this._do_GOTH_2718;
            this._urls = urls;
            this._isPdf = isPdf;
            this._theContainer = theContainer;
            this._pdfDoc = pdfDoc;
        }
            
        /// <summary>
        /// Printing runs synchronously. The dismissed event is then scheduled whatever the result;
        /// a null selectedDevice leaves printer choice to the shared print info.
        /// </summary>
        public bool ShowNativePrintDialog(SmartAppDeviceDataContract selectedDevice, PrintDestination printDest = null, string macUrl = null)
        {
            var printResult = Show(selectedDevice, printDest);
            NavigateBack();
            return printResult;
        }

        /// <summary>
        /// The caller does not wait here: ShowNativePrintDialog returns first, and the event fires
        /// about 0.1 seconds later.
        /// </summary>
        public async void NavigateBack() {
            await Task.Delay(TimeSpan.FromSeconds(0.1));
            PrintPanelDismissedEvent.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the result of RunOperation, or false if no print operation exists.
        /// </summary>
        public bool Show(SmartAppDeviceDataContract selectedDevice, PrintDestination printDest = null)
        {
            bool result = false;

            var printerName = GetInstalledPrinterName(selectedDevice);
            // The shared print info is changed in place, so the printer and margins set here carry
            // over to later print jobs in the process.
            var printInfo = NSPrintInfo.SharedPrintInfo;
            // An empty name (no device, or no matching queue) keeps whatever printer the shared
            // info already holds.
            if (!String.IsNullOrEmpty(printerName))
            {
                printInfo.Printer = NSPrinter.PrinterWithName(printerName);
            }

            PrintablePdfView pdfView = null;
            PrintableImageView imageView = null;

            float margin;
            NSPrintOperation printOp;

            // PDFs print with zero margins, while images get 18-point margins on all four sides.
            if (_isPdf) {
                margin = 0f;
                printInfo.TopMargin = margin;
                printInfo.BottomMargin = margin;
                printInfo.LeftMargin = margin;
                printInfo.RightMargin = margin;

                pdfView = new PrintablePdfView(_pdfDoc);
                pdfView.DoAutoRotation = _doAutoRotate;
                var pageCount = _pdfDoc.PageCount;

                printOp = NSPrintOperation.FromView(pdfView, printInfo);
                // The job title is the document's file name; for example, a URL ending in
                // "report.pdf" gives "report.pdf".
                printOp.JobTitle = _pdfDoc.DocumentUrl.LastPathComponent;

            } else {
                margin = 18f;
                printInfo.TopMargin = margin;
                printInfo.BottomMargin = margin;
                printInfo.LeftMargin = margin;
                printInfo.RightMargin = margin;

                imageView = new PrintableImageView();
                imageView.DoAutoRotation = _doAutoRotate;
                imageView.SourceUrls = _urls;
                var pageCount = _urls.Length;

                if(printDest != null)
                {
                    // Color is compared as text, so only a value whose string form is exactly
                    // "False" switches images to grayscale.
                    imageView.Greyscale = printDest.Color.ToString() == "False";
                }
                printOp = NSPrintOperation.FromView(imageView, printInfo);
                // Image jobs take their title from the file name of the first URL.
                printOp.JobTitle = _urls[0].LastPathComponent;
            }

            PrintBasicTaskHandle printBasicHandle = default(PrintBasicTaskHandle);

            if (printOp != null)
            {
                // Moves the host window left by its own width and down by its own height, clamping
                // x to 0 and y to 30 unless the window already lay below those limits. With X=500,
                // Y=600, W=400, H=300 the new origin is (100, 300); with X=200 the adjusted x is
                // -200, so it becomes 0.
                if (_installViewController != null)
                {
                    var screen = _installViewController.View.Window.Screen;
                    var screenFrame = NSScreen.MainScreen.Frame;
                    var frame = _installViewController.View.Window.Frame;

                    var adjustedX = frame.X - frame.Width;
                    var adjustedY = screenFrame.Height - frame.Y;
                    var adjustedHeight = frame.Y - frame.Height;
                    var newFrame = new CGRect(
                         (adjustedX >= 0 || frame.X < 0) ? adjustedX : 0,
                         (adjustedHeight >= 30 || frame.Y < 30) ? adjustedHeight : 30,
                         frame.Width,
                         frame.Height);

                    _installViewController.View.Window.SetFrame(newFrame, true, true);
                }

                printOp.PrintPanel.Options |= NSPrintPanelOptions.ShowsOrientation;
                printOp.PrintPanel.Options |= NSPrintPanelOptions.ShowsPaperSize;

                // Accessory checkbox callback: it copies the controller's value into _doAutoRotate
                // and forwards it to whichever view is printing. It reads the controller field, so
                // it only works once that field is assigned.
                Action<bool> action = (isOn) =>
                {
                    _doAutoRotate = _nativePrintPanelAccessoryViewController.AutoRotateValue;
                    if (_isPdf)
                    {
                        pdfView.DoAutoRotation = _doAutoRotate;
                    }
                    else
                    {
                        imageView.DoAutoRotation = _doAutoRotate;
                    }
                };

                if (_do_GOTH_2718)
                {
                    _nativePrintPanelAccessoryViewController = new NativePrintPanelAccessoryViewController();
                    _nativePrintPanelAccessoryViewController.HandleAutoRotateChange = action;
                    // The callback is assigned before the controller joins the panel, because the
                    // controller's LoadView calls it straight away.
                    printOp.PrintPanel.AddAccessoryController(_nativePrintPanelAccessoryViewController);
                }
                
                if (TrackerSingleton.Instance != null) {
                    // Blocks the calling thread until the tracking start call completes; the
                    // handle it returns is passed back in the completion report below.
                    printBasicHandle = TrackerSingleton.Instance.PdsmqApi.PrintBasicInitiatedAsync(default(IDictionary<string,string>), null).GetAwaiter().GetResult();
                }
                    
                printOp.CanSpawnSeparateThread = true;

                // With a destination, copies and duplex go through the PM print settings and the
                // panel is hidden, so the job runs without user interaction.
                if (printDest != null)
                {
                    NSNumber numCopies = null;
                    var pmPrintSettings = printOp.PrintInfo.GetPrintSettings();

                    int copiesInt;
                    // A Copies string that is not an integer leaves the existing copy count.
                    if (Int32.TryParse(printDest.Copies, out copiesInt))
                    {
                        numCopies = new NSNumber(copiesInt);
                        pmPrintSettings.Copies = numCopies.UInt32Value;
                    }

                    // Long-edge maps to NoTumble and short-edge to Tumble; any other duplex value
                    // leaves the mode unchanged.
                    if (printDest.Duplex == PrintConfigPrintDuplex.OneSided)
                    {
                        pmPrintSettings.DuplexMode = PMDuplexMode.None;
                    }
                    else if (printDest.Duplex == PrintConfigPrintDuplex.TwoSidedLongEdge)
                    {
                        pmPrintSettings.DuplexMode = PMDuplexMode.NoTumble;
                    }
                    else if (printDest.Duplex == PrintConfigPrintDuplex.TwoSidedShortEdge)
                    {
                        pmPrintSettings.DuplexMode = PMDuplexMode.Tumble;
                    }

                    // Copies the edited PM settings back into the NSPrintInfo that the operation
                    // uses.
                    printOp.PrintInfo.UpdateFromPMPrintSettings();
                    printOp.ShowsPrintPanel = false;
                }                

                result = printOp.RunOperation();
                // The copy count is read back after the run, so it reflects any change made in the
                // panel; int.Parse throws if the entry is missing or not numeric.
                int numberOfCopies = int.Parse(printOp.PrintInfo.Dictionary["NSCopies"].ToString());
                // Multiplies the operation's last current page by the copy count; for example, 3
                // pages at 2 copies reports 6.
                int totalPagesPrintedForAllCopies = (int)printOp.CurrentPage * numberOfCopies;

                if (TrackerSingleton.Instance != null) {
                    // Not awaited: reports success or error, pdf or image type, the paper name and
                    // the page total.
                    TrackerSingleton.Instance.PdsmqApi.PrintBasicCompletedAsync(printBasicHandle,
                                                                                result ? GenericTaskResult.success.ToString() : GenericTaskResult.error.ToString(),
                                                                                PrintSubsystemType.macOS,
                                                                                (_isPdf ? PrintItemType.pdf : PrintItemType.image),
                                                                                PrintMimeType.Auto,
                                                                                PrintPageSizeType.Auto,
                                                                                printOp.PrintInfo.PaperName,
                                                                                totalPagesPrintedForAllCopies);
                }
            }

            return result;
        }

        /// <summary>
        /// Only the size matters; the rectangle's origin is ignored.
        /// </summary>
        public static NSPrintingOrientation BestOrientationForRect(CGRect RectToTest)
        {
            if (!PortraitIsBestFitForSize(RectToTest.Size))
                return NSPrintingOrientation.Landscape;
            else
                return NSPrintingOrientation.Portrait;

        }

        public static NSPrintingOrientation BestOrientationForSize(CGSize SizeToTest)
        {
            if (!PortraitIsBestFitForSize(SizeToTest))
                return NSPrintingOrientation.Landscape;
            else
                return NSPrintingOrientation.Portrait;

        }

        static bool PortraitIsBestFitForSize(CGSize SizeToTest)
        {
            // Square sizes count as portrait: 500 x 500 gives true, while 800 x 600 gives false
            // and so landscape.
            return (SizeToTest.Width <= SizeToTest.Height);
        }

        /// <summary>
        /// Redraws the image into an 8-bit device-gray bitmap with no alpha channel, using the
        /// image's point size as its pixel dimensions.
        /// </summary>
        public static NSImage GetGrayScaleImage(NSImage image)
        {
            nfloat width = image.Size.Width;
            nfloat height = image.Size.Height;
            CGRect imageRect = new CGRect(0, 0, width, height);
            CGColorSpace colorSpace = CGColorSpace.CreateDeviceGray();

            NSImage returnImage = null;

            // Null data and 0 bytes per row let CoreGraphics allocate the buffer and choose the
            // row stride.
            using (CGBitmapContext context = new CGBitmapContext(null, (nint)width, (nint)height, 8, 0, colorSpace, CGImageAlphaInfo.None))
            {
                context.DrawImage(imageRect, image.CGImage);

                using (CGImage imageRef = context.ToImage())
                {
                    // The new image keeps the original point size.
                    returnImage = new NSImage(imageRef, new CGSize(width, height));
                }
            }

            return returnImage;
        }

        /// <summary>
        /// Returns the queue name of the first installed printer matching the device, or an empty
        /// string when the device is null, nothing matches, or an exception is thrown.
        /// </summary>
        string GetInstalledPrinterName(SmartAppDeviceDataContract selectedDevice) {
            string printerName = string.Empty;

            if (selectedDevice != null)
            {
                PMPrinter[] installedPrinters;
                PMServer.CreatePrinterList(out installedPrinters);
                try
                {
                    foreach (PMPrinter printer in installedPrinters)
                    {
                        var localPrinterName = printer.Name;
                        var deviceUri = printer.DeviceUrl;

                        // First pass looks for an exact identity match: a discovered system device
                        // path equal to the printer's device URI, the display name equal to the
                        // queue name, or the Uuid equal to the URI.
                        if (selectedDevice.Discovery.SystemDevices.Any(s => s.Path.Equals(deviceUri.AbsoluteString))
                            || selectedDevice.DisplayName.Equals(localPrinterName)
                            || selectedDevice.Uuid.Equals(deviceUri.AbsoluteString))
                        {
                            printerName = localPrinterName;
                            break;
                        }
                    }

                    // Second pass runs only if the first found nothing, and falls back to the
                    // model or series name containing the queue name.
                    if (string.IsNullOrEmpty(printerName))
                    {
                        foreach (PMPrinter printer in installedPrinters)
                        {
                            var localPrinterName = printer.Name;

                            if (selectedDevice.ModelName.Contains(localPrinterName)
                                || selectedDevice.ModelSeriesName.Contains(localPrinterName)
                                || selectedDevice.ModelName.Equals(localPrinterName)
                                || selectedDevice.ModelSeriesName.Equals(localPrinterName))
                            {
                                printerName = localPrinterName;
                                break;
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            return printerName;
        }
    }
}
