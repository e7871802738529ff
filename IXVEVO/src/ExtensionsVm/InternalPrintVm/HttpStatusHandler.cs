/*
 * Turns a numeric HTTP status into one named event. A caller wraps the code, an optional Uri and a
 * success flag in HttpStatusArgs and passes it to HandleHttpStatus. HandleHttpStatus switches on
 * the enum value and raises the matching event synchronously on the calling thread, with the
 * handler as sender and the same args object. Between calls the handler keeps nothing but its
 * event subscriptions, so one instance can serve many responses. The bool it returns only says
 * whether the status had its own case.
 */
#pragma warning disable CS1591
using System;
using IXVEVO.Jarvis.Http;

namespace IXVEVO.ExtensionsVm.InternalPrintVm
{
    /// <summary>
    /// Wraps an HTTP status code for HttpStatusHandler. Any int is cast to HttpErrorStatus without
    /// checking, so unknown codes are kept and reach the Default event.
    /// </summary>
    public class HttpStatusArgs : EventArgs
    {
        /// <summary>
        /// These fields are set only in the constructor and read only through getters, so an args
        /// instance does not change after a handler receives it.
        /// </summary>
        private System.Uri _uri;
        private readonly HttpErrorStatus _httpErrorStatus;
        private bool _success;

        /// <summary>
        /// The Uri and success flag are optional. For example, new HttpStatusArgs(404) gives a null
        /// Uri and IsSuccess false.
        /// </summary>
        public HttpStatusArgs(int httpErrorCode, System.Uri uri = null, bool bSuccess = false)
        {
            _uri = uri;
            // Code casts this back, so the original int is preserved even when no enum member
            // matches it.
            _httpErrorStatus = (HttpErrorStatus)httpErrorCode;
            // The success flag is stored as given and is independent of the status code.
            _success = bSuccess;
        }

        /// <summary>
        /// This is the flag as passed in, not derived from Code. Args built for a 200 response
        /// without bSuccess still report false here.
        /// </summary>
        public bool IsSuccess
        {
            get { return _success; }
        }

        public Uri Uri
        {
            get { return _uri; }
        }

        public HttpErrorStatus HttpErrorStatus
        {
            get { return _httpErrorStatus; }
        }

        /// <summary>
        /// Lets a subscriber, especially one on Default, read or log the numeric status without
        /// naming an enum member.
        /// </summary>
        public int Code
        {
            get { return (int)_httpErrorStatus; }
        }
    }

    /// <summary>
    /// Raises one event per known redirect, client-error or server-error status. Subscribers choose
    /// which statuses they handle; a status with no subscriber is silently ignored.
    /// </summary>
    public class HttpStatusHandler
    {
        /// <summary>
        /// Each event is a multicast delegate. If one subscriber throws, later subscribers of that
        /// event are skipped and the exception leaves HandleHttpStatus.
        /// </summary>
        public event EventHandler<HttpStatusArgs> MultipleChoices;
        public event EventHandler<HttpStatusArgs> MovedPermanently;
        public event EventHandler<HttpStatusArgs> Found;
        public event EventHandler<HttpStatusArgs> SeeOther;
        public event EventHandler<HttpStatusArgs> NotModified;
        public event EventHandler<HttpStatusArgs> UseProxy;
        public event EventHandler<HttpStatusArgs> TemporaryRedirect;
        public event EventHandler<HttpStatusArgs> BadRequest;
        public event EventHandler<HttpStatusArgs> Unauthorized;
        public event EventHandler<HttpStatusArgs> PaymentRequired;
        public event EventHandler<HttpStatusArgs> Forbidden;
        public event EventHandler<HttpStatusArgs> NotFound;
        public event EventHandler<HttpStatusArgs> MethodNotAllowed;
        public event EventHandler<HttpStatusArgs> NotAcceptable;
        public event EventHandler<HttpStatusArgs> ProxyAuthenticationRequired;
        public event EventHandler<HttpStatusArgs> RequestTimeout;
        public event EventHandler<HttpStatusArgs> Gone;
        public event EventHandler<HttpStatusArgs> LengthRequired;
        public event EventHandler<HttpStatusArgs> PreconditionFailed;
        public event EventHandler<HttpStatusArgs> RequestEntityTooLarge;
        public event EventHandler<HttpStatusArgs> RequestUriTooLong;
        public event EventHandler<HttpStatusArgs> UnsupportedMediaType;
        public event EventHandler<HttpStatusArgs> RequestedRangeNotSatisfiable;
        public event EventHandler<HttpStatusArgs> ExpectationFailed;
        public event EventHandler<HttpStatusArgs> InternalServerError;
        public event EventHandler<HttpStatusArgs> NotImplemented;
        public event EventHandler<HttpStatusArgs> BadGateway;
        public event EventHandler<HttpStatusArgs> ServiceUnavailable;
        public event EventHandler<HttpStatusArgs> GatewayTimeout;
        public event EventHandler<HttpStatusArgs> HttpVersionNotSupported;
        /// <summary>
        /// One Default subscriber receives every status that has no case of its own, so it must
        /// read Code to tell them apart.
        /// </summary>
        public event EventHandler<HttpStatusArgs> Default;

        /// <summary>
        /// Returns true for every named status, even when nobody subscribed to its event. It
        /// returns false only for statuses outside the list, such as 200 or any unmapped code,
        /// after raising Default.
        /// </summary>
        public bool HandleHttpStatus(HttpStatusArgs args)
        {
            // Only the default branch clears this flag. The result therefore means "the status has
            // a case", not "a subscriber handled it", and it ignores args.IsSuccess.
            var bSuccess = true;

            // Dereferences args with no null check, so a null argument throws
            // NullReferenceException.
            switch (args.HttpErrorStatus)
            {
                // The cases form three groups separated by blank lines: redirects, client errors
                // and server errors. Case labels are distinct constants, so their order does not
                // change which one matches.
                case  HttpErrorStatus.MultipleChoices:
                    // The null-conditional Invoke reads the event's delegate once. A subscriber
                    // removed on another thread between the check and the call therefore cannot
                    // cause a null dereference here.
                    MultipleChoices?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.MovedPermanently:
                    MovedPermanently?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.Found:
                    Found?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.SeeOther:
                    SeeOther?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.NotModified:
                    NotModified?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.UseProxy:
                    UseProxy?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.TemporaryRedirect:
                    TemporaryRedirect?.Invoke(this, args);
                    break;

                // The client-error group starts here. Adding a status means declaring an event
                // above and adding a case here; without the case, that status still lands in
                // Default and returns false.
                case  HttpErrorStatus.BadRequest:
                    BadRequest?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.Unauthorized:
                    Unauthorized?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.PaymentRequired:
                    PaymentRequired?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.Forbidden:
                    Forbidden?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.NotFound:
                    NotFound?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.MethodNotAllowed:
                    MethodNotAllowed?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.NotAcceptable:
                    NotAcceptable?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.ProxyAuthenticationRequired:
                    ProxyAuthenticationRequired?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.RequestTimeout:
                    RequestTimeout?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.Gone:
                    Gone?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.LengthRequired:
                    LengthRequired?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.PreconditionFailed:
                    PreconditionFailed?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.RequestEntityTooLarge:
                    RequestEntityTooLarge?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.RequestUriTooLong:
                    RequestUriTooLong?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.UnsupportedMediaType:
                    UnsupportedMediaType?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.RequestedRangeNotSatisfiable:
                    RequestedRangeNotSatisfiable?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.ExpectationFailed:
                    ExpectationFailed?.Invoke(this, args);
                    break;

                // The server-error group starts here. An enum member with no case, in any group,
                // falls through to default.
                case  HttpErrorStatus.InternalServerError:
                    InternalServerError?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.NotImplemented:
                    NotImplemented?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.BadGateway:
                    BadGateway?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.ServiceUnavailable:
                    ServiceUnavailable?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.GatewayTimeout:
                    GatewayTimeout?.Invoke(this, args);
                    break;
                case  HttpErrorStatus.HttpVersionNotSupported:
                    HttpVersionNotSupported?.Invoke(this, args);
                    break;
                // Default fires only for unlisted statuses, never as a fallback for a listed
                // status that has no handler.
                default:
                    // Default is raised before the flag is cleared. If a Default subscriber
                    // throws, the exception propagates and the method returns nothing.
                    Default?.Invoke(this, args);
                    bSuccess = false;
                    break;
            }

            // Callers can treat false as an unrecognised status; by then any Default subscribers
            // have already been raised.
            return bSuccess;
        }
    }
}
