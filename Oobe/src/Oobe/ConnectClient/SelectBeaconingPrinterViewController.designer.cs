namespace Oobe.ConnectClient
{
	using Foundation;

	partial class SelectBeaconingPrinterViewController
	{
		[Outlet]
		Gotham_CustomControls.ProgressIndicator BusySpinner { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWKWebView ChoosePrinterDescText { get; set; }

		[Outlet]
		StandardStyles.TitleText ChoosePrinterHeaderText { get; set; }

		[Outlet]
		AppKit.NSCollectionView DevicesCollectionView { get; set; }

		[Outlet]
		AppKit.NSCollectionViewFlowLayout DevicesCollectionViewFlow { get; set; }

		[Outlet]
		Gotham_CustomControls.HyperlinkTextButton PrinterNotListedButton { get; set; }

		[Outlet]
		Gotham_CustomControls.HyperlinkTextButton RefreshButton { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (BusySpinner != null) {
				BusySpinner.Dispose ();
				BusySpinner = null;
			}

			if (ChoosePrinterDescText != null) {
				ChoosePrinterDescText.Dispose ();
				ChoosePrinterDescText = null;
			}

			if (ChoosePrinterHeaderText != null) {
				ChoosePrinterHeaderText.Dispose ();
				ChoosePrinterHeaderText = null;
			}

			if (DevicesCollectionView != null) {
				DevicesCollectionView.Dispose ();
				DevicesCollectionView = null;
			}

			if (DevicesCollectionViewFlow != null) {
				DevicesCollectionViewFlow.Dispose ();
				DevicesCollectionViewFlow = null;
			}

			if (PrinterNotListedButton != null) {
				PrinterNotListedButton.Dispose ();
				PrinterNotListedButton = null;
			}

			if (RefreshButton != null) {
				RefreshButton.Dispose ();
				RefreshButton = null;
			}
		}
	}
}
