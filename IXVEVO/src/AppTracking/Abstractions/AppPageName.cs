/*
 * Page and screen names kept as fixed strings, so every caller spells a page the same way. Each
 * value is const, so it is copied into the code that uses it at compile time, and changing one
 * means rebuilding every assembly that refers to it.
 */
namespace IXVEVO.AppTracking.Abstractions
{
  public static class AppPageName
  {
    public const string DISCLAIMER_PAGE = "DisclaimerPage";
    public const string ACTION_CENTER_PAGE = "ActionCenterPage";
    public const string ACTION_CENTER_MD_PAGE = "ActionCenterMDPage";
    public const string HP_INSTANT_INK_PROMOTION_PAGE = "HPInstantInkPromotionPage";
    public const string HP_INSTANT_INK_INTRO_PAGE = "HpInstantInkIntroPage";
    public const string MAIN_PAGE = "MainPage";
    public const string SUPPLY_DETAIL_PAGE = "SupplyDetailPage";
    public const string SMART_TASKS_AWARENESS = "SmartTasksAwareness";
    public const string MOBILE_FAX_AWARENESS = "MobileFaxAwareness";
    public const string PRINT_ANYWHERE_AWARENESS = "PrintAnywhereAwareness";
    public const string POTG_AWARENESS = "PrintOnTheGoAwareness";
    public const string POTG_SHAREDAWARENESS = "PrintOnTheGoSharedAwareness";
    public const string SMARTDRIVER_AWARENESS = "SmartDriverAwareness";
    public const string OOBE_SETUP = "OobeSetup";
    public const string FW_UPDATE_NEEDED_DIALOG = "FWUpdateNeededDialog";
    public const string APP_UPDATE_NEEDED_DIALOG = "AppUpdateNeededDialog";
    public const string WELCOME_PAGE = "WelcomePage";
    public const string EXTRACT_TEXT_SCREEN = "ExtractTextScreen";
    public const string EXTRACT_TEXT_NOT_DETECTED_SCREEN = "ExtractTextNotDetectedScreen";
    public const string DOWNLOAD_NEW_LANGUAGE_SCREEN = "DownloadNewLanguageScreen";
    /// <summary>
    /// Unlike the entry above, this value has no Screen suffix.
    /// </summary>
    public const string DOWNLOAD_NEW_LANGUAGE_FAILED_SCREEN = "DownloadNewLanguageFailed";
    /// <summary>
    /// The value does not follow the constant's name: code that reads the string sees
    /// ThermometerScreen, not anything spelled from AWCBLE_SETUP.
    /// </summary>
    public const string AWCBLE_SETUP = "ThermometerScreen";
    /// <summary>
    /// This constant is also spelled differently from its value, which is TntCrrFailure.
    /// </summary>
    public const string TNTFailure = "TntCrrFailure";
    public const string DEVICE_PICKER = "DevicePicker";
  }
}
