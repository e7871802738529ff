/*
 * View model that decides whether the selected printer is enrolled, then either opens the
 * dashboard page or goes back. The expected order is: call SetAdditionalParameters, await
 * CheckInstantInkEnrolled, then call Initialize. CheckInstantInkEnrolled builds a fresh DeviceVm
 * for the current device, initializes it and refreshes its capability. It records the enrollment
 * state, and if the printer is not enrolled it launches the learn-more page. Initialize reads that
 * state and passes the same DeviceVm on to the dashboard page.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.HpConnected;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace IXVEVO.ExtensionsVm.HpConnected
{
    public class HpInstantInkStateMachineVm : BindableBase
    {
        private IShellTitleBar _shellTitleBar;
        private readonly IDeviceStatus _deviceStatus;
        private readonly IHPLauncher _launcher;
        private readonly IHpcInstantInk _hpcInstantInk;
        private IDeviceVm _currentDeviceVm;
        private readonly IDeviceManager _deviceManager;
        private readonly IConnectionHelper _connectionHelper;

        public ILogHelper Logger { get; set; }

        /// <summary>
        /// Taken from the device manager's selected item at construction; it is null when that item
        /// is not a SmartAppDeviceDataContract.
        /// </summary>
        public SmartAppDeviceDataContract CurrentDevice { get; set; }

        /// <summary>
        /// Updated only when the capability refresh succeeds; otherwise it keeps its previous
        /// value, which starts as false, so Initialize goes back.
        /// </summary>
        public bool IsEnrolled { get; set; }


        public HpInstantInkStateMachineVm(IDeviceManager deviceManager, IDeviceStatus deviceStatus, IConnectionHelper connectionHelper,
            ILogHelper logger, IHPLauncher launcher, IHpcInstantInk hpcInstantInk
        ) : base(PageId.HpInstantInkStateMachine, PageId.PrinterInfoMaster)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(string.Format("deviceManager"));
            }
            _deviceManager = deviceManager;
            CurrentDevice = deviceManager.SelectedItem as SmartAppDeviceDataContract;
            _deviceStatus = deviceStatus;
            _connectionHelper = connectionHelper;
            Logger = logger;
            _launcher = launcher;
            _hpcInstantInk = hpcInstantInk;
        }

        public void SetAdditionalParameters(IShellTitleBar shellTitleBar)
        {
            _shellTitleBar = shellTitleBar;
        }

        public async Task CheckInstantInkEnrolled()
        {
            // When no device was captured, the model of the DeviceVm from an earlier call is
            // preferred over the current selection.
            if (CurrentDevice == null)
            {
                if (_currentDeviceVm != null)
                {
                    CurrentDevice =_currentDeviceVm.DeviceModel;
                }
                else
                {
                    CurrentDevice = _deviceManager.SelectedItem as SmartAppDeviceDataContract;
                }
            }

            // A new DeviceVm replaces any earlier one on every call, and Initialize later hands it
            // to the dashboard.
            _currentDeviceVm = new DeviceVm(CurrentDevice, _deviceManager, _deviceStatus,
                _connectionHelper, false, false, false, false, Logger);

            if (_currentDeviceVm != null)
            {

                await _currentDeviceVm.Initialize();
                if (await _currentDeviceVm.UpdateInstantInkCapability(true))
                {
                    IsEnrolled = _currentDeviceVm.IsInstantInkEnrolled;

                    if (!IsEnrolled)
                    {
                        // The base address stays null here, unlike the dashboard page, which
                        // passes its own.
                        string baseInstantInkUri = null;
                        bool bInMainStack = true;
                        // More than one back-stack argument is read as the page being outside the
                        // main stack, and that flag goes to the learn-more link.
                        if (Navigation != null && Navigation.BackStackArgs != null && Navigation.BackStackArgs.Count > 1)
                        {
                            bInMainStack = false;
                        }

                        if (_hpcInstantInk != null && _launcher != null)
                        {
                            _launcher.Launch(_hpcInstantInk.GetLearnMoreUri(baseInstantInkUri, false, bInMainStack));
                        }
                    }
                }
            }
        }

        public void Initialize()
        {
            if (IsEnrolled)
            {
                try
                {
                    // Passes the DeviceVm built during the enrollment check; any exception is
                    // logged and the page stays where it is.
                    _shellTitleBar.NavigateTo(PageId.HpInstantInkDashboard, _currentDeviceVm);
                }
                catch (Exception e)
                {
                    Logger?.LogException("HpInstantInkIntroPageVm launch dashboard exception", e);
                }
            }
            else
            {
                GoBackToMain();
            }
        }

        private void GoBackToMain()
        {
            if (_shellTitleBar != null)
            {
                _shellTitleBar.GoBack();
            }
        }
    }
}
