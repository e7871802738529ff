using AppKit;
using Foundation;

namespace Oobe.SmbOnboarding
{
    partial class ChoiceScreenViewController
    {
        [Outlet]
        NSView ChoiceScreenBackGView { get; set; }

        [Outlet]
        NSTextField ChoiceScreenDownloadDesc { get; set; }

        [Outlet]
        NSTextField ChoiceScreenDownloadTitle { get; set; }

        [Outlet]
        StandardStyles.TitleText ChoiceScreenHeader { get; set; }

        [Outlet]
        NSView ChoiceScreenPairingBox { get; set; }

        [Outlet]
        NSTextField ChoiceScreenPairingDesc { get; set; }

        [Outlet]
        NSTextField ChoiceScreenPairingDescOne { get; set; }

        [Outlet]
        NSTextField ChoiceScreenPairingDescTwo { get; set; }

        [Outlet]
        NSImageView ChoiceScreenPairingImage { get; set; }

        [Outlet]
        NSTextField ChoiceScreenPairingSubTitle { get; set; }

        [Outlet]
        NSTextField ChoiceScreenPairingTitle { get; set; }

        [Outlet]
        NSView ChoiceScreenSwDownloadBox { get; set; }

        [Outlet]
        NSImageView ChoiceScreenSwDownloadImage { get; set; }

        [Outlet]
        NSTextField ChoiceScreenSwDownloadSubTitle { get; set; }

        [Outlet]
        NSButton DownloadChoiceButton { get; set; }

        [Outlet]
        NSButton PairingChoiceButton { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ChoiceScreenBackGView != null)
            {
                ChoiceScreenBackGView.Dispose();
                ChoiceScreenBackGView = null;
            }

            if (ChoiceScreenDownloadDesc != null)
            {
                ChoiceScreenDownloadDesc.Dispose();
                ChoiceScreenDownloadDesc = null;
            }

            if (ChoiceScreenDownloadTitle != null)
            {
                ChoiceScreenDownloadTitle.Dispose();
                ChoiceScreenDownloadTitle = null;
            }

            if (ChoiceScreenHeader != null)
            {
                ChoiceScreenHeader.Dispose();
                ChoiceScreenHeader = null;
            }

            if (ChoiceScreenPairingBox != null)
            {
                ChoiceScreenPairingBox.Dispose();
                ChoiceScreenPairingBox = null;
            }

            if (ChoiceScreenPairingDesc != null)
            {
                ChoiceScreenPairingDesc.Dispose();
                ChoiceScreenPairingDesc = null;
            }

            if (ChoiceScreenPairingDescOne != null)
            {
                ChoiceScreenPairingDescOne.Dispose();
                ChoiceScreenPairingDescOne = null;
            }

            if (ChoiceScreenPairingDescTwo != null)
            {
                ChoiceScreenPairingDescTwo.Dispose();
                ChoiceScreenPairingDescTwo = null;
            }

            if (ChoiceScreenPairingImage != null)
            {
                ChoiceScreenPairingImage.Dispose();
                ChoiceScreenPairingImage = null;
            }

            if (ChoiceScreenPairingSubTitle != null)
            {
                ChoiceScreenPairingSubTitle.Dispose();
                ChoiceScreenPairingSubTitle = null;
            }

            if (ChoiceScreenPairingTitle != null)
            {
                ChoiceScreenPairingTitle.Dispose();
                ChoiceScreenPairingTitle = null;
            }

            if (ChoiceScreenSwDownloadBox != null)
            {
                ChoiceScreenSwDownloadBox.Dispose();
                ChoiceScreenSwDownloadBox = null;
            }

            if (ChoiceScreenSwDownloadImage != null)
            {
                ChoiceScreenSwDownloadImage.Dispose();
                ChoiceScreenSwDownloadImage = null;
            }

            if (ChoiceScreenSwDownloadSubTitle != null)
            {
                ChoiceScreenSwDownloadSubTitle.Dispose();
                ChoiceScreenSwDownloadSubTitle = null;
            }

            if (DownloadChoiceButton != null)
            {
                DownloadChoiceButton.Dispose();
                DownloadChoiceButton = null;
            }

            if (PairingChoiceButton != null)
            {
                PairingChoiceButton.Dispose();
                PairingChoiceButton = null;
            }
        }
    }
}
