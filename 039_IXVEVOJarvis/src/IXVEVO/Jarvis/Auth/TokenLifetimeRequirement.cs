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
        ForceNew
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
