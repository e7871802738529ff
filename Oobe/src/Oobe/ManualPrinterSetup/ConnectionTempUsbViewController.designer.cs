using Foundation;
using StandardStyles;

namespace Oobe.ManualPrinterSetup
{
	[Register ("ConnectionTempUsbViewController")]
	partial class ConnectionTempUsbViewController
	{
		[Outlet]
		AppKit.NSButton HelpButton { get; set; }

		[Outlet]
		TitleText HowToConnectHeader { get; set; }

		[Outlet]
		BodyText UsbConnectionDesc { get; set; }

		[Outlet]
		SubtitleText USbSowDesc { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
		    if (HelpButton != null) {
		        HelpButton.Dispose ();
		        HelpButton = null;
		    }

			if (HowToConnectHeader != null) {
				HowToConnectHeader.Dispose ();
				HowToConnectHeader = null;
			}

			if (USbSowDesc != null) {
				USbSowDesc.Dispose ();
				USbSowDesc = null;
			}

			if (UsbConnectionDesc != null) {
				UsbConnectionDesc.Dispose ();
				UsbConnectionDesc = null;
			}
		}
	}
}
