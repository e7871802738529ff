// Stand-in for the online set-up service (not any real service): it keeps the install and user
// sessions the program opens, with the session data sent and patched, claims the printer for the
// user when the data carries both the printer's claim postcard and the user's token, and serves
// each session's first-print page. The real service commands the set-up step by step; this one gives
// each new session the actions its starter named for the session's kind (OwsActions), one per poll in
// that order once the one before is done, each with the address its result goes to; an action is done
// when the program reports it there, and then none remain. The page a StartWebFrame points at is
// served here too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs.Cloud
{
    /// <summary>An install (printer set-up) or user session: the data sent, then each patch.</summary>
    public sealed class OwsSession
    {
        public string Id { get; set; } = CloudStandIn.NewId();
        /// <summary>"installs" or "users".</summary>
        public string Kind { get; set; }
        public JsonNode Data { get; set; }
        public List<JsonNode> Patches { get; } = new List<JsonNode>();
        public int Polls { get; set; }
        /// <summary>The actions this session gives, in order.</summary>
        public List<OwsStep> Steps { get; } = new List<OwsStep>();
    }

    /// <summary>An action a session gives: its command, whether a poll gave it, and the result the program reported at its resultUrl.</summary>
    public sealed class OwsStep
    {
        public string Command { get; set; }
        /// <summary>For a StartWebFrame, the name of the stand-in's page that it shows.</summary>
        public string Page { get; set; }
        public bool Given { get; set; }
        /// <summary>The completion the program sent (completionCode, value, events); null until then.</summary>
        public JsonNode Result { get; set; }
        public bool Done => Result != null;
    }

    public sealed partial class CloudStandIn
    {
        public List<OwsSession> OwsSessions { get; } = new List<OwsSession>();

        /// <summary>
        /// The actions that each new session of a kind ("installs", "users") gives, in order: a
        /// command's name, or "StartWebFrame:PAGE" for a web frame showing the stand-in's page PAGE.
        /// </summary>
        public Dictionary<string, List<string>> OwsActions { get; } = new Dictionary<string, List<string>>();

        /// <summary>Each account-features question the set-up sent.</summary>
        public List<JsonNode> AccountFeatureRequests { get; } = new List<JsonNode>();
    }

    internal sealed class Ows : Service
    {
        private const string Root = "/ows/v9/";

        public Ows(CloudStandIn cloud) : base(cloud)
        {
        }

        public override bool Handle(Request req)
        {
            string[] m;
            if (!req.Path.StartsWith(Root, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (req.Is("GET", Root + "config"))
            {
                Config(req);
            }
            else if (req.Is("POST", Root + "installs") || req.Is("POST", Root + "ucdeUser"))
            {
                NewSession(req, req.Path.TrimEnd('/').EndsWith("installs", StringComparison.OrdinalIgnoreCase) ? "installs" : "users");
            }
            else if ((m = req.Match("GET", Root + "installs/*")) != null)
            {
                lock (Cloud.Lock)
                {
                    var session = Cloud.OwsSessions.FirstOrDefault(s => s.Id == m[0] && s.Kind == "installs");
                    if (session == null)
                    {
                        req.SendJson(404, new JsonObject { ["error"] = "no such install" });
                    }
                    else
                    {
                        req.SendJson(200, new JsonObject { [session.Id] = SessionUrl(req, session) });
                    }
                }
            }
            else if ((m = req.Match("GET", Root + "*/*/session/actions/next")) != null)
            {
                WithSession(req, m, session => NextActions(req, session));
            }
            else if ((m = req.Match("PUT", Root + "*/*/session/actions/*")) != null)
            {
                WithSession(req, m, session =>
                {
                    var step = int.TryParse(m[2], out var i) && i >= 0 && i < session.Steps.Count ? session.Steps[i] : null;
                    if (step == null || !step.Given || req.Json == null)
                    {
                        req.SendJson(step == null ? 404 : 400, new JsonObject { ["error"] = "no such action given, or no result" });
                        return;
                    }
                    step.Result = req.Json;
                    req.SendJson(200, new JsonObject { ["actionId"] = i.ToString(CultureInfo.InvariantCulture) });
                });
            }
            else if ((m = req.Match("GET", Root + "*/*/pages/*")) != null)
            {
                WithSession(req, m, session =>
                {
                    var title = WebUtility.HtmlEncode(m[2]);
                    req.SendText(200, "<!DOCTYPE html><html><head><title>" + title + "</title></head><body><h1>" + title + "</h1><p>"
                        + WebUtility.HtmlEncode(session.Kind + " session " + session.Id) + "</p></body></html>", "text/html; charset=utf-8");
                });
            }
            else if ((m = req.Match("PATCH", Root + "*/*/session")) != null || (m = req.Match("PATCH", Root + "*/*/user")) != null)
            {
                WithSession(req, m, session =>
                {
                    JsonNode patch;
                    try
                    {
                        patch = JsonNode.Parse(req.Body);
                    }
                    catch (System.Text.Json.JsonException)
                    {
                        req.SendJson(400, new JsonObject { ["error"] = "the session data is not JSON" });
                        return;
                    }
                    session.Patches.Add(patch);
                    Claim(patch);
                    req.SendJson(200, new JsonObject { ["id"] = session.Id });
                });
            }
            else if ((m = req.Match("GET", Root + "*/*/firstprint")) != null)
            {
                WithSession(req, m, session => req.Send(200, FirstPrint(session), "application/pdf"));
            }
            else if (req.Is("POST", Root + "accountFeatures"))
            {
                lock (Cloud.Lock)
                {
                    Cloud.AccountFeatureRequests.Add(req.Json);
                }
                req.SendJson(200, new JsonObject
                {
                    ["accountService"] = "HPID",
                    ["accountServiceUri"] = req.Root + "/authz/landing",
                    ["accountLandingPage"] = req.Root + "/authz/landing",
                    ["valuePropUri"] = req.Root + "/web/valueprop",
                    ["accountServiceMandatory"] = false
                });
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The service's settings: it serves every region for the connected services, Instant Ink
        /// only where a test offers plans.
        /// </summary>
        private void Config(Request req)
        {
            var regions = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => { try { return new RegionInfo(c.Name).TwoLetterISORegionName; } catch (ArgumentException) { return null; } })
                .Where(r => r != null && r.Length == 2).Distinct().OrderBy(r => r).ToList();
            lock (Cloud.Lock)
            {
                req.SendJson(200, new JsonObject
                {
                    ["apiVersion"] = "9.0",
                    ["apiMajorVersionNum"] = "9",
                    ["apiMinorVersionNum"] = "0",
                    ["codeVersion"] = "stand-in",
                    ["actionsGetTimeoutMin"] = "0",
                    ["actionsGetTimeoutMax"] = "180",
                    ["actionsGetTimeoutDefault"] = "180",
                    ["hpConnectedCountries"] = new JsonArray(regions.Select(r => (JsonNode)r).ToArray()),
                    ["inkSubscriptionCountries"] = new JsonArray(Cloud.InstantInkPlans.Keys.Select(k => k.Region == "UK" ? "GB" : k.Region).Distinct().Select(r => (JsonNode)r).ToArray()),
                    ["accountService"] = "HPID"
                });
            }
        }

        /// <summary>
        /// Opens a session with the data posted: its id, first-print and user addresses as strings,
        /// and its address in Location.
        /// </summary>
        private void NewSession(Request req, string kind)
        {
            if (req.Json == null)
            {
                req.SendJson(400, new JsonObject { ["error"] = "the session data is not JSON" });
                return;
            }
            var session = new OwsSession { Kind = kind, Data = req.Json };
            lock (Cloud.Lock)
            {
                foreach (var action in Cloud.OwsActions.TryGetValue(kind, out var actions) ? actions : new List<string>())
                {
                    var parts = action.Split(':', 2);
                    session.Steps.Add(new OwsStep { Command = parts[0], Page = parts.Length > 1 ? parts[1] : null });
                }
                Cloud.OwsSessions.Add(session);
                Claim(session.Data);
            }
            var address = req.Root + Root + kind + "/" + session.Id;
            req.SendJson(201, new JsonObject
            {
                ["id"] = session.Id,
                ["first_print_url"] = address + "/firstprint",
                ["user_url"] = address + "/user"
            }, new Dictionary<string, string> { ["Location"] = SessionUrl(req, session) });
        }

        /// <summary>
        /// Session data with the user's token (user.authz_access_token) and the printer's postcard
        /// (device.claimPostcard or cdmClaimPostcard) claims the printer, named as its CDM system
        /// identity gives (call under the lock).
        /// </summary>
        private void Claim(JsonNode data)
        {
            CloudUser user;
            string uuid;
            try
            {
                user = Request.UserOfToken((string)data?["user"]?["authz_access_token"]);
                uuid = CloudStandIn.UuidOfPostcard((string)data?["device"]?["claimPostcard"] ?? (string)data?["device"]?["cdmClaimPostcard"]);
            }
            catch (InvalidOperationException)
            {
                return;
            }
            if (user == null || uuid == null)
            {
                return;
            }
            var printer = Cloud.Claim(uuid, user.Id);
            var identity = data["device"]["cdmSystemIdentity"] as JsonObject;
            printer.SerialNumber = (string)identity?["serialNumber"] ?? printer.SerialNumber;
            printer.ProductNumber = (string)identity?["productNumber"] ?? printer.ProductNumber;
            printer.ModelName = (string)identity?["makeAndModel"]?["name"] ?? printer.ModelName;
            printer.FirmwareVersion = (string)identity?["firmwareVersion"] ?? printer.FirmwareVersion;
        }

        /// <summary>
        /// The next action not yet given, once every one given is done (none while one is still
        /// under way); when all are given and done, none remain.
        /// </summary>
        private static void NextActions(Request req, OwsSession session)
        {
            session.Polls++;
            var actions = new JsonArray();
            int next = session.Steps.FindIndex(s => !s.Given);
            bool waiting = session.Steps.Any(s => s.Given && !s.Done);
            if (next >= 0 && !waiting)
            {
                var step = session.Steps[next];
                step.Given = true;
                var address = req.Root + Root + session.Kind + "/" + session.Id;
                var parameters = new JsonObject();
                if (step.Page != null)
                {
                    parameters["url"] = address + "/pages/" + Uri.EscapeDataString(step.Page);
                }
                actions.Add(new JsonObject
                {
                    ["command"] = step.Command,
                    ["Params"] = parameters,
                    ["resultUrl"] = address + "/session/actions/" + next.ToString(CultureInfo.InvariantCulture),
                    ["actionId"] = next.ToString(CultureInfo.InvariantCulture)
                });
            }
            req.SendJson(200, new JsonObject { ["actions"] = actions, ["noRemainingActions"] = next < 0 && !waiting, ["exitActions"] = new JsonArray() });
        }

        private void WithSession(Request req, string[] m, Action<OwsSession> action)
        {
            lock (Cloud.Lock)
            {
                var session = Cloud.OwsSessions.FirstOrDefault(s => s.Id == m[1] && s.Kind == m[0]);
                if (session == null)
                {
                    req.SendJson(404, new JsonObject { ["error"] = "no such session" });
                    return;
                }
                action(session);
            }
        }

        private static string SessionUrl(Request req, OwsSession session) => req.Root + Root + session.Kind + "/" + session.Id + "/session";

        /// <summary>A one-page PDF that tells of the session's set-up.</summary>
        private static byte[] FirstPrint(OwsSession session)
        {
            var stream = "BT /F1 24 Tf 72 700 Td (Your printer is set up. Session " + session.Id + ") Tj ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(stream) + " >>\nstream\n" + stream + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
