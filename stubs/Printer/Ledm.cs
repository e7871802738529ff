// Stand-in for a printer's LEDM device resources (not a real device): XML documents under
// /DevMgmt, /IoMgmt, /ePrint, … that the program reads with GET and changes with PUT or POST.
// The device keeps each document in PrinterStandIn.Resources and each body it was sent.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Stubs.Printer
{
    internal sealed class Ledm
    {
        private readonly PrinterStandIn _device;

        public Ledm(PrinterStandIn device)
        {
            _device = device;
        }

        public bool Handle(Request req)
        {
            string doc;
            lock (_device.Lock)
            {
                _device.Resources.TryGetValue(req.Path, out doc);
            }
            if (doc == null || doc.StartsWith("{"))
            {
                return false;
            }
            switch (req.Method)
            {
                case "GET":
                    req.SendXml(doc);
                    return true;
                case "PUT":
                case "POST":
                    lock (_device.Lock)
                    {
                        _device.SettingsReceived.Add((req.Method, req.Path, req.BodyText));
                        _device.Resources[req.Path] = Merge(doc, req.BodyText);
                    }
                    req.Send(200);
                    return true;
                default:
                    req.Send(405);
                    return true;
            }
        }

        /// <summary>Writes each value the body sets into the kept document, as a device applies a partial PUT.</summary>
        internal static string Merge(string kept, string sent)
        {
            var doc = XElement.Parse(kept);
            var body = XElement.Parse(sent);
            foreach (var leaf in body.Descendants().Where(e => !e.HasElements))
            {
                var path = leaf.AncestorsAndSelf().TakeWhile(e => e != body).Reverse().Select(e => e.Name.LocalName).ToArray();
                var target = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == path.Last()
                    && e.AncestorsAndSelf().TakeWhile(a => a != doc).Reverse().Select(a => a.Name.LocalName).SequenceEqual(path));
                if (target != null)
                {
                    target.Value = leaf.Value;
                }
            }
            return doc.ToString();
        }
    }
}
