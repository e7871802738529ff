namespace IXVEVO.SmartTasks
{
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Jarvis.Http;

    /// <summary>
    /// Client of the job execution service of Smart Tasks: what it can do, and the jobs that the
    /// app creates, fills with scanned pages, starts and cancels. authorization is the whole
    /// Authorization header value.
    /// </summary>
    public class TenzingSwaggerClient : SwaggerClientBase
    {
        public TenzingSwaggerClient(IHttpProvider httpProvider) : base(httpProvider)
        {
        }

        /// <summary>
        /// GET capabilities: the repositories that jobs can save to.
        /// </summary>
        public async Task<SwaggerResponse<Capability>> CapabilitiesAsync(string authorization, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync<Capability>("GET", "capabilities", null, null, Authorization(authorization), cancellationToken);
            return new SwaggerResponse<Capability>(response.StatusCode, response.Headers, response.Result);
        }

        /// <summary>
        /// POST smarttask: creates the job of the ticket (201).
        /// </summary>
        public async Task<SwaggerResponse<SmartTaskJob>> SmarttaskAsync(SmartTaskJobTicket body, string authorization, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync<SmartTaskJob>("POST", "smarttask", null, body, Authorization(authorization), cancellationToken);
            return new SwaggerResponse<SmartTaskJob>(response.StatusCode, response.Headers, response.Result);
        }

        /// <summary>
        /// POST smarttask/{id}/input: adds one page to the job, as a multipart form's file.
        /// </summary>
        public async Task<IXVEVO.SwaggerResponse> InputAsync(string id, string authorization, FileParameter file, CancellationToken cancellationToken = default)
        {
            using (var form = new MultipartFormDataContent())
            {
                var part = new StreamContent(file.Data);
                part.Headers.TryAddWithoutValidation("Content-Type", file.MimeType ?? "application/octet-stream");
                form.Add(part, "file", file.FileName ?? "file");
                var content = Client.CreateContent(await form.ReadAsByteArrayAsync());
                content.ContentTypeHeader = form.Headers.ContentType.ToString();
                return await SendAsync<object>("POST", JobPath(id) + "/input", null, content, Authorization(authorization), cancellationToken);
            }
        }

        /// <summary>
        /// PUT smarttask/{id}/input: all pages are in, the job starts.
        /// </summary>
        public async Task<IXVEVO.SwaggerResponse> Input2Async(string id, string authorization, CancellationToken cancellationToken = default)
        {
            return await SendAsync<object>("PUT", JobPath(id) + "/input", null, null, Authorization(authorization), cancellationToken);
        }

        /// <summary>
        /// DELETE smarttask/{id}: removes the job (202).
        /// </summary>
        public async Task<IXVEVO.SwaggerResponse> IdAsync(string id, string authorization, CancellationToken cancellationToken = default)
        {
            return await SendAsync<object>("DELETE", JobPath(id), null, null, Authorization(authorization), cancellationToken);
        }

        /// <summary>
        /// PATCH smarttask/{id}: an action on the job, such as "cancel" (202).
        /// </summary>
        public async Task<IXVEVO.SwaggerResponse> Id3Async(string id, string authorization, ActionRequest body, CancellationToken cancellationToken = default)
        {
            return await SendAsync<object>("PATCH", JobPath(id), null, body, Authorization(authorization), cancellationToken);
        }

        protected override IXVEVO.ApiException CreateException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, System.Exception innerException)
        {
            return new ApiException(message, statusCode, response, headers, innerException);
        }

        static string JobPath(string id)
        {
            return "smarttask/" + System.Uri.EscapeDataString(id ?? string.Empty);
        }

        internal static IDictionary<string, string> Authorization(string authorization)
        {
            return new Dictionary<string, string> { ["Authorization"] = string.IsNullOrEmpty(authorization) ? null : authorization };
        }
    }

    /// <summary>
    /// Client of the session service: a session lets the printer hand its scans of a Smart Task
    /// to the signed-in user's account.
    /// </summary>
    public class SessionsSwaggerClient : SwaggerClientBase
    {
        public SessionsSwaggerClient(IHttpProvider httpProvider) : base(httpProvider)
        {
        }

        /// <summary>
        /// POST sessions: creates the session; the answer carries its links (removeSession).
        /// </summary>
        public async Task<SwaggerResponse<Session>> CreateSessionUsingPOSTAsync(string authorization, Session session, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync<Session>("POST", "sessions", null, session, TenzingSwaggerClient.Authorization(authorization), cancellationToken);
            return new SwaggerResponse<Session>(response.StatusCode, response.Headers, response.Result);
        }

        /// <summary>
        /// POST sessions/evaluate: whether the session could be created, without creating it.
        /// </summary>
        public async Task<SwaggerResponse<Session>> EvaluateCreateSessionUsingPOSTAsync(string authorization, Session session, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync<Session>("POST", "sessions/evaluate", null, session, TenzingSwaggerClient.Authorization(authorization), cancellationToken);
            return new SwaggerResponse<Session>(response.StatusCode, response.Headers, response.Result);
        }

        /// <summary>
        /// GET sessions/{uuid}: the session of the printer with that uuid.
        /// </summary>
        public async Task<SwaggerResponse<Session>> GetSessionByUuidUsingGETAsync(string uuid, string authorization, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync<Session>("GET", "sessions/" + System.Uri.EscapeDataString(uuid ?? string.Empty), null, null, TenzingSwaggerClient.Authorization(authorization), cancellationToken);
            return new SwaggerResponse<Session>(response.StatusCode, response.Headers, response.Result);
        }

        protected override IXVEVO.ApiException CreateException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, System.Exception innerException)
        {
            return new ApiException(message, statusCode, response, headers, innerException);
        }
    }

    /// <summary>
    /// Client of the vault, where the user's Smart Tasks are kept.
    /// </summary>
    public class VaultSwaggerClient : SwaggerClientBase
    {
        public VaultSwaggerClient(IHttpProvider httpProvider) : base(httpProvider)
        {
        }
    }

    public class ApiException : IXVEVO.ApiException
    {
        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, string> headers, System.Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
        }
    }

    public class SwaggerResponse<TResult> : IXVEVO.SwaggerResponse<TResult>
    {
        public SwaggerResponse(int statusCode, IReadOnlyDictionary<string, IEnumerable<string>> headers, TResult result)
            : base(statusCode, headers, result)
        {
        }
    }

    /// <summary>
    /// A file to upload: its data, name and content type.
    /// </summary>
    public class FileParameter
    {
        public FileParameter(Stream data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            MimeType = contentType;
        }

        public Stream Data { get; }

        public string FileName { get; }

        public string MimeType { get; set; }
    }
}
