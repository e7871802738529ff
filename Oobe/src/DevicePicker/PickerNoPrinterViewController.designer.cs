using Foundation;

namespace DevicePicker
{
    partial class PickerNoPrinterViewController
    {
        [Outlet]
        AppKit.NSTextField CenterInfoHeader { get; set; }

        [Outlet]
        AppKit.NSTextField CenterInfoText { get; set; }

        [Outlet]
        AppKit.NSTextField CenterInfoText2 { get; set; }

        [Outlet]
        AppKit.NSView CenterInnerCustomView { get; set; }

        [Outlet]
        Gotham_CustomControls.SecondaryButton IPAddressButton { get; set; }

        [Outlet]
        AppKit.NSTextField NoPrinterText { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton SearchAgainButton { get; set; }

        [Outlet]
        AppKit.NSTextField SearchAgainText { get; set; }

        [Action("AddIPAddressButtonClick:")]
        partial void AddIPAddressButtonClick(Gotham_CustomControls.SecondaryButton sender);

        [Action("SearchAgainButtonClick:")]
        partial void SearchAgainButtonClick(Gotham_CustomControls.PrimaryButton sender);

        void ReleaseDesignerOutlets()
        {
            if (CenterInfoHeader != null)
            {
                CenterInfoHeader.Dispose();
                CenterInfoHeader = null;
            }

            if (CenterInfoText != null)
            {
                CenterInfoText.Dispose();
                CenterInfoText = null;
            }

            if (CenterInfoText2 != null)
            {
                CenterInfoText2.Dispose();
                CenterInfoText2 = null;
            }

            if (CenterInnerCustomView != null)
            {
                CenterInnerCustomView.Dispose();
                CenterInnerCustomView = null;
            }

            if (IPAddressButton != null)
            {
                IPAddressButton.Dispose();
                IPAddressButton = null;
            }

            if (NoPrinterText != null)
            {
                NoPrinterText.Dispose();
                NoPrinterText = null;
            }

            if (SearchAgainButton != null)
            {
                SearchAgainButton.Dispose();
                SearchAgainButton = null;
            }

            if (SearchAgainText != null)
            {
                SearchAgainText.Dispose();
                SearchAgainText = null;
            }
        }
    }
}
