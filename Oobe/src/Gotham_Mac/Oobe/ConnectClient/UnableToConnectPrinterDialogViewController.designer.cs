using Foundation;

namespace Gotham_Mac.Oobe.ConnectClient
{
    [Register ("UnableToConnectPrinterDialogViewController")]
    partial class UnableToConnectPrinterDialogViewController
    {
        [Outlet]
        Gotham_CustomControls.PrimaryButton exitSetUpBtn { get; set; }

        [Outlet]
        Gotham_CustomControls.SecondaryButton tryAgainBtn { get; set; }

        [Outlet]
        AppKit.NSTextField unableToConnectDec2 { get; set; }

        [Outlet]
        AppKit.NSTextField unableToConnectDec3 { get; set; }

        [Outlet]
        AppKit.NSTextField unableToConnectDec4 { get; set; }

        [Outlet]
        AppKit.NSTextField unableToConnectDec5 { get; set; }

        [Outlet]
        AppKit.NSTextField unableToConnectDesc1 { get; set; }

        [Outlet]
        AppKit.NSTextField unableToConnetTitle { get; set; }

        [Action ("exitSetUpClicked:")]
        partial void exitSetUpClicked (NSObject sender);

        [Action ("tryAgainClicked:")]
        partial void tryAgainClicked (NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (unableToConnetTitle != null) {
                unableToConnetTitle.Dispose ();
                unableToConnetTitle = null;
            }

            if (unableToConnectDesc1 != null) {
                unableToConnectDesc1.Dispose ();
                unableToConnectDesc1 = null;
            }

            if (unableToConnectDec2 != null) {
                unableToConnectDec2.Dispose ();
                unableToConnectDec2 = null;
            }

            if (unableToConnectDec3 != null) {
                unableToConnectDec3.Dispose ();
                unableToConnectDec3 = null;
            }

            if (unableToConnectDec4 != null) {
                unableToConnectDec4.Dispose ();
                unableToConnectDec4 = null;
            }

            if (unableToConnectDec5 != null) {
                unableToConnectDec5.Dispose ();
                unableToConnectDec5 = null;
            }

            if (exitSetUpBtn != null) {
                exitSetUpBtn.Dispose ();
                exitSetUpBtn = null;
            }

            if (tryAgainBtn != null) {
                tryAgainBtn.Dispose ();
                tryAgainBtn = null;
            }
        }
    }
}
