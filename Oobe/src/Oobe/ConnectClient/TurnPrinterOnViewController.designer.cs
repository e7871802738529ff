using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.ConnectClient
{
    partial class TurnPrinterOnViewController
    {
        [Outlet]
        StandardStyles.TitleText NoBeaconingHeaderText { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView NoBeaconingHelp1Text { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView NoBeaconingHelp3Text { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView NoBeaconingOnWifiDescText { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (NoBeaconingHeaderText != null)
            {
                NoBeaconingHeaderText.Dispose();
                NoBeaconingHeaderText = null;
            }

            if (NoBeaconingHelp1Text != null)
            {
                NoBeaconingHelp1Text.Dispose();
                NoBeaconingHelp1Text = null;
            }

            if (NoBeaconingHelp3Text != null)
            {
                NoBeaconingHelp3Text.Dispose();
                NoBeaconingHelp3Text = null;
            }

            if (NoBeaconingOnWifiDescText != null)
            {
                NoBeaconingOnWifiDescText.Dispose();
                NoBeaconingOnWifiDescText = null;
            }
        }
    }
}
