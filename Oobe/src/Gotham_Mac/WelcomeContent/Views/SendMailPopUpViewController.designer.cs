using Foundation;

namespace Gotham_Mac.WelcomeContent.Views
{
    [Register("SendMailPopUpViewController")]
    partial class SendMailPopUpViewController
    {
        [Outlet]
        AppKit.NSTextField AppVersionTxtField { get; set; }

        [Outlet]
        AppKit.NSTextField ConnectionTypeTxtField { get; set; }

        [Outlet]
        Gotham_CustomControls.BlueButtonWithText ContinueButton { get; set; }

        [Outlet]
        AppKit.NSTextField CountryTxtField { get; set; }

        [Outlet]
        AppKit.NSTextField EmailPopUpTitle { get; set; }

        [Outlet]
        AppKit.NSTextField LanguageTxtField { get; set; }

        [Outlet]
        Gotham_CustomControls.GreyButtonWithText NotNowButton { get; set; }

        [Outlet]
        AppKit.NSTextField OperatingSystemTxtField { get; set; }

        [Outlet]
        AppKit.NSTextField PrinterNameTxtField { get; set; }

        [Action("OnContinueClick:")]
        partial void OnContinueClick(Foundation.NSObject sender);

        [Action("OnNotNowClick:")]
        partial void OnNotNowClick(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (AppVersionTxtField != null)
            {
                AppVersionTxtField.Dispose();
                AppVersionTxtField = null;
            }

            if (ConnectionTypeTxtField != null)
            {
                ConnectionTypeTxtField.Dispose();
                ConnectionTypeTxtField = null;
            }

            if (ContinueButton != null)
            {
                ContinueButton.Dispose();
                ContinueButton = null;
            }

            if (CountryTxtField != null)
            {
                CountryTxtField.Dispose();
                CountryTxtField = null;
            }

            if (EmailPopUpTitle != null)
            {
                EmailPopUpTitle.Dispose();
                EmailPopUpTitle = null;
            }

            if (LanguageTxtField != null)
            {
                LanguageTxtField.Dispose();
                LanguageTxtField = null;
            }

            if (NotNowButton != null)
            {
                NotNowButton.Dispose();
                NotNowButton = null;
            }

            if (OperatingSystemTxtField != null)
            {
                OperatingSystemTxtField.Dispose();
                OperatingSystemTxtField = null;
            }

            if (PrinterNameTxtField != null)
            {
                PrinterNameTxtField.Dispose();
                PrinterNameTxtField = null;
            }
        }
    }
}
