using System;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.WebViewCore;

namespace IXVEVO.ExtensionsVm.JWebVms
{
    /// <summary>
    /// Joins the JWeb pages to the native side: events that a page sends go to the handlers
    /// registered for that page, the native side sends events to the pages, and the pages' calls
    /// to native plugins wait until the native side says it is ready (IsJWebInitializationDone).
    /// </summary>
    public interface IJWebPluginManager
    {
        /// <summary>
        /// While false, the plugin calls of the pages handed to RegisterEventHandler are kept in
        /// order; setting it true runs the kept calls, first in first out, and later calls at once.
        /// </summary>
        bool IsJWebInitializationDone { get; set; }

        /// <summary>
        /// Registers the native services that pages launch by id.
        /// </summary>
        void InitServiceRouter();

        /// <summary>
        /// The handler gets the events of that name that the page in the web view sends.
        /// </summary>
        void RegisterEventHandler(string eventName, IJWebView webView, Action<IJWebView, JWebEventArgs> handler);

        /// <summary>
        /// Drops the handlers of the web view that shows the service instance.
        /// </summary>
        void UnregisterEventHandlers(ServiceInstance serviceInstance);

        /// <summary>
        /// Tells the page in the web view, or every page with handlers when none is given, which
        /// printer is selected.
        /// </summary>
        void DispatchPrinterSelectedEvent(DeviceDataContract device, IJWebView webView = null);

        /// <summary>
        /// Tells every page with handlers whether the home screen has the focus.
        /// </summary>
        void DispatchFocusChangedEvent(bool focused);
    }

    /// <summary>
    /// An event that a page sent: its name and its data.
    /// </summary>
    public class JWebEventArgs : EventArgs
    {
        public JWebEventArgs(string name, JSObject data)
        {
            Name = name;
            Data = data ?? new JSObject();
        }

        public string Name { get; }

        public JSObject Data { get; }
    }
}
