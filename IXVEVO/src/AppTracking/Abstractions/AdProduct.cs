namespace IXVEVO.AppTracking.Abstractions
{
    /*
    Product: The product is the capability that the user has completed as a result of the action. Normally one action per partner, 
    it should be in a cohesive family of interaction/actions. Here is the list of acceptable product strings that should be used. 
    In situations where multiple email domains for the same product is used, then use that hostname to differentiate instead of the 
    Partner.
        Unknown: Identifies the product where the app is used, and only in situations where the app cannot correctly assess the product-related promotion at specific times (example: only if the product_id is empty). All else should only be one of these product.
        Supplies: account_name, product_id and product_type are used to correctly associate the user with the appropriate supply policy.
        InstantInk: e.g. account_name can enable the opportunity for the user to receive a deep link into the product experience with the logged in ID.
        VirtualAlert: product_serial_number should be unique enough to identify installation so an authenticated user can receive deep link to specific device.
        Mns: e.g. MNS email communications may identify the specific email recipient and also the specific device the recipient customer owns.
    */
    public static class AdProduct
    {
        /// <summary>
        /// Use only when the product cannot be determined, as the note above says.
        /// </summary>
        public const string UNKNOWN = "Unknown";
        /// <summary>
        /// Product values must come from the list above; the strings are matched exactly.
        /// </summary>
        public const string SUPPLIES = "Supplies";
        public const string INSTANT_INK = "InstantInk";
        public const string VIRTUAL_ALERT = "VirtualAlert";
        public const string MNS = "Mns";
    }
}
