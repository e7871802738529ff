/*
 * Carries IPP operations to a printer as HTTP POSTs to its IPP printer path. Each public method
 * builds an IppMessage from Request plus job or document attributes taken from an IIppJobInfo. It
 * passes the message to Send, which numbers, encodes, posts and decodes it, and Finish then
 * records the IPP status on the job. A print job runs in order: CreateJob fills jobID, jobUri and
 * jobState, SendDocument or SendUri refer to that jobID, and CloseJob or CancelJob end it. The
 * job's CancellationTokenSource, when set, cancels the requests made with that job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Jarvis.DeviceSvcs.BaseCommunication;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.Jarvis.DeviceSvcs.Ipp
{
    public class IppProtocol : IIppProtocol
    {
        private readonly IBaseProtocolProvider _protocol;
        private readonly ILogHelper _logger;
        /// <summary>
        /// Shared by every request from this instance; Interlocked gives concurrent sends distinct
        /// ids, the first being 1.
        /// </summary>
        private int _requestId;

        public IppProtocol(IBaseProtocolProvider protocol, ILogHelper logger)
        {
            _protocol = protocol;
            _logger = logger;
        }

        public static string PrinterUri(DeviceDataContract device)
        {
            var uri = BaseProtocolProvider.DeviceUri(device, DeviceResourcePaths.IppPrinter);
            // Keeps only the authority and path of the device URI and replaces the scheme with
            // ipp; returns null when DeviceUri gives none.
            return uri == null ? null : "ipp://" + uri.Authority + uri.AbsolutePath;
        }

        /// <summary>
        /// The printer-uri that the requests name.
        /// </summary>
        protected virtual string TargetUri(DeviceDataContract device)
        {
            return PrinterUri(device);
        }

        /// <summary>
        /// Carries an encoded request to the printer and answers what came back.
        /// </summary>
        protected virtual Task<StringResponseResult> Post(DeviceDataContract device, byte[] request, CancellationToken token)
        {
            return _protocol.SendAsync(device, "POST", DeviceResourcePaths.IppPrinter, DeviceResourcePaths.IppContentType, request, null, token);
        }

        public async Task<IppMessage> Send(DeviceDataContract device, IppMessage request, CancellationToken token = default(CancellationToken))
        {
            // Overwrites any RequestId the caller set, so every request from this instance carries
            // its own number.
            request.RequestId = Interlocked.Increment(ref _requestId);
            var result = await Post(device, request.Encode(), token).ConfigureAwait(false);
            // An HTTP failure or a missing body answers null, but an IPP error status still
            // decodes and is returned, so callers must check IsSuccess.
            if (!result.IsSuccess || result.RawContent == null)
            {
                _logger?.LogError($"IPP operation {request.Code:X4}: HTTP {result.StatusCode} {result.Error}");
                return null;
            }
            try
            {
                var response = IppMessage.Decode(result.RawContent);
                _logger?.LogInfo(LogLevel.Debug, $"IPP operation {request.Code:X4}: status {response.Code:X4}");
                return response;
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is EndOfStreamException)
            {
                // Only malformed or truncated IPP is turned into null here; any other exception
                // propagates to the caller.
                _logger?.LogException("IPP response", ex);
                return null;
            }
        }

        public Task<IppMessage> GetPrinterAttributes(DeviceDataContract device, params string[] requested)
        {
            var request = IppMessage.Request(IppMessage.GetPrinterAttributes, TargetUri(device));
            // With no names given, the request carries no requested-attributes and the printer
            // answers with its default set.
            if (requested != null && requested.Length > 0)
            {
                // The string array is passed as the params array itself, so each name becomes one
                // value of a multi-valued keyword attribute.
                request.Group(IppMessage.OperationAttributesTag).Add("requested-attributes", IppMessage.Keyword, requested);
            }
            return Send(device, request);
        }

        public async Task<bool> ValidateJob(DeviceDataContract device, IIppJobInfo job)
        {
            // Validate-Job sends the same template as Create-Job plus document-format, so the
            // printer can reject the settings before any job exists.
            var request = JobRequest(IppMessage.ValidateJob, device, job);
            AddJobTemplate(request, job);
            var response = await Send(device, request, Token(job)).ConfigureAwait(false);
            return Finish(job, response);
        }

        public async Task<bool> CreateJob(DeviceDataContract device, IIppJobInfo job)
        {
            var request = JobRequest(IppMessage.CreateJob, device, job);
            AddJobTemplate(request, job);
            var response = await Send(device, request, Token(job)).ConfigureAwait(false);
            // Finish is checked first because the response may be null when it fails, and the
            // short-circuit keeps Value from being called on it; a success without an integer
            // job-id also counts as failure.
            if (!Finish(job, response) || !(response.Value("job-id") is int jobId))
            {
                job.jobID = -1;
                return false;
            }
            job.jobID = jobId;
            job.jobUri = response.Value("job-uri") as string;
            // job-state becomes 0 when it is absent or not an integer.
            job.jobState = response.Value("job-state") is int state ? state : 0;
            return true;
        }

        public async Task<bool> SendDocument(DeviceDataContract device, IIppJobInfo job, byte[] document)
        {
            var request = DocumentRequest(IppMessage.SendDocument, device, job);
            // The document bytes follow the attributes in the same message.
            request.Data = document;
            return Finish(job, await Send(device, request, Token(job)).ConfigureAwait(false));
        }

        public async Task<bool> SendUri(DeviceDataContract device, IIppJobInfo job)
        {
            var request = DocumentRequest(IppMessage.SendUri, device, job);
            request.Group(IppMessage.OperationAttributesTag).Add("document-uri", IppMessage.Uri, job.DocumentUri);
            return Finish(job, await Send(device, request, Token(job)).ConfigureAwait(false));
        }

        public async Task<bool> CloseJob(DeviceDataContract device, IIppJobInfo job)
        {
            var request = IppMessage.Request(IppMessage.CloseJob, TargetUri(device));
            request.Group(IppMessage.OperationAttributesTag).Add("job-id", IppMessage.Integer, job.jobID);
            return Finish(job, await Send(device, request, Token(job)).ConfigureAwait(false));
        }

        public async Task<bool> CancelJob(DeviceDataContract device, int jobId)
        {
            var request = IppMessage.Request(IppMessage.CancelJob, TargetUri(device));
            request.Group(IppMessage.OperationAttributesTag).Add("job-id", IppMessage.Integer, jobId);
            // Not tied to any job's token and leaves the job info untouched; only the IPP status
            // decides the result.
            var response = await Send(device, request).ConfigureAwait(false);
            return response?.IsSuccess == true;
        }

        public Task<IppMessage> GetJobAttributes(DeviceDataContract device, int jobId)
        {
            var request = IppMessage.Request(IppMessage.GetJobAttributes, TargetUri(device));
            request.Group(IppMessage.OperationAttributesTag).Add("job-id", IppMessage.Integer, jobId);
            return Send(device, request);
        }

        private IppMessage JobRequest(short operation, DeviceDataContract device, IIppJobInfo job)
        {
            var request = IppMessage.Request(operation, TargetUri(device));
            var operationGroup = request.Group(IppMessage.OperationAttributesTag);
            // job-name falls back from JobName to DocumentName and then to a fixed default.
            operationGroup.Add("job-name", IppMessage.NameWithoutLanguage, job.JobName ?? job.DocumentName ?? "HPSmart");
            if (job.jobImpressions > 0)
            {
                operationGroup.Add("job-impressions", IppMessage.Integer, job.jobImpressions);
            }
            // document-format goes into Validate-Job only; for Create-Job it is sent later with
            // the document, in DocumentRequest.
            if (!string.IsNullOrEmpty(job.DocFormat) && operation == IppMessage.ValidateJob)
            {
                operationGroup.Add("document-format", IppMessage.MimeMediaType, job.DocFormat);
            }
            return request;
        }

        private IppMessage DocumentRequest(short operation, DeviceDataContract device, IIppJobInfo job)
        {
            var request = IppMessage.Request(operation, TargetUri(device));
            var operationGroup = request.Group(IppMessage.OperationAttributesTag);
            operationGroup.Add("job-id", IppMessage.Integer, job.jobID);
            if (!string.IsNullOrEmpty(job.DocumentName))
            {
                operationGroup.Add("document-name", IppMessage.NameWithoutLanguage, job.DocumentName);
            }
            if (!string.IsNullOrEmpty(job.DocFormat))
            {
                operationGroup.Add("document-format", IppMessage.MimeMediaType, job.DocFormat);
            }
            // Always marks the document as the last one, so each job takes a single document.
            operationGroup.Add("last-document", IppMessage.Boolean, true);
            return request;
        }

        private static void AddJobTemplate(IppMessage request, IIppJobInfo job)
        {
            var jobGroup = request.Group(IppMessage.JobAttributesTag);
            // Copies below 1 are sent as 1, so 0 or -2 both become 1.
            jobGroup.Add("copies", IppMessage.Integer, Math.Max(1, job.Copies));
            AddKeyword(jobGroup, "sides", job.Sides);
            AddKeyword(jobGroup, "print-color-mode", job.PrintColorMode);
            AddKeyword(jobGroup, "print-scaling", job.PrintScalling);
            // Values outside these enum ranges leave the attribute out, so the printer uses its
            // own default.
            if (job.PrintQuality >= 3 && job.PrintQuality <= 5)
            {
                jobGroup.Add("print-quality", IppMessage.Enum, (int)job.PrintQuality);
            }
            if (job.OrientationRequested >= 3 && job.OrientationRequested <= 6)
            {
                jobGroup.Add("orientation-requested", IppMessage.Enum, job.OrientationRequested);
            }
            var media = job.Mediacollection;
            var mediaCol = new Dictionary<string, List<object>>();
            // A null value on the collection falls back to the job's own value, while an empty
            // value leaves the member out.
            AddMember(mediaCol, "media-source", media?.MediaSource ?? job.MediaSource);
            AddMember(mediaCol, "media-type", media?.MediaType ?? job.MediaType);
            if (media?.Media != null)
            {
                mediaCol["media-size"] = new List<object> { new Dictionary<string, List<object>>
                {
                    ["x-dimension"] = new List<object> { media.Media.xDim },
                    ["y-dimension"] = new List<object> { media.Media.yDim },
                } };
            }
            // Margins are sent whenever a media collection is present, so the default
            // MediaCollection sends all four as 0.
            if (media != null)
            {
                mediaCol["media-top-margin"] = new List<object> { media.MediaTopMargin };
                mediaCol["media-bottom-margin"] = new List<object> { media.MediaBottomMargin };
                mediaCol["media-left-margin"] = new List<object> { media.MediaLeftMargin };
                mediaCol["media-right-margin"] = new List<object> { media.MediaRightMargin };
            }
            AddKeyword(jobGroup, "media", job.Media);
            // media and media-col can both go out; media-col is sent only when it has at least one
            // member.
            if (mediaCol.Count > 0)
            {
                jobGroup.Add("media-col", IppMessage.BegCollection, mediaCol);
            }
        }

        private static void AddKeyword(IppAttributeGroup group, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                group.Add(name, IppMessage.Keyword, value);
            }
        }

        private static void AddMember(Dictionary<string, List<object>> collection, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                collection[name] = new List<object> { value };
            }
        }

        private static bool Finish(IIppJobInfo job, IppMessage response)
        {
            // -1 records that no response was read; otherwise this is the printer's status code,
            // whether it succeeded or not.
            job.StatusCode = response?.Code ?? -1;
            return response?.IsSuccess == true;
        }

        private static CancellationToken Token(IIppJobInfo job)
        {
            // Without a CancellationTokenSource the requests for this job cannot be cancelled.
            return job.cts?.Token ?? CancellationToken.None;
        }
    }
}
