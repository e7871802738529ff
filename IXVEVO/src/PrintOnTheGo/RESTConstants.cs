/*
 * Shared names and builders for Roam requests: header value formatters, JSON bodies, HTTP method
 * strings and path components. GetAuthentication and GetCookie add headers built from
 * WanderAuthToken's static fields, so those fields must be set before a request is built, as
 * PotgRestRequester does. All fields are public, static and writable.
 */
using System;
using Foundation;
using IXVEVO.ExtensionsVm.Conventions;
using IXVEVO.Jarvis.Logger;

namespace PrintOnTheGo
{
	public static class RESTConstants
    {
		/// <summary>
		/// Gives "Wander-Region=&lt;token&gt;"; PotgRegionCookie builds the same string.
		/// </summary>
		public static String WanderRegionCookie(String token)
        {
            return wanderRegionToken + "=" + token;
        }

		public static String PotgRegionCookie(String token)
        {
            return wanderRegionToken + "=" + token;
        }

        public static String WanderAuthTokenCookie(String token)
        {
			return wanderAuthToken + "=" + token;
        }

		/// <summary>
		/// Gives "Bearer &lt;token&gt;" for the Authorization header.
		/// </summary>
		public static String PotgAuthToken(String token)
        {
            return potgAuthToken + " " + token;
        }

		/// <summary>
		/// Adds the leading slash, because AddPathComponent concatenates with no separator.
		/// </summary>
		public static string PathComponent(string component)
        {
            return "/" + component;
        }

		public static string CreateProfileJSON(string deviceFriendlyName)
		{
            int maxLength = 49;
            // Truncates to 49 characters, so a 60-character name keeps its first 49.
            string safeName = deviceFriendlyName.Length <= maxLength ? deviceFriendlyName : deviceFriendlyName.Substring(0, maxLength);
            return "{ \"deviceFriendlyName\": \"" + safeName + "\" }";
		}

        public static string CreateProfileJSON(string deviceFriendlyName, string endpoint)
        {
            string friendlyName = "MacOS";
            // Takes the text after the last '/', e.g. "host/printers/abc" gives "abc". With no
            // slash, LastIndexOf returns -1 and the whole endpoint is used.
            string deviceId = endpoint.Substring(endpoint.LastIndexOf("/") + 1);
            return "{ \"deviceFriendlyName\": \"" + friendlyName + "\",  \"deviceId\": \"" + deviceId + "\" }";
        }
        
		// MARK - Cookies
		public static RESTRequester GetCookie(RESTRequester request, bool authentication)
        {
			request.AddHeader(new NSDictionary(new NSString("Cookie"), RESTConstants.WanderRegionCookie(WanderAuthToken.regionToken)));
			if (authentication) {
				request.AddHeader(new NSDictionary(new NSString("Cookie"), RESTConstants.WanderAuthTokenCookie(WanderAuthToken.authToken)));
			}
			return request;
		}

        /// <summary>
        /// Adds the region cookie plus, when requested, a Bearer Authorization header rather than
        /// an auth cookie.
        /// </summary>
        public static RESTRequester GetAuthentication(RESTRequester request, bool authentication)
        {
            request.AddHeader(new NSDictionary(new NSString("Cookie"), RESTConstants.WanderRegionCookie(WanderAuthToken.regionToken)));
            if (authentication)
            {
                request.AddHeader(new NSDictionary(new NSString("Authorization"), RESTConstants.PotgAuthToken(WanderAuthToken.authToken)));
            }
            return request;
        }

		public static string grantType = "{ \"grant_type\": \"authorization_token\" }";	
		public static string scope = "scope";
		public static string offlineAccess = "offlineAccess";
		public static string wanderAuthToken = "Wander-Auth-Token";
		public static string wanderRefreshToken = "Wander-Refresh-Token";
        public static string wanderRegionToken = "Wander-Region";
        public static string potgAuthToken = "Bearer";
		// MARK - HTTP METHOD 
		public static string get = "get";
		public static string post = "post";

		// MARK - API PATH COMPONENTS
		public static string token = "token";
		public static string user = "user";
		public static string userself = "user/self";
		public static string airPrintProfile = "airPrintProfile";
		public static string downloadAirPrintProfile = "downloadAirPrintProfile";
		public static string file = "file";
		public static string verifyAirPrintSetup = "verifyAirPrintSetup";
	}
}
