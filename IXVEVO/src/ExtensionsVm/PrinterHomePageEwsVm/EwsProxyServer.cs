/*
 * Runs a loopback TCP listener that reads raw HTTP requests, forwards them to the device through
 * an injected HTTP provider, and writes a rebuilt HTTP/1.1 reply back on the same socket. The
 * constructor starts the listener and an accept loop, and each accepted client is handed to
 * ProcessRequest on a pool task. ProcessRequest parses the request line and headers and answers
 * cacheable GETs from a local header-plus-content file pair when both exist. Otherwise it calls
 * the provider, filters headers, gzip-decodes, rewrites script links to the device address, sends
 * the reply and, for cacheable GETs, stores it. PUT, POST and PATCH bodies are read until
 * Content-Length is reached, and GET, PUT, POST and PATCH each retry once on the UI thread when
 * the provider reports one particular error HResult. Dispose clears the loop flag and stops the
 * listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.DeviceSvcs;
using System.Net.Http;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Storage;

namespace IXVEVO.ExtensionsVm.PrinterHomePageEwsVm
{
    /// <summary>
    /// Local HTTP proxy between a client on this machine and the device; one instance serves all
    /// connections, so the provider, the cache folder and ResponseString are shared by concurrent
    /// requests.
    /// </summary>
    public sealed class EwsProxyServer
    {
        /// <summary>
        /// Guards CreateListener against a second start and keeps the accept loop running; only
        /// Dispose sets it back to false.
        /// </summary>
        private bool _listenerConnected;

        /// <summary>
        /// Supplies the model name for cache folders, the IP, host name and USB path for provider
        /// setup, and the addresses used to rewrite script links.
        /// </summary>
        private readonly DeviceDataContract _device;

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogHelper _logger;

        /// <summary>
        /// Port to spin the HTTP listener on.
        /// </summary>
        public const int PROXYPORT = 15698;

        /// <summary>
        /// Raised from ProcessRequest when a request fails to parse and its leading bytes pass the
        /// check there.
        /// </summary>
        public event EventHandler ReceivedHttpsRequest;

        /// <summary>
        /// The real loopback listener unless one is injected through the constructor.
        /// </summary>
        readonly ITcpListener _listener;
        /// <summary>
        /// When non-null, replaces every accepted client in ListenerOnConnectionReceived, so all
        /// processing reads and writes this one object.
        /// </summary>
        readonly ITcpClient _socketMock;
        /// <summary>
        /// Used for every forwarded request and reconfigured by InitializeHttpProvider before each
        /// one.
        /// </summary>
        readonly IHttpProvider _httpProvider;
        /// <summary>
        /// Gives the local storage root used for the response cache and the file picker used to
        /// save XML in PerformPost.
        /// </summary>
        readonly IHPFileSystem _fileSystem;

        /// <summary>
        /// Lower-case suffixes matched against the whole resource path by ShouldCache; "cap.xml" is
        /// matched as a suffix too, so any path ending in those characters qualifies.
        /// </summary>
        private readonly List<string> _shouldCacheList = new List<string>()
        {
            ".css",
            ".htf",
            ".png",
            ".gif",
            ".jpg",
            ".json",
            "cap.xml",
            ".ttf"
        };

        /// <summary>
        /// Overwritten on each relayed reply with the body bytes as received, before gzip decoding,
        /// mapped one byte per char; it holds whichever request finished last.
        /// </summary>
        public string ResponseString { get; set; }

        /// <summary>
        /// Reader ProcessRequest uses to pull text from a socket, both for the first burst and for
        /// further body data; CreateListener sets it to Request, and a different reader can be
        /// substituted.
        /// </summary>
        public Func<ITcpClient, Task<string>> RequestFunc { get; set; }

        /// <summary>
        /// Captures one burst of bytes from the socket through StreamData into memory and decodes
        /// them as UTF-8; if StreamData fails the result is an empty string, which ProcessRequest
        /// treats as a parse failure.
        /// </summary>
        private async Task<string> Request(ITcpClient socket)
        {
            string request = "";
            var inputStream = socket.GetStream();

            using (var memStrm = new MemoryStream())
            {
                using (StreamWriter stringWriter = new StreamWriter(memStrm))
                {
                    bool dataStreamResult = await StreamData(inputStream, stringWriter);
                    if (dataStreamResult == true)
                    {
                        // StreamData wrote straight to the writer's base stream and flushed it, so
                        // memStrm holds exactly the bytes read; for example two reads of 5024 and
                        // 1200 bytes decode 6224 bytes.
                        request += Encoding.UTF8.GetString(memStrm.ToArray(), 0, (int)memStrm.Length);
                    }
                }
            }

            return request;
        }

        /// <summary>
        /// Only the listener gets a real default; CreateListener runs last, so when Start succeeds
        /// the server is accepting connections as soon as construction returns.
        /// </summary>
        public EwsProxyServer(DeviceDataContract device, ILogHelper logger, 
            IHPFileSystem hpFileSystem,
            IHttpProvider httpProvider = null, ITcpListener listener = null,
            ITcpClient socket = null)
        {
            _device = device;
            _logger = logger;
            _httpProvider = httpProvider;
            // Bound to IPAddress.Loopback, so only connections from this machine reach the proxy
            // port.
            _listener = listener ?? TcpListenerFacade.Create(new TcpListener(IPAddress.Loopback, PROXYPORT));
            _socketMock = socket;
            _fileSystem = hpFileSystem;
            CreateListener();
        }

        /// <summary>
        /// Sets RequestFunc before starting so it is in place for the first connection; if Start
        /// throws, the exception is swallowed and _listenerConnected stays false, so no accept loop
        /// runs.
        /// </summary>
        private void CreateListener()
        {
            if (!_listenerConnected)
            {
                RequestFunc = Request;

                try
                {
                    _listener.Start();
                    _listenerConnected = true;
                    // The accept loop is started and not awaited; each accepted client, or null
                    // from the facade after the listener is disposed, goes to
                    // ListenerOnConnectionReceived, which ignores null.
                    Task.Factory.StartNew(async () =>
                    {
                        while (_listenerConnected)
                        {
                            // Connections are dispatched one at a time but not processed here,
                            // since ListenerOnConnectionReceived hands each to its own task and
                            // returns at once.
                            ListenerOnConnectionReceived(await _listener.AcceptSocketAsync());
                        }
                    }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // ignored. Included for tests that setup a mock where this will fail.
                }
            }
        }

        /// <summary>
        /// The flag is cleared before Stop so that when the pending accept completes, the loop sees
        /// false and ends instead of accepting again.
        /// </summary>
        public void Dispose()
        {
            _listenerConnected = false;
            _listener.Stop();
        }

        /// <summary>
        /// Case-insensitive suffix test: "/img/Logo.PNG" becomes "/img/logo.png" and matches
        /// ".png"; a path with a query string such as "/a.css?v=1" does not match any suffix.
        /// </summary>
        private bool ShouldCache(string resource)
        {
            string s = resource.ToLower();

            return _shouldCacheList.Any(s.EndsWith);

        }

        /// <summary>
        /// Joins folder and file, splits on both slash kinds and rejects the pair if any segment is
        /// exactly "..", so a resource like "/x/../y.css" is never read from or written to the
        /// cache.
        /// </summary>
        private static bool IsInsideCacheFolder(string cachePath, string cacheFileName)
        {
            var segments = (cachePath + "/" + cacheFileName).Split(new char[] { '\\', '/' });
            return !segments.Any(segment => segment == "..");
        }

        /// <summary>
        /// Copies input to the writer's base stream in 5024-byte chunks, bypassing the writer's
        /// encoding, and stops after the first read that returns fewer bytes than the buffer,
        /// including zero at end of stream. One call therefore captures only what arrived in that
        /// burst; ProcessRequest calls RequestFunc again when a body is shorter than its
        /// Content-Length.
        /// </summary>
        private async Task<bool> StreamData(Stream input, StreamWriter writer)
        {
            try
            {
                int numRead = -1;
                byte[] buffer = new byte[5024];
                bool bDone = false;

                while (!bDone)
                {           
                    numRead = await input.ReadAsync(buffer, 0, buffer.Length);
                    if (numRead > 0) {
                        writer.BaseStream.Write(buffer, 0, numRead);
                    }

                    if (numRead < 5024) {
                        bDone = true;
                    }
                }

                // Flushing the writer also flushes its base stream, which for the socket writer in
                // the cache path pushes the replayed bytes to the client.
                await writer.FlushAsync();
            }
            catch (Exception e)
            {
                // Failures are logged and reported as false; Request then returns an empty string,
                // while the cache path ignores the result.
                _logger.LogInfo(LogLevel.Error, () => "Exception in StreamData: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null client is ignored; otherwise processing is started on a pool task and not
        /// awaited, so the catch only covers scheduling, and ProcessRequest's result and errors are
        /// not observed here.
        /// </summary>
        public void ListenerOnConnectionReceived(ITcpClient args)
        {
            if(args == null)
            {
                return;
            }

            try
            {
                var socket = args;
                if (_socketMock != null)
                {
                    socket = _socketMock;
                }
                Task.Run(() => ProcessRequest(socket)).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogInfo(LogLevel.Error, () => "Exception during ListenerOnConnectionReceived: " + e.Message);
            }
        }

        /// <summary>
        /// Replaces a byte sequence by working on hyphenated hex text: "a" to "bc" on bytes 61 62
        /// turns "61-62" into "62-63-62", strips hyphens to "626362" and parses pairs back to three
        /// bytes. Both sides are hyphen-joined pairs, so matches can only start on byte boundaries.
        /// </summary>
        private byte[] ReplaceBytes(byte[] src, string replace, string replacewith)
        {
            string s = System.BitConverter.ToString(src);
            string replace1 = System.BitConverter.ToString(Encoding.UTF8.GetBytes(replace));
            string replacewith1 = System.BitConverter.ToString(Encoding.UTF8.GetBytes(replacewith));
            s = s.Replace(replace1, replacewith1);

            s = s.Replace("-", "");

            int NumberChars = s.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);

            return bytes;
        }

        /// <summary>
        /// Extracts the value after the first "lang=" in the Cookie header, ending at the next ';'
        /// or the end: "theme=x; lang=fr; a=b" gives "fr". A null or empty cookie, no "lang=", or
        /// an empty value returns null, and the caller then uses "default".
        /// </summary>
        private string GetRequestLanguage(string cookie)
        {
            // check for a lang= cookie value in the request

            if (!string.IsNullOrEmpty(cookie))
            {
                string lang = "";

                // see if there is a lang  cookie value
                int iLangPos = cookie.IndexOf("lang=");
                if (iLangPos == -1)
                {
                    return null;
                }

                int iLangPosEnd = cookie.IndexOf(";", iLangPos);

                if (iLangPosEnd != -1)
                {
                    // Offset 5 skips the "lang=" text itself, so the length is the span between it
                    // and the semicolon.
                    lang = cookie.Substring(iLangPos + 5, iLangPosEnd - (iLangPos + 5));
                }
                else
                {
                    lang = cookie.Substring(iLangPos + 5);
                }

                if (string.IsNullOrEmpty(lang))
                {
                    return null;
                }

                return lang;
            }

            return null;
        }

        /// <summary>
        /// Parses the string to the CRLF endpoint.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        private string ParseToEol(string source, int pos)
        {
            // Returns the text before the first CRLF; endPos is measured from the start and used
            // as the length, so with pos 0, the only value ProcessRequest passes, "GET /
            // HTTP/1.1\r\nHost: x" gives "GET / HTTP/1.1". Empty input, no CRLF, or a CRLF at
            // index 0 returns null.
            if (source.Length > 0)
            {
                var endPos = source.IndexOf("\r\n", StringComparison.CurrentCulture);

                if (endPos > 0)
                {
                    return source.Substring(pos, endPos);
                }
            }
            return null;
        }


        /// <summary>
        /// Processes incoming request.
        /// </summary>
        /// <param name="socket">Socket.</param>
        /// <returns><c>true</c>, if normal exit is expected, <c>false</c> otherwise.</returns>
        public async Task<bool> ProcessRequest(ITcpClient socket)
        {
            string request;
            bool normalExitProcessRequest = true;

            // The using disposes the client on every exit, including the early return after a
            // cache hit, so each connection carries exactly one request and reply.
            using (socket)
            {
                var requestResult = await RequestFunc(socket);
                request = requestResult;

                _logger.LogInfo(LogLevel.Verbose, () => request);

                var action = ParseToEol(request, 0);
                // Both the request line and a blank line ending the headers are needed; an empty
                // read or a partial header block goes to the error branch at the bottom.
                int headerEndPos = request.IndexOf("\r\n\r\n", StringComparison.CurrentCulture);
                if (action != null && headerEndPos > 0)
                {
                    // Takes the text between the request line and the blank line and splits on CR
                    // and LF with empty entries removed, so each header becomes one entry.
                    string[] headerlines = request.Substring(action.Length, headerEndPos - action.Length).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    Dictionary<string, string> headerMap = new Dictionary<string, string>();

                    if (headerlines != null)
                    {
                        foreach (var line in headerlines)
                        {

                            int pos = line.IndexOf(": ", StringComparison.CurrentCulture);
                            if (pos > 0)
                            {
                                // Splits at the first ": "; keys keep the client's casing, so the
                                // later lookups of "Cookie", "Content-Length" and "Content-Type"
                                // need that exact spelling, and a repeated header name makes Add
                                // throw.
                                headerMap.Add(line.Substring(0, pos), line.Substring(pos + 2));
                            }
                        }
                    }

                    // The request line must split on spaces into exactly three parts: method,
                    // resource and protocol version.
                    string[] actions = action.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // GET <resource> HTTP/1.x	
                    if (actions.Length == 3)
                    {
                        string operation = actions[0].ToUpper();
                        string resource = actions[1];
                        IHttpResponseMessage resp = null;
                        bool shouldCache = false;
                        string cookie = "";
                        // TryGetValue leaves cookie null when the header is absent, which
                        // GetRequestLanguage handles as no language.
                        headerMap.TryGetValue("Cookie", out cookie);
                        string language = GetRequestLanguage(cookie) ?? "default";
                        // With Windows path rules, model "M", no lang cookie and resource
                        // "/img/a.png" give folder "M\\default\\img" and file "a.png"; for "/" the
                        // directory part is skipped and the file name is empty.
                        string cachePath = _device.ModelName + "\\" + language + (resource.Equals("/") ? "" : Path.GetDirectoryName(resource));
                        string cacheFileName = Path.GetFileName(resource);
                        if (operation == "GET")
                        {
                            // A resource must both have a cacheable suffix and pass the ".."
                            // check; the same flag later decides whether the reply is written to
                            // the cache.
                            shouldCache = ShouldCache(resource) && IsInsideCacheFolder(cachePath, cacheFileName);

                            if (shouldCache)
                            {
                                var localFolder = await _fileSystem.GetLocalStorageFolderAsync();
                                if (localFolder != null)
                                {
                                    // OpenIfExists reuses the folder chain built by earlier
                                    // replies, creating it on the first request.
                                    localFolder = await localFolder.CreateFolderAsync(cachePath, JStorageCreationCollisionOption.OpenIfExists);

                                    try
                                    {
                                        // The ".hdr" file holds the header block sent earlier and
                                        // the bare-named file holds the body; if either cannot be
                                        // opened, the exception is logged below and the request is
                                        // forwarded to the device instead.
                                        var headerFile = await localFolder.GetFileAsync(cacheFileName + ".hdr");
                                        var contentFIle = await localFolder.GetFileAsync(cacheFileName);
                                        var output = socket.GetStream();
                                        using (var headerStream = await headerFile.OpenAsync(JStorageFileAccess.ReadWrite))
                                        {
                                            using (var contentStream = await contentFIle.OpenAsync(JStorageFileAccess.ReadWrite))
                                            {
                                                var socketWriter = new StreamWriter(output);
                                                // Header then body are copied back-to-back to the
                                                // socket, reproducing the earlier reply byte for
                                                // byte without contacting the device.
                                                await StreamData(headerStream, socketWriter);
                                                await StreamData(contentStream, socketWriter);
                                                return true;
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _logger.LogInfo(LogLevel.Error, () => "Exception: " + e.Message);
                                    }
                                }
                            }

                            try
                            {
                                // Headers from this request are applied to the shared provider
                                // before each forward.
                                InitializeHttpProvider(headerMap);
                                resp = await _httpProvider.GetAsync(resource);
                                // On that specific error HResult, the first response is disposed
                                // and the same GET is repeated once on the UI thread; any other
                                // error is returned as is.
                                if (resp != null && resp.LastError != null && resp.LastError.HResult == unchecked((int)0x80070490))
                                {
                                    resp.Dispose();

                                    await AsyncUiContext.Default.ExecuteOnUiThread(async () => {
                                        resp = await _httpProvider.GetAsync(resource);
                                    });
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.LogInfo(LogLevel.Error, () => "Exception during GetAsync: " + e.Message);

                                // Clearing resp makes the null check below log the failure and
                                // send nothing, so the client sees the connection close.
                                resp?.Dispose();
                                resp = null;
                            }
                        }
                        else
                        {
                            // Every method other than GET comes here, but only PUT, POST and PATCH
                            // produce a response; any other verb leaves resp null and gets no
                            // reply.
                            InitializeHttpProvider(headerMap);
                            // The body starts after the four-character blank-line separator.
                            string reqContent = request.Substring(headerEndPos + 4);

                            // Keeps reading while the body's UTF-8 byte count is below
                            // Content-Length: with 10000 declared and 4000 bytes in the first
                            // burst, reads repeat until at least 10000 arrive or a read comes back
                            // empty.
                            while (headerMap.ContainsKey("Content-Length")
                            && Convert.ToUInt32(headerMap["Content-Length"]) is var contentLen
                            && Encoding.UTF8.GetByteCount(reqContent) < contentLen)
                            {
                                var more = await RequestFunc(socket);
                                if (string.IsNullOrEmpty(more))
                                {
                                    break;
                                }

                                _logger.LogInfo(LogLevel.Verbose, () => more);

                                reqContent += more;
                            }
                            // The client's Content-Type is passed on to the content object;
                            // without one the provider's default applies.
                            string contentType = headerMap.ContainsKey("Content-Type") ? headerMap["Content-Type"] : null;

                            switch (operation)
                            {
                                case "PUT":
                                    resp = await PerformPut(resource, reqContent, contentType);
                                    break;

                                case "POST":
                                    resp = await PerformPost(resource, reqContent, contentType);
                                    break;

                                case "PATCH":
                                    resp = await PerformPatch(resource, reqContent, contentType);
                                    break;
                            }
                        }

                        // With no response, nothing is written; the socket is closed by the using
                        // and the method still returns true.
                        if (resp == null)
                        {
                            _logger.LogInfo(LogLevel.Error, "Unexpected null values for resp variable: Cannot compose reply message.");
                        }
                        else
                        {
                            // The response is disposed once the reply has been written, or after a
                            // failure while building it.
                            using (resp)
                            {
                                // A response without content gets no reply at all, and the method
                                // returns true.
                                if (resp.Content != null)
                                {
                                    try
                                    {
                                        // The status line always says HTTP/1.1 and takes code and
                                        // reason from the device response.
                                        String reply = "HTTP/1.1 " + resp.StatusCode + " " + resp.ReasonPhrase + "\r\n";

                                        byte[] respByte = await resp.Content.ReadAsByteArrayAsync();

                                        // Gzip is a known content encoding, we need to decompress and then strip the echoed header
                                        bool isGzip = false;

                                        // Each byte is converted to the char with the same code,
                                        // so this string is a byte-for-byte view of the
                                        // still-encoded body.
                                        ResponseString = new string(respByte.Select(Convert.ToChar).ToArray());

                                        // Content headers are copied except gzip encoding, which
                                        // is flagged because the body will be decoded, and length
                                        // and freshness headers, which are dropped or rebuilt
                                        // below.
                                        foreach (var kvp in resp.Content.Headers)
                                        {
                                            switch (kvp.Key)
                                            {
                                                case "Content-Encoding":
                                                    if (kvp.Value.Contains("gzip"))
                                                    {
                                                        isGzip = true;
                                                    }
                                                    else
                                                    {
                                                        reply += kvp.Key + ": " + kvp.Value + "\r\n";
                                                    }
                                                    break;
                                                // gzip compression is decodedin case its gzipped
                                                case "Content-Length":
                                                    // Content-Length would be computed at the ProxyServer after response has been Gzip decoded
                                                    break;
                                                case "Last-Modified":
                                                    // remove last modified headers, don't want 304 not modified responses
                                                    break;
                                                case "Expires":
                                                    // remove
                                                    break;
                                                default:
                                                    reply += kvp.Key + ": " + kvp.Value + "\r\n";
                                                    break;
                                            }
                                        }


                                        // Transfer, caching, connection, ETag and length headers
                                        // from the device are dropped because the proxy sends an
                                        // unchunked body with its own Content-Length,
                                        // Cache-Control and Connection lines.
                                        foreach (var kvphdr in resp.Headers)
                                        {
                                            switch (kvphdr.Key)
                                            {
                                                case "Transfer-Encoding":
                                                case "Cache-Control":
                                                case "Connection":
                                                case "ETag":
                                                case "Content-Length":
                                                    break;
                                                case "Content-Encoding":
                                                    if (kvphdr.Value.Contains("gzip"))
                                                    {
                                                        isGzip = true;
                                                    }
                                                    break;
                                                default:
                                                    reply += kvphdr.Key + ": " + kvphdr.Value + "\r\n";
                                                    break;
                                            }
                                        }
                                        if (isGzip)
                                        {
                                            // If decoding fails, GzipDecompress returns the
                                            // original bytes, and those are sent with their own
                                            // length.
                                            respByte = GzipDecompress(respByte);
                                        }
                                        // Script bodies have every "WindowOpen('" prefixed with an
                                        // absolute http URL for the device: the network IP when
                                        // connected, else the USB discovery address, else left
                                        // unchanged.
                                        if (resource.EndsWith(".js", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            if (_device.IsNetworkConnected && !string.IsNullOrEmpty(_device.IpAddress))
                                            {
                                                respByte = ReplaceBytes(respByte, "WindowOpen('", "WindowOpen('http://" + _device.IpAddress + "/");
                                            }
                                            else
                                            {
                                                if (!string.IsNullOrEmpty(_device.Discovery.Usb.Address))
                                                {
                                                    respByte = ReplaceBytes(respByte, "WindowOpen('", "WindowOpen('http://" + _device.Discovery.Usb.Address + "/");
                                                }
                                            }
                                        }
                                        // Length is taken after decoding and rewriting, so it
                                        // matches the bytes actually sent; an empty body gets no
                                        // Content-Length line.
                                        if ((respByte != null) && (respByte.Length != 0))
                                        {
                                            reply += "Content-Length: " + respByte.Length + "\r\n";
                                        }

                                        reply += "Cache-Control: no-cache\r\n";
                                        reply += "Connection: Keep-Alive\r\n";
                                        // The blank line ends the header block; the same bytes are
                                        // later stored as the cached ".hdr" file.
                                        reply += "\r\n";

                                        _logger.LogInfo(LogLevel.Verbose, () => reply);

                                        byte[] replybytes = Encoding.UTF8.GetBytes(reply);

                                        Stream output = socket.GetStream();

                                        await output.WriteAsync(replybytes, 0, replybytes.Length);

                                        // If there was content, return it
                                        await output.WriteAsync(respByte, 0, respByte.Length);

                                        await output.FlushAsync();

                                        // The cache is written only after the client has been
                                        // served, and both files are replaced each time, so a
                                        // later hit replays the decoded, rewritten reply with its
                                        // recomputed length.
                                        if (shouldCache)
                                        {
                                            var localFolder = await _fileSystem.GetLocalStorageFolderAsync();
                                            if (localFolder != null)
                                            {
                                                localFolder = await localFolder.CreateFolderAsync(cachePath, JStorageCreationCollisionOption.OpenIfExists);

                                                // Here the variable contentFIle is the ".hdr" file
                                                // and headerFile is the body file; the writes below
                                                // match that, with the header bytes going to ".hdr"
                                                // and the body to the bare name.
                                                var contentFIle = await localFolder.CreateFileAsync(cacheFileName + ".hdr", JStorageCreationCollisionOption.ReplaceExisting);
                                                var headerFile = await localFolder.CreateFileAsync(cacheFileName, JStorageCreationCollisionOption.ReplaceExisting);
                                                if (contentFIle != null && headerFile != null)
                                                {
                                                    using (var headerStream = await contentFIle.OpenAsync(JStorageFileAccess.ReadWrite))
                                                    {
                                                        await headerStream.WriteAsync(replybytes, 0, replybytes.Length);
                                                        headerStream.Flush();
                                                    }
                                                    using (var contentStream = await headerFile.OpenAsync(JStorageFileAccess.ReadWrite))
                                                    {
                                                        await contentStream.WriteAsync(respByte, 0, respByte.Length);
                                                        contentStream.Flush();
                                                    }

                                                }
                                            }
                                        }
                                        return true; // exit

                                    }
                                    catch (Exception e)
                                    {
                                        // Failures while building or sending the reply are logged
                                        // only; the method still returns true with whatever had
                                        // been written.
                                        _logger.LogException("EwsProxyServer.ProcessRequest", e);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A request line without exactly three parts counts as an abnormal exit.
                        _logger.LogInfo(LogLevel.Error, "Error parsing request");
                        normalExitProcessRequest = false;
                    }
                }
                else
                {
                    // either end of stream detection, or parse error
                    _logger.LogInfo(LogLevel.Error, "Error parsing request");

                    // detect SSL/https request from browser and call back host if registered.
                    // this is a hack for the case where IOT is opened since the platform is not issuing DEVICE_CHANGE
                    // on IOT platform plug events as required
                    if (request.Length > 6 && request[0] == 22 && request[5] == 0x01)
                    {
                        // Handlers run synchronously on this request's pool task before the socket
                        // is disposed.
                        ReceivedHttpsRequest?.Invoke(this, EventArgs.Empty);
                    }
                    normalExitProcessRequest = false;
                }
            }
            // False only when parsing failed; served requests and requests that got no reply both
            // return true.
            return normalExitProcessRequest;
        }

        /// <summary>
        /// Decompress gzip content
        /// </summary>
        /// <param name="respByte">compressed content</param>
        /// <returns>Decompressed content</returns>
        private byte[] GzipDecompress(byte[] respByte)
        {
            // Decompresses the whole buffer in memory; CopyTo reads the gzip stream to its end.
            // Any exception is logged and the input is returned unchanged, so a body labelled gzip
            // but not compressed passes through as is.
            try
            {
                using (var stream = new MemoryStream(respByte))
                using (var gz = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress, leaveOpen: true))
                using (var output = new MemoryStream())
                {
                    gz.CopyTo(output);
                    // This prevents data truncation, copy does not guarantee return of all the data
                    return output.ToArray(); // decompress all
                }
            }
            catch (Exception e)
            {
                _logger.LogException("Exception in Gzip decompression", e);
            }
            return respByte; //return the raw data
        }

        /// <summary>
        /// Reconfigures the shared provider for the device before each forward: device identity,
        /// port 80, a 30-second timeout and no Expect: 100-continue. It then copies client headers
        /// except conditional ones, Content-Length and x-auth-quiet-fail, compared
        /// case-insensitively, and sets Host last.
        /// </summary>
        private void InitializeHttpProvider(Dictionary<string, string> headerMap)
        {
            var deviceInfo = new DeviceInfo
            {
                IpAddress = _device.IpAddress,
                HostName = _device.HostName,
                WinUsbDeviceInstancePath = _device.WinUsbDeviceInstancePath
            };

            _httpProvider.InitializeProtocolCapability(deviceInfo);

            _httpProvider.Port = 80;
            _httpProvider.Timeout = new TimeSpan(0, 0, 30);

            _httpProvider.ExpectContinueHeader = false;

            foreach (var kvp in headerMap)
            {
                try
                {
                    String sKeyName = kvp.Key.ToLower();

                    if ((!sKeyName.Equals("if-modified-since") &&
                         (!sKeyName.Equals("if-none-match")) &&
                         (!sKeyName.Equals("content-length") && 
                         (!sKeyName.Equals("x-auth-quiet-fail")))))
                    {
                        // A header the provider rejects is logged and skipped, so one bad header
                        // does not stop the rest from being copied.
                        _httpProvider.AddDefaultRequestHeader(kvp.Key, kvp.Value);
                    }
                }
                catch (Exception e)
                {

                    _logger?.LogException("", e);
                }
            }

            // Host names this proxy on loopback rather than the device.
            _httpProvider.AddDefaultRequestHeader("Host", String.Format("localhost:{0}", PROXYPORT));
        }

        /// <summary>
        /// Sends the body as string content with the client's content type; only cancellation is
        /// caught, which leaves resp null. On the retry HResult, the call repeats once on the UI
        /// thread with retry disabled, building fresh content because the first was already
        /// disposed.
        /// </summary>
        private async Task<IHttpResponseMessage> PerformPut(string resource, string reqContent, string contentType = null, bool bRetryOnUiThread = true)
        {
            IHttpResponseMessage resp = null;

            using (var httpContent = _httpProvider.CreateContent(reqContent))
            {
                if (contentType != null)
                {
                    httpContent.ContentTypeHeader = contentType;
                }

                try
                {
                    resp = await _httpProvider.PutAsync(resource, httpContent);
                }
                catch (OperationCanceledException e)
                {
                    _logger?.LogException("", e);
                }
            }

            if (bRetryOnUiThread)
            {
                if (resp?.LastError != null && resp.LastError.HResult == unchecked((int)0x80070490))
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(async () => {
                        resp = await PerformPut(resource, reqContent, contentType, false);
                    });
                }
            }

            return resp;
        }

        /// <summary>
        /// Same sequence as PerformPut, using PatchAsync: a single PATCH, cancellation logged, and
        /// at most one UI-thread retry on the same HResult.
        /// </summary>
        private async Task<IHttpResponseMessage> PerformPatch(string resource, string reqContent, string contentType = null, bool bRetryOnUiThread = true)
        {
            IHttpResponseMessage resp = null;

            using (var httpContent = _httpProvider.CreateContent(reqContent))
            {
                if (contentType != null)
                {
                    httpContent.ContentTypeHeader = contentType;
                }

                try
                {
                    resp = await _httpProvider.PatchAsync(resource, httpContent);
                }
                catch (OperationCanceledException e)
                {
                    _logger?.LogException("", e);
                }
            }

            if (bRetryOnUiThread)
            {
                if (resp?.LastError != null && resp.LastError.HResult == unchecked((int)0x80070490))
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(async () => {
                        resp = await PerformPatch(resource, reqContent, contentType, false);
                    });
                }
            }

            return resp;
        }

        /// <summary>
        /// Same send-and-retry sequence as PerformPut, using PostAsync, plus handling of a 303 "See
        /// Other" reply; a 303 is never retried.
        /// </summary>
        private async Task<IHttpResponseMessage> PerformPost(string resource, string reqContent, string contentType = null, bool bRetryOnUiThread = true)
        {
            IHttpResponseMessage resp = null;

            using (var httpContent = _httpProvider.CreateContent(reqContent))
            {
                if (contentType != null)
                {
                    httpContent.ContentTypeHeader = contentType;
                }

                try
                {
                    resp = await _httpProvider.PostAsync(resource, httpContent);
                }
                catch (OperationCanceledException e)
                {
                    _logger?.LogException("", e);
                }
            }

            // If printer responds with 303 "See Other" and a 'Location' URI.
            // Follow the provided 'Location' URI and save the returned contents to the desktop 
            // as an XML file under the provided file name in the 'Location' URI. 
            if (resp != null)
            {
                // When the Location file name ends in exactly ".xml", resp is replaced by the GET
                // of that URI, so the client receives the followed resource; for any other name,
                // the 303 itself is relayed.
                if (resp.StatusCode == 303 && resp.LocationHeader != null) // "See Other"
                {
                    Uri uri = resp.LocationHeader;
                    // Takes the last path segment of the whole URI string: a Location ending in
                    // "/x/report.xml" gives "report.xml", used as the suggested save name.
                    string otherResourceName = Path.GetFileName(uri.ToString());

                    // Filter for .xml endings.
                    if (Path.GetExtension(otherResourceName) == ".xml")
                    {
                        try
                        {
                            resp = await _httpProvider.GetAsync(uri);
                            if (resp != null)
                            {
                                if (resp.IsSuccessStatusCode && resp.Content != null)
                                {
                                    var text = await resp.Content.ReadAsByteArrayAsync();
                                    // A save picker is shown only for a successful response with
                                    // content; if the user cancels and no file comes back, nothing
                                    // is written but the response is still relayed.
                                    var xmlFile = await _fileSystem.CreateFilePicker("").PickSave(otherResourceName, new List<string> { "txt" });
                                    if (xmlFile != null)
                                    {
                                        using (var xmlFileStream = await xmlFile.OpenAsync(JStorageFileAccess.ReadWrite))
                                        {
                                            await xmlFileStream.WriteAsync(text, 0, text.Length);
                                            xmlFileStream.Flush();
                                        }
                                    }
                                }
                            }
                        }
                        catch (OperationCanceledException e)
                        {
                            _logger?.LogException("", e);
                        }
                    }
                }
                else if (bRetryOnUiThread)
                {
                    // Only non-303 replies reach this retry, and only when the retry flag is still
                    // set.
                    if (resp.LastError?.HResult == unchecked((int)0x80070490))
                    {
                        await AsyncUiContext.Default.ExecuteOnUiThread(async () =>
                        {
                            resp = await PerformPost(resource, reqContent, contentType, false);
                        });
                    }
                }
            }

            return resp;

        }

        /// <summary>
        /// Adapts TcpListener to ITcpListener so a fake listener can be passed to the constructor
        /// instead.
        /// </summary>
        private class TcpListenerFacade : ITcpListener
        {
            private readonly TcpListener _backObject;

            private TcpListenerFacade(TcpListener listener)
            {
                _backObject = listener;
            }

            public static TcpListenerFacade Create(TcpListener listener)
            {
                return new TcpListenerFacade(listener);
            }

            public void Start()
            {
                _backObject.Start();
            }

            public void Stop()
            {
                _backObject.Stop();
            }

            public async Task<ITcpClient> AcceptSocketAsync()
            {
                try
                {
                    var res = await _backObject.AcceptSocketAsync();
                    // The accepted Socket is wrapped in a TcpClient so GetStream can hand out a
                    // NetworkStream for it.
                    return TcpClientFacade.Create(new TcpClient {Client = res});
                }
                catch (ObjectDisposedException)
                {
                    // An accept that ends because the listener was disposed yields null, which
                    // ListenerOnConnectionReceived ignores.
                    return null;
                }
            }
        }

        /// <summary>
        /// Adapts TcpClient to ITcpClient; Dispose closes the client and its socket, which the
        /// using in ProcessRequest relies on to end each connection.
        /// </summary>
        private class TcpClientFacade : ITcpClient
        {
            private readonly TcpClient _backObject;

            private TcpClientFacade(TcpClient socket)
            {
                _backObject = socket;
            }

            public void Dispose()
            {
                _backObject.Dispose();
            }

            public Stream GetStream()
            {
                return _backObject.GetStream();
            }

            public static TcpClientFacade Create(TcpClient socket)
            {
                return new TcpClientFacade(socket);
            }
        }

        /// <summary>
        /// The only socket operations the proxy needs: a byte stream for reading and writing, and
        /// disposal to close the connection.
        /// </summary>
        public interface ITcpClient : IDisposable
        {
            Stream GetStream();
        }
        
        /// <summary>
        /// Start and Stop bracket the proxy's lifetime, and AcceptSocketAsync returns null when the
        /// accept cannot complete because the listener was disposed.
        /// </summary>
        public interface ITcpListener
        {
            void Start();
            void Stop();

            Task<ITcpClient> AcceptSocketAsync();
        }
    }
}
