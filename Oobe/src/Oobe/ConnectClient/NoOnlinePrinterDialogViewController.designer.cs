using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.ConnectClient
{
    partial class NoOnlinePrinterDialogViewController
    {
        [Outlet]
        Gotham_CustomControls.GreyButtonWithText ExitSetupButton { get; set; }

        [Outlet]
        Gotham_CustomControls.BlueButtonWithText NetworkButton { get; set; }

        [Outlet]
        StandardStyles.BodyText NoOnlineDesc { get; set; }

        [Outlet]
        StandardStyles.TitleText NoOnlineTitle { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView OtherSteps { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView Step1 { get; set; }

        [Outlet]
        Gotham_CustomControls.BlueButtonWithText TryAgainButton { get; set; }

        [Action("OnNetworkButton_Click:")]
        partial void OnNetworkButton_Click(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (ExitSetupButton != null)
            {
                ExitSetupButton.Dispose();
                ExitSetupButton = null;
            }

            if (NetworkButton != null)
            {
                NetworkButton.Dispose();
                NetworkButton = null;
            }

            if (NoOnlineDesc != null)
            {
                NoOnlineDesc.Dispose();
                NoOnlineDesc = null;
            }

            if (NoOnlineTitle != null)
            {
                NoOnlineTitle.Dispose();
                NoOnlineTitle = null;
            }

            if (OtherSteps != null)
            {
                OtherSteps.Dispose();
                OtherSteps = null;
            }

            if (Step1 != null)
            {
                Step1.Dispose();
                Step1 = null;
            }

            if (TryAgainButton != null)
            {
                TryAgainButton.Dispose();
                TryAgainButton = null;
            }
        }
    }
}
