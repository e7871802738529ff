/*
 * UI delegate that sends any page request for a new window to the system's default URL handler and
 * returns null, so WebKit creates no child web view.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Gotham_Mac.SmartWebView;
using WebKit;

namespace Gotham_Mac.HelpCenter
{
    public class HelpCenterWebViewUIDelegate : WKUIDelegate
    {
        /// <summary>
        /// Held weakly so the delegate does not keep the host view alive.
        /// </summary>
        private readonly WeakReference<NSView> _mainView;
        private readonly List<SmartAppWebView> _childViews;

        public List<SmartAppWebView> Children
        {
            get { return _childViews; }
        }

        public HelpCenterWebViewUIDelegate(NSView mainView)
        {
            _mainView = new WeakReference<NSView>(mainView);
            _childViews = new List<SmartAppWebView>();
        }

        public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);

            return null;
        }
    }
}
