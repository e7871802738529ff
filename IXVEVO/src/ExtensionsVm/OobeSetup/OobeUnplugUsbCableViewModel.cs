/*
 * Runs the setup page that asks the user to unplug the USB cable. NextButtonHandler asks the
 * helper's connection helper whether the previous device is still reachable over USB. If it is,
 * the page raises a dialog; if not, it reports the click and moves on to OobeRemoveUsbInstance.
 * Dismissing the dialog turns on ShowSkip. SkipHandler then swaps the previous device for the
 * current one in the device manager, saves, and goes to OobePrinterConnected. FirstTimeInit must
 * run before Initialize or any handler, because they all use the helper, args and resource
 * instance it stores.
 */
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeUnplugUsbCableViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private bool _waitingForData;
        private string _header;
        private bool _showPhoneMode;
        private bool _isPhone;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;
        private bool _showOkButton;
        private bool _showUnplugUsbCableDialog;
        private bool _showSkip;
        /// <summary>
        /// The logger is checked before the device manager, so when both are null the exception
        /// names logger.
        /// </summary>
        public OobeUnplugUsbCableViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeUnplugUsbCable)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }
            _deviceManager = deviceManager;
            _logger = logger;
        }
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                SetProperty(ref _waitingForData, value, "WaitingForData");
            }
        }
        public string TextHeader
        {
            get
            {
                return _header;
            }
            set
            {
                SetProperty(ref _header, value, "TextHeader");
            }
        }
        public bool ShowOkButton
        {
            get
            {
                return _showOkButton;
            }
            set
            {
                SetProperty(ref _showOkButton, value, "ShowOkButton");
            }
        }
        public bool ShowPhoneMode
        {
            get
            {
                return _showPhoneMode;
            }
            set
            {
                SetProperty(ref _showPhoneMode, value, "ShowPhoneMode");
            }
        }
        public bool IsPhone
        {
            get
            {
                return _isPhone = false;
            }
        }
        public bool ShowUnplugUsbCableDialog
        {
            get
            {
                return _showUnplugUsbCableDialog;
            }
            set
            {
                SetProperty(ref _showUnplugUsbCableDialog, value, "ShowUnplugUsbCableDialog");
            }
        }
        public bool ShowSkip
        {
            get
            {
                return _showSkip;
            }
            set
            {
                SetProperty(ref _showSkip, value, "ShowSkip");
            }
        }

        /// <summary>
        /// Always completes with true. Nothing happens when the helper flags an exit from setup or
        /// has no previous device. If VerifyUsbConnection finds the cable still attached, the
        /// unplug dialog is shown and the page stays put; otherwise the flow continues to
        /// OobeRemoveUsbInstance.
        /// </summary>
        public async Task<bool> NextButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup && _oobeSetupHelper.PreviousDevice != null)
            {
                if (await _oobeSetupHelper.ConnectionHelper.VerifyUsbConnection(_oobeSetupHelper.PreviousDevice))
                {
                    ShowUnplugUsbCableDialog = true;
                }
                else
                {
                    ShowUnplugUsbCableDialog = false;
                    // Puts the helper back on the args, so the next page receives the same helper
                    // reference this page has been using.
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    // The reported label is "ShowSkip" only if the user dismissed the unplug
                    // dialog earlier, since that dismissal is what sets ShowSkip.
                    HelperObject = _oobeSetupHelper;
                    // report button clicked
                    DataCollector.Instance.SendSimpleUiEventAction(
                        SimpleUiAction.ControlButtonClicked,
                        DataCollector.Instance.CurrentScreen,
                        "HardwareSetup-v01",
                        "/",
                        ShowSkip ? "ShowSkip" : "NoSkip",
                        "Continue",
                        null, null);

                    _oobeSetupHelper.GoToPage(PageId.OobeRemoveUsbInstance, _oobeArgs);
                }
            }
            return true;
        }

        /// <summary>
        /// Closing the dialog is what turns on the skip option, which the page then handles through
        /// SkipHandler.
        /// </summary>
        public void UnplugUsbDialogDismissHandler()
        {
            ShowUnplugUsbCableDialog = false;
            ShowSkip = true;
        }
        
        /// <summary>
        /// Lets the flow continue while the USB connection is still present. Both flags are cleared
        /// first, so the dialog and skip option are gone before the awaited save.
        /// </summary>
        public async Task SkipHandler()
        {
             ShowUnplugUsbCableDialog = false;
              ShowSkip = false;
            _logger?.LogInfo(Jarvis.Logger.LogLevel.info, "still connected USB - not going to RemoveUsbInstance");
            // The device swap runs only when the previous device is in the app's device list;
            // otherwise the lists are left alone and only the report and navigation follow.
            if (_deviceManager.AppUserDevices.Contains(_oobeSetupHelper.PreviousDevice))
            {
                 _logger?.LogInfo(Jarvis.Logger.LogLevel.info, "dvm contains usb instance remove and add network instance");
               
                // The previous device leaves both the app list and the all-devices list. The
                // current device is added only to the app list and becomes the selected item. The
                // save is awaited before the state string is extended.
                _deviceManager.AppUserDevices.Remove(_oobeSetupHelper.PreviousDevice);
                _deviceManager.AllUserDevices.Remove(_oobeSetupHelper.PreviousDevice);
                _deviceManager.AppUserDevices.Add(_oobeSetupHelper.CurrentDevice);
                _deviceManager.SelectedItem = _oobeSetupHelper.CurrentDevice;
                               
                await _deviceManager.SaveApplicationDevicesAsync();
                // Appends the skip state followed by a comma, so the cumulative string stays a
                // comma-terminated sequence of states.
                _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.SkipRemUsb + ",");
            }
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;

            DataCollector.Instance.SendSimpleUiEventAction(
                SimpleUiAction.ControlButtonClicked,
                DataCollector.Instance.CurrentScreen,
                "HardwareSetup-v01",
                "/",
                "ShowSkip",
                "Skip",
                null, null);
            // Goes straight to OobePrinterConnected, bypassing the OobeRemoveUsbInstance page that
            // NextButtonHandler would open.
            _oobeSetupHelper.GoToPage(PageId.OobePrinterConnected, _oobeArgs);
        }

        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException("oobeArgs");
            }
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException("_oobeSetupHelper");
            }
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SmartApps);
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// Needs FirstTimeInit to have run, because it uses both the helper and the resource
        /// instance that FirstTimeInit stores.
        /// </summary>
        public void Initialize()
        {
            ShowOkButton = false;
            TextHeader = string.Empty;
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(
                pageTitle: null,
                backButtonPageId: PageId.OobeInitialize,
                showBack: false,
                showCancel: false,
                cancelListener: null,
                showBackButton: false,
                showHomeButton: true,
                showCancelButton: false,
                showDoneButton: false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
            // ShowOkButton is cleared at the start and switched on only after the title bar is
            // configured.
            ShowOkButton = true;
            ShowCancelConfirmation = false;

            // Marks the shared progress as AwcCmplt and resets the dialog and skip flags, so each
            // call to Initialize starts without the dialog or the skip option.
            _oobeSetupHelper.CurrentState = OobeProgressStates.AwcCmplt;
            ShowUnplugUsbCableDialog = false;
            TextHeader = _resourceInstance.GetString("OobeUnplugUSBCableTitle/Text");
            ShowSkip = false;

            // Because ShowSkip was cleared just above, this screen-displayed event always carries
            // "NoSkip".
            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ScreenDisplayed, DataCollector.Instance.CurrentScreen,
                "HardwareSetup-v01", "/", ShowSkip ? "ShowSkip" : "NoSkip",
                null, null, null);
        }
    }
}
