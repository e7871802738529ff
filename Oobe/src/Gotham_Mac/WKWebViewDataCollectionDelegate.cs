/*
 * When a page asks WebKit to open a new window, this delegate loads the requested URL in the same
 * web view instead. It returns null so that no second web view is created; the controller is only
 * stored.
 */
using AppKit;
using Foundation;
using IXVEVO.ExtensionsVm.JWebVms;
using Gotham_Common;
using WebKit;
using Gotham_Mac.SmartWebView;
using HPResourceInstance.Abstractions;
using HPResourceInstance;

namespace Gotham_Mac
{
    public class WKWebViewDataCollectionDelegate : SmartWebViewUIDelegate
    {
        InformedConsentViewController Controller;

        public WKWebViewDataCollectionDelegate(InformedConsentViewController controller) : base()
        {
            this.Controller = controller;
        }

        public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            webView.LoadRequest(navigationAction.Request);
            return null;
        }
    }
}
