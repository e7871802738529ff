using Foundation;
using StandardStyles;

namespace Oobe.ManualPrinterSetup
{
	[Register ("ConnectionEthernetViewController")]
	partial class ConnectionEthernetViewController
	{
		[Outlet]
		BodyText EthernetClient2Desc { get; set; }

        [Outlet]
		AppKit.NSButton HelpButton { get; set; }

		[Outlet]
		TitleText HowToConnectHeader { get; set; }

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

			if (EthernetClient2Desc != null) {
				EthernetClient2Desc.Dispose ();
				EthernetClient2Desc = null;
			}
		}
	}
}
