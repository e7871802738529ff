// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;
namespace Oobe.HpcOwsWowPrint
{
	[Register ("StartOwsViewController")]
	partial class StartOwsViewController
	{
		[Outlet]
		AppKit.NSView BrowserCustomView { get; set; }

		[Outlet]
		StandardStyles.TitleText LblHeader { get; set; }

		[Outlet]
		Gotham_CustomControls.ProgressIndicator ProgressCtl { get; set; }

		[Outlet]
		AppKit.NSTextFieldCell ProgressHeader { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (BrowserCustomView != null) {
				BrowserCustomView.Dispose ();
				BrowserCustomView = null;
			}

			if (LblHeader != null) {
				LblHeader.Dispose ();
				LblHeader = null;
			}

			if (ProgressCtl != null) {
				ProgressCtl.Dispose ();
				ProgressCtl = null;
			}

			if (ProgressHeader != null) {
				ProgressHeader.Dispose ();
				ProgressHeader = null;
			}

		}
	}
}
