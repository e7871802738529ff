/*
 * Interface for an object that handles WKWebView callbacks for authentication challenges, finished
 * navigation, navigation policy decisions and failed navigations. The challenge and policy methods
 * receive WebKit completion handlers, which must be called with a disposition or policy so that
 * loading continues.
 */
using System;
using Foundation;
using WebKit;

namespace Gotham_Mac.SmartWebView
{
    public interface ISmartWebViewHandler
    {
        void HandleAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler);

        void HandleFinishNavigation(WKWebView webView, WKNavigation navigation);

        void HandleDecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler);

        void HandleDidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error);

        void HandleDidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error);
    }
}
