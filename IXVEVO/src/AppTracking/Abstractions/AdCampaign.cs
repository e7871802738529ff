namespace IXVEVO.AppTracking.Abstractions
{
    public static class AdCampaign
    {
        /*
        Campaign Name: The campaign name indicates something about your campaign and its intent. It is simply a name to identify your campaign.
        Use lower case for campaign names.
        Avoid spaces in campaign names. Use underscores as word separators for campaign names which can include special characters like "&" and "+".
        If multiple campaign names need to be specified (e.g. multiple likely campaigns at the beginning of a demo), separate the names with a comma.
        Example (with underscores as space separators): generic, action_center
        */
        public const string GENERIC = "generic";
        /// <summary>
        /// Campaign names follow the rule above: lower case with underscores, no spaces.
        /// </summary>
        public const string ACTION_CENTER = "action_center";
        /// <summary>
        /// Values are sent as is, so changing one splits the tracking data between old and new
        /// names.
        /// </summary>
        public const string AUTO_REPLENISHMENT_SERVICE = "auto_replenishment_service";
    }
}
