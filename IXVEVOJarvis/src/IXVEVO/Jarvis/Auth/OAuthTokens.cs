using System;

namespace IXVEVO.Jarvis.Auth
{
    /// <summary>
    /// The tokens that a token request answered.
    /// </summary>
    public class OAuthTokens
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string IdToken { get; set; }

        public DateTime ExpiresAt { get; set; }
    }
}
