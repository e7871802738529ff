using System;

namespace IXVEVO.Jarvis.Auth
{
    public class LoginChangedEventArgs : EventArgs
    {
        public enum LoginChangeType
        {
            LoggedOut,
            LoggedIn,
            SignedIn,
            SignedOut,
            Declined,
            Abort,
            Error
        }

        public LoginChangedEventArgs(LoginChangeType type, LoginChangeType prevState, LoginException error = null, string accessCode = null, bool accessCodeChanged = false)
        {
            Type = type;
            PrevState = prevState;
            Error = error;
            AccessCode = accessCode;
            AccessCodeChanged = accessCodeChanged;
        }

        public LoginChangeType Type { get; }

        public LoginChangeType PrevState { get; }

        public LoginException Error { get; }

        /// <summary>
        /// The access token when the change was announced.
        /// </summary>
        public string AccessCode { get; }

        /// <summary>
        /// True when the access token differs from the one the previous change announced.
        /// </summary>
        public bool AccessCodeChanged { get; }
    }
}
