using System;
using System.Threading.Tasks;
using IXVEVO.Jarvis.Http;

namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// Follows the account service's redirects over HTTP, the way the sign-in browser does for a
    /// user whom the service signs in without a page to fill in.
    /// </summary>
    public class OAuthHpcAuthenticatorWrapper : IOAuthHpcAuthenticatorWrapper
    {
        const int MaxRedirects = 10;
        static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Shows a page of the account service that the user has to fill in; ASWebAuthenticator or
        /// SafariAuthenticator set it when the program starts. Without one, such a page ends the
        /// sign-in where it stands.
        /// </summary>
        internal static Func<Uri, bool> PageBrowser { get; set; }

        public async Task<Uri> Authenticate(Uri startUrl, string redirectUrl)
        {
            using (var http = new HPHttpProvider { Timeout = RequestTimeout })
            {
                var current = startUrl;
                for (var i = 0; i < MaxRedirects; i++)
                {
                    if (!string.IsNullOrEmpty(redirectUrl) && current.AbsoluteUri.StartsWith(redirectUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        return current;
                    }
                    using (var response = await http.GetAsync(current))
                    {
                        if (response.StatusCode < 300 || response.StatusCode > 399 || response.LocationHeader == null)
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                PageBrowser?.Invoke(current);
                            }
                            return current;
                        }
                        current = response.LocationHeader.IsAbsoluteUri ? response.LocationHeader : new Uri(current, response.LocationHeader);
                    }
                }
                return current;
            }
        }
    }
}
