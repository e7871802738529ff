using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.ConnectClient
{
    partial class WifiNetworkProblemDialogViewController
    {
        [Outlet]
        Gotham_CustomControls.GreyButtonWithText ChangeConnectionButton { get; set; }

        [Outlet]
        Gotham_CustomControls.BlueButtonWithText ContinueButton { get; set; }

        [Outlet]
        Gotham_CustomControls.GreyButtonWithText OpenSettingsButton { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView PCWifiToWifiContinueText { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView SGHzWiFiIssueDesc1Text { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView SGHzWiFiIssueDesc2Text { get; set; }

        [Outlet]
        AppKit.NSTextField SGHzWiFiIssueDescText { get; set; }

        [Outlet]
        AppKit.NSTextField SGHzWiFiIssueMainText { get; set; }

        [Outlet]
        AppKit.NSTextField SGHzWiFiIssueOrText { get; set; }

        [Outlet]
        AppKit.NSTextField SGHzWiFiIssueTitleText { get; set; }

        [Action("ChangeConnectionButton_Clicked:")]
        partial void ChangeConnectionButton_Clicked(NSObject sender);

        [Action("ContinueButton_Clicked:")]
        partial void ContinueButton_Clicked(NSObject sender);

        [Action("OpenSettingsButton_Clicked:")]
        partial void OpenSettingsButton_Clicked(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (ChangeConnectionButton != null)
            {
                ChangeConnectionButton.Dispose();
                ChangeConnectionButton = null;
            }

            if (ContinueButton != null)
            {
                ContinueButton.Dispose();
                ContinueButton = null;
            }

            if (OpenSettingsButton != null)
            {
                OpenSettingsButton.Dispose();
                OpenSettingsButton = null;
            }

            if (PCWifiToWifiContinueText != null)
            {
                PCWifiToWifiContinueText.Dispose();
                PCWifiToWifiContinueText = null;
            }

            if (SGHzWiFiIssueDesc1Text != null)
            {
                SGHzWiFiIssueDesc1Text.Dispose();
                SGHzWiFiIssueDesc1Text = null;
            }

            if (SGHzWiFiIssueDesc2Text != null)
            {
                SGHzWiFiIssueDesc2Text.Dispose();
                SGHzWiFiIssueDesc2Text = null;
            }

            if (SGHzWiFiIssueDescText != null)
            {
                SGHzWiFiIssueDescText.Dispose();
                SGHzWiFiIssueDescText = null;
            }

            if (SGHzWiFiIssueMainText != null)
            {
                SGHzWiFiIssueMainText.Dispose();
                SGHzWiFiIssueMainText = null;
            }

            if (SGHzWiFiIssueOrText != null)
            {
                SGHzWiFiIssueOrText.Dispose();
                SGHzWiFiIssueOrText = null;
            }

            if (SGHzWiFiIssueTitleText != null)
            {
                SGHzWiFiIssueTitleText.Dispose();
                SGHzWiFiIssueTitleText = null;
            }
        }
    }
}
