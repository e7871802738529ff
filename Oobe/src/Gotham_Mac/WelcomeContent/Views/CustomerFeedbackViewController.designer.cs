using Foundation;

namespace Gotham_Mac.WelcomeContent.Views
{
    [Register("CustomerFeedbackViewController")]
    partial class CustomerFeedbackViewController
    {
        [Outlet]
        AppKit.NSTextField AdditionalSupportTitle { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton BackButton { get; set; }

        [Outlet]
        AppKit.NSTextField CharacterCountTitle { get; set; }

        [Outlet]
        AppKit.NSTextField commentTextField { get; set; }

        [Outlet]
        AppKit.NSComboBox EaseOfUseComboBox { get; set; }

        [Outlet]
        AppKit.NSTextField EaseOfUseTitle { get; set; }

        [Outlet]
        AppKit.NSTextField extreamlyLikelyTitle { get; set; }

        [Outlet]
        AppKit.NSTextField feedbackInfoTitle { get; set; }

        [Outlet]
        AppKit.NSTextField feedBackTitle { get; set; }

        [Outlet]
        AppKit.NSTextField notLikelyTitle { get; set; }

        [Outlet]
        AppKit.NSTextField NPSTitle { get; set; }

        [Outlet]
        AppKit.NSTextField OptionalFeedbackSubtitle { get; set; }

        [Outlet]
        AppKit.NSTextField OptionalFeedbackTitle { get; set; }

        [Outlet]
        AppKit.NSTextField requiredTitle { get; set; }

        [Outlet]
        Gotham_CustomControls.HyperLinkButton SendEmailHyperlinkTitle { get; set; }

        [Outlet]
        AppKit.NSButton SendFeedbackButton { get; set; }

        [Outlet]
        AppKit.NSTextField ThankYouSubTitle { get; set; }

        [Outlet]
        AppKit.NSTextField ThankYouTitle { get; set; }

        [Outlet]
        AppKit.NSView ThankyouView { get; set; }

        [Outlet]
        Gotham_CustomControls.HyperLinkButton UserGuideHyperlinkTitle { get; set; }

        [Outlet]
        Gotham_CustomControls.HyperLinkButton VisitHPSupportHyperlinkTitle { get; set; }

        [Action("OnBackAction:")]
        partial void OnBackAction(Foundation.NSObject sender);

        [Action("OnEaseOfUsePopUpClick:")]
        partial void OnEaseOfUsePopUpClick(Foundation.NSObject sender);

        [Action("OnRadioButtonClick:")]
        partial void OnRadioButtonClick(AppKit.NSButton sender);

        [Action("OnSendFeedBackClick:")]
        partial void OnSendFeedBackClick(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (AdditionalSupportTitle != null)
            {
                AdditionalSupportTitle.Dispose();
                AdditionalSupportTitle = null;
            }

            if (BackButton != null)
            {
                BackButton.Dispose();
                BackButton = null;
            }

            if (CharacterCountTitle != null)
            {
                CharacterCountTitle.Dispose();
                CharacterCountTitle = null;
            }

            if (commentTextField != null)
            {
                commentTextField.Dispose();
                commentTextField = null;
            }

            if (EaseOfUseComboBox != null)
            {
                EaseOfUseComboBox.Dispose();
                EaseOfUseComboBox = null;
            }

            if (EaseOfUseTitle != null)
            {
                EaseOfUseTitle.Dispose();
                EaseOfUseTitle = null;
            }

            if (extreamlyLikelyTitle != null)
            {
                extreamlyLikelyTitle.Dispose();
                extreamlyLikelyTitle = null;
            }

            if (feedbackInfoTitle != null)
            {
                feedbackInfoTitle.Dispose();
                feedbackInfoTitle = null;
            }

            if (feedBackTitle != null)
            {
                feedBackTitle.Dispose();
                feedBackTitle = null;
            }

            if (notLikelyTitle != null)
            {
                notLikelyTitle.Dispose();
                notLikelyTitle = null;
            }

            if (NPSTitle != null)
            {
                NPSTitle.Dispose();
                NPSTitle = null;
            }

            if (OptionalFeedbackSubtitle != null)
            {
                OptionalFeedbackSubtitle.Dispose();
                OptionalFeedbackSubtitle = null;
            }

            if (OptionalFeedbackTitle != null)
            {
                OptionalFeedbackTitle.Dispose();
                OptionalFeedbackTitle = null;
            }

            if (requiredTitle != null)
            {
                requiredTitle.Dispose();
                requiredTitle = null;
            }

            if (SendEmailHyperlinkTitle != null)
            {
                SendEmailHyperlinkTitle.Dispose();
                SendEmailHyperlinkTitle = null;
            }

            if (SendFeedbackButton != null)
            {
                SendFeedbackButton.Dispose();
                SendFeedbackButton = null;
            }

            if (ThankYouSubTitle != null)
            {
                ThankYouSubTitle.Dispose();
                ThankYouSubTitle = null;
            }

            if (ThankYouTitle != null)
            {
                ThankYouTitle.Dispose();
                ThankYouTitle = null;
            }

            if (ThankyouView != null)
            {
                ThankyouView.Dispose();
                ThankyouView = null;
            }

            if (UserGuideHyperlinkTitle != null)
            {
                UserGuideHyperlinkTitle.Dispose();
                UserGuideHyperlinkTitle = null;
            }

            if (VisitHPSupportHyperlinkTitle != null)
            {
                VisitHPSupportHyperlinkTitle.Dispose();
                VisitHPSupportHyperlinkTitle = null;
            }
        }
    }
}
