/*
 * Fetches a device's WS-Transfer metadata over SOAP and fills in its identity fields and hosted
 * service endpoints. GetMetadata takes the host from the first transport address, posts a Get
 * addressed to the device's endpoint reference, and passes the body of a 200 response to
 * ParseMetaData. ParseMetaData reads the device-profile ThisDevice and Hosted elements into the
 * public properties and endpoints_.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Xml;
using System.Collections.Generic;

using IXVEVO.Jarvis.Logger;
using Chimera.Common;
using System.Threading.Tasks;
using Chimera.Common.Serialization.WsDiscovery;
using Chimera.Common.Serialization.SoapScan;
using IXVEVO.Jarvis.Http;

namespace Chimera.Discovery.WSDiscovery
{
    /// <summary>
    /// SOAP client for a single device's WS-Transfer metadata.
    /// </summary>
    public class WSTransferDevice : SoapBase
    {
        public string FirmwareVersion { get; set; }
        public string FriendlyName { get; set; }
        public string SerialNumber { get; set; }
        public string Address { get; set; }

        /// <summary>
        /// One From address per instance, reused in every Get it sends.
        /// </summary>
        readonly string from_ = "urn:uuid:" + System.Guid.NewGuid().ToString();

        /// <summary>
        /// Maps a Hosted service's Types text to its endpoint address. A later entry with the same
        /// Types text overwrites the earlier one.
        /// </summary>
        public Dictionary<string, string> endpoints_ = new Dictionary<string, string>();

        public WSTransferDevice() : base()
        {
            serns.Add("soap", "http://www.w3.org/2003/05/soap-envelope");
            serns.Add("wsa", "http://schemas.xmlsoap.org/ws/2004/08/addressing");
            serns.Add("sca", "http://schemas.microsoft.com/windows/2006/08/wdp/scan");
            serns.Add("wsdp", "http://schemas.xmlsoap.org/ws/2006/02/devprof");
            serns.Add("mex", "http://schemas.xmlsoap.org/ws/2004/09/mex");
        }

        /// <summary>
        /// Reads only the first ThisDevice element and the first Hosted element. Child elements it
        /// does not recognise are ignored, and properties whose element is absent keep their
        /// previous values.
        /// </summary>
        private void ParseMetaData(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);

            XmlNodeList xnl = doc.GetElementsByTagName("ThisDevice", "http://schemas.xmlsoap.org/ws/2006/02/devprof");
            if( xnl.Count > 0)
            {
                foreach( XmlNode x in xnl[0].ChildNodes)
                {
                    if (x.NodeType == XmlNodeType.Element)
                    {
                        switch (x.LocalName)
                        {
                            case "FriendlyName":
                                FriendlyName = x.InnerText;
                                break;
                            case "FirmwareVersion":
                                FirmwareVersion = x.InnerText;
                                break;
                            case "SerialNumber":
                                SerialNumber = x.InnerText;
                                break;
                        }
                    }
                }
            }

            xnl = doc.GetElementsByTagName("Hosted", "http://schemas.xmlsoap.org/ws/2006/02/devprof");
            if( xnl.Count > 0 )
            {
                //  WSDisocvery devices have only a single service, the scanner device.
                string address = null;
                string types = null;
                // Address and Types are collected in whichever order they appear. As soon as both
                // are non-empty the pair is stored and both are reset. For example, an
                // EndpointReference with Address A followed by Types T stores endpoints_[T] = A.
                foreach (XmlNode x in xnl[0].ChildNodes)
                {
                    if (x.NodeType == XmlNodeType.Element)
                    {
                        if (x.LocalName == "EndpointReference")
                        {
                            foreach (XmlNode x1 in x.ChildNodes)
                            {
                                if (x1.LocalName == "Address")
                                {
                                    // Only the first Address child of the reference is taken.
                                    address = x1.InnerText;
                                    break;
                                }
                            }
                        }
                        else if (x.LocalName == "Types")
                        {
                            types = x.InnerText;
                        }

                        if (!string.IsNullOrEmpty(address) && !string.IsNullOrEmpty(types))
                        {
                            endpoints_[types] = address;
                            types = null;
                            address = null;
                        }
                    }
                }
            }
        }

        /**
         * This is a direct GET command.  Should not require any soap
         * post processing.  While at it, parse the metadata, as we need
         * some of the data to determine if the device is supported or not.
         */
        public async Task<bool> GetMetadata(string endpointAddress, string xaddrs )
        {
            using (new Logging(this, nameof(GetMetadata)))
            {
                var addresses = xaddrs.Split(' ');
                if ( addresses.Length > 0 )
                {
                    url_ = addresses[0];
                    try
                    {
                        // If the host cannot be parsed, brackets are stripped and parsing is tried
                        // again. A second failure is not caught and propagates to the caller.
                        Address = new Uri(addresses[0]).Host;
                    }
                    catch (Exception)
                    {
                        url_ = url_.Replace("[", "");
                        url_ = url_.Replace("]", "");
                        Address = new Uri(url_).Host;
                    }

                    var env = new Common.Serialization.WsDiscovery.Envelope()
                    {
                        body = new Common.Serialization.WsDiscovery.Body(),
                        header = new Common.Serialization.WsDiscovery.Header()
                        {
                            To = endpointAddress,
                            MessageID = "urn:uuid:" + System.Guid.NewGuid().ToString(),
                            From = new Common.Serialization.WsDiscovery.From()
                            {
                                Address = from_
                            }
                        }
                    };

                    // The anonymous ReplyTo asks for the reply on the HTTP response itself.
                    env.header.ReplyTo = new ReplyTo()
                    {
                        Address = "http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous"
                    };

                    env.header.Action = "http://schemas.xmlsoap.org/ws/2004/09/transfer/Get";

                    try
                    {
                        // Only a 200 response is parsed. Other status codes and exceptions leave
                        // the properties unchanged, and exceptions are logged.
                        using (var resp = await SoapPost(env, Common.Timeouts.StandardTimeout))
                        {
                            if (null != resp)
                            {
                                if (resp.StatusCode == 200)
                                {
                                    ParseMetaData(await resp.Content.ReadAsStreamAsync());
                                }
                            }
                        }
                    }
                    catch( Exception ex)
                    {
                        Logging.WriteException(ex);
                    }

                    // True means a request was attempted, not that metadata was read.
                    return true;
                }

                return false;
            }
        }
    }
}
