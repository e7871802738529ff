using Foundation;
using AppKit;
using Gotham_CustomControls;

namespace Oobe.HpcOwsWowPrint
{
    [Register("OobeManualInstallViewController")]
    partial class OobeManualInstallViewController
    {
        [Outlet]
        AppKit.NSImageView Manual_Install_Step1_ImageView { get; set; }

        [Outlet]
        AppKit.NSImageView Manual_Install_Step2_ImageView { get; set; }

        [Outlet]
        AppKit.NSImageView Manual_Install_Step3_ImageView { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView ManualAddCustomText { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView ManualAddSubCustomText { get; set; }

        [Outlet]
        AppKit.NSTextFieldCell ManualInstallHeader { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView ManualLaunchCustomText { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView ManualLaunchSubCustomText { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView ManualSelectCustomText { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView ManualSelectSubCustomText { get; set; }

        [Outlet]
        AppKit.NSView SpinnerBackgroundView { get; set; }

        [Outlet]
        Gotham_CustomControls.ProgressIndicator SpinnerView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (Manual_Install_Step1_ImageView != null)
            {
                Manual_Install_Step1_ImageView.Dispose();
                Manual_Install_Step1_ImageView = null;
            }

            if (Manual_Install_Step2_ImageView != null)
            {
                Manual_Install_Step2_ImageView.Dispose();
                Manual_Install_Step2_ImageView = null;
            }

            if (Manual_Install_Step3_ImageView != null)
            {
                Manual_Install_Step3_ImageView.Dispose();
                Manual_Install_Step3_ImageView = null;
            }

            if (ManualAddCustomText != null)
            {
                ManualAddCustomText.Dispose();
                ManualAddCustomText = null;
            }

            if (ManualAddSubCustomText != null)
            {
                ManualAddSubCustomText.Dispose();
                ManualAddSubCustomText = null;
            }

            if (ManualInstallHeader != null)
            {
                ManualInstallHeader.Dispose();
                ManualInstallHeader = null;
            }

            if (ManualLaunchCustomText != null)
            {
                ManualLaunchCustomText.Dispose();
                ManualLaunchCustomText = null;
            }

            if (ManualLaunchSubCustomText != null)
            {
                ManualLaunchSubCustomText.Dispose();
                ManualLaunchSubCustomText = null;
            }

            if (ManualSelectCustomText != null)
            {
                ManualSelectCustomText.Dispose();
                ManualSelectCustomText = null;
            }

            if (ManualSelectSubCustomText != null)
            {
                ManualSelectSubCustomText.Dispose();
                ManualSelectSubCustomText = null;
            }

            if (SpinnerBackgroundView != null)
            {
                SpinnerBackgroundView.Dispose();
                SpinnerBackgroundView = null;
            }

            if (SpinnerView != null)
            {
                SpinnerView.Dispose();
                SpinnerView = null;
            }
        }
    }
}
