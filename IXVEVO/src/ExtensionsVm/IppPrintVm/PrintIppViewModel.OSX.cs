/*
 * The macOS part of the print view model. It stages a chosen file in a temporary folder and opens
 * PDFs with PdfKit to check locking and permissions. A permitted PDF is rebuilt page by page into
 * a new file in that folder. Each document page is rendered to an image for the preview, and new
 * PDFs are cut from a page range or from the current page. PrintAsync(jobType, file) builds the
 * PrintPdfItem and PrintIppItem and then hands off to the PrintAsync(jobType, bool) overload. It
 * also opens _lockedPdfDocument, which CreateNewDocFromPages and CreateNewDocFromCurrentPage read,
 * so a document job must pass through it first; Cleanup ends the session and removes the temp
 * folder.
 */
namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using AppKit;

    using CoreGraphics;

    using Foundation;

    using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
    using IXVEVO.ExtensionViewModels.CommonUi;
    using IXVEVO.Jarvis.DeviceSvcs;
    using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
    using IXVEVO.Jarvis.DevSettings;
    using IXVEVO.Jarvis.Http;
    using IXVEVO.Jarvis.Logger;
    using IXVEVO.Jarvis.Storage;
    using IXVEVO.JarvisVM.Hpp_PrintVm;

    using PdfKit;

    #region PrintIppViewModel partial class

    public partial class PrintIppViewModel : BindableBase
    {
        private string _tempfolder;
        /// <summary>
        /// PdfKit document opened from the current document file by PrintAsync. It is kept across
        /// calls while the same path is passed in, and it is the page source for
        /// CreateNewDocFromPages and CreateNewDocFromCurrentPage. It stays null until a document
        /// job has been started.
        /// </summary>
        private PdfDocument _lockedPdfDocument;
        internal const int RF_PHOTO = 71;
        internal const int RF_PDF = 609;
        private const string PRINT_OPERATION_STATUS_RESOURCES_PATH_WP8 = "IppStatus_";
        private const string PRINT_JOB_STATE_RESOURCES_PATH_WP8 = "PrintJobState_";

        private readonly HPResourceInstance.Abstractions.IResourceInstance _resourceInstance;

        private readonly IShellTitleBar _shellTitleBar;
        private readonly ILogHelper _logger;
        private PrintingJobType _localJobType;
        private readonly IAppSettings _appSettings;
        private IDeviceStatus _deviceStatus;
        private IHPFileSystem _fileSystem;
        private IDeveloperSettings _devSettings;
        private IHttpProvider _httpProvider;
        private IXVEVO.Jarvis.SysUtils.IHPSystemUtilities _hpSystemUtilities;
        private readonly SupportedMediaSizes _supportedMediaSizes;
        private readonly SupportedPhotoSizes _supportedPhotoSizes;
        private readonly OrientationMapping _orientationMapping;
        private readonly SupportedMediaTypes _supportedMediaTypes;
        private readonly SupportedMediaSources _supportedMediaSources;
        private readonly PrintQualityMapping _printQualityMapping;
        private readonly ColorModeMapping _colorModeMapping;
        private bool _mediaTypesAvailable = false;
        private ClaimedPrinterSettings _claimedPrinterSettings;

        private IIppBorderLessMode _borderLessMode;
        private readonly BorderLessModeMapping _borderLessModeMapping;

        private IIppPrivatePickupMode _privatePickupMode;
        private readonly PrivatePickupModeMapping _privatePickupMapping;

        private readonly DuplexPrintingMapping _duplexPrintingMapping;
        private readonly RangePrintingMapping _rangePrintingMapping;
        private readonly FitPageMapping _fitPageMapping;

        private IIppOrientation _orientation;
        private IIppMediaSize _mediaSize;
        private IIppPhotoSize _photoSize;
        private IIppFitPage _fitPage;

        private IIppMediaType _mediaType;
        private IIppMediaSource _mediaSource;
        private IIppPrintQuality _printQuality;
        private IIppColorMode _colorMode;
        private IIppDuplexPrinting _duplexPrinting;
        private IIppRangePrinting _rangePrinting;
        private PrintIppItem _ippItem;
        private PrintPdfItem _pdfItem;
        private LastSelectedSettings _lastSelectedSettings;

        // Event signaling waits
        private bool _waitingForData = false;
        private bool _docRenderingStarted = false;
        private bool _docRendered = false;
        private bool _settingsRetrievalStarted = false;
        private bool _settingsRetrieved = false;
        private bool _printTimeOut = false;
        private bool _showOptimizeMessage = false;
        private bool _optimizationProgressInBackground = false;
        private bool _printingFinishedOk = false;
        private bool _printingInProgress = false;
        private bool _printingFailed = false;
        private bool _remotePrintSizeLimit = false;
        private string _statusMessage = string.Empty;
        private string _remotePrintSizeLimitMessage = string.Empty;
        private string _pageCountMessage = string.Empty;
        private string _jobState = string.Empty;

        private bool _printOpStop = false;
        private int _jobStateNum = 0;

        private bool _isCancelEnabled = true;
        private bool _isPrintEnabled = true;
        private bool _isPrivatePickup = false;
        private bool _isPrintVisible = true;
        private bool _isDoneVisible = false;

        private string _printerButtonString;
        private string _printerBusyString;
        private string _pageCountString;
        private string _printJobFailedString;
        private string _printInProgressString;
        private string _printJobCompletedString;

        private bool _isCancelVisible = true;
        private int _numberOfPages = 0;
        private int _numberOfPagesInPdf = 0;
        private IPageDescription _currentPageDescription;
        private bool _showWarning = false;

        private bool _showPasswordError = false;
        private bool _showPasswordNotSupported = false;
        private bool _showErrorPrompt = false;
        private bool _showPageRangeError = false;

        private bool _passwordBoxEnabled = true;
        private string _inputString;
        private string _printButtonText;

        private bool _showPrintingLimitation = false;
        private string _originalPrintFilePath;

        /// <summary>
        /// Exposes the document opened by PrintAsync; it is null before any document job has run.
        /// </summary>
        public PdfDocument PDFDocument => _lockedPdfDocument;

        private const int MAX_PRINTDPI = 96;

        private ObservableCollection<IPrintImageItem> _selectedImages;
        private ObservableCollection<IPrintPdfItem> _selectedPdfImages;
        private bool _noPreviewAvailable = false;

        /// <summary>
        /// Set through SetOriginalImageRect and read by SetImageRectForRoll, which casts both
        /// dimensions to int.
        /// </summary>
        public RectSize OriginalImageRect { get; internal set; }

        /// <summary>
        /// Written by SetImageRectForRoll from the roll computation; the floored value becomes
        /// ItemToPrint.RollHeight.
        /// </summary>
        public float PrintableHeight { get; set; }

        private IPageDescription _savePageDescription;
        private RemotePrintHelper _remotePrintHelper;
        private Pdsmq.Api.PrintBasicTaskHandle _printBasicTask;

        private string _numberOfCopiesText;
        private string _pageRageErrorMessage;
        private string _rangeMessageColor;
        private ushort _numberOfCopies;
        private string _printStatusText;
        private string _printStatusSubtileText;
        private string _currentFileName;
        private bool _retryConnectingPrinter;
        private bool _showCustomSizeOption;
        private string _customSizeWidth;
        private string _customSizeWidthPlaceholderText;
        private string _customSizeHeight;
        private string _customSizeHeightPlaceholderText;
        private string _printTimeoutMessage;
        private string _printOptimizeTitle;
        private string _printOptimizeMessage;
        private string _formatErrorString;
        private string _formatErrorStringTitle;
        private string _pwdNotSupportedTitle;
        private string _pwdNotSupportedMessage;
        private object _bmpImageSource;
        private bool _showPageRange;
        private bool _singleOptionInDuplex;
        private bool _borderlessOptionAvailable;
        private string _pageRange;
        public Dictionary<string, int> RollWidthDictionary;
        public Dictionary<string, int> RollPrintableWidthDictionary;
        /// <summary>
        /// Paths of extra files that Cleanup deletes one by one before it removes the temp folder.
        /// A null or empty set means nothing extra is deleted.
        /// </summary>
        public HashSet<string> DeleteList;
        public RectSizeF CustomMediaMinSize;
        public RectSizeF CustomMediaMaxSize;
        public RectSizeF CustomRollMinSize;
        public RectSizeF CustomRollMaxSize;
        public List<IIppMediaSize> CustomSizeCollection;
        private string _customSizeWidthToolTipText;
        private string _customSizeHeightToolTipText;
        private bool _showAddCustomSizeGrid;
        private string _customSizeLink;
        private string _customHeightMismatchMessage;
        private bool _showCustomHeightMismatch;
        private bool _showCustomWidthMismatch;
        private string _customWidthMismatchMessage;
        private int _rollWidth;
        private int _rollPrintableWidth;
        private bool _isRollSelected;
        private bool _privatePickupOptionAvailable;
        private bool _privatePickupOptionEnable;
        private IIppPrivatePickupMode _privatePickupOption;

        /// <summary>
        /// Points LocalPrintFilePath at a private copy of the chosen file in the temp folder and
        /// records the chosen file's own path in OriginalPrintFilePath.
        /// </summary>
        public async Task CopyFileTolocalStorage(IHPFile fileSelected)
        {
            // LocalPrintFilePath first falls back to the previous original path, so a null file
            // leaves the job pointing at whatever was chosen last.
            LocalPrintFilePath = OriginalPrintFilePath;
            if (fileSelected != null)
            {
                // The user's path is recorded before LocalPrintFilePath is replaced by the copy's
                // path.
                OriginalPrintFilePath = fileSelected.Path;

                // Copy the file to the cache folder as this is not a permanent file
                HPFile tempFile =
                    await
                        HPFile.FromPathAsync(
                            (await
                                (await _fileSystem.GetFolderFromPathAsync(GetTempFolderPath()))
                                    .CreateFileAsync(fileSelected.Name, JStorageCreationCollisionOption.ReplaceExisting)).Path, _logger);

                // The copy overwrites any earlier temp file of the same name because of
                // ReplaceExisting, so two picks with equal names share one temp path.
                await fileSelected.CopyAsync(tempFile);
                LocalPrintFilePath = tempFile.Path;
            }
        }

        /// <summary>
        /// Only a photo job on a source whose IPP identifier contains "roll" (an ordinal,
        /// case-sensitive match) gets a computed roll height. A source without "roll" clears the
        /// roll flags on the item. A null source, or a roll source with a non-photo job, leaves
        /// ItemToPrint untouched. SetOriginalImageRect has to run first so the height comes from
        /// the real image dimensions.
        /// </summary>
        public void SetImageRectForRoll()
        {
            if (MediaSource != null && MediaSource.IppIdentifier.Contains("roll") && JobType == PrintingJobType.Photo)
            {
                bool shouldRotate = false;
                // RollWidth is passed as the first width argument and RollWidth + 5 as the second;
                // for example, a RollWidth of 200 passes 200 and 205.
                PrintableHeight = ImageGetPrintableHeight(   (int) OriginalImageRect.Width,
                                                         (int) OriginalImageRect.Height,
                                                         RollWidth,
                                                         RollWidth + 5,
                                                         out shouldRotate);
                if (ItemToPrint != null)
                {
                    // Math.Floor drops the fraction before the int cast, so a printable height of
                    // 1234.7 becomes a RollHeight of 1234.
                    ItemToPrint.RollHeight = (int)Math.Floor(PrintableHeight);
                    ItemToPrint.ShouldRotate = shouldRotate;
                    ItemToPrint.IsRoll = true;
                }
            }
            else if (MediaSource != null && !MediaSource.IppIdentifier.Contains("roll"))
            {
                if(ItemToPrint != null)
                {
                    ItemToPrint.ShouldRotate = false;
                    ItemToPrint.IsRoll = false;
                }
                
            }
        }

        /// <summary>
        /// Stores the image dimensions as unsigned values; SetImageRectForRoll later casts them to
        /// int.
        /// </summary>
        public void SetOriginalImageRect(uint width, uint height)
        {
            OriginalImageRect = new RectSize(width, height);
        }

        /// <summary>
        /// Ends a print session. It reports PrintSucceded through a callback, drops the image
        /// references of a document job, deletes the rendered page files and the DeleteList files,
        /// and finally removes the whole temp folder.
        /// </summary>
        public async Task Cleanup()
        {
            // CustomPrintArguments takes precedence. When it is present, only its callback is
            // invoked, and only if that callback is an Action<bool>; PrintCallback is used only
            // when there are no custom arguments.
            if (CustomPrintArguments != null)
            { 
                (CustomPrintArguments.PrintCallback as Action<bool>)?.Invoke(PrintSucceded);
            }
            else if (PrintCallback != null)
            {
                PrintCallback?.Invoke(PrintSucceded);
            }
        
            // Image references and page files are released only for document jobs. A photo job
            // keeps PdfToPrint and ItemToPrint as they are.
            if (PdfToPrint != null && JobType == PrintingJobType.Document)
            {
                PdfToPrint.BmpImageSource = null;
                PdfToPrint.WriteableImage = null;
                if (PdfToPrint.PrintImageItem != null)
                {
                    PdfToPrint.PrintImageItem.BmpImageSource = null;
                    PdfToPrint.PrintImageItem.WriteableImage = null;
                }

                ItemToPrint = null;
                if (DocPageList != null && DocPageList.Count > 0)
                {
                    foreach (DocumentPage docPage in DocPageList)
                    {
                        // Each page gets its own try block, so one failed delete is logged and the
                        // remaining pages are still cleared and deleted.
                        try
                        {
                            docPage.DocImageSource = null;
                            if (docPage.DocPageFile != null)
                            {
                                await docPage.DocPageFile.DeleteAsync();
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogException(
                                " OnNavigatingFrom ignore Get/Delete FileAsync exception " + docPage.DocPageFile?.Path, ex);
                        }
                    }

                    DocPageList.Clear();
                }

                PdfToPrint.PrintImageItem = null;
                PdfToPrint = null;
            }

            if (JobInfo != null)
            {
                JobInfo = null;
            }

            // Exceptions from these lookups and deletes are not caught here. One would leave
            // Cleanup before the temp folder below is removed.
            if (DeleteList != null)
            {
                if (DeleteList?.Count > 0)
                {
                    foreach (var tmpItem in DeleteList)
                    {
                        var caFile = await HPFile.FromPathAsync(tmpItem, _logger);
                        await caFile.DeleteAsync();
                    }
                }
            }
            NSError nsError;
            // Removes the temp folder with everything written into it, including staged copies,
            // rendered pages and cut PDFs. A failure is reported only through nsError.
            NSFileManager.DefaultManager.Remove(GetTempFolderPath(), out nsError);
        }

        /// <summary>
        /// Wraps one image file in a single-page PDF in the system temp path, named after the image
        /// with a .pdf extension. For example, /a/photo.jpg becomes &lt;temp&gt;/photo.pdf. It
        /// returns that path, or an empty string if loading or writing throws.
        /// </summary>
        internal async Task<string> CreatePdfFromImage(string newfile)
        {
            try
            {
                _logger.LogEnter();
                var fileNameTmp = Path.GetFileNameWithoutExtension(newfile) + ".pdf";
                // Path.GetTempPath ends with a directory separator, so plain concatenation yields
                // a valid file path. An earlier PDF with the same name is the write target again.
                var tmpFile = Path.GetTempPath() + fileNameTmp;

                PdfDocument pdf = new PdfDocument();
                NSImage image = new NSImage(newfile);
                using (image)
                {
                    // PdfKit builds the page straight from the image and inserts it at index 0 of
                    // the new, empty document.
                    PdfPage page = new PdfPage(image);
                    pdf.InsertPage(page, 0);
                    pdf.Write(tmpFile);
                }

                return tmpFile;
            }
            catch (Exception e)
            {
                _logger.LogException(" CreatePdfFromImage exception ", e);
            }

            _logger.LogExit();
            await Task.Delay(0);
            return "";
        }

        /// <summary>
        /// Entry point for non-PDF files. It builds the items without the locked-PDF checks and
        /// goes straight to the PrintAsync(jobType, bool) overload with true. WaitingForData is
        /// true for the length of that call, and it stays true if the call throws. JobType is not
        /// set here, and for a non-document job PdfToPrint keeps its previous value.
        /// </summary>
        public async Task PrintNonPdfDocAsync(PrintingJobType jobType, HPFile file)
        {
            _logger.LogEnter("PrintNonPdfDocAsync " + jobType + " " + file.Path);
            WaitingForData = true;
            LocalPrintFilePath = file.Path;
            if (jobType == PrintingJobType.Document)
            {
                InputString = string.Empty;
                PdfToPrint = new PrintPdfItem(file, _fileSystem, _logger, this, true);
            }

            // Both file paths on the item point at the same file here, because LocalPrintFilePath
            // was just set to file.Path.
            ItemToPrint = new PrintIppItem(file, _logger, jobType, this)
            {
                LastSavedSettings = _lastSelectedSettings,
                IppCopiedFilePath = LocalPrintFilePath,
                MediaColReady = MediaColReady
            };

            await PrintAsync(jobType, true);
            WaitingForData = false;
        }

        /// <summary>
        /// Prepares a job for the given file and prints it when every check passes. The result is
        /// false, with nothing printed, when the PDF is locked or forbids copying or printing. It
        /// is also false when the rebuilt copy renders a different number of blank pages than the
        /// source has text-free pages, or when a non-document item fails image validation.
        /// </summary>
        public async Task<bool> PrintAsync(PrintingJobType jobType, HPFile file)
        {
            _logger.LogEnter("PrintAsync " + jobType + " " + file.Path);
            var okToPrint = true;
            LocalPrintFilePath = file.Path;
            if (jobType == PrintingJobType.Document)
            {
                InputString = string.Empty;
                PdfToPrint = new PrintPdfItem(file, _fileSystem, _logger, this, false);
            }
            else
            {
                PdfToPrint = null;
            }

            // This first item points at the file as given. For a permitted PDF it is replaced
            // further down by one built on the rebuilt copy.
            ItemToPrint = new PrintIppItem(file, _logger, jobType, this)
            {
                LastSavedSettings = _lastSelectedSettings,
                IppCopiedFilePath =
                    string.IsNullOrEmpty(LocalPrintFilePath) ? file.Path : LocalPrintFilePath,
                MediaColReady = MediaColReady
            };

            JobType = jobType;

            if (jobType == PrintingJobType.Document)
            {
                // The document is kept in the field and reused while the same file is passed in.
                // A different file opens its own document.
                if (_lockedPdfDocument == null ||
                    _lockedPdfDocument.DocumentUrl?.Path != NSUrl.FromFilename(file.Path).Path)
                    _lockedPdfDocument = new PdfDocument(NSUrl.FromFilename(file.Path));

                // A password-locked PDF is refused outright with the not-supported prompt. No
                // unlock is attempted.
                if (_lockedPdfDocument.IsLocked)
                {
                    ShowPasswordNotSupportedPrompt = true;
                    okToPrint = false;
                }
                else if (PasswordBoxEnabled)
                {
                    // PasswordBoxEnabled works as a one-shot latch. The rebuild below runs only
                    // while it is true and turns it off, so later calls go on with the item built
                    // on the given file until something enables it again.
                    PasswordBoxEnabled = false;

                    // A document that allows both copying and printing is rebuilt. Its pages are
                    // copied into a new PdfDocument, which is written to the temp folder under the
                    // current CurrentFileName.
                    if (_lockedPdfDocument.AllowsCopying && _lockedPdfDocument.AllowsPrinting)
                    {
                        var tempPath = GetTempFolderPath();
                        LocalPrintFilePath = Path.Combine(tempPath, CurrentFileName);
                        PdfDocument tmpDoc = new PdfDocument();
                        // The loop uses nint to match PdfKit's native-integer page indexes. Each
                        // page is inserted at its own index, so the order is kept: three pages
                        // land at 0, 1 and 2.
                        for (nint i = 0; i < _lockedPdfDocument.PageCount; i++)
                        {
                            PdfPage page = _lockedPdfDocument.GetPage(i);
                            tmpDoc.InsertPage(page, i);
                        }
                        tmpDoc.Write(LocalPrintFilePath);

                        var fileTmp = await _fileSystem.GetFileFromPathAsync(LocalPrintFilePath);
                        if (fileTmp != null)
                        {
                            CurrentFileName = fileTmp.Name;
                            if (jobType == PrintingJobType.Document)
                            {
                                InputString = string.Empty;
                                PdfToPrint = new PrintPdfItem((HPFile)fileTmp, _fileSystem, _logger, this, false);

                                // Counts pages that PdfKit reports as having no text characters.
                                // This is compared with the number of pages that render blank from
                                // the rebuilt copy.
                                int emptyPageCount = 0;
                                for (nint i = 0; i < _lockedPdfDocument.PageCount; i++)
                                {
                                    if (_lockedPdfDocument.GetPage(i).CharacterCount == 0)
                                        emptyPageCount++;
                                }

                                // The document is refused only when the two counts differ and not
                                // every page is text-free. A 4-page file with 1 text-free page but
                                // 3 blank renders gets the encrypted-PDF error. A 4-page scan has
                                // 4 text-free pages, which equals PageCount, so it passes whatever
                                // renders.
                                if ((PdfToPrint.GetNumberOfEmptyRenderedPages() != emptyPageCount) &&
                                    (emptyPageCount != _lockedPdfDocument.PageCount))
                                {
                                    FormatErrorStringTitle = GetString("EncryptedPdfNotSupportedTitle.Text");
                                    FormatErrorString = GetString("EncryptedPdfNotSupportedMessage.Text");
                                    ShowErrorPrompt = true;
                                    okToPrint = false;
                                }
                            }
                            else
                            {
                                PdfToPrint = null;
                            }

                            // ItemToPrint is rebuilt on the written copy. Its IppCopiedFilePath is
                            // LocalPrintFilePath, which is the copy's path.
                            ItemToPrint = new PrintIppItem(fileTmp, _logger, jobType, this)
                            {
                                LastSavedSettings = _lastSelectedSettings,
                                IppCopiedFilePath =
                                    string.IsNullOrEmpty(LocalPrintFilePath) ? fileTmp.Path : LocalPrintFilePath,
                                MediaColReady = MediaColReady
                            };
                        }
                    }
                    else if (!_lockedPdfDocument.AllowsCopying || !_lockedPdfDocument.AllowsPrinting)
                    {
                        // Reached when either permission is missing. This shows the same
                        // encrypted-PDF error as the blank-page mismatch.
                        FormatErrorStringTitle = GetString("EncryptedPdfNotSupportedTitle.Text");
                        FormatErrorString = GetString("EncryptedPdfNotSupportedMessage.Text");
                        ShowErrorPrompt = true;
                        okToPrint = false;
                    }
                }
            }
            else if (!await ItemToPrint.ValidateImage(new RectSize(0, 0), true))
            {
                // Non-document items must pass ValidateImage. A false result logs, returns false
                // and skips printing.
                _logger.LogExit("PrintAsync validateimage failed");
                okToPrint = false;
            }

            if (okToPrint)
            {
                // okToPrint gates the hand-off to the PrintAsync(jobType, bool) overload with
                // false. Each document refusal above sets a prompt flag for the UI instead of
                // printing.
                await PrintAsync(jobType, false);
            }

            return okToPrint;
        }

        /// <summary>
        /// Runs SaveImageAsync, then returns the name it left in ItemToPrint.SavedImageName, or
        /// null when there is no item.
        /// </summary>
        public async Task<string> SaveImageWithLastSelectedSettings()
        {
            await SaveImageAsync();
            return ItemToPrint?.SavedImageName;
        }

        #region Internals

        public async Task<byte[]> ReadFileToBytesAsync(IHPFile file)
        {
            byte[] fileBytes = null;
            await Task.Delay(0);
            return fileBytes;
        }

        #endregion Internals

        /// <summary>
        /// Re-runs the print pipeline for the current item with the latest saved settings. It does
        /// nothing before Initialized or when there is no item. IsPrintEnabled is set to false here
        /// and is not restored in this method, and Redraw is only ever set, never cleared.
        /// </summary>
        public async Task RecreatePreview(bool redraw = false)
        {
            if (ItemToPrint != null && Initialized)
            {
                IsPrintEnabled = false;
                ItemToPrint.LastSavedSettings = _lastSelectedSettings;
                if (redraw)
                {
                    ItemToPrint.Redraw = true;
                }

                // The job type comes from the saved settings, not from JobType.
                await PrintAsync(LastSelectedSettings.LastPrintJobType, false);
            }
        }

        /// <summary>
        /// Returns the file size in MiB, bytes divided by 1024 twice; for example, 3,145,728 bytes
        /// gives 3.0. It also returns 0 when the path cannot be read, so 0 means either an empty
        /// file or an unreadable one.
        /// </summary>
        private async Task<double> GetFileSizeInMBytes(IHPFile file)
        {
            await Task.Delay(0);
            try
            {
                return new FileInfo(file.Path).Length / 1024f / 1024f;
            }
            catch (Exception ex)
            {
                _logger.LogError("Unable to read file size : " + ex);
            }

            return 0;
        }

        /// <summary>
        /// Renders every page of PdfToPrint to an image file. Each image is wrapped in a
        /// PrintIppItem for validation and loaded as an NSImage. The results fill DocPageList, and
        /// page 0 becomes the preview. The method returns at once when there is no PDF item.
        /// </summary>
        private async Task PrintDocumentAsync()
        {
            if (PdfToPrint == null)
                return;

            _logger.LogEnter("PrintDocumentAsync");

            // The list starts empty so pages from an earlier render do not mix in. The files of
            // those earlier pages are not deleted here.
            DocPageList.Clear();

            IsDoneVisible = false;
            try
            {
                IsLastPagePrinting = false;
                // Every page is rendered within the media size of the saved settings.
                var pagelimit = GetMediaSize(ItemToPrint.LastSavedSettings.LastPrintSettings.MediaSizeId);
                _logger.LogInfo(LogLevel.Medium, "PrintDocumentAsync pdf path=" + PdfToPrint.ImagePath);
                // Page 0 is rendered first. If that fails, nothing is added to the list and no
                // other page is tried.
                if (await PdfToPrint.RenderPdfPage(0, (RectSize)pagelimit, true))
                {
                    var page0 = await _fileSystem.GetFileFromPathAsync(PdfToPrint.PrintImageItem.ImagePath);
                    if (page0 != null)
                    {
                        _logger.LogInfo(
                            LogLevel.Medium, "PrintDocumentAsync image path=" + PdfToPrint.PrintImageItem.ImagePath);
                        // page0 and thumb0 are looked up from the same image path. page0 becomes
                        // DocPageFile, which Cleanup deletes, and thumb0 backs the validating
                        // item.
                        var thumb0 = await _fileSystem.GetFileFromPathAsync(PdfToPrint.PrintImageItem.ImagePath);

                        if (thumb0 != null)
                        {
                            // ShouldRotate is true exactly when the saved orientation is
                            // landscape.
                            var ippItem0 = new PrintIppItem(thumb0, _logger, PrintingJobType.Document, this)
                            {
                                LastSavedSettings = ItemToPrint.LastSavedSettings,
                                ShouldRotate =
                                    LastSavedSettings.LastPrintSettings.OrientationId == OrientationSupported.LandScape,
                                MediaColReady = MediaColReady
                            };

                            // The NSImage is loaded only when validation passes.
                            if (await ippItem0.ValidateImage())
                            {
                                ippItem0.BmpImageSource = new NSImage(ippItem0.ImagePath);
                            }

                            DocPageList.Add(new DocumentPage
                            {
                                DocPageFile = page0,
                                DocImageSource = (NSImage)ippItem0.BmpImageSource,
                                MediaSizePixels = new CGSize((float)ippItem0.WriteableImagePixelSize.Width,
                                (float)ippItem0.WriteableImagePixelSize.Height)
                            });

                            if (PdfToPrint.PageCount > 1)
                            {
                                // Each further page repeats the page-0 steps.
                                // PdfToPrint.PrintImageItem.ImagePath is read right after each
                                // render.
                                for (uint i = 1; i < PdfToPrint.PageCount; i++)
                                {
                                    // Cancellation is checked before each further page. On cancel
                                    // the loop stops, and the pages rendered so far, including
                                    // page 0, stay in DocPageList.
                                    if (PrintJobCancelTocken != null && PrintJobCancelTocken.IsCancellationRequested)
                                    {
                                        StatusMessage = GetStatusMessage(0, "PrintJobCanceled");
                                        break;
                                    }
                                    
                                        // The result of each later render is not checked. A page
                                        // whose image file is not found is skipped, so
                                        // DocPageList.Count can end up below PageCount.
                                        await PdfToPrint.RenderPdfPage(i, (RectSize)pagelimit, true);
                                        _logger.LogInfo(LogLevel.Medium,
                                            "PrintDocumentAsync " + i + "image path=" + PdfToPrint.PrintImageItem.ImagePath);
                                        var pageTmp =
                                            await _fileSystem.GetFileFromPathAsync(PdfToPrint.PrintImageItem.ImagePath);
                                        if (pageTmp != null)
                                        {
                                                var ippItemTmp = new PrintIppItem(pageTmp, _logger, PrintingJobType.Document, this)
                                                {
                                                    LastSavedSettings = ItemToPrint.LastSavedSettings,
                                                    ShouldRotate =
                                                        LastSavedSettings.LastPrintSettings.OrientationId == OrientationSupported.LandScape,
                                                    MediaColReady = MediaColReady
                                                };
                                                _logger?.LogInfo(LogLevel.High, "PrintDocumentAsync Total Memory before GenerateImage: " + GC.GetTotalMemory(false));
                                                if (await ippItemTmp.ValidateImage())
                                                {
                                                    ippItemTmp.BmpImageSource = new NSImage(ippItemTmp.ImagePath);
                                                }
                                                _logger?.LogInfo(LogLevel.High, "PrintDocumentAsync Total Memory after GenerateImage: " + GC.GetTotalMemory(false));
                                                DocPageList.Add(new DocumentPage
                                                {
                                                    DocPageFile = pageTmp,
                                                    DocImageSource = (NSImage)ippItemTmp.BmpImageSource,
                                                    MediaSizePixels = new CGSize((float)ippItemTmp.WriteableImagePixelSize.Width,
                                                    (float)ippItemTmp.WriteableImagePixelSize.Height)
                                                });
                                        }
                                   
                                }

                                // The preview and the counter start at page 0. The counter is
                                // one-based against the rendered count, so CurrentPageNumber 0
                                // with 3 pages formats as 1 and 3.
                                CurrentPageNumber = 0;
                                BmpImageSource = DocPageList[0].DocImageSource;

                                PageCountMessage = string.Format(_pageCountString, CurrentPageNumber + 1,
                                    DocPageList.Count);
                            }
                            else if (PdfToPrint.PageCount == 1)
                            {
                                // A single-page document gets the same preview setup without the
                                // loop. A PageCount of 0 sets no preview at all.
                                CurrentPageNumber = 0;
                                BmpImageSource = DocPageList[0].DocImageSource;

                                PageCountMessage = string.Format(_pageCountString, CurrentPageNumber + 1,
                                    DocPageList.Count);
                            }
                        }
                    }
                }
            }
            catch (PrintLowerLevelException ex)
            {
                // Lower-level print failures and out-of-memory failures set the failure status and
                // are rethrown. Any other exception only logs and sets the status, and the method
                // then returns normally.
                _logger.LogException("PrintDocumentAsync Print Document PrintLowerLevelException", ex);
                StatusMessage = _printJobFailedString;
                throw;
            }
            catch (OutOfMemoryException oomException)
            {
                _logger.LogException("PrintDocumentAsync Print Document OutOfMemoryException", oomException);
                StatusMessage = _printJobFailedString;
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogException("PrintDocumentAsync Print Document error", ex);
                StatusMessage = _printJobFailedString;
            }

            _logger.LogExit("PrintDocumentAsync");
        }

        /// <summary>
        /// Builds a PDF from the one-based page numbers that PrintHelper.GetPagesFromRange returns
        /// for PageRange, in that order. It writes the result under CurrentFileName in the temp
        /// folder and returns the path. For example, numbers 2, 3 and 5 take pages 1, 2 and 4 of
        /// _lockedPdfDocument and insert them at 0, 1 and 2.
        /// </summary>
        public string CreateNewDocFromPages()
        {
            var newFilePath = Path.Combine(GetTempFolderPath(), CurrentFileName);
            var page = 0;
            PdfDocument newDocument = new PdfDocument();
            var pageList = PrintHelper.GetPagesFromRange(PageRange);

            foreach (int currentPage in pageList)
            {
                var pdfPage = _lockedPdfDocument.GetPage(currentPage - 1);
                // A page the document does not return is skipped, and the insert index is not
                // advanced, so the inserted pages stay contiguous.
                if (pdfPage != null)
                {
                    newDocument.InsertPage(pdfPage, page++);
                }
            }

            // This is the same temp path that PrintAsync used for the rebuilt copy, since both
            // combine the temp folder with CurrentFileName.
            newDocument.Write(newFilePath);

            return newFilePath;
        }

        /// <summary>
        /// Writes a one-page PDF holding the page at the zero-based CurrentPageNumber to the temp
        /// folder under CurrentFileName and returns that path. For example, CurrentPageNumber 2
        /// copies the third page of _lockedPdfDocument.
        /// </summary>
        public string CreateNewDocFromCurrentPage()
        {
            var newFilePath = Path.Combine(GetTempFolderPath(), CurrentFileName);
            PdfDocument newDocument = new PdfDocument();
            PdfPage pdfPage = _lockedPdfDocument.GetPage(CurrentPageNumber);
            newDocument.InsertPage(pdfPage, 0);
            newDocument.Write(newFilePath);
            return newFilePath;
        }
    }
    #endregion PrintIppViewModel partial class
}
