namespace IXVEVO.ExtensionsVm.HpConnected
{
    /// <summary>
    /// Names of the app settings that ContentCommonHelper keeps.
    /// </summary>
    public static class AppSettingConstants
    {
        public const string OwsOnboardingTypeNeeded = "OwsOnboardingTypeNeeded";
    }
}
