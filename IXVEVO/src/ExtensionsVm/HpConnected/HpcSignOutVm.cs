/*
 * Signs the user out of the connected service. It calls Logout on the active logon service, then
 * saves a "signout" onboarding setting so that a later onboarding flow skips sign-in. Next it
 * reports the outcome to the tracker and clears the cloud ID of the selected device. Initialize
 * does nothing.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage.Credentials;
using IXVEVO.OwsCommunication;
using IXVEVO.CoreVm;
using Newtonsoft.Json.Linq;

namespace IXVEVO.ExtensionsVm.HpConnected
{
    public class HpcSignOutVm : BindableBase
    {
        private readonly IDeviceManager _deviceManager;
        private readonly ContentCommonHelper _helper;

        public HpcSignOutVm(IDeviceManager deviceManager, ContentCommonHelper commonHelper)
        {
            _deviceManager = deviceManager;
            _helper = commonHelper;
            
        }

        public void Initialize()
        {
        }

        public async Task LogOutHpcUser()
        {
            _deviceManager.Logger.LogEnter();

            // With no active logon service the method returns at once, so the flag save, tracking
            // and cloud ID clearing are all skipped.
            var service = LogonServiceActive.Instance as ILogonService;
            if (service == null)
            {
                return;
            }

            _deviceManager.Logger.LogInfo(LogLevel.Verbose, "hpconnected calling Logout");
            await service.Logout();
            _deviceManager.Logger.LogInfo(LogLevel.Verbose, "hpconnected Logout done");

            //If log out failed, maybe new token is not yet updated, but we still want to
            //save the user signed out flag
            await SaveUserSignedOutFlag();

            if (TrackerSingleton.Instance != null)
            {
                // Logout is counted as successful only when the access code is null afterwards.
                var isLoggedOut = LogonServiceActive.Instance.AccessCode == null;
                GenericTaskResult result = isLoggedOut ? GenericTaskResult.success : GenericTaskResult.error;

                // A default flow name is set only when none has been recorded, so an existing flow
                // is kept.
                if (TrackerSingleton.Instance.AppFlow == null) {
                  TrackerSingleton.Instance.AppFlow = "/HpConnected/HpcSignOut";
                }
                await TrackerSingleton.Instance.TrackHpcLogin(result, LoginAction.Logout,
                    LoginMethod.Manual, null).ConfigureAwait(false);
                // Waits for queued tracking events to be sent, with the given limit, before
                // logging the result.
                await TrackerSingleton.Instance.PdsmqApi.FlushAsync(10000);
                _deviceManager.Logger.LogInfo(LogLevel.MethodVerbose, () => $"TrackHpcLogin {result}  flow:{TrackerSingleton.Instance.AppFlow}");
            }

            //SMUC-13528 always clear cloud ID from current device
            var deviceVm = _deviceManager?.SelectedItem as SmartAppDeviceDataContract;
            // The cloud ID is cleared whatever the logout or tracking result was.
            if (deviceVm != null)
            {
                deviceVm.PrinterCloudId = null;
            }
            _deviceManager.Logger.LogExit();
        }

        //Save this flag to indicate that user's already signed out of hpconnected 
        //next time when taken to onboarding setup page, it will skip sign-in
        private async Task SaveUserSignedOutFlag()
        {
            _deviceManager?.Logger?.LogEnter();

            //for UserSignOut we use OwsOnboardingTypeNeeded
            if (_helper != null)
            {
                _deviceManager.Logger?.LogInfo(LogLevel.Verbose, () => "SaveAppSetting OwsOnboardingTypeNeeded to signout");
                // A failed save is only logged and not raised, so the sign-out continues.
                if (!await _helper.SaveSetting(AppSettingConstants.OwsOnboardingTypeNeeded, OwsSetupOnboardingType.signout.ToString()))
                {
                    _deviceManager?.Logger?.LogError(() => $"Failed to save app settings for {AppSettingConstants.OwsOnboardingTypeNeeded} ");
                }
            }
            else
            {
                _deviceManager?.Logger?.LogError("Failed _appSettings is null");
            }

            _deviceManager?.Logger?.LogExit();
        }
    }
}
