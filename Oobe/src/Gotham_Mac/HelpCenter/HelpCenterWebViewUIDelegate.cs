namespace Gotham_Mac.HelpCenter
{
    using AppKit;
    using CoreGraphics;
    using Foundation;
    using Gotham_Common;
    using Gotham_Mac.SmartWebView;
    using System;
    using System.Collections.Generic;
    using WebKit;

    /// <summary>
    /// Class for HelpCenterWebViewUIDelegate.
    /// </summary>
    public class HelpCenterWebViewUIDelegate : WKUIDelegate
    {
        /// <summary>
        /// Held weakly so the delegate does not keep the main view alive.
        /// </summary>
        private readonly WeakReference<NSView> _mainView;
        /// <summary>
        /// Nothing shown adds to this list. Children returns this same instance, not a copy.
        /// </summary>
        private readonly List<SmartAppWebView> _childViews;

        /// <summary>
        /// Gets the children.
        /// </summary>
        public List<SmartAppWebView> Children => this._childViews;

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpCenterWebViewUIDelegate"/> class.
        /// </summary>
        /// <param name="mainView">The main view<see cref="NSView"/></param>
        public HelpCenterWebViewUIDelegate(NSView mainView)
        {
            this._mainView = new WeakReference<NSView>(mainView);
            this._childViews = new List<SmartAppWebView>();
        }

        /// <summary>
        /// Handles Create Web View. Opens up the target URL in the default browser
        /// </summary>
        /// <param name="webView">The webView<see cref="WKWebView"/></param>
        /// <param name="configuration">The configuration<see cref="WKWebViewConfiguration"/></param>
        /// <param name="navigationAction">The navigationAction<see cref="WKNavigationAction"/></param>
        /// <param name="windowFeatures">The windowFeatures<see cref="WKWindowFeatures"/></param>
        /// <returns>The <see cref="WKWebView"/></returns>
        public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            // New-window requests open in the default browser. Returning null tells WebKit no web
            // view was created, so nothing opens inside the app.
            NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
            return null;
        }
    }
}
