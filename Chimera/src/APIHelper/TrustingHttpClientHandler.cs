/*
 * Builds an HttpClient on the iOS NSUrlSession stack, picking the handler type from
 * bFilterOutCertErrors and applying the caller's timeout in both branches.
 */
using System;
using System.Net.Http;
using Foundation;
using IXVEVO.Jarvis.Http.iOS;

namespace Chimera.APIHelper
{
    public class TrustingHttpClientHandler
    {
        public static HttpClient BuildHttpClient(bool bFilterOutCertErrors, bool bUseProxy, TimeSpan timeout)
        {
            if (bFilterOutCertErrors)
            {
                // Only this branch passes bUseProxy on, and it leaves the redirect setting at its
                // default.
                var httpHandler = new TrustingNSUrlSessionHandler(bUseProxy);
                return new HttpClient(httpHandler)
                {
                    Timeout = timeout
                };
            }
            else
            {
                // This branch ignores bUseProxy and turns off automatic redirects, so 3xx
                // responses reach the caller as they are.
                var httpHandler = new NSUrlSessionHandler();
                httpHandler.AllowAutoRedirect = false;
                var httpClient = new HttpClient(httpHandler);
                httpClient.Timeout = timeout;
                return httpClient;
            }
        }
    }
}
