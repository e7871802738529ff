namespace IXVEVO.ExtensionsVm.Conventions
{
    /// <summary>
    /// Values that are the same on every server stack.
    /// </summary>
    public static class CommonConventions
    {
        /// <summary>
        /// Where the sign-in service sends the browser back to the app (Windows and macOS).
        /// </summary>
        public const string HPID_WEBAUTH_REDIRECT_URL = "ixvevo-smart://webauth/callback";

        public const string MAC_HPID_WEBAUTH_REDIRECT_URL = "ixvevo-smart-mac://webauth/callback";
    }
}
