/*
 * Shared string constants for app tracking, including the fallback for unknown values and labels
 * for function groups and menus.
 */
namespace IXVEVO.AppTracking.Abstractions
{
  public static class AppConstant
  {
    public const string APP_ORG_NAME = "cscr";
    public const string APP_CODE_NAME = "gotham";
    public const string APP_NAME_PREFIX = "AioRemote";
    public const string UNKNOWN = "unknown";
    public const string GROUP_FUNCTIONS = "GroupFunctions";
    public const string MENU = "Menu";
  }
}
