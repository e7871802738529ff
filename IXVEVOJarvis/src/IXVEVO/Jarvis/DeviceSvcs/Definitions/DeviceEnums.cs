/*
 * Enumerations for the states a printer reports: feature support, cloud registration and why it
 * failed, Instant Ink capability and offer status, and the cloud platform kind. The first member
 * of each enum is its zero value, so a field that was never set reads as that member.
 */
namespace IXVEVO.Jarvis.DeviceSvcs.Definitions
{
    /// <summary>
    /// Whether a printer supports a feature; None until it was asked.
    /// </summary>
    public enum SupportState
    {
        None,
        NotSupported,
        Unsupported,
        Supported,
        IsSupported,
        Enabled,
        Disabled,
        /// <summary>
        /// Differs from Enabled only in case, so a case-sensitive name match treats the two
        /// spellings as separate members.
        /// </summary>
        enabled,
    }

    public enum EPrintRegistrationState
    {
        None,
        Unknown,
        /// <summary>
        /// Differs from Unknown only in case; the same holds as for enabled above.
        /// </summary>
        unknown,
        Registered,
        Deregistered,
        RegistrationExpired,
    }

    public enum RegistrationStateReasonEnum
    {
        None,
        DeviceOffline,
        InsufficientAuthorization,
        ServerError,
        Other,
    }

    public enum InstantInkCapability
    {
        NotCapable,
        Capable,
        CapableOnOobe,
        CapableNoPromo,
    }

    public enum InstantInkOfferStatusEnum
    {
        NONE,
        NotSet,
        Undefined,
        Unknown,
        MayBeEligible,
        Accepted,
        Declined,
        Override,
        SuppressOOBEEligibilityPrompt,
    }

    public enum PlatformIdentifierEnum
    {
        unknown,
        blazer,
        CloudIPP,
    }
}
