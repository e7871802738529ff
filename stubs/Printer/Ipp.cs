// Stand-in for a printer's IPP service (not a real device): IPP/2.0 requests in the binary encoding
// of RFC 8010, POSTed over HTTP as application/ipp to any path (the program uses /ipp/print).
// Operations: Print-Job, Validate-Job, Create-Job, Send-Document, Close-Job, Cancel-Job,
// Get-Job-Attributes, Get-Jobs, Get-Printer-Attributes, Identify-Printer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Stubs.Printer
{
    public enum PrintJobState { Pending = 3, PendingHeld = 4, Processing = 5, ProcessingStopped = 6, Canceled = 7, Aborted = 8, Completed = 9 }

    public sealed class PrintDocument
    {
        public string Format { get; set; }
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>A print job as the printer keeps it: what the program asked for and sent.</summary>
    public sealed class PrintJob
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string User { get; set; }
        public PrintJobState State { get; set; }
        public string StateReason { get; set; } = "none";
        /// <summary>The job template attributes sent (copies, media, media-col, sides, …), values as text.</summary>
        public Dictionary<string, List<string>> Attributes { get; } = new Dictionary<string, List<string>>();
        public List<PrintDocument> Documents { get; } = new List<PrintDocument>();
        public int Pages { get; set; }
        public DateTime Created { get; } = DateTime.UtcNow;
        public DateTime? Completed { get; set; }
    }

    internal sealed class IppAttr
    {
        public string Name;
        public readonly List<(byte Tag, object Value)> Values = new List<(byte, object)>();

        public IppAttr(string name, byte tag, params object[] values)
        {
            Name = name;
            foreach (var v in values)
            {
                Values.Add((tag, v));
            }
        }

        public override string ToString() => string.Join(",", Values.Select(v => Text(v.Value)));

        public static string Text(object v)
        {
            switch (v)
            {
                case List<IppAttr> col:
                    return "{" + string.Join(" ", col.Select(a => a.Name + "=" + a)) + "}";
                case byte[] b:
                    return Encoding.UTF8.GetString(b);
                case bool b:
                    return b ? "true" : "false";
                default:
                    return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    internal sealed class Ipp
    {
        // value tags
        private const byte Integer = 0x21, Boolean = 0x22, Enum = 0x23, OctetString = 0x30, DateTimeTag = 0x31, Resolution = 0x32,
            RangeOfInteger = 0x33, BegCollection = 0x34, EndCollection = 0x37, Text = 0x41, Name = 0x42, Keyword = 0x44,
            Uri = 0x45, UriScheme = 0x46, Charset = 0x47, Language = 0x48, MimeType = 0x49, MemberName = 0x4A, NoValue = 0x13;
        // group tags
        private const byte OperationGroup = 0x01, JobGroup = 0x02, EndGroup = 0x03, PrinterGroup = 0x04, UnsupportedGroup = 0x05;

        private static readonly string[] Formats = { "application/pdf", "image/jpeg", "image/png", "image/pwg-raster", "image/urf", "application/octet-stream" };
        private static readonly (string Keyword, int X, int Y)[] Media =
        {
            ("na_letter_8.5x11in", 21590, 27940), ("iso_a4_210x297mm", 21000, 29700), ("na_legal_8.5x14in", 21590, 35560),
            ("na_index-4x6_4x6in", 10160, 15240), ("na_5x7_5x7in", 12700, 17780), ("iso_a5_148x210mm", 14800, 21000),
        };

        private readonly PrinterStandIn _device;
        private readonly DateTime _started = DateTime.UtcNow;

        public Ipp(PrinterStandIn device)
        {
            _device = device;
        }

        public bool Handle(Request req)
        {
            if (req.Method != "POST" || !req.ContentType.StartsWith("application/ipp", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            byte[] answer;
            try
            {
                answer = Answer(req);
            }
            catch (Exception e) when (e is EndOfStreamException || e is ArgumentException)
            {
                answer = Response(0x0400, 0, null);
            }
            req.Send(200, answer, "application/ipp");
            return true;
        }

        private byte[] Answer(Request req)
        {
            var r = new BinaryReader(new MemoryStream(req.Body));
            // The request's version bytes are skipped, so a request of any IPP version is
            // accepted, and Response always writes 2.0. A real printer refuses versions it does
            // not support.
            r.ReadBytes(2);
            int op = ReadShort(r);
            int requestId = ReadInt(r);
            var groups = ReadGroups(r);
            var data = r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));
            // Operation attributes are looked up by name only. Nothing checks that
            // attributes-charset and attributes-natural-language come first or are present at all,
            // which a real IPP printer requires before it answers with bad-request.
            var operation = groups.Where(g => g.Tag == OperationGroup).SelectMany(g => g.Attrs).ToList();
            var jobAttrs = groups.Where(g => g.Tag == JobGroup).SelectMany(g => g.Attrs).ToList();
            string Op(string name) => operation.FirstOrDefault(a => a.Name == name)?.Values.Select(v => IppAttr.Text(v.Value)).FirstOrDefault();

            var printerUri = "ipp://" + req.HostHeader + "/ipp/print";
            var format = Op("document-format") ?? "application/octet-stream";
            PrintJob job = null;
            if (int.TryParse(Op("job-id"), out var jobId) || (Op("job-uri") is string ju && int.TryParse(ju.Substring(ju.LastIndexOf('/') + 1), out jobId)))
            {
                lock (_device.Lock)
                {
                    job = _device.PrintJobs.FirstOrDefault(j => j.Id == jobId);
                }
            }

            switch (op)
            {
                case 0x000B: // Get-Printer-Attributes
                    var requested = operation.FirstOrDefault(a => a.Name == "requested-attributes")?.Values.Select(v => IppAttr.Text(v.Value)).ToList();
                    return Response(0, requestId, printerUri, (PrinterGroup, PrinterAttributes(printerUri, requested)));
                case 0x0004: // Validate-Job
                    return Formats.Contains(format) ? Response(0, requestId, printerUri) : Response(0x040A, requestId, printerUri);
                case 0x0002: // Print-Job
                case 0x0005: // Create-Job
                    if (op == 0x0002 && !Formats.Contains(format))
                    {
                        return Response(0x040A, requestId, printerUri);
                    }
                    job = new PrintJob { Name = Op("job-name") ?? "Untitled", User = Op("requesting-user-name") ?? "anonymous", State = PrintJobState.Pending, StateReason = "job-incoming" };
                    // Job template attributes are kept as text exactly as sent, without any check
                    // against the supported values. A real printer reports the ones it cannot
                    // honour in an unsupported-attributes group and its answer shows that some
                    // values were ignored or substituted.
                    foreach (var a in jobAttrs)
                    {
                        job.Attributes[a.Name] = a.Values.Select(v => IppAttr.Text(v.Value)).ToList();
                    }
                    lock (_device.Lock)
                    {
                        job.Id = _device.PrintJobs.Count + 1;
                        _device.PrintJobs.Add(job);
                    }
                    if (op == 0x0002)
                    {
                        // A Print-Job with a supported format completes within this request:
                        // AddDocument moves the job through Processing to Completed at once, with
                        // no printing time in between.
                        AddDocument(job, format, Op("document-name"), data, true);
                    }
                    return Response(0, requestId, printerUri, (JobGroup, JobAttributes(job, printerUri)));
                case 0x0006: // Send-Document
                    if (job == null)
                    {
                        return Response(0x0406, requestId, printerUri);
                    }
                    if (job.State != PrintJobState.Pending || !Formats.Contains(format))
                    {
                        return Response(job.State != PrintJobState.Pending ? 0x0404 : 0x040A, requestId, printerUri);
                    }
                    AddDocument(job, format, Op("document-name"), data, Op("last-document") == "true");
                    return Response(0, requestId, printerUri, (JobGroup, JobAttributes(job, printerUri)));
                case 0x0007: // Send-URI
                    if (job == null)
                    {
                        return Response(0x0406, requestId, printerUri);
                    }
                    var document = Fetch(Op("document-uri"));
                    if (job.State != PrintJobState.Pending || document == null)
                    {
                        return Response(job.State != PrintJobState.Pending ? 0x0404 : 0x0424, requestId, printerUri);
                    }
                    AddDocument(job, format, Op("document-name"), document, Op("last-document") == "true");
                    return Response(0, requestId, printerUri, (JobGroup, JobAttributes(job, printerUri)));
                case 0x003B: // Close-Job
                    if (job == null)
                    {
                        return Response(0x0406, requestId, printerUri);
                    }
                    Finish(job);
                    return Response(0, requestId, printerUri, (JobGroup, JobAttributes(job, printerUri)));
                case 0x0008: // Cancel-Job
                    if (job == null)
                    {
                        return Response(0x0406, requestId, printerUri);
                    }
                    lock (_device.Lock)
                    {
                        if (job.State == PrintJobState.Completed || job.State == PrintJobState.Canceled || job.State == PrintJobState.Aborted)
                        {
                            return Response(0x0404, requestId, printerUri);
                        }
                        job.State = PrintJobState.Canceled;
                        job.StateReason = "job-canceled-by-user";
                        job.Completed = DateTime.UtcNow;
                    }
                    return Response(0, requestId, printerUri);
                case 0x0009: // Get-Job-Attributes
                    if (job == null)
                    {
                        return Response(0x0406, requestId, printerUri);
                    }
                    // requested-attributes is ignored here, and the full JobAttributes set is
                    // always returned, unlike a real printer, which returns only the attributes
                    // asked for.
                    return Response(0, requestId, printerUri, (JobGroup, JobAttributes(job, printerUri)));
                case 0x000A: // Get-Jobs
                    List<PrintJob> jobs;
                    lock (_device.Lock)
                    {
                        bool completed = Op("which-jobs") == "completed";
                        // Any which-jobs other than "completed", including "all", lists the jobs
                        // not yet finished. A job counts as completed from Canceled (7) up, so
                        // Canceled, Aborted and Completed are completed, while Pending and
                        // Processing are not. requested-attributes and limit are ignored, and each
                        // job carries its full attribute set, where a real printer sends only
                        // job-uri and job-id by default.
                        jobs = _device.PrintJobs.Where(j => completed == (j.State >= PrintJobState.Canceled)).ToList();
                    }
                    return Response(0, requestId, printerUri, jobs.Select(j => (JobGroup, JobAttributes(j, printerUri))).ToArray());
                case 0x003C: // Identify-Printer
                    // Identify-Printer only answers success; nothing on the device reacts.
                    return Response(0, requestId, printerUri);
                default:
                    return Response(0x0501, requestId, printerUri);
            }
        }

        /// <summary>Reads a document the printer is told to pull: a local file, or one served on this machine.</summary>
        private static byte[] Fetch(string uri)
        {
            // Only absolute file URIs, and http or https URIs on the loopback address, are read.
            // Any other URI, or a read that throws one of the caught exceptions, gives null, which
            // Send-URI answers with an error status. A real printer fetches documents over the
            // network and cannot read the client's local files.
            if (!System.Uri.TryCreate(uri ?? "", UriKind.Absolute, out var u))
            {
                return null;
            }
            try
            {
                if (u.IsFile)
                {
                    return File.ReadAllBytes(u.LocalPath);
                }
                if ((u.Scheme == "http" || u.Scheme == "https") && u.IsLoopback)
                {
                    using (var http = new System.Net.Http.HttpClient())
                    {
                        return http.GetByteArrayAsync(u).GetAwaiter().GetResult();
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Net.Http.HttpRequestException)
            {
            }
            return null;
        }

        private void AddDocument(PrintJob job, string format, string name, byte[] data, bool last)
        {
            lock (_device.Lock)
            {
                job.Documents.Add(new PrintDocument { Format = format, Name = name, Data = data });
                job.Pages += CountPages(format, data);
                job.State = PrintJobState.Processing;
                job.StateReason = "job-printing";
            }
            if (last)
            {
                Finish(job);
            }
            else
            {
                lock (_device.Lock)
                {
                    job.State = PrintJobState.Pending;
                    job.StateReason = "job-incoming";
                }
            }
        }

        private void Finish(PrintJob job)
        {
            lock (_device.Lock)
            {
                if (job.State == PrintJobState.Pending || job.State == PrintJobState.Processing)
                {
                    job.State = PrintJobState.Completed;
                    job.StateReason = "job-completed-successfully";
                    job.Completed = DateTime.UtcNow;
                }
            }
        }

        /// <summary>Pages in a document: PDF page objects, PWG/URF raster page headers, else one.</summary>
        private static int CountPages(string format, byte[] data)
        {
            var text = Encoding.ASCII.GetString(data);
            int Count(string what) => (text.Length - text.Replace(what, "").Length) / what.Length;
            if (format == "application/pdf" || text.StartsWith("%PDF"))
            {
                return Math.Max(1, Count("/Type /Page") + Count("/Type/Page") - Count("/Type /Pages") - Count("/Type/Pages"));
            }
            if (format == "image/pwg-raster")
            {
                return Math.Max(1, Count("PwgRaster"));
            }
            if (format == "image/urf" && data.Length >= 12)
            {
                return Math.Max(1, (data[8] << 24) | (data[9] << 16) | (data[10] << 8) | data[11]);
            }
            return data.Length > 0 ? 1 : 0;
        }

        private List<IppAttr> JobAttributes(PrintJob job, string printerUri)
        {
            lock (_device.Lock)
            {
                var attrs = new List<IppAttr>
                {
                    new IppAttr("job-id", Integer, job.Id),
                    new IppAttr("job-uri", Uri, printerUri + "/" + job.Id),
                    new IppAttr("job-printer-uri", Uri, printerUri),
                    new IppAttr("job-state", Enum, (int)job.State),
                    new IppAttr("job-state-reasons", Keyword, job.StateReason),
                    new IppAttr("job-state-message", Text, job.State.ToString()),
                    new IppAttr("job-name", Name, job.Name),
                    new IppAttr("job-originating-user-name", Name, job.User),
                    new IppAttr("job-impressions-completed", Integer, job.State == PrintJobState.Completed ? job.Pages : 0),
                    new IppAttr("job-media-sheets-completed", Integer, job.State == PrintJobState.Completed ? job.Pages : 0),
                    new IppAttr("number-of-documents", Integer, job.Documents.Count),
                    new IppAttr("time-at-creation", Integer, Seconds(job.Created)),
                };
                attrs.Add(job.Completed.HasValue ? new IppAttr("time-at-completed", Integer, Seconds(job.Completed.Value)) : new IppAttr("time-at-completed", NoValue, ""));
                return attrs;
            }
        }

        private int Seconds(DateTime t) => (int)(t - _started).TotalSeconds + 1;

        private List<IppAttr> PrinterAttributes(string printerUri, List<string> requested)
        {
            bool active;
            lock (_device.Lock)
            {
                active = _device.PrintJobs.Any(j => j.State == PrintJobState.Processing);
            }
            List<IppAttr> Col(params IppAttr[] members) => members.ToList();
            List<IppAttr> MediaCol((string Keyword, int X, int Y) m, string source, string type, int margin) => Col(
                new IppAttr("media-size", BegCollection, Col(new IppAttr("x-dimension", Integer, m.X), new IppAttr("y-dimension", Integer, m.Y))),
                new IppAttr("media-size-name", Keyword, m.Keyword),
                new IppAttr("media-source", Keyword, source),
                new IppAttr("media-type", Keyword, type),
                new IppAttr("media-top-margin", Integer, margin), new IppAttr("media-bottom-margin", Integer, margin),
                new IppAttr("media-left-margin", Integer, margin), new IppAttr("media-right-margin", Integer, margin));

            // Apart from printer-state and printer-state-message, which follow whether any job is
            // Processing (4 when one is, 3 when idle), and the marker attributes taken from the
            // device's supplies, every value here is fixed. For example, queued-job-count is
            // always 0 and printer-state-reasons always "none", where a real printer reports its
            // queue and its conditions.
            var all = new List<IppAttr>
            {
                new IppAttr("printer-uri-supported", Uri, printerUri),
                new IppAttr("uri-security-supported", Keyword, "none"),
                new IppAttr("uri-authentication-supported", Keyword, "none"),
                new IppAttr("printer-name", Name, _device.DeviceHostName),
                new IppAttr("printer-info", Text, PrinterStandIn.MakeAndModel),
                new IppAttr("printer-location", Text, ""),
                new IppAttr("printer-make-and-model", Text, PrinterStandIn.MakeAndModel),
                new IppAttr("printer-device-id", Text, "MFG:IXVEVO;MDL:" + PrinterStandIn.ModelName + ";CMD:PDF,JPEG,PWGRaster,URF;CLS:PRINTER;SN:" + _device.DeviceSerialNumber + ";"),
                new IppAttr("printer-uuid", Uri, "urn:uuid:" + _device.Uuid),
                new IppAttr("printer-firmware-string-version", Text, "STANDIN_1.0"),
                new IppAttr("printer-state", Enum, active ? 4 : 3),
                new IppAttr("printer-state-reasons", Keyword, "none"),
                new IppAttr("printer-state-message", Text, active ? "Printing" : "Ready"),
                new IppAttr("printer-is-accepting-jobs", Boolean, true),
                new IppAttr("queued-job-count", Integer, 0),
                new IppAttr("printer-up-time", Integer, Seconds(DateTime.UtcNow)),
                new IppAttr("ipp-versions-supported", Keyword, "1.1", "2.0"),
                new IppAttr("operations-supported", Enum, 0x0002, 0x0004, 0x0005, 0x0006, 0x0007, 0x0008, 0x0009, 0x000A, 0x000B, 0x003B, 0x003C),
                new IppAttr("charset-configured", Charset, "utf-8"),
                new IppAttr("charset-supported", Charset, "utf-8"),
                new IppAttr("natural-language-configured", Language, "en"),
                new IppAttr("generated-natural-language-supported", Language, "en"),
                new IppAttr("document-format-default", MimeType, "application/octet-stream"),
                new IppAttr("document-format-supported", MimeType, Formats),
                new IppAttr("compression-supported", Keyword, "none"),
                new IppAttr("pdl-override-supported", Keyword, "attempted"),
                new IppAttr("multiple-document-jobs-supported", Boolean, false),
                new IppAttr("color-supported", Boolean, true),
                new IppAttr("copies-default", Integer, 1),
                new IppAttr("copies-supported", RangeOfInteger, (1, 99)),
                new IppAttr("sides-default", Keyword, "one-sided"),
                new IppAttr("sides-supported", Keyword, "one-sided", "two-sided-long-edge", "two-sided-short-edge"),
                new IppAttr("print-color-mode-default", Keyword, "auto"),
                new IppAttr("print-color-mode-supported", Keyword, "auto", "color", "monochrome"),
                new IppAttr("print-quality-default", Enum, 4),
                new IppAttr("print-quality-supported", Enum, 3, 4, 5),
                new IppAttr("orientation-requested-default", Enum, 3),
                new IppAttr("orientation-requested-supported", Enum, 3, 4, 5, 6),
                new IppAttr("print-scaling-default", Keyword, "auto"),
                new IppAttr("print-scaling-supported", Keyword, "auto", "auto-fit", "fill", "fit", "none"),
                new IppAttr("printer-resolution-default", Resolution, (600, 600)),
                new IppAttr("printer-resolution-supported", Resolution, (300, 300), (600, 600)),
                new IppAttr("page-ranges-supported", Boolean, true),
                new IppAttr("media-default", Keyword, Media[0].Keyword),
                new IppAttr("media-supported", Keyword, Media.Select(m => (object)m.Keyword).ToArray()),
                new IppAttr("media-ready", Keyword, Media[0].Keyword, Media[3].Keyword),
                new IppAttr("media-source-supported", Keyword, "auto", "main", "photo"),
                new IppAttr("media-type-supported", Keyword, "stationery", "photographic-glossy", "photographic-matte", "envelope", "cardstock"),
                new IppAttr("media-top-margin-supported", Integer, 0, 296),
                new IppAttr("media-bottom-margin-supported", Integer, 0, 296),
                new IppAttr("media-left-margin-supported", Integer, 0, 296),
                new IppAttr("media-right-margin-supported", Integer, 0, 296),
                new IppAttr("media-size-supported", BegCollection, Media.Select(m => (object)Col(new IppAttr("x-dimension", Integer, m.X), new IppAttr("y-dimension", Integer, m.Y))).ToArray()),
                new IppAttr("media-col-default", BegCollection, MediaCol(Media[0], "main", "stationery", 296)),
                new IppAttr("media-col-ready", BegCollection, MediaCol(Media[0], "main", "stationery", 296), MediaCol(Media[3], "photo", "photographic-glossy", 0)),
                new IppAttr("media-col-supported", Keyword, "media-size", "media-size-name", "media-source", "media-type", "media-top-margin", "media-bottom-margin", "media-left-margin", "media-right-margin"),
                new IppAttr("job-creation-attributes-supported", Keyword, "copies", "media", "media-col", "sides", "print-color-mode", "print-quality", "orientation-requested", "print-scaling", "page-ranges", "printer-resolution"),
                new IppAttr("marker-names", Name, _device.Supplies.Select(s => (object)(s.Color.ToLowerInvariant() + " ink")).ToArray()),
                new IppAttr("marker-colors", Name, _device.Supplies.Select(s => (object)s.Rgb).ToArray()),
                new IppAttr("marker-types", Keyword, _device.Supplies.Select(s => (object)"ink-cartridge").ToArray()),
                new IppAttr("marker-levels", Integer, _device.Supplies.Select(s => (object)s.Level).ToArray()),
                new IppAttr("marker-low-levels", Integer, _device.Supplies.Select(s => (object)10).ToArray()),
                new IppAttr("marker-high-levels", Integer, _device.Supplies.Select(s => (object)100).ToArray()),
            };
            var database = new IppAttr("media-col-database", BegCollection, Media.SelectMany(m => new object[] { MediaCol(m, "main", "stationery", 296), MediaCol(m, "main", "photographic-glossy", 0) }).ToArray());
            if (requested == null || requested.Contains("all"))
            {
                return all;
            }
            // The group names "printer-description" and "job-template" each return the whole list,
            // not the subset of attributes that belongs to that group as on a real printer.
            // media-col-database is added only when it is named; "all" and no request leave it
            // out.
            var answer = all.Where(a => requested.Contains(a.Name) || requested.Contains("printer-description") || requested.Contains("job-template")).ToList();
            if (requested.Contains("media-col-database"))
            {
                answer.Add(database);
            }
            return answer;
        }

        #region encoding

        private byte[] Response(int status, int requestId, string printerUri, params (byte Tag, List<IppAttr> Attrs)[] groups)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)2);
            w.Write((byte)0);
            WriteShort(w, status);
            WriteInt(w, requestId);
            w.Write(OperationGroup);
            WriteAttr(w, new IppAttr("attributes-charset", Charset, "utf-8"));
            WriteAttr(w, new IppAttr("attributes-natural-language", Language, "en"));
            if (status >= 0x0400)
            {
                WriteAttr(w, new IppAttr("status-message", Text, "status 0x" + status.ToString("x4")));
            }
            foreach (var g in groups)
            {
                w.Write(g.Tag);
                foreach (var a in g.Attrs)
                {
                    WriteAttr(w, a);
                }
            }
            w.Write(EndGroup);
            return ms.ToArray();
        }

        private static void WriteAttr(BinaryWriter w, IppAttr a)
        {
            bool first = true;
            foreach (var (tag, value) in a.Values)
            {
                w.Write(tag);
                WriteString(w, first ? a.Name : "");
                first = false;
                WriteValue(w, tag, value);
            }
        }

        private static void WriteValue(BinaryWriter w, byte tag, object value)
        {
            switch (tag)
            {
                case Integer:
                case Enum:
                    WriteShort(w, 4);
                    WriteInt(w, (int)value);
                    break;
                case Boolean:
                    WriteShort(w, 1);
                    w.Write((byte)((bool)value ? 1 : 0));
                    break;
                case RangeOfInteger:
                    var range = ((int, int))value;
                    WriteShort(w, 8);
                    WriteInt(w, range.Item1);
                    WriteInt(w, range.Item2);
                    break;
                case Resolution:
                    var res = ((int, int))value;
                    WriteShort(w, 9);
                    WriteInt(w, res.Item1);
                    WriteInt(w, res.Item2);
                    w.Write((byte)3);
                    break;
                case BegCollection:
                    WriteShort(w, 0);
                    foreach (var member in (List<IppAttr>)value)
                    {
                        bool first = true;
                        foreach (var (mtag, mvalue) in member.Values)
                        {
                            if (first)
                            {
                                w.Write(MemberName);
                                WriteString(w, "");
                                WriteString(w, member.Name);
                                first = false;
                            }
                            w.Write(mtag);
                            WriteString(w, "");
                            WriteValue(w, mtag, mvalue);
                        }
                    }
                    w.Write(EndCollection);
                    WriteString(w, "");
                    WriteShort(w, 0);
                    break;
                case NoValue:
                    WriteShort(w, 0);
                    break;
                default:
                    WriteString(w, (string)value);
                    break;
            }
        }

        private static List<(byte Tag, List<IppAttr> Attrs)> ReadGroups(BinaryReader r)
        {
            var groups = new List<(byte Tag, List<IppAttr> Attrs)>();
            List<IppAttr> current = null;
            IppAttr last = null;
            while (true)
            {
                byte tag = r.ReadByte();
                if (tag == EndGroup)
                {
                    return groups;
                }
                if (tag < 0x10)
                {
                    current = new List<IppAttr>();
                    groups.Add((tag, current));
                    continue;
                }
                var name = ReadString(r);
                var value = ReadValue(r, tag);
                if (name.Length == 0 && last != null)
                {
                    last.Values.Add((tag, value));
                }
                else
                {
                    last = new IppAttr(name, tag, value);
                    current?.Add(last);
                }
            }
        }

        private static object ReadValue(BinaryReader r, byte tag)
        {
            int length = ReadShort(r);
            var bytes = r.ReadBytes(length);
            if (bytes.Length < length)
            {
                throw new EndOfStreamException();
            }
            switch (tag)
            {
                case Integer:
                case Enum:
                    // An integer or enum whose length is not 4 reads as 0 here, rather than being
                    // rejected as a malformed request.
                    return length == 4 ? (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3] : 0;
                case Boolean:
                    return bytes.Any(b => b != 0);
                case RangeOfInteger:
                    return Read32(bytes, 0) + "-" + Read32(bytes, 4);
                case Resolution:
                    return Read32(bytes, 0) + "x" + Read32(bytes, 4) + (bytes.Length > 8 && bytes[8] == 4 ? "dpcm" : "dpi");
                case BegCollection:
                    return ReadCollection(r);
                case OctetString:
                case DateTimeTag:
                    return bytes;
                default:
                    return Encoding.UTF8.GetString(bytes);
            }
        }

        private static List<IppAttr> ReadCollection(BinaryReader r)
        {
            var members = new List<IppAttr>();
            IppAttr member = null;
            while (true)
            {
                byte tag = r.ReadByte();
                ReadString(r);
                if (tag == EndCollection)
                {
                    ReadValue(r, tag);
                    return members;
                }
                if (tag == MemberName)
                {
                    member = new IppAttr((string)ReadValue(r, tag), tag);
                    members.Add(member);
                    continue;
                }
                var value = ReadValue(r, tag);
                member?.Values.Add((tag, value));
            }
        }

        private static int Read32(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        private static int ReadShort(BinaryReader r)
        {
            var b = r.ReadBytes(2);
            if (b.Length < 2)
            {
                throw new EndOfStreamException();
            }
            return (b[0] << 8) | b[1];
        }

        private static int ReadInt(BinaryReader r)
        {
            var b = r.ReadBytes(4);
            if (b.Length < 4)
            {
                throw new EndOfStreamException();
            }
            return Read32(b, 0);
        }

        private static string ReadString(BinaryReader r)
        {
            int length = ReadShort(r);
            return Encoding.UTF8.GetString(r.ReadBytes(length));
        }

        private static void WriteShort(BinaryWriter w, int v)
        {
            w.Write((byte)(v >> 8));
            w.Write((byte)v);
        }

        private static void WriteInt(BinaryWriter w, int v)
        {
            w.Write((byte)(v >> 24));
            w.Write((byte)(v >> 16));
            w.Write((byte)(v >> 8));
            w.Write((byte)v);
        }

        private static void WriteString(BinaryWriter w, string s)
        {
            var b = Encoding.UTF8.GetBytes(s ?? "");
            WriteShort(w, b.Length);
            w.Write(b);
        }

        #endregion
    }
}
