using Foundation;
using System.CodeDom.Compiler;

namespace Gotham_Mac
{
	[Register ("AgreementSubViewController")]
	partial class AgreementSubViewController
	{
		[Outlet]
		AppKit.NSTextField AgreementsPart2 { get; set; }

		[Outlet]
		AppKit.NSTextField AgreementsPart3 { get; set; }

		[Outlet]
		AppKit.NSTextField AutomaticDataCollection { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWebView AutomaticDataCollectionTextView { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWebView DataCollectionView { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint DataCollectionViewHeight { get; set; }

		[Outlet]
		AppKit.NSButton EnableWebSvcs_Button { get; set; }

		[Outlet]
		AppKit.NSTextField HelpTitle { get; set; }

		[Outlet]
		AppKit.NSStackView HiddenPanelStackView { get; set; }

		[Outlet]
		AppKit.NSTextField PrinterBasedTracking { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWebView PrinterOptInText { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint PrinterOptInTextConstraint { get; set; }

		[Outlet]
		AppKit.NSTextField PrinterSetupTitle { get; set; }

		[Outlet]
		Gotham_CustomControls.HyperLinkText PrivacyStatementLink { get; set; }

		[Outlet]
		AppKit.NSButton RegisterCheck { get; set; }

		[Outlet]
		AppKit.NSButton RegisterPrinterInfo_Button { get; set; }

		[Outlet]
		AppKit.NSView ReviewSettingsHiddenPanel { get; set; }

		[Outlet]
		AppKit.NSTextField ReviewSettingsTitle { get; set; }

		[Outlet]
		AppKit.NSButton SendAnonUsageData_Button { get; set; }

		[Outlet]
		AppKit.NSButton SendPrinterInfo_Button { get; set; }

		[Outlet]
		AppKit.NSStackView TopAgreementsPanel { get; set; }

		[Outlet]
		AppKit.NSStackView TopStackView { get; set; }

		[Outlet]
		AppKit.NSTextField VirtualAlertsTitle { get; set; }

		[Outlet]
		AppKit.NSButton WebServicesCheck { get; set; }

		[Action ("ReviewSettingsExpando_Clicked:")]
		partial void ReviewSettingsExpando_Clicked (Foundation.NSObject sender);

		[Action ("SendAnonUsageData_Clicked:")]
		partial void SendAnonUsageData_Clicked (Foundation.NSObject sender);

		[Action ("SendPrinterInfo_Clicked:")]
		partial void SendPrinterInfo_Clicked (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (AgreementsPart2 != null) {
				AgreementsPart2.Dispose ();
				AgreementsPart2 = null;
			}

			if (AgreementsPart3 != null) {
				AgreementsPart3.Dispose ();
				AgreementsPart3 = null;
			}

			if (AutomaticDataCollection != null) {
				AutomaticDataCollection.Dispose ();
				AutomaticDataCollection = null;
			}

			if (DataCollectionView != null) {
				DataCollectionView.Dispose ();
				DataCollectionView = null;
			}

			if (DataCollectionViewHeight != null) {
				DataCollectionViewHeight.Dispose ();
				DataCollectionViewHeight = null;
			}

			if (EnableWebSvcs_Button != null) {
				EnableWebSvcs_Button.Dispose ();
				EnableWebSvcs_Button = null;
			}

			if (HelpTitle != null) {
				HelpTitle.Dispose ();
				HelpTitle = null;
			}

			if (HiddenPanelStackView != null) {
				HiddenPanelStackView.Dispose ();
				HiddenPanelStackView = null;
			}

			if (PrinterBasedTracking != null) {
				PrinterBasedTracking.Dispose ();
				PrinterBasedTracking = null;
			}

			if (PrinterOptInText != null) {
				PrinterOptInText.Dispose ();
				PrinterOptInText = null;
			}

			if (AutomaticDataCollectionTextView != null) {
				AutomaticDataCollectionTextView.Dispose ();
				AutomaticDataCollectionTextView = null;
			}

			if (PrinterOptInTextConstraint != null) {
				PrinterOptInTextConstraint.Dispose ();
				PrinterOptInTextConstraint = null;
			}

			if (PrinterSetupTitle != null) {
				PrinterSetupTitle.Dispose ();
				PrinterSetupTitle = null;
			}

			if (PrivacyStatementLink != null) {
				PrivacyStatementLink.Dispose ();
				PrivacyStatementLink = null;
			}

			if (RegisterCheck != null) {
				RegisterCheck.Dispose ();
				RegisterCheck = null;
			}

			if (RegisterPrinterInfo_Button != null) {
				RegisterPrinterInfo_Button.Dispose ();
				RegisterPrinterInfo_Button = null;
			}

			if (ReviewSettingsHiddenPanel != null) {
				ReviewSettingsHiddenPanel.Dispose ();
				ReviewSettingsHiddenPanel = null;
			}

			if (ReviewSettingsTitle != null) {
				ReviewSettingsTitle.Dispose ();
				ReviewSettingsTitle = null;
			}

			if (SendAnonUsageData_Button != null) {
				SendAnonUsageData_Button.Dispose ();
				SendAnonUsageData_Button = null;
			}

			if (SendPrinterInfo_Button != null) {
				SendPrinterInfo_Button.Dispose ();
				SendPrinterInfo_Button = null;
			}

			if (TopAgreementsPanel != null) {
				TopAgreementsPanel.Dispose ();
				TopAgreementsPanel = null;
			}

			if (TopStackView != null) {
				TopStackView.Dispose ();
				TopStackView = null;
			}

			if (VirtualAlertsTitle != null) {
				VirtualAlertsTitle.Dispose ();
				VirtualAlertsTitle = null;
			}

			if (WebServicesCheck != null) {
				WebServicesCheck.Dispose ();
				WebServicesCheck = null;
			}
		}
	}
}
