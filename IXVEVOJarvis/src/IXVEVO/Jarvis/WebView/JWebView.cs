/*
 * Hosts a WKWebView inside an AppKit view and wires it to a JWebViewCore. Script messages arriving
 * on the JWeb handler go to the core's HandleMessage, and the core sends its replies back through
 * SendToWeb. Setting PageSource updates the core and loads the page. For each navigation, the
 * delegate first checks IsAllowed, then raises NavigationStarted and stores the response's HTTP
 * status in _statusCode. NavigationCompleted then judges success from that stored status.
 */
using System;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.WebViewCore;
using Newtonsoft.Json;
using WebKit;

namespace IXVEVO.Jarvis.WebView
{
    /// <summary>
    /// A view that shows a page in a WKWebView and joins the page's script to the native plugins:
    /// the script posts {"pluginId", "methodName", "callbackId", "options"} as JSON text to
    /// window.webkit.messageHandlers.JWeb, and answers and events come back to it through
    /// window.JWeb.receive(message).
    /// </summary>
    public class JWebView : AppKit.NSView, IJWebView
    {
        public const string MessageHandlerName = "JWeb";

        readonly JWebViewCore _core;
        string _pageSource;
        /// <summary>
        /// HTTP status of the current navigation's response. It is reset to 0 when a navigation is
        /// allowed and read when that navigation finishes.
        /// </summary>
        int _statusCode;

        public JWebView(CGRect frame) : base(frame)
        {
            var configuration = new WKWebViewConfiguration();
            // The handler goes on the configuration before the WKWebView is built from it, so the
            // page can post to JWeb from its first load.
            configuration.UserContentController.AddScriptMessageHandler(new ScriptMessageHandler(this), MessageHandlerName);
            WkWebView = new WKWebView(Bounds, configuration) { NavigationDelegate = new NavigationDelegate(this) };
            AddSubview(WkWebView);
            // The core is created after WkWebView exists, because SendToWeb evaluates script on
            // it.
            _core = new JWebViewCore(this, SendToWeb);
            _core.AddNativePlugins();
        }

        public WKWebView WkWebView { get; }

        public JWebViewCore Core => _core;

        public string NameTag { get; set; }

        /// <summary>
        /// The page's address; setting it loads the page.
        /// </summary>
        public string PageSource
        {
            get => _pageSource;
            set
            {
                _pageSource = value;
                // The core gets the address even when it is null or empty; only a non-empty value
                // triggers a load.
                _core.PageSource = value;
                if (!string.IsNullOrEmpty(value))
                {
                    WkWebView.LoadRequest(new NSUrlRequest(new NSUrl(value)));
                }
            }
        }

        /// <summary>
        /// While set, the view goes to no other host than the page source's.
        /// </summary>
        public bool EnforceNavigationWhitelist { get; set; }

        public event Action<IJWebView, JWebViewNavigationStartedEventArgs> NavigationStarted;

        public event Action<IJWebView, JWebViewNavigationCompletedEventArgs> NavigationCompleted;

        public string RegisterInterceptionHandler(string handlerId, Func<string, JWebViewDataSource> handler)
        {
            return _core.RegisterInterceptionHandler(handlerId, handler);
        }

        public void UnregisterInterceptionHandler(string handlerId)
        {
            _core.UnregisterInterceptionHandler(handlerId);
        }

        public void DispatchEventToWeb(string eventName, JSObject data)
        {
            _core.DispatchEventToWeb(eventName, data);
        }

        Task SendToWeb(string json)
        {
            var done = new TaskCompletionSource<bool>();
            // JsonConvert.ToString makes the JSON text a quoted, escaped script string, so receive
            // gets text rather than an object; for example {"a":1} becomes "{\"a\":1}". The
            // "window.JWeb &&" guard lets the call do nothing before the page has defined JWeb.
            // The task is true when the evaluation reports no error.
            InvokeOnMainThread(() => WkWebView.EvaluateJavaScript("window.JWeb && window.JWeb.receive(" + JsonConvert.ToString(json) + ")",
                (result, error) => done.TrySetResult(error == null)));
            return done.Task;
        }

        bool IsAllowed(NSUrl url)
        {
            // Navigation is allowed when the check is off, there is no URL, the scheme is about,
            // or there is no page source to compare against.
            if (!EnforceNavigationWhitelist || url == null || url.Scheme == "about" || string.IsNullOrEmpty(_pageSource))
            {
                return true;
            }
            return Uri.TryCreate(_pageSource, UriKind.Absolute, out var page) && string.Equals(page.Host, url.Host, StringComparison.OrdinalIgnoreCase);
        }

        static Uri ToUri(NSUrl url)
        {
            // Returns null for a missing or unparseable address, so the event args may carry a
            // null Uri.
            return url != null && Uri.TryCreate(url.AbsoluteString, UriKind.Absolute, out var uri) ? uri : null;
        }

        class ScriptMessageHandler : WKScriptMessageHandler
        {
            readonly JWebView _owner;

            public ScriptMessageHandler(JWebView owner)
            {
                _owner = owner;
            }

            public override void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
            {
                var json = message.Body?.ToString();
                if (!string.IsNullOrEmpty(json))
                {
                    // The core's task is discarded; the handler returns without waiting for it.
                    _ = _owner._core.HandleMessage(json);
                }
            }
        }

        class NavigationDelegate : WKNavigationDelegate
        {
            readonly JWebView _owner;

            public NavigationDelegate(JWebView owner)
            {
                _owner = owner;
            }

            public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
            {
                var url = navigationAction.Request?.Url;
                if (!_owner.IsAllowed(url))
                {
                    // A refused navigation raises no NavigationStarted and no NavigationCompleted.
                    decisionHandler(WKNavigationActionPolicy.Cancel);
                    return;
                }
                // Clearing the status keeps a previous page's error from marking this navigation
                // failed.
                _owner._statusCode = 0;
                _owner.NavigationStarted?.Invoke(_owner, new JWebViewNavigationStartedEventArgs(ToUri(url)));
                decisionHandler(WKNavigationActionPolicy.Allow);
            }

            public override void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler)
            {
                // Responses that are not HTTP record 0, which later counts as success.
                _owner._statusCode = navigationResponse.Response is NSHttpUrlResponse http ? (int)http.StatusCode : 0;
                decisionHandler(WKNavigationResponsePolicy.Allow);
            }

            public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
            {
                // For example, a 404 reports IsSuccess false with ErrorStatus 404, while 200 or 0
                // reports success with ErrorStatus 0.
                var failed = _owner._statusCode >= 400;
                _owner.NavigationCompleted?.Invoke(_owner, new JWebViewNavigationCompletedEventArgs(ToUri(webView.Url), !failed,
                    failed ? (HttpErrorStatus)_owner._statusCode : default(HttpErrorStatus)));
            }

            public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
            {
                _owner.NavigationCompleted?.Invoke(_owner, new JWebViewNavigationCompletedEventArgs(ToUri(webView.Url), false, default(HttpErrorStatus)));
            }

            public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
            {
                // A provisional failure happens before any response, for example when the host
                // cannot be reached, so it is reported like any other failure, with no status.
                DidFailNavigation(webView, navigation, error);
            }
        }
    }
}
