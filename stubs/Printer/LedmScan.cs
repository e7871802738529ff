// Stand-in for a scanner's LEDM scan service (not a real device), written from what
// Chimera.Scan.RESTScanner sends and reads: GET /Scan/ScanCaps, GET /Scan/Status,
// PUT /Scan/BufferInfo, POST /Scan/Jobs (201 + Location), GET/PUT /Scan/Jobs/{n},
// GET the page's BinaryURL /Scan/Jobs/{n}/Pages/{p}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.Printer
{
    internal sealed class LedmScan
    {
        public static readonly XNamespace Scan = "http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19";
        public static readonly XNamespace Jobs = "http://www.hp.com/schemas/imaging/con/ledm/jobs/2009/04/30";
        public static readonly XNamespace Dd = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";
        private const string JobsPath = "/Scan/Jobs";

        private readonly PrinterStandIn _device;
        /// <summary>Per LEDM job: the number of the page made ready and not yet fetched (0: none).</summary>
        private readonly Dictionary<ScanJob, int> _readyPage = new Dictionary<ScanJob, int>();

        public LedmScan(PrinterStandIn device)
        {
            _device = device;
        }

        public bool Handle(Request req)
        {
            if (!req.Path.StartsWith("/Scan/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (req.Is("GET", "/Scan/ScanCaps"))
            {
                req.SendXml(Caps().ToString());
            }
            else if (req.Is("GET", "/Scan/Status"))
            {
                req.SendXml(Status().ToString());
            }
            else if (req.Is("PUT", "/Scan/BufferInfo"))
            {
                var settings = Parse(req, out var sent);
                if (settings == null)
                {
                    req.Send(409);
                    return true;
                }
                req.SendXml(BufferInfo(settings, sent).ToString());
            }
            else if (req.Is("POST", JobsPath))
            {
                var settings = Parse(req, out _);
                if (settings == null)
                {
                    req.Send(409);
                    return true;
                }
                var job = _device.AddScanJob(new ScanJob { Protocol = "LEDM", Settings = settings });
                PrepareNext(job);
                req.Send(201, headers: new Dictionary<string, string> { { "Location", "http://" + req.HostHeader + JobsPath + "/" + job.Number } });
            }
            else
            {
                var parts = req.Path.Substring(JobsPath.Length).Trim('/').Split('/');
                ScanJob job = null;
                if (req.Path.StartsWith(JobsPath + "/", StringComparison.OrdinalIgnoreCase) && int.TryParse(parts[0], out var n))
                {
                    lock (_device.Lock)
                    {
                        job = _device.ScanJobs.FirstOrDefault(j => j.Protocol == "LEDM" && j.Number == n);
                    }
                }
                if (job == null)
                {
                    req.Send(404);
                }
                else if (parts.Length == 1 && req.Method == "GET")
                {
                    req.SendXml(JobXml(job).ToString());
                }
                else if (parts.Length == 1 && req.Method == "PUT")
                {
                    var state = XDocument.Parse(req.BodyText).Descendants().FirstOrDefault(e => e.Name.LocalName == "JobState")?.Value;
                    if (state == "Canceled")
                    {
                        lock (_device.Lock)
                        {
                            job.State = ScanJobState.Canceled;
                            _readyPage.Remove(job);
                        }
                    }
                    req.Send(200);
                }
                else if (parts.Length == 3 && req.Method == "GET" && parts[1] == "Pages" && int.TryParse(parts[2], out var p))
                {
                    Page(req, job, p);
                }
                else
                {
                    req.Send(405);
                }
            }
            return true;
        }

        private static XElement Caps()
        {
            var formats = new[] { "Jpeg", "Png", "Pdf" };
            return new XElement(Scan + "ScanCaps",
                new XAttribute(XNamespace.Xmlns + "scan", Scan),
                new XAttribute(XNamespace.Xmlns + "dd", Dd),
                new XElement(Scan + "DeviceCaps",
                    new XElement(Scan + "ModelName", PrinterStandIn.ModelName),
                    new XElement(Scan + "DerivativeNumber", 1)),
                new XElement(Scan + "ColorEntries",
                    new XElement(Scan + "ColorEntry",
                        new XElement(Scan + "ColorType", "Color8"),
                        new XElement(Scan + "Formats", formats.Select(f => new XElement(Scan + "Format", f)))),
                    new XElement(Scan + "ColorEntry",
                        new XElement(Scan + "ColorType", "Gray8"),
                        new XElement(Scan + "Formats", formats.Select(f => new XElement(Scan + "Format", f))),
                        new XElement(Scan + "GrayRenderings", new XElement(Scan + "GrayRendering", "NTSC")))),
                new XElement(Scan + "Platen", InputSourceCaps()),
                new XElement(Scan + "Adf",
                    InputSourceCaps(),
                    new XElement(Scan + "FeederCapacity", 50),
                    new XElement(Scan + "AdfDuplexer",
                        new XElement(Scan + "AdfDuplexMaxWidth", Escl.MaxWidth),
                        new XElement(Scan + "AdfDuplexMaxHeight", Escl.MaxHeight)),
                    new XElement(Scan + "AdfOptions", new XElement(Scan + "AdfOption", "Duplex"))));
        }

        private static XElement InputSourceCaps()
        {
            return new XElement(Scan + "InputSourceCaps",
                new XElement(Scan + "MinWidth", Escl.MinSize),
                new XElement(Scan + "MinHeight", Escl.MinSize),
                new XElement(Scan + "MaxWidth", Escl.MaxWidth),
                new XElement(Scan + "MaxHeight", Escl.MaxHeight),
                new XElement(Scan + "MinResolution", Escl.Resolutions.Min()),
                new XElement(Scan + "MaxOpticalXResolution", 600),
                new XElement(Scan + "MaxOpticalYResolution", 600),
                new XElement(Scan + "SupportedResolutions", Escl.Resolutions.Select(r => new XElement(Scan + "Resolution",
                    new XElement(Scan + "XResolution", r),
                    new XElement(Scan + "YResolution", r),
                    new XElement(Scan + "NumCcd", 1),
                    new XElement(Scan + "ColorTypes",
                        new XElement(Scan + "ColorType", "Gray8"),
                        new XElement(Scan + "ColorType", "Color8"))))));
        }

        private XElement Status()
        {
            lock (_device.Lock)
            {
                bool busy = _device.ScanJobs.Any(j => j.Protocol == "LEDM" && j.IsBusy);
                return new XElement(Scan + "ScanStatus",
                    new XAttribute(XNamespace.Xmlns + "scan", Scan),
                    new XElement(Scan + "ScannerState", busy ? "BusyWithScanJob" : "Idle"),
                    new XElement(Scan + "AdfState", _device.AdfSheets > 0 ? "Loaded" : "Empty"));
            }
        }

        /// <summary>Reads a ScanSettings body; null when it asks for what this scanner can't do.</summary>
        private static ScanSettings Parse(Request req, out XElement sent)
        {
            sent = null;
            try
            {
                sent = XDocument.Parse(req.BodyText).Root;
            }
            catch (Exception)
            {
                return null;
            }
            var root = sent;
            string Value(string name) => root.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value?.Trim();
            int Int(string name, int fallback) => int.TryParse(Value(name), out var v) ? v : fallback;

            var s = new ScanSettings { Sent = root.ToString() };
            s.XResolution = Int("XResolution", 300);
            s.YResolution = Int("YResolution", s.XResolution);
            if (!Escl.Resolutions.Contains(s.XResolution) || !Escl.Resolutions.Contains(s.YResolution))
            {
                return null;
            }
            switch (Value("Format") ?? "Jpeg")
            {
                case "Jpeg": s.Format = ScanFormat.Jpeg; break;
                case "Png": s.Format = ScanFormat.Png; break;
                case "Pdf": s.Format = ScanFormat.Pdf; break;
                default: return null;
            }
            switch (Value("ColorSpace") ?? "Color")
            {
                case "Color": s.Color = ScanColor.Color; break;
                case "Gray": s.Color = ScanColor.Gray; break;
                default: return null;
            }
            s.Source = Value("InputSource") == "Adf" ? ScanSource.Adf : ScanSource.Platen;
            s.Duplex = s.Source == ScanSource.Adf && root.Descendants().Any(e => e.Name.LocalName == "AdfOption" && e.Value == "Duplex");
            s.XOffset = Math.Clamp(Int("XStart", 0), 0, Escl.MaxWidth - Escl.MinSize);
            s.YOffset = Math.Clamp(Int("YStart", 0), 0, Escl.MaxHeight - Escl.MinSize);
            s.Width = Math.Clamp(Int("Width", 0) > 0 ? Int("Width", 0) : Escl.MaxWidth, Escl.MinSize, Escl.MaxWidth - s.XOffset);
            s.Height = Math.Clamp(Int("Height", 0) > 0 ? Int("Height", 0) : Escl.MaxHeight, Escl.MinSize, Escl.MaxHeight - s.YOffset);
            return s;
        }

        /// <summary>The settings as the scanner will use them, and the buffer they need.</summary>
        private static XElement BufferInfo(ScanSettings s, XElement sent)
        {
            var echo = new XElement(Scan + "ScanSettings", sent.Elements());
            void Set(string name, int value)
            {
                var e = echo.Elements().FirstOrDefault(x => x.Name.LocalName == name);
                if (e != null)
                {
                    e.Value = value.ToString();
                }
                else
                {
                    echo.AddFirst(new XElement(Scan + name, value));
                }
            }
            Set("Height", s.Height);
            Set("Width", s.Width);
            Set("YStart", s.YOffset);
            Set("XStart", s.XOffset);
            Set("YResolution", s.YResolution);
            Set("XResolution", s.XResolution);
            int bytesPerLine = s.PixelWidth * (s.Color == ScanColor.Gray ? 1 : 3);
            return new XElement(Scan + "BufferInfo",
                new XAttribute(XNamespace.Xmlns + "scan", Scan),
                echo,
                new XElement(Scan + "ImageWidth", s.PixelWidth),
                new XElement(Scan + "ImageHeight", s.PixelHeight),
                new XElement(Scan + "BytesPerLine", bytesPerLine));
        }

        /// <summary>Makes the job's next page ready to fetch, or ends the job when there is none.</summary>
        private void PrepareNext(ScanJob job)
        {
            lock (_device.Lock)
            {
                if (_device.HasNextPage(job) && _device.TakeSheet(job))
                {
                    _readyPage[job] = job.PagesMade + 1;
                    job.Pages.Add(new ScannedPage { Number = job.PagesMade + 1, PixelWidth = job.Settings.PixelWidth, PixelHeight = job.Settings.PixelHeight });
                }
                else
                {
                    _readyPage.Remove(job);
                    if (job.State == ScanJobState.Processing)
                    {
                        // A feeder job that found no sheet at all is canceled by the device.
                        job.State = job.PagesMade == 0 ? ScanJobState.Canceled : ScanJobState.Completed;
                    }
                }
            }
        }

        private XElement JobXml(ScanJob job)
        {
            lock (_device.Lock)
            {
                _readyPage.TryGetValue(job, out var ready);
                var last = job.Pages.LastOrDefault(p => p.Delivered);
                var scanJob = new XElement(Scan + "ScanJob");
                if (job.State == ScanJobState.Canceled)
                {
                    scanJob.Add(new XElement(Scan + "PostScanPage",
                        new XElement(Scan + "PageNumber", Math.Max(1, job.PagesDelivered)),
                        new XElement(Scan + "PageState", job.PagesMade == 0 ? "CanceledByDevice" : "CanceledByClient"),
                        new XElement(Scan + "TotalLines", Math.Max(1, last?.PixelHeight ?? 1))));
                }
                else
                {
                    if (last != null)
                    {
                        scanJob.Add(new XElement(Scan + "PostScanPage",
                            new XElement(Scan + "PageNumber", last.Number),
                            new XElement(Scan + "PageState", "UploadCompleted"),
                            new XElement(Scan + "TotalLines", last.PixelHeight)));
                    }
                    if (ready > 0)
                    {
                        scanJob.Add(new XElement(Scan + "PreScanPage",
                            new XElement(Scan + "PageNumber", ready),
                            new XElement(Scan + "PageState", "ReadyToUpload"),
                            new XElement(Scan + "BinaryURL", JobsPath + "/" + job.Number + "/Pages/" + ready)));
                    }
                }
                return new XElement(Jobs + "Job",
                    new XAttribute(XNamespace.Xmlns + "j", Jobs),
                    new XAttribute(XNamespace.Xmlns + "scan", Scan),
                    new XElement(Jobs + "JobUrl", JobsPath + "/" + job.Number),
                    new XElement(Jobs + "JobCategory", "Scan"),
                    new XElement(Jobs + "JobState", job.State.ToString()),
                    new XElement(Jobs + "JobStateUpdate", job.Number + "-" + job.PagesDelivered),
                    scanJob);
            }
        }

        private void Page(Request req, ScanJob job, int number)
        {
            ScannedPage page;
            lock (_device.Lock)
            {
                _readyPage.TryGetValue(job, out var ready);
                page = job.Pages.FirstOrDefault(p => p.Number == number);
                if (page == null || (ready != number && !page.Delivered))
                {
                    req.Send(404);
                    return;
                }
            }
            if (page.Data == null)
            {
                page.Data = PageMaker.Make(job.Settings, number).Data;
            }
            lock (_device.Lock)
            {
                page.Delivered = true;
                if (ReadyPage(job) == number)
                {
                    PrepareNext(job);
                }
            }
            req.Send(200, page.Data, job.Settings.MimeType);
        }

        private int ReadyPage(ScanJob job) => _readyPage.TryGetValue(job, out var n) ? n : 0;
    }
}
