/*
 * Routes events between JWeb pages and native handlers, and runs the pages' native plugin calls
 * one at a time. RegisterEventHandler keeps one handler per web view and event name, records this
 * manager in a static map keyed by web view, and installs Dispatch as the view core's message
 * dispatcher. A page's EventService publish call reaches ReceiveEvent, which finds the manager
 * through that map and runs the matching handler. Dispatch queues every other plugin call, and
 * RunPending drains the queue once IsJWebInitializationDone is set true. PrinterSelected and
 * HomeScreenFocusChanged events go out to the registered web views.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.DocProviderVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DocProvider;
using IXVEVO.Jarvis.DocProvider.FileSystem;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.WebViewCore;
using IXVEVO.JWeb;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace IXVEVO.ExtensionsVm.JWebVms
{
    public class JWebPluginManager : IJWebPluginManager
    {
        public const string PrinterSelectedEventName = "PrinterSelected";
        public const string FocusChangedEventName = "HomeScreenFocusChanged";

        /// <summary>
        /// The map is shared by every manager, and a web view maps to the last manager that
        /// registered a handler for it. ReceiveEvent needs it because the plugin knows only the web
        /// view.
        /// </summary>
        static readonly ConcurrentDictionary<IJWebView, JWebPluginManager> _managerOfWebView = new ConcurrentDictionary<IJWebView, JWebPluginManager>();
        /// <summary>
        /// StringEnumConverter makes connectivity go to the page as its name, for example "Usb",
        /// rather than a number.
        /// </summary>
        static readonly JsonSerializer _enumSerializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });

        readonly IHPFileSystem _fileSystem;
        readonly ILogHelper _logger;
        /// <summary>
        /// Guards _handlers, _pending, _initializationDone and _running.
        /// </summary>
        readonly object _lock = new object();
        readonly Queue<Func<Task>> _pending = new Queue<Func<Task>>();
        /// <summary>
        /// Each web view has one handler per event name, so registering a name again replaces the
        /// earlier handler.
        /// </summary>
        readonly Dictionary<IJWebView, Dictionary<string, Action<IJWebView, JWebEventArgs>>> _handlers = new Dictionary<IJWebView, Dictionary<string, Action<IJWebView, JWebEventArgs>>>();
        bool _initializationDone;
        /// <summary>
        /// This is true while one RunPending loop is draining the queue, so a second call returns
        /// at once and queued calls never overlap.
        /// </summary>
        bool _running;

        public JWebPluginManager(IHPFileSystem fileSystem, ILogHelper logHelper)
        {
            _fileSystem = fileSystem;
            _logger = logHelper;
        }

        public bool IsJWebInitializationDone
        {
            get
            {
                lock (_lock)
                {
                    return _initializationDone;
                }
            }
            set
            {
                lock (_lock)
                {
                    _initializationDone = value;
                }
                // RunPending is not awaited. Setting the flag back to false stops the loop before
                // its next call.
                if (value)
                {
                    _ = RunPending();
                }
            }
        }

        public void InitServiceRouter()
        {
            _logger?.LogEnter();
            var manager = ServiceManager.ServiceManagerActive.Instance;
            manager.RegisterService(new DocSourceService());
            manager.RegisterService(new DocDestinationService());
            manager.RegisterService(new DocTransformerService());
            manager.RegisterService(new FileSystemDocSourceService());
            manager.RegisterService(new DocSourceServiceResponsible());
            manager.RegisterService(new SaveFilesDocDestinationService(_fileSystem, _logger));
            _logger?.LogExit();
        }

        public void RegisterEventHandler(string eventName, IJWebView webView, Action<IJWebView, JWebEventArgs> handler)
        {
            // A null handler is still stored, and HandleEvent treats it as no handler.
            if (webView == null || eventName == null)
            {
                return;
            }
            lock (_lock)
            {
                if (!_handlers.TryGetValue(webView, out var handlers))
                {
                    _handlers[webView] = handlers = new Dictionary<string, Action<IJWebView, JWebEventArgs>>();
                }
                handlers[eventName] = handler;
            }
            _managerOfWebView[webView] = this;
            // The core is either a JWebView's Core or the view itself. Any other IJWebView gets
            // handlers but no dispatcher, so its plugin calls are never queued here.
            var core = (webView as JWebView)?.Core ?? webView as JWebViewCore;
            if (core != null)
            {
                core.MessageDispatcher = Dispatch;
            }
        }

        public void UnregisterEventHandlers(ServiceInstance serviceInstance)
        {
            var webView = serviceInstance?.WebView;
            if (webView == null)
            {
                return;
            }
            lock (_lock)
            {
                // Only the handlers are dropped; calls already queued for the page still run.
                _handlers.Remove(webView);
            }
            _managerOfWebView.TryRemove(webView, out _);
        }

        public void DispatchPrinterSelectedEvent(DeviceDataContract device, IJWebView webView = null)
        {
            if (device == null)
            {
                return;
            }
            // The connectivity follows this precedence: a remote printer reports Remote even if
            // USB-connected, and a printer that is both USB- and network-connected reports Usb.
            var connectivity = device.IsRemotePrinter ? PrinterSelectedConnectivity.Remote
                : device.IsUsbConnected ? PrinterSelectedConnectivity.Usb
                : device.IsNetworkConnected ? PrinterSelectedConnectivity.Network
                : PrinterSelectedConnectivity.Unknown;
            var data = new JSObject()
                .Put("uuid", device.Uuid)
                .Put("modelName", device.ModelName)
                .Put("displayName", device.DisplayName)
                .Put("serialNumber", device.SerialNumber)
                .Put("productNumber", device.ProductNumber)
                .Put("ipAddress", device.IpAddress)
                .Put("connectivity", JToken.FromObject(connectivity, _enumSerializer));
            // Without a web view, the same data object goes to a snapshot of every view that has
            // handlers.
            foreach (var target in webView != null ? new List<IJWebView> { webView } : WebViews())
            {
                target.DispatchEventToWeb(PrinterSelectedEventName, data);
            }
        }

        public void DispatchFocusChangedEvent(bool focused)
        {
            foreach (var target in WebViews())
            {
                target.DispatchEventToWeb(FocusChangedEventName, new JSObject().Put("focused", focused));
            }
        }

        /// <summary>
        /// An event that the page in the web view sent through the EventService plugin.
        /// </summary>
        internal static void ReceiveEvent(IJWebView webView, string eventName, JSObject data)
        {
            // An event from a web view with no registered manager is dropped without a log.
            if (webView != null && _managerOfWebView.TryGetValue(webView, out var manager))
            {
                manager.HandleEvent(webView, eventName, data);
            }
        }

        void HandleEvent(IJWebView webView, string eventName, JSObject data)
        {
            Action<IJWebView, JWebEventArgs> handler = null;
            // The handler is looked up under the lock but called outside it, so a slow handler
            // does not hold up registrations or dispatches on other threads.
            lock (_lock)
            {
                if (_handlers.TryGetValue(webView, out var handlers))
                {
                    handlers.TryGetValue(eventName, out handler);
                }
            }
            if (handler == null)
            {
                _logger?.LogInfo(LogLevel.Debug, () => $"no handler for the page event {eventName}");
                return;
            }
            handler(webView, new JWebEventArgs(eventName, data));
        }

        List<IJWebView> WebViews()
        {
            lock (_lock)
            {
                // This returns a copy so that callers can send events without holding the lock.
                return _handlers.Keys.ToList();
            }
        }

        /// <summary>
        /// The pages' own events go through at once (one of them may be what makes the native side
        /// ready); every other call waits its turn behind the initialization.
        /// </summary>
        Task Dispatch(string pluginId, Func<Task> run)
        {
            // The pages' own events skip the queue. Otherwise, an event that makes the native side
            // ready would wait behind the readiness it brings.
            if (pluginId == JWebEventPlugin.PluginName)
            {
                return run();
            }
            // The caller awaits this source, which ends with the queued call's result. A failure
            // is logged and then passed on to the caller.
            var done = new TaskCompletionSource<bool>();
            lock (_lock)
            {
                _pending.Enqueue(async () =>
                {
                    try
                    {
                        await run();
                        done.TrySetResult(true);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogException("JWeb plugin call failed", ex);
                        done.TrySetException(ex);
                    }
                });
            }
            // Before initialization, RunPending stops at once, and the call waits until
            // IsJWebInitializationDone is set true.
            _ = RunPending();
            return done.Task;
        }

        async Task RunPending()
        {
            lock (_lock)
            {
                if (_running)
                {
                    return;
                }
                _running = true;
            }
            while (true)
            {
                Func<Task> next;
                lock (_lock)
                {
                    // _running is cleared in the same lock as this check. A call enqueued just
                    // afterwards therefore starts a fresh drain instead of being stranded.
                    if (!_initializationDone || _pending.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    next = _pending.Dequeue();
                }
                // The call is awaited outside the lock, so queued calls run strictly one after
                // another in arrival order.
                await next();
            }
        }
    }

    /// <summary>
    /// The plugin through which a page sends its events to the native side:
    /// {"eventName": name, "data": {...}}.
    /// </summary>
    [NativePlugin(PluginName)]
    public class JWebEventPlugin : JWebPluginBase
    {
        public const string PluginName = "EventService";

        [PluginMethod("promise")]
        public Task publish(PluginCall call)
        {
            var eventName = (string)call.Data["eventName"];
            // A missing or empty eventName is answered with an error, and no handler runs.
            if (string.IsNullOrEmpty(eventName))
            {
                return call.Error("eventName is missing");
            }
            // Data that is absent or not a JSON object becomes null, which JWebEventArgs turns
            // into an empty JSObject.
            var data = call.Data["data"] as JObject;
            JWebPluginManager.ReceiveEvent(WebView, eventName, data == null ? null : new JSObject(data));
            // Success is answered after the handler returns, whatever the handler did. If no
            // handler exists, the answer is still success.
            return call.Success();
        }
    }
}
