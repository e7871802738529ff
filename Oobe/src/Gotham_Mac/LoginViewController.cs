using System;
using Foundation;
using AppKit;
using Gotham_Common;
using IXVEVO.ExtensionsVm.HpConnected;
using IXVEVO.Jarvis.Auth;

namespace Gotham_Mac
{
    /// <summary>
    /// The toolbar's account sheet (LoginSegue). Signed out, its button signs the user in through
    /// the account service's sign-in screen; signed in, it names the user and its button signs out.
    /// </summary>
    [Register("LoginViewController")]
    public partial class LoginViewController : BaseViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public LoginViewController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public LoginViewController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public LoginViewController() : base("NSView", NSBundle.MainBundle)
        {
        }

        #endregion

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            ShowUser();
        }

        /// <summary>
        /// The sign-in button or the user's name with the sign-out button, as the logon service
        /// has the user.
        /// </summary>
        private void ShowUser()
        {
            var logonService = LogonServiceActive.Instance;
            var signedIn = logonService?.AccessCode != null;
            UserNameText.StringValue = signedIn ? $"{logonService.GivenName} {logonService.FamilyName}".Trim() : string.Empty;
            UserNameText.Hidden = !signedIn;
            SignInButton.Hidden = signedIn;
            SignOutButton.Hidden = !signedIn;
        }

        async partial void OnSignIn(NSObject sender)
        {
            var logonService = LogonServiceActive.Instance;
            if (logonService != null)
            {
                await logonService.ShowLoginScreen(_ => { }, false, _ => { });
            }
            InvokeOnMainThread(ShowUser);
        }

        async partial void OnSignOut(NSObject sender)
        {
            await new HpcSignOutVm(_deviceManager, _settingsHelper).LogOutHpcUser();
            InvokeOnMainThread(ShowUser);
        }

        partial void OnClose(NSObject sender)
        {
            DismissController(this);
        }
    }
}
