// Stand-in for a printer's LEDM device resources (not a real device): XML documents under
// /DevMgmt, /IoMgmt, /ePrint, /OOBE, /FirmwareUpdate, /Calibration, /Jobs, … that the program reads
// with GET and changes with PUT or POST. The device keeps each document in PrinterStandIn.Resources
// and each body it was sent; what a write starts (a firmware check or update, an ePrint
// registration, a diagnosis, a calibration and its job) moves on after PrinterStandIn.StepTime.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Stubs.Printer
{
    internal sealed class Ledm
    {
        private const string JobList = "/Jobs/JobList";
        private const string ProductConfig = "/DevMgmt/ProductConfigDyn.xml";
        private const string CalibrationState = "/Calibration/State";
        private const string CalibrationSession = "/Calibration/Session/";

        /// <summary>What a calibration state written to the printer turns into once its page or scan is done.</summary>
        private static readonly Dictionary<string, string> _calibrationDone = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["InProgressAuto"] = "WaitingForSelection",
            ["InProgressManual"] = "Idle",
            ["Level1"] = "ReadyForLevel2",
            ["InProgress_Level2"] = "InCalQ",
            ["Level3_Scan"] = "InCalQ",
            ["Calibrated"] = "Calibrated",
        };

        private readonly PrinterStandIn _device;
        private int _lastJob;

        public Ledm(PrinterStandIn device)
        {
            _device = device;
        }

        public bool Handle(Request req)
        {
            if (req.Is("GET", JobList))
            {
                string list;
                lock (_device.Lock)
                {
                    list = Jobs().ToString();
                }
                req.SendXml(list);
                return true;
            }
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
                    XElement sent;
                    try
                    {
                        sent = XElement.Parse(req.BodyText);
                    }
                    catch (XmlException)
                    {
                        req.Send(400);
                        return true;
                    }
                    string job;
                    lock (_device.Lock)
                    {
                        _device.SettingsReceived.Add((req.Method, req.Path, req.BodyText));
                        job = Write(req.Path, doc, sent);
                    }
                    req.Send(200, headers: job == null ? null : new Dictionary<string, string> { ["Location"] = "http://" + req.HostHeader + job });
                    return true;
                default:
                    req.Send(405);
                    return true;
            }
        }

        /// <summary>
        /// Applies a written document to the kept one (under the lock) and starts what it asks for;
        /// answers the path of a job it started, or null.
        /// </summary>
        private string Write(string path, string kept, XElement sent)
        {
            var r = _device.Resources;
            if (sent.Name.LocalName == "ProductStatusDyn")
            {
                // An alert's user action: the printer takes it and the alert leaves the table.
                string status = r["/DevMgmt/ProductStatusDyn.xml"];
                r["/DevMgmt/ProductStatusDyn.xml"] = Acknowledge(status, sent);
                return null;
            }
            // A new Wi-Fi profile replaces the old one whole.
            r[path] = path.EndsWith("/Profiles/Active", StringComparison.OrdinalIgnoreCase) ? sent.ToString() : Merge(kept, sent);
            string now = r[path];
            switch (path)
            {
                case "/FirmwareUpdate/WebFWUpdate/State":
                    MoveOn(path, "UpdateState", "checkPending", "updateAvailable");
                    if (Value(now, "UpdateState") == "pending")
                    {
                        // the printer takes the update and restarts on its new firmware
                        MoveOn(path, "UpdateState", "pending", "successPendingOnline");
                        _device.Later(() => r[ProductConfig] = WithValue(r[ProductConfig], "Revision", "STANDIN_1.1"));
                    }
                    return null;
                case "/ePrint/ePrintConfigDyn.xml":
                    MoveOn(path, "RegistrationState", "registering", "registered", "PrinterID", _device.Uuid.ToString("N").Substring(0, 16));
                    return null;
                case "/IoMgmt/Adapters/Wifi0/Profiles/Active":
                    // A profile sent without a key joins an open network.
                    if (string.IsNullOrEmpty(Value(sent, "PassPhrase")) && string.IsNullOrEmpty(Value(sent, "WepKey")))
                    {
                        r[path] = WithValue(WithValue(now, "EncryptionType", "none"), "AuthenticationMode", "open");
                    }
                    return null;
                case "/IoMgmt/InternetDiagnostics":
                    MoveOn(path, "DiagnosticsStatus", "initialize", "pass", "ResultAgeInSeconds", "0");
                    return null;
            }
            if (path.Equals(CalibrationState, StringComparison.OrdinalIgnoreCase) || path.StartsWith(CalibrationSession, StringComparison.OrdinalIgnoreCase))
            {
                if (path.StartsWith(CalibrationSession, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(Value(now, "SelectedPatternId"))
                    && Value(r[CalibrationState], "CalibrationState") == "WaitingForSelection")
                {
                    // The patterns the user chose are the alignment.
                    r[CalibrationState] = WithValue(r[CalibrationState], "CalibrationState", "Calibrated");
                }
                string state = Value(now, "CalibrationState");
                if (state != null && state != Value(kept, "CalibrationState"))
                {
                    return Calibrate(state);
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the printer's calibration state (under the lock); a state that prints a page or
        /// scans one starts a job, with a calibration session, and answers its path.
        /// </summary>
        internal string Calibrate(string state)
        {
            var r = _device.Resources;
            r[CalibrationState] = WithValue(r[CalibrationState], "CalibrationState", state);
            if (!_calibrationDone.TryGetValue(state, out string done))
            {
                return null;
            }
            string job = AddJob(true);
            MoveOn(CalibrationState, "CalibrationState", state, done);
            return job;
        }

        /// <summary>
        /// Adds an internal print job in Processing (under the lock), Completed after StepTime unless
        /// it was canceled; a calibration job has a session with the rows of alignment patterns.
        /// </summary>
        internal string AddJob(bool calibration)
        {
            var r = _device.Resources;
            do
            {
                _lastJob++;
            }
            while (r.ContainsKey(JobList + "/" + _lastJob));
            string path = JobList + "/" + _lastJob;
            var job = new XElement(LedmScan.Jobs + "Job", new XAttribute(XNamespace.Xmlns + "j", LedmScan.Jobs),
                new XElement(LedmScan.Jobs + "JobUrl", path),
                new XElement(LedmScan.Jobs + "JobCategory", "internalPrint"),
                new XElement(LedmScan.Jobs + "JobState", "Processing"));
            if (calibration)
            {
                string session = CalibrationSession + _lastJob;
                job.Add(new XElement(LedmScan.Jobs + "SessionURI", session));
                r[session] = new XElement(LedmScan.Dd + "CalibrationSession", new XAttribute(XNamespace.Xmlns + "dd", LedmScan.Dd),
                    new[] { "A", "B", "C" }.Select(row => new XElement(LedmScan.Dd + "Row",
                        new XElement(LedmScan.Dd + "RowLabel", row),
                        Enumerable.Range(1, 5).Select(p => new XElement(LedmScan.Dd + "PatternId", p))))).ToString();
            }
            r[path] = job.ToString();
            MoveOn(path, "JobState", "Processing", "Completed");
            return path;
        }

        /// <summary>After StepTime, sets the element from one value to the next (and another element with it) if it still holds the first.</summary>
        private void MoveOn(string path, string name, string from, string to, string otherName = null, string otherValue = null)
        {
            if (Value(_device.Resources[path], name) != from)
            {
                return;
            }
            _device.Later(() =>
            {
                if (_device.Resources.TryGetValue(path, out string doc) && Value(doc, name) == from)
                {
                    doc = WithValue(doc, name, to);
                    _device.Resources[path] = otherName == null ? doc : WithValue(doc, otherName, otherValue);
                }
            });
        }

        /// <summary>The job list: every internal print job the printer keeps, in order.</summary>
        private XElement Jobs() =>
            new XElement(LedmScan.Jobs + "JobList", new XAttribute(XNamespace.Xmlns + "j", LedmScan.Jobs),
                _device.Resources.Where(kv => kv.Key.StartsWith(JobList + "/", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(kv => int.TryParse(kv.Key.Substring(JobList.Length + 1), out int n) ? n : 0)
                    .Select(kv => XElement.Parse(kv.Value)));

        /// <summary>Drops from the kept status the alerts whose id the acknowledgement names.</summary>
        private static string Acknowledge(string status, XElement sent)
        {
            var doc = XElement.Parse(status);
            var ids = sent.Descendants().Where(e => e.Name.LocalName == "ProductStatusAlertID").Select(e => e.Value.Trim()).ToList();
            doc.Descendants().Where(e => e.Name.LocalName == "Alert" && ids.Contains(Value(e, "ProductStatusAlertID"))).ToList().ForEach(e => e.Remove());
            return doc.ToString();
        }

        /// <summary>
        /// Writes each value the body sets into the kept document, as a device applies a PUT:
        /// elements are matched by name and place among their siblings; one the document lacks is added.
        /// </summary>
        internal static string Merge(string kept, XElement sent)
        {
            var doc = XElement.Parse(kept);
            MergeInto(doc, sent);
            return doc.ToString();
        }

        private static void MergeInto(XElement kept, XElement sent)
        {
            if (!sent.HasElements)
            {
                if (!kept.HasElements)
                {
                    kept.Value = sent.Value;
                }
                return;
            }
            foreach (var group in sent.Elements().GroupBy(e => e.Name.LocalName))
            {
                var targets = kept.Elements().Where(e => e.Name.LocalName == group.Key).ToList();
                int i = 0;
                foreach (var element in group)
                {
                    if (i < targets.Count)
                    {
                        MergeInto(targets[i], element);
                    }
                    else
                    {
                        kept.Add(new XElement(element));
                    }
                    i++;
                }
            }
        }

        private static string Value(XElement scope, string localName) =>
            scope.Descendants().FirstOrDefault(e => e.Name.LocalName == localName)?.Value.Trim();

        private static string Value(string xml, string localName) => Value(XElement.Parse(xml), localName);

        private static string WithValue(string xml, string localName, string value)
        {
            var doc = XElement.Parse(xml);
            var element = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
            if (element == null)
            {
                doc.Add(element = new XElement(doc.Name.Namespace + localName));
            }
            element.Value = value;
            return doc.ToString();
        }
    }
}
