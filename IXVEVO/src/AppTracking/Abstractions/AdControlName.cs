namespace IXVEVO.AppTracking.Abstractions
{
    /*
    Control Name: The specific control in an experience that is linked to an action (e.g. “Manage Supplies Button” linked to the “Order Supplies” action).
    Use the same capitalization as used in your product. If not available, then use UpperCaseCC format with one space between each words. The example uses these same 
    values in both Action and Control Name. You have the option of changing them to reflect the action and control independently if you would like.
    Example (Manage Supplies Button and Manage Supplies Button): ManageSuppliesButton, Get Supplies Button, Buy From Retailer 
    If you had a value that is "More", then "More Info Button", "Show More Link", "Details Button" would all be options for you. 
    Choosing specific control names are important because of the segmentation they enable. 
    */
    public static class AdControlName
    {
        /// <summary>
        /// This value ends in a digit while the constant name does not; the string is what gets
        /// reported.
        /// </summary>
        public const string ONLINE_PRODUCT_SUPPORT = "OnlineProductSupport4";
        public const string SUPPLY_DETAIL_BUTTON = "SupplyDetailButton";
        public const string ORDER_SUPPLIES_BUTTON = "OrderSuppliesButton";
        public const string VIRTUAL_ALERT_BUTTON = "VirtualAlertButton";
        /// <summary>
        /// Names follow the UpperCamelCase rule above, with no spaces.
        /// </summary>
        public const string MANAGE_SUPPLIES_BUTTON = "ManageSuppliesButton";

        /// <summary>
        /// The button and the tile are reported separately so they can be segmented.
        /// </summary>
        public const string INSTANT_INK_BUTTON = "InstantInkButton";
        public const string INSTANT_INK_TILE = "InstantInkTile";
        public const string INSTANT_INK_SEE_PROMO_CODE = "InstantInkSeePromoCode";
        public const string INSTANT_INK_LEARN_MORE = "InstantInkLearnMore";
        public const string INSTANT_INK_WEBSITE = "InstantInkWebsite";

        /// <summary>
        /// Tracked separately from MNS_GET_SUPPLIES_TILE.
        /// </summary>
        public const string HP_MNS_TILE = "HpMnsTile";
        public const string MNS_GET_SUPPLIES_TILE = "MnsGetSuppliesTile";

        /// <summary>
        /// Differs from INSTANT_INK_TILE by its prefix, so the two are counted as separate
        /// controls.
        /// </summary>
        public const string HP_INSTANT_INK_TILE = "HpInstantInkTile";
    }
}
