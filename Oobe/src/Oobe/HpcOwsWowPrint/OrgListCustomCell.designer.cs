// WARNING
//
// This file has been generated automatically by Visual Studio Mac to store outlets and
// actions made in the UI designer.  If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using AppKit;
using CoreGraphics;
using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.HpcOwsWowPrint
{
	[Register ("OrgListCustomCell")]
	partial class OrgListCustomCell
	{
		[Outlet]
		AppKit.NSTextField OrgListNameItem { get; set; }

		[Outlet]
		AppKit.NSImageView OrgListRadioItem { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (OrgListNameItem != null) {
				OrgListNameItem.Dispose ();
				OrgListNameItem = null;
			}

			if (OrgListRadioItem != null) {
				OrgListRadioItem.Dispose ();
				OrgListRadioItem = null;
			}
		}
	}
}
