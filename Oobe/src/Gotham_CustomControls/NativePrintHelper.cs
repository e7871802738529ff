/*
 * Prints either a PDF document or a list of image files through the standard macOS print
 * operation, optionally bypassing the print panel when a PrintDestination supplies the settings.
 * Show resolves an installed CUPS printer for the selected device and writes margins, printer and
 * settings into the shared NSPrintInfo, so those changes persist for later print jobs in the
 * process. Show then builds a PrintablePdfView or PrintableImageView to do the per-page layout.
 * The static orientation and greyscale helpers are also called by those views while pages are
 * printed. ShowNativePrintDialog wraps Show and then raises PrintPanelDismissedEvent after a short
 * delay.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using DryIoc;
using Foundation;
using Gotham_Mac;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionsVm.SmartTasks;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.SmartTasks;
using HPResourceInstance.Abstractions;
using PdfKit;
using PrintCore;

namespace Gotham_CustomControls
{
    public class NativePrintHelper
    {
        /// <summary>
        /// Never assigned in this class, so it keeps its default false; it gates the auto-rotate
        /// accessory panel and seeds _doAutoRotate.
        /// </summary>
        private bool _do_GOTH_2718;
        /// <summary>
        /// Starts false because it copies _do_GOTH_2718 in the constructor; it is updated only by
        /// the accessory panel callback.
        /// </summary>
        private bool _doAutoRotate;
        private readonly NSUrl[] _urls;
        private readonly bool _isPdf;
        private readonly PdfDocument _pdfDoc;
        /// <summary>
        /// When set, Show moves this controller's window before the print operation runs.
        /// </summary>
        private NSViewController _installViewController;
        private NativePrintPanelAccessoryViewController _nativePrintPanelAccessoryViewController;
        private Container _theContainer;

        /// <summary>
        /// Initialised with an empty handler so raising it never needs a null check.
        /// </summary>
        public event EventHandler<EventArgs> PrintPanelDismissedEvent = (sender, e) => { };

        public NativePrintHelper(NSViewController installViewController, NSUrl[] urls, bool isPdf, PdfDocument pdfDoc = null, DryIoc.Container theContainer=null)
        {
            _installViewController = installViewController;
            _doAutoRotate = _do_GOTH_2718;
            _urls = urls;
            _isPdf = isPdf;
            _theContainer = theContainer;
            _pdfDoc = pdfDoc;
        }

        /// <summary>
        /// Shows the native print dialog, then raises the print panel dismissed event.
        /// </summary>
        /// <param name="selectedDevice">The device to print to</param>
        /// <param name="printDest">A collection of paper properties</param>
        public bool ShowNativePrintDialog(SmartAppDeviceDataContract selectedDevice, PrintDestination printDest = null, string macUrl = null)
        {
            // Show blocks until RunOperation returns, so the dismissal event is scheduled only
            // after printing has been started or cancelled.
            bool result = Show(selectedDevice, printDest);

            NavigateBack();

            return result;
        }

        /// <summary>
        /// Is async void, so callers cannot await it, and any exception from a subscriber surfaces
        /// on the synchronization context rather than to the caller.
        /// </summary>
        public async void NavigateBack()
        {
            // The 0.1 second delay lets ShowNativePrintDialog return its result before subscribers
            // react to the dismissal.
            await Task.Delay(TimeSpan.FromSeconds(0.1));
            PrintPanelDismissedEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the printer job in a standard native OSX print dialog window.
        /// </summary>
        /// <returns><c>true</c>, if the print operation ran, <c>false</c> otherwise.</returns>
        /// <param name="selectedDevice">The device to print to</param>
        /// <param name="printDest">A collection of paper properties</param>
        public bool Show(SmartAppDeviceDataContract selectedDevice, PrintDestination printDest = null)
        {
            // Stays false if no print operation is created; otherwise it takes the RunOperation
            // result.
            bool ret = false;

            // get name of installed printer
            string installedName = GetInstalledPrinterName(selectedDevice);

            // get print info
            var pi = NSPrintInfo.SharedPrintInfo;            

            // An empty name leaves whatever printer the shared print info already had, including
            // one chosen in an earlier job.
            if (!String.IsNullOrEmpty(installedName))
            {
                // use it
                pi.Printer = NSPrinter.PrinterWithName(installedName);
            }
            // define new print op 
            PrintablePdfView pdfView = null;
            PrintableImageView imageView = null;
            NSPrintOperation printOp;
            if (_isPdf)
            {
                // PDF pages are printed edge to edge, so all four margins are set to zero on the
                // shared print info.
                float marginValue = 0;
                pi.TopMargin = marginValue;
                pi.BottomMargin = marginValue;
                pi.LeftMargin = marginValue;
                pi.RightMargin = marginValue;

                pdfView = new PrintablePdfView(_pdfDoc)
                {
                    DoAutoRotation = _doAutoRotate
                };
                printOp = NSPrintOperation.FromView(pdfView, pi);
                // The job title is the PDF's file name, so _pdfDoc must have a DocumentUrl here.
                printOp.JobTitle = _pdfDoc.DocumentUrl.LastPathComponent;
            }
            else
            {
                // Images get an 18 point margin on each side, which is a quarter inch.
                float marginValue = 18;
                pi.TopMargin = marginValue;
                pi.BottomMargin = marginValue;
                pi.LeftMargin = marginValue;
                pi.RightMargin = marginValue;

                imageView = new PrintableImageView
                {
                    DoAutoRotation = _doAutoRotate,
                    SourceUrls = _urls
                };
                // Greyscale is on only when the destination's Color value prints as "False"; a
                // null printDest leaves colour printing.
                if (printDest != null)
                    imageView.Greyscale = printDest.Color.ToString() == "False";
                printOp = NSPrintOperation.FromView(imageView, pi);
                // Takes the title from the first URL, so _urls must hold at least one entry.
                printOp.JobTitle = _urls[0].LastPathComponent;
            }

            // add accessory view
            if (printOp != null)
            {
                if (_installViewController != null)
                {
                    //screen properties
                    var effectiveScreenFrame = _installViewController.View.Window.Frame;
                    // Shifts the window left by its own width and down by its own height before
                    // the panel appears.
                    var actualScreen = new
                    {
                        X = effectiveScreenFrame.X - effectiveScreenFrame.Width,
                        MinY = effectiveScreenFrame.Y - effectiveScreenFrame.Height
                    };

                    // Clamps to x = 0 and y = 30 only when the shift went past them from a
                    // position that was on-screen. For example, a frame at (200, 100) sized 800 by
                    // 600 gives (-600, -500), which becomes (0, 30).
                    CGRect newFrameRect = new CGRect((actualScreen.X < 0.0f && effectiveScreenFrame.X >= 0.0f) ? 0 : actualScreen.X, (actualScreen.MinY < 30.0f && effectiveScreenFrame.Y >= 30) ? 30 : actualScreen.MinY, effectiveScreenFrame.Width, effectiveScreenFrame.Height);
                    _installViewController.View.Window.SetFrame(newFrameRect, true, true);
                }

                printOp.PrintPanel.Options |= NSPrintPanelOptions.ShowsOrientation;
                printOp.PrintPanel.Options |= NSPrintPanelOptions.ShowsPaperSize;

                // make client notified when it changes
                var handleAutoRotateChange = new Action<bool>(isOn =>
                {
                    // Ignores isOn and re-reads the checkbox value from the accessory controller.
                    // Only the view matching _isPdf was created, so only that one is updated.
                    _doAutoRotate = _nativePrintPanelAccessoryViewController.AutoRotateValue;
                    if (_isPdf)
                        pdfView.DoAutoRotation = _doAutoRotate;
                    else
                        imageView.DoAutoRotation = _doAutoRotate;
                });

                if (_do_GOTH_2718)
                {
                    _nativePrintPanelAccessoryViewController = new NativePrintPanelAccessoryViewController();
                    _nativePrintPanelAccessoryViewController.HandleAutoRotateChange = handleAutoRotateChange;
                    printOp.PrintPanel.AddAccessoryController(_nativePrintPanelAccessoryViewController);
                }

                // run it
                printOp.CanSpawnSeparateThread = true;

                // A supplied destination means its copies and duplex settings are pushed into the
                // PM settings and the panel is skipped.
                if (printDest != null)
                {
                    NSNumber NumOfCopies = null;
                    PMPrintSettings ps = printOp.PrintInfo.GetPrintSettings();
                    
                    int PrintDestCopies;
                    // A copies value that does not parse leaves the current copy count unchanged.
                    if (int.TryParse(printDest.Copies, out PrintDestCopies))
                    {
                        NumOfCopies = new NSNumber(PrintDestCopies);
                        ps.Copies = NumOfCopies.UInt32Value;
                    }

                    // Long-edge two-sided maps to NoTumble and short-edge maps to Tumble; any
                    // other duplex value keeps the existing mode.
                    if (printDest.Duplex == PrintConfigPrintDuplex.OneSided)
                        ps.DuplexMode = PMDuplexMode.None;
                    else if (printDest.Duplex == PrintConfigPrintDuplex.TwoSidedLongEdge)
                        ps.DuplexMode = PMDuplexMode.NoTumble;
                    else if (printDest.Duplex == PrintConfigPrintDuplex.TwoSidedShortEdge)
                        ps.DuplexMode = PMDuplexMode.Tumble;

                    // Copies the edited PM settings back into NSPrintInfo. Without this step the
                    // copies and duplex changes would not reach the job.
                    printOp.PrintInfo.UpdateFromPMPrintSettings();
                    printOp.ShowsPrintPanel = false;
                }

                ret = printOp.RunOperation();
            }
            return ret;
        }

        public static NSPrintingOrientation BestOrientationForRect(CGRect RectToTest)
        {
            // Shares its test with BestOrientationForSize; only the rect's size matters, not its
            // origin.
            if (PortraitIsBestFitForSize(RectToTest.Size))
                return NSPrintingOrientation.Portrait;

            return NSPrintingOrientation.Landscape;
        }

        public static NSPrintingOrientation BestOrientationForSize(CGSize SizeToTest)
        {
            if (PortraitIsBestFitForSize(SizeToTest))
                return NSPrintingOrientation.Portrait;

            return NSPrintingOrientation.Landscape;
        }

        /// <summary>
        /// A square counts as portrait: for example, 600 by 600 passes the width &lt;= height test.
        /// </summary>
        private static bool PortraitIsBestFitForSize(CGSize SizeToTest)
        {
            if (SizeToTest.Width <= SizeToTest.Height)
                return true;

            return false;
        }

        /// <summary>
        /// Redraws the image into an 8-bit device-gray bitmap with no alpha channel. Passing 0
        /// bytes per row lets Core Graphics choose the row stride. The point size is used as the
        /// pixel size, truncated by the nint casts.
        /// </summary>
        public static NSImage GetGrayScaleImage(NSImage image)
        {
            NSImage grayImg = null;
            nfloat width = image.Size.Width;
            nfloat height = image.Size.Height;
            CGRect bounds = new CGRect(0, 0, width, height);
            CGColorSpace deviceGray = CGColorSpace.CreateDeviceGray();
            using (CGBitmapContext contextGray = new CGBitmapContext(null, (nint)width, (nint)height, 8, 0, deviceGray, CGImageAlphaInfo.None))
            {
                contextGray.DrawImage(bounds, image.CGImage);
                using (CGImage imageRef = contextGray.ToImage())
                {
                    grayImg = new NSImage(imageRef, new CGSize(width, height));
                }
            }
            return grayImg;
        }

        /// <summary>
        /// Gets the name of the installed printer.
        /// </summary>
        /// <returns>The installed printer name.</returns>
        /// <param name="selectedDevice">The device to look up</param>
        private string GetInstalledPrinterName(SmartAppDeviceDataContract selectedDevice)
        {
            String installedName = string.Empty;

            if (selectedDevice != null)
            {
                PMPrinter[] printerList;
                // Lists the print queues installed on this Mac.
                PMServer.CreatePrinterList(out printerList);
                try
                {
                    foreach (PMPrinter printer in printerList)
                    {
                        var name = printer.Name;
                        var devUri = printer.DeviceUrl;
                        // First pass: exact matches on the device URI, the display name or the
                        // Uuid. The first printer that matches wins.
                        if(selectedDevice.Discovery.SystemDevices.Any(s=>s.Path.Equals(devUri.AbsoluteString))
                        || selectedDevice.DisplayName.Equals(name)
                        || selectedDevice.Uuid.Equals(devUri.AbsoluteString))
                        {
                            installedName = name;
                            break;
                        }
                    }
                    // Second pass, reached only when the exact pass found nothing. It matches when
                    // the printer name appears inside the model name or the series name.
                    if(string.IsNullOrEmpty(installedName))
                    {
                        foreach (PMPrinter printer in printerList)
                        {
                            var name = printer.Name;
                            if(selectedDevice.ModelName.Contains(name)
                            || selectedDevice.ModelSeriesName.Contains(name)
                            || selectedDevice.ModelName.Equals(name)
                            || selectedDevice.ModelSeriesName.Equals(name))
                            {
                                installedName = name;
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }

            return installedName;
        }
    }
}
