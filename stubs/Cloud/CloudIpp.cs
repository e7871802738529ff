// Stand-in for the cloud's IPP end point of a claimed printer (not any real service): the program
// prints remotely by sending IPP to it with the user's token. It keeps the jobs and documents it
// is sent for the user's printer and passes nothing on to any printer: a job with its documents
// is completed after CloudStandIn.StepTime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Stubs.Cloud
{
    /// <summary>A job sent to a claimed printer through the cloud.</summary>
    public sealed class CloudPrintJob
    {
        public int Id { get; set; }
        public string PrinterCloudId { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public List<byte[]> Documents { get; } = new List<byte[]>();
        /// <summary>IPP job-state: 3 pending, 5 processing, 7 canceled, 8 aborted, 9 completed.</summary>
        public int State { get; set; } = 3;
    }

    public sealed partial class CloudStandIn
    {
        public List<CloudPrintJob> CloudPrintJobs { get; } = new List<CloudPrintJob>();
    }

    internal sealed class CloudIpp : Service
    {
        public const string Path = "/avatar/ipp/";

        private const byte OperationGroup = 0x01, JobGroup = 0x02, EndOfAttributes = 0x03, PrinterGroup = 0x04;
        private const byte IntegerTag = 0x21, BooleanTag = 0x22, EnumTag = 0x23, TextTag = 0x41, NameTag = 0x42, KeywordTag = 0x44,
            UriTag = 0x45, CharsetTag = 0x47, LanguageTag = 0x48, MimeTag = 0x49;

        public CloudIpp(CloudStandIn cloud) : base(cloud)
        {
        }

        public override bool Handle(Request req)
        {
            var m = req.Match("POST", Path + "*");
            if (m == null)
            {
                return false;
            }
            var user = req.RequireUser();
            if (user == null)
            {
                return true;
            }
            Dictionary<string, List<(byte Tag, byte[] Value)>> attributes;
            byte[] data;
            short operation;
            int requestId;
            try
            {
                (operation, requestId, attributes, data) = Parse(req.Body);
            }
            catch (Exception e) when (e is EndOfStreamException || e is IOException)
            {
                req.Send(400);
                return true;
            }
            lock (Cloud.Lock)
            {
                var printer = Cloud.Printers.FirstOrDefault(p => p.CloudId == m[0]);
                if (printer == null || !printer.Authorizes(user.Id))
                {
                    req.Send(200, Answer(0x0406, requestId), "application/ipp");
                    return true;
                }
                var jobUri = req.Root + Path + printer.CloudId + "/jobs/";
                var job = Int(attributes, "job-id") is int id ? Cloud.CloudPrintJobs.FirstOrDefault(j => j.Id == id && j.PrinterCloudId == printer.CloudId) : null;
                switch (operation)
                {
                    case 0x000B: // Get-Printer-Attributes
                        // requested-attributes is not read: this answer always gives these six
                        // printer attributes, where an IPP printer returns the ones asked for.
                        req.Send(200, Answer(0, requestId, PrinterGroup,
                            (UriTag, "printer-uri-supported", new object[] { req.Root + Path + printer.CloudId }),
                            (NameTag, "printer-name", new object[] { printer.ModelName ?? printer.ProductNumber ?? printer.CloudId }),
                            (EnumTag, "printer-state", new object[] { printer.ConnectionState == "online" ? 3 : 5 }),
                            (BooleanTag, "printer-is-accepting-jobs", new object[] { printer.ConnectionState == "online" }),
                            (MimeTag, "document-format-supported", new object[] { "application/pdf", "image/jpeg", "image/png", "application/vnd.hp-pcl" }),
                            (EnumTag, "operations-supported", new object[] { 0x0002, 0x0004, 0x0005, 0x0006, 0x0007, 0x0008, 0x0009, 0x000B, 0x003B })), "application/ipp");
                        return true;
                    case 0x0004: // Validate-Job
                        req.Send(200, Answer(0, requestId), "application/ipp");
                        return true;
                    case 0x0002: // Print-Job
                    case 0x0005: // Create-Job
                        job = new CloudPrintJob
                        {
                            Id = Cloud.CloudPrintJobs.Count + 1,
                            PrinterCloudId = printer.CloudId,
                            UserId = user.Id,
                            Name = Text(attributes, "job-name")
                        };
                        Cloud.CloudPrintJobs.Add(job);
                        if (operation == 0x0002)
                        {
                            // document-format is not read, so any bytes are kept as the document,
                            // where an IPP printer rejects a format it does not support with
                            // client-error-document-format-not-supported.
                            AddDocument(job, data, true);
                        }
                        break;
                    case 0x0006: // Send-Document
                    case 0x0007: // Send-URI
                        if (job == null || job.State != 3)
                        {
                            req.Send(200, Answer((short)(job == null ? 0x0406 : 0x0407), requestId), "application/ipp");
                            return true;
                        }
                        if (operation == 0x0007)
                        {
                            var uri = Text(attributes, "document-uri");
                            data = Cloud.StoredFiles.FirstOrDefault(f => f.UserId == user.Id && uri != null && uri.EndsWith("/" + f.Id + "?key=" + f.Key))?.Data;
                            if (data == null)
                            {
                                req.Send(200, Answer(0x0424, requestId), "application/ipp");
                                return true;
                            }
                        }
                        AddDocument(job, data, Bool(attributes, "last-document"));
                        break;
                    case 0x003B: // Close-Job
                        if (job != null && job.State == 3)
                        {
                            AddDocument(job, null, true);
                        }
                        break;
                    case 0x0008: // Cancel-Job
                        if (job != null && (job.State == 3 || job.State == 5))
                        {
                            job.State = 7;
                        }
                        else if (job != null)
                        {
                            req.Send(200, Answer(0x0407, requestId), "application/ipp");
                            return true;
                        }
                        break;
                    case 0x0009: // Get-Job-Attributes
                        // The same five job attributes as every other job answer are sent,
                        // whatever requested-attributes asks for.
                        break;
                    default:
                        req.Send(200, Answer(0x0501, requestId), "application/ipp");
                        return true;
                }
                if (job == null)
                {
                    req.Send(200, Answer(0x0406, requestId), "application/ipp");
                    return true;
                }
                req.Send(200, Answer(0, requestId, JobGroup,
                    (IntegerTag, "job-id", new object[] { job.Id }),
                    (UriTag, "job-uri", new object[] { jobUri + job.Id }),
                    (EnumTag, "job-state", new object[] { job.State }),
                    (KeywordTag, "job-state-reasons", new object[] { job.State == 7 ? "job-canceled-by-user" : job.State == 9 ? "job-completed-successfully" : "none" }),
                    (NameTag, "job-name", new object[] { job.Name ?? string.Empty })), "application/ipp");
            }
            return true;
        }

        /// <summary>Keeps a document; with the last one the job is processed and later completed (call under the lock).</summary>
        private void AddDocument(CloudPrintJob job, byte[] data, bool last)
        {
            if (data != null && data.Length > 0)
            {
                job.Documents.Add(data);
            }
            if (last)
            {
                job.State = job.Documents.Count > 0 ? 5 : 8;
                Cloud.Later(() =>
                {
                    if (job.State == 5)
                    {
                        job.State = 9;
                    }
                });
            }
        }

        #region IPP encoding

        private static (short, int, Dictionary<string, List<(byte, byte[])>>, byte[]) Parse(byte[] body)
        {
            var reader = new BinaryReader(new MemoryStream(body));
            // The two version bytes are read and skipped, so a request of any IPP version is
            // taken, where an IPP printer answers server-error-version-not-supported (0x0503) to a
            // version it does not support.
            reader.ReadBytes(2);
            short operation = (short)BigEndian(reader.ReadBytes(2));
            int requestId = BigEndian(reader.ReadBytes(4));
            var attributes = new Dictionary<string, List<(byte, byte[])>>();
            string last = null;
            while (true)
            {
                byte tag = reader.ReadByte();
                if (tag == EndOfAttributes)
                {
                    break;
                }
                // Group delimiters are skipped and the attributes of every group go into one map
                // by name, with no check that attributes-charset and attributes-natural-language
                // come first, which an IPP printer requires, answering client-error-bad-request
                // otherwise.
                if (tag < 0x10)
                {
                    continue;
                }
                var name = Encoding.UTF8.GetString(reader.ReadBytes(BigEndian(reader.ReadBytes(2))));
                var value = reader.ReadBytes(BigEndian(reader.ReadBytes(2)));
                last = name.Length > 0 ? name : last;
                if (last == null)
                {
                    continue;
                }
                if (!attributes.TryGetValue(last, out var values))
                {
                    attributes[last] = values = new List<(byte, byte[])>();
                }
                values.Add((tag, value));
            }
            var data = reader.ReadBytes(body.Length - (int)reader.BaseStream.Position);
            return (operation, requestId, attributes, data);
        }

        private static int BigEndian(byte[] bytes)
        {
            if (bytes.Length != 2 && bytes.Length != 4)
            {
                throw new EndOfStreamException();
            }
            return bytes.Aggregate(0, (v, b) => (v << 8) | b);
        }

        private static int? Int(Dictionary<string, List<(byte Tag, byte[] Value)>> attributes, string name) =>
            attributes.TryGetValue(name, out var v) && v[0].Value.Length == 4 ? BigEndian(v[0].Value) : (int?)null;

        private static string Text(Dictionary<string, List<(byte Tag, byte[] Value)>> attributes, string name) =>
            attributes.TryGetValue(name, out var v) ? Encoding.UTF8.GetString(v[0].Value) : null;

        private static bool Bool(Dictionary<string, List<(byte Tag, byte[] Value)>> attributes, string name) =>
            attributes.TryGetValue(name, out var v) && v[0].Value.Length == 1 && v[0].Value[0] != 0;

        /// <summary>An IPP/2.0 answer: the status, the operation attributes and one group of attributes.</summary>
        private static byte[] Answer(short status, int requestId, byte group = 0, params (byte Tag, string Name, object[] Values)[] attributes)
        {
            var ms = new MemoryStream();
            void Bytes(params byte[] b) => ms.Write(b, 0, b.Length);
            void Short(int v) => Bytes((byte)(v >> 8), (byte)v);
            void Attribute(byte tag, string name, object value)
            {
                var nameBytes = Encoding.UTF8.GetBytes(name);
                var valueBytes = value is int i ? new[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i }
                    : value is bool b ? new[] { (byte)(b ? 1 : 0) } : Encoding.UTF8.GetBytes((string)value);
                Bytes(tag);
                Short(nameBytes.Length);
                Bytes(nameBytes);
                Short(valueBytes.Length);
                Bytes(valueBytes);
            }
            Bytes(2, 0);
            Short(status);
            Bytes((byte)(requestId >> 24), (byte)(requestId >> 16), (byte)(requestId >> 8), (byte)requestId);
            Bytes(OperationGroup);
            Attribute(CharsetTag, "attributes-charset", "utf-8");
            Attribute(LanguageTag, "attributes-natural-language", "en");
            if (status >= 0x0400)
            {
                Attribute(TextTag, "status-message", status == 0x0406 ? "no such printer or job of this user" : "not possible");
            }
            if (group != 0)
            {
                Bytes(group);
                foreach (var attribute in attributes)
                {
                    for (int i = 0; i < attribute.Values.Length; i++)
                    {
                        Attribute(attribute.Tag, i == 0 ? attribute.Name : string.Empty, attribute.Values[i]);
                    }
                }
            }
            Bytes(EndOfAttributes);
            return ms.ToArray();
        }

        #endregion
    }
}
