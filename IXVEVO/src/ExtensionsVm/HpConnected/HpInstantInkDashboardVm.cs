/*
 * View model that finds the web dashboard address for the selected printer, exposes it through
 * NavigateUri, and falls back to opening an external page and going back when no address is found.
 * The caller must first construct it, then call SetAdditionalParameters with a dictionary holding
 * a non-empty "Uri", and only then await Initialize. Initialize raises WaitingForData while it
 * works and asks CheckIfPrinterIsClaimedByUser whether the signed-in user owns the printer. Only
 * if that returns true does it request the dashboard address. The claim check refreshes the
 * sign-in token and, depending on the printer's platform, either searches the cloud printer list
 * for the serial number or refreshes the device manager's claimed-printer data.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.DeviceSvcs.HpConnected;
using System.Collections.Generic;
using IXVEVO.CoreVm;
using IXVEVO.HpConnected;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;

namespace IXVEVO.ExtensionsVm.HpConnected
{
    public class HpInstantInkDashboardVm : BindableBase
    {
        /// <summary>
        /// Busy flag: set to true at the start of Initialize and cleared once all lookups are done,
        /// before any fallback runs.
        /// </summary>
        private bool _waitingForData;
        private Uri _navigateuri;
        /// <summary>
        /// Base address taken from the "Uri" entry; it is used only to build the learn-more link in
        /// the fallback path.
        /// </summary>
        private string _baseInstantInkUri;

        private ILogonService _logonService;
        private IHpcInstantInk _hpcInstantInk;
        private IHPLauncher _launcher;
        private IShellTitleBar _shellTitleBar;
        private readonly IHPSystemUtilities _hpSystemUtilities;
        private readonly ILogHelper _logHelper;
        private IDeviceManager _deviceManager;
        private IDeviceVm _currentDeviceVm;

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        public Uri NavigateUri
        {
            get { return _navigateuri; }
            set { SetProperty(ref _navigateuri, value); }
        }

        /// <summary>
        /// Only deviceManager is checked here; logHelper is used with null-conditional calls, and
        /// launcher and hpcInstantInk are tested before the fallback launch.
        /// </summary>
        public HpInstantInkDashboardVm(IDeviceManager deviceManager, IHpcInstantInk hpcInstantInk, IHPSystemUtilities 
            hpSystemUtilities, IHPLauncher launcher, ILogHelper logHelper) : 
            base(PageId.HpInstantInkDashboard, PageId.PrinterInfoMaster)
        {
            _logHelper = logHelper;
            _deviceManager = deviceManager;
            if (_deviceManager == null)
            {
                throw new NullReferenceException("_deviceManager");
            }
            _hpcInstantInk = hpcInstantInk;
            _hpSystemUtilities = hpSystemUtilities;
          
           
            _launcher = launcher;
        }

        /// <summary>
        /// An address stored by an earlier call is kept when the dictionary is null or has no "Uri"
        /// key; the method throws only when the stored address ends up null or empty, including
        /// when the key maps to "".
        /// </summary>
        public void SetAdditionalParameters(IShellTitleBar shellTitleBar, IDeviceVm currentDeviceVm, IDictionary<string, string> dictionary)
        {
            if (dictionary != null && dictionary.ContainsKey("Uri"))
            {
                _baseInstantInkUri = dictionary["Uri"];
            }

            if (string.IsNullOrEmpty(_baseInstantInkUri))
            {
                throw new NullReferenceException(
                    string.Format("HpInstantInkDashboardVm base instantink uri in {0}", "args"));
            }

            // These are assigned only after the address check passes, so a call that throws leaves
            // the previous title bar and device unchanged.
            _shellTitleBar = shellTitleBar;
            _currentDeviceVm = currentDeviceVm;
        }

        /// <summary>
        /// Success needs three things: the printer is claimed, an access code exists, and the
        /// dashboard call returns a non-empty string. For example, a claimed printer whose
        /// dashboard call returns "" still leads to the learn-more launch and a back navigation.
        /// </summary>
        public async Task Initialize()
        {
            _logHelper?.LogInfo(LogLevel.MethodEntryExit, nameof(HpInstantInkDashboardVm) + "::Initialize");
            WaitingForData = true;
            var success = false;

            if (LogonServiceActive.Instance != null)
            {
                // The claim check runs first because it refreshes the token; AccessCode is read
                // only afterwards.
                if (await CheckIfPrinterIsClaimedByUser() && LogonServiceActive.Instance.AccessCode != null)
                {
                    string ret = await _hpcInstantInk.GetInstantInkDashboard(LogonServiceActive.Instance.GetCurrentAuthorization());
                    if (!string.IsNullOrEmpty(ret))
                    {
                        _logHelper?.LogInfo(LogLevel.MethodEntryExit, nameof(HpInstantInkDashboardVm) + "::Initialize NavigateUri is " + ret);
                        NavigateUri = new Uri(ret);
                        success = true;
                    }
                }
            }

            // Cleared before the fallback, so the busy state ends even when the page navigates
            // away.
            WaitingForData = false;

            if (!success)
            {
                _logHelper?.LogInfo(LogLevel.MethodEntryExit, nameof(HpInstantInkDashboardVm) + "::Initialize NavigateUri is empty");
                if (_hpcInstantInk != null && _launcher != null)
                {
                    _launcher.Launch(_hpcInstantInk.GetLearnMoreUri(_baseInstantInkUri, false, true));
                }
                // GoBack does nothing if SetAdditionalParameters never supplied a title bar.
                GoBack();
            }
        }

        public void GoBack()
        {
            _shellTitleBar?.GoBack();
        }

        private void OnBack_Click(PageId pageType)
        {
            _shellTitleBar?.RemoveBackEventhandler(OnBack_Click);
        }

        /// <summary>
        /// Returns true only when the user is signed in, a device model is present and one of the
        /// two claim lookups confirms ownership; every other path returns false.
        /// </summary>
        private async Task<bool> CheckIfPrinterIsClaimedByUser()
        {
            _logHelper?.LogEnter();
            bool printerIsClaimedByUser = false;

            if (LogonServiceActive.Instance != null)
            {
                List<TokenLifetimeRequirement> myLifetimeRequirements = new List<TokenLifetimeRequirement>();
                // A single ShouldRefresh requirement is passed, and FetchToken's boolean result is
                // treated as whether a user is signed in.
                myLifetimeRequirements.Add(new TokenLifetimeRequirement(TokenLifetimeRequirementType.ShouldRefresh, 0));
                bool currentUserIsSignedIn = await IXVEVO.Jarvis.Auth.LogonServiceActive.Instance.FetchToken(
                    myLifetimeRequirements, false, IXVEVO.Jarvis.Auth.LogonServiceActive.Instance.CurrentTenancy?.OrgId);
                if (!currentUserIsSignedIn)
                {
                    _logHelper?.LogError("!!SigninUser turned off !! for Fall20, feature should be hidden or go to UserOnboarding ");
                }

                if (currentUserIsSignedIn && _currentDeviceVm != null && _currentDeviceVm.DeviceModel != null)
                {
                    // Cloud IPP printers are checked against the cloud printer list, and all other
                    // printers through the device manager's claimed-printer update.
                    if (_currentDeviceVm.DeviceModel.PlatformIdSpecified && _currentDeviceVm.DeviceModel.PlatformId == PlatformIdentifierEnum.CloudIPP)
                    {
                        var xml = await _deviceManager.ConnectedService.GetCloudPrinters(LogonServiceActive.Instance);
                        if (!string.IsNullOrEmpty(xml) && !string.IsNullOrEmpty(_currentDeviceVm.DeviceModel.SerialNumber))
                        {
                            // This is a plain substring search of the returned text: if serial
                            // "ABC" appears anywhere in it, the printer counts as claimed. A miss
                            // never sets IsClaimedPrinter to false.
                            var isClaimed = xml.Contains(_currentDeviceVm.DeviceModel.SerialNumber);
                            if (isClaimed)
                            {
                                _currentDeviceVm.DeviceModel.IsClaimedPrinter = true;
                                _logHelper?.LogExit(() => $"isClaimed (Gen1 cloud printer):{isClaimed}");
                                printerIsClaimedByUser = isClaimed;
                            }
                        }
                    }
                    else
                    {
                        ConnectedRemotePrinter connectedPrinter = null;
                        if (_deviceManager.ConnectedService != null && _currentDeviceVm.DeviceModel != null)
                        {
                            //execute to update the IsClaimed flags
                            await _deviceManager.ConnectedService.GetAuthorizedClaimedPrinters(LogonServiceActive.Instance);

                            // The callback captures the matching remote printer; a true result
                            // means the model was updated and is treated as claimed.
                            var updated = await _deviceManager.UpdateIsClaimedPrinter(
                                _currentDeviceVm.DeviceModel,
                                (value) => { connectedPrinter = value; }
                            );
                            if (updated)
                            {
                                //update the cloud printer ID and claimed status
                                if (connectedPrinter != null && _currentDeviceVm.DeviceModel != null)
                                {
                                    // Copies the remote printer's data onto the device model, only
                                    // when the callback supplied one.
                                    _deviceManager.UpdateDdcFromRemotePrinter(_currentDeviceVm.DeviceModel, connectedPrinter);
                                }
                                printerIsClaimedByUser = true;
                            }
                        }
                    }
                }
            }

            _logHelper?.LogExit(() => $"ret {printerIsClaimedByUser}");
            return printerIsClaimedByUser;
        }
    }
}
