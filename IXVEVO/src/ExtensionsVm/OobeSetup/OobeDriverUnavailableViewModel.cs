using IXVEVO.AppTracking.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// OOBE viewmodel for the driver unavailable page
    /// </summary>
    public class OobeDriverUnavailableViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Set in FirstTimeInit; until that runs, the handlers that use the helper or the args
        /// would fail.
        /// </summary>
        private IResourceInstance _resourceInstance;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;

        private OobeExtCommandEventArgs _oobeArgs;
        /// <summary>
        /// Constructor for OobeDriverUnavailableViewModel
        /// </summary>
        /// <param name="deviceManager"></param>
        /// <param name="logger"></param>
        public OobeDriverUnavailableViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeDriverUnavailable)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            if (deviceManager == null)
                throw new ArgumentNullException(nameof(deviceManager));
            _logger = logger;
        }

        /// <summary>
        /// First initialization of OOBE viewmodel, only called when the ViewModel is constructed for the 1st time.
        /// </summary>
        /// <param name="oobeArgs">Parameter that contains initialization information for the OOBE viewModel</param>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
                throw new ArgumentNullException(nameof(oobeArgs));
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
                throw new ArgumentNullException(nameof(_oobeSetupHelper));

            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            // Resources are looked up here, not in the constructor, so the lookup happens only
            // after the args have been checked.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

            // Passes the session capability from the args on to the helper.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// Method called from the view code after all view elements are populated to set up and adjust elements of the ViewModel.
        /// </summary>
        public async Task Initialize()
        {
            _oobeSetupHelper?.ShellTitleBar.SetTitleBarElements(null, PageId.OobeDriverUnavailable, false, false, null, false, false, false, false);
        }

        /// <summary>
        /// Click handler for the Device settings button on the driver unavailale screen
        /// </summary>
        /// <returns>Task</returns>
        public async Task DeviceSettingsButtonHandler()
        {
            // With no tracker instance the click is not recorded, but the handler still waits
            // before completing.
            if (TrackerSingleton.Instance != null)
            {
                var maxStateStringLength = 512;
                var cumulativeState = _oobeSetupHelper.CumulativeStateString;
                string cumulativeStateString;
                // An empty history records nothing and sends no click event, though the delay
                // below still runs.
                if (cumulativeState.Length > 0)
                {
                    // Keeps only the most recent 512 characters of the setup history, so the tail
                    // end survives. Example: a 700-character history becomes characters 188 to 699
                    // (512 characters).
                    cumulativeStateString = cumulativeState.Length <= maxStateStringLength
                        ? cumulativeState.ToString()
                        : cumulativeState.ToString(cumulativeState.Length - maxStateStringLength,
                            maxStateStringLength);
                    // The trimmed history is put into the shared local context, so it travels with
                    // this click event and stays there for any later event that uses the same
                    // context.
                    TrackerSingleton.Instance.LocalContext["cumulative_state"] = cumulativeStateString;
                    var screenName = ThisPageId.ToString();
                    await TrackerSingleton.Instance.PdsmqApi.ButtonClickedAsync(TrackerSingleton.Instance.AppFlow,
                        null,
                        screenName,
                        null,
                        "DeviceSettingsButDriverUnavailable",
                        TrackerSingleton.Instance.LocalContext);
                    HelperObject.Logger.LogInfo(()=> $"Pepto ButtonClickedAsync {screenName} btn:DeviceSettingsButDriverUnavailable localContext:{TrackerSingleton.Instance.LocalContext}");
                }
            }

            // The handler always waits five seconds before its task completes, whether or not
            // anything was recorded.
            await Task.Delay(5000);
        }

        /// <summary>
        /// Navigation handler for the Next button in driver not available window
        /// </summary>
        public void NextButtonHandler()
        {
            // Once setup is marked for exit, Next does nothing at all.
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                if (_oobeSetupHelper.CurrentDevice?.IsAssociated == true) //Association State
                {
                    if (_oobeSetupHelper.ManualInstallThenExit)
                    {
                        _oobeSetupHelper.CurrentState = OobeProgressStates.DevInstalled;
                    }
                }



                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;

                // An associated device under manual-install-then-exit ends the flow at home and
                // skips the wait-for-printer page.
                if (_oobeSetupHelper.CurrentDevice?.IsAssociated == true && _oobeSetupHelper.ManualInstallThenExit)
                {
                    _oobeSetupHelper.GoHome(_oobeArgs);
                    return;
                }

                // Without a current device there is no target page, so the user stays on this
                // screen.
                if (_oobeSetupHelper.CurrentDevice != null)
                {
                    _oobeSetupHelper.GoToPage(PageId.OobeWaitForPrinter, _oobeArgs);
                }
                else
                {
                    _logger?.LogInfo("_oobeSetupHelper.CurrentDevice == null Not going anywhere.");
                }
            }
        }

        /// <summary>
        /// Navigation handler for the Back button
        /// </summary>
        public void BackHandler()
        {
            // The helper is written back onto the shared args before navigating, so the next page
            // receives this page's helper.
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;

            _oobeSetupHelper.GoToPage(PageId.OobeManualInstall, _oobeArgs);
        }
    }
}
