using Foundation;
using System.CodeDom.Compiler;

namespace Oobe.SmbOnboarding
{
    [Register ("PairingProgressDialogViewController")]
    partial class PairingProgressDialogViewController
    {
        [Outlet]
        Gotham_CustomControls.HyperlinkTextButton HelpButton { get; set; }

        [Outlet]
        AppKit.NSTextField PairingProgressText { get; set; }

        [Outlet]
        AppKit.NSTextField PairingProgressText1 { get; set; }

        [Action ("HelpButtonHandler:")]
        partial void HelpButtonHandler (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (PairingProgressText != null) {
                PairingProgressText.Dispose ();
                PairingProgressText = null;
            }

            if (PairingProgressText1 != null) {
                PairingProgressText1.Dispose ();
                PairingProgressText1 = null;
            }

            if (HelpButton != null) {
                HelpButton.Dispose ();
                HelpButton = null;
            }
        }
    }
}
