using Foundation;

namespace Oobe.WirelessPrinterSetup
{
	partial class ConnectionsErrorViewController
	{
		[Outlet]
		AppKit.NSStackView ButtonStack { get; set; }

		[Outlet]
		AppKit.NSTextField ConnectionErrorTitle { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWKWebView ConnectionErrorWebViewDesc { get; set; }

		[Outlet]
		Gotham_CustomControls.PrimaryButton PrimaryButton { get; set; }

		[Outlet]
		Gotham_CustomControls.SecondaryButton SecondaryButton { get; set; }

		[Action ("OnPrimaryButtonclick:")]
		partial void OnPrimaryButtonclick (Foundation.NSObject sender);

		[Action ("OnSecondaryButtonclick:")]
		partial void OnSecondaryButtonclick (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (ButtonStack != null) {
				ButtonStack.Dispose ();
				ButtonStack = null;
			}

			if (ConnectionErrorTitle != null) {
				ConnectionErrorTitle.Dispose ();
				ConnectionErrorTitle = null;
			}

			if (ConnectionErrorWebViewDesc != null) {
				ConnectionErrorWebViewDesc.Dispose ();
				ConnectionErrorWebViewDesc = null;
			}

			if (PrimaryButton != null) {
				PrimaryButton.Dispose ();
				PrimaryButton = null;
			}

			if (SecondaryButton != null) {
				SecondaryButton.Dispose ();
				SecondaryButton = null;
			}
		}
	}
}
