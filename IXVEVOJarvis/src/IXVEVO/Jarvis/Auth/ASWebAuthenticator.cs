using System;
using AppKit;
using Foundation;

namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// The sign-in browser of macOS 10.15 and later: once activated, a sign-in page that the user
    /// has to fill in is shown in the system's browser.
    /// </summary>
    public static class ASWebAuthenticator
    {
        public static void Activate()
        {
            OAuthHpcAuthenticatorWrapper.PageBrowser = page => NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(page.AbsoluteUri));
        }
    }

    /// <summary>
    /// The sign-in browser of older systems: Safari shows the page; getString gives the texts of the
    /// window that tells the user to finish signing in there.
    /// </summary>
    public static class SafariAuthenticator
    {
        public static Func<string, string> GetString { get; private set; }

        public static void Activate(Func<string, string> getString)
        {
            GetString = getString;
            OAuthHpcAuthenticatorWrapper.PageBrowser = page => NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(page.AbsoluteUri));
        }
    }
}
