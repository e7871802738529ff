using Foundation;
using System.CodeDom.Compiler;

namespace Gotham_Mac
{
	[Register ("PiiViewController")]
	partial class PiiViewController
	{
		[Outlet]
		Gotham_CustomControls.HyperLinkButton HpPrivacyStatementLink { get; set; }

		[Outlet]
		AppKit.NSButton PiiOptinCheck { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (PiiOptinCheck != null) {
				PiiOptinCheck.Dispose ();
				PiiOptinCheck = null;
			}

			if (HpPrivacyStatementLink != null) {
				HpPrivacyStatementLink.Dispose ();
				HpPrivacyStatementLink = null;
			}
		}
	}
}
