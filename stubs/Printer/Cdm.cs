// Stand-in for a printer's CDM resources (not a real device): JSON documents under /cdm/… that the
// program reads with GET and changes with PUT or PATCH, and the report print and calibrate requests
// it POSTs. The device keeps each document in PrinterStandIn.Resources and each body it was sent;
// what a write starts (a registration, a pairing, a firmware check or update) moves on after
// PrinterStandIn.StepTime.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs.Printer
{
    internal sealed class Cdm
    {
        private const string ReportPrint = "/cdm/report/v1/print";
        private const string Calibrate = "/cdm/calibration/v1/calibrate";

        /// <summary>The calibration state each CDM calibrationType starts.</summary>
        private static readonly Dictionary<string, string> _calibrationTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["level1"] = "Level1",
            ["level2"] = "InProgress_Level2",
            ["level3"] = "Level3_Scan",
        };

        private readonly PrinterStandIn _device;

        public Cdm(PrinterStandIn device)
        {
            _device = device;
        }

        public bool Handle(Request req)
        {
            if (!req.Path.StartsWith("/cdm/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (req.Is("POST", ReportPrint) || req.Is("POST", Calibrate))
            {
                Start(req);
                return true;
            }
            string doc;
            lock (_device.Lock)
            {
                _device.Resources.TryGetValue(req.Path, out doc);
            }
            if (doc == null)
            {
                req.Send(404);
                return true;
            }
            switch (req.Method)
            {
                case "GET":
                    req.SendText(200, doc, "application/json");
                    break;
                // PUT is merged into the kept document just as PATCH is, so members the body
                // leaves out keep their old values, whereas an HTTP PUT replaces the whole
                // resource with the body sent.
                case "PUT":
                case "PATCH":
                    var sent = Parse(req);
                    if (sent == null)
                    {
                        req.Send(400);
                        break;
                    }
                    lock (_device.Lock)
                    {
                        _device.SettingsReceived.Add((req.Method, req.Path, req.BodyText));
                        var kept = JsonNode.Parse(_device.Resources[req.Path]).AsObject();
                        MergePatch(kept, sent);
                        Write(req.Path, kept);
                        _device.Resources[req.Path] = kept.ToJsonString();
                    }
                    req.Send(200);
                    break;
                default:
                    req.Send(405);
                    break;
            }
            return true;
        }

        /// <summary>Starts a report print (201, Location of its LEDM job) or a calibration.</summary>
        private void Start(Request req)
        {
            var sent = Parse(req);
            string id = (string)sent?[req.Is("POST", ReportPrint) ? "reportId" : "calibrationType"];
            string job = null;
            lock (_device.Lock)
            {
                if (req.Is("POST", ReportPrint) && Seed.Reports.Contains(id))
                {
                    job = _device.Ledm.AddJob(false);
                }
                else if (req.Is("POST", Calibrate) && _calibrationTypes.TryGetValue(id ?? "", out string state))
                {
                    _device.Ledm.Calibrate(state);
                }
                else
                {
                    req.Send(400);
                    return;
                }
                _device.SettingsReceived.Add((req.Method, req.Path, req.BodyText));
            }
            var answer = new JsonObject { [job != null ? "reportId" : "calibrationType"] = id, ["state"] = "processing" }.ToJsonString();
            if (job != null)
            {
                req.SendText(201, answer, "application/json", new Dictionary<string, string> { ["Location"] = "http://" + req.HostHeader + job });
            }
            else
            {
                req.SendText(200, answer, "application/json");
            }
        }

        /// <summary>What a written state starts (under the lock): each moves on after StepTime if nothing changed it meanwhile.</summary>
        private void Write(string path, JsonObject kept)
        {
            switch (path)
            {
                case "/cdm/cloudServices/v1/avatarRegistration":
                    if ((string)kept["registration"]?["registrationState"] == "registering")
                    {
                        MoveOn(path, d => (string)d["registration"]?["registrationState"] == "registering", d => d["registration"]["registrationState"] = "registered");
                    }
                    break;
                case "/cdm/cloudServices/v1/iotPairing":
                    // The action is a request, not a state the printer keeps.
                    string action = (string)kept["action"];
                    kept.Remove("action");
                    if (action == "requestPairing")
                    {
                        kept["state"] = "pairing";
                        MoveOn(path, d => (string)d["state"] == "pairing", d =>
                        {
                            d["state"] = "waitingForAuthorization";
                            d["pairingCodeAvailability"] = "printed";
                        });
                    }
                    else if (action == "requestCancellation")
                    {
                        kept["state"] = "notPaired";
                    }
                    break;
                case "/cdm/firmwareUpdate/v1/check":
                    if ((string)kept["state"] == "checking")
                    {
                        MoveOn(path, d => (string)d["state"] == "checking", d =>
                        {
                            d["state"] = "idle";
                            d["lastResult"] = "updateAvailable";
                        });
                    }
                    break;
                case "/cdm/firmwareUpdate/v1/status":
                    if ((string)kept["state"] == "initializing")
                    {
                        MoveOn(path, d => (string)d["state"] == "initializing", d =>
                        {
                            d["state"] = "idle";
                            d["lastUpdateResult"] = "pass";
                        });
                    }
                    break;
            }
        }

        private void MoveOn(string path, Func<JsonObject, bool> still, Action<JsonObject> change)
        {
            _device.Later(() =>
            {
                var doc = JsonNode.Parse(_device.Resources[path]).AsObject();
                if (still(doc))
                {
                    change(doc);
                    _device.Resources[path] = doc.ToJsonString();
                }
            });
        }

        /// <summary>Applies a patch as JSON merge patch does: objects merge member by member, other values replace.</summary>
        private static void MergePatch(JsonObject kept, JsonObject sent)
        {
            foreach (var item in sent)
            {
                if (item.Value is JsonObject inner && kept[item.Key] is JsonObject target)
                {
                    MergePatch(target, inner);
                }
                else
                {
                    // A null member in the patch is stored here as a JSON null. RFC 7386 merge
                    // patch removes that member instead, and it also drops nulls nested inside an
                    // object that replaces a non-object.
                    kept[item.Key] = item.Value?.DeepClone();
                }
            }
        }

        private static JsonObject Parse(Request req)
        {
            try
            {
                return JsonNode.Parse(req.BodyText) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
