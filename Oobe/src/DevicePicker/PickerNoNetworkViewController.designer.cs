using Foundation;

namespace DevicePicker
{
    partial class PickerNoNetworkViewController
    {
        [Outlet]
        AppKit.NSTextField BottomContinueText { get; set; }

        [Outlet]
        AppKit.NSTextField BottomNoteText { get; set; }

        [Outlet]
        AppKit.NSView BoxOneCustomView { get; set; }

        [Outlet]
        AppKit.NSTextField BoxOneInfoText { get; set; }

        [Outlet]
        AppKit.NSTextField BoxOneLabel { get; set; }

        [Outlet]
        Gotham_CustomControls.SecondaryButton BoxOneNetworkButton { get; set; }

        [Outlet]
        AppKit.NSView BoxThreeCustomView { get; set; }

        [Outlet]
        AppKit.NSTextField BoxThreeInfoText { get; set; }

        [Outlet]
        AppKit.NSTextField BoxThreeLabel { get; set; }

        [Outlet]
        AppKit.NSView BoxTwoCustomView { get; set; }

        [Outlet]
        AppKit.NSTextField BoxTwoInfoText { get; set; }

        [Outlet]
        AppKit.NSTextField BoxTwoLabel { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton ContinueButton { get; set; }

        [Outlet]
        Gotham_CustomControls.GreyButtonWithText ContinueButtonDisabled { get; set; }

        [Outlet]
        StandardStyles.SubheaderText HeaderText { get; set; }

        [Outlet]
        AppKit.NSTextField InformationText { get; set; }

        [Action("BoxOneNetworkButtonAction:")]
        partial void BoxOneNetworkButtonAction(Gotham_CustomControls.SecondaryButton sender);

        [Action("ContinueButtonAction:")]
        partial void ContinueButtonAction(Gotham_CustomControls.PrimaryButton sender);

        void ReleaseDesignerOutlets()
        {
            if (BottomContinueText != null)
            {
                BottomContinueText.Dispose();
                BottomContinueText = null;
            }

            if (BottomNoteText != null)
            {
                BottomNoteText.Dispose();
                BottomNoteText = null;
            }

            if (BoxOneCustomView != null)
            {
                BoxOneCustomView.Dispose();
                BoxOneCustomView = null;
            }

            if (BoxOneInfoText != null)
            {
                BoxOneInfoText.Dispose();
                BoxOneInfoText = null;
            }

            if (BoxOneLabel != null)
            {
                BoxOneLabel.Dispose();
                BoxOneLabel = null;
            }

            if (BoxOneNetworkButton != null)
            {
                BoxOneNetworkButton.Dispose();
                BoxOneNetworkButton = null;
            }

            if (BoxThreeCustomView != null)
            {
                BoxThreeCustomView.Dispose();
                BoxThreeCustomView = null;
            }

            if (BoxThreeInfoText != null)
            {
                BoxThreeInfoText.Dispose();
                BoxThreeInfoText = null;
            }

            if (BoxThreeLabel != null)
            {
                BoxThreeLabel.Dispose();
                BoxThreeLabel = null;
            }

            if (BoxTwoCustomView != null)
            {
                BoxTwoCustomView.Dispose();
                BoxTwoCustomView = null;
            }

            if (BoxTwoInfoText != null)
            {
                BoxTwoInfoText.Dispose();
                BoxTwoInfoText = null;
            }

            if (BoxTwoLabel != null)
            {
                BoxTwoLabel.Dispose();
                BoxTwoLabel = null;
            }

            if (ContinueButton != null)
            {
                ContinueButton.Dispose();
                ContinueButton = null;
            }

            if (HeaderText != null)
            {
                HeaderText.Dispose();
                HeaderText = null;
            }

            if (InformationText != null)
            {
                InformationText.Dispose();
                InformationText = null;
            }

            if (ContinueButtonDisabled != null)
            {
                ContinueButtonDisabled.Dispose();
                ContinueButtonDisabled = null;
            }
        }
    }
}
