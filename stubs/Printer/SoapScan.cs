// Stand-in for a LaserJet's SOAP scan service (not a real device), written from what
// Chimera.Scan.LJSoapScanDevice and WSDiscoveredDevice.SupportsSoapScan send (SOAP 1.2 POSTed to "/",
// elements in http://tempuri.org/wscn.xsd): GetScannerElements (202 + ScanElements),
// CreateScanJobRequest (202 + CreateScanJobResponseType), RetrieveImageRequest (200 + DIME message
// holding the image), CancelJobRequest (200).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Stubs.Printer
{
    /// <summary>
    /// Answers SOAP 1.2 POSTs whose Body holds an element in the wscn namespace: that element's
    /// local name picks scanner capabilities, job creation, one page per image request, or
    /// cancellation, and any other name gets a 400 SOAP Fault with a wscn subcode. Job settings
    /// come from the request, are converted from thousandths of an inch to 300-dpi units and are
    /// clamped, and jobs live in the shared device object, with most changes made under its Lock.
    /// Each image reply is a two-record DIME message: the SOAP envelope first, then the page bytes,
    /// which the envelope names by a uuid href. Handle returns false for a request it does not
    /// take, so another handler can try it.
    /// </summary>
    internal sealed class SoapScan
    {
        public static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        public static readonly XNamespace Wscn = "http://tempuri.org/wscn.xsd";
        public const string SoapContentType = "application/soap+xml; charset=utf-8";
        private const string ScanIdentifier = "standin-scan-1";
        // Sizes here are in 1/1000 inch, as the client's scan ticket gives them.
        private const int MaxWidth = 8500, MaxHeight = 11690, MinSize = 500;

        private readonly PrinterStandIn _device;

        public SoapScan(PrinterStandIn device)
        {
            _device = device;
        }

        public bool Handle(Request req)
        {
            if (req.Method != "POST" || !req.ContentType.Contains("soap+xml"))
            {
                return false;
            }
            XElement body;
            try
            {
                body = XDocument.Parse(req.BodyText).Root?.Element(Soap + "Body");
            }
            catch (Exception)
            {
                return false;
            }
            var call = body?.Elements().FirstOrDefault(e => e.Name.Namespace == Wscn);
            if (call == null)
            {
                return false;
            }
            switch (call.Name.LocalName)
            {
                case "GetScannerElements":
                    Reply(req, 202, ScanElements());
                    break;
                case "CreateScanJobRequest":
                    CreateJob(req, call);
                    break;
                case "RetrieveImageRequest":
                    RetrieveImage(req, call);
                    break;
                case "CancelJobRequest":
                    var job = Find(call);
                    if (job == null)
                    {
                        Fault(req, "ClientErrorJobIdNotFound");
                        break;
                    }
                    lock (_device.Lock)
                    {
                        job.State = ScanJobState.Canceled;
                    }
                    Reply(req, 200, new XElement(Wscn + "CancelRequestResponseType"));
                    break;
                default:
                    Fault(req, "ClientErrorOperationNotSupported");
                    break;
            }
            return true;
        }

        private static XElement Size(string name, int width, int height) =>
            new XElement(name, new XElement("Width", width), new XElement("Height", height));

        private XElement ScanElements()
        {
            bool loaded;
            lock (_device.Lock)
            {
                loaded = _device.AdfSheets > 0;
            }
            // ScannerState is always Idle in this stub, even while jobs are running, whereas a
            // WS-Scan scanner reports Processing while it scans.
            return new XElement(Wscn + "ScanElements",
                new XElement("ScannerConfiguration",
                    new XElement("DeviceSettings",
                        new XElement("FormatSupported", "jfif"),
                        new XElement("ContentSupported", "Auto"),
                        new XElement("ContentSupported", "Document"),
                        new XElement("ContentSupported", "Photo"),
                        new XElement("DocumentSizeAutoDetectSupported", "false")),
                    new XElement("Platen",
                        new XElement("FlatbedSupported", "true"),
                        new XElement("ColorSupported", "RGB24"),
                        new XElement("ColorSupported", "GrayScale8"),
                        Size("PlatenOpticalResolution", 600, 600),
                        Size("PlatenMaximumSize", MaxWidth, MaxHeight),
                        Size("PlatenMinimumSize", MinSize, MinSize)),
                    new XElement("ADF",
                        new XElement("ADFSupported", "true"),
                        new XElement("ADFSupportsDuplex", "true"),
                        Size("ADFOpticalResolution", 600, 600),
                        Size("ADFMaximumSize", MaxWidth, MaxHeight),
                        Size("ADFMinimumSize", MinSize, MinSize))),
                new XElement("ScannerStatus",
                    new XElement("ScannerState", "Idle"),
                    new XElement("ScannerStateReason", "None"),
                    new XElement("ScanToStatus",
                        new XElement("ScanIdentifier", ScanIdentifier),
                        new XElement("PaperInADF", loaded ? "true" : "false"))),
                new XElement("ScannerInfo",
                    new XElement("ScannerName", PrinterStandIn.MakeAndModel)));
        }

        private void CreateJob(Request req, XElement call)
        {
            string Value(string name) => call.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value?.Trim();
            int Int(string name, int fallback) => int.TryParse(Value(name), out var v) ? v : fallback;
            int To300(int thousandths) => thousandths * 300 / 1000;

            var s = new ScanSettings { Sent = call.ToString() };
            var source = Value("InputSource") ?? "Platen";
            s.Source = source.StartsWith("ADF") ? ScanSource.Adf : ScanSource.Platen;
            s.Duplex = source == "ADFDuplex";
            var resolution = call.Descendants().FirstOrDefault(e => e.Name.LocalName == "Resolution");
            s.XResolution = Math.Clamp(int.TryParse(resolution?.Element("Width")?.Value, out var rx) ? rx : 300, 75, 600);
            s.YResolution = Math.Clamp(int.TryParse(resolution?.Element("Height")?.Value, out var ry) ? ry : s.XResolution, 75, 600);
            s.Color = (Value("ColorProcessing") ?? "RGB24").StartsWith("RGB") ? ScanColor.Color : ScanColor.Gray;
            var format = Value("Format") ?? "jfif";
            s.Format = format.Contains("pdf") ? ScanFormat.Pdf : format.Contains("png") ? ScanFormat.Png : ScanFormat.Jpeg;
            var maxW = To300(MaxWidth);
            var maxH = To300(MaxHeight);
            s.XOffset = Math.Clamp(To300(Int("ScanRegionXOffset", 0)), 0, maxW - To300(MinSize));
            s.YOffset = Math.Clamp(To300(Int("ScanRegionYOffset", 0)), 0, maxH - To300(MinSize));
            int w = To300(Int("ScanRegionWidth", 0)), h = To300(Int("ScanRegionHeight", 0));
            s.Width = Math.Clamp(w > 0 ? w : maxW, To300(MinSize), maxW - s.XOffset);
            s.Height = Math.Clamp(h > 0 ? h : maxH, To300(MinSize), maxH - s.YOffset);
            if (s.Source == ScanSource.Adf && _device.AdfSheets <= 0)
            {
                Fault(req, "ServerErrorNotAcceptingJobs");
                return;
            }
            var job = _device.AddScanJob(new ScanJob { Protocol = "WS-Scan", Settings = s });
            Reply(req, 202, new XElement(Wscn + "CreateScanJobResponseType",
                new XElement("JobId", job.Number),
                new XElement("JobToken", job.Uuid)));
        }

        private ScanJob Find(XElement call)
        {
            var id = call.Descendants().FirstOrDefault(e => e.Name.LocalName == "JobId")?.Value;
            lock (_device.Lock)
            {
                return _device.ScanJobs.FirstOrDefault(j => j.Protocol == "WS-Scan" && j.Number.ToString() == id);
            }
        }

        private void RetrieveImage(Request req, XElement call)
        {
            var job = Find(call);
            if (job == null)
            {
                Fault(req, "ClientErrorJobIdNotFound");
                return;
            }
            if (job.State == ScanJobState.Canceled)
            {
                Fault(req, "ClientErrorJobCancelled");
                return;
            }
            if (!_device.HasNextPage(job) || !_device.TakeSheet(job))
            {
                lock (_device.Lock)
                {
                    job.State = ScanJobState.Completed;
                }
                Fault(req, "ClientErrorNoImagesAvailable");
                return;
            }
            var page = PageMaker.Make(job.Settings, job.PagesMade + 1);
            lock (_device.Lock)
            {
                page.Delivered = true;
                job.Pages.Add(page);
                if (!_device.HasNextPage(job))
                {
                    job.State = ScanJobState.Completed;
                }
            }
            var id = "uuid:" + Guid.NewGuid();
            var envelope = Envelope(new XElement(Wscn + "RetrieveImageResponse",
                new XElement("ScanData", new XElement("Include", new XAttribute("href", id)))));
            var dime = new MemoryStream();
            DimeRecord(dime, true, false, 0x02, Soap.NamespaceName, "", Encoding.UTF8.GetBytes(envelope));
            DimeRecord(dime, false, true, 0x01, job.Settings.MimeType, id, page.Data);
            req.Send(200, dime.ToArray(), "application/dime");
        }

        /// <summary>One DIME record: version 1, the MB/ME flags, TYPE_T (1 media type, 2 URI), each part padded to 4 bytes.</summary>
        private static void DimeRecord(Stream s, bool first, bool last, byte typeFormat, string type, string id, byte[] data)
        {
            var typeBytes = Encoding.ASCII.GetBytes(type);
            var idBytes = Encoding.ASCII.GetBytes(id);
            s.WriteByte((byte)(0x08 | (first ? 0x04 : 0) | (last ? 0x02 : 0)));
            s.WriteByte((byte)(typeFormat << 4));
            void Short(int v) { s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
            void Padded(byte[] b) { s.Write(b, 0, b.Length); for (int i = b.Length; i % 4 != 0; i++) s.WriteByte(0); }
            Short(0);
            Short(idBytes.Length);
            Short(typeBytes.Length);
            s.WriteByte((byte)(data.Length >> 24));
            s.WriteByte((byte)(data.Length >> 16));
            s.WriteByte((byte)(data.Length >> 8));
            s.WriteByte((byte)data.Length);
            Padded(idBytes);
            Padded(typeBytes);
            Padded(data);
        }

        /// <summary>A SOAP 1.2 envelope as text, with the given header blocks and namespace prefixes.</summary>
        public static string Envelope(XElement body, XElement[] header = null, params XAttribute[] prefixes)
        {
            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "SOAP-ENV", Soap),
                new XAttribute(XNamespace.Xmlns + "wscn", Wscn),
                prefixes,
                header != null ? new XElement(Soap + "Header", header) : null,
                new XElement(Soap + "Body", body));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);
        }

        private static void Reply(Request req, int status, XElement body) => req.SendText(status, Envelope(body), SoapContentType);

        private static void Fault(Request req, string subcode)
        {
            Reply(req, 400, new XElement(Soap + "Fault",
                new XElement(Soap + "Code",
                    new XElement(Soap + "Value", "SOAP-ENV:Sender"),
                    new XElement(Soap + "Subcode", new XElement(Soap + "Value", "wscn:" + subcode))),
                new XElement(Soap + "Reason", new XElement(Soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), subcode))));
        }
    }
}
