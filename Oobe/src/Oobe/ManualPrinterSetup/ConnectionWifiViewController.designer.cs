using Foundation;

namespace Oobe.ManualPrinterSetup
{
    partial class ConnectionWifiViewController
    {
        [Outlet]
        AppKit.NSButton HelpButton { get; set; }

        [Outlet]
        StandardStyles.TitleText HowToConnectHeader { get; set; }

        [Outlet]
        AppKit.NSButton NoRB { get; set; }

        [Outlet]
        StandardStyles.BodyText WifiClientConnection2 { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView WifiConnLaser { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView WifiConnTouch1Note { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView WifiYesAfter { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView WifiYesTouch2 { get; set; }

        [Outlet]
        AppKit.NSButton YesRB { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (HelpButton != null)
            {
                HelpButton.Dispose();
                HelpButton = null;
            }

            if (HowToConnectHeader != null)
            {
                HowToConnectHeader.Dispose();
                HowToConnectHeader = null;
            }

            if (NoRB != null)
            {
                NoRB.Dispose();
                NoRB = null;
            }

            if (WifiClientConnection2 != null)
            {
                WifiClientConnection2.Dispose();
                WifiClientConnection2 = null;
            }

            if (WifiConnLaser != null)
            {
                WifiConnLaser.Dispose();
                WifiConnLaser = null;
            }

            if (WifiConnTouch1Note != null)
            {
                WifiConnTouch1Note.Dispose();
                WifiConnTouch1Note = null;
            }

            if (WifiYesAfter != null)
            {
                WifiYesAfter.Dispose();
                WifiYesAfter = null;
            }

            if (WifiYesTouch2 != null)
            {
                WifiYesTouch2.Dispose();
                WifiYesTouch2 = null;
            }

            if (YesRB != null)
            {
                YesRB.Dispose();
                YesRB = null;
            }
        }
    }
}
