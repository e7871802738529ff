using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.ConnectClient
{
    partial class WPAErrorViewController
    {
        [Outlet]
        AppKit.NSTextField DescOneText { get; set; }

        [Outlet]
        AppKit.NSTextField DescThreeText { get; set; }

        [Outlet]
        AppKit.NSTextField DescTwoText { get; set; }

        [Outlet]
        StandardStyles.TitleText HeaderText { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton HPSupportButton { get; set; }

        [Outlet]
        Gotham_CustomControls.SecondaryButton TryAgainButton { get; set; }

        [Action("HPSupportButtonClick:")]
        partial void HPSupportButtonClick(NSObject sender);

        [Action("TryAgainButtonClick:")]
        partial void TryAgainButtonClick(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (HeaderText != null)
            {
                HeaderText.Dispose();
                HeaderText = null;
            }

            if (DescOneText != null)
            {
                DescOneText.Dispose();
                DescOneText = null;
            }

            if (DescTwoText != null)
            {
                DescTwoText.Dispose();
                DescTwoText = null;
            }

            if (DescThreeText != null)
            {
                DescThreeText.Dispose();
                DescThreeText = null;
            }

            if (TryAgainButton != null)
            {
                TryAgainButton.Dispose();
                TryAgainButton = null;
            }

            if (HPSupportButton != null)
            {
                HPSupportButton.Dispose();
                HPSupportButton = null;
            }
        }
    }
}
