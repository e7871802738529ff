// Stand-in for the cloud's data collection services (not any real service): the data valve, which
// allows a data category only for an app instance or printer whose analytics consent was given on
// the consent pages (Account.cs), its printer registrations and filters; the data ingress, which
// keeps the notifications it is sent; and the event server of CDMLib (its ServerUrl), which hands
// a token to each PC and keeps the event payloads posted with it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Stubs.Cloud
{
    public sealed partial class CloudStandIn
    {
        /// <summary>Each notification the data ingress received, with the clientId and accountId it came with.</summary>
        public List<JsonObject> Notifications { get; } = new List<JsonObject>();

        /// <summary>Each event payload CDMLib posted, as its JSON text, with the PC UUID its token is for.</summary>
        public List<(string PcUuid, string Payload)> CdmEvents { get; } = new List<(string, string)>();

        /// <summary>The data categories the valve was asked about, by app instance or printer, with its answer.</summary>
        public Dictionary<string, Dictionary<string, bool>> ValveAnswers { get; } = new Dictionary<string, Dictionary<string, bool>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The tokens handed to CDMLib, with the PC UUID each is for.</summary>
        internal Dictionary<string, string> CdmTokens { get; } = new Dictionary<string, string>();
    }

    internal sealed class DataValve : Service
    {
        public DataValve(CloudStandIn cloud) : base(cloud)
        {
        }

        public override bool Handle(Request req)
        {
            string[] m;
            if (req.Is("POST", "/datavalve/v1/controlleddata/rules"))
            {
                Rules(req);
            }
            else if (req.Is("POST", "/datavalve/v1/printers"))
            {
                Register(req);
            }
            else if ((m = req.Match("GET", "/datavalve/v1/printers/*/filters")) != null)
            {
                Filters(req, m[0]);
            }
            else if (req.Is("POST", "/ingress/v1/notifications"))
            {
                Ingress(req);
            }
            else if (req.Is("GET", "/cdm/events") || req.Is("POST", "/cdm/events"))
            {
                CdmEvents(req);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// {"clientId", "valveControllerMetadata", "printer"?, "dataCategories"}: a rule for each
        /// category. The subject is the printer when one is named, else the app instance; its
        /// analytics consent decides. A rule without "fields" lets the whole tree through.
        /// </summary>
        private void Rules(Request req)
        {
            var body = req.Json as JsonObject;
            var categories = (body?["dataCategories"] as JsonArray)?.Select(c => (string)c).ToList();
            if (categories == null || string.IsNullOrEmpty((string)body["clientId"]))
            {
                req.SendJson(400, new JsonObject { ["error"] = "clientId and dataCategories are needed" });
                return;
            }
            var metadata = body["valveControllerMetadata"] as JsonObject;
            var subject = CloudStandIn.Subject((string)body["printer"]?["uuid"] ?? (string)metadata?["appInstanceId"] ?? (string)metadata?["deviceId"]);
            lock (Cloud.Lock)
            {
                var consent = subject == null ? null : Cloud.ConsentOf(subject);
                var allowed = consent?.Analytics == true;
                if (subject != null)
                {
                    if (!Cloud.ValveAnswers.TryGetValue(subject, out var answers))
                    {
                        Cloud.ValveAnswers[subject] = answers = new Dictionary<string, bool>();
                    }
                    foreach (var category in categories)
                    {
                        answers[category] = allowed;
                    }
                }
                req.SendJson(200, new JsonObject
                {
                    ["rules"] = new JsonArray(categories.Select(category =>
                    {
                        var rule = new JsonObject { ["dataCategory"] = category, ["allowed"] = allowed };
                        if (!allowed)
                        {
                            rule["reason"] = subject == null ? "no app instance or printer named" : consent == null ? "no consent given" : "analytics not consented";
                        }
                        return (JsonNode)rule;
                    }).ToArray())
                });
            }
        }

        /// <summary>{"clientId", "uuid", "countryRegion", "productNumber", "firmwareVersion"}.</summary>
        private void Register(Request req)
        {
            var body = req.Json as JsonObject;
            var uuid = (string)body?["uuid"];
            if (string.IsNullOrEmpty(uuid) || !Guid.TryParse(CloudStandIn.Subject(uuid), out var guid))
            {
                req.SendJson(400, new JsonObject { ["error"] = "a printer uuid is needed" });
                return;
            }
            lock (Cloud.Lock)
            {
                var printer = Cloud.PrinterOf(guid.ToString());
                printer.Registered = true;
                printer.CountryRegion = (string)body["countryRegion"] ?? printer.CountryRegion;
                printer.ProductNumber = (string)body["productNumber"] ?? printer.ProductNumber;
                printer.FirmwareVersion = (string)body["firmwareVersion"] ?? printer.FirmwareVersion;
                req.SendJson(200, new JsonObject { ["uuid"] = printer.Uuid, ["registered"] = true, ["filters"] = req.Root + "/datavalve/v1/printers/" + printer.Uuid + "/filters" });
            }
        }

        /// <summary>What the valve lets through for a registered printer: each category asked about, and its answer.</summary>
        private void Filters(Request req, string uuid)
        {
            lock (Cloud.Lock)
            {
                var printer = Guid.TryParse(CloudStandIn.Subject(uuid), out var guid)
                    ? Cloud.Printers.FirstOrDefault(p => p.Uuid == guid.ToString() && p.Registered) : null;
                if (printer == null)
                {
                    req.SendJson(404, new JsonObject { ["error"] = "printer not registered" });
                    return;
                }
                Cloud.ValveAnswers.TryGetValue(CloudStandIn.Subject(uuid), out var answers);
                req.SendJson(200, new JsonObject
                {
                    ["uuid"] = printer.Uuid,
                    ["dataCollectionAllowed"] = Cloud.ConsentOf(uuid)?.Analytics == true,
                    ["filters"] = new JsonArray((answers ?? new Dictionary<string, bool>())
                        .Select(a => (JsonNode)new JsonObject { ["dataCategory"] = a.Key, ["allowed"] = a.Value }).ToArray())
                });
            }
        }

        /// <summary>{"clientId", "accountId", "notifications"}: each notification is kept.</summary>
        private void Ingress(Request req)
        {
            var body = req.Json as JsonObject;
            var notifications = body?["notifications"] as JsonArray;
            if (notifications == null || string.IsNullOrEmpty((string)body["clientId"]))
            {
                req.SendJson(400, new JsonObject { ["error"] = "clientId and notifications are needed" });
                return;
            }
            lock (Cloud.Lock)
            {
                foreach (var notification in notifications.OfType<JsonObject>())
                {
                    var kept = (JsonObject)notification.DeepClone();
                    kept["clientId"] = (string)body["clientId"];
                    kept["accountId"] = (string)body["accountId"];
                    Cloud.Notifications.Add(kept);
                }
            }
            req.SendJson(200, new JsonObject { ["received"] = notifications.Count });
        }

        /// <summary>
        /// GET with the PC's "s-uuid" header: the token for that PC, as text. POST with
        /// "Authorization: Basic token": the payload is kept; 401 for a token not given out.
        /// </summary>
        private void CdmEvents(Request req)
        {
            lock (Cloud.Lock)
            {
                if (req.Method == "GET")
                {
                    var pc = req.Header("s-uuid");
                    if (string.IsNullOrEmpty(pc))
                    {
                        req.SendText(400, "s-uuid is needed", "text/plain");
                        return;
                    }
                    var token = Cloud.CdmTokens.FirstOrDefault(t => t.Value == pc).Key;
                    if (token == null)
                    {
                        Cloud.CdmTokens[token = CloudStandIn.NewId()] = pc;
                    }
                    req.SendText(200, token, "text/plain");
                    return;
                }
                var authorization = req.Header("Authorization") ?? string.Empty;
                var given = authorization.StartsWith("Basic ") ? authorization.Substring(6).Trim() : null;
                if (given == null || !Cloud.CdmTokens.TryGetValue(given, out var pcUuid))
                {
                    req.SendText(401, "unknown token", "text/plain");
                    return;
                }
                if (req.Json == null)
                {
                    req.SendText(400, "the payload is not JSON", "text/plain");
                    return;
                }
                Cloud.CdmEvents.Add((pcUuid, req.BodyText));
                req.SendText(200, "{}", "application/json");
            }
        }
    }
}
