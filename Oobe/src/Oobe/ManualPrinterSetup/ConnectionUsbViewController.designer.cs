using Foundation;
using StandardStyles;

namespace Oobe.ManualPrinterSetup
{
	[Register ("ConnectionUsbViewController")]
	partial class ConnectionUsbViewController
	{
		[Outlet]
		AppKit.NSButton HelpButton { get; set; }

		[Outlet]
		TitleText HowToConnectHeader { get; set; }

		[Outlet]
		BodyText UsbConnectionDesc2 { get; set; }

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

			if (UsbConnectionDesc2 != null) {
				UsbConnectionDesc2.Dispose ();
				UsbConnectionDesc2 = null;
			}
		}
	}
}
