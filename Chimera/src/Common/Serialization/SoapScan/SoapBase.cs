/*
 * Serializes Envelope objects to UTF-8 XML and sends them either as a UDP multicast to the
 * WS-Discovery group address and port, or as an HTTP POST to the host and port parsed from the
 * service URL. While a post is in flight, SoapPost keeps a cancellation source in _cts, guarded by
 * _ctsLock. Cancel triggers that source and then waits for SoapPost's finally block to clear it.
 * Replies are read back through DeserializeResponseEnvelope, and ProcessSoapFault maps a fault
 * subcode onto SoapError. The URL must be set through url_ before SoapPost, because that setter is
 * what fills _address and _port.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Chimera.Common.Serialization.WsDiscovery;
using Chimera.APIHelper;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Http;

namespace Chimera.Common.Serialization.SoapScan {
    /// <summary>
    /// This is the base class for sending Soap queries.
    /// </summary>
    public class SoapBase {
        protected Guid guid_ = Guid.NewGuid();
        /// <summary>
        /// The helper is static, so assigning ApiHelper changes the HTTP client factory used by
        /// every SoapBase instance, not just this one.
        /// </summary>
        private static IAPIHelper apiHelper = APIHelperInstance.Instance;
        /// <summary>
        /// Non-null only while a SoapPost is between creating its token and finishing PostAsync;
        /// always read and written under _ctsLock.
        /// </summary>
        private CancellationTokenSource _cts;
        private object _ctsLock = new object();        

        /// <summary>
        /// This is the error returned 
        /// </summary>
        public enum SoapError {
            Ok, InvalidSoapScanError, ClientErrorJobIdNotFound, ClientErrorNoImagesAvailable,
            ClientErrorJobCancelled, ServerErrorNotAcceptingJobs 
        };

        protected SoapError lastError;

        public Guid guid {
            get { return guid_; }
        }               

        public static IAPIHelper ApiHelper {
            get {
                return apiHelper;
            }

            set {
                apiHelper = value;
            }
        }

        public bool IsSecure {
            get; set;
        }

        /// <summary>
        /// Parameterless constructor which must be provided for deseriialzation (?)
        /// </summary>
        protected SoapBase() {
        }
        /// <summary>
        /// Constructor which takes an IP address and forms the SOAP address
        /// </summary>
        /// <param name="url">This is the URL for this service</param>
        public SoapBase( string url ) {
            url_ = url;
        }

        protected string _url;
        protected string _address;
        protected int _port;

        /// <summary>
        /// string representing the URL of the service in the form http://ipaddr[:port]
        /// </summary>
        /// <value>url_</value>
        protected string url_ {
            get { return _url; }
            set {
                // The stored URL has its brackets stripped, but host and port are parsed from the
                // unmodified value. If parsing fails, _address and _port keep whatever values they
                // had before, which is null and 0 on a new instance.
                _url = value.Replace("[","").Replace("]","");
                Uri uri;
                if (Uri.TryCreate(value, UriKind.Absolute, out uri)) {
                    _address = uri.Host;
                    _port = uri.Port;
                }
            }
        }
            

        /// <summary>
        /// Cancels the post currently in flight, if there is one, and waits for it to unwind; it
        /// returns at once when _cts is null.
        /// </summary>
        protected async Task Cancel() {
            using (new Logging(this, "Cancel")) {
                bool canceled = false;
                lock (_ctsLock) {
                    if (_cts != null) {
                        _cts.Cancel();
                        canceled = true;
                    }
                }

                if (canceled) {
                    // Polls every 10 ms for up to 5000 ms until SoapPost's finally block sets _cts
                    // to null, then returns even if the post has not finished. The tick
                    // subtraction wraps in unchecked int arithmetic, so the elapsed time stays
                    // correct across a TickCount rollover.
                    int startTick = Environment.TickCount;
                    do {
                        lock(_ctsLock) {
                            if (_cts == null) {
                                break;
                            }
                        }
                        await Task.Delay(10);
                    } while ((Environment.TickCount - startTick) < 5000);
                }
            }
        }

        protected string wsdiscoHostName = "239.255.255.250";
        /// <summary>
        /// 3702 is the WS-Discovery port that pairs with the multicast group address above.
        /// </summary>
        private readonly int discoPort_ = 3702;

        /// <summary>
        /// Passed to every Serialize call, so namespace prefixes added here by derived classes
        /// appear in both multicast and posted envelopes.
        /// </summary>
        protected XmlSerializerNamespaces serns = new XmlSerializerNamespaces();

        protected Task<int> SoapMulticast(Envelope env, IUdpClient server) {
            using (new Logging(this, "SoapMulticast")) {
                // serialize
                try {
                    var serializer = XmlSerializer.FromTypes(new[] { typeof(Envelope) })[0];
                    // UTF8Encoding(false) leaves out the byte-order mark, so the datagram begins
                    // directly with the XML.
                    var writeroptions = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
                    using (var memStream = new MemoryStream()) {
                        using (var xmlBodyWriter = XmlWriter.Create(memStream, writeroptions)) {
                            serializer.Serialize(xmlBodyWriter, env, this.serns);
                            xmlBodyWriter.Flush();
                        }

                        memStream.Seek(0, SeekOrigin.Begin);
                        byte[] messageBytes = memStream.ToArray();

                        // The send task is returned without being awaited, so only exceptions
                        // thrown while serializing or starting the send reach the catch below.
                        return server.SendAsync(messageBytes, messageBytes.Length, wsdiscoHostName, discoPort_);
                    }
                } catch (Exception ex) {
                    Logging.WriteException(ex);
                }
                // Reached only after a caught exception; the caller receives a completed task with
                // 0 bytes sent.
                return Task.FromResult(0);
            }
        }

        public const string CONTENT_TYPEHEADER_SOAP_XML = "application/soap+xml; charset=utf-8";

        /// <summary>
        /// Send an HTTP request to the stored target address
        /// </summary>
        /// <param name="env">Envelope to send</param>
        ///  <param name="cts">External cancellation source to cancel this request.</param>
        /// <returns>IHttpResponseMessage corresponding to the HTTP reply to this SOAP request</returns>
        public async Task<IHttpResponseMessage> SoapPost(Envelope env, int timeout, CancellationTokenSource cts = null) {
            using (new Logging(this, "SoapPost")) {
                string soapEnvelope = "";
                using (var stream = new MemoryStream()) {
                    try {
                        var serializer = new XmlSerializer(typeof(Envelope));
                        var writeroptions = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
                        using (var xmlBodyWriter = XmlWriter.Create(stream, writeroptions)) {
                            serializer.Serialize(xmlBodyWriter, env, this.serns);
                            xmlBodyWriter.Flush();
                        }
                        stream.Seek(0, SeekOrigin.Begin);
                        soapEnvelope = Encoding.UTF8.GetString(stream.ToArray(), 0, (int)stream.Length);
                    } catch (Exception ex) {
                            Logging.WriteException(ex);
                    }
                }

                IHttpResponseMessage response = null;
                // A new client is created for every call with a five-minute client-level limit;
                // the shorter per-request timeout is passed to PostAsync separately.
                using (IHttpProvider http = ApiHelper.CreateHttpClient(_address, _port, TimeSpan.FromMinutes(5))) {
                    using (var content = http.CreateContent(Encoding.UTF8.GetBytes(soapEnvelope))) {
                        content.ContentTypeHeader = CONTENT_TYPEHEADER_SOAP_XML;
                        CancellationTokenSource linkedTokenSource = null;
                        CancellationToken cancellationToken;
                        lock (_ctsLock) {
                            // An existing source is reused instead of replaced, so one Cancel call
                            // cancels every post that is sharing it.
                            if (_cts == null) {
                                _cts = new CancellationTokenSource();
                            }
                            cancellationToken = _cts.Token;
                            if (cts != null) {
                                // The linked token fires when either the caller's source or this
                                // instance's Cancel is triggered.
                                linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken);
                                cancellationToken = linkedTokenSource.Token;
                            }
                        }

                        try {
                            response = await http.PostAsync("/", content, cancellationToken, TimeSpan.FromMilliseconds(timeout));
                        } finally {
                            // Clearing _cts here is the signal that ends Cancel's wait loop, so
                            // this must run whether PostAsync succeeds, throws or is cancelled.
                            lock (_ctsLock) {
                                _cts?.Dispose();
                                _cts = null;
                            }

                            linkedTokenSource?.Dispose();
                        }
                    }
                }
                if (response != null) {
                    Logging.WriteHttpResponse(response.StatusCode.ToString(), response.Headers?.ToString());
                }
                return response;
            }
        }

        /// <summary>
        /// Reads the whole body as text so it can be logged, then re-encodes it as UTF-8 into a
        /// seekable stream for the XmlSerializer. Malformed XML throws to the caller.
        /// </summary>
        protected async Task<Envelope> DeserializeResponseEnvelope(IHttpResponseMessage resp) {
            using (new Logging(this, "DeserializeResponseEnvelope")) {
                using (Stream s = await resp.Content.ReadAsStreamAsync()) {
                    XmlSerializer xmls = new XmlSerializer(typeof(Envelope));
                    using (MemoryStream ms = new MemoryStream()) {
                        // Convert the stream to a string, so we can pipe it into the IXVEVO.Jarvis.Logging module
                        string cs = new StreamReader(s).ReadToEnd();
                        Logging.WriteHttpContent(cs);
                        byte[] bytes = Encoding.UTF8.GetBytes(cs);
                        ms.Write(bytes, 0, bytes.Length);
                        ms.Seek(0, SeekOrigin.Begin);
                        return (Envelope)xmls.Deserialize(ms);
                    }
                }
            }
        }

        /// <summary>
        /// Returns Ok when there is no fault or the reply cannot be deserialized. Once a fault is
        /// seen the result becomes InvalidSoapScanError, so a fault with no Code or Subcode entry
        /// throws inside the try and still yields that value.
        /// </summary>
        protected async Task<SoapError> ProcessSoapFault(IHttpResponseMessage resp) {
            using (new Logging(this, "ProcessSoapFault")) {
                var ret = SoapError.Ok;
                try {
                    Envelope env = await DeserializeResponseEnvelope(resp);

                    if (env != null && env.body.SoapFault != null) {
                        ret = SoapError.InvalidSoapScanError;
                        var subcodeValue = env.body.SoapFault.Code[0].Subcode[0].Value;
                        Logging.Write("SoapFault = {0}", subcodeValue);
                        // Matching is by substring in enum declaration order, and a later match
                        // overwrites an earlier one. For example, "wscn:ClientErrorJobCancelled"
                        // contains "ClientErrorJobCancelled", so that value is returned; a subcode
                        // matching no name stays InvalidSoapScanError.
                        foreach (SoapError err in Enum.GetValues(typeof(SoapError))) {
                            if (subcodeValue.Contains(Enum.GetName(typeof(SoapError), err))) {
                                ret = err;
                            }
                        }
                    }
                } catch (Exception ex) {
                    Logging.WriteException(ex);
                }
                return ret;
            }
        }
    }
}
