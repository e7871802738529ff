using Foundation;

namespace Oobe.ManualPrinterSetup
{
    partial class SetupChoiceHelpDialogueViewController
    {
        [Outlet]
        AppKit.NSTextField HelpBodyText { get; set; }

        [Outlet]
        StandardStyles.TitleText HelpTitleText { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton OkButton { get; set; }

        [Action("OkButtonClick:")]
        partial void OkButtonClick(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (HelpTitleText != null)
            {
                HelpTitleText.Dispose();
                HelpTitleText = null;
            }

            if (HelpBodyText != null)
            {
                HelpBodyText.Dispose();
                HelpBodyText = null;
            }

            if (OkButton != null)
            {
                OkButton.Dispose();
                OkButton = null;
            }
        }
    }
}
