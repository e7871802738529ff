/*
 * Static fields, shared across the process, that hold the account id, email and terms-accepted
 * value read from the user details response.
 */
using Foundation;

namespace PrintOnTheGo
{
    public class User
    {
        public static string id;

        public static string emailAddress;

        public static string termsAcceptedOn;
    }
}
