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
