using System;

namespace IXVEVO.Jarvis.WebViewCore
{
    /// <summary>
    /// A web view that runs a page and joins its script to the native plugins.
    /// </summary>
    public interface IJWebView
    {
        string PageSource { get; }

        /// <summary>
        /// Serves the page's requests under the returned base address from the handler, which gets
        /// the requested address.
        /// </summary>
        string RegisterInterceptionHandler(string handlerId, Func<string, JWebViewDataSource> handler);

        void UnregisterInterceptionHandler(string handlerId);

        void DispatchEventToWeb(string eventName, JSObject data);
    }
}
