// Stand-in for the cloud's printer services (not any real service): the printers that users claim
// with a printer's postcard, their ownerships and the print-anywhere records with the links the
// program follows (state, info, status, settings), the business model of a printer, the Smart
// Tasks setting of the security manager, the product line and device help look-ups, and the
// identity bootstrap of a printer's entity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs.Cloud
{
    /// <summary>A printer the cloud knows: from a claim, a business model question or a registration.</summary>
    public sealed class CloudPrinter
    {
        public string Uuid { get; set; }
        /// <summary>The printer's id in the cloud (printer_id, cloud-id).</summary>
        public string CloudId { get; set; } = CloudStandIn.NewId();
        public string OwnershipId { get; set; } = CloudStandIn.NewId();
        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public string ModelName { get; set; }
        public string CountryRegion { get; set; }
        public string FirmwareVersion { get; set; }
        /// <summary>The user who claimed it first; null while unclaimed.</summary>
        public string OwnerId { get; set; }
        /// <summary>Users who asked for access after the owner.</summary>
        public List<string> SharedWith { get; } = new List<string>();
        public string ConnectionState { get; set; } = "online";
        public string PrinterState { get; set; } = "idle";
        public DateTime LastPoll { get; set; } = DateTime.UtcNow;
        /// <summary>"Flex" or "E2E" (sold with its supplies service); a test may set it.</summary>
        public string BizModel { get; set; } = "Flex";
        public int Offer { get; set; }
        /// <summary>Registered with the data valve.</summary>
        public bool Registered { get; set; }
        /// <summary>The entity made for it by the identity bootstrap.</summary>
        public string EntityId { get; set; }

        internal bool Authorizes(string userId) => userId != null && (OwnerId == userId || SharedWith.Contains(userId));
    }

    public sealed partial class CloudStandIn
    {
        /// <summary>Every printer the cloud knows.</summary>
        public List<CloudPrinter> Printers { get; } = new List<CloudPrinter>();

        /// <summary>Each user's Smart Tasks setting ("enabled" or "disabled"), as the security manager keeps it.</summary>
        public Dictionary<string, string> SmartTasksSettings { get; } = new Dictionary<string, string>();

        /// <summary>The product line catalogue: a product number's platform identifier. Empty: every model is unknown.</summary>
        public Dictionary<string, string> Products { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The printer with that UUID, made known when new (call under the lock).</summary>
        internal CloudPrinter PrinterOf(string uuid)
        {
            uuid = uuid.ToLowerInvariant();
            var printer = Printers.FirstOrDefault(p => p.Uuid == uuid);
            if (printer == null)
            {
                printer = new CloudPrinter { Uuid = uuid };
                Printers.Add(printer);
            }
            return printer;
        }

        /// <summary>The user claims the printer: the first to claim it owns it, later ones share it (call under the lock).</summary>
        internal CloudPrinter Claim(string uuid, string userId)
        {
            var printer = PrinterOf(uuid);
            if (printer.OwnerId == null)
            {
                printer.OwnerId = userId;
            }
            else if (!printer.Authorizes(userId))
            {
                printer.SharedWith.Add(userId);
            }
            return printer;
        }

        /// <summary>
        /// The printer UUID that a postcard carries: the printer's UUID (or its bytes in base64),
        /// possibly base64 again, the payload of a compact JOSE object, or a printer's postcard or
        /// fingerprint document; null when it carries none.
        /// </summary>
        internal static string UuidOfPostcard(string postcard, int depth = 0)
        {
            if (string.IsNullOrWhiteSpace(postcard) || depth > 3)
            {
                return null;
            }
            postcard = postcard.Trim().Trim('"');
            if (Guid.TryParse(Subject(postcard), out var guid))
            {
                return guid.ToString();
            }
            if (postcard.StartsWith("{"))
            {
                try
                {
                    var json = JsonNode.Parse(postcard);
                    return UuidOfPostcard((string)(json?["postcard"] ?? json?["fingerprint"]), depth + 1);
                }
                catch (Exception e) when (e is System.Text.Json.JsonException || e is InvalidOperationException)
                {
                    return null;
                }
            }
            var parts = postcard.Split('.');
            if (parts.Length == 3 || parts.Length == 5)
            {
                return UuidOfPostcard(Encoding.UTF8.GetString(FromBase64(parts[1]) ?? Array.Empty<byte>()), depth + 1);
            }
            var bytes = FromBase64(postcard);
            if (bytes == null)
            {
                return null;
            }
            return bytes.Length == 16 ? new Guid(bytes).ToString() : UuidOfPostcard(Encoding.UTF8.GetString(bytes), depth + 1);
        }

        internal static byte[] FromBase64(string text)
        {
            var b64 = text.Replace('-', '+').Replace('_', '/');
            b64 += new string('=', (4 - b64.Length % 4) % 4);
            try
            {
                return Convert.FromBase64String(b64);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }

    internal sealed class Devices : Service
    {
        private const string DeviceLinks = "/avatar/devices/";

        public Devices(CloudStandIn cloud) : base(cloud)
        {
        }

        public override bool Handle(Request req)
        {
            string[] m;
            if (req.Is("PUT", "/hpc3/api/api/2/helper/print-anywhere/foreign-access"))
            {
                ForeignAccess(req);
            }
            else if (req.Is("GET", "/hpc3/api/api/3/helper/print-anywhere/authorized-printers"))
            {
                var user = req.RequireUser();
                if (user != null)
                {
                    lock (Cloud.Lock)
                    {
                        req.SendJson(200, AuthorizedPrinters(req, user.Id));
                    }
                }
            }
            else if (req.Is("GET", "/avatar/deviceclaim/v1/ownerships") || req.Is("GET", "/devicemgmt/ownerships"))
            {
                Ownerships(req, req.Query["user_id"] ?? req.Query["ownerid"]);
            }
            else if ((m = req.Match("GET", DeviceLinks + "*/*")) != null || (m = req.Match("GET", DeviceLinks + "*/status/detailed")) != null)
            {
                DeviceLink(req, m[0], m.Length > 1 ? m[1] : "detailed");
            }
            else if (req.Is("POST", "/helpcenter/integrate"))
            {
                ManagePrinter(req);
            }
            else if (req.Is("POST", "/stratus/device/v1/bizmodel"))
            {
                BizModel(req);
            }
            else if (req.Is("GET", "/stratus/securitymgr/v1/settings/smarttasks") || req.Is("PUT", "/stratus/securitymgr/v1/settings/smarttasks"))
            {
                SmartTasksSetting(req);
            }
            else if ((m = req.Match("GET", "/stratus/pls/v1/productdetails/*")) != null)
            {
                lock (Cloud.Lock)
                {
                    if (Cloud.Products.TryGetValue(m[0], out var platform))
                    {
                        req.SendJson(200, new JsonObject { ["productNumber"] = m[0], ["platformIdentifier"] = platform });
                    }
                    else
                    {
                        req.SendJson(404, new JsonObject { ["error"] = "unknown product", ["productNumber"] = m[0] });
                    }
                }
            }
            else if (req.Is("POST", "/stratus/v2/devicehelp/lookup"))
            {
                DeviceHelp(req);
            }
            else if (req.Is("POST", "/iot/v1/entities"))
            {
                Entity(req);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The user asks for a printer with its postcard: the first to ask owns it, later ones share
        /// it. Answers the user's authorized printers.
        /// </summary>
        private void ForeignAccess(Request req)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            var body = req.Json as JsonObject;
            var uuid = CloudStandIn.UuidOfPostcard((string)body?["claim_postcard"]);
            if (uuid == null || string.IsNullOrEmpty((string)body["serial_number"]) || string.IsNullOrEmpty((string)body["product_number"]))
            {
                req.SendJson(400, new JsonObject { ["error"] = "a serial number, product number and claim postcard are needed" });
                return;
            }
            lock (Cloud.Lock)
            {
                var printer = Cloud.Claim(uuid, user.Id);
                printer.SerialNumber = (string)body["serial_number"];
                printer.ProductNumber = (string)body["product_number"];
                req.SendJson(200, AuthorizedPrinters(req, user.Id));
            }
        }

        private void Ownerships(Request req, string userId)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            if (userId != user.Id)
            {
                req.SendJson(403, new JsonObject { ["error"] = "not this user's ownerships" });
                return;
            }
            lock (Cloud.Lock)
            {
                req.SendJson(200, new JsonArray(Cloud.Printers.Where(p => p.OwnerId == user.Id).Select(p => (JsonNode)Ownership(req, p)).ToArray()));
            }
        }

        /// <summary>One of the links of a printer's records; only for a user the printer authorizes.</summary>
        private void DeviceLink(Request req, string cloudId, string what)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            lock (Cloud.Lock)
            {
                var printer = Cloud.Printers.FirstOrDefault(p => p.CloudId == cloudId);
                if (printer == null || !printer.Authorizes(user.Id))
                {
                    req.SendJson(printer == null ? 404 : 403, new JsonObject { ["error"] = "no such printer of this user" });
                    return;
                }
                JsonNode answer;
                switch (what)
                {
                    case "state":
                        answer = new JsonObject
                        {
                            ["sn_key"] = printer.SerialNumber,
                            ["claim_code"] = printer.OwnershipId,
                            ["links"] = Links(("printer_info", Link(req, printer, "info")), ("device_status", Link(req, printer, "status")))
                        };
                        break;
                    case "info":
                        answer = Info(req, printer);
                        break;
                    case "status":
                        answer = Status(req, printer);
                        break;
                    case "detailed":
                        answer = new JsonObject { ["last_poll_time"] = printer.LastPoll.ToString("o") };
                        break;
                    case "printinfo":
                        answer = Settings();
                        break;
                    default:
                        req.SendJson(404, new JsonObject { ["error"] = "not_found" });
                        return;
                }
                req.SendJson(200, answer);
            }
        }

        /// <summary>The page where the owner manages the printer of an ownership.</summary>
        private void ManagePrinter(Request req)
        {
            var body = req.Json as JsonObject;
            var ownershipId = (string)body?["parameters"]?["ownership_id"];
            var userId = Request.UserOfToken((string)body?["wpp_access_token"])?.Id;
            lock (Cloud.Lock)
            {
                var printer = Cloud.Printers.FirstOrDefault(p => p.OwnershipId == ownershipId);
                if (userId == null)
                {
                    req.SendJson(401, new JsonObject { ["error"] = "invalid_token" });
                }
                else if (printer == null || printer.OwnerId != userId)
                {
                    req.SendJson(404, new JsonObject { ["error"] = "no such ownership of this user" });
                }
                else
                {
                    req.SendJson(200, new JsonObject
                    {
                        ["url"] = req.Root + "/web/account/printers/manage?ownership_id=" + Uri.EscapeDataString(ownershipId)
                            + "&redirect_uri=" + Uri.EscapeDataString((string)body["parameters"]["client_callback_url"] ?? string.Empty)
                    });
                }
            }
        }

        private void BizModel(Request req)
        {
            var body = req.Json as JsonObject;
            var uuid = CloudStandIn.UuidOfPostcard((string)body?["postcard"]);
            if (uuid == null)
            {
                req.SendJson(400, new JsonObject { ["error"] = "no printer in the postcard" });
                return;
            }
            lock (Cloud.Lock)
            {
                var printer = Cloud.PrinterOf(uuid);
                if (!string.IsNullOrEmpty((string)body["productNumber"]))
                {
                    printer.ProductNumber = (string)body["productNumber"];
                }
                req.SendJson(200, new JsonObject { ["bizModel"] = printer.BizModel, ["offer"] = printer.Offer });
            }
        }

        /// <summary>404 until the user has a setting; PUT {"status": "enabled"|"disabled"} sets it.</summary>
        private void SmartTasksSetting(Request req)
        {
            var user = req.RequireUser();
            if (user == null)
            {
                return;
            }
            lock (Cloud.Lock)
            {
                if (req.Method == "PUT")
                {
                    var status = (string)req.Json?["status"];
                    if (status != "enabled" && status != "disabled")
                    {
                        req.SendJson(400, new JsonObject { ["error"] = "status is enabled or disabled" });
                        return;
                    }
                    Cloud.SmartTasksSettings[user.Id] = status;
                }
                if (Cloud.SmartTasksSettings.TryGetValue(user.Id, out var setting))
                {
                    req.SendJson(200, new JsonObject { ["status"] = setting });
                }
                else
                {
                    req.SendJson(404, new JsonObject { ["error"] = "no setting" });
                }
            }
        }

        /// <summary>The help page for resetting each printer looked up.</summary>
        private void DeviceHelp(Request req)
        {
            var devices = (req.Json as JsonArray)?.OfType<JsonObject>().ToList();
            if (devices == null || devices.Count == 0)
            {
                req.SendJson(400, new JsonObject { ["error"] = "no devices" });
                return;
            }
            req.SendJson(200, new JsonObject
            {
                ["links"] = new JsonArray(devices.Select(d => (JsonNode)new JsonObject
                {
                    ["rel"] = "reset_page",
                    ["href"] = req.Root + "/web/help/reset?modelNumber=" + Uri.EscapeDataString((string)d["modelNumber"] ?? string.Empty)
                        + "&modelName=" + Uri.EscapeDataString((string)d["modelName"] ?? string.Empty)
                }).ToArray())
            });
        }

        /// <summary>The identity bootstrap: an entity for the printer that the posted postcard names.</summary>
        private void Entity(Request req)
        {
            var uuid = CloudStandIn.UuidOfPostcard(req.BodyText);
            if (uuid == null)
            {
                req.SendJson(400, new JsonObject { ["error"] = "no printer in the postcard" });
                return;
            }
            lock (Cloud.Lock)
            {
                var printer = Cloud.PrinterOf(uuid);
                printer.EntityId = printer.EntityId ?? CloudStandIn.NewId();
                req.SendJson(200, new JsonObject
                {
                    ["entityId"] = printer.EntityId,
                    ["deviceUuid"] = printer.Uuid,
                    ["cloudId"] = printer.CloudId,
                    ["telemetryUrl"] = req.Root + "/ingress/v1/notifications"
                });
            }
        }

        #region Records

        /// <summary>The user's printers, with the links of the user's storage (call under the lock).</summary>
        private JsonObject AuthorizedPrinters(Request req, string userId)
        {
            return new JsonObject
            {
                ["version"] = "1.0",
                ["links"] = Links(("storage", req.Root + RemotePrint.StoragePath), ("render", req.Root + RemotePrint.RenderPath)),
                ["printers"] = new JsonArray(Cloud.Printers.Where(p => p.Authorizes(userId)).Select(p => (JsonNode)new JsonObject
                {
                    ["roles"] = new JsonArray(p.OwnerId == userId ? "owner" : "shared"),
                    ["ownership"] = Ownership(req, p),
                    ["printer_info"] = Info(req, p),
                    ["device_status"] = Status(req, p),
                }).ToArray())
            };
        }

        private JsonObject Ownership(Request req, CloudPrinter p) => new JsonObject
        {
            ["id"] = p.OwnershipId,
            ["name"] = p.ModelName ?? p.ProductNumber,
            ["registration_status"] = "registered",
            ["ink_capable"] = true,
            ["links"] = Links(("device", Link(req, p, "state")))
        };

        private JsonObject Info(Request req, CloudPrinter p) => new JsonObject
        {
            ["printer_id"] = p.CloudId,
            ["printer_uuid"] = p.Uuid,
            ["serial_number"] = p.SerialNumber,
            ["make_and_model"] = p.ModelName ?? p.ProductNumber,
            ["bonjour_name"] = p.ModelName ?? p.ProductNumber,
            ["enabled"] = true,
            ["optimizedConnectivity"] = true,
            ["solutions"] = new JsonArray("ws-hp.com/potg"),
            ["links"] = Links(("print_info", Link(req, p, "printinfo")), ("device_status", Link(req, p, "status")), ("ipp_endpoint", req.Root + CloudIpp.Path + p.CloudId))
        };

        private JsonObject Status(Request req, CloudPrinter p) => new JsonObject
        {
            ["connection_state"] = p.ConnectionState,
            ["printer_state"] = p.PrinterState,
            ["links"] = Links(("detailed status", Link(req, p, "status/detailed")))
        };

        /// <summary>What a cloud printer offers to print with; the stand-in has one set for all.</summary>
        private static JsonObject Settings() => new JsonObject
        {
            ["print_supported_settings"] = new JsonObject
            {
                ["print_qualities"] = new JsonObject { ["print_quality"] = new JsonArray("draft", "normal", "high") },
                ["color_options"] = new JsonObject { ["color_supported"] = new JsonArray("color", "monochrome") },
                ["copies_supported"] = 99,
                ["document_format_supported"] = new JsonObject { ["document_format"] = new JsonArray("application/pdf", "image/jpeg", "image/png") },
                ["input_bins"] = InputBins()
            },
            ["print_default_settings"] = new JsonObject
            {
                ["print_quality_default"] = "normal",
                ["color_default"] = "color",
                ["copies_default"] = 1,
                ["input_bins"] = InputBins()
            }
        };

        private static JsonObject InputBins() => new JsonObject
        {
            ["input_bin"] = new JsonArray(new JsonObject { ["plex_supported"] = new JsonObject { ["plex"] = new JsonArray("one-sided", "two-sided-long-edge") } }),
            ["input_bin_default"] = new JsonObject
            {
                ["input_bin_name"] = "main",
                ["plex_default"] = "one-sided",
                ["default_media_combination"] = new JsonObject { ["media_size_name"] = "na_letter_8.5x11in", ["media_size_type"] = "stationery" }
            }
        };

        private static string Link(Request req, CloudPrinter p, string what) => req.Root + DeviceLinks + p.CloudId + "/" + what;

        /// <summary>Links as [{"rel", "href"}].</summary>
        private static JsonArray Links(params (string Rel, string Href)[] links) =>
            new JsonArray(links.Select(l => (JsonNode)new JsonObject { ["rel"] = l.Rel, ["href"] = l.Href }).ToArray());

        #endregion
    }
}
