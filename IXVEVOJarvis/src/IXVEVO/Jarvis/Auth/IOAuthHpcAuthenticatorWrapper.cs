using System;
using System.Threading.Tasks;

namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// The browser step of a sign-in: opens an address of the account service and follows it until
    /// the service sends the browser to the app's redirect address.
    /// </summary>
    public interface IOAuthHpcAuthenticatorWrapper
    {
        /// <summary>
        /// The address that starts with redirectUrl, or the last address reached when the service
        /// never redirected there.
        /// </summary>
        Task<Uri> Authenticate(Uri startUrl, string redirectUrl);
    }
}
