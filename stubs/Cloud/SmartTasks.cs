// Stand-in for the Smart Tasks services (not any real service): the job service, which takes a
// job's ticket and scanned pages and keeps them (it sends, saves and recognizes nothing: a started
// job is completed after CloudStandIn.StepTime), and the session service, whose sessions let a
// printer that the user stands at (its claim postcard names it) hand scans to the user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs.Cloud
{
    /// <summary>A Smart Task job: its ticket, the pages put in, and its state code.</summary>
    public sealed class SmartTaskJob
    {
        public string Id { get; set; } = CloudStandIn.NewId();
        public string UserId { get; set; }
        public JsonObject Ticket { get; set; }
        public List<(string FileName, string ContentType, byte[] Data)> Pages { get; } = new List<(string, string, byte[])>();
        /// <summary>created, processing, completed or canceled.</summary>
        public string State { get; set; } = "created";
    }

    /// <summary>A scan session between a user and a printer.</summary>
    public sealed class ScanSession
    {
        public string UserId { get; set; }
        public string Target { get; set; }
        public string TargetFriendlyName { get; set; }
        public long Expiration { get; set; }
    }

    public sealed partial class CloudStandIn
    {
        public List<SmartTaskJob> SmartTaskJobs { get; } = new List<SmartTaskJob>();
        public List<ScanSession> ScanSessions { get; } = new List<ScanSession>();

        /// <summary>The repository types each user connected (on the web pages); none unless a test connects one.</summary>
        public Dictionary<string, HashSet<string>> ConnectedRepositories { get; } = new Dictionary<string, HashSet<string>>();
    }

    internal sealed class SmartTasks : Service
    {
        private static readonly string[] Repositories = { "googledrive", "onedrive", "dropbox", "box", "evernote", "quickbooksonline" };
        private const string Sessions = "/avatar/session/v1/sessions";

        public SmartTasks(CloudStandIn cloud) : base(cloud)
        {
        }

        public override bool Handle(Request req)
        {
            string[] m;
            if (req.Match("GET", "/jees/*/capabilities") != null)
            {
                var user = req.RequireUser();
                if (user != null)
                {
                    lock (Cloud.Lock)
                    {
                        Cloud.ConnectedRepositories.TryGetValue(user.Id, out var connected);
                        req.SendJson(200, new JsonObject
                        {
                            ["supportedConfig"] = new JsonObject
                            {
                                ["repositories"] = new JsonArray(Repositories.Select(type => (JsonNode)new JsonObject
                                {
                                    ["type"] = type,
                                    ["isAuthorized"] = connected?.Contains(type) == true,
                                    ["subFoldersSupported"] = false,
                                    ["supportedInputFileTypes"] = new JsonArray("pdf", "jpeg")
                                }).ToArray())
                            }
                        });
                    }
                }
            }
            else if (req.Match("POST", "/jees/*/smarttask") != null)
            {
                NewJob(req);
            }
            else if ((m = req.Match("POST", "/jees/*/smarttask/*/input")) != null || (m = req.Match("PUT", "/jees/*/smarttask/*/input")) != null
                || (m = req.Match("DELETE", "/jees/*/smarttask/*")) != null || (m = req.Match("PATCH", "/jees/*/smarttask/*")) != null)
            {
                JobChange(req, m[1]);
            }
            else if (req.Is("POST", Sessions) || req.Is("POST", Sessions + "/evaluate"))
            {
                NewSession(req, req.Path.TrimEnd('/').EndsWith("/evaluate"));
            }
            else if ((m = req.Match("GET", Sessions + "/*")) != null || (m = req.Match("DELETE", Sessions + "/*")) != null)
            {
                var user = req.RequireUser();
                if (user != null)
                {
                    lock (Cloud.Lock)
                    {
                        var session = Cloud.ScanSessions.FirstOrDefault(s => s.UserId == user.Id && string.Equals(s.Target, m[0], StringComparison.OrdinalIgnoreCase));
                        if (session == null)
                        {
                            req.SendJson(404, new JsonObject { ["error"] = "no session for this printer" });
                        }
                        else if (req.Method == "DELETE")
                        {
                            Cloud.ScanSessions.Remove(session);
                            req.SendJson(200, new JsonObject());
                        }
                        else
                        {
                            req.SendJson(200, SessionJson(req, session));
                        }
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>A ticket {"version", "originator", "smartTask", …}: the job is created (201).</summary>
        private void NewJob(Request req)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            if (!(req.Json is JsonObject ticket) || !(ticket["smartTask"] is JsonObject))
            {
                req.SendJson(400, new JsonObject { ["error"] = "a ticket with a smartTask is needed" });
                return;
            }
            var job = new SmartTaskJob { UserId = user.Id, Ticket = ticket };
            lock (Cloud.Lock)
            {
                Cloud.SmartTaskJobs.Add(job);
            }
            req.SendJson(201, JobJson(job));
        }

        /// <summary>
        /// POST …/input: one page (a multipart form's file); PUT …/input: all pages are in, the job
        /// starts; PATCH {"action": "cancel"}: canceled (202); DELETE: removed (202).
        /// </summary>
        private void JobChange(Request req, string id)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            lock (Cloud.Lock)
            {
                var job = Cloud.SmartTaskJobs.FirstOrDefault(j => j.Id == id && j.UserId == user.Id);
                if (job == null)
                {
                    req.SendJson(404, new JsonObject { ["error"] = "no such job" });
                    return;
                }
                bool input = req.Path.TrimEnd('/').EndsWith("/input");
                if (input && job.State != "created")
                {
                    req.SendJson(409, new JsonObject { ["error"] = "the job is " + job.State });
                    return;
                }
                if (input && req.Method == "POST")
                {
                    var page = FilePart(req);
                    if (page.Data == null)
                    {
                        req.SendJson(400, new JsonObject { ["error"] = "a multipart form with a file is needed" });
                        return;
                    }
                    job.Pages.Add(page);
                    req.SendJson(201, JobJson(job));
                }
                else if (input)
                {
                    job.State = "processing";
                    Cloud.Later(() =>
                    {
                        if (job.State == "processing")
                        {
                            job.State = "completed";
                        }
                    });
                    req.SendJson(200, JobJson(job));
                }
                else if (req.Method == "PATCH")
                {
                    if ((string)req.Json?["action"] != "cancel")
                    {
                        req.SendJson(400, new JsonObject { ["error"] = "the only action is cancel" });
                        return;
                    }
                    job.State = "canceled";
                    req.SendJson(202, JobJson(job));
                }
                else
                {
                    Cloud.SmartTaskJobs.Remove(job);
                    req.SendJson(202, new JsonObject());
                }
            }
        }

        /// <summary>
        /// A session {"version", "target", "targetFriendlyName", "claimPostcard", …}: valid when the
        /// postcard names the target printer. Evaluating only answers whether it is.
        /// </summary>
        private void NewSession(Request req, bool evaluate)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            var body = req.Json as JsonObject;
            var target = (string)body?["target"];
            var uuid = CloudStandIn.UuidOfPostcard((string)body?["claimPostcard"]);
            if (target == null || uuid == null || !string.Equals(uuid, target, StringComparison.OrdinalIgnoreCase))
            {
                req.SendJson(400, new JsonObject { ["error"] = "the claim postcard does not name the target printer" });
                return;
            }
            lock (Cloud.Lock)
            {
                var session = Cloud.ScanSessions.FirstOrDefault(s => s.UserId == user.Id && s.Target == uuid)
                    ?? new ScanSession { UserId = user.Id, Target = uuid };
                session.TargetFriendlyName = (string)body["targetFriendlyName"];
                session.Expiration = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds();
                if (evaluate)
                {
                    req.SendJson(200, SessionJson(req, session));
                    return;
                }
                if (!Cloud.ScanSessions.Contains(session))
                {
                    Cloud.ScanSessions.Add(session);
                }
                req.SendJson(200, SessionJson(req, session));
            }
        }

        private static JsonObject JobJson(SmartTaskJob job) => new JsonObject
        {
            ["id"] = job.Id,
            ["state"] = new JsonObject { ["code"] = job.State, ["reason"] = job.State == "canceled" ? "canceled by the user" : null },
            ["pages"] = job.Pages.Count
        };

        private static JsonObject SessionJson(Request req, ScanSession session) => new JsonObject
        {
            ["version"] = "1.0.0",
            ["target"] = session.Target,
            ["targetFriendlyName"] = session.TargetFriendlyName,
            ["expiration"] = session.Expiration,
            ["state"] = "active",
            ["links"] = new JsonArray(
                new JsonObject { ["rel"] = "self", ["href"] = req.Root + Sessions + "/" + session.Target },
                new JsonObject { ["rel"] = "removeSession", ["href"] = req.Root + Sessions + "/" + session.Target })
        };

        /// <summary>The first file of a multipart/form-data body: its name, content type and bytes.</summary>
        private static (string FileName, string ContentType, byte[] Data) FilePart(Request req)
        {
            var boundary = req.ContentType.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))?.Substring(9).Trim('"');
            if (string.IsNullOrEmpty(boundary))
            {
                return (null, null, null);
            }
            var body = req.Body;
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int headersStart = start + delimiter.Length + 2;
                int next = IndexOf(body, delimiter, headersStart);
                int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
                if (next < 0 || headersEnd < 0 || headersEnd > next)
                {
                    break;
                }
                var headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
                var disposition = headers.Split("\r\n").FirstOrDefault(h => h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
                var fileName = disposition.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("filename="))?.Substring(9).Trim('"');
                if (fileName != null)
                {
                    var type = headers.Split("\r\n").FirstOrDefault(h => h.StartsWith("Content-Type", StringComparison.OrdinalIgnoreCase))?.Split(':', 2)[1].Trim();
                    int dataStart = headersEnd + 4;
                    return (fileName, type, body.Skip(dataStart).Take(next - 2 - dataStart).ToArray());
                }
                start = next;
            }
            return (null, null, null);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
