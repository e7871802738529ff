using Foundation;

namespace Gotham_Mac
{
    partial class LoginViewController
    {
        [Outlet]
        AppKit.NSButton SignInButton { get; set; }

        [Outlet]
        AppKit.NSButton SignOutButton { get; set; }

        [Outlet]
        AppKit.NSTextField UserNameText { get; set; }

        [Action("OnClose:")]
        partial void OnClose(NSObject sender);

        [Action("OnSignIn:")]
        partial void OnSignIn(NSObject sender);

        [Action("OnSignOut:")]
        partial void OnSignOut(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (SignInButton != null)
            {
                SignInButton.Dispose();
                SignInButton = null;
            }

            if (SignOutButton != null)
            {
                SignOutButton.Dispose();
                SignOutButton = null;
            }

            if (UserNameText != null)
            {
                UserNameText.Dispose();
                UserNameText = null;
            }
        }
    }
}
