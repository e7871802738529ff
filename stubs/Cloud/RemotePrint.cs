// Stand-in for the cloud storage and render service of remote printing (not any real service): the
// storage links of a cloud printer, files that the program uploads to a one-time upload link, and
// render jobs over an uploaded file. It renders nothing: a job is done after
// CloudStandIn.StepTime and its output is the document as uploaded, with its own content type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Cloud
{
    /// <summary>A file of a user's cloud storage.</summary>
    public sealed class StoredFile
    {
        public string Id { get; set; } = CloudStandIn.NewId();
        /// <summary>The secret that the upload and download links carry instead of a token.</summary>
        public string Key { get; set; } = CloudStandIn.NewId();
        public string UserId { get; set; }
        public string ContentType { get; set; }
        /// <summary>Null until uploaded.</summary>
        public byte[] Data { get; set; }
    }

    /// <summary>A render job: its input file, the settings and output type asked, and its state.</summary>
    public sealed class RenderJob
    {
        public string Id { get; set; } = CloudStandIn.NewId();
        public string Key { get; set; } = CloudStandIn.NewId();
        public string UserId { get; set; }
        /// <summary>"render_to_pdf" or "render_to_print".</summary>
        public string JobType { get; set; }
        public StoredFile Input { get; set; }
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();
        public string OutputMimeType { get; set; }
        /// <summary>SUBMITTED, then DONE or ABORTED.</summary>
        public string Status { get; set; } = "SUBMITTED";
        public string ErrorCode { get; set; }
    }

    public sealed partial class CloudStandIn
    {
        public List<StoredFile> StoredFiles { get; } = new List<StoredFile>();
        public List<RenderJob> RenderJobs { get; } = new List<RenderJob>();
    }

    internal sealed class RemotePrint : Service
    {
        public const string StoragePath = "/eds/v1/files";
        public const string RenderPath = "/eds/v1/jobs/{job_type}";

        public RemotePrint(CloudStandIn cloud) : base(cloud)
        {
        }

        public override bool Handle(Request req)
        {
            string[] m;
            if (req.Is("GET", "/eds/v1/entities"))
            {
                StorageLinks(req);
            }
            else if (req.Is("POST", StoragePath))
            {
                NewFile(req);
            }
            else if ((m = req.Match("PUT", StoragePath + "/*/content")) != null)
            {
                Upload(req, m[0]);
            }
            else if ((m = req.Match("GET", StoragePath + "/*")) != null)
            {
                lock (Cloud.Lock)
                {
                    var file = Cloud.StoredFiles.FirstOrDefault(f => f.Id == m[0] && f.Key == req.Query["key"]);
                    if (file?.Data == null)
                    {
                        req.SendJson(404, new JsonObject { ["error"] = "no such file" });
                    }
                    else
                    {
                        req.Send(200, file.Data, file.ContentType);
                    }
                }
            }
            else if ((m = req.Match("POST", "/eds/v1/jobs/*")) != null)
            {
                NewJob(req, m[0]);
            }
            else if ((m = req.Match("GET", "/eds/v1/jobs/*")) != null)
            {
                var user = req.RequireUser();
                if (user != null)
                {
                    lock (Cloud.Lock)
                    {
                        var job = Cloud.RenderJobs.FirstOrDefault(j => j.Id == m[0] && j.UserId == user.Id);
                        if (job == null)
                        {
                            req.SendJson(404, new JsonObject { ["error"] = "no such job" });
                        }
                        else
                        {
                            req.SendJson(200, new JsonObject { ["job"] = JobJson(req, job) });
                        }
                    }
                }
            }
            else if ((m = req.Match("GET", "/eds/v1/jobs/*/media")) != null)
            {
                lock (Cloud.Lock)
                {
                    var job = Cloud.RenderJobs.FirstOrDefault(j => j.Id == m[0] && j.Key == req.Query["key"] && j.Status == "DONE");
                    if (job == null)
                    {
                        req.SendJson(404, new JsonObject { ["error"] = "no such output" });
                    }
                    else
                    {
                        req.Send(200, job.Input.Data, job.Input.ContentType);
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>The storage and render links for a printer that the user may print to.</summary>
        private void StorageLinks(Request req)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            lock (Cloud.Lock)
            {
                var printer = Cloud.Printers.FirstOrDefault(p => p.CloudId == req.Query["cloud-id"]);
                if (printer == null || !printer.Authorizes(user.Id))
                {
                    req.SendJson(404, new JsonObject { ["error"] = "no such printer of this user" });
                    return;
                }
                req.SendJson(200, new JsonObject
                {
                    ["version"] = "2.0",
                    ["links"] = new JsonArray(
                        new JsonObject { ["rel"] = "storage", ["href"] = req.Root + StoragePath },
                        new JsonObject { ["rel"] = "render", ["href"] = req.Root + RenderPath })
                });
            }
        }

        /// <summary>{"version", "content_type"}: a new file and its upload and download links.</summary>
        private void NewFile(Request req)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            var contentType = (string)req.Json?["content_type"];
            if (string.IsNullOrEmpty(contentType))
            {
                req.SendJson(400, new JsonObject { ["error"] = "content_type is needed" });
                return;
            }
            var file = new StoredFile { UserId = user.Id, ContentType = contentType };
            lock (Cloud.Lock)
            {
                Cloud.StoredFiles.Add(file);
            }
            req.SendJson(201, new JsonObject
            {
                ["links"] = new JsonArray(
                    new JsonObject { ["rel"] = "upload_url", ["href"] = req.Root + StoragePath + "/" + file.Id + "/content?key=" + file.Key },
                    new JsonObject { ["rel"] = "download_url", ["href"] = DownloadLink(req, file) })
            });
        }

        private void Upload(Request req, string id)
        {
            lock (Cloud.Lock)
            {
                var file = Cloud.StoredFiles.FirstOrDefault(f => f.Id == id && f.Key == req.Query["key"]);
                if (file == null)
                {
                    req.SendJson(404, new JsonObject { ["error"] = "no such upload link" });
                    return;
                }
                file.Data = req.Body;
                req.SendJson(200, new JsonObject { ["size"] = file.Data.Length });
            }
        }

        /// <summary>
        /// {"inputs": {"pointers": [{"content_type", "url"}]}, "settings": [{"name", "value"}],
        /// "output_mime_type"}: a render job over one of the user's stored files.
        /// </summary>
        private void NewJob(Request req, string jobType)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            var body = req.Json as JsonObject;
            var url = (string)body?["inputs"]?["pointers"]?[0]?["url"];
            if (jobType != "render_to_pdf" && jobType != "render_to_print" || url == null)
            {
                req.SendJson(400, new JsonObject { ["error"] = "a render job type and an input are needed" });
                return;
            }
            lock (Cloud.Lock)
            {
                var job = new RenderJob
                {
                    UserId = user.Id,
                    JobType = jobType,
                    Input = Cloud.StoredFiles.FirstOrDefault(f => f.UserId == user.Id && DownloadLink(req, f) == url),
                    OutputMimeType = (string)body["output_mime_type"]
                };
                foreach (var setting in (body["settings"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                {
                    job.Settings[(string)setting["name"] ?? string.Empty] = setting["value"]?.ToString();
                }
                Cloud.RenderJobs.Add(job);
                Cloud.Later(() =>
                {
                    if (job.Input?.Data == null)
                    {
                        job.Status = "ABORTED";
                        job.ErrorCode = "input_not_found";
                    }
                    else
                    {
                        job.Status = "DONE";
                    }
                });
                req.SendJson(201, new JsonObject { ["job"] = JobJson(req, job) });
            }
        }

        private static JsonObject JobJson(Request req, RenderJob job)
        {
            var json = new JsonObject
            {
                ["id"] = job.Id,
                ["status"] = job.Status,
                ["links"] = new JsonArray(new JsonObject { ["rel"] = "self", ["href"] = req.Root + "/eds/v1/jobs/" + job.Id })
            };
            if (job.Status == "DONE")
            {
                json["outputs"] = new JsonArray(new JsonObject
                {
                    ["mime_type"] = job.Input.ContentType,
                    ["links"] = new JsonArray(new JsonObject { ["rel"] = "media", ["href"] = req.Root + "/eds/v1/jobs/" + job.Id + "/media?key=" + job.Key })
                });
            }
            else if (job.Status == "ABORTED")
            {
                json["errors"] = new JsonArray(new JsonObject { ["code"] = job.ErrorCode });
            }
            return json;
        }

        private static string DownloadLink(Request req, StoredFile file) => req.Root + StoragePath + "/" + file.Id + "?key=" + file.Key;
    }
}
