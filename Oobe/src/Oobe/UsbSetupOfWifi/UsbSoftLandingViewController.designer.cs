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
	[Register ("UsbSoftLandingViewController")]
	partial class UsbSoftLandingViewController
	{
		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWKWebView SoftLandingText { get; set; }

		[Outlet]
		StandardStyles.TitleText SoftLandingTitle { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (SoftLandingText != null) {
				SoftLandingText.Dispose ();
				SoftLandingText = null;
			}

			if (SoftLandingTitle != null) {
				SoftLandingTitle.Dispose ();
				SoftLandingTitle = null;
			}
		}
	}
}
