/*
 * Reads claims from a JWT's payload into static fields shared across the process; the signature is
 * not checked. ParseJWTToken splits the token on '.', base64url-decodes the middle segment, parses
 * it as JSON, and reads the user id, user-info URL and roles. An instance is needed only to call
 * the parsing methods, since all results live in statics.
 */
using Foundation;
using System;

namespace PrintOnTheGo
{
    public class WanderAuthToken
    {
        public static string userUUID;

        public static NSUrl userInfoURL;

        public static NSArray roles;

        public static string authToken;

        public static string regionToken;

        public void ParseJWTToken(string token)
        {
            NSDictionary jwt = GetJSONFromJWTToken(token);

            // If the token had no '.', jwt is null here and this line throws.
            userUUID = jwt.ValueForKey(new NSString("wander_userid")).ToString();
            userInfoURL = new NSUrl(jwt.ValueForKey(new NSString("user_info")).ToString());
            roles = (NSArray)jwt.ValueForKey(new NSString("wander_roles"));
            authToken = token;
        }

        private NSDictionary GetJSONFromJWTToken(string token)
        {
            var nsjson = new NSError();
            // Only segments[1], the payload, is used; the header and signature are ignored.
            var segments = token.Split('.');
            if (segments.Length > 1)
            {
                // AllowFragments accepts a top-level value that is not a dictionary, but the cast
                // below then fails.
                var JWTPayloadInfo = NSJsonSerialization
                                   .Deserialize(TryForData(segments[1]), NSJsonReadingOptions.AllowFragments, out nsjson);
                return (NSDictionary)JWTPayloadInfo;
            }
            return null;
        }

        /// <summary>
        /// Pads to a multiple of 4 for base64. For example, a length of 10 gets 2 '=' added.
        /// Base64url characters ('-', '_') are translated to '+' and '/'.
        /// </summary>
        NSData TryForData(string encoded)
        {
            encoded = encoded.Replace('-', '+').Replace('_', '/');
            int remainder = encoded.Length % 4;
            if (remainder == 0)
            {
                return new NSData(encoded, NSDataBase64DecodingOptions.None);
            }

            return new NSData(encoded.PadRight(encoded.Length + (4 - remainder), '='), NSDataBase64DecodingOptions.None);
        }
    }
}
