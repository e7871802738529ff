using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.SmbOnboarding
{
    [Register ("ChoiceScreenViewController")]
    partial class ChoiceScreenViewController
    {
        [Outlet]
        AppKit.NSView ChoiceScreenBackGView { get; set; }

        [Outlet]
        AppKit.NSTextField ChoiceScreenDownloadDesc { get; set; }

        [Outlet]
        AppKit.NSTextField ChoiceScreenDownloadTitle { get; set; }

        [Outlet]
        StandardStyles.TitleText ChoiceScreenHeader { get; set; }

        [Outlet]
        AppKit.NSView ChoiceScreenPairingBox { get; set; }

        [Outlet]
        AppKit.NSTextField ChoiceScreenPairingDesc { get; set; }

        [Outlet]
        AppKit.NSTextField ChoiceScreenPairingDescOne { get; set; }

        [Outlet]
        AppKit.NSTextField ChoiceScreenPairingDescTwo { get; set; }

        [Outlet]
        AppKit.NSImageView ChoiceScreenPairingImage { get; set; }

        [Outlet]
        AppKit.NSTextField ChoiceScreenPairingSubTitle { get; set; }

        [Outlet]
        AppKit.NSTextField ChoiceScreenPairingTitle { get; set; }

        [Outlet]
        AppKit.NSView ChoiceScreenSwDownloadBox { get; set; }

        [Outlet]
        AppKit.NSImageView ChoiceScreenSwDownloadImage { get; set; }

        [Outlet]
        AppKit.NSTextField ChoiceScreenSwDownloadSubTitle { get; set; }

        [Outlet]
        AppKit.NSButton DownloadChoiceButton { get; set; }

        [Outlet]
        AppKit.NSButton PairingChoiceButton { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (ChoiceScreenBackGView != null) {
                ChoiceScreenBackGView.Dispose ();
                ChoiceScreenBackGView = null;
            }

            if (ChoiceScreenDownloadDesc != null) {
                ChoiceScreenDownloadDesc.Dispose ();
                ChoiceScreenDownloadDesc = null;
            }

            if (ChoiceScreenDownloadTitle != null) {
                ChoiceScreenDownloadTitle.Dispose ();
                ChoiceScreenDownloadTitle = null;
            }

            if (ChoiceScreenHeader != null) {
                ChoiceScreenHeader.Dispose ();
                ChoiceScreenHeader = null;
            }

            if (ChoiceScreenPairingBox != null) {
                ChoiceScreenPairingBox.Dispose ();
                ChoiceScreenPairingBox = null;
            }

            if (ChoiceScreenPairingDesc != null) {
                ChoiceScreenPairingDesc.Dispose ();
                ChoiceScreenPairingDesc = null;
            }

            if (ChoiceScreenPairingDescOne != null) {
                ChoiceScreenPairingDescOne.Dispose ();
                ChoiceScreenPairingDescOne = null;
            }

            if (ChoiceScreenPairingDescTwo != null) {
                ChoiceScreenPairingDescTwo.Dispose ();
                ChoiceScreenPairingDescTwo = null;
            }

            if (ChoiceScreenPairingImage != null) {
                ChoiceScreenPairingImage.Dispose ();
                ChoiceScreenPairingImage = null;
            }

            if (ChoiceScreenPairingSubTitle != null) {
                ChoiceScreenPairingSubTitle.Dispose ();
                ChoiceScreenPairingSubTitle = null;
            }

            if (ChoiceScreenPairingTitle != null) {
                ChoiceScreenPairingTitle.Dispose ();
                ChoiceScreenPairingTitle = null;
            }

            if (ChoiceScreenSwDownloadBox != null) {
                ChoiceScreenSwDownloadBox.Dispose ();
                ChoiceScreenSwDownloadBox = null;
            }

            if (ChoiceScreenSwDownloadImage != null) {
                ChoiceScreenSwDownloadImage.Dispose ();
                ChoiceScreenSwDownloadImage = null;
            }

            if (ChoiceScreenSwDownloadSubTitle != null) {
                ChoiceScreenSwDownloadSubTitle.Dispose ();
                ChoiceScreenSwDownloadSubTitle = null;
            }

            if (DownloadChoiceButton != null) {
                DownloadChoiceButton.Dispose ();
                DownloadChoiceButton = null;
            }

            if (PairingChoiceButton != null) {
                PairingChoiceButton.Dispose ();
                PairingChoiceButton = null;
            }
        }
    }
}
