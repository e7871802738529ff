// WARNING
//
// This file has been generated automatically by Visual Studio Mac to store outlets and
// actions made in the UI designer.  If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_CustomControls;
using System.CodeDom.Compiler;

namespace Oobe.HpcOwsWowPrint
{
	[Register ("OrgListSelectorViewController")]
	partial class OrgListSelectorViewController
	{
		[Outlet]
		Gotham_CustomControls.PrimaryButton ContinueBtn { get; set; }

		[Outlet]
		AppKit.NSTableView OrgListTableView { get; set; }

		[Outlet]
		AppKit.NSTextField Subtitle { get; set; }

		[Outlet]
		AppKit.NSTextField Title { get; set; }

		[Action ("OnContinue:")]
		partial void OnContinue (Foundation.NSObject sender);

		void ReleaseDesignerOutlets ()
		{
			if (Title != null) {
				Title.Dispose ();
				Title = null;
			}

			if (Subtitle != null) {
				Subtitle.Dispose ();
				Subtitle = null;
			}

			if (ContinueBtn != null) {
				ContinueBtn.Dispose ();
				ContinueBtn = null;
			}

			if (OrgListTableView != null) {
				OrgListTableView.Dispose ();
				OrgListTableView = null;
			}

		}
	}
}
