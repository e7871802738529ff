/*
 * Provides a WKWebView subclass and two delegates. SmartAppWebView hides every context-menu item,
 * logs each URL it loads and, when all three optional services were given, starts a cookie-banner
 * check for it. SmartNavigationDelegate forwards each of its five callbacks unchanged to an
 * ISmartWebViewHandler. SmartWebViewUIDelegate sends requests for new windows to the default
 * browser instead of creating a web view.
 */
namespace Gotham_Mac.SmartWebView
{
    using System;
    using AppKit;
    using CoreGraphics;
    using IXVEVO.Jarvis.Logger;
    using IXVEVO.Jarvis.Storage;
    using IXVEVO.Jarvis.SysUtils;
    using Foundation;
    using WebKit;
    using System.Threading.Tasks;
    using IXVEVO.CoreVm;

    [Register("SmartAppWebView")]
    public class SmartAppWebView : WKWebView
    {
        /// <summary>
        /// The native constructors leave all three services null, so a view created this way never
        /// runs the cookie check in LoadRequest.
        /// </summary>
        [Export("initWithCoder:")]
        public SmartAppWebView(NSCoder coder) : base(coder)
        { }

        public SmartAppWebView(NSObjectFlag t) : base(t)
        { }

        public SmartAppWebView(IntPtr handle) : base(handle)
        { }

        #region private fields
        private IAppSettings _appSettings;
        private IHPSystemUtilities _systemUtilities;
        private ILogHelper _loghelper; 
        #endregion
        /// <summary>
        /// All three services are optional; the cookie check in LoadRequest runs only when each of
        /// them is supplied.
        /// </summary>
        public SmartAppWebView(CGRect frame, WKWebViewConfiguration configuration, IHPSystemUtilities systemUtilities = null, IAppSettings appSettings = null, ILogHelper logHelper = null) : base(frame, configuration)
        {
            this._systemUtilities = systemUtilities;
            this._appSettings = appSettings;
            this._loghelper = logHelper;
        }

        /// <summary>
        /// Items are hidden rather than removed, and base is not called, so the context menu opens
        /// with nothing visible.
        /// </summary>
        public override void WillOpenMenu(NSMenu menu, NSEvent theEvent)
        {
            foreach (NSMenuItem item in menu.Items)
            {
                item.Hidden = true;
            }
        }

        public override WKNavigation LoadRequest(NSUrlRequest request)
        {
            if (this._systemUtilities != null & this._appSettings != null && this._loghelper!= null && request != null)
            {
                 // The check task is discarded, so loading continues at once without waiting for
                 // the cookie update.
                 _ = CheckCookie(request.Url.AbsoluteString, this._systemUtilities, this._appSettings, this._loghelper);
            }

            // The lambda builds the message only if the log helper asks for it.
            this._loghelper?.LogInfo(LogLevel.Diagnostic, () => $"Setting SmartWeb control URI to: {request.Url.AbsoluteString}");
          
            return base.LoadRequest(request);
        }

        private async Task CheckCookie(string uri, IHPSystemUtilities systemUtilities, IAppSettings appSettings, ILogHelper Logger)
        {
            await Utilities.CheckAndUpdateCookieBanner(uri, systemUtilities, appSettings, Logger);
            
           // The two-second wait only delays completion of the returned task, which LoadRequest
           // does not await.
           await Task.Delay(2000);
        }

    }

    public class SmartNavigationDelegate : WKNavigationDelegate
    {
        #region private fields
        private ISmartWebViewHandler _handler; 
        #endregion

        /// <summary>
        /// The handler receives each of the five callbacks below with its arguments unchanged.
        /// </summary>
        public SmartNavigationDelegate(ISmartWebViewHandler handler)
        {
            this._handler = handler;
        }

        public override void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            this._handler?.HandleAuthenticationChallenge(webView, challenge, completionHandler);
        }

        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            _handler?.HandleFinishNavigation(webView, navigation);
        }

        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            this._handler?.HandleDecidePolicy(webView, navigationAction, decisionHandler);
        }

        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            this._handler?.HandleDidFailNavigation(webView, navigation, error);
        }

        public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            this._handler?.HandleDidFailProvisionalNavigation(webView, navigation, error);
        }
    }

    public class SmartWebViewUIDelegate : WKUIDelegate
    {
        /// <summary>
        /// Returning null means no child web view is created; the requested URL opens in the
        /// default browser instead.
        /// </summary>
        public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
            return null;
        }
    }
}
