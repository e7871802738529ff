/*
 * Two WebKit delegates. A UI delegate opens any new-window request in the system's default URL
 * handler and creates no child view. A navigation delegate forwards five navigation callbacks to
 * an ISmartWebViewHandler, such as HelpCenterViewController.
 */
using System;
using AppKit;
using Foundation;
using WebKit;

namespace Gotham_Mac.SmartWebView
{
    public class SmartWebViewUIDelegate : WKUIDelegate
    {
        public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);

            // Returning null tells WebKit not to create a new web view for the request.
            return null;
        }
    }

    public class SmartNavigationDelegate : WKNavigationDelegate
    {
        /// <summary>
        /// When null, each override below does nothing, so this class invokes no decision or
        /// completion callback.
        /// </summary>
        ISmartWebViewHandler _handler;

        public SmartNavigationDelegate(ISmartWebViewHandler handler)
        {
            _handler = handler;
        }

        public override void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            if(_handler != null)
            _handler.HandleAuthenticationChallenge(webView, challenge, completionHandler);
        }

        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            if(_handler != null)
            _handler.HandleFinishNavigation(webView, navigation);
        }

        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            // The handler receives decisionHandler and must call it exactly once;
            // HelpCenterViewController calls it on every path.
            if(_handler != null)
            _handler.HandleDecidePolicy(webView, navigationAction, decisionHandler);
        }

        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            if(_handler != null)
            _handler.HandleDidFailNavigation(webView, navigation, error);
        }

        public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            if(_handler != null)
            _handler.HandleDidFailProvisionalNavigation(webView, navigation, error);
        }
    }
}
