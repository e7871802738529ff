using Foundation;

namespace Gotham_Mac.HelpCenter
{
    [Register ("NoInternetViewController")]
    partial class NoInternetViewController
    {
        [Outlet]
        AppKit.NSTextField NoInternetDescription { get; set; }

        [Outlet]
        StandardStyles.TitleText NoInternetTitle { get; set; }

        [Outlet]
        Gotham_CustomControls.PrimaryButton OkButton { get; set; }

        partial void OnOKButtonClick (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (NoInternetTitle != null) {
                NoInternetTitle.Dispose ();
                NoInternetTitle = null;
            }

            if (NoInternetDescription != null) {
                NoInternetDescription.Dispose ();
                NoInternetDescription = null;
            }

            if (OkButton != null) {
                OkButton.Dispose ();
                OkButton = null;
            }
        }
    }
}
