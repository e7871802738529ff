/*
 * Drives the OobeUsbSetupHelp page, which offers three show-me-how overlays and a way to search
 * again. Setting any overlay flag to true reports a click to DataCollector. The connect-USB and
 * print-driver overlays also report a modal window. FirstTimeInit stores the helper and args that
 * Initialize and the handlers rely on, so it must be called first. NextButtonHandler resets the
 * shell back stack and opens the device picker, while BackButtonHandler returns to
 * OobeSetupChoice.
 */
using System;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using HPResourceInstance.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.DataCollection;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeUsbSetupHelpViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;
        private IResourceInstance _resourceInstance;
        private bool _waitingForData;
        private bool _displayShowMeHow;
        private bool _displayDriverShowMeHow;
        private bool _displayOsUpdateShowMeHow;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;
        private OobeExtCommandEventArgs _oobeArgs;
        /// <summary>
        /// The logger is checked before the device manager, so when both are null the exception
        /// names logger.
        /// </summary>
        public OobeUsbSetupHelpViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeUsbSetupHelp)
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
        public bool DisplayShowMeHow
        {
            get
            {
                return _displayShowMeHow;
            }
            set
            {
                // Telemetry is sent before SetProperty and whatever the previous value was.
                // Assigning true to an overlay that is already open reports the click and the
                // modal again; assigning false sends nothing.
                if (value)
                {
                    DataCollector.Instance.SendSimpleUiEventAction(
                        SimpleUiAction.ControlButtonClicked,
                        PageId.OobeUsbSetupHelp.ToString(),
                        "HardwareSetup-v01",
                        "/",
                        null,
                        "ShowMeHowConnectUsb",
                        null, null);

                    // Reports the overlay as a modal named ConnectUsbModal under the
                    // /UsbSetupHelp/ path, separately from the click event above.
                    DataCollector.Instance.SendSimpleUiEventAction(
                        SimpleUiAction.ModalWindowDisplayed,
                        "ConnectUsbModal",
                        "HardwareSetup-v01",
                        "/UsbSetupHelp/",
                        null, null, null, null);
                }

                SetProperty(ref _displayShowMeHow, value, "DisplayShowMeHow");
            }
        }
        public bool DisplayDriverShowMeHow
        {
            get
            {
                return _displayDriverShowMeHow;
            }
            set
            {
                if (value)
                {
                    DataCollector.Instance.SendSimpleUiEventAction(
                        SimpleUiAction.ControlButtonClicked,
                        PageId.OobeUsbSetupHelp.ToString(),
                        "HardwareSetup-v01",
                        "/",
                        null,
                        "ShowMeHowPrintDriver",
                        null, null);

                    // Same pattern as the connect-USB overlay, with the modal reported as
                    // PrintDriverModal.
                    DataCollector.Instance.SendSimpleUiEventAction(
                        SimpleUiAction.ModalWindowDisplayed,
                        "PrintDriverModal",
                        "HardwareSetup-v01",
                        "/UsbSetupHelp/",
                        null, null, null, null);
                }

                SetProperty(ref _displayDriverShowMeHow, value, "DisplayDriverShowMeHow");
            }
        }
        public bool DisplayOsUpdateShowMeHow
        {
            get
            {
                return _displayOsUpdateShowMeHow;
            }
            set
            {
                // Unlike the other two overlays, this one reports only the button click and no
                // modal-window event.
                if (value)
                {
                    DataCollector.Instance.SendSimpleUiEventAction(
                        SimpleUiAction.ControlButtonClicked,
                        PageId.OobeUsbSetupHelp.ToString(),
                        "HardwareSetup-v01",
                        "/",
                        null,
                        "ShowMeHowOsUpdate",
                        null, null);
                }

                SetProperty(ref _displayOsUpdateShowMeHow, value, "DisplayOsUpdateShowMeHow");
            }
        }
        /// <summary>
        /// Throws ArgumentNullException if the args or their helper are null. It then publishes
        /// both to the base class and resolves the resource instance.
        /// </summary>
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
        }
        /// <summary>
        /// Must follow FirstTimeInit. Clears the cancel confirmation and the busy flag and records
        /// UsbChoice as the current progress state.
        /// </summary>
        public void Initialize()
        {
            ShowCancelConfirmation = false;
            WaitingForData = false;
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            // Passes false, so the software back button stays visible while the rest of the
            // navigation is hidden.
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(false);
            _oobeSetupHelper.CurrentState = OobeProgressStates.UsbChoice;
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
        }
        /// <summary>
        /// Reports the SearchAgain click, clears the shell back stack to home and navigates to
        /// DevicePicker with the same args. It then reapplies the title bar through the positional
        /// overload, with "DevicePicker" as its second argument.
        /// </summary>
        public void NextButtonHandler()
        {
            DataCollector.Instance.SendSimpleUiEventAction(
                    SimpleUiAction.ControlButtonClicked,
                    PageId.OobeUsbSetupHelp.ToString(),
                    "HardwareSetup-v01",
                    "/",
                    null,
                    "SearchAgain",
                    null, null);

            _oobeSetupHelper.ShellTitleBar.ClearBackStackToHome();
            _oobeSetupHelper.ShellTitleBar.NavigateTo(PageId.DevicePicker, _oobeArgs);
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(
                null,
                "DevicePicker",
                false,
                false,
                null,
                false,
                false,
                false);
        }
        public void BackButtonHandler()
        {
            // Navigates through the shell title bar directly rather than the helper's GoToPage,
            // and passes the same args along.
            _oobeSetupHelper.ShellTitleBar.NavigateTo(PageId.OobeSetupChoice, _oobeArgs);
        }
    }
}
