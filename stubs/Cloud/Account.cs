// Stand-in for the cloud's account services (not any real service): the consent pages and the
// consents they record, the user's entitlements, printer-as-a-service orders and Instant Ink (none:
// not enrolled, not paid, unless a test sets them here), the feature service, the encryption
// service, the print service's user, jobs and account settings, the print-on-the-go profiles, the
// marketing tiles (none) and the published app version.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs.Cloud
{
    /// <summary>What an app instance or a printer consented to on a consent page.</summary>
    public sealed class Consent
    {
        public bool Required { get; set; }
        public bool Analytics { get; set; }
        public bool Advertising { get; set; }
        public bool Personalization { get; set; }
        public DateTime Given { get; set; } = DateTime.UtcNow;
    }

    /// <summary>A print job waiting in the print service's queue for a user.</summary>
    public sealed class QueuedJob
    {
        public string Id { get; set; } = CloudStandIn.NewId();
        public string UserId { get; set; }
        public string PrinterId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; } = "READY";
    }

    public sealed partial class CloudStandIn
    {
        /// <summary>Consents by app instance id or printer UUID, as the consent pages recorded them.</summary>
        public Dictionary<string, Consent> Consents { get; } = new Dictionary<string, Consent>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A user's entitlements and program level ("ICDE", or "Connected" for HP+); unset: none, ICDE.</summary>
        public Dictionary<string, (string[] Entitlements, string ProgramLevel)> Entitlements { get; } = new Dictionary<string, (string[], string)>();

        /// <summary>A user's printer-as-a-service orders, as the service answers them; unset: none.</summary>
        public Dictionary<string, JsonArray> PaaSOrders { get; } = new Dictionary<string, JsonArray>();

        /// <summary>Users enrolled in Instant Ink; none unless a test enrols one.</summary>
        public HashSet<string> InstantInkEnrolled { get; } = new HashSet<string>();

        /// <summary>Instant Ink plans offered by region and plan type, as monthly prices in cents; none unless a test offers some.</summary>
        public Dictionary<(string Region, string Type), int[]> InstantInkPlans { get; } = new Dictionary<(string, string), int[]>();

        /// <summary>The print service's queue.</summary>
        public List<QueuedJob> QueuedJobs { get; } = new List<QueuedJob>();

        /// <summary>The print service's account setting allowPersistentConnectionProfile, by account.</summary>
        public Dictionary<string, (bool Allow, DateTimeOffset Updated)> AccountSettings { get; } = new Dictionary<string, (bool, DateTimeOffset)>();

        /// <summary>Print-on-the-go profiles made: id, user and device.</summary>
        public List<(string Id, string UserId, string DeviceId)> AirPrintProfiles { get; } = new List<(string, string, string)>();

        /// <summary>The newest version of the app that the update service publishes.</summary>
        public string LatestAppVersion { get; set; } = "0.0";

        internal readonly byte[] EncryptionKey = RandomNumberGenerator.GetBytes(32);

        internal Consent ConsentOf(string subject) => Consents.TryGetValue(Subject(subject), out var consent) ? consent : null;
    }

    internal sealed class Account : Service
    {
        private static readonly string[] ConsentChoices = { "required", "analytics", "advertising", "personalization" };

        public Account(CloudStandIn cloud) : base(cloud)
        {
        }

        public override bool Handle(Request req)
        {
            string[] m;
            if (req.Is("GET", "/hpc3/api/v1/consents/urls"))
            {
                ConsentUrls(req);
            }
            else if (req.Is("GET", "/hpc3/consents/submit") || req.Match("GET", "/hpc3/consents/*/submit") != null)
            {
                GiveConsent(req);
            }
            else if ((m = req.Match("GET", "/hpc3/consents/**")) != null)
            {
                ConsentPage(req, m[0]);
            }
            else if (req.Is("GET", "/mosaic/v1/entitlements"))
            {
                Entitlements(req);
            }
            else if ((m = req.Match("GET", "/mosaic/v1/services/*/features")) != null)
            {
                req.SendJson(m[0] == "SmartTasks" ? 200 : 404, m[0] == "SmartTasks"
                    ? new JsonArray(new JsonObject { ["featureName"] = "SmartTasks" })
                    : (JsonNode)new JsonObject { ["error"] = "no such service" });
            }
            else if (req.Is("GET", "/mosaic/v1/printers/features"))
            {
                var models = (req.Query["models"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);
                req.SendJson(200, new JsonArray(models.Select(model => (JsonNode)new JsonObject
                {
                    ["modelName"] = model,
                    ["features"] = new JsonArray(new JsonObject { ["featureName"] = "SmartTasks" })
                }).ToArray()));
            }
            else if (req.Is("GET", "/hpc3/api/v1/paas"))
            {
                var user = req.RequireUser();
                if (user != null)
                {
                    lock (Cloud.Lock)
                    {
                        req.SendJson(200, Cloud.PaaSOrders.TryGetValue(user.Id, out var orders) ? orders.DeepClone() : new JsonArray());
                    }
                }
            }
            else if (req.Is("GET", "/instantink/api/offers"))
            {
                Offers(req);
            }
            else if (req.Is("GET", "/instantink/api/users/dashboard"))
            {
                var user = req.RequireUser();
                if (user != null)
                {
                    lock (Cloud.Lock)
                    {
                        req.SendText(200, Cloud.InstantInkEnrolled.Contains(user.Id) ? req.Root + "/web/instantink/dashboard?user=" + Uri.EscapeDataString(user.Id) : string.Empty, "text/plain");
                    }
                }
            }
            else if ((m = req.Match("POST", "/smartapi2/v1/encrypt/*")) != null)
            {
                Encrypt(req, m[0]);
            }
            else if (req.Path.StartsWith("/roam/optimized/", StringComparison.OrdinalIgnoreCase))
            {
                return PrintService(req);
            }
            else if (req.Path.StartsWith("/roam/api/v1/", StringComparison.OrdinalIgnoreCase))
            {
                return PrintOnTheGo(req);
            }
            else if (req.Is("POST", "/cec/api/supplies-tile"))
            {
                req.SendJson(200, new JsonObject());
            }
            else if (req.Is("POST", "/cec/api/value-prop"))
            {
                req.SendJson(200, new JsonObject { ["ShowModal"] = false, ["URL"] = string.Empty });
            }
            else if (req.Is("GET", "/appupdate/smart-app/update-needed"))
            {
                lock (Cloud.Lock)
                {
                    req.SendJson(200, new JsonObject { ["Version"] = Cloud.LatestAppVersion });
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        #region Consents

        /// <summary>
        /// The consent pages for an app instance (under HPC3_BASE_URI), and whether to show them:
        /// until the instance gave its consent. 400 without an app instance.
        /// </summary>
        private void ConsentUrls(Request req)
        {
            var instance = req.Query["appInstanceId"];
            if (string.IsNullOrEmpty(instance) || string.IsNullOrEmpty(req.Query["language"]))
            {
                req.SendJson(400, new JsonObject { ["error"] = "appInstanceId and language are needed" });
                return;
            }
            lock (Cloud.Lock)
            {
                req.SendJson(200, new JsonObject
                {
                    ["showConsents"] = Cloud.ConsentOf(instance) == null,
                    ["userConsentUrl"] = "/consents/app",
                    ["userConsentUpdateUrl"] = "/consents/app/update",
                    ["printerConsentUrl"] = "/consents/printer",
                    ["printerConsentUpdateUrl"] = "/consents/printer/update"
                });
            }
        }

        /// <summary>
        /// A consent page: a form with the choices (as they stand) for the app instance or printer
        /// its query names, whose submit goes back to the page's callback.
        /// </summary>
        private void ConsentPage(Request req, string page)
        {
            var subject = req.Query["printerUUID"] ?? req.Query["appInstanceId"];
            var callback = req.Query["primaryButton"] ?? req.Query["callback"];
            if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(callback))
            {
                req.SendText(400, "<html><body>No app instance or printer, or no callback.</body></html>", "text/html");
                return;
            }
            Consent consent;
            lock (Cloud.Lock)
            {
                consent = Cloud.ConsentOf(subject);
            }
            var html = new StringBuilder("<!DOCTYPE html><html><head><title>Consent</title></head><body>")
                .Append("<h1>").Append(page.StartsWith("printer") ? "Printer data" : "App data").Append("</h1>")
                .Append("<form method=\"get\" action=\"submit\">")
                .Append("<input type=\"hidden\" name=\"").Append(req.Query["printerUUID"] != null ? "printerUUID" : "appInstanceId").Append("\" value=\"").Append(WebUtility.HtmlEncode(subject)).Append("\">")
                .Append("<input type=\"hidden\" name=\"callback\" value=\"").Append(WebUtility.HtmlEncode(callback)).Append("\">");
            var given = new[] { consent?.Required, consent?.Analytics, consent?.Advertising, consent?.Personalization };
            for (int i = 0; i < ConsentChoices.Length; i++)
            {
                html.Append("<label><input type=\"checkbox\" name=\"").Append(ConsentChoices[i]).Append('"').Append(given[i] == true ? " checked" : "").Append("> ")
                    .Append(ConsentChoices[i]).Append("</label><br>");
            }
            html.Append("<button type=\"submit\">Continue</button></form>");
            if (req.Query["secondaryButton"] != null)
            {
                html.Append("<a href=\"").Append(WebUtility.HtmlEncode(req.Query["secondaryButton"])).Append("\">Back</a>");
            }
            req.SendText(200, html.Append("</body></html>").ToString(), "text/html; charset=utf-8");
        }

        /// <summary>
        /// The consent form's submit, from a consent page or its update page: records the choices (a
        /// checked box sends "on") and sends the browser to the callback with them.
        /// </summary>
        private void GiveConsent(Request req)
        {
            var subject = req.Query["printerUUID"] ?? req.Query["appInstanceId"];
            var callback = req.Query["callback"];
            if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(callback))
            {
                req.SendText(400, "<html><body>No app instance or printer, or no callback.</body></html>", "text/html");
                return;
            }
            var consent = new Consent
            {
                Required = req.Query["required"] == "on",
                Analytics = req.Query["analytics"] == "on",
                Advertising = req.Query["advertising"] == "on",
                Personalization = req.Query["personalization"] == "on"
            };
            lock (Cloud.Lock)
            {
                Cloud.Consents[CloudStandIn.Subject(subject)] = consent;
            }
            var on = ConsentChoices.Where(c => req.Query[c] == "on").Select(c => c + "=on").ToList();
            req.Redirect(callback + (on.Count == 0 ? string.Empty : (callback.Contains("?") ? "&" : "?") + string.Join("&", on)));
        }

        #endregion

        private void Entitlements(Request req)
        {
            var userId = req.Query["userId"] ?? req.User?.Id;
            if (userId == null)
            {
                req.RequireUser();
                return;
            }
            lock (Cloud.Lock)
            {
                var (entitlements, level) = Cloud.Entitlements.TryGetValue(userId, out var set) ? set : (new string[0], "ICDE");
                req.SendJson(200, new JsonObject
                {
                    ["entitlements"] = new JsonArray(entitlements.Select(e => (JsonNode)e).ToArray()),
                    ["planInfo"] = new JsonObject { ["programLevel"] = level }
                });
            }
        }

        /// <summary>The plans offered in the region for the type: {"offerInfo": {"offer": [{type: {"plan": [{"priceCents"}]}}]}}.</summary>
        private void Offers(Request req)
        {
            if (req.RequireUser() == null)
            {
                return;
            }
            var region = req.Query["region"] ?? string.Empty;
            var type = req.Query["type"] ?? "consumer";
            lock (Cloud.Lock)
            {
                var offers = new JsonArray();
                if (Cloud.InstantInkPlans.TryGetValue((region, type), out var prices) && prices.Length > 0)
                {
                    offers.Add(new JsonObject
                    {
                        [type] = new JsonObject { ["plan"] = new JsonArray(prices.Select(p => (JsonNode)new JsonObject { ["priceCents"] = p }).ToArray()) }
                    });
                }
                req.SendJson(200, new JsonObject { ["offerInfo"] = new JsonObject { ["region"] = region, ["offer"] = offers } });
            }
        }

        /// <summary>Each value encrypted (AES-GCM with the stand-in's own key), as base64 of nonce, tag and cipher text.</summary>
        private void Encrypt(Request req, string purpose)
        {
            var authorization = req.Header("Authorization") ?? string.Empty;
            if (!authorization.StartsWith("Basic ") && req.User == null)
            {
                req.SendJson(401, new JsonObject { ["error"] = "client credentials are needed" });
                return;
            }
            if (!(req.Json is JsonObject values))
            {
                req.SendJson(400, new JsonObject { ["error"] = "a JSON object of values is needed" });
                return;
            }
            var answer = new JsonObject();
            using (var aes = new AesGcm(Cloud.EncryptionKey, 16))
            {
                foreach (var value in values)
                {
                    var plain = Encoding.UTF8.GetBytes(value.Value?.ToString() ?? string.Empty);
                    var sealedValue = new byte[12 + 16 + plain.Length];
                    RandomNumberGenerator.Fill(sealedValue.AsSpan(0, 12));
                    aes.Encrypt(sealedValue.AsSpan(0, 12), plain, sealedValue.AsSpan(28), sealedValue.AsSpan(12, 16), Encoding.UTF8.GetBytes(purpose));
                    answer[value.Key] = Convert.ToBase64String(sealedValue);
                }
            }
            req.SendJson(200, answer);
        }

        #region Print service

        /// <summary>users/self, users/{id}/jobs, accounts/{id} (GET and PATCH) of the signed-in user.</summary>
        private bool PrintService(Request req)
        {
            string[] m;
            var user = req.RequireUser();
            if (user == null)
            {
                return true;
            }
            var accountId = user.TenantId ?? user.Id;
            lock (Cloud.Lock)
            {
                if (req.Is("GET", "/roam/optimized/users/self"))
                {
                    req.SendJson(200, new JsonObject { ["id"] = user.Id, ["accountId"] = accountId, ["emailAddress"] = user.Email });
                }
                else if ((m = req.Match("GET", "/roam/optimized/users/*/jobs")) != null)
                {
                    if (m[0] != user.Id)
                    {
                        req.SendJson(403, new JsonObject { ["error"] = "not this user's jobs" });
                        return true;
                    }
                    var jobs = Cloud.QueuedJobs.Where(j => j.UserId == user.Id
                        && (req.Query["status"] == null || j.Status == req.Query["status"])
                        && (string.IsNullOrEmpty(req.Query["printerId"]) || j.PrinterId == req.Query["printerId"])).ToList();
                    int size = int.TryParse(req.Query["size"], out var s) && s > 0 ? s : 20;
                    int page = int.TryParse(req.Query["page"], out var p) && p >= 0 ? p : 0;
                    req.SendJson(200, new JsonObject
                    {
                        ["content"] = new JsonArray(jobs.Skip(page * size).Take(size).Select(j => (JsonNode)new JsonObject
                        {
                            ["id"] = j.Id, ["printerId"] = j.PrinterId, ["name"] = j.Name, ["status"] = j.Status
                        }).ToArray()),
                        ["page"] = new JsonObject { ["size"] = size, ["number"] = page, ["totalElements"] = jobs.Count }
                    });
                }
                else if ((m = req.Match("GET", "/roam/optimized/accounts/*")) != null || (m = req.Match("PATCH", "/roam/optimized/accounts/*")) != null)
                {
                    if (m[0] != accountId)
                    {
                        req.SendJson(403, new JsonObject { ["error"] = "not this user's account" });
                        return true;
                    }
                    Cloud.AccountSettings.TryGetValue(accountId, out var setting);
                    if (req.Method == "PATCH" && req.Json?["allowPersistentConnectionProfile"] != null)
                    {
                        Cloud.AccountSettings[accountId] = setting = ((bool)req.Json["allowPersistentConnectionProfile"], DateTimeOffset.UtcNow);
                    }
                    var answer = new JsonObject { ["id"] = accountId, ["allowPersistentConnectionProfile"] = setting.Allow };
                    if (setting.Updated != default)
                    {
                        answer["lastUpdatedTime"] = setting.Updated.ToString("o");
                    }
                    req.SendJson(200, answer);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Print on the go: user/self, airPrintProfile (a profile for a printer the user may print
        /// to) and verifyAirPrintSetup/{profile}.
        /// </summary>
        private bool PrintOnTheGo(Request req)
        {
            string[] m;
            if (!req.Is("GET", "/roam/api/v1/user/self") && !req.Is("POST", "/roam/api/v1/airPrintProfile") && req.Match("POST", "/roam/api/v1/verifyAirPrintSetup/*") == null)
            {
                return false;
            }
            var user = req.RequireUser();
            if (user == null)
            {
                return true;
            }
            lock (Cloud.Lock)
            {
                if (req.Is("GET", "/roam/api/v1/user/self"))
                {
                    req.SendJson(200, new JsonObject { ["accountId"] = user.TenantId ?? user.Id, ["emailAddress"] = user.Email ?? string.Empty, ["termsAcceptedOn"] = DateTime.UtcNow.ToString("o") });
                }
                else if (req.Is("POST", "/roam/api/v1/airPrintProfile"))
                {
                    var deviceId = (string)req.Json?["deviceId"];
                    if (!Cloud.Printers.Any(p => p.CloudId == deviceId && p.Authorizes(user.Id)))
                    {
                        req.SendJson(404, new JsonObject { ["message"] = "no such printer of this user" });
                        return true;
                    }
                    var id = CloudStandIn.NewId();
                    Cloud.AirPrintProfiles.Add((id, user.Id, deviceId));
                    req.SendJson(201, new JsonObject { ["profileId"] = id });
                }
                else if ((m = req.Match("POST", "/roam/api/v1/verifyAirPrintSetup/*")) != null)
                {
                    var found = Cloud.AirPrintProfiles.Any(p => p.Id == m[0] && p.UserId == user.Id);
                    req.SendJson(found ? 200 : 404, found ? new JsonObject { ["profileId"] = m[0] } : new JsonObject { ["message"] = "no such profile" });
                }
            }
            return true;
        }

        #endregion
    }
}
