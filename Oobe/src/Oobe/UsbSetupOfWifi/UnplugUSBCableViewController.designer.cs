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
	[Register ("UnplugUSBCableViewController")]
	partial class UnplugUSBCableViewController
	{
		[Outlet]
		AppKit.NSTextField UnplugSubtitle { get; set; }

		[Outlet]
		StandardStyles.TitleText UnplugTitle { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWKWebView UnplugUSBCableDes { get; set; }

		[Outlet]
		AppKit.NSImageView UsbConnectedImageView { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (UnplugSubtitle != null) {
				UnplugSubtitle.Dispose ();
				UnplugSubtitle = null;
			}

			if (UnplugTitle != null) {
				UnplugTitle.Dispose ();
				UnplugTitle = null;
			}

			if (UnplugUSBCableDes != null) {
				UnplugUSBCableDes.Dispose ();
				UnplugUSBCableDes = null;
			}

			if (UsbConnectedImageView != null) {
				UsbConnectedImageView.Dispose ();
				UsbConnectedImageView = null;
			}
		}
	}
}
