// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.UsbSetupOfWifi
{
	[Register ("FlexUsbToNetworkViewController")]
	partial class FlexUsbToNetworkViewController
	{
		[Outlet]
		Gotham_CustomControls.SecondaryButton ConnectUsbBtn { get; set; }

		[Outlet]
		Gotham_CustomControls.SecondaryButton ConnectWifiBtn { get; set; }

		[Outlet]
		StandardStyles.TitleText ForceUsbTitle { get; set; }

		[Outlet]
		AppKit.NSTextField RecommendLbl { get; set; }

		[Outlet]
		AppKit.NSBox UsbBox { get; set; }

		[Outlet]
		AppKit.NSTextField UsbCheck1 { get; set; }

		[Outlet]
		AppKit.NSTextField UsbCheck2 { get; set; }

		[Outlet]
		AppKit.NSBox UsbContentBox { get; set; }

		[Outlet]
		AppKit.NSTextField UsbText1 { get; set; }

		[Outlet]
		AppKit.NSTextField UsbText2 { get; set; }

		[Outlet]
		AppKit.NSBox WifiBox { get; set; }

		[Outlet]
		AppKit.NSTextField WifiCheck1 { get; set; }

		[Outlet]
		AppKit.NSTextField WifiCheck2 { get; set; }

		[Outlet]
		AppKit.NSTextField WifiCheck3 { get; set; }

		[Outlet]
		AppKit.NSTextField WifiCheck4 { get; set; }

		[Outlet]
		AppKit.NSBox WifiContentBox { get; set; }

		[Outlet]
		AppKit.NSTextField WifiText1 { get; set; }

		[Outlet]
		AppKit.NSTextField WifiText2 { get; set; }

		[Outlet]
		AppKit.NSTextField WifiText3 { get; set; }

		[Outlet]
		AppKit.NSTextField WifiText4 { get; set; }

		[Outlet]
		AppKit.NSTextField WifiText5 { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (ConnectUsbBtn != null) {
				ConnectUsbBtn.Dispose ();
				ConnectUsbBtn = null;
			}

			if (ConnectWifiBtn != null) {
				ConnectWifiBtn.Dispose ();
				ConnectWifiBtn = null;
			}

			if (ForceUsbTitle != null) {
				ForceUsbTitle.Dispose ();
				ForceUsbTitle = null;
			}

			if (RecommendLbl != null) {
				RecommendLbl.Dispose ();
				RecommendLbl = null;
			}

			if (UsbBox != null) {
				UsbBox.Dispose ();
				UsbBox = null;
			}

			if (UsbCheck1 != null) {
				UsbCheck1.Dispose ();
				UsbCheck1 = null;
			}

			if (UsbCheck2 != null) {
				UsbCheck2.Dispose ();
				UsbCheck2 = null;
			}

			if (UsbContentBox != null) {
				UsbContentBox.Dispose ();
				UsbContentBox = null;
			}

			if (UsbText1 != null) {
				UsbText1.Dispose ();
				UsbText1 = null;
			}

			if (UsbText2 != null) {
				UsbText2.Dispose ();
				UsbText2 = null;
			}

			if (WifiBox != null) {
				WifiBox.Dispose ();
				WifiBox = null;
			}

			if (WifiCheck1 != null) {
				WifiCheck1.Dispose ();
				WifiCheck1 = null;
			}

			if (WifiCheck2 != null) {
				WifiCheck2.Dispose ();
				WifiCheck2 = null;
			}

			if (WifiCheck3 != null) {
				WifiCheck3.Dispose ();
				WifiCheck3 = null;
			}

			if (WifiCheck4 != null) {
				WifiCheck4.Dispose ();
				WifiCheck4 = null;
			}

			if (WifiContentBox != null) {
				WifiContentBox.Dispose ();
				WifiContentBox = null;
			}

			if (WifiText1 != null) {
				WifiText1.Dispose ();
				WifiText1 = null;
			}

			if (WifiText2 != null) {
				WifiText2.Dispose ();
				WifiText2 = null;
			}

			if (WifiText3 != null) {
				WifiText3.Dispose ();
				WifiText3 = null;
			}

			if (WifiText4 != null) {
				WifiText4.Dispose ();
				WifiText4 = null;
			}

			if (WifiText5 != null) {
				WifiText5.Dispose ();
				WifiText5 = null;
			}
		}
	}
}
