// WARNING
//
// This file has been generated automatically by Visual Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using System.CodeDom.Compiler;
using Foundation;

namespace Oobe.UsbSetupOfWifi
{
	[Register ("UsbSowSelectWifiNetworkViewController")]
	partial class UsbSowSelectWifiNetworkViewController
	{
		[Outlet]
		Gotham_CustomControls.HyperlinkTextButton RefreshButton { get; set; }

		[Outlet]
		StandardStyles.SubtitleText SelectSubtitle { get; set; }

		[Outlet]
		StandardStyles.TitleText SelectTitle { get; set; }

		[Outlet]
		AppKit.NSTableView WifiNetworkTable { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (RefreshButton != null) {
				RefreshButton.Dispose ();
				RefreshButton = null;
			}

			if (SelectSubtitle != null) {
				SelectSubtitle.Dispose ();
				SelectSubtitle = null;
			}

			if (SelectTitle != null) {
				SelectTitle.Dispose ();
				SelectTitle = null;
			}

			if (WifiNetworkTable != null) {
				WifiNetworkTable.Dispose ();
				WifiNetworkTable = null;
			}
		}
	}
}
