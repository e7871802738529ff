using Foundation;

namespace Oobe.ManualPrinterSetup
{
    partial class NetworkSetupHelpViewController
    {
        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView BodyOneCustom { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView InstructionFourCustom { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint InstructionFourHeightConstraint { get; set; }

        [Outlet]
        AppKit.NSTextField InstructionOneText { get; set; }

        [Outlet]
        AppKit.NSTextField InstructionThreeText { get; set; }

        [Outlet]
        AppKit.NSTextField InstructionTitleText { get; set; }

        [Outlet]
        AppKit.NSTextField InstructionTwoText { get; set; }

        [Outlet]
        AppKit.NSTextField TitleText { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (BodyOneCustom != null)
            {
                BodyOneCustom.Dispose();
                BodyOneCustom = null;
            }

            if (InstructionFourCustom != null)
            {
                InstructionFourCustom.Dispose();
                InstructionFourCustom = null;
            }

            if (InstructionOneText != null)
            {
                InstructionOneText.Dispose();
                InstructionOneText = null;
            }

            if (InstructionThreeText != null)
            {
                InstructionThreeText.Dispose();
                InstructionThreeText = null;
            }

            if (InstructionTitleText != null)
            {
                InstructionTitleText.Dispose();
                InstructionTitleText = null;
            }

            if (InstructionTwoText != null)
            {
                InstructionTwoText.Dispose();
                InstructionTwoText = null;
            }

            if (TitleText != null)
            {
                TitleText.Dispose();
                TitleText = null;
            }

            if (InstructionFourHeightConstraint != null)
            {
                InstructionFourHeightConstraint.Dispose();
                InstructionFourHeightConstraint = null;
            }
        }
    }
}
