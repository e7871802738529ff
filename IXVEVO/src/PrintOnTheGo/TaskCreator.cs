/*
 * Builds ipps printer URIs that embed credentials in the userinfo part. The username and pin are
 * 32-character random strings, made once during static initialization, so every URI built in one
 * run carries the same pair. The two builders differ only in how they rewrite the endpoint path.
 */
using System;

namespace PrintOnTheGo
{
    public static class TaskCreator
    {
        static string username = RandomString.GetRandomString(32);

        static string pin = RandomString.GetRandomString(32);

        public static string buildIPPEndpoint(string endpoint = "")
        {
            // '@' is percent-encoded so it cannot end the userinfo part early.
            var username_build = username.Replace("@","%40");
            return string.IsNullOrEmpty(endpoint) ? "ipps://" + username_build + ":" + pin + "@" + AirPrintProfile.IPAddress + ":443" + AirPrintProfile.ResourcePath :
                ("ipps://" + username_build + ":" + pin + "@" + endpoint).Replace("/ipp/print/printer/", ":443/ipp/print/");
        }

        public static string buildIPPEndpoint1(string endpoint)
        {
            var username_build = username.Replace("@", "%40");
            return string.IsNullOrEmpty(endpoint) ? "ipps://" + username_build + ":" + pin + "@" + AirPrintProfile.IPAddress + ":443" + AirPrintProfile.ResourcePath :
                ("ipps://" + username_build + ":" + pin + "@" + endpoint).Replace("/ipp/print/printer/", ":443/ipp/print/printer/");
        }
    }
}
