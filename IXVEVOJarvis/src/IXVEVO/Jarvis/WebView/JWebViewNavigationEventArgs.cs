using System;
using IXVEVO.Jarvis.Http;

namespace IXVEVO.Jarvis.WebView
{
    public class JWebViewNavigationStartedEventArgs : EventArgs
    {
        public JWebViewNavigationStartedEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    public class JWebViewNavigationCompletedEventArgs : EventArgs
    {
        public JWebViewNavigationCompletedEventArgs(Uri uri, bool isSuccess, HttpErrorStatus errorStatus)
        {
            Uri = uri;
            IsSuccess = isSuccess;
            ErrorStatus = errorStatus;
        }

        public Uri Uri { get; }

        public bool IsSuccess { get; }

        /// <summary>
        /// The page's HTTP status when it is not a success; 0 when the page loaded or no answer came.
        /// </summary>
        public HttpErrorStatus ErrorStatus { get; }
    }
}
