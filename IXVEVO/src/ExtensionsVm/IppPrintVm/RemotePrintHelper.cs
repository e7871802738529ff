/*
 * Prepares and submits print jobs for a remote printer reached through the device manager's
 * connected service, on behalf of the IPP print view model. The constructor settles CurrentDevice
 * and CurrentDeviceVm. UpdateRemotePrinter matches the device to a claimed remote printer, and the
 * upload and settings methods return early without that printer and an active logon.
 * UploadToSierra uploads a file and, for types that are neither image nor PDF, renders and
 * downloads a preview PDF. SendPrint renders the final job and then drives IPP status, validate,
 * create, send and close through the device operation service. RemoteJob is shared state that the
 * upload, settings, render and submit methods read or replace, and several steps write status and
 * error prompts back onto the view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.CoreVm;
using IXVEVO.ExtensionViewModels;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionViewModels.Shared;
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using IXVEVO.ExtensionsVm.RemotePrintAC;
using IXVEVO.ExtensionsVm.RemotePrintShared;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.HttpSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using static System.FormattableString;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    /// <summary>
    /// Wraps one device for remote printing and holds the matched remote printer, the current
    /// remote job and the last rendered file, which later calls depend on.
    /// </summary>
    public class RemotePrintHelper : BindableBase
    {
        public class MessageItemContainer : BindableBase
        {
            public string MessageText { get; set; }
        }


        /// <summary>
        /// Every dependency except deviceVm and logger must be non-null, and versionString must be
        /// non-empty, or ArgumentNullException is thrown. If deviceVm is not a DeviceVm, the helper
        /// falls back to the device manager's selected item and builds its own DeviceVm, logging
        /// that as an error. If the selected item is not a SmartAppDeviceDataContract either,
        /// CurrentDevice and CurrentDeviceVm both stay null, and members that read CurrentDevice
        /// without a null check rely on it being set.
        /// </summary>
        public RemotePrintHelper(PrintIppViewModel ippPrintVM, IDeviceManager deviceManager, IDeviceVm deviceVm, IResourceInstance resourceInstance, IConnectionHelper connectionHelper, IAppSettings appSettings, string versionString, IHPFileSystem fileSystem, IDeviceStatus deviceStatus, ILogHelper logger)
        {
            if (ippPrintVM == null)
            {
                throw new ArgumentNullException("ippPrintVM");
            }

            _ippVm = ippPrintVM;

            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }

            _deviceManager = deviceManager;
            // The cast yields null for any implementation other than DeviceVm, and that sends
            // construction down the fallback branch below.
            CurrentDeviceVm = deviceVm as DeviceVm;

            if (connectionHelper == null)
            {
                throw new ArgumentNullException("connectionHelper");
            }
            _connectionHelper = connectionHelper;

            if (fileSystem == null)
            {
                throw new ArgumentNullException("fileSystem");
            }
            _fileSystem = fileSystem;

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }
            _appSettings = appSettings;

            if (String.IsNullOrEmpty(versionString))
            {
                throw new ArgumentNullException("versionString");
            }

            _versionString = versionString;

            if (deviceStatus == null)
            {
                throw new ArgumentNullException("deviceStatus");
            }
            _deviceStatus = deviceStatus;

            _logger = logger;

            if(CurrentDeviceVm == null)
            {
                CurrentDevice
                    = _deviceManager?.SelectedItem as SmartAppDeviceDataContract;
                if((CurrentDevice != null))
                {
                    _logger?.LogError($"RemotePrintHelper is creating a DeviceVm something is wrong!");
                    CurrentDeviceVm = new DeviceVm(CurrentDevice, _deviceManager, _deviceStatus, _connectionHelper, false, false, false, false, _logger);
                }
            }
            else
            {
                CurrentDevice = CurrentDeviceVm.DeviceModel;
            }

            _logger?.LogInfo(() => $" Current device IsIppSupported : {CurrentDevice?.IsIppSupported}");
            if (CurrentDevice?.IsIppSupported != SupportState.enabled && CurrentDevice != null)
            {
                _logger?.LogInfo(() => $" Current device is now IppSupported, IsIppSupported : {CurrentDevice?.IsIppSupported}");
            }
        }

        /// <summary>
        /// Remote mode applies when the device is flagged as a remote printer or the user picked
        /// private pickup. The pass-through calls at the end of the class forward this result as
        /// their remote flag.
        /// </summary>
        public bool ShouldPrintRemotely()
        {
            if ((CurrentDevice?.IsRemotePrinter == true) || (_ippVm?.IsPrivatePickup == true))
            {
                return true;
            }
            return false;
        }

        public DeviceVm CurrentDeviceVm { get; private set; }
        public SmartAppDeviceDataContract CurrentDevice { get; private set; }

        /// <summary>
        /// Set by UpdateRemotePrinter. UpdateDeviceSettings, UploadToStorage, UploadToSierra and
        /// CreateJob return early while it is null.
        /// </summary>
        public ConnectedRemotePrinter RemotePrinter { get; set; } = null;
        /// <summary>
        /// The current remote job. It is replaced by uploads, by UploadToSierra, CreateJob and
        /// SendPrint, and UpdateSettingsToRemoteJob writes the chosen settings onto it.
        /// </summary>
        public IConnectedRemoteJob RemoteJob { get; set; } = null;



        private IDeviceManager _deviceManager;

        private string _versionString;
        private IHPFileSystem _fileSystem;
        private IDeviceStatus _deviceStatus;
        private IConnectionHelper _connectionHelper;
        private ILogHelper _logger;
        private IAppSettings _appSettings;

        /// <summary>
        /// Set by RenderFile only when it downloads a rendered PDF. RenderAndDownloadPdf clears
        /// this and RenderedHpFile before each render.
        /// </summary>
        public string RenderedFileName { get; private set; }
        public IHPFile RenderedHpFile { get; private set; }    
        private readonly PrintIppViewModel _ippVm;

        /// <summary>
        /// Returns false without logging when there is no connected service. Otherwise it needs a
        /// device UUID and an active logon, looks up the claimed printer whose UUID and serial
        /// match, and stores that printer on both this helper and CurrentDeviceVm. It then marks
        /// the device status as remote-printer-available and returns whether settings or detailed
        /// status could be fetched.
        /// </summary>
        public async Task<bool> UpdateRemotePrinter()
        {
            if (_deviceManager.ConnectedService != null)
            {
                _logger?.LogEnter();
                var success = false;

                ConnectedRemotePrinter printer = null;

                if (!String.IsNullOrEmpty(CurrentDevice?.Uuid)
                   && LogonServiceActive.Instance != null
                   && _deviceManager.ConnectedService != null)
                {
                   // When the existing remote printer info requires connectivity optimization, the
                   // claimed printer list is fetched first. Its result is only logged here.
                   if (CurrentDeviceVm?.RemotePrinter?.Printer_info?.RequireConnectivityOptimizationForPrint == true)
                    {
                        var claimedPrinterList = await _deviceManager.ConnectedService.GetAuthorizedClaimedPrinters(LogonServiceActive.Instance);
                        _logger?.LogInfo(() => "claimedPrinterList : " + claimedPrinterList);
                    }

                    // Reduces the UUID to its bare form. For example, "urn:uuid:ABC-1" becomes
                    // "urn:uuid:abc-1", then "uuid:abc-1", then "abc-1".
                    var Uuid = CurrentDevice.Uuid.ToLower().Replace("urn:", "").Replace("uuid:", "");
                    // The service reports the match through the callback, so both the returned
                    // flag and the captured printer must be set before the printer is used.
                    if (await _deviceManager.ConnectedService.SelectClaimedPrinterByUuid(LogonServiceActive.Instance, Uuid, CurrentDevice.SerialNumber, (p) => printer = p) && printer != null)
                    {
                        RemotePrinter = printer;
                        CurrentDeviceVm.RemotePrinter = RemotePrinter;
                        CurrentDevice.Status.StateReasons = StatusType.RemotePrinterAvailable;
                        success = await UpdateDeviceSettings();
                    }
                }
                _logger?.LogExit(() => $"ret {success}");
                return success;
            }

            return false;
        }

        /// <summary>
        /// Needs RemotePrinter, normally set by UpdateRemotePrinter. Without it or without a logon,
        /// it returns false without calling the service.
        /// </summary>
        public async Task<bool> UpdateDeviceSettings()
        {
            _logger?.LogEnter();
            var success = false;
            // Settings and detailed status are fetched separately. Either one arriving sets
            // success.
            if (RemotePrinter != null && LogonServiceActive.Instance != null)
            {
                await _deviceManager.ConnectedService.UpdateDeviceSettings(LogonServiceActive.Instance, RemotePrinter);

                if (RemotePrinter.claimedPrinterSettings != null)
                {
                    success = true;
                }

                await _deviceManager.ConnectedService.UpdateDeviceDetailedStatus(LogonServiceActive.Instance, RemotePrinter);

                if (RemotePrinter.claimedPrinterDetailedStatus != null)
                {
                    success = true;
                }
            }
            _logger?.LogExit(() => $"ret {success}");
            return success;
        }


        /// <summary>
        /// Uploads a local file for the current remote printer and stores the returned job in
        /// RemoteJob. With no remote printer or logon nothing is uploaded, and the existing
        /// RemoteJob is returned unchanged; that may be null or a job from an earlier upload.
        /// </summary>
        private async Task<IConnectedRemoteJob> UploadToStorage(string localFilePath)
        {
            _logger?.LogEnter(() => localFilePath ?? "");

            if (RemotePrinter != null && LogonServiceActive.Instance != null)
            {
                RemoteJob = await _deviceManager.ConnectedService.UploadToStorage(LogonServiceActive.Instance, RemotePrinter.Printer_info?.Printer_id, localFilePath);
            }

            _logger?.LogExit(() => "ret UploadToStorage: " + RemoteJob?.DownloadLink);
            return RemoteJob;
        }

        /// <summary>
        /// Preview-stage entry point. After uploading, it fills the resource path, printer UUID and
        /// make-and-model from RemotePrinter wherever the service left them empty. When the path is
        /// empty or no printer or logon is available, RemoteJob is returned as it was before.
        /// </summary>
        public async Task<IConnectedRemoteJob> UploadToSierra(string localFilePath, bool bPreview, PrintSettings printSettings = null)
        {
            _logger?.LogEnter(() => localFilePath ?? "");
            _logger.LogInfo(() => $"Remote printer available {RemotePrinter != null}");
            _logger.LogInfo(() => $"LogonServiceActive available {LogonServiceActive.Instance != null}");
            if (!String.IsNullOrEmpty(localFilePath) && RemotePrinter != null && LogonServiceActive.Instance != null)
            {
                RemoteJob = await UploadToStorage(localFilePath);

                if (RemoteJob != null)
                {
                    if (String.IsNullOrEmpty(RemoteJob.RemoteIppResourcePath))
                    {
                        RemoteJob.RemoteIppResourcePath = RemotePrinter.LinkIppEndpoint;
                    }

                    if (String.IsNullOrEmpty(RemoteJob.PrinterUuid))
                    {
                        RemoteJob.PrinterUuid = RemotePrinter.Printer_info?.Printer_uuid;
                    }

                    if (String.IsNullOrEmpty(RemoteJob.PrinterMakeModel))
                    {
                        RemoteJob.PrinterMakeModel = RemotePrinter.Printer_info?.Make_and_model;
                    }
                    var type = RemoteJob.MimeType;
                    // These are substring checks on the MIME type. For example, "image/jpeg" and
                    // "application/pdf" skip rendering, while a word-processor type is rendered
                    // remotely to PDF and downloaded for preview.
                    if (!type.Contains("image") && !type.Contains("pdf"))
                    {
                        RemoteJob = await RenderAndDownloadPdf(RemoteJob, bPreview, printSettings);
                    }
                }
            }

            _logger?.LogExit(() => "ret UploadToSierra:" + RemoteJob?.RenderToPdfLink);
            return RemoteJob;
        }

        /// <summary>
        /// Clears RenderedFileName and RenderedHpFile first, so the check after RenderFile succeeds
        /// only for a file downloaded by this call. On success the PDF is set on the view model's
        /// PdfToPrint on the UI thread and NoPreviewAvailable is cleared. The job is returned
        /// whether or not a file arrived.
        /// </summary>
        async Task<IConnectedRemoteJob> RenderAndDownloadPdf(IConnectedRemoteJob remoteJob, bool bPreview, PrintSettings printSettings)
        {

            if(remoteJob != null)
            {
                RenderedFileName = string.Empty;
                RenderedHpFile = null;
                remoteJob = await RenderFile(remoteJob, printSettings, bPreview,true);
                if (!String.IsNullOrEmpty(RenderedFileName) && (RenderedHpFile != null))
                {
                    _logger?.LogInfo(() => " success RenderedFileName : " + RenderedFileName);
                    await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                    {
                        await _ippVm.PdfToPrint.SetPdfFile(RenderedHpFile);
                        _ippVm.NoPreviewAvailable = false;
                    }
                       );
                }
                else
                {
                    _logger?.LogError(" error getting RenderedFile");
                }
            }
       
            return remoteJob;

        }

    
        /// <summary>
        /// Treats the job as a DesignJet job when a custom roll maximum width greater than zero is
        /// known, or when the device itself is flagged as DesignJet.
        /// </summary>
        bool IsDesignJetSelected()
        {
            if ((_ippVm.CustomRollMaxSize?.Width > 0) || (CurrentDevice.IsDesignJetDevice))
            {
                return true;
            }
            return false;
        }
     
        /// <summary>
        /// Final render before submission. For photo jobs the image is saved again with the last
        /// selected settings and uploaded again, which replaces the job passed in; other job types
        /// are rendered as given. The render runs without preview and without download, so the
        /// caller relies on the job's links and status rather than on a local file. Returns null
        /// when a DesignJet photo could not be converted to PDF.
        /// </summary>
        async Task<IConnectedRemoteJob> FinalRenderToPrint(IConnectedRemoteJob remoteJob, PrintSettings printSettings)
        {
            _logger.LogEnter(nameof(FinalRenderToPrint));
            if (PrintingJobType.Photo == _ippVm.JobType)
            {
                _logger?.LogInfo(() => "Save final rendered image");
                var newfile = await _ippVm.SaveImageWithLastSelectedSettings();
                // Each intermediate file created here is added to the view model's DeleteList.
                _ippVm.DeleteList.Add(newfile);

                // DesignJet photos in landscape are rotated by 90 degrees before the PDF
                // conversion.
                if (IsDesignJetSelected() && (_ippVm.LastSelectedSettings.LastPrintSettings.OrientationId == OrientationSupported.LandScape))
                {
                    newfile = await _ippVm.ItemToPrint.RotateAndSaveImage(newfile, 90);
                    _ippVm.DeleteList.Add(newfile);
                }


                string pdfFile = "";
                if (IsDesignJetSelected())
                {
                    pdfFile = await _ippVm.CreatePdfFromImage(newfile);
                    _logger?.LogInfo(() => "Upload final rendered image ");
                    _ippVm.DeleteList.Add(pdfFile);
                }

                // A DesignJet photo needs the PDF. If the conversion produced no path, the final
                // render is abandoned with null, and SendPrint then returns false.
                if(IsDesignJetSelected() && String.IsNullOrEmpty(pdfFile))
                {
                    return null;
                }
                
                // pdfFile is filled only for DesignJet, so for other devices the image is uploaded
                // even when the media name contains "custom".
                if ((IsDesignJetSelected() || remoteJob.Media.Contains("custom")) && !String.IsNullOrEmpty(pdfFile))
                {
                    _logger?.LogInfo(() => "Upload final rendered pdf ");
                    remoteJob = await UploadToStorage(pdfFile);
                }
                else
                {
                    remoteJob = await UploadToStorage(newfile);
                }
            }
            
            // RenderFile applies the settings to RemoteJob. Here RemoteJob is the same job as
            // remoteJob: after a photo upload both hold the new upload, and otherwise SendPrint
            // assigned it.
            remoteJob = await RenderFile(remoteJob, printSettings,false,false);
            if (!String.IsNullOrEmpty(remoteJob.JobLink))
            {
                _logger?.LogInfo(() => " success JobLink :" + remoteJob.JobLink);
            }
            else
            {
                _logger?.LogError(" error getting JobLink");
            }
            return remoteJob;

        }
        /// <summary>
        /// Builds a capability summary from the claimed printer's supported settings: color modes,
        /// copies, document formats and print qualities. Returns null when the claimed settings or
        /// their supported-settings block are absent.
        /// </summary>
        public PrinterCapabilites UpdateSettingsFromDefaults()
        {
            _logger?.LogEnter();
            PrinterCapabilites printerCapabilites = null;
            if (CurrentDeviceVm.RemotePrinter?.claimedPrinterSettings != null)
            { 
                var printSupportedSettings = CurrentDeviceVm?.RemotePrinter?.claimedPrinterSettings?.print_supported_settings;
                if (printSupportedSettings != null)
                {
                    printerCapabilites = new PrinterCapabilites();

                    printerCapabilites.ColorModesSupported = printSupportedSettings.color_options?.color_supported;
                    printerCapabilites.CopiesSupported = printSupportedSettings.copies_supported;
                    printerCapabilites.DocFormatSupported = printSupportedSettings.document_format_supported?.document_format;

                    printerCapabilites.PrintQualitiesSupported = printSupportedSettings.print_qualities?.print_quality;

                    _logger.LogInfo(() => "{printerCapabilites}");
                }
            }
            _logger?.LogExit("ret UpdateSettingsFromDefaults");
            return printerCapabilites;
        }


        /// <summary>
        /// Applies the settings to RemoteJob, requests a render of the job's uploaded file, then
        /// polls the render status until it is DONE or the loop is left early. Requires a logon and
        /// a non-empty DownloadLink; otherwise the job is returned untouched. Only a DONE job with
        /// download set is saved locally as a PDF.
        /// </summary>
        public async Task<IConnectedRemoteJob> RenderFile(IConnectedRemoteJob remoteJob, PrintSettings settings, bool bPreview,bool download)
        {
            _logger.LogEnter(nameof(RenderFile));
            if (settings != null)
            {
                UpdateSettingsToRemoteJob(settings);
            }
            if ((remoteJob != null) && (LogonServiceActive.Instance != null) && !(String.IsNullOrEmpty(remoteJob.DownloadLink)))
            {
                _logger?.LogInfo(() => $"Going to create render Job");
                
                Uri uploadLink = new Uri(remoteJob?.DownloadLink);
                remoteJob.Status = String.Empty;
                remoteJob = await _deviceManager.ConnectedService.CreateRenderJob(LogonServiceActive.Instance, remoteJob, RemotePrinter, uploadLink,bPreview);
                // The loop also ends when the view model's print token is cancelled, when the
                // status is ABORTED, or when there is no JobLink to poll. Any status other than
                // DONE at exit means nothing is downloaded.
                while ((remoteJob.Status != "DONE"))
                {
                    if ((remoteJob != null) && !(String.IsNullOrEmpty(remoteJob.JobLink)))
                    {
                        if(_ippVm.PrintJobCancelTocken?.IsCancellationRequested == true)
                        {
                            break;
                        }
                        Uri JogLink = new Uri(remoteJob?.JobLink);
                        remoteJob = await _deviceManager.ConnectedService.GetRenderJobStatus(LogonServiceActive.Instance, remoteJob, JogLink);

                        // An aborted render shows a prompt chosen by error code. One code shows
                        // the password-not-supported prompt, two others show the format error, and
                        // any other non-empty code shows the generic job-failed error. With an
                        // empty error code no prompt is shown, but the loop still ends.
                        if (remoteJob.Status == "ABORTED")
                        {
                            await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                            {
                                if (!String.IsNullOrEmpty(remoteJob.ErrorCode))
                                {
                                    _ippVm.ShowPrintingInProgress = false;
                                    _logger?.LogInfo(() => $"RenderJob Errorcode " + remoteJob.ErrorCode);
                                    if (remoteJob.ErrorCode == "SRA022010")
                                    {
                                        _ippVm.PwdNotSupportedTitle = _ippVm.GetString("PwdNotSupportedTitle/Text");
                                        _ippVm.PwdNotSupportedMessage = _ippVm.GetString("PwdNotSupportedMessage/Text");
                                        _ippVm.ShowPasswordNotSupportedPrompt = true;
                                    }
                                    else if ((remoteJob.ErrorCode == "SRA022030") || (remoteJob.ErrorCode == "SRA022020"))
                                    {
                                        _ippVm.FormatErrorString = _ippVm.GetString("IppPrint_FormatErrContent");
                                        _ippVm.ShowErrorPrompt = true;
                                        _ippVm.StatusMessage = _ippVm.GetString("IppPrint_FormatErrContent");
                                    }
                                    else
                                    {
                                        _ippVm.FormatErrorStringTitle = _ippVm.GetString("IppStatus_PrintJobFailed");
                                        _ippVm.FormatErrorString = _ippVm.GetString("IppPrint_ErrorTitle");
                                        _ippVm.ShowErrorPrompt = true;
                                        _ippVm.StatusMessage = _ippVm.GetString("IppStatus_PrintJobFailed");
                                    }
                                }
                            }
                             );
                            break;
                        }
                        // DONE without a retrieval link does not count as finished. The status is
                        // changed to SUBMITTED so the loop keeps polling until the link appears.
                        if (remoteJob.Status == "DONE" && String.IsNullOrEmpty(remoteJob.JobRetrievalLink))
                        {
                            remoteJob.Status = "SUBMITTED";
                        }
                    }
                    else
                    {
                        // With no JobLink to poll, the generic job-failed error is shown and the
                        // loop ends with whatever status the job has.
                        _ippVm.ShowPrintingInProgress = false;
                        _ippVm.FormatErrorStringTitle = _ippVm.GetString("IppStatus_PrintJobFailed");
                        _ippVm.FormatErrorString = _ippVm.GetString("IppPrint_ErrorTitle");
                        _ippVm.ShowErrorPrompt = true;
                        _ippVm.StatusMessage = _ippVm.GetString("IppStatus_PrintJobFailed");
                        _logger?.LogInfo(() => $"remoteJob.JobLink is null");
                        break;
                    }
                }

                _logger?.LogInfo(() => $"RemoteJob.Status :" + remoteJob.Status);
                if (remoteJob.Status == "DONE")
                {
                    _logger?.LogInfo(() => $"RemoteJob Done");
                    if (download)
                    {
                        _logger?.LogInfo(() => $"Going to download");
                        // Names the download after the uploaded file with a "Rendered_" prefix and
                        // a .pdf extension: "report.docx" becomes "Rendered_report.pdf". The file
                        // goes in a RenderedFiles folder under local storage, and an existing file
                        // of that name is replaced.
                        string fileName = "Rendered_" + Path.GetFileName(remoteJob.LocalFilePath);
                        fileName = Path.ChangeExtension(fileName, ".pdf");
                        var localFolder = await _fileSystem.GetLocalStorageFolderAsync();
                        var folder = await localFolder.CreateFolderAsync("RenderedFiles", JStorageCreationCollisionOption.OpenIfExists);
                        var downloadedFile = await folder.CreateFileAsync(fileName, JStorageCreationCollisionOption.ReplaceExisting);
                        remoteJob = await _deviceManager.ConnectedService.DownloadRenderedJob(remoteJob, downloadedFile);
                        RenderedHpFile = downloadedFile;
                        RenderedFileName = downloadedFile?.Path;
                        // The downloaded file's path is added to the view model's DeleteList.
                        _ippVm.DeleteList.Add(RenderedFileName);
                        _logger?.LogInfo(() => $"RenderedFileName :" + RenderedFileName);
                    }
                }
            }
            else
            {
                _logger?.LogError(() => $"remote job not found or string.IsNullOrEmpty(remoteJob.StorageLink)");
            }
            _logger.LogExit(nameof(RenderFile));
            return remoteJob;
        }


        /// <summary>
        /// Submits RemoteJob for rendering again with the given settings. The source is the
        /// download link captured before the settings are applied. Expects RemoteJob to have been
        /// set by an earlier upload, and returns it unchanged when there is no remote printer or
        /// logon.
        /// </summary>
        public async Task<IConnectedRemoteJob> CreateJob(PrintSettings settings)
        {
            _logger?.LogEnter();
            if (RemotePrinter != null && LogonServiceActive.Instance != null)
            {
                var oriDocLink = RemoteJob.DownloadLink;
                UpdateSettingsToRemoteJob(settings);
                RemoteJob = await _deviceManager.ConnectedService.CreateRenderJob(LogonServiceActive.Instance, RemoteJob, RemotePrinter, new Uri(oriDocLink), false);
                if (RemoteJob.Status == "SUBMITTED")
                {
                    _logger?.LogInfo(() => "RemoteJob.Status " + RemoteJob?.Status);
                }
                else
                {
                    _logger?.LogInfo(() => "RemoteJob.Status " + RemoteJob?.Status);
                }
            }

            return RemoteJob;
        }



        /// <summary>
        /// Copies the chosen print settings onto the RemoteJob property, not onto a job the caller
        /// passes in, so it has effect only once RemoteJob is set. AutoMediaSize is reset to empty
        /// on every call and is filled again only for automatic media on a roll in document jobs.
        /// </summary>
        private void UpdateSettingsToRemoteJob(PrintSettings settings)
        {
            _logger?.LogEnter(nameof(UpdateSettingsToRemoteJob));
            if (settings != null && RemoteJob != null)
            {
                RemoteJob.Media = settings.MediaSizeId;
                RemoteJob.MediaSource = settings.MediaSourceId;
                RemoteJob.MediaType = settings.MediaTypeId;
                RemoteJob.PrintColorMode = settings.ColorModeId;
                RemoteJob.Copies = (int)settings.Copies;

                RemoteJob.OrientationRequested = (int)settings.OrientationId;
                RemoteJob.PrintQuality = (uint)settings.PrintQualityId;
                RemoteJob.Sides = settings.DuplexPrinting;
                RemoteJob.IsBorderless = settings.BorderLessEnabled;
                RemoteJob.PageRange = settings.PageRange;
                RemoteJob.AutoMediaSize = "";
                RemoteJob.IsDesignJet = CurrentDevice.IsDesignJetDevice;
                RemoteJob.JobImpressions = _ippVm?.JobImpressions ?? 1;
                RemoteJob.DocumentName = _ippVm?.CurrentFileName;
                // With automatic media size, the orientation is always set to Auto. For a roll
                // source, the roll width comes from the view model's dictionary, whose indexer
                // throws if the source key is missing. Document jobs then get a custom media name
                // with zero height: a stored value of 2540 gives 2540 / 2.54 / 100 = 10, so
                // "oe_custom_10x0in". Invariant formatting keeps a period as the decimal separator
                // in every culture.
                if (settings.MediaSizeId.Contains("auto"))
                {
                    if (settings.MediaSourceId.Contains("roll"))
                    {
                        var rollWidthinCm = _ippVm.RollWidthDictionary[settings.MediaSourceId];
                        RemoteJob.RollWidthInCm = rollWidthinCm / 100;

                        if (_ippVm.JobType == PrintingJobType.Document)
                        {
                            var rollWidthInInch = (rollWidthinCm / 2.54) / 100;
                            float rollHeightInInch = 0;
                            RemoteJob.AutoMediaSize = Invariant($"oe_custom_{rollWidthInInch}x{rollHeightInInch}in");
                            RemoteJob.Media = Invariant($"oe_custom_{rollWidthInInch}x{rollHeightInInch}in");
                        } 
                    }
                    RemoteJob.OrientationRequested = (int)OrientationSupported.Auto;
                }
            }
            _logger.LogExit(nameof(UpdateSettingsToRemoteJob));
        }

        public string LocalFilePath { get; internal set; }

        /// <summary>
        /// Final submission. It renders the job with the last selected settings, then fills jobInfo
        /// with the render's retrieval link, format and media options. Next it runs the device
        /// operation steps in order (IPP status, validate, create, send, close), checking
        /// cancelTocken between them, and saves a job record to local storage after a successful
        /// send. Returns true only when close succeeds.
        /// </summary>
        public async Task<bool> SendPrint(IConnectedRemoteJob  remoteJob, IIppJobInfo jobInfo,CancellationToken cancelTocken)
        {
            _logger?.LogEnter($"Send Print");
            RemoteJob = remoteJob;
            bool success = false;

            IConnectedRemoteJob DoneJob = null;
            if ((RemoteJob != null) && (jobInfo != null))
            {
                // DocFormat is cleared here and set further down from the rendered job's MIME
                // type.
                jobInfo.DocFormat = "";
                DoneJob = await FinalRenderToPrint(RemoteJob,_ippVm.LastSelectedSettings.LastPrintSettings);

                if (DoneJob != null)
                {
                    _logger?.LogInfo(() => "RemoteJob Success");
                    if (!String.IsNullOrEmpty(DoneJob.JobRetrievalLink))
                    {
                        jobInfo.DocumentUri = DoneJob.JobRetrievalLink;
                    }
                    if (DoneJob.Status != "DONE")
                    {
                        return false;
                    }
                }
                if(cancelTocken.IsCancellationRequested)
                {
                    return false;
                }
            }

            // Reaching this block requires a rendered job with a retrieval link. A null render
            // result or a missing link takes the else branch and returns false.
            if ((RemoteJob != null) && (_deviceManager != null) && (jobInfo != null) && DoneJob != null && (!String.IsNullOrEmpty(DoneJob.JobRetrievalLink)))
            {
                _logger?.LogInfo(() => $"Update job info from remote job");
                jobInfo = _deviceManager.ConnectedService.UpdateJobInfoFromRemoteJob(remoteJob, jobInfo);
                if (!String.IsNullOrEmpty(DoneJob?.JobRetrievalLink))
                {
                    jobInfo.DocumentUri = DoneJob?.JobRetrievalLink;
                    jobInfo.DocFormat = DoneJob.MimeType;
                }
                _logger?.LogInfo(() => "MimeType From FinalRenderToPrint is:" + DoneJob?.MimeType);
                _logger?.LogInfo(() => "Docformat sent to SendPrint is:" + jobInfo?.DocFormat);
                jobInfo.PrintJobRetrieval = DoneJob?.JobLink;
                // A jobID of -1 marks that no job exists yet. CreateJob must replace it, or the
                // submission stops below.
                jobInfo.jobID = -1;
                jobInfo.cts = _ippVm.PrintJobCancelTocken;
                jobInfo.jobImpressions = _ippVm.JobImpressions;
                jobInfo.releaseIntent = GetReleaseIntent();
                jobInfo.PrintScalling = "auto";
                // Copies is fixed at 1 for the IPP job. The requested copy count was set on the
                // remote job by UpdateSettingsToRemoteJob.
                jobInfo.Copies = 1;
                var currentMediCol = GetCurrentMediaCol();
                // Borderless mode forces fill scaling and zero margins. Otherwise the margins come
                // from GetCurrentMediaCol, and they are left as they are when that returns null.
                if (_ippVm.BorderLessMode?.IppIdentifier == true)
                {
                    jobInfo.PrintScalling = "fill";
                    jobInfo.Mediacollection.MediaTopMargin = 0;
                    jobInfo.Mediacollection.MediaBottomMargin = 0;
                    jobInfo.Mediacollection.MediaLeftMargin = 0;
                    jobInfo.Mediacollection.MediaRightMargin = 0;
                }
                else if (currentMediCol != null)
                {
                    jobInfo.Mediacollection.MediaTopMargin = currentMediCol.MediaTopMargin;
                    jobInfo.Mediacollection.MediaBottomMargin = currentMediCol.MediaBottomMargin;
                    jobInfo.Mediacollection.MediaLeftMargin = currentMediCol.MediaLeftMargin;
                    jobInfo.Mediacollection.MediaRightMargin = currentMediCol.MediaRightMargin;
                }

                if (String.IsNullOrEmpty(jobInfo.DocumentUri))
                {
                    _logger?.LogError(() => "jobInfo.DocumentUri : " + jobInfo.DocumentUri);
                    success = false;
                    _logger?.LogExit(() => $"success:{success}");
                    return success;
                }

                if (cancelTocken.IsCancellationRequested)
                {
                    return false;
                }
                // GetIppStatus must succeed before validation. If it fails, success stays false
                // and the method returns false.
                success = await _deviceManager.DeviceOperationService.GetIppStatus(CurrentDevice, true);

                if (success)
                {
                    _logger?.LogInfo(() => "Got Ipp Status");

                    success = false;
                    if (cancelTocken.IsCancellationRequested)
                    {
                        return false;
                    }
                    // The validation result is only logged; a false result does not stop job
                    // creation.
                    bool ok = await _deviceManager.DeviceOperationService.ValidateJob(CurrentDevice, jobInfo, true);
                    _logger?.LogInfo(() => $"Job validated ret:{ok}");


                    if (cancelTocken.IsCancellationRequested)
                    {
                        return false;
                    }

                    jobInfo = await _deviceManager.DeviceOperationService.CreateJob(CurrentDevice, jobInfo, true);

                    if (jobInfo.jobID != -1)
                    {
                        _logger?.LogInfo(() => "Got job info");

                        remoteJob.JobID = jobInfo.jobID;
                        remoteJob.JobName = "HpSmart-" + jobInfo.DocumentName;

                        remoteJob.JobUriLink = jobInfo.jobUri;
                        remoteJob.JobLink = jobInfo.PrintJobRetrieval;
                        remoteJob.DownloadLink = jobInfo.DocumentUri;


                        remoteJob.DocumentName = jobInfo.DocumentName;

                        ok = await _deviceManager.DeviceOperationService.SendJob(CurrentDevice, jobInfo, true);
                        if (ok)
                        {
                            _logger?.LogInfo(() => "Send job Done");
                            // The job record is added and saved only if the existing record file
                            // loads. A failed load skips saving without affecting the return
                            // value.
                            ConnectedRemoteJobStorage jobStatus = new ConnectedRemoteJobStorage();

                            if (jobStatus != null)
                            {
                                _logger?.LogInfo(() => "Going to load current job info from file");
                                if (await jobStatus.Load(_fileSystem, false))
                                {
                                    _logger?.LogInfo(() => "Going to save Job info to file");
                                    remoteJob.StatusID = (uint)HpConnectedJobState.Submitted;
                                    // The stored name prefers the view model's current file name
                                    // and falls back to the name in the job info.
                                    remoteJob.DocumentName = (string.IsNullOrEmpty(_ippVm.CurrentFileName)) ? jobInfo.DocumentName : _ippVm.CurrentFileName;
                                    jobStatus.AddEntry(remoteJob);
                                    await jobStatus.Save(_fileSystem);
                                    _logger?.LogInfo(() => "Saved Job info to file");
                                }
                            }
                            // Close runs only after a successful send, and its result decides the
                            // return value.
                            ok = await _deviceManager.DeviceOperationService.CloseJob(CurrentDevice, jobInfo, true);
                            if (ok)
                            {
                                success = true;
                                _logger?.LogInfo(() => "Sent job sucess");
                             }
                            else
                            {
                                success = false;
                                _logger?.LogError("didnt close job");
                            }
                        }
                        else
                        {
                            success = false;
                            _logger?.LogError("send print job failed");
                        }
                    }
                    else
                    {
                        success = false;
                        _logger?.LogError("no job id from create job");
                    }
                }
            }
            else
            {
                success = false;
                _logger?.LogError("ipp job is null");
            }
           
            _logger?.LogExit(() => $"success:{success}");
            return success;
        }

        /// <summary>
        /// Picks the ready media whose source matches the selected media source. If none matches,
        /// it takes the first ready media with any margin above zero. Returns null when the ready
        /// list is null or nothing qualifies.
        /// </summary>
        private IMediaCollection GetCurrentMediaCol()
        {
            var currentMedia = _ippVm.MediaColReady?.Find(item => item.MediaSource == _ippVm.MediaSource.IppIdentifier);
            if ((currentMedia == null) && (_ippVm.MediaColReady != null))
            {
                currentMedia = _ippVm.MediaColReady.Find(item => (item.MediaBottomMargin > 0 || item.MediaTopMargin > 0 || item.MediaLeftMargin > 0 || item.MediaRightMargin > 0));
            }
            return currentMedia;
        }

        /// <summary>
        /// Maps the private pickup option to a release intent. Release-from-storage and release-now
        /// give "hold", save-print gives "auto", and any other or missing option gives an empty
        /// string.
        /// </summary>
        private string GetReleaseIntent()
        {
            if ((PrivatePickupMode.ReleaseFromStorage == _ippVm.PrivatePickupOption?.IppIdentifier) ||
                (PrivatePickupMode.ReleaseNow == _ippVm.PrivatePickupOption?.IppIdentifier))
            {
                return "hold";
            }
            else if (PrivatePickupMode.SavePrint == _ippVm.PrivatePickupOption?.IppIdentifier)
            {
                return "auto";
            }
            return "";
        }

        /// <summary>
        /// This and the following calls forward to the device operation service for CurrentDevice,
        /// passing the result of ShouldPrintRemotely as the remote flag.
        /// </summary>
        public async Task<bool> GetPrinterCapabilities(Action<PrinterCapabilites> setCapabilities)
        {
            var result = await _deviceManager.DeviceOperationService.GetPrinterCapabilities(CurrentDevice, setCapabilities, ShouldPrintRemotely());
            return result;
        }

        public async Task<bool> GetPrinterReadyCapabilities(Action<List<IMediaCollection>> setMediaColReadyAttributes)
        {
            var result = await _deviceManager.DeviceOperationService.GetPrinterReadyCapabilities(CurrentDevice, setMediaColReadyAttributes, ShouldPrintRemotely());
            return result;
        }
        public async Task<bool> IsPrinterAcceptingJobs()
        {
            var result = await _deviceManager.DeviceOperationService.IsPrinterAcceptingJobs(CurrentDevice, ShouldPrintRemotely());
            return result;
        }

        public Task<IIppJobInfo> CreateJobInfo()
        {
            return _deviceManager.DeviceOperationService.CreateJobInfo(CurrentDevice, ShouldPrintRemotely());
        }

        public async Task<bool> CancelPrintJob(IIppJobInfo job)
        {
            var result = await _deviceManager.DeviceOperationService.CancelPrintJob(CurrentDevice, job, ShouldPrintRemotely());
            return result;
        }
    }
}
