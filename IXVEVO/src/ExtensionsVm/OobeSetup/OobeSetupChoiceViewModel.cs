/*
 * Drives a setup-choice page that offers Wi-Fi, USB and network paths and sends the user on to a
 * help page for the chosen path. FirstTimeInit must run first, because Initialize and every
 * handler dereference the helper and arguments it stores. Initialize runs on each visit: it resets
 * the overlay flags and sets up the shell title bar. Each choice handler sends a click telemetry
 * event, sets the helper's progress state and navigates with the same shared arguments object.
 * Back handling returns to the device picker.
 */
using System;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.DataCollection;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeSetupChoiceViewModel : CancelPageViewModel
    {
        /// <summary>
        /// Checked for null in the constructor and stored, but not read again in this class.
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private bool _waitingForData;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;
        private bool _showNetworkHelpOverlay;
        private bool _showWifiHelpOverlay;
        private bool _showInternetError;
        private bool _hideWifiOption;
        /// <summary>
        /// Stays null unless Initialize sees the no-Wi-Fi/Bluetooth launch. Every choice handler
        /// passes it as a telemetry field. Initialize sets it but never resets it, so it keeps its
        /// value on later visits.
        /// </summary>
        private string _screenMode;

        /// <summary>
        /// Checks logger before deviceManager, so if both are null the exception names logger.
        /// </summary>
        public OobeSetupChoiceViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeSetupChoice)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }

            _deviceManager = deviceManager;
            _logger = logger;
        }

        public bool WaitingForData
        {
            get { return _waitingForData; }
            set { SetProperty(ref _waitingForData, value, nameof(WaitingForData)); }
        }
        
        public bool ShowWifiHelpOverlay
        {
            get { return _showWifiHelpOverlay; }
            set { SetProperty(ref _showWifiHelpOverlay, value, nameof(ShowWifiHelpOverlay)); }
        }

        public bool ShowNetworkHelpOverlay
        {
            get { return _showNetworkHelpOverlay; }
            set {
                // Setting true always logs both a click and a modal-displayed event, even if the
                // overlay is already showing. Setting false logs an "Ok" click only when the flag
                // actually changes. So the reset to false in Initialize logs nothing if the
                // overlay was already closed.
                if (value)
                {
                    DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, PageId.OobeSetupChoice.ToString(),
                   "HardwareSetup-v01", "/", null, "NetworkInfo", null, null);
                    DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ModalWindowDisplayed,"NetworkInfoModal" ,
                    "HardwareSetup-v01", "/OobeSetupChoice/", null, null, null, null);
                }
                else if(value != _showNetworkHelpOverlay)
                    DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked,PageId.OobeSetupChoice.ToString(),
                   "HardwareSetup-v01", "/", null, "Ok", null, null);
                // Runs after the telemetry so the comparison above still sees the old value.
                SetProperty(ref _showNetworkHelpOverlay, value, nameof(ShowNetworkHelpOverlay));
            }
        }

        public bool ShowInternetError
        {
            get { return _showInternetError; }
            set {  SetProperty(ref _showInternetError, value, nameof(ShowInternetError)); }
        }

        public bool HideWifiOption
        {
            get { return _hideWifiOption; }
            set { SetProperty(ref _hideWifiOption, value, nameof(HideWifiOption)); }
        }
        /// <summary>
        /// Must be called once before Initialize or any handler. It throws if the arguments or
        /// their helper are null. It also hands both objects to the base class as
        /// ExtensionEventArgs and HelperObject.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }

            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;

            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }

            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            // Reads the resource instance registered for the OobeSetup module.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
        }

        /// <summary>
        /// This gets called each time when you come to this page from some other page(Result Handling Page or Connection Page)
        /// </summary>
        public void Initialize()
        {
            // Clears every overlay and error flag so a user returning from another page sees the
            // plain choice screen.
            ShowCancelConfirmation = false;
            WaitingForData = false;
            ShowWifiHelpOverlay = false;
            ShowNetworkHelpOverlay = false;
            ShowInternetError = false;
            // Hides the shell navigation but keeps the back button visible.
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(false);
            _oobeSetupHelper.CurrentState = OobeProgressStates.SetupChoice;

            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
            // Routes the title bar's cancel button to the base class handler.
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);

            // LaunchFrom is a string, so it is compared with the enum member's name.
            if ((_oobeArgs.LaunchFrom) == OobeLaunchFrom.NoWifiBluetoothFlow.ToString()) 
            {
                // Not set back to false when the launch source differs, so once hidden the Wi-Fi
                // option stays hidden.
                HideWifiOption = true;
                _screenMode = "NoWifiBluetooth";
            }
        }

        /// <summary>
        /// Reports the Wi-Fi choice, then moves the helper to the new-printer-choice state before
        /// navigating.
        /// </summary>
        public void WifiSetupChoiceHandler()
        {
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, PageId.OobeSetupChoice.ToString(),
                    "HardwareSetup-v01", "/", _screenMode, "SetupModePrinter", null, null);
            _oobeSetupHelper.CurrentState = OobeProgressStates.NewPrnChoice;


            // Writes the helper back onto the shared arguments so the next page receives the same
            // instance.
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;

            // Helper object is used to set the additional info for connections
            HelperObject = _oobeSetupHelper;

            _oobeSetupHelper.GoToPage(PageId.OobeWifiSetupHelp, _oobeArgs);
        }

        /// <summary>
        /// Same sequence as the Wi-Fi handler, with the USB state and USB help page.
        /// </summary>
        public void UsbChoiceHandler()
        {
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, PageId.OobeSetupChoice.ToString(),
                    "HardwareSetup-v01", "/", _screenMode, "UsbPrinter", null, null);
            _oobeSetupHelper.CurrentState = OobeProgressStates.UsbChoice;

            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;

            // Helper object is used to set the additional info for connections
            HelperObject = _oobeSetupHelper;

            _oobeSetupHelper.GoToPage(PageId.OobeUsbSetupHelp, _oobeArgs);
        }


        /// <summary>
        /// Same sequence, with the network state and network help page.
        /// </summary>
        public void NetworkChoiceHandler()
        {
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, PageId.OobeSetupChoice.ToString(),
                    "HardwareSetup-v01", "/", _screenMode, "NetworkPrinter", null, null);
            _oobeSetupHelper.CurrentState = OobeProgressStates.OnNetwChoice;
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;

            // Helper object is used to set the additional info for connections
            HelperObject = _oobeSetupHelper;

            _oobeSetupHelper.GoToPage(PageId.OobeNetworkSetupHelp, _oobeArgs);
        }

        /// <summary>
        /// For the initialize or connections pages it clears the back stack, restores navigation,
        /// goes to the device picker and unregisters itself. For this page it only re-attaches the
        /// cancel handler.
        /// </summary>
        private void overrideBackHandler(PageId pageType)
        {
            _logger.LogEnter(() => $"pageType:{pageType}");
            if (pageType == PageId.OobeInitialize || pageType == PageId.OobeConnections)
            {
                _oobeSetupHelper.ShellTitleBar.ClearBackStackToHome();
                _oobeSetupHelper.ShellTitleBar.HideNavigation(false);
                _oobeSetupHelper.ShellTitleBar.HideSwBackButton(false);
                _oobeSetupHelper.ShellTitleBar.NavigateTo(PageId.DevicePicker, _oobeArgs);                
                _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.DevicePicker.ToString(),
                    false, false, null, false, false, false);
               // Unregisters itself so later back presses outside this flow no longer reach it.
               _oobeSetupHelper.ShellTitleBar.RemoveBackEventhandler(overrideBackHandler);

            }
            else if (pageType == PageId.OobeSetupChoice)
            {
                
                _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            }
            _logger.LogExit();
        }

        /// <summary>
        /// Logs the last navigated page id, then goes to the device picker whatever that page was.
        /// </summary>
        public void BackButtonHandler()
        {
            _logger.LogEnter(() => $"pageType:{_oobeSetupHelper.ShellTitleBar.LastNavPageId}");

            _oobeSetupHelper.ShellTitleBar.NavigateTo(PageId.DevicePicker, _oobeArgs);
            _logger.LogExit();
        }
    }
}
