// Stand-in for a printer's CDM resources (not a real device): JSON documents under /cdm/… that the
// program reads with GET and changes with PUT or PATCH. The device keeps each document in
// PrinterStandIn.Resources and each body it was sent.
using System;
using System.Text.Json.Nodes;

namespace Stubs.Printer
{
    internal sealed class Cdm
    {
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
                case "PUT":
                case "PATCH":
                    var kept = JsonNode.Parse(doc).AsObject();
                    var sent = JsonNode.Parse(req.BodyText).AsObject();
                    foreach (var item in sent)
                    {
                        kept[item.Key] = item.Value?.DeepClone();
                    }
                    lock (_device.Lock)
                    {
                        _device.SettingsReceived.Add((req.Method, req.Path, req.BodyText));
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
    }
}
