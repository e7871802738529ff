/*
 * Handles print and job work for a device: it reads the CDM report list and starts report prints,
 * reads and cancels LEDM print jobs, cancels and polls IPP jobs, checks whether a job category is
 * idle, and reads IPP printer attributes into a capabilities object. Each method passes its data
 * out through optional callbacks, and its Task result says whether the request and parsing
 * succeeded. The job path that InitiateInternalPrintJob hands out is the kind of jobUri that
 * GetJobState and CancelPrintJob(string) accept. LEDM job state strings go through ToJobState,
 * which both GetJobState and AreAllJobsInJobCategoryIdle use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.CdmBaseTypes;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.Ipp;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Jarvis.DeviceSvcs
{
    public partial class DeviceOperation
    {
        /// <summary>
        /// These are the states that count as busy in AreAllJobsInJobCategoryIdle. A job in any
        /// other state, including Complete or Unknown, counts as idle.
        /// </summary>
        private static readonly FWJobState[] _activeJobStates = { FWJobState.Processing, FWJobState.Paused, FWJobState.ServiceRequested };

        #region Internal print and jobs

        public async Task<bool> GetSupportedReports(DeviceDataContract device, Action<JsonResponseResult> setJson, Action<List<ReportsInfo>> setReports,
            DeviceOperationOptions options = null, bool throwIfTimeout = false)
        {
            var result = await _services.Cdm.Get(device, DeviceResourcePaths.CdmReports, options).ConfigureAwait(false);
            // setJson runs before any check, so the caller sees the raw response even when the
            // request failed or was canceled.
            setJson?.Invoke(result);
            // A cancellation is rethrown only when throwIfTimeout is set. Otherwise it falls
            // through to the JSON check and the method returns false.
            if (throwIfTimeout && result.LastError is OperationCanceledException canceled)
            {
                throw canceled;
            }
            // When there is no JSON or "reports" is not an array, the method returns false and
            // setReports is never called.
            if (!(result.Json?["reports"] is JArray reports))
            {
                return false;
            }
            // Entries with a missing or empty reportId are dropped. An id that does not parse to
            // an InternalPrintPageType stays in the list, but with Unknown as its type.
            setReports?.Invoke(reports.Select(r => (string)r["reportId"]).Where(id => !string.IsNullOrEmpty(id))
                .Select(id => new ReportsInfo { Id = id, InternalPrintPage = HPLedmHandler.ParseEnum(id, InternalPrintPageType.Unknown) })
                .ToList());
            return true;
        }

        public async Task<List<InternalPrintPageType>> GetInternalPrintCapabilities(DeviceDataContract device, bool valve = false)
        {
            List<ReportsInfo> reports = null;
            // reports is only assigned through the callback, and that happens only on the true
            // path, so it is not null below.
            if (!await GetSupportedReports(device, null, value => reports = value, new DeviceOperationOptions { Valve = valve }).ConfigureAwait(false))
            {
                return null;
            }
            // Unknown types are removed and duplicates collapse, so two report ids that parse to
            // the same type give one entry. When no id maps to a known type, the result is an
            // empty list rather than null.
            return reports.Select(r => r.InternalPrintPage).Where(t => t != InternalPrintPageType.Unknown).Distinct().ToList();
        }

        public async Task<bool> InitiateInternalPrintJob(DeviceDataContract device, ReportsInfo report, Action<string> setJobUri, Action<Content> setState = null,
            Action<JsonResponseResult> setJson = null, DeviceOperationOptions options = null)
        {
            // No request is sent for a null report or an empty id.
            if (report == null || string.IsNullOrEmpty(report.Id))
            {
                return false;
            }
            var result = await _services.Cdm.Post(device, DeviceResourcePaths.CdmReportPrint, new JObject { ["reportId"] = report.Id }, options).ConfigureAwait(false);
            setJson?.Invoke(result);
            if (!result.IsSuccess)
            {
                return false;
            }
            if (result.Headers.TryGetValue("Location", out string jobUri) && !string.IsNullOrEmpty(jobUri))
            {
                setJobUri?.Invoke(Uri.TryCreate(jobUri, UriKind.Absolute, out Uri absolute) ? absolute.PathAndQuery : jobUri);
            }
            if (result.Json != null)
            {
                // setState runs only when the response had a JSON body.
                setState?.Invoke(CdmJson.ToObject<Content>(result.Json));
            }
            return true;
        }

        public async Task<FWJobState> GetJobState(DeviceDataContract device, string jobUri, Action<string> setSessionUri, Action<string> setTreeAsText = null,
            DeviceOperationOptions options = null)
        {
            if (string.IsNullOrEmpty(jobUri))
            {
                return FWJobState.Unknown;
            }
            StringResponseResult result = null;
            // The GetDocument callback fills result, and it is read only after a document has come
            // back.
            XDocument doc = await _services.Ledm.GetDocument(device, jobUri, options, r => result = r).ConfigureAwait(false);
            if (doc == null)
            {
                return FWJobState.Unknown;
            }
            setTreeAsText?.Invoke(result.Content);
            // setSessionUri is called only when the job document has a non-empty SessionURI.
            string sessionUri = HPLedmHandler.Value(doc, "SessionURI");
            if (!string.IsNullOrEmpty(sessionUri))
            {
                setSessionUri?.Invoke(sessionUri);
            }
            return ToJobState(HPLedmHandler.Value(doc, "JobState"));
        }

        public Task<bool> CancelPrintJob(DeviceDataContract device, string jobUri)
        {
            if (string.IsNullOrEmpty(jobUri))
            {
                return Task.FromResult(false);
            }
            // Cancels the job by writing JobState "Canceled" into the job's own LEDM resource.
            return _services.Ledm.SetValues(device, jobUri, new Dictionary<string, string> { ["JobState"] = "Canceled" });
        }

        public async Task<bool> CancelPrintJob(DeviceDataContract device, IIppJobInfo job, bool isRemote)
        {
            // A negative jobID is rejected before any IPP client is created.
            if (job == null || job.jobID < 0)
            {
                return false;
            }
            var ipp = await Ipp(device, isRemote).ConfigureAwait(false);
            // Returns false when no IPP client is available for this device in the chosen local or
            // remote mode.
            return ipp != null && await ipp.CancelJob(device, job.jobID).ConfigureAwait(false);
        }

        public Task<IIppJobInfo> CreateRemoteIppJobInfo(string remoteIppResourcePath, KeyValuePair<string, string> authorization)
        {
            if (string.IsNullOrEmpty(remoteIppResourcePath))
            {
                return Task.FromResult<IIppJobInfo>(null);
            }
            return Task.FromResult<IIppJobInfo>(new IppJobInfo { PrinterUri = remoteIppResourcePath });
        }

        public async Task<bool> GetRemotePrintJobStatus(string remoteIppResourcePath, KeyValuePair<string, string> authorization, IIppJobInfo job)
        {
            if (job == null || job.jobID < 0 || string.IsNullOrEmpty(remoteIppResourcePath))
            {
                return false;
            }
            // A fresh remote client is built for each call from the given path and authorization.
            // No device is passed to its calls.
            var ipp = new RemoteIppProtocol(_remoteHttp, remoteIppResourcePath, authorization, _logger);
            var response = await ipp.GetJobAttributes(null, job.jobID).ConfigureAwait(false);
            // StatusCode is recorded before the success check, so a failed call still leaves its
            // code on the job, or -1 when there was no response at all.
            job.StatusCode = response?.Code ?? -1;
            if (response?.IsSuccess != true)
            {
                return false;
            }
            // jobState changes only when job-state comes back as an int. Otherwise the earlier
            // value is kept.
            if (response.Value("job-state") is int state)
            {
                job.jobState = state;
            }
            return true;
        }

        public async Task<bool> CancelRemotePrintJob(string remoteIppResourcePath, KeyValuePair<string, string> authorization, IIppJobInfo job)
        {
            if (job == null || job.jobID < 0 || string.IsNullOrEmpty(remoteIppResourcePath))
            {
                return false;
            }
            var ipp = new RemoteIppProtocol(_remoteHttp, remoteIppResourcePath, authorization, _logger);
            if (!await ipp.CancelJob(null, job.jobID).ConfigureAwait(false))
            {
                return false;
            }
            // After a successful cancel, the status is read again so that job.jobState and
            // StatusCode show the result. The return value is the outcome of that read.
            return await GetRemotePrintJobStatus(remoteIppResourcePath, authorization, job).ConfigureAwait(false);
        }

        public async Task<bool> AreAllJobsInJobCategoryIdle(DeviceDataContract device, FWJobCategory category, Action<bool> setIsIdle)
        {
            XDocument doc = await _services.Ledm.GetDocument(device, DeviceResourcePaths.LedmJobList).ConfigureAwait(false);
            if (doc == null)
            {
                return false;
            }
            // FWJobCategory.Id is matched against "internalPrint". Every other category uses its
            // enum name, and both are compared case-insensitively.
            string categoryName = category == FWJobCategory.Id ? "internalPrint" : category.ToString();
            // The category counts as idle when no job of it is in an active state, so a job list
            // with no jobs in that category gives true.
            setIsIdle?.Invoke(!HPLedmHandler.Elements(doc.Root, "Job")
                .Where(j => string.Equals(HPLedmHandler.Value(j, "JobCategory"), categoryName, StringComparison.OrdinalIgnoreCase))
                .Any(j => _activeJobStates.Contains(ToJobState(HPLedmHandler.Value(j, "JobState")))));
            return true;
        }

        public async Task<bool> GetPrinterCapabilities(DeviceDataContract device, Action<PrinterCapabilites> setCapabilities, bool isRemote)
        {
            var ipp = await Ipp(device, isRemote).ConfigureAwait(false);
            // Only these attributes are requested, and the capabilities built below come from them
            // alone.
            var response = ipp == null ? null : await ipp.GetPrinterAttributes(device, "media-supported", "media-type-supported", "media-source-supported",
                "print-color-mode-supported", "print-color-mode-default", "document-format-supported", "print-quality-supported",
                "copies-supported", "copies-default").ConfigureAwait(false);
            if (response?.IsSuccess != true)
            {
                return false;
            }
            // Every attribute value is turned into a string with the invariant culture, so numbers
            // look the same on every locale.
            List<string> Strings(string name) => response.Values(name).Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)).ToList();
            setCapabilities?.Invoke(new PrinterCapabilites
            {
                MediaSizesSupported = Strings("media-supported"),
                MediaTypesSupported = Strings("media-type-supported"),
                MediaSourcesSupported = Strings("media-source-supported"),
                ColorModesSupported = Strings("print-color-mode-supported"),
                DocFormatSupported = Strings("document-format-supported"),
                PrintQualitiesSupported = Strings("print-quality-supported"),
                CopiesSupported = Strings("copies-supported").FirstOrDefault(),
                Copies = response.Value("copies-default") is int copies ? (ushort)copies : (ushort)1,
                ColorMode = response.Value("print-color-mode-default") as string,
            });
            return true;
        }

        private static FWJobState ToJobState(string state)
        {
            // The device reports "Completed", but the enum member is Complete, so that string is
            // mapped by hand. Every other string is parsed by name, with Unknown as the fallback.
            return state == "Completed" ? FWJobState.Complete : HPLedmHandler.ParseEnum(state, FWJobState.Unknown);
        }

        #endregion
    }
}
