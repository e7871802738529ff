/*
 * Backs the setup page that asks whether the printer will be connected over Wi-Fi from its front
 * panel. FirstTimeInit stores the setup helper, the args and the resource instance. Initialize
 * then sets up the shell title bar, resets the view flags and shows the Wi-Fi question with
 * Continue visible but disabled. RadioButtonHandler enables Continue once an answer is picked, and
 * NextButtonHandler records the answer in the helper and navigates. BackButtonHandler either
 * leaves the Yes sub-state or leaves the page, and the remaining handlers toggle the USB info
 * overlay or open help.
 */
using System;
using System.Linq;
using System.Text;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.CoreVm;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeConnectionWifiViewModel : CancelPageViewModel
    {
        #region Data init/creation

        readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Stays null until FirstTimeInit fetches it, and Initialize reads strings from it, so
        /// FirstTimeInit has to run first.
        /// </summary>
        IResourceInstance _resourceInstance = null;
        IOobeSetupHelper _oobeSetupHelper;
        OobeExtCommandEventArgs _oobeArgs;        
        ILogHelper _logger;

        string _header;
        bool _isWifiSelection = false;
        bool _isTempUsbSelection = false;
        bool _isEthernetSelection = false;
        bool _isUsbSelection = false;
        bool _isYesSelection = false;
        bool _isYesNotPhoneSelection = false;
        bool _isWifiSelectionOnPhone = false;
        bool _yesRb = false;
        bool _noRb = false;
        bool _showOkButton = false;
        bool _enableContinueButton = false;
        bool _showContinueButton;
        bool _showPhoneMode = false;
        bool _isPhone = false;
        bool _showBackButton = false;
        bool _waitingForSomeTime = false;

        bool _displayLaserHelp;
        bool _showUsbInfoHelpOverlay = false;
        bool _displayHelpButton = false;

        private const string MOREHELP_URI = @"http://www.printer-vendor.example/support/TangoClass/wifisetup";

        /// <summary>
        /// Both dependencies are checked here, so a null one fails at construction instead of at
        /// first use.
        /// </summary>
        public OobeConnectionWifiViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobeConnectionWifi)
        {
            if (logger == null) {
                throw new ArgumentNullException(nameof(logger));
            }
            if (deviceManager == null) {
                throw new ArgumentNullException(nameof(deviceManager));
            }

            _deviceManager = deviceManager;
            _logger = logger;
        }

        public string TextHeader
        {
            get
            {
                return _header;
            }
            set
            {
                SetProperty(ref _header, value);
            }
        }

        public bool IsTempUsbSelection
        {
            get { return _isTempUsbSelection; }
            set
            {
                SetProperty(ref _isTempUsbSelection, value);
            }
        }

        public bool IsWifiSelection
        {
            get { return _isWifiSelection; }
            set
            {
                SetProperty(ref _isWifiSelection, value);
            }
        }

        public bool IsYesSelection
        {
            get { return _isYesSelection; }
            set
            {
                SetProperty(ref _isYesSelection, value);
            }
        }

        public bool YesSelected
        {
            get { return _yesRb; }
            set
            {
                SetProperty(ref _yesRb, value);
            }
        }

        public bool NoSelected
        {
            get { return _noRb; }
            set
            {
                SetProperty(ref _noRb, value);
            }
        }

        public bool ShowOkButton
        {
            get { return _showOkButton; }
            set
            {
                SetProperty(ref _showOkButton, value);
            }
        }

        public bool EnableContinueButton
        {
            get { return _enableContinueButton; }
            set
            {
                SetProperty(ref _enableContinueButton, value);
            }
        }

        public bool ShowContinueButton
        {
            get { return _showContinueButton; }
            set
            {
                SetProperty(ref _showContinueButton, value);
            }
        }

        public bool ShowBackButton
        {
            get { return _showBackButton; }
            set
            {
                SetProperty(ref _showBackButton, value);
            }
        }

        public bool WaitingForSomeTime
        {
            get { return _waitingForSomeTime; }
            set
            {
                SetProperty(ref _waitingForSomeTime, value);
            }
        }

        public bool DisplayLaserHelpOverlay
        {
            get { return _displayLaserHelp; }
            set
            {
                SetProperty(ref _displayLaserHelp, value);
            }
        }

        public bool ShowUsbInfoHelpOverlay {
            get { return _showUsbInfoHelpOverlay; }
            set
            {
                SetProperty(ref _showUsbInfoHelpOverlay, value);
                 
            }
        }

        public bool DisplayHelpButton
        {
            get { return _displayHelpButton; }
            set
            {
                SetProperty(ref _displayHelpButton, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Besides the helper and args, this fetches the resource instance registered under
        /// ResourceModuleId.SmartAppVM, which Initialize needs for the header text.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null) {
                throw new ArgumentNullException(nameof(oobeArgs));
            }
            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            if (_oobeSetupHelper == null) {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }

            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.SmartAppVM);

            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }


        /// <summary>
        /// Does nothing while the helper's ExitOobeSetup is set. Yes selects front-panel wireless
        /// setup and goes to OobeWaitForPrinter. Every other case, including no selection at all,
        /// takes the No path to temporary USB. Each call appends one progress entry plus a comma to
        /// CumulativeStateString, so repeated visits add more entries.
        /// </summary>
        public void NextButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                if (YesSelected)
                {
                    _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.ConnDetWifiYes + ",");
                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.FrontPanelWirelessSetupWizard;
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;
                    _oobeSetupHelper.GoToPage(PageId.OobeWaitForPrinter, _oobeArgs);
                }
                else
                {
                    _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.ConnDetWifiNo+",");
                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.NoFrontPanelUsb;
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.TempUsb;

                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;
                    _oobeSetupHelper.GoToPage(PageId.OobeConnectionTempUsb, _oobeArgs);
                }
            }            
        }

        public void Initialize()
        {
            // set up the header partition information
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty; // No title for cancel button given to VM, since titlebar already has one

            // The title bar's cancel action is routed to the base class CancelButtonHandler, and
            // navigation and the software back button are hidden.
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);

            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(() =>
            {
                CancelButtonHandler();
            });

            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
            // The first block clears all selection and button state. The second block shows the
            // Wi-Fi question, so the page always starts from the same state however it was left.
            TextHeader = string.Empty;
            YesSelected = false;
            NoSelected = false;
            IsWifiSelection = false;
            IsYesSelection = false;
            ShowBackButton = false;
            ShowOkButton = false;
            EnableContinueButton = false;
            ShowContinueButton = false;
            TextHeader = string.Empty;
            ShowCancelConfirmation = false;
            DisplayHelpButton = false;


            // Overwrites the empty header set just above with the localized progress text.
            TextHeader = _resourceInstance.GetString("ConnectToWifiProgress/Text");
            IsWifiSelection = true;
            ShowOkButton = false;
            ShowContinueButton = true;
            EnableContinueButton = false;
            ShowBackButton = true;

            _oobeSetupHelper.CurrentState = OobeProgressStates.ConnDet;
        }

        /// <summary>
        /// In the Yes sub-state, Back only returns to the question. On the question itself it
        /// leaves the page through GoBack with the current helper. Both cases end with the same
        /// reset, so Continue is disabled again and YesSelected is cleared, while NoSelected keeps
        /// its value.
        /// </summary>
        public void BackButtonHandler()
        {
            if (IsYesSelection)
            {
                IsYesSelection = false;
                ShowOkButton = false;
                ShowContinueButton = true;
                EnableContinueButton = false;
                YesSelected = false;
            }
            else if (IsWifiSelection)
            {
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;
                _oobeSetupHelper.GoBack(_oobeArgs);
            }

            IsYesSelection = false;
            ShowOkButton = false;
            ShowContinueButton = true;
            EnableContinueButton = false;
            YesSelected = false;
        }

        /// <summary>
        /// YesSelected is checked first, so Yes wins if both flags are true. With neither set,
        /// EnableContinueButton keeps its previous value.
        /// </summary>
        public void RadioButtonHandler()
        {
            if (YesSelected)
            {
                IsYesSelection = true;
                EnableContinueButton = true;
            }
            else if (NoSelected)
            {
                IsYesSelection = false;
                EnableContinueButton = true;
            }

            ShowOkButton = false;
            ShowContinueButton = true;
        }

        public void UsbInfoButtonHandler()
        {
            ShowUsbInfoHelpOverlay = true;
        }

        public void UsbInfoDismissHandler()
        {
            ShowUsbInfoHelpOverlay = false;
        }

        /// <summary>
        /// Opens the help address through the launcher and then hides the USB info overlay, so this
        /// works as a way out of that overlay.
        /// </summary>
        public void MoreHelpButtonHandler()
        {
            ((IHPLauncher)new HPLauncher()).Launch(MOREHELP_URI);

            ShowUsbInfoHelpOverlay = false;

        }

#endregion

    }
}
