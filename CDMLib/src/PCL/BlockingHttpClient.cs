/*
 * Sends HTTP requests that accept JSON to paths under a fixed base URL and returns the status code
 * and body text as an HttpResponse. Every verb helper passes into Request, which builds a new
 * HttpClient for each call, merges the default headers with the caller's, logs the exchange
 * without the Authorization value, and hands the response to GetContentOrThrowAsync to read the
 * body. The token set through SetAuthorization is shared state that every later request reads.
 * Request returns null instead of throwing when sending or reading fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.ExceptionServices;

namespace CDMLib.PCL
{
    public class BlockingHttpClient
    {
        private static readonly LogHelper Log = new LogHelper(typeof(BlockingHttpClient).FullName);

        private Uri _baseUrl;
        private readonly string _userAgent;
        /// <summary>
        /// Sent as a Basic Authorization header on every request while it is non-empty; when it is
        /// null or empty, no Authorization header is added.
        /// </summary>
        private string _authToken;
        private static readonly object _lockObject = new object();

        public BlockingHttpClient(Uri baseUrl, string userAgent)
        {
            using (Log.DebugMethod($"baseUrl={baseUrl},\n                , userAgent={userAgent}"))
            {
                ThrowIf.ParamInvalid(baseUrl, nameof(baseUrl));
                ThrowIf.ParamNull(userAgent, nameof(userAgent));

                _baseUrl = baseUrl;
                _userAgent = userAgent;
            }
        }

        public Uri BaseUrl()
        {
            return _baseUrl;
        }

        public string UserAgent()
        {
            return _userAgent;
        }

        /// <summary>
        /// Sends a GET to the base URL itself, through an empty relative endpoint, with the machine
        /// UUID in an s-uuid header; the result is null if the request failed.
        /// </summary>
        public async Task<HttpResponse> GetAuthorization()
        {
            var headers = new Dictionary<string, string>{
                {
                    "s-uuid", OsSpecificGlobal.Instance.GetPcUuid()
                }
            };
            
            return await Get(new Uri("", UriKind.Relative), headers);
        }

        /// <summary>
        /// Affects only requests started after this call; passing null or an empty string stops the
        /// Authorization header from being sent.
        /// </summary>
        public void SetAuthorization(string authToken)
        {
            _authToken = authToken;
        }

        public async Task<HttpResponse> Delete(Uri endpoint, Dictionary<string, string> headers)
        {
            return await Request("DELETE", endpoint, headers, null);
        }

        public async Task<HttpResponse> Get(Uri endpoint, Dictionary<string, string> headers)
        {
            return await Request("GET", endpoint, headers, null);
        }

        public async Task<HttpResponse> Get(Uri endpoint)
        {
            return await Request("GET", endpoint, null, null);
        }

        public async Task<HttpResponse> Post(Uri endpoint, string body, Dictionary<string, string> headers)
        {
            return await Request("POST", endpoint, headers, body);
        }

        public async Task<HttpResponse> Put(Uri endpoint, string body, Dictionary<string, string> headers)
        {
            return await Request("PUT", endpoint, headers, body);
        }

        /// <summary>
        /// Returns null on any failure while sending or reading the body, including an unsupported
        /// method, so callers must check for null; non-success status codes are not failures and
        /// come back as an HttpResponse.
        /// </summary>
        private async Task<HttpResponse> Request(string method, Uri endpoint, Dictionary<string, string> headers, string body = null)
        {
            byte[] buffer = null;
            if (body != null)
            {
                buffer = Encoding.UTF8.GetBytes(body);
            }

            var httpClient = new HttpClient();

            var newHeaders = new Dictionary<string,string>(); // default headers

            if (!string.IsNullOrEmpty(_authToken))
            {
                newHeaders.Add("Authorization", "Basic " + _authToken);
            }
            newHeaders.Add("Accept", "application/json");
            newHeaders.Add("User-Agent", _userAgent);

            // Dictionary.Add throws on a duplicate key, so a caller header named Accept,
            // User-Agent, or Authorization (while a token is set) makes Request throw
            // ArgumentException before the try block, and nothing is sent.
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    newHeaders.Add(h.Key, h.Value);
                }
            }

            if (newHeaders != null && newHeaders.Count > 0)
            {
                foreach (KeyValuePair<string, string> header in newHeaders)
                {
                    // A header that DefaultRequestHeaders rejects is logged and skipped, and the
                    // request still goes out; the Authorization value is masked in that log line.
                    try
                    {
                        httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Unable to add request header: \'{0}: {1}\'", header.Key, header.Key == "Authorization" ? "***" : header.Value);
                        Log.Error(e);
                        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    }
                }
            }
            var requestURL = _baseUrl.ToString() + endpoint.ToString();
            try
            {
                Log.Data("----> HTTP_" + method.ToUpperInvariant());
                Log.Data(requestURL);
                // The Authorization header is filtered out of the logged headers, so the token is
                // not written to the data log.
                Log.Data(string.Join(Environment.NewLine, httpClient.DefaultRequestHeaders
                    .Where(h => h.Key != "Authorization")
                    .Select(h => h.Key + ": " + string.Join(", ", h.Value))));
                if (body != null)
                {
                    Log.Data(body);
                }

                var timer = Stopwatch.StartNew();
       
                HttpResponseMessage response;
                switch (method.ToUpperInvariant())
                {
                    case "POST":
                        // POST and PUT need a non-null body: without one, buffer stays null,
                        // ByteArrayContent throws, and Request returns null.
                        response = await httpClient.PostAsync(requestURL, new ByteArrayContent(buffer)).ConfigureAwait(false);
                        break;
                    case "GET":
                        response = await httpClient.GetAsync(requestURL).ConfigureAwait(false);
                        break;
                    case "PUT":
                        response = await httpClient.PutAsync(requestURL, new ByteArrayContent(buffer)).ConfigureAwait(false);
                        break;
                    case "DELETE":
                        response = await httpClient.DeleteAsync(requestURL).ConfigureAwait(false);
                        break;
                    default:
                        throw new NotSupportedException("Method '" + method + "' is not supported.");
                }
                timer.Stop();
                Log.Data($" <--RESPONSE RESULT={response.StatusCode} ({(int)response.StatusCode:D}) {timer.ElapsedMilliseconds:D} ms");

           
                var finalResponse = await GetContentOrThrowAsync(response).ConfigureAwait(false);

                return new HttpResponse(response.StatusCode, finalResponse);
            }
            catch (Exception e)
            {
                var str = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Reads the body as text, or returns null when the response has no content. If decoding
        /// fails with ArgumentException, the raw bytes are logged as one char per byte and the same
        /// exception is rethrown with its stack trace kept; Request's catch then turns it into a
        /// null result.
        /// </summary>
        private static async Task<string> GetContentOrThrowAsync(HttpResponseMessage responseMessage)
        {
            string content = null;
            if (responseMessage.Content != null)
            {
                try
                {
                    content = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                catch (ArgumentException e)
                {
                    Log.Error(e);
                    var bytes = await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var data = string.Empty;
                    foreach (var b in bytes)
                    {
                        data += ((char)b).ToString();
                    }

                    Log.Error(data);

                    // re-throw so that it can be handled by the app
                    var rethrow = e as Exception;
                    if (rethrow != null)
                    {
                        ExceptionDispatchInfo.Capture(rethrow).Throw();
                    }
                    else
                    {
                        throw e;
                    }
                }

                Log.Data($"<--- RESPONSE DATA = \"{content}\"");
            }

            return content;
        }
    }
}
