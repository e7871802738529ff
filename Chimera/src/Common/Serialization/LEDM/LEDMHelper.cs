using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Chimera.APIHelper;
using Chimera.Common.Serialization.SoapScan;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.Logger;

namespace Chimera.Common.Serialization.LEDM
{
    /// <summary>
    /// Sends LEDM and eSCL requests to one device over HTTP (HTTPS when IsSecure) and maps the XML
    /// bodies to and from the serialization types. The manifest and resource names say which
    /// device resource a request is for; the request goes to the path given with them.
    /// </summary>
    public class LEDMHelper
    {
        private const string XmlContentType = "text/xml";

        private readonly string _host;
        private readonly int _port;
        private readonly object _ctsLock = new object();
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private int _lastHttpStatusCode;

        /// <summary>
        /// The device address: an IPv4 or IPv6 address or host name, optionally with a port.
        /// </summary>
        public LEDMHelper(string address)
        {
            IPAddress ip;
            Uri uri;
            if (IPAddress.TryParse(address.Trim('[', ']'), out ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                _host = "[" + address.Trim('[', ']') + "]";
            }
            else if (Uri.TryCreate("http://" + address, UriKind.Absolute, out uri))
            {
                _host = uri.Host;
                _port = uri.IsDefaultPort ? 0 : uri.Port;
            }
            else
            {
                _host = address;
            }
        }

        public bool IsSecure { get; set; }

        /// <summary>
        /// Prefixes written on the request bodies.
        /// </summary>
        public XmlSerializerNamespaces Serns { get; } = new XmlSerializerNamespaces();

        /// <summary>
        /// Status code of the last reply, 0 when the last request got none.
        /// </summary>
        public int GetLastHttpStatusCode()
        {
            return _lastHttpStatusCode;
        }

        /// <summary>
        /// Sends the request and reads the reply body as responseType. A reply that is not a
        /// success, or whose body does not read as that type, gives null when nullOnFailure is set
        /// and throws otherwise; so does a request that fails outright. A detached request is not
        /// stopped by Cancel().
        /// </summary>
        public async Task<object> PerformLEDM(string method, Type responseType, object request, Type requestType,
            string manifest, string resource, string uri, int timeout, bool nullOnFailure,
            CancellationTokenSource cts = null, bool detached = false)
        {
            using (new Logging(this, nameof(PerformLEDM)))
            {
                try
                {
                    using (var response = await LEDMRequest(method, manifest, resource, uri, request, requestType, timeout, cts, detached))
                    {
                        if (!IsSuccess(response))
                        {
                            throw new WebException(string.Format("{0} {1} answered {2}", method, uri, _lastHttpStatusCode));
                        }
                        if (responseType == null)
                        {
                            return null;
                        }
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            return new XmlSerializer(responseType).Deserialize(stream);
                        }
                    }
                }
                catch (Exception e) when (nullOnFailure)
                {
                    Logging.WriteException(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends the request and returns the whole reply body, or null when the request failed or
        /// the reply is not a success.
        /// </summary>
        public async Task<Stream> PerformLEDMAsStream(string method, object request, Type requestType,
            string manifest, string resource, string uri, int timeout, CancellationTokenSource cts)
        {
            using (new Logging(this, nameof(PerformLEDMAsStream)))
            {
                try
                {
                    using (var response = await LEDMRequest(method, manifest, resource, uri, request, requestType, timeout, cts))
                    {
                        if (!IsSuccess(response))
                        {
                            return null;
                        }
                        var body = new MemoryStream();
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            await stream.CopyToAsync(body);
                        }
                        body.Seek(0, SeekOrigin.Begin);
                        return body;
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Sends one request, with the request object written as XML when there is one, and hands
        /// back the reply for the caller to read and dispose.
        /// </summary>
        public async Task<IHttpResponseMessage> LEDMRequest(string method, string manifest, string resource, string uri,
            object request, Type requestType, int timeout, CancellationTokenSource cts = null, bool detached = false)
        {
            using (new Logging(this, nameof(LEDMRequest)))
            {
                _lastHttpStatusCode = 0;
                string path = uri;
                Uri absolute;
                if (Uri.TryCreate(uri, UriKind.Absolute, out absolute) && (absolute.Scheme == "http" || absolute.Scheme == "https"))
                {
                    path = absolute.PathAndQuery;
                }
                Logging.Write("{0} {1} ({2} {3})", method, path, manifest, resource);

                CancellationTokenSource linked;
                lock (_ctsLock)
                {
                    linked = detached
                        ? CancellationTokenSource.CreateLinkedTokenSource(cts?.Token ?? CancellationToken.None)
                        : CancellationTokenSource.CreateLinkedTokenSource(_cts.Token, cts?.Token ?? CancellationToken.None);
                }

                int port = _port != 0 ? _port : (IsSecure ? 443 : 80);
                var span = TimeSpan.FromMilliseconds(timeout);
                using (linked)
                using (IHttpProvider http = SoapBase.ApiHelper.CreateHttpClient(_host, port, span))
                {
                    IHttpResponseMessage response;
                    switch (method)
                    {
                        case "GET":
                            response = await http.GetAsync(path, linked.Token, span);
                            break;
                        case "DELETE":
                            response = await http.DeleteAsync(new Uri(path, UriKind.Relative), linked.Token, span);
                            break;
                        case "PUT":
                        case "POST":
                            using (var content = http.CreateContent(Serialize(request, requestType)))
                            {
                                content.ContentTypeHeader = XmlContentType;
                                response = method == "PUT"
                                    ? await http.PutAsync(path, content, linked.Token, span)
                                    : await http.PostAsync(path, content, linked.Token, span);
                            }
                            break;
                        default:
                            throw new ArgumentException("Unsupported method " + method, nameof(method));
                    }
                    _lastHttpStatusCode = response?.StatusCode ?? 0;
                    return response;
                }
            }
        }

        /// <summary>
        /// Reads an element carried inside another document (such as the ScanJob of a Job) as the
        /// given type; null when there is no element.
        /// </summary>
        public object GetAnyElement(XmlElement element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            using (var reader = new XmlNodeReader(element))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        /// <summary>
        /// Stops the requests in flight that were not sent detached.
        /// </summary>
        protected Task Cancel()
        {
            lock (_ctsLock)
            {
                _cts.Cancel();
                _cts = new CancellationTokenSource();
            }
            return Task.CompletedTask;
        }

        private byte[] Serialize(object request, Type requestType)
        {
            if (request == null)
            {
                return new byte[0];
            }
            var serializer = new XmlSerializer(requestType ?? request.GetType());
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    serializer.Serialize(writer, request, Serns);
                }
                return stream.ToArray();
            }
        }

        private static bool IsSuccess(IHttpResponseMessage response)
        {
            return response != null && response.StatusCode >= 200 && response.StatusCode < 300;
        }
    }
}
