using Foundation;

namespace Oobe.ConnectClient
{
    partial class SelectWifiPasswordViewController
    {
        [Outlet]
        Gotham_CustomControls.HyperLinkButton btnRefresh { get; set; }

        [Outlet]
        AppKit.NSComboBox cmbBox { get; set; }

        [Outlet]
        AppKit.NSTextField EnteredClientNetworkSsidText { get; set; }

        [Outlet]
        AppKit.NSButton eyeBtn { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint ImageViewTopConstraint { get; set; }

        [Outlet]
        AppKit.NSImageView imgV { get; set; }

        [Outlet]
        AppKit.NSTextField LabelEnterWifiSsid { get; set; }

        [Outlet]
        AppKit.NSTextField LabelNetworkNameError { get; set; }

        [Outlet]
        AppKit.NSTextField lblChoseWifi { get; set; }

        [Outlet]
        AppKit.NSTextField lblPwd { get; set; }

        [Outlet]
        StandardStyles.TitleText lblTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lblWrongPwd { get; set; }

        [Outlet]
        AppKit.NSSecureTextField pwdText { get; set; }

        [Outlet]
        AppKit.NSTextField pwdVisibleText { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView SelectWifiHeaderCustom { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint SelectWifiHeaderCustomConstraint { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView WifiHeaderCustom { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint WifiHeaderCustomConstraint { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView WifiSubCustom { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint WifiSubCustomConstraint { get; set; }

        [Action("onEyeClick:")]
        partial void onEyeClick(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (btnRefresh != null)
            {
                btnRefresh.Dispose();
                btnRefresh = null;
            }

            if (cmbBox != null)
            {
                cmbBox.Dispose();
                cmbBox = null;
            }

            if (EnteredClientNetworkSsidText != null)
            {
                EnteredClientNetworkSsidText.Dispose();
                EnteredClientNetworkSsidText = null;
            }

            if (eyeBtn != null)
            {
                eyeBtn.Dispose();
                eyeBtn = null;
            }

            if (ImageViewTopConstraint != null)
            {
                ImageViewTopConstraint.Dispose();
                ImageViewTopConstraint = null;
            }

            if (imgV != null)
            {
                imgV.Dispose();
                imgV = null;
            }

            if (LabelEnterWifiSsid != null)
            {
                LabelEnterWifiSsid.Dispose();
                LabelEnterWifiSsid = null;
            }

            if (LabelNetworkNameError != null)
            {
                LabelNetworkNameError.Dispose();
                LabelNetworkNameError = null;
            }

            if (lblChoseWifi != null)
            {
                lblChoseWifi.Dispose();
                lblChoseWifi = null;
            }

            if (lblPwd != null)
            {
                lblPwd.Dispose();
                lblPwd = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (lblWrongPwd != null)
            {
                lblWrongPwd.Dispose();
                lblWrongPwd = null;
            }

            if (pwdText != null)
            {
                pwdText.Dispose();
                pwdText = null;
            }

            if (pwdVisibleText != null)
            {
                pwdVisibleText.Dispose();
                pwdVisibleText = null;
            }

            if (SelectWifiHeaderCustom != null)
            {
                SelectWifiHeaderCustom.Dispose();
                SelectWifiHeaderCustom = null;
            }

            if (SelectWifiHeaderCustomConstraint != null)
            {
                SelectWifiHeaderCustomConstraint.Dispose();
                SelectWifiHeaderCustomConstraint = null;
            }

            if (WifiHeaderCustom != null)
            {
                WifiHeaderCustom.Dispose();
                WifiHeaderCustom = null;
            }

            if (WifiHeaderCustomConstraint != null)
            {
                WifiHeaderCustomConstraint.Dispose();
                WifiHeaderCustomConstraint = null;
            }

            if (WifiSubCustom != null)
            {
                WifiSubCustom.Dispose();
                WifiSubCustom = null;
            }

            if (WifiSubCustomConstraint != null)
            {
                WifiSubCustomConstraint.Dispose();
                WifiSubCustomConstraint = null;
            }
        }
    }
}
