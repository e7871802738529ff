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
	[Register ("UserOnboardingViewController")]
	partial class UserOnboardingViewController
	{
		[Outlet]
		AppKit.NSTextField lblMessage { get; set; }

		[Outlet]
		Gotham_CustomControls.ProgressIndicator Progress { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (Progress != null) {
				Progress.Dispose ();
				Progress = null;
			}

			if (lblMessage != null) {
				lblMessage.Dispose ();
				lblMessage = null;
			}
		}
	}
}
