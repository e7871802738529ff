/*
 * Declares a print service that submits a job from either a file path or an IHPFile. It reports
 * progress through a status callback, honours a cancellation token, and queries which media the
 * printer reports as ready. JobStatus lists the possible outcomes of a job.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;

using IXVEVO.Jarvis.Logger;

using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.PrintOnTheGo
{
	public interface IPrintOnTheGo
	{
        /// <summary>
        /// Submit a job by path.
        /// </summary>
        Task<bool> SubmitJob(
			DeviceDataContract ddc,
			String filePath,
			PrintSettings settings,
			Action<PrintJobStatus> statusCallback, CancellationToken token);

        /// <summary>
        /// Submit a job directly from an HPFile.
        /// </summary>
        Task<bool> SubmitJob(
            DeviceDataContract ddc,
            IHPFile file,
            PrintSettings settings,
            Action<PrintJobStatus> statusCallback, CancellationToken token);

        /// <summary>
        /// The media list comes back through the callback; the return value is only a bool.
        /// </summary>
        Task<bool> GetPrinterReadyCapabilities(
			DeviceDataContract ddc,
			Action<List<IMediaCollection>> setMediaColReadyAttributes);
	}

	/// <summary>
	/// Unknown is -1 and Success is 0, so default(JobStatus) is Success. The remaining members
	/// count up from Cancelled 1 to SendPrintFailed 9.
	/// </summary>
	public enum JobStatus
	{
		Unknown = -1,
		Success = 0,
		Cancelled,
		InvalidArgument,
		InvalidDevice,
		InvalidUser,
		InvalidSettings,
		InvalidMediaReady,
		UploadFailed,
		JobCreationFailed,
		SendPrintFailed
	}
}
