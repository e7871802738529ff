using AppKit;
using Foundation;

namespace Oobe.SmbOnboarding
{
    partial class PairingProgressDialogViewController
    {
        [Outlet]
        Gotham_CustomControls.HyperlinkTextButton HelpButton { get; set; }

        [Outlet]
        NSTextField PairingProgressText { get; set; }

        [Outlet]
        NSTextField PairingProgressText1 { get; set; }
    }
}
