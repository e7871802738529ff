namespace IXVEVO.Jarvis.Auth
{
    public enum TokenLifetimeRequirementType
    {
        /// <summary>
        /// The token must stay valid for at least the given seconds.
        /// </summary>
        MinimumLifetime,
        /// <summary>
        /// A new token is fetched whatever the current one's lifetime.
        /// </summary>
        ForceNew,
        /// <summary>
        /// The token is refreshed only when it no longer lasts the given seconds.
        /// </summary>
        ShouldRefresh,
        /// <summary>
        /// The callers' names of ForceNew after the service refused the token: a new access token
        /// (AccessToken), one with the whole lifetime (Max, getMinimumTokenLifetime).
        /// </summary>
        AccessToken,
        getMinimumTokenLifetime,
        Max
    }

    public class TokenLifetimeRequirement
    {
        public TokenLifetimeRequirement(TokenLifetimeRequirementType type, int seconds = 0)
        {
            Type = type;
            Seconds = seconds;
        }

        public TokenLifetimeRequirementType Type { get; }

        public int Seconds { get; }
    }
}
