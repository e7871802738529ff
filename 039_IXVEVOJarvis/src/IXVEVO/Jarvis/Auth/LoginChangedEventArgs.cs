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

        public LoginChangedEventArgs(LoginChangeType type, LoginChangeType prevState, LoginException error = null)
        {
            Type = type;
            PrevState = prevState;
            Error = error;
        }

        public LoginChangeType Type { get; }

        public LoginChangeType PrevState { get; }

        public LoginException Error { get; }
    }
}
