using Foundation;

namespace Gotham_Mac.HelpCenter
{
    [Register ("HelpCenterViewController")]
    partial class HelpCenterViewController
    {
        [Outlet]
        Gotham_CustomControls.ProgressIndicator ProgressIndicator { get; set; }

        [Outlet]
        WebKit.WebView web { get; set; }

        [Outlet]
        WebKit.WKWebView webview { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (ProgressIndicator != null) {
                ProgressIndicator.Dispose ();
                ProgressIndicator = null;
            }

            if (web != null) {
                web.Dispose ();
                web = null;
            }

            if (webview != null) {
                webview.Dispose ();
                webview = null;
            }
        }
    }
}
