/*
 * Navigation delegate for a WebKit view: every response is allowed, a clicked link is handed to
 * the system's default URL handler and cancelled in the view, and any other navigation, such as
 * the first page load, proceeds inside the view.
 */
using AppKit;
using Gotham_Mac.SmartWebView;
using WebKit;

namespace Gotham_Mac.HelpCenter
{ 
	public class HelpCenterNavigationDelegate : WKNavigationDelegate
	{
        public override void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, System.Action<WKNavigationResponsePolicy> decisionHandler)
		{
            decisionHandler(WKNavigationResponsePolicy.Allow);
        }

        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, System.Action<WKNavigationActionPolicy> decisionHandler)
        {
            if (navigationAction.NavigationType == WKNavigationType.LinkActivated)
            {
                NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
                decisionHandler(WKNavigationActionPolicy.Cancel);
            }
            else
            {
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
        }
    }
}
