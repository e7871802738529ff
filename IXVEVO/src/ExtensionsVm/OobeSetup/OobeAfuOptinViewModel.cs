/*
 * Reads the printer's automatic firmware update settings into OptedIn and Notify, and writes the
 * user's choice back through the device manager's operation service. FirstTimeInit must run before
 * Initialize or ApplyAfuOptinSetting, because both read the set-up helper it stores.
 * WaitingForData is true while each device call runs. A failed read raises ShowNonIccFail and a
 * failed write raises ShowLostConnectionError; PrinterFailureHandler clears the flag after the
 * user answers the dialog. Set-up moves on to the next page only after a successful write.
 */
using System;
using System.Threading.Tasks;

using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// View model for the automatic firmware update step of setup: reads the printer's update
    /// configuration and writes the user's choice (update by itself, or only check and notify).
    /// </summary>
    public class OobeAfuOptinViewModel : CancelPageViewModel
    {
        private OobeExtCommandEventArgs _oobeArgs;
        private IOobeSetupHelper _oobeSetupHelper;
        private readonly IDeviceManager _deviceManager;
        private readonly ILogHelper _logger;
        private bool _waitingForData;
        private bool _optedIn;
        private bool _notify;
        /// <summary>
        /// Set when Initialize cannot read the update configuration; cleared by
        /// PrinterFailureHandler when isLostConnection is false.
        /// </summary>
        private bool _showNonIccFail;
        /// <summary>
        /// Set when ApplyAfuOptinSetting cannot write the choice; cleared by PrinterFailureHandler
        /// when isLostConnection is true.
        /// </summary>
        private bool _showLostConnectionError;

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value); }
        }

        public bool OptedIn
        {
            get { return _optedIn; }
            set { SetProperty(ref _optedIn, value); }
        }

        public bool Notify
        {
            get { return _notify; }
            set { SetProperty(ref _notify, value); }
        }

        public bool ShowNonIccFail
        {
            get { return _showNonIccFail; }
            set { SetProperty(ref _showNonIccFail, value); }
        }

        public bool ShowLostConnectionError
        {
            get { return _showLostConnectionError; }
            set { SetProperty(ref _showLostConnectionError, value); }
        }

        /// <summary>
        /// True when the printer's automatic check setting could not be read, so the notify choice cannot be offered.
        /// </summary>
        public bool ShouldDisableNotify { get; private set; }

        public OobeAfuOptinViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobeAfuOptin)
        {
            _deviceManager = deviceManager ?? throw new ArgumentNullException(nameof(deviceManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Stores the args and their helper and gives both to the base page, so its shared handling
        /// works on the same set-up session.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            _oobeArgs = oobeArgs ?? throw new ArgumentNullException(nameof(oobeArgs));
            _oobeSetupHelper = oobeArgs.OobeSetupHelper ?? throw new ArgumentNullException("_oobeSetupHelper");
            HelperObject = _oobeSetupHelper;
            ExtensionEventArgs = _oobeArgs;
        }

        /// <summary>
        /// Reads the printer's update configuration into OptedIn and Notify.
        /// </summary>
        public async Task Initialize()
        {
            _logger.LogEnter();
            WaitingForData = true;
            var autoUpdate = EnableDisableEnum.Unknown;
            var autoCheck = EnableDisableEnum.Unknown;
            // Stays false when there is no current device, when the call reports failure or when
            // it throws, so all three cases end in the same error path.
            bool read = false;
            try
            {
                var device = _oobeSetupHelper.CurrentDevice;
                // The service reports its values through four callbacks, and only the first (auto
                // update) and the third (auto check) are kept.
                read = device != null && await _deviceManager.DeviceOperationService.GetFWUpdateInfo(device,
                    u => autoUpdate = u, t => { }, c => autoCheck = c, s => { });
            }
            catch (Exception ex)
            {
                _logger.LogException("OobeAfuOptinViewModel Initialize", ex);
            }
            WaitingForData = false;
            if (!read)
            {
                ShowNonIccFail = true;
                _logger.LogExit("update configuration not read");
                return;
            }
            // Example: autoUpdate Disable with autoCheck Enable gives OptedIn false and Notify
            // true, and autoUpdate Enable gives OptedIn true and Notify false. An Unknown
            // autoUpdate also counts as opted in, because only Disable turns it off. When
            // autoCheck is Unknown, Notify is always false.
            ShouldDisableNotify = autoCheck == EnableDisableEnum.Unknown;
            OptedIn = autoUpdate != EnableDisableEnum.Disable;
            Notify = !OptedIn && !ShouldDisableNotify;
            _logger.LogExit(() => $"autoUpdate:{autoUpdate} autoCheck:{autoCheck}");
        }

        /// <summary>
        /// Writes the choice to the printer and goes on to the next setup page.
        /// </summary>
        public async Task ApplyAfuOptinSetting(bool autoUpdate, bool notify)
        {
            _logger.LogEnter();
            WaitingForData = true;
            bool written = false;
            try
            {
                var device = _oobeSetupHelper.CurrentDevice;
                // Auto check is on when either choice is on, and auto update is on only with
                // autoUpdate. For example, (false, true) writes check Enable and update Disable,
                // and (false, false) writes Disable for both.
                written = device != null && await _deviceManager.DeviceOperationService.SetFWUpdateAutoCheckAndAutoUpdate(device,
                    autoUpdate || notify ? EnableDisableEnum.Enable : EnableDisableEnum.Disable,
                    autoUpdate ? EnableDisableEnum.Enable : EnableDisableEnum.Disable);
            }
            catch (Exception ex)
            {
                _logger.LogException("OobeAfuOptinViewModel ApplyAfuOptinSetting", ex);
            }
            WaitingForData = false;
            // On failure OptedIn and Notify keep their old values and the page stays, so a retry
            // from the dialog writes the same choice again.
            if (!written)
            {
                ShowLostConnectionError = true;
                return;
            }
            OptedIn = autoUpdate;
            Notify = notify;
            // PageSubId.None asks for the normal next page, while the failure handler passes on
            // the dialog's answer instead.
            _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, PageSubId.None), _oobeArgs);
            _logger.LogExit();
        }

        /// <summary>
        /// Answer of the failure dialog: retry writes the choice again, anything else goes where the setup steps send it.
        /// </summary>
        public void PrinterFailureHandler(bool autoUpdate, bool notify, PageSubId resp, bool isLostConnection = false)
        {
            if (isLostConnection)
            {
                ShowLostConnectionError = false;
            }
            else
            {
                ShowNonIccFail = false;
            }

            if (resp == PageSubId.Retry)
            {
                // The write is not awaited, so the handler returns at once. ApplyAfuOptinSetting
                // raises its own flag or navigates when it ends.
                ApplyAfuOptinSetting(autoUpdate, notify).ConfigureAwait(false);
            }
            else
            {
                // Any other answer goes to NextSeahawkPage, which picks the page for that answer.
                _oobeSetupHelper.GoToPage(_oobeSetupHelper.NextSeahawkPage(ThisPageId, resp), _oobeArgs);
            }
        }
    }
}
