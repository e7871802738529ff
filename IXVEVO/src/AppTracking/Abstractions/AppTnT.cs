/*
 * Declares the telemetry tracker contract and the enums passed to it or kept alongside it.
 * ITracker carries session state that callers read and set, such as the app flow, device model
 * name, a local context dictionary, and opt-in, pause, login and tile-tracking flags. Alongside
 * that state it has Initialize, which takes a Pdsmq.Api, and async calls that track login and
 * driver install or return a deployed id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;



namespace IXVEVO.AppTracking.Abstractions
{
  public interface ITracker
  {
    Pdsmq.Api PdsmqApi { get; }

    string AppFlow { get; set; }

    string AppDeviceModelName { get; set; }

    IDictionary<string, string> LocalContext { get; }

    bool IsOptin { get; set; }

    bool IsTempPauseSet { get; set; }

    bool IsHpcUserLogIn { get; set; }

    bool ShouldTrackDisplayedTiles { get; set; }

    void Initialize(Pdsmq.Api api);

    Task TrackHpcLogin(GenericTaskResult loginResult, LoginAction loginAction, LoginMethod loginMethod, string appFlow = null);

    Task TrackDriverInstall(string result, string duration, IDictionary<string, string> installDetails,
      bool driverUpdate = false);

    Task<string> GetAppDeployedUuid();

    string ToBiid(Guid guid);
  }

  public enum SyncMode
  {
    // Used in track login trackUserLogin
    // for gen_desktop/gen_mobile apps
    SyncEnabled,    // sync_mode_enabled_in_HPConnected = true
    SyncDisabled,   // sync_mode_enabled_in_HPConnected = false
                    // for cscr_gotham or gen_gotham apps
    SyncedOn,       // on
    SyncedOff,      // off
  }

  public enum LoginMethod
  {
    Manual,
    Auto,
  }

  public enum LoginAction
  {
    Login,
    Logout,
  }

  /// <summary>
  /// Member names are lowercase with error_ prefixes, and ToString on a value gives that exact
  /// text, e.g. error_Canceled, so renaming a member changes any text made from it.
  /// </summary>
  public enum GenericTaskResult
  {
    error,
    success,
    error_Canceled,
    error_Skipped,
    error_NoRecentLoggedInCredential,
    error_NotFound,
    unknown,
  }

  public enum ConnectType
  {
    unknown,
    usb,
    network,
    bluetooth,
  }

  public enum ConnectMethod
  {
    unknown,
    usb,
    ethernet,
    already_on_network,
    auto_wireless_connect,
    usb_setup_of_wireless,
    frontpanel_setup_of_wireless,
    press_wireless_button,
    wifi_direct,
    usb_plus_wifi,
    usb_to_wifi,
    beaconing_awc,
    beaconing_awc_error,
    no_frontPanel_usb,
    usb_setup_of_wireless_error,
    usb_to_wifi_error,
  }

  public enum InstallDetails
  {
    duration,
    launch_from,
    network_category,
    message,
    result,
    action,
    cumulative_state
  }

  public enum AppLaunchType
  {
    /// <summary>
    /// Numbering starts at 1, so the members run from 1 to 7 and default(AppLaunchType), which is
    /// 0, matches no named member.
    /// </summary>
    UnknownLaunch = 1,

    ManualLaunch,

    // launch via windows notification toast
    ToastLaunch,

    ProtocolDxpLaunch,

    Protocol123HpDotComLaunch,

    ProtocolSmallvilleSwSetupLaunch,

    Protocol123HpDotComOobeLaunch,
  }
}
