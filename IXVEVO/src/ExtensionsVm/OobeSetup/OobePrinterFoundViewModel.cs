namespace IXVEVO.ExtensionsVm.OobeSetup
{
    using System;
    using IXVEVO.Jarvis.DeviceSvcs;
    using IXVEVO.Jarvis.Logger;
    using HPResourceInstance.Abstractions;
    using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
    using IXVEVO.ExtensionViewModels.CommonUi;

    /// <summary>
    /// A View Model for the Oobe Printer Found page
    /// </summary>
    public class OobePrinterFoundViewModel : CancelPageViewModel
    {
        #region Private fields
        /// <summary>
        /// Device Manager Instance
        /// </summary>
        private readonly IDeviceManager _deviceManager;

        private IResourceInstance _resourceInstance;

        private bool _waitingForData;

        private IOobeSetupHelper _oobeSetupHelper;

        private ILogHelper _logger;

        private OobeExtCommandEventArgs _oobeArgs;

        private string _printerModelName;

        private bool _showChangePrinter;

        private bool _hideFoundTitle;
        #endregion

        #region Constructor & Initialize methods
        /// <summary>
        /// Initializes a new instance of the <see cref="OobePrinterFoundViewModel"/> class.
        /// </summary>
        /// <param name="deviceManager">Object of IDeviceManager</param>
        /// <param name="logger">Logger instance from Oobe</param>
        public OobePrinterFoundViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobePrinterFound)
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
            // This page leaves without asking the user to confirm a cancel.
            ShowCancelConfirmation = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether waiting for data
        /// </summary>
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

        public DeviceDataContract CurrentDevice { get; set; }

        /// <summary>
        ///  Gets or sets the netwrok device name
        /// </summary>
        public string PrinterModelName
        {
            get
            {
                // The getter always overwrites the backing field from the setup helper, so a value
                // assigned through the setter is replaced on the next read. Reading before
                // FirstTimeInit throws because the helper is still null.
                return _printerModelName = _oobeSetupHelper.NetworkPrinterDisplayName;
            }

            set
            {
                SetProperty(ref _printerModelName, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Change printer button is enabled or not
        /// </summary>
        public bool ShowChangePrinter
        {
            get
            {
                return _showChangePrinter;
            }

            set
            {
                SetProperty(ref _showChangePrinter, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Printer Found text is shown or not
        /// </summary>
        public bool HideFoundTitle
        {
            get
            {
                return _hideFoundTitle;
            }

            set
            {
                SetProperty(ref _hideFoundTitle, value);
            }
        }

        /// <summary>
        /// Method for the first time initialization
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {
            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }

            _oobeArgs = oobeArgs;
            _oobeSetupHelper = oobeArgs.OobeSetupHelper;

            // The helper comes from the arguments rather than the constructor; every later method
            // dereferences it, so a null is rejected here instead of failing on first use.
            if (_oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(_oobeSetupHelper));
            }

            // The base page keeps its own references to the arguments and helper; they must point
            // at the same objects this page navigates with.
            ExtensionEventArgs = _oobeArgs;
            HelperObject = _oobeSetupHelper;

            // Loaded here rather than in the constructor, so page content is unavailable until
            // FirstTimeInit has run.
            _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ResourceBundle_PageContent);
            // Copies the session permission from the incoming arguments onto the helper, which
            // later pages read from.
            _oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
        }

        /// <summary>
        /// Method to initialize the event handlers
        /// </summary>
        public void Initialize()
        {
            // Initialize must follow FirstTimeInit; it uses the helper that call assigns.
            _logger?.LogEnter();
            // Both flags are reset first so a page revisit does not keep the choice made on an
            // earlier visit.
            HideFoundTitle = false;
            ShowChangePrinter = false;

            // title bar settings
            _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            _oobeSetupHelper.ShellTitleBar.SetTitleBarElements(
                null,
                PageId.OobeInitialize,
                false,
                false,
                null,
                false,
                true,
                false,
                false
                );

            // Cancel from the title bar is routed to this page's handler, replacing whatever the
            // previous page registered.
            _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            _oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);

            // Arriving from the picker shows the change-printer option never and hides the found
            // title; otherwise the option shows only when the cumulative state string contains
            // "Mult".
            if (_oobeSetupHelper.CurrentState == OobeProgressStates.BeacFromPicker)
            {
                HideFoundTitle = true;
                ShowChangePrinter = false;
            }
            else if (_oobeSetupHelper.CumulativeStateString.ToString().Contains("Mult"))
            {
                ShowChangePrinter = true;
            }

            // Set after the checks above, because both read the state this page was entered with;
            // moving it earlier makes the picker branch never match.
            _oobeSetupHelper.CurrentState = OobeProgressStates.PrnChosen;
            _logger?.LogExit();
        }
        #endregion

        #region Command handlers
        /// <summary>
        /// Command handler for Next button
        /// </summary>
        public void NextButtonHandler()
        {
            // Once setup is exiting, the Next button does nothing instead of navigating.
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                // The helper is written back onto the arguments so the next page receives the same
                // instance and state.
                _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                HelperObject = _oobeSetupHelper;

                // If connectedSsid is empty we have not connected to a user network, so redirect to the wifi page.
                if (string.IsNullOrEmpty(_oobeSetupHelper.ConnectedSsid))
                {
                    _oobeSetupHelper.GoToPage(PageId.OobeSelectWifiPassword, _oobeArgs);
                }
                else
                {
                    _oobeSetupHelper.GoToPage(PageId.OobePrinterNetwork, _oobeArgs);
                }
            }
        }

        /// <summary>
        /// Command handler for Select a different printer button
        /// </summary>
        public void ChangePrinterButtonHandler()
        {
            if (!_oobeSetupHelper.ExitOobeSetup)
            {
                // A multiple-beacon history returns the user to the beaconing list; any other
                // history restarts discovery from the initialize page with the chosen printer
                // cleared.
                if (_oobeSetupHelper.CumulativeStateString.ToString().Contains(OobeProgressStates.BeacMultiple.ToString()))
                {
                    _oobeSetupHelper.GoToPage(PageId.OobeSelectBeaconingPrinter, _oobeArgs);
                }
                else
                {
                    // The printer not listed state indicates that the user has not chosen a printer or that the printer selected
                    // is not the one they really wanted. In this state the exact state of the printer is unknown.
                    _oobeSetupHelper.CurrentState = OobeProgressStates.BeacPrnNotListed;

                    // Don't keep names around if the user cancels because only successfully onboarded printers should appear in SmartApps
                    _oobeSetupHelper.NetworkPrinterDisplayName = string.Empty;
                    _oobeSetupHelper.PrinterInfo = null;
                    _oobeSetupHelper.CurrentDevice = null;
                    _oobeSetupHelper.DiscoveredPrinterInfo = null;

                    // We're starting over so set this back for clean start
                    _oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Unknown;
                    // Both connection fields go back to Unknown together so the restarted flow
                    // cannot mix an old connection choice with a new printer.
                    _oobeSetupHelper.PrinterConnection = PrinterConnectionType.Unknown;
                    _oobeArgs.OobeSetupHelper = _oobeSetupHelper;
                    HelperObject = _oobeSetupHelper;

                    // Navigation happens last, after all clearing, so the initialize page sees the
                    // reset state.
                    _oobeSetupHelper.GoToPage(PageId.OobeInitialize, _oobeArgs);
                }
            }
        }
        #endregion
    }
}
