/*
 * Reacts to login state changes for the main page and loads the recent device list for the current
 * tenancy. LoginChangedHandler runs each event under _loginLock and first uses any error to set
 * the user-removed or token-expired flags. It then branches on the event type. Sign-in records the
 * tenant, reports tenant changes to tracking and calls TenancyChangedHandler. Sign-out clears
 * cached tenant, token and tile data, stops the sync loop and resets the device's cloud
 * capabilities. Abort reports a logout to tracking. SetRecentDevices loads devices for a cached
 * tenancy id, then refreshes the recent list on the UI thread.
 */
using System;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using DryIoc;

using IXVEVO.Jarvis.Http;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.SwaggerSvcs;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.DeviceSvcs;

using IXVEVO.SmartAppVm;


using IXVEVO.OwsCommunication;
using IXVEVO.OwsCommunication.Abstractions;

using IXVEVO.AppTracking.Abstractions;

using IXVEVO.ExtensionViewModels.CommonUi;

using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Logger;
using IXVEVO.CoreVm;
using IXVEVO.DynamicSupplyTiles;
using IXVEVO.Jarvis.Storage;
using IXVEVO.OwsCommunication.SyncLoop;

namespace IXVEVO.ExtensionsVm.MainPage
{
    public partial class MainPageViewModel : MainPageViewModelCommon
    {
        /// <summary>
        /// Returns at once, without logging or locking, when there is no active logon service or
        /// connected service; otherwise the body holds _loginLock so that overlapping login events
        /// are handled one at a time.
        /// </summary>
        async Task LoginChangedHandler(LoginChangedEventArgs e)
        {
            if (LogonServiceActive.Instance == null || _connectedService == null)
                return;
            _logHelper?.LogEnter($"|Thr:{Environment.CurrentManagedThreadId}|");
            // Taken before waiting on the lock, so the timing logged at the end includes any time
            // spent waiting for an earlier event to finish.
            var startTicks = DateTime.Now.Ticks;
            using (var releaser = await _loginLock.LockAsync())
            {
                _logHelper?.LogInfo(LogLevel.Info, () =>
                {
                    return $"|Thr:{Environment.CurrentManagedThreadId}|LoginResult t:{e?.Type} p:{e?.PrevState} errorCode:{e?.Error?.ErrorCode.ToString()}";
                });
                
                //is it a user removed error?
                if(e?.Error != null)
                {
                    // Recomputed only when the event carries an error. The session-expired check
                    // runs only if the user was not removed, so one error sets at most one of the
                    // two flags.
                    UserWasInvalidated = UserOrgHelper.IsUserRemovedFromTenancy(e.Error, _logHelper);
                    if(!UserWasInvalidated && UserOrgHelper.IsSessionExpiredFromTenancy(e.Error, _logHelper))
                    {
                        TokenWasInvalidated = true;
                    }
                }
                
                if (e.Type == LoginChangedEventArgs.LoginChangeType.SignedIn)
                {
					// Fetched only while no result is cached; the sign-out branch sets it back to
					// null, so the next sign-in fetches it again.
					if(DynamicSupplyTileResult == null)
						DynamicSupplyTileResult = await GetDynamicTile(_theContainer.Resolve<IHttpProvider>(), _theContainer.Resolve<ISystemInfo>());
					
                    var cTenancy = LogonServiceActive.Instance?.CurrentTenancy;
                    _logHelper?.LogInfo(LogLevel.Info, $" cTenancy:{(cTenancy == null ? "null" : "not null")} cTenancyId:{cTenancy?.OrgId}");
                    // A sign-in without an org id returns here in every case, so tenant ids, flags
                    // and handlers below stay untouched. The user is treated as removed and logged
                    // out only when the previous state was Declined, Error or Abort.
                    if (string.IsNullOrEmpty(cTenancy?.OrgId))
                    {
                        if (e.PrevState == LoginChangedEventArgs.LoginChangeType.Declined || e.PrevState == LoginChangedEventArgs.LoginChangeType.Error ||
                            e.PrevState == LoginChangedEventArgs.LoginChangeType.Abort)
                        {
                            _logHelper?.LogInfo(LogLevel.Info, () => { return "tenantless Id (in new tenancy), log user out and show userRemoved dialog"; });
                            UserWasInvalidated = true;
                            LogonServiceActive.Instance.Logout();
                        }
                        return;
                    }
                    // Keeps the old tenant for the change check further down. With "A" logged in
                    // and a sign-in to "B", _prevTenantId becomes "A" and _loggedInTenantId
                    // becomes "B", so TenancyChangedHandler runs; a repeated sign-in to "B" skips
                    // it.
                    _prevTenantId = _loggedInTenantId;
                    _loggedInTenantId = cTenancy?.OrgId;
					
					//Reset our user invalidation flags
					if(UserWasInvalidated)
						UserWasInvalidated = false;
					
					if(TokenWasInvalidated)
						TokenWasInvalidated = false;

                    // _lastSentTenantId is not cleared on sign-out, unlike _loggedInTenantId.
                    // Signing out of "B" and back into "B" therefore runs TenancyChangedHandler
                    // (null differs from "B") but sends no second tracking event.
                    if (_lastSentTenantId != _loggedInTenantId && TrackerSingleton.Instance != null)
                    {
                       _logHelper?.LogInfo(LogLevel.Info, "Logging LocalContext");
                        foreach (var keyValuePair in TrackerSingleton.Instance.LocalContext)
                        {
                           _logHelper?.LogInfo(LogLevel.Info, () => { return "Key=" + keyValuePair.Key + ",Value=" + keyValuePair.Value + " "; });
                        }
                        // TenantId is written into the shared context before the event is sent, so
                        // the SignIn_TenantIDChanged event carries the new tenant.
                        TrackerSingleton.Instance.LocalContext["TenantId"] = _loggedInTenantId;
                        await TrackerSingleton.Instance.PdsmqApi.ButtonClickedAsync(TrackerSingleton.Instance.AppFlow, null, ThisPageId.ToString(), null,
                            "SignIn_TenantIDChanged", TrackerSingleton.Instance.LocalContext);
                        _lastSentTenantId = _loggedInTenantId;
                    }
                    //first clear prior user tenant info regardless of state then setup with new one
                    if (cTenancy != null)
                    {
                        var userOrg = new UserOrg(cTenancy);

                        // Set only when a tenancy exists; otherwise the previous value is kept.
                        _loggedInOrgIsPersonalType = CoreVm.OrgType.Personal == userOrg?.TypeOfOrg;
                    }

                    // The stored token is replaced only when the event says the access code
                    // changed.
                    if (e.AccessCodeChanged)
                        _lastToken = e.AccessCode;

                    // The onboarding handler is wired only if the container yields a communication
                    // service.
                    var owsCommunication = _theContainer.Resolve<IOwsCommunication>();
                    if (owsCommunication != null)
                    {
                        // In case this handler was added before, remove the existing handler and then re-add it
                        owsCommunication.OnUserOnboardingCompleted -= new OwsCommunications.UserOnboardingCompletedEventHandler(OwsCommunication_OnUserOnboardingCompleted);
                        owsCommunication.OnUserOnboardingCompleted += new OwsCommunications.UserOnboardingCompletedEventHandler(OwsCommunication_OnUserOnboardingCompleted);
                    }

                    if (_prevTenantId != _loggedInTenantId)
                    {
                        TenancyChangedHandler();
                    }
                    cTenancy = null;
                }
                else if (e.Type == LoginChangedEventArgs.LoginChangeType.SignedOut)
                {
                    // Clearing the tenant id here makes the next sign-in see a tenant change, even
                    // into the same tenant.
                    DynamicSupplyTileResult = null;
                    _loggedInTenantId = null;
                    _logHelper?.LogInfo(LogLevel.Verbose, () => { return $"|Thr:{Environment.CurrentManagedThreadId}|LoginResult - user signed out"; });
                    _lastToken = null;
                    // The sync loop is stopped on the UI thread; the lambda returns a completed
                    // task because the stop call itself is synchronous.
                    await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                    {
                        SyncLoopCoordinator.GetInstance().Stop();
                        return Task.CompletedTask;
                    });

                    // if the device is still claimed, must disable the device
                    if (DeviceViewModel != null && DeviceViewModel.DeviceModel != null)
                    {
                        // UpdateIsClaimedPrinter reports the printer through the callback. When it
                        // returns false, the remote printer is detached, every cloud and smart
                        // capability flag is cleared and the security result is set to
                        // UnknownReason.
                        var claimedPrinter = null as Jarvis.DeviceSvcs.HpConnected.ConnectedRemotePrinter;
                        if (!await _deviceManager.UpdateIsClaimedPrinter(DeviceViewModel?.DeviceModel,
                            value => claimedPrinter = value))
                        {
                            DeviceViewModel.RemotePrinter = null;
                            if (DeviceViewModel?.DeviceModel != null)
                            {
                                DeviceViewModel.DeviceModel.IsRemotePrinter = false;
                                DeviceViewModel.DeviceModel.IsClaimedPrinter = false;
                                DeviceViewModel.DeviceModel.IsCloudPullEnabled = false;
                                DeviceViewModel.DeviceModel.IsCloudPullSettable = false;
                                DeviceViewModel.DeviceModel.IsCloudPullSupported = false;
                                DeviceViewModel.DeviceModel.IsCloudPushSupported = false;
                                DeviceViewModel.DeviceModel.IsSmartDriverSupported = false;
                                DeviceViewModel.DeviceModel.IsSmartSecuritySupported = false;
                                DeviceViewModel.DeviceModel.SecuritySettingsResult = Jarvis.DeviceSvcs.Definitions.SecurityAssessmentResult.UnknownReason;
                            }
                        }
                    }

                    // Recents are updated and then user cleanup runs, each awaited in turn while
                    // the lock is still held.
                    await UpdateRecentsOnLogOut();
                    await CleanupUserLoggedOut();
                }
                else if (e.Type == LoginChangedEventArgs.LoginChangeType.Abort && TrackerSingleton.Instance != null)
                {
                    // Sets AppFlow to HpcSignOut and reports an automatic logout, then flushes
                    // queued tracking events.
                    const string PageName = "HpConnected";
                    const string ActionName = "HpcSignOut";
                    TrackerSingleton.Instance.AppFlow = ActionName;

                    // Success means the logon service no longer holds an access code; if a code
                    // remains, the logout is reported as an error.
                    var genericResult = LogonServiceActive.Instance.AccessCode == null ? GenericTaskResult.success : GenericTaskResult.error;
                    // With ConfigureAwait(false), the flush and log that follow may continue off
                    // the original context, still inside the lock.
                    await TrackerSingleton.Instance.TrackHpcLogin(genericResult, LoginAction.Logout, LoginMethod.Auto, "/" + PageName + "/" + ActionName).ConfigureAwait(false);
                    await TrackerSingleton.Instance.PdsmqApi.FlushAsync();
                    _logHelper?.LogInfo(LogLevel.Verbose, () => { return $"Logging complete for {ActionName} - returned {genericResult}"; });
                }
            }
            // Elapsed time is measured from startTicks, taken before the lock was awaited.
            _logHelper?.LogTiming(() =>
            $"|Thr:{Environment.CurrentManagedThreadId}|LoginChangedHandler local done at ", startTicks);
            _logHelper?.LogExit(() => $"|Thr:{Environment.CurrentManagedThreadId}|");

        }

        async Task SetRecentDevices()
        {
            if (LogonServiceActive.Instance != null)
            {
                var isPersonal = false;
                // The tenancy id is looked up only once and then cached. isPersonal is filled on
                // every call, including those that reuse the cached id.
                if (string.IsNullOrEmpty(_tenancyId))
                {
                    _tenancyId = GetTenancyId(false, value => { isPersonal = value; });
                }
                else
                {
                    // Called only so that the callback fills isPersonal; the returned id is
                    // discarded in favour of the cached one.
                    GetTenancyId(false, value => { isPersonal = value; });
                }
                _logHelper?.LogInfo(LogLevel.Debug, () => { return $"|Thr:{Environment.CurrentManagedThreadId}| calling LoadApplicationDevices with tenancyId:{_tenancyId} isPersonal:{isPersonal}"; });
                // The tenancy id and personal flag select which devices are loaded; _bAll is
                // passed through unchanged.
                await _deviceManager.LoadApplicationDevicesAsync(true, _bAll, _tenancyId, isPersonal);
                // Timing here and below is measured from _startTime, not from the start of this
                // call.
                _logHelper?.LogTiming(() => $"SetRecentDevices |Thr:{Environment.CurrentManagedThreadId}| LoadApplicationDevicesAsync local done at:", _startTime);
                // With no synchronization context, the list update is marshalled to the UI thread;
                // otherwise it runs directly in the current context.
                if (SynchronizationContext.Current == null)
                {
                    await AsyncUiContext.Default.ExecuteOnUiThread(async () => await UpdateRecentDeviceList());
                }
                else
                    await UpdateRecentDeviceList();
                _logHelper?.LogTiming(() => $"SetRecentDevices |Thr:{Environment.CurrentManagedThreadId}| UpdateRecentDeviceList local done at:", _startTime);
            }
            else
            {
                _logHelper.LogInfo(LogLevel.Info, "LogonServiceActive Instance is null");
            }
        }

        /// <summary>
        /// Completes at once without using deviceVm.
        /// </summary>
        async Task RefreshAfterWarming(DeviceVm deviceVm)
        {
            await Task.CompletedTask;
            return;
        }
    }
}
