// Stand-in for a scanner's eSCL service (not a real device), written from what
// Chimera.Scan.EsclScanner and WSDiscoveredDevice.CheckForEscl send and read:
// GET /eSCL/ScannerCapabilities, GET /eSCL/ScannerStatus, POST /eSCL/ScanJobs (201 + Location),
// GET {job}/NextDocument, GET {job}/ScanImageInfo, DELETE {job}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.Printer
{
    internal sealed class Escl
    {
        public static readonly XNamespace Scan = "http://schemas.hp.com/imaging/escl/2011/05/03";
        public static readonly XNamespace Pwg = "http://www.pwg.org/schemas/2010/12/sm";
        public const string Version = "2.63";
        public static readonly int[] Resolutions = { 75, 100, 150, 200, 300, 600 };
        public const int MaxWidth = 2550, MaxHeight = 3508, MinSize = 150;
        private const string JobsPath = "/eSCL/ScanJobs";

        private readonly PrinterStandIn _device;

        public Escl(PrinterStandIn device)
        {
            _device = device;
        }

        public bool Handle(Request req)
        {
            if (!req.Path.StartsWith("/eSCL/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (req.Is("GET", "/eSCL/ScannerCapabilities"))
            {
                req.SendXml(Capabilities().ToString());
            }
            else if (req.Is("GET", "/eSCL/ScannerStatus"))
            {
                req.SendXml(Status().ToString());
            }
            else if (req.Is("POST", JobsPath))
            {
                PostJob(req);
            }
            else
            {
                var parts = req.Path.Substring(JobsPath.Length).Trim('/').Split('/');
                ScanJob job;
                lock (_device.Lock)
                {
                    job = _device.ScanJobs.FirstOrDefault(j => j.Protocol == "eSCL" && j.Uuid == parts[0]);
                }
                if (!req.Path.StartsWith(JobsPath + "/", StringComparison.OrdinalIgnoreCase) || job == null)
                {
                    req.Send(404);
                }
                else if (parts.Length == 1 && req.Method == "DELETE")
                {
                    lock (_device.Lock)
                    {
                        job.State = ScanJobState.Canceled;
                    }
                    req.Send(200);
                }
                else if (parts.Length == 2 && req.Method == "GET" && parts[1] == "NextDocument")
                {
                    NextDocument(req, job);
                }
                else if (parts.Length == 2 && req.Method == "GET" && parts[1] == "ScanImageInfo")
                {
                    ImageInfo(req, job);
                }
                else
                {
                    req.Send(405);
                }
            }
            return true;
        }

        private XElement Capabilities()
        {
            return new XElement(Scan + "ScannerCapabilities",
                new XAttribute(XNamespace.Xmlns + "scan", Scan),
                new XAttribute(XNamespace.Xmlns + "pwg", Pwg),
                new XElement(Pwg + "Version", Version),
                new XElement(Pwg + "MakeAndModel", PrinterStandIn.MakeAndModel),
                new XElement(Pwg + "SerialNumber", _device.DeviceSerialNumber),
                new XElement(Scan + "Platen", new XElement(Scan + "PlatenInputCaps", InputCaps())),
                new XElement(Scan + "Adf",
                    new XElement(Scan + "AdfSimplexInputCaps", InputCaps()),
                    new XElement(Scan + "AdfDuplexInputCaps", InputCaps()),
                    new XElement(Scan + "FeederCapacity", 50),
                    new XElement(Scan + "Justification",
                        new XElement(Pwg + "XImagePosition", "Center"),
                        new XElement(Pwg + "YImagePosition", "Top")),
                    new XElement(Scan + "AdfOptions",
                        new XElement(Scan + "AdfOption", "DetectPaperLoaded"),
                        new XElement(Scan + "AdfOption", "Duplex"))),
                new XElement(Scan + "CompressionFactorSupport",
                    new XElement(Scan + "Min", 0), new XElement(Scan + "Max", 100),
                    new XElement(Scan + "Normal", 25), new XElement(Scan + "Step", 1)));
        }

        private static IEnumerable<XElement> InputCaps()
        {
            yield return new XElement(Scan + "MinWidth", MinSize);
            yield return new XElement(Scan + "MaxWidth", MaxWidth);
            yield return new XElement(Scan + "MinHeight", MinSize);
            yield return new XElement(Scan + "MaxHeight", MaxHeight);
            yield return new XElement(Scan + "MaxScanRegions", 1);
            yield return new XElement(Scan + "SettingProfiles",
                new XElement(Scan + "SettingProfile",
                    new XElement(Scan + "ColorModes",
                        new XElement(Scan + "ColorMode", "Grayscale8"),
                        new XElement(Scan + "ColorMode", "RGB24")),
                    new XElement(Scan + "ContentTypes",
                        new XElement(Pwg + "ContentType", "Photo"),
                        new XElement(Pwg + "ContentType", "Text"),
                        new XElement(Pwg + "ContentType", "TextAndPhoto")),
                    new XElement(Scan + "DocumentFormats",
                        new XElement(Pwg + "DocumentFormat", "image/jpeg"),
                        new XElement(Pwg + "DocumentFormat", "image/png"),
                        new XElement(Pwg + "DocumentFormat", "application/pdf"),
                        new XElement(Scan + "DocumentFormatExt", "image/jpeg"),
                        new XElement(Scan + "DocumentFormatExt", "image/png"),
                        new XElement(Scan + "DocumentFormatExt", "application/pdf")),
                    new XElement(Scan + "SupportedResolutions",
                        new XElement(Scan + "DiscreteResolutions",
                            Resolutions.Select(r => new XElement(Scan + "DiscreteResolution",
                                new XElement(Scan + "XResolution", r),
                                new XElement(Scan + "YResolution", r))))),
                    new XElement(Scan + "ColorSpaces", new XElement(Scan + "ColorSpace", "sRGB")),
                    new XElement(Scan + "CcdChannels",
                        new XElement(Scan + "CcdChannel", "NTSC"),
                        new XElement(Scan + "CcdChannel", "GrayCcdEmulated"))));
            yield return new XElement(Scan + "SupportedIntents",
                new XElement(Scan + "Intent", "Document"),
                new XElement(Scan + "Intent", "Photo"));
            yield return new XElement(Scan + "MaxOpticalXResolution", 600);
            yield return new XElement(Scan + "MaxOpticalYResolution", 600);
        }

        private XElement Status()
        {
            lock (_device.Lock)
            {
                var jobs = _device.ScanJobs.Where(j => j.Protocol == "eSCL").Reverse().ToList();
                return new XElement(Scan + "ScannerStatus",
                    new XAttribute(XNamespace.Xmlns + "scan", Scan),
                    new XAttribute(XNamespace.Xmlns + "pwg", Pwg),
                    new XElement(Pwg + "Version", Version),
                    new XElement(Pwg + "State", jobs.Any(j => j.IsBusy) ? "Processing" : "Idle"),
                    new XElement(Scan + "AdfState", _device.AdfSheets > 0 ? "ScannerAdfLoaded" : "ScannerAdfEmpty"),
                    jobs.Count == 0 ? null : new XElement(Scan + "Jobs", jobs.Select(j => new XElement(Scan + "JobInfo",
                        new XElement(Pwg + "JobUri", JobsPath + "/" + j.Uuid),
                        new XElement(Pwg + "JobUuid", j.Uuid),
                        new XElement(Scan + "Age", (int)(DateTime.UtcNow - j.Created).TotalSeconds),
                        new XElement(Pwg + "ImagesCompleted", j.PagesDelivered),
                        new XElement(Pwg + "ImagesToTransfer", _device.HasNextPage(j) ? 1 : 0),
                        new XElement(Pwg + "JobState", j.State.ToString()),
                        new XElement(Pwg + "JobStateReasons", new XElement(Pwg + "JobStateReason",
                            j.State == ScanJobState.Processing ? "JobScanning" : j.State == ScanJobState.Canceled ? "JobCanceledByUser" : "JobCompletedSuccessfully"))))));
            }
        }

        private void PostJob(Request req)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Parse(req.BodyText);
            }
            catch (Exception)
            {
                req.Send(400);
                return;
            }
            var settings = ReadSettings(doc.Root);
            if (settings == null)
            {
                req.Send(409);
                return;
            }
            if (settings.Source == ScanSource.Adf && _device.AdfSheets <= 0)
            {
                req.Send(409);
                return;
            }
            var job = _device.AddScanJob(new ScanJob { Protocol = "eSCL", Settings = settings });
            req.Send(201, headers: new Dictionary<string, string> { { "Location", "http://" + req.HostHeader + JobsPath + "/" + job.Uuid } });
        }

        /// <summary>Reads ScanSettings; null when it asks for what this scanner can't do (409).</summary>
        private static ScanSettings ReadSettings(XElement root)
        {
            string Value(string name) => root.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value?.Trim();
            int Int(string name, int fallback) => int.TryParse(Value(name), out var v) ? v : fallback;

            // Only InputSource, Duplex, resolution, ColorMode, the document format and the region
            // are read. Intent, ContentType and CompressionFactor are ignored, though Capabilities
            // advertises them and a real scanner applies them to the scan.
            var s = new ScanSettings { Sent = root.ToString() };
            var source = Value("InputSource") ?? "Platen";
            if (source == "Feeder" || source == "Adf")
            {
                s.Source = ScanSource.Adf;
                s.Duplex = Value("Duplex") == "true";
            }
            else if (source != "Platen")
            {
                return null;
            }
            s.XResolution = Int("XResolution", 300);
            s.YResolution = Int("YResolution", s.XResolution);
            if (!Resolutions.Contains(s.XResolution) || !Resolutions.Contains(s.YResolution))
            {
                return null;
            }
            switch (Value("ColorMode") ?? "RGB24")
            {
                case "RGB24":
                    s.Color = ScanColor.Color;
                    break;
                case "Grayscale8":
                    s.Color = ScanColor.Gray;
                    break;
                default:
                    return null;
            }
            switch (Value("DocumentFormatExt") ?? Value("DocumentFormat") ?? "image/jpeg")
            {
                case "image/jpeg":
                    s.Format = ScanFormat.Jpeg;
                    break;
                case "image/png":
                    s.Format = ScanFormat.Png;
                    break;
                case "application/pdf":
                    s.Format = ScanFormat.Pdf;
                    break;
                default:
                    return null;
            }
            s.XOffset = Math.Clamp(Int("XOffset", 0), 0, MaxWidth - MinSize);
            s.YOffset = Math.Clamp(Int("YOffset", 0), 0, MaxHeight - MinSize);
            s.Width = Math.Clamp(Int("Width", 0) > 0 ? Int("Width", 0) : MaxWidth, MinSize, MaxWidth - s.XOffset);
            s.Height = Math.Clamp(Int("Height", 0) > 0 ? Int("Height", 0) : MaxHeight, MinSize, MaxHeight - s.YOffset);
            return s;
        }

        private void NextDocument(Request req, ScanJob job)
        {
            if (!_device.HasNextPage(job) || !_device.TakeSheet(job))
            {
                lock (_device.Lock)
                {
                    if (job.State == ScanJobState.Processing)
                    {
                        job.State = ScanJobState.Completed;
                    }
                }
                req.Send(404);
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
            req.Send(200, page.Data, job.Settings.MimeType);
        }

        private void ImageInfo(Request req, ScanJob job)
        {
            var page = job.Pages.LastOrDefault();
            if (page == null)
            {
                req.Send(404);
                return;
            }
            req.SendXml(new XElement(Scan + "ScanImageInfo",
                new XAttribute(XNamespace.Xmlns + "scan", Scan),
                new XAttribute(XNamespace.Xmlns + "pwg", Pwg),
                new XElement(Pwg + "JobUri", JobsPath + "/" + job.Uuid),
                new XElement(Pwg + "JobUuid", job.Uuid),
                new XElement(Scan + "ActualWidth", page.PixelWidth),
                new XElement(Scan + "ActualHeight", page.PixelHeight),
                new XElement(Scan + "ActualBytesPerLine", page.PixelWidth * (job.Settings.Color == ScanColor.Gray ? 1 : 3))).ToString());
        }
    }
}
