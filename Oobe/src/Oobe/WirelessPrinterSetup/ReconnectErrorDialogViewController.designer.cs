// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.WirelessPrinterSetup
{
	[Register ("ReconnectErrorDialogViewController")]
	partial class ReconnectErrorDialogViewController
	{
		[Outlet]
		StandardStyles.BodyText DialogDesc1 { get; set; }

		[Outlet]
		AppKit.NSLayoutConstraint DialogDesc2HeightConstraint { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWKWebView DialogSteps1 { get; set; }

		[Outlet]
		Gotham_CustomControls.EmbeddedLinksWKWebView DialogSteps2 { get; set; }

		[Outlet]
		StandardStyles.TitleText DialogTitle { get; set; }

		[Outlet]
		Gotham_CustomControls.BlueButtonWithText DoneButton { get; set; }

		[Outlet]
		Gotham_CustomControls.GreyButtonWithText SettingsButton { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (DialogDesc1 != null) {
				DialogDesc1.Dispose ();
				DialogDesc1 = null;
			}

			if (DialogDesc2HeightConstraint != null) {
				DialogDesc2HeightConstraint.Dispose ();
				DialogDesc2HeightConstraint = null;
			}

			if (DialogSteps1 != null) {
				DialogSteps1.Dispose ();
				DialogSteps1 = null;
			}

			if (DialogSteps2 != null) {
				DialogSteps2.Dispose ();
				DialogSteps2 = null;
			}

			if (DialogTitle != null) {
				DialogTitle.Dispose ();
				DialogTitle = null;
			}

			if (DoneButton != null) {
				DoneButton.Dispose ();
				DoneButton = null;
			}

			if (SettingsButton != null) {
				SettingsButton.Dispose ();
				SettingsButton = null;
			}
		}
	}
}
