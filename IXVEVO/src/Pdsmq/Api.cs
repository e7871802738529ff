/*
 * Turns program activity into JSON events for a CDMLib telemetry engine and keeps that engine's
 * start, flush and stop in order. StartupAsync writes the installation id, opts in, starts the
 * engine under _engineLock and sets _started, then sends the startup event. Every public tracking
 * method funnels into the private Track, which checks _started and _paused, builds the object and
 * sends it under the same lock. FlushAsync and ShutdownAsync take that lock too, so no event
 * reaches the engine while it is being restarted or stopped. Scan and print task handles carry an
 * id and start time from the initiated event to the completed event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Manatee.Json;
using PrintCore;

namespace Pdsmq
{
    /// <summary>
    /// Usage events of the program: start and stop, screens, buttons, tiles, links, ads, reports,
    /// scan and print tasks. Each event is a JSON object (its kind, the app, the global context
    /// and the fields given) handed to the CDMLib telemetry engine, which queues and sends it.
    /// Events are kept only between StartupAsync and ShutdownAsync and while not paused.
    /// </summary>
    public class Api
    {
        public enum WhyType { MISC, Plan, Reconfiguration }

        public enum HowType { SOFTWARE }

        public enum AdType { Icon, Serendipity, Supplies }

        public enum ScanShortcutType { unknown, automatic, photo }

        public enum ScanShortcutVarianceType { none }

        public enum ScanItemType { unknown, auto, photo }

        /// <summary>
        /// Enum names cannot start with a digit, so resolutions carry a leading underscore that
        /// ScanAcquireCompletedAsync trims: _300 is sent as "300".
        /// </summary>
        public enum ScanResolutionType { unknown, _75, _200, _300 }

        public enum ScanColorModeType { unknown, color, grayscale }

        public enum ScanPageSizeType { unknown, all, iso_a4_210x297mm_8_27x11_7in, na_letter_8_5x11in, na_legal_8_5x14in, na_index_4x6_4x6in, na_5x7_5x7in }

        public enum ScanSourceType { unknown, platen, adf_simplex }

        public enum ScanMimeType { unknown, pdf }

        public enum PrintSubsystemType { macOS }

        public enum PrintItemType { pdf, image }

        public enum PrintMimeType { Auto }

        public enum PrintPageSizeType { Auto }

        /// <summary>
        /// One scan or print task, from its initiated event to its completed event.
        /// </summary>
        public class TaskHandle
        {
            internal TaskHandle()
            {
                // The id is sent as task_id in both the initiated and completed events, which is
                // what pairs them.
                Id = Guid.NewGuid().ToString();
                // UTC, so the duration computed later is not shifted by local clock or time zone
                // changes.
                Started = DateTime.UtcNow;
            }

            public string Id { get; }

            public DateTime Started { get; }
        }

        public class ScanAcquireTaskHandle : TaskHandle
        {
        }

        public class PrintBasicTaskHandle : TaskHandle
        {
        }

        public const string EventCategory = "default";

        /// <summary>
        /// Factory gives each Api its own engine from CDMLib.Factory.CreateUniqueInstance.
        /// </summary>
        private readonly CDMLib.Api _engine;
        private string _appName;
        private string _globalContext;
        private bool _started;
        private bool _paused;

        /// <summary>
        /// The engine is started and stopped by one caller at a time (the program flushes on each
        /// page change without waiting), and takes events only while started.
        /// </summary>
        private readonly SemaphoreSlim _engineLock = new SemaphoreSlim(1, 1);

        internal Api(CDMLib.Api engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Where the id of this installation (AppDeployedUuid) is kept; StartupAsync creates it.
        /// </summary>
        public static string LocalSettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVEVO", "PDSMQ", "PdsmqLocalSettings.xml");

        /// <summary>
        /// Starting is the user's consent: the engine's opt-in is turned on for the event category.
        /// </summary>
        public async Task StartupAsync(string appName, WhyType why, HowType how, bool trackSystemInfo = false, bool trackPrintQueueInfo = false)
        {
            // Stored before startup because Track and the restart in FlushAsync both read it.
            _appName = appName;
            // Runs outside the lock; it swallows its own failures, so startup goes on without the
            // settings file.
            EnsureLocalSettings();
            await _engineLock.WaitAsync();
            try
            {
                await _engine.SetUserOptInAsync(true, EventCategory);
                await _engine.StartupAsync(appName);
                // Set only after both engine calls succeed; if either throws, the lock is still
                // released and _started stays false, so later events are dropped.
                _started = true;
            }
            finally
            {
                _engineLock.Release();
            }
            // Sent after the lock is released because Track waits on the same SemaphoreSlim, which
            // is not reentrant; calling it inside the try would wait forever.
            await Track("startup", ("why", why.ToString()), ("how", how.ToString()));
            if (trackSystemInfo)
            {
                await TrackSystemInformationAsync();
            }
            if (trackPrintQueueInfo)
            {
                await TrackPrintQueueInfoAsync();
            }
        }

        /// <summary>
        /// Sends what is queued, waiting at most timeoutMsec.
        /// </summary>
        public async Task ShutdownAsync(int timeoutMsec = 10000)
        {
            // The first check skips the shutdown event when not started; the second, under the
            // lock, stops a second concurrent ShutdownAsync from shutting the engine down again.
            if (_started)
            {
                // Tracked before the lock for the same reentrancy reason, and before _started is
                // cleared, since Track drops events once it is false.
                await Track("shutdown");
                await _engineLock.WaitAsync();
                try
                {
                    if (_started)
                    {
                        // Cleared before the engine stops, so Track calls made from here on return
                        // early instead of reaching a stopped engine.
                        _started = false;
                        await _engine.ShutdownAsync(timeoutMsec);
                    }
                }
                finally
                {
                    _engineLock.Release();
                }
            }
        }

        /// <summary>
        /// Sends what is queued now (the engine is stopped and started again).
        /// </summary>
        public async Task FlushAsync(int timeoutMsec = 10000)
        {
            // The lock is held across shutdown and startup, so a concurrent Track waits and then
            // sends to the restarted engine.
            await _engineLock.WaitAsync();
            try
            {
                if (_started)
                {
                    await _engine.ShutdownAsync(timeoutMsec);
                    await _engine.StartupAsync(_appName);
                }
            }
            finally
            {
                _engineLock.Release();
            }
        }

        public Task PauseAsync()
        {
            // Only a flag: events during a pause are dropped rather than queued, and the engine
            // keeps running.
            _paused = true;
            return Task.CompletedTask;
        }

        public Task ResumeAsync()
        {
            _paused = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike StartupAsync, this neither takes the lock nor changes _started.
        /// </summary>
        public Task SetUserOptInAsync(bool userHasOptedIn)
        {
            return _engine.SetUserOptInAsync(userHasOptedIn, EventCategory);
        }

        /// <summary>
        /// The device model sent with every later event.
        /// </summary>
        public void SetGlobalContext(string globalContext)
        {
            // Passing null leaves global_context out of later events.
            _globalContext = globalContext;
        }

        public Task ScreenDisplayedAsync(string flow, string screenPath, string screenName, string mode = null, IDictionary<string, string> localContext = null, IDictionary<string, string> xparams = null)
        {
            // A null mode is left out, since Track skips null fields.
            return Track("screen_displayed", localContext, xparams, ("flow", flow), ("screen_path", screenPath), ("screen_name", screenName), ("mode", mode));
        }

        public Task ButtonClickedAsync(string flow, string buttonId, string pageName, string extent1, string element, IDictionary<string, string> localContext = null, IDictionary<string, string> xparams = null)
        {
            return Track("button_clicked", localContext, xparams, ("flow", flow), ("button_id", buttonId), ("page_name", pageName), ("extent1", extent1), ("element", element));
        }

        public Task TileClickedAsync(string flow, string screenPath, string screenName, string extent1, string tile, IDictionary<string, string> localContext = null)
        {
            return Track("tile_clicked", localContext, null, ("flow", flow), ("screen_path", screenPath), ("screen_name", screenName), ("extent1", extent1), ("tile", tile));
        }

        public Task HyperlinkClickedAsync(string flow, string screenPath, string screenName, string extent1, string link, IDictionary<string, string> xparams = null)
        {
            return Track("hyperlink_clicked", null, xparams, ("flow", flow), ("screen_path", screenPath), ("screen_name", screenName), ("extent1", extent1), ("link", link));
        }

        public Task AdDisplayedAsync(AdType adType, string label, string placement, string source, string flow, string screenPath, string screenName, string extent1, string control, IDictionary<string, string> xparams = null, IDictionary<string, string> localContext = null)
        {
            return Track("ad_displayed", localContext, xparams, ("ad_type", adType.ToString()), ("label", label), ("placement", placement), ("source", source), ("flow", flow), ("screen_path", screenPath), ("screen_name", screenName), ("extent1", extent1), ("control", control));
        }

        public Task AdClickedAsync(AdType adType, string label, string placement, string source, string flow, string screenPath, string screenName, string extent1, string control, IDictionary<string, string> xparams = null, IDictionary<string, string> localContext = null)
        {
            return Track("ad_clicked", localContext, xparams, ("ad_type", adType.ToString()), ("label", label), ("placement", placement), ("source", source), ("flow", flow), ("screen_path", screenPath), ("screen_name", screenName), ("extent1", extent1), ("control", control));
        }

        /// <summary>
        /// A report of the named schema and version with its values.
        /// </summary>
        public Task ReportGeneratedAsync(string product, string app, string reportName, string reportVersion, IDictionary<string, string> values, IDictionary<string, string> localContext = null, IDictionary<string, string> xparams = null)
        {
            // values and localContext become one context object; on a shared key localContext
            // wins, e.g. values {a:1} and localContext {a:2} give a:2.
            return Track("report_generated", Merge(values, localContext), xparams, ("product", product), ("report_app", app), ("report_name", reportName), ("report_version", reportVersion));
        }

        public Task TrackLedmDetailsAsync(IDictionary<string, string> details, string reportName)
        {
            return Track("ledm_details", details, null, ("report_name", reportName));
        }

        public Task TrackSystemInformationAsync()
        {
            var info = _engine.GetSystemInformation();
            // Values are turned into strings; null system information means no context object.
            return Track("system_information", info?.ToDictionary(kv => kv.Key, kv => kv.Value?.ToString()), null);
        }

        /// <summary>
        /// The names of the print queues of this machine.
        /// </summary>
        public Task TrackPrintQueueInfoAsync()
        {
            PMPrinter[] printers;
            PMServer.CreatePrinterList(out printers);
            // A null list counts as empty; names are comma-joined, e.g. "Q1,Q2". With no queues
            // the empty string is not null, so print_queues is still sent.
            var names = string.Join(",", (printers ?? new PMPrinter[0]).Select(p => p.Name));
            return Track("print_queue_info", ("print_queues", names));
        }

        public async Task<ScanAcquireTaskHandle> ScanAcquireInitiatedAsync()
        {
            // The handle is made before the event so Started covers the awaited Track; it is
            // returned even when the event was dropped, since Track returns without throwing.
            var handle = new ScanAcquireTaskHandle();
            await Track("scan_acquire_initiated", ("task_id", handle.Id));
            return handle;
        }

        public Task ScanAcquireCompletedAsync(ScanAcquireTaskHandle handle, string result, ScanShortcutType shortcut, ScanShortcutVarianceType variance, ScanItemType item, ScanResolutionType resolution, ScanColorModeType colorMode, ScanPageSizeType pageSize, ScanSourceType source, ScanMimeType mimeType, IDictionary<string, bool> features, int pageCount)
        {
            // Booleans become "True" or "False" and are sent inside the context object.
            var featureValues = features?.ToDictionary(kv => kv.Key, kv => kv.Value.ToString());
            // A null handle gives null task_id and duration_ms, which Track leaves out.
            return Track("scan_acquire_completed", featureValues, null, ("task_id", handle?.Id), ("duration_ms", Duration(handle)), ("result", result),
                ("shortcut", shortcut.ToString()), ("shortcut_variance", variance.ToString()), ("item", item.ToString()), ("resolution", resolution.ToString().TrimStart('_')),
                ("color_mode", colorMode.ToString()), ("page_size", pageSize.ToString()), ("source", source.ToString()), ("mime_type", mimeType.ToString()), ("page_count", pageCount.ToString()));
        }

        public async Task<PrintBasicTaskHandle> PrintBasicInitiatedAsync(IDictionary<string, string> localContext, IDictionary<string, string> xparams)
        {
            var handle = new PrintBasicTaskHandle();
            await Track("print_basic_initiated", localContext, xparams, ("task_id", handle.Id));
            return handle;
        }

        public Task PrintBasicCompletedAsync(PrintBasicTaskHandle handle, string result, PrintSubsystemType subsystem, PrintItemType item, PrintMimeType mimeType, PrintPageSizeType pageSize, string paperName, int pageCount)
        {
            return Track("print_basic_completed", ("task_id", handle?.Id), ("duration_ms", Duration(handle)), ("result", result), ("subsystem", subsystem.ToString()),
                ("item", item.ToString()), ("mime_type", mimeType.ToString()), ("page_size", pageSize.ToString()), ("paper_name", paperName), ("page_count", pageCount.ToString()));
        }

        private static string Duration(TaskHandle handle)
        {
            // The cast truncates: 1250.7 ms elapsed is sent as "1250".
            return handle == null ? null : ((long)(DateTime.UtcNow - handle.Started).TotalMilliseconds).ToString();
        }

        private static IDictionary<string, string> Merge(IDictionary<string, string> first, IDictionary<string, string> second)
        {
            // Returns first unchanged, which may be null, giving no context object; otherwise a
            // new dictionary is built so neither input is modified.
            if (second == null)
            {
                return first;
            }
            var merged = new Dictionary<string, string>(first ?? new Dictionary<string, string>());
            foreach (var kv in second)
            {
                merged[kv.Key] = kv.Value;
            }
            return merged;
        }

        private Task Track(string kind, params (string Name, string Value)[] fields)
        {
            return Track(kind, null, null, fields);
        }

        /// <summary>
        /// Null fields are left out; the values of the two dictionaries go in as objects of
        /// their own ("context" and "xparams").
        /// </summary>
        private async Task Track(string kind, IDictionary<string, string> context, IDictionary<string, string> xparams, params (string Name, string Value)[] fields)
        {
            // Dropped events complete normally, so callers cannot tell an event was skipped.
            if (!_started || _paused)
            {
                return;
            }
            var e = new JsonObject
            {
                ["event"] = kind,
                ["app_name"] = _appName
            };
            if (_globalContext != null)
            {
                e["global_context"] = _globalContext;
            }
            // Only null values are skipped; empty strings are sent as they are.
            foreach (var field in fields.Where(f => f.Value != null))
            {
                e[field.Name] = field.Value;
            }
            if (context != null)
            {
                e["context"] = ToJson(context);
            }
            if (xparams != null)
            {
                e["xparams"] = ToJson(xparams);
            }
            await _engineLock.WaitAsync();
            try
            {
                // The engine receives the kind with a "pdsmq." prefix, e.g. "pdsmq.tile_clicked",
                // in the "default" category.
                await _engine.TrackCustomEventAsync(e, "pdsmq." + kind, EventCategory);
            }
            finally
            {
                _engineLock.Release();
            }
        }

        private static JsonObject ToJson(IDictionary<string, string> values)
        {
            var o = new JsonObject();
            foreach (var kv in values)
            {
                o[kv.Key] = kv.Value;
            }
            return o;
        }

        /// <summary>
        /// Writes a new installation id into the local settings unless one is there.
        /// </summary>
        private static void EnsureLocalSettings()
        {
            try
            {
                var path = LocalSettingsPath;
                // A readable file holding the id is kept as is. One that lacks the element is
                // replaced by a new document, and one that fails to parse throws into the catch
                // and is left untouched.
                if (File.Exists(path) && XDocument.Load(path).Root?.Element("AppDeployedUuid") != null)
                {
                    return;
                }
                // CreateDirectory does nothing when the folders already exist.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                new XDocument(new XElement("PdsmqLocalSettings", new XElement("AppDeployedUuid", Guid.NewGuid().ToString()))).Save(path);
            }
            catch (Exception)
            {
                // Without the settings file the installation id reads as unknown.
            }
        }
    }
}
