using Foundation;

namespace Gotham_Mac.Oobe.HpcOwsWowPrint
{
    [Register ("OobeInviteToPrintViewController")]
    partial class OobeInviteToPrintViewController
    {
        [Outlet]
        AppKit.NSTextField CaptionText { get; set; }

        [Outlet]
        AppKit.NSImageView ImageCtl { get; set; }

        [Outlet]
        AppKit.NSButton InviteInfo { get; set; }

        [Outlet]
        StandardStyles.SubtitleText InviteSubTitle { get; set; }

        [Outlet]
        StandardStyles.TitleText InviteTitle { get; set; }

        [Action ("OnInfoClicked:")]
        partial void OnInfoClicked (NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (ImageCtl != null) {
                ImageCtl.Dispose ();
                ImageCtl = null;
            }

            if (InviteInfo != null) {
                InviteInfo.Dispose ();
                InviteInfo = null;
            }

            if (InviteSubTitle != null) {
                InviteSubTitle.Dispose ();
                InviteSubTitle = null;
            }

            if (InviteTitle != null) {
                InviteTitle.Dispose ();
                InviteTitle = null;
            }

            if (CaptionText != null) {
                CaptionText.Dispose ();
                CaptionText = null;
            }
        }
    }
}
