using Foundation;

namespace Gotham_Mac
{
    partial class NoInternetModalViewController
    {
        [Outlet]
        Gotham_CustomControls.PrimaryButton btnContinue { get; set; }

        [Outlet]
        AppKit.NSImageView imgView { get; set; }

        [Outlet]
        Gotham_CustomControls.ProgressWebView SpinnerWebView { get; set; }

        [Outlet]
        AppKit.NSTextField txtTitle { get; set; }

        [Outlet]
        AppKit.NSTextField txtTitle2 { get; set; }

        [Outlet]
        AppKit.NSTextField txtTitle3 { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView txtWebTitle3 { get; set; }

        [Action("OnContinue:")]
        partial void OnContinue(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (btnContinue != null)
            {
                btnContinue.Dispose();
                btnContinue = null;
            }

            if (imgView != null)
            {
                imgView.Dispose();
                imgView = null;
            }

            if (SpinnerWebView != null)
            {
                SpinnerWebView.Dispose();
                SpinnerWebView = null;
            }

            if (txtTitle != null)
            {
                txtTitle.Dispose();
                txtTitle = null;
            }

            if (txtTitle2 != null)
            {
                txtTitle2.Dispose();
                txtTitle2 = null;
            }

            if (txtTitle3 != null)
            {
                txtTitle3.Dispose();
                txtTitle3 = null;
            }

            if (txtWebTitle3 != null)
            {
                txtWebTitle3.Dispose();
                txtWebTitle3 = null;
            }
        }
    }
}
