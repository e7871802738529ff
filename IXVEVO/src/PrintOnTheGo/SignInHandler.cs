/*
 * Holds the parts of an OAuth authorize request as static strings: the endpoint, query parameters
 * already in name=value form, a custom-scheme redirect URI, and the name of the parameter that
 * carries the access token back.
 */
using Foundation;
using System.Runtime.CompilerServices;
using WebKit;

namespace PrintOnTheGo
{
    public static class SignInHandler
    {
        public static string hpIDHostName = "https://login.example/directory/v1/oauth/authorize";

        public static string scopeValue = "scope=openid+email+profile";
        public static string responseTypeValue = "response_type=token%20id_token";
        public static string promptValue = "prompt=login";
        public static string redirectURIValue = "wander://com.example.wander";
        public static string Client_ID = "client_id=YOUR_CLIENT_ID";
        public static string authTokenRedirectName = "access_token";
    }
}
