using Foundation;

namespace Gotham_Mac
{
	partial class AgreementsViewController
	{
		[Outlet]
		AppKit.NSButton AcceptCheckBox { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWebView AcceptCheckboxView { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint AcceptCheckboxViewHeight { get; set; }

		[Outlet]
		AppKit.NSView BottomAccept_View { get; set; }

		[Outlet]
		AppKit.NSButton Continue_Button { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWebView PersonalizedAcceptCheckboxView { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint PersonalizedCheckHeight { get; set; }

		[Outlet]
		Gotham_CustomControls.ProgressIndicator ProgressIndicator { get; set; }

		[Outlet]
		AppKit.NSScrollView TopScrollView { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (AcceptCheckBox != null) {
				AcceptCheckBox.Dispose();
				AcceptCheckBox = null;
			}

			if (AcceptCheckboxView != null) {
				AcceptCheckboxView.Dispose();
				AcceptCheckboxView = null;
			}

			if (AcceptCheckboxViewHeight != null) {
				AcceptCheckboxViewHeight.Dispose();
				AcceptCheckboxViewHeight = null;
			}

			if (BottomAccept_View != null) {
				BottomAccept_View.Dispose();
				BottomAccept_View = null;
			}

			if (Continue_Button != null) {
				Continue_Button.Dispose();
				Continue_Button = null;
			}

			if (PersonalizedAcceptCheckboxView != null) {
				PersonalizedAcceptCheckboxView.Dispose();
				PersonalizedAcceptCheckboxView = null;
			}

			if (PersonalizedCheckHeight != null) {
				PersonalizedCheckHeight.Dispose();
				PersonalizedCheckHeight = null;
			}

			if (ProgressIndicator != null) {
				ProgressIndicator.Dispose();
				ProgressIndicator = null;
			}

			if (TopScrollView != null) {
				TopScrollView.Dispose();
				TopScrollView = null;
			}
		}
	}
}
