namespace Gotham_Mac.HelpCenter
{
    using AppKit;
    using Foundation;
    using System;
    using WebKit;

    /// <summary>
    /// Class for HelpCenterNavigationDelegate.
    /// </summary>
    public class HelpCenterNavigationDelegate : WKNavigationDelegate
    {
        /// <summary>
        ///     Received a response, now need a policy decision Decide whether to allow or cancel a navigation after its 
        ///     response is known
        /// </summary>
        /// <param name="webView">Invoking WebView</param>
        /// <param name="navigationResponse">Navigation Response</param>
        /// <param name="decisionHandler">Decision Handler</param>
        /// <value>void</value>
        public override void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler)
        {
            // Every response is allowed, whatever its type or status.
            decisionHandler(WKNavigationResponsePolicy.Allow);
        }

        /// <summary>
        ///     Decides navigate request. Opening up the Url in the Default Browser.
        /// </summary>
        /// <param name="webView">WKWebView object</param>
        /// <param name="navigationAction">WKNavigationAction object</param>
        /// <param name="decisionHandler">WKNavigationActionPolicy object</param>
        /// <value>void</value>
        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction,
            Action<WKNavigationActionPolicy> decisionHandler)
        {
            // Clicked links open in the default browser and are cancelled here. All other
            // navigations load in the view. There is no support-tool special case, unlike
            // HelpCenterViewController.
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
