/*
 * Sends a file to a remote printer as an IPP job and reports the outcome through a status
 * callback. SubmitJob drives the sequence: validate the inputs, refresh the printer's remote data,
 * upload the file, then create and fill an IIppJobInfo. SendPrint then runs the IPP status,
 * validate, create, send and close steps. The remote printer and the uploaded job are kept in
 * instance fields, so each step reads what an earlier one stored. Each failing step reports its
 * own JobStatus through the callback and makes SubmitJob return false.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Threading;

using IXVEVO.Jarvis.Storage;

using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Auth;
using System.Net.Http.Headers;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;

namespace IXVEVO.PrintOnTheGo
{
	/// <summary>
	/// Starts as Unknown with an empty message and JobID -1. Only the success report in SubmitJob
	/// replaces JobID, with the remote job's ID.
	/// </summary>
	public class PrintJobStatus
	{
		public JobStatus Status;
		public string Message;
		public int JobID;

		public PrintJobStatus ()
		{
			Status = JobStatus.Unknown;
			Message = "";
			JobID = -1;
		}
	}

	/// <summary>
	/// SubmitJob copies Media, MediaSource, MediaType, PrintQuality, OrientationRequested,
	/// PrintColorMode, Sides, Copies and PageRange onto the uploaded remote job.
	/// </summary>
	public class PrintSettings
	{
		public String Media { get; set; }
		public String MediaType { get; set; }
		public String MediaSource { get; set; }
		public String Sides { get; set; }
		public int OrientationRequested { get; set; }
		public uint PrintQuality { get; set; }
		public String PrintColorMode { get; set; }
		public int Copies { get; set; }
		public String PageRange { get; set; }
		public String ModelName { get; set; }
		public int JobImpressions { get; set; }
	}

    public class PrintOnTheGo : IPrintOnTheGo
    {
        private ILogHelper _logger;

        private IDeviceManager _deviceManager;
        private IHPFileSystem _fileSystem;
        /// <summary>
        /// Set through the UpdateIsRemotePrinter callback in SubmitJob; UploadToStorage later reads
        /// it to fill gaps in the uploaded job.
        /// </summary>
        private ConnectedRemotePrinter RemotePrinter;
        private IConnectedRemoteJob RemoteJob;

		private string CurrentFileName;

		public PrintOnTheGo (IDeviceManager deviceManager,IHPFileSystem filesystem, ILogHelper logger )
		{
			_logger = logger;
			_deviceManager = deviceManager;
            _fileSystem = filesystem;
		}

        public async Task<bool> GetPrinterReadyCapabilities(DeviceDataContract ddc, Action<List<IMediaCollection>> setMediaColReadyAttributes)
        {
            return await _deviceManager.DeviceOperationService.GetPrinterReadyCapabilities(ddc, setMediaColReadyAttributes, ddc.IsRemotePrinter);
        }

        /// <summary>
        /// Copies the file to local storage first because the path overload checks File.Exists on a
        /// real path. If the folder cannot be made, the empty path fails that check with
        /// InvalidArgument.
        /// </summary>
        public async Task<bool> SubmitJob(DeviceDataContract ddc,IHPFile file, PrintSettings settings,
            Action<PrintJobStatus> statusCallback, CancellationToken token)
        {
            var filePath=await CopyFileToLocalState(file);
            return await SubmitJob(ddc, filePath, settings, statusCallback, token);
        }

        /// <summary>
        /// Writes into a "PrintDump" subfolder, reusing the folder and replacing any existing file,
        /// so two files with the same name overwrite each other. Returns the copy's full path, or
        /// "" when the folder came back null.
        /// </summary>
        async Task<string> CopyFileToLocalState(IHPFile file)
        {
            var filename = file.Name;
            IXVEVO.Jarvis.Storage.IHPFile localStatefile = null;
            IXVEVO.Jarvis.Storage.IHPFolder localFolder = await _fileSystem.GetLocalStorageFolderAsync();
            IXVEVO.Jarvis.Storage.IHPFolder printDumpFolder = await localFolder.CreateFolderAsync("PrintDump", JStorageCreationCollisionOption.OpenIfExists);
            if (printDumpFolder != null)
            {
                localStatefile = await printDumpFolder.CreateFileAsync(filename, JStorageCreationCollisionOption.ReplaceExisting);
                await file.CopyAsync(localStatefile);
                return localStatefile.FullPath;
            }
            return "";
        }


        public async Task<bool> SubmitJob(DeviceDataContract ddc, string filePath, PrintSettings settings, 
            Action<PrintJobStatus> statusCallback, CancellationToken token)
		{
            bool isSuccess = false;

			// ValidateArguments has already invoked the callback on failure, so nothing more is
			// reported here.
			if (!await ValidateArguments (ddc, filePath, settings, statusCallback)) {
				return false;
			}

            settings = ConvertSettingsToSierraSettings(settings);

			CurrentFileName = Path.GetFileName (filePath);

            // The printer arrives through the callback, not the return value; a true result with
            // no value delivered still fails the check below.
            isSuccess = await _deviceManager.UpdateIsRemotePrinter(ddc, (value) =>
            {
                RemotePrinter = value;
            });

			if (isSuccess == false || RemotePrinter == null) {		
				statusCallback?.Invoke (new PrintJobStatus () {
					Status = JobStatus.InvalidDevice,
                    Message = "unable to update remote status"
				});
				return false;
			}

            _deviceManager.UpdateDdcFromRemotePrinter (ddc, RemotePrinter);

            RemoteJob = await UploadToStorage (filePath);

            if (RemoteJob == null) {
				statusCallback?.Invoke (new PrintJobStatus () {
					Status = JobStatus.UploadFailed,
					Message = "unable to upload file"  
				});
				return false;
			}

			// Create job
			var jobInfo = await CreateJobInfo (ddc);

			if (jobInfo == null) {
				statusCallback?.Invoke (new PrintJobStatus () {
					Status = JobStatus.JobCreationFailed,
					Message = "unable to upload file"  
				});
				return false;
			}

			// Settings must go onto RemoteJob before UpdateJobInfo, which passes RemoteJob to
			// UpdateJobInfoFromRemoteJob.
			UpdateCurrentSettingsRemoteJob (RemoteJob, settings);

			jobInfo = await UpdateJobInfo (jobInfo, RemoteJob);

            isSuccess = await SendPrint (ddc, jobInfo, RemoteJob);
            if (isSuccess==false) {
				statusCallback?.Invoke (new PrintJobStatus () {
					Status = JobStatus.SendPrintFailed,
					Message = "unable to send file for print"  
				});
				return false;
			}

			// isSuccess is always true at this point, so JobID is the ID that SendPrint wrote onto
			// RemoteJob.
			statusCallback?.Invoke (new PrintJobStatus () {
				Status = JobStatus.Success,
				Message = "send file for print", JobID = isSuccess==true?RemoteJob.JobID:-1
			});

			return true;
		}

        private PrintSettings ConvertSettingsToSierraSettings (PrintSettings settings)
		{
			return settings;
		}

		/// <summary>
		/// Checks, stopping at the first failure: the file path, then null ddc or settings, then
		/// the remote flag, then login. A missing file is reported even when ddc is null. Login
		/// counts only when LogonServiceActive.Instance exists and its AccessCode is non-null.
		/// </summary>
		private async Task<bool> ValidateArguments(DeviceDataContract ddc, string localFilePath, PrintSettings settings,
			Action<PrintJobStatus> statusCallback){
			
			if (String.IsNullOrEmpty (localFilePath) || !File.Exists (localFilePath)) {
				statusCallback?.Invoke (new PrintJobStatus () {
					Status = JobStatus.InvalidArgument,
					Message = "filepath missing " + localFilePath
				});
				return false;
			}

			if (ddc == null || settings == null) {
				statusCallback?.Invoke (new PrintJobStatus () {
					Status = JobStatus.InvalidArgument,
					Message = "device or settings is null"
				});
				return false;
			}

			if (ddc.IsRemotePrinter == false) {
				statusCallback?.Invoke (new PrintJobStatus () {
					Status = JobStatus.InvalidDevice,
					Message = ddc.DisplayName + " is not a remote printer"
				});
				return false;
			}

			bool loggedIn = false;
			if (LogonServiceActive.Instance != null) {
				loggedIn = LogonServiceActive.Instance.AccessCode != null;  
			}
			if (loggedIn==false) {
				statusCallback?.Invoke (new PrintJobStatus () {
					Status = JobStatus.InvalidUser,
					Message = "User not logged in"  
				});
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns null without calling the service when there is no remote printer or no active
		/// logon. Otherwise RemotePrinter fills the IPP resource path, UUID and make-and-model only
		/// where the service left them null or empty, so values the service returned take
		/// precedence.
		/// </summary>
		async Task<IConnectedRemoteJob> UploadToStorage(string localFilePath){

		    _logger?.LogEnter(() => localFilePath ?? "");

	        IConnectedRemoteJob remoteJob = null;
			if (RemotePrinter != null && LogonServiceActive.Instance != null) {
                remoteJob = await _deviceManager.ConnectedService.UploadToStorage(LogonServiceActive.Instance, RemotePrinter.Printer_info?.Printer_id, localFilePath);

            }

			_logger?.LogExit(() => "ret UploadToStorage: " + remoteJob?.DownloadLink);

		    if (remoteJob != null)
		    {
                if (String.IsNullOrEmpty(remoteJob.RemoteIppResourcePath))
                {
                    remoteJob.RemoteIppResourcePath = RemotePrinter.LinkIppEndpoint;
                }
                if (String.IsNullOrEmpty(remoteJob.PrinterUuid))
                {
                    remoteJob.PrinterUuid = RemotePrinter.Printer_info?.Printer_uuid;
                }
                if (String.IsNullOrEmpty(remoteJob.PrinterMakeModel))
                {
                    remoteJob.PrinterMakeModel = RemotePrinter.Printer_info?.Make_and_model;
                }
            }

		    return remoteJob;
		}



		void UpdateCurrentSettingsRemoteJob(IConnectedRemoteJob remoteJob, PrintSettings settings){

			if (remoteJob != null) {
				remoteJob.Media = settings?.Media;
				remoteJob.MediaSource = settings?.MediaSource;
				remoteJob.MediaType = settings?.MediaType;
				// With null settings, numeric fields fall back to 1 and string fields become null.
				// With settings present, their values are copied as they are, including a Copies
				// of zero.
				remoteJob.PrintQuality = settings?.PrintQuality ?? 1;
				remoteJob.OrientationRequested = settings?.OrientationRequested ?? 1;
				remoteJob.PrintColorMode = settings?.PrintColorMode;
				remoteJob.Sides = settings?.Sides;
				remoteJob.Copies = settings?.Copies ?? 1;
				remoteJob.PageRange = settings?.PageRange;

			}
		}

        /// <summary>
        /// Passes ddc.IsRemotePrinter, which ValidateArguments has required to be true on the
        /// SubmitJob path.
        /// </summary>
        public Task<IIppJobInfo> CreateJobInfo(DeviceDataContract ddc)
        {
            return _deviceManager.DeviceOperationService.CreateJobInfo(ddc, ddc.IsRemotePrinter);
        }

        /// <summary>
        /// DocumentUri is set from the retrieval link both before and after
        /// UpdateJobInfoFromRemoteJob, so the link wins over whatever that call writes. The format
        /// is then forced to PCL, PrintJobRetrieval is pointed at JobLink, and jobID is reset to -1
        /// so SendPrint can tell whether CreateJob assigned one.
        /// </summary>
        private async Task<IIppJobInfo> UpdateJobInfo(IIppJobInfo jobInfo, IConnectedRemoteJob remoteJob){
			if (remoteJob != null) {
				// The uploaded file's remote job carries the link the printer uses to reach the file.
				_logger?.LogInfo(LogLevel.Info, "RemoteJob Success");
				if (!String.IsNullOrEmpty (remoteJob.JobRetrievalLink)) {
					jobInfo.DocumentUri = remoteJob.JobRetrievalLink;
				}
				
			}

			_logger?.LogInfo(LogLevel.Info, "Update job info from remote job");
			jobInfo = _deviceManager.ConnectedService.UpdateJobInfoFromRemoteJob (remoteJob, jobInfo);
			
	        if (!String.IsNullOrEmpty(remoteJob?.JobRetrievalLink))
	        {
		        jobInfo.DocumentUri = remoteJob?.JobRetrievalLink;
	        }
            jobInfo.DocFormat = "application/vnd.hp-PCL";
	        jobInfo.PrintJobRetrieval = remoteJob?.JobLink;
			jobInfo.jobID = -1;

			return jobInfo;
		}

        /// <summary>
        /// Each IPP step runs only if the previous one succeeded. True is returned only when
        /// CloseJob also succeeds; every earlier failure leaves the result false and logs which
        /// step stopped.
        /// </summary>
        public async Task<bool> SendPrint (DeviceDataContract ddc, IIppJobInfo jobInfo, IConnectedRemoteJob remoteJob){
            bool result = false;
            bool ippResult = await _deviceManager.DeviceOperationService.GetIppStatus(ddc, true);
            if (ippResult)
            {
                _logger?.LogInfo(LogLevel.Info, "Got Ipp Status");
                result = false;

                bool jobValidationResult = await _deviceManager.DeviceOperationService.ValidateJob(ddc, jobInfo, true);

                if (jobValidationResult)
                {
                    _logger?.LogInfo(LogLevel.Info, "Job validated.");
                    jobInfo = await _deviceManager.DeviceOperationService.CreateJob(ddc, jobInfo, true);

                    // -1 is the value UpdateJobInfo reset, so it means CreateJob assigned no ID.
                    if (jobInfo.jobID != -1)
                    {
                        _logger?.LogInfo(LogLevel.Info, "Got job info");

                        // update the jobInfo values to the remote after successfully created job.
                        remoteJob.JobID = jobInfo.jobID;
                        //use HpSmart prefix on the print job name to have OWS know that the job is coming from HPM mobile client and not HPX client (if HPX client code is re used for background printing)
                        remoteJob.JobName = "HpSmart-" + jobInfo.DocumentName;
                        // The remote job takes the created job's values before SendJob, so it
                        // holds them even if sending or closing later fails.
                        remoteJob.JobUriLink = jobInfo.jobUri;
                        remoteJob.JobLink = jobInfo.PrintJobRetrieval;
                        remoteJob.DownloadLink = jobInfo.DocumentUri;
                        remoteJob.DocumentName = jobInfo.DocumentName;

                        bool sendJobResult = await _deviceManager.DeviceOperationService.SendJob(ddc, jobInfo, true);

                        if (sendJobResult)
                        {
                            _logger?.LogInfo(LogLevel.Info, "Send job Done");
                            // IF YOU ARE HERE, THEN ITS A SUCCESS! 
                            // Close job is for tear-down.
                            bool closeJobResult = await _deviceManager.DeviceOperationService.CloseJob(ddc, jobInfo, true);
                            // A job that was sent but not closed still returns false, which
                            // SubmitJob reports as SendPrintFailed.
                            if (closeJobResult)
                            {
                                result = true;
                                _logger?.LogInfo(LogLevel.Info, "Sent job sucess");
                            }
                            else
                            {
                                result = false;
                                _logger?.LogError("didnt close job");
                            }
                        }
                        else
                        {
                            result = false;
                            _logger?.LogError("send print job failed");
                        }

                    }
                    else
                    {
                        result = false;
                        _logger?.LogError("no job id from create job");

                    }
                }
                else
                {
                    result = false;
                    _logger?.LogError("validate job failed");
                }
            }
            return result;

        }

    }
}
