using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    /// <summary>
    /// Class OobeChooseConnectionViewModel.
    /// </summary>
    public class OobeChooseConnectionViewModel : CancelPageViewModel
    {
        #region Private Member Variables
        private IResourceInstance _resourceInstance;
        private string _chooseConnectionTitleText;
        private IOobeSetupHelper _oobeSetupHelper;
        private ILogHelper _logger;
        private IDeviceManager _deviceManager;
        private OobeExtCommandEventArgs _oobeArgs;
        private bool _usbSelected;
        private bool _ethernetSelected;
        private bool _wifiSelected;
        private bool _showOkButton;
        private bool _waitingForData;
        private bool _showHelpInfoOverlay;
        private bool _initialized = false;

        #endregion

        #region Constructor and Initialization Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="OobeChooseConnectionViewModel"/> class.
        /// </summary>
        /// <param name="deviceManager">An <see cref="IDeviceManager"/>.</param>
        /// <param name="logger">A <see cref="ILogHelper"/> for logging messages.</param>
        /// <exception cref="System.ArgumentNullException">
        /// logger
        /// or
        /// deviceManager
        /// </exception>
        public OobeChooseConnectionViewModel(IDeviceManager deviceManager, ILogHelper logger)
            : base(PageId.OobeChooseConnection)
        {
            // Logger is checked first, so when both arguments are null the exception names logger.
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
            ShowCancelConfirmation = false;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the oobe choose connection title text.
        /// </summary>
        /// <value>The oobe choose connection title text.</value>
        public string ChooseConnectionTitleText
        {
            get
            {
                return _chooseConnectionTitleText;
            }

            set
            {
                SetProperty(ref _chooseConnectionTitleText, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show ok button.
        /// </summary>
        /// <value><c>true</c> if [display ok button]; otherwise, <c>false</c>.</value>
        public bool ShowOkButton
        {
            get
            {
                return _showOkButton;
            }

            set
            {
                SetProperty(ref _showOkButton, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Waiting For data.
        /// </summary>
        /// <value><c>true</c> if [waiting for data]; otherwise, <c>false</c>.</value>
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }

            set
            {
                SetProperty(ref _waitingForData, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether WiFi is selected.
        /// </summary>
        /// <value><c>true</c> if [WiFi selected]; otherwise, <c>false</c>.</value>
        public bool WifiSelected
        {
            get
            {
                return _wifiSelected;
            }

            set
            {
                SetProperty(ref _wifiSelected, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ethernet is selected.
        /// </summary>
        /// <value><c>true</c> if [ethernet selected]; otherwise, <c>false</c>.</value>
        public bool EthernetSelected
        {
            get
            {
                return _ethernetSelected;
            }

            set
            {
                SetProperty(ref _ethernetSelected, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether USB is selected.
        /// </summary>
        /// <value><c>true</c> if [USB selected]; otherwise, <c>false</c>.</value>
        public bool UsbSelected
        {
            get
            {
                return _usbSelected;
            }

            set
            {
                SetProperty(ref _usbSelected, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [display information help overlay].
        /// </summary>
        /// <value><c>true</c> if [display information help overlay]; otherwise, <c>false</c>.</value>
        public bool DisplayInfoHelpOverlay
        {
            get
            {
                return _showHelpInfoOverlay;
            }

            set
            {
                SetProperty(ref _showHelpInfoOverlay, value);
            }
        }

        #endregion

        #region Public Methods and Command Handler

        /// <summary>
        /// Firsts the time initialize.
        /// </summary>
        /// <param name="oobeArgs">The oobe arguments.</param>
        /// <exception cref="System.ArgumentNullException">oobeArgs
        /// or
        /// _oobeSetupHelper</exception>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException("oobeArgs");
            }

            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;
            // Uses the field name, not a parameter name, because the null value came from
            // oobeArgs.
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException("_oobeSetupHelper");
            }

            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ExtensionsVm);
            // Copies the session flag from the args onto the helper so that later pages read it
            // from the helper.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// Before the page is shown.
        /// </summary>
        public void InitForPhone()
        {
        }

        /// <summary>
        /// Static, so one event is shared by every instance. The shown code sets it but never
        /// resets it, so once any Initialize has finished, later waits on it return at once.
        /// </summary>
        static System.Threading.ManualResetEvent mre = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task Initialize()
        {
            // Requires FirstTimeInit to have run first, because every step below uses
            // _oobeSetupHelper. Cleared so that NextButtonHandler knows discovery for this run has
            // not finished.
            _initialized = false;

            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true, false, false);
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            // Hide the hamburger menu.
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            // Hide the back button on the top navigational bar.
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
            this.ShowCancelConfirmation = false;
            DisplayInfoHelpOverlay = false;
            // Every visit starts with no connection chosen and the Next button hidden.
            UsbSelected = false;
            EthernetSelected = false;
            WifiSelected = false;
            ShowOkButton = false;
            WaitingForData = false;
            _oobeSetupHelper.CurrentState = OobeProgressStates.ChooseConn;
            ShowCancelConfirmation = false;
            // Resets choices made on later pages in case the user came back to this page.
            _oobeSetupHelper.IsUSBDevicePicked = false;
            _oobeSetupHelper.NeedToSwitchBackToUSB = false;

            // Start time in 100 ns ticks, passed to LogTiming so it can report how long discovery
            // took.
            var startTicks = DateTime.Now.Ticks;
            await AsyncUiContext.Default.ExecuteOnNonUiThread(
                    async () =>
                    {
                        // Discovery runs only when the list exists, is still empty and SetupUtils
                        // is present. A list already filled by an earlier pass is kept as it is. A
                        // null list is never created here.
                        if (this._oobeSetupHelper.DiscoveredPrinters != null && this._oobeSetupHelper.DiscoveredPrinters.Count == 0 && this._oobeSetupHelper.SetupUtils != null)
                        {
                            var printers = await _oobeSetupHelper.SetupUtils.DiscoverPrinters(null, _oobeArgs.IsAppSmb);

                            // A null result leaves the list as it was, so it stays empty.
                            if (printers != null)
                            {
                                this._oobeSetupHelper.DiscoveredPrinters.Clear();
                                this._oobeSetupHelper.DiscoveredPrinters.AddRange(printers);
                            }
                        }
                    }
                );

            _logger?.LogTiming(() =>
                {
                    return "done with discovery and associated printers ";
                }, startTicks);

            // Reached only after discovery has been awaited. If discovery throws, the exception
            // leaves this method, _initialized stays false and mre is not set.
            _initialized = true;
            mre.Set();
        }

        /// <summary>
        /// Called when [user Selects Next Button].
        /// </summary>
        public async Task NextButtonHandler()
        {
            // When ExitOobeSetup is true, Next does nothing: no spinner and no navigation.
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = true;
                });

                // Yields for 10 ms after WaitingForData is raised and before the possibly blocking
                // wait.
                await Task.Delay(10);

                if (!_initialized)
                {
                    // Blocks the thread running this continuation for up to 10,000 ms. When the
                    // wait times out, navigation goes ahead whether or not discovery has finished.
                    mre.WaitOne(10000);
                }

                await AsyncUiContext.Default.ExecuteOnUiThread(() =>
                {
                    WaitingForData = false;
                });
                // Puts the helper back on the shared args so the next page gets the same helper
                // instance.
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;

                // The flags are checked in this order, so USB wins over Ethernet and Ethernet wins
                // over Wi-Fi if more than one is set.
                if (UsbSelected)
                {
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
                    _oobeSetupHelper.GoToPage(PageId.OobeConnectionUsb, _oobeArgs);
                }
                else if (EthernetSelected)
                {
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Ethernet;
                    _oobeSetupHelper.GoToPage(PageId.OobeConnectionEthernet, _oobeArgs);
                }
                else
                {
                    // Default is WiFi (if both "WiFi Selected" & "Ethernet Selected" are false)
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Wifi;
                    //We will go to the wifi section
                    _oobeSetupHelper.GoToPage(PageId.OobeConnectionWifi, _oobeArgs);
                }
            }
        }

        /// <summary>
        /// Called when [user selects back button].
        /// </summary>
        public void BackButtonHandler()
        {
            // Same hand-off as in NextButtonHandler, so the device picker gets this helper.
            _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
            HelperObject = _oobeSetupHelper;
            _oobeSetupHelper.GoToPage(PageId.DevicePicker, _oobeArgs);
        }

        /// <summary>
        /// Called when [user selects information button].
        /// </summary>
        public void InfoButtonHandler()
        {
            DisplayInfoHelpOverlay = true;
        }

        /// <summary>
        /// Called when [user dismisses Information Dialog].
        /// </summary>
        public void InfoDismissHandler()
        {
            DisplayInfoHelpOverlay = false;
        }

        /// <summary>
        /// Called when [Radio button is selected].
        /// </summary>
        public void RadioButtonCheckedHandler()
        {
            // Next is offered only while at least one connection type is set. Nothing here clears
            // the other flags when one is chosen.
            if (EthernetSelected || UsbSelected || WifiSelected)
            {
                ShowOkButton = true;
            }
            else
            {
                ShowOkButton = false;
            }
        }
        #endregion
    }
}
