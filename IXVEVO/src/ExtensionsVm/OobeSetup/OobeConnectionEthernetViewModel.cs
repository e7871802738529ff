/*
 * View model for the out-of-box setup page that shows the Ethernet connection step. FirstTimeInit
 * must run before Initialize or either button handler, because it sets the args, setup helper and
 * resource instance that those methods dereference. Initialize sets up the shell title bar, resets
 * the page's bindable flags and then applies the Ethernet display state. The Next and Back
 * handlers each report a button click to DataCollector, write the helper back onto the shared
 * args, and hand those args to the helper's navigation.
 */
using System;
using System.Timers;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

using IXVEVO.ExtensionViewModels;

using IXVEVO.ExtensionViewModels.CommonUi;



using IXVEVO.Jarvis.DeviceSvcs;



using IXVEVO.Jarvis.Logger;

using HPResourceInstance.Abstractions;
using IXVEVO.DataCollection;



namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeConnectionEthernetViewModel : CancelPageViewModel
    {
        private readonly IDeviceManager _deviceManager;

        private IResourceInstance _resourceInstance;

        private IOobeSetupHelper _oobeSetupHelper;

        private ILogHelper _logger;

        /// <summary>
        /// Event args received in FirstTimeInit and passed on each navigation call, so the next or
        /// previous page gets the same setup context.
        /// </summary>
        private OobeExtCommandEventArgs _oobeArgs;

        private string _header = string.Empty;

        private bool _isEthernetSelection = false;

        private bool _showOkButton = false;

        private bool _enableContinueButton = false;

        private bool _showContinueButton = false;

        private bool _showBackButton = false;

        private  bool _waitingForSomeTime = false;

        private bool _showUsbInfoHelpOverlay = false;

        private bool _displayHelpButton = false;

        private const string MOREHELP_URI = "http://www.printer-vendor.example/support/TangoClass/wifisetup";

        /// <summary>
        /// The logger is checked before the device manager, so when both are null the exception
        /// names logger.
        /// </summary>
        public OobeConnectionEthernetViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeConnectionEthernet)
        {

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }


            this._deviceManager = deviceManager;
            this._logger = logger;

             
        }

        
        
        

        public string TextHeader
        {
            get
            {
                return this._header;
            }

            set
            {
                this.SetProperty(ref this._header, value);
            }
        }

        public bool IsEthernetSelection
        {
            get
            {
                return this._isEthernetSelection;
            }

            set
            {
                this.SetProperty(ref this._isEthernetSelection, value);
            }
        }

        public bool ShowOkButton
        {
            get
            {
                return this._showOkButton;
            }

            set
            {
                this.SetProperty(ref this._showOkButton, value);
            }
        }


        public bool EnableContinueButton
        {
            get
            {
                return this._enableContinueButton;
            }

            set
            {
                this.SetProperty(ref this._enableContinueButton, value);
            }
        }

        public bool ShowContinueButton
        {
            get
            {
                return this._showContinueButton;
            }

            set
            {
                this.SetProperty(ref this._showContinueButton, value);
            }
        }

        public bool ShowBackButton
        {
            get
            {
                return this._showBackButton;
            }

            set
            {
                this.SetProperty(ref this._showBackButton, value);
            }
        }

        public bool WaitingForSomeTime
        {
            get
            {
                return this._waitingForSomeTime;
            }

            set
            {
                this.SetProperty(ref this._waitingForSomeTime, value);
            }
        }

        public bool ShowUsbInfoHelpOverlay
        {
            get
            {
                return _showUsbInfoHelpOverlay;
            }
            set
            {
                SetProperty(ref _showUsbInfoHelpOverlay, value);
            }
        }

        public bool DisplayHelpButton
        {
            get
            {
                return this._displayHelpButton;
            }
            set
            {
                SetProperty(ref _displayHelpButton, value);
            }
        }

        /// <summary>
        /// Must be called before any other member that uses the helper. It throws
        /// ArgumentNullException for null args, and also when the args carry no helper; in that
        /// case nameof yields the parameter name "_oobeSetupHelper". It then copies
        /// CanCreateOwsSession from the args onto the helper so later pages read it from the
        /// helper.
        /// </summary>
        public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
        {

            if (oobeArgs == null)
            {
                throw new ArgumentNullException(nameof(oobeArgs));
            }

            this._oobeArgs = oobeArgs;

            this._oobeSetupHelper = oobeArgs.OobeSetupHelper;

            if(this._oobeSetupHelper == null)
            {
                throw new ArgumentNullException(nameof(this._oobeSetupHelper));
            }

            this.ExtensionEventArgs = this._oobeArgs;

            this.HelperObject = _oobeSetupHelper;

            // Looks up the shared OobeSetup resource registration; Initialize reads the page
            // header string from it.
            this._resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);

            this._oobeSetupHelper.CanCreateOwsSession = this._oobeArgs.CanCreateOwsSession;

        }

        /// <summary>
        /// Handl event to proceed to further
        /// </summary>
        public void NextButtonHandler()
        {
            // Once the helper is flagged to exit setup, a Next click does nothing at all: no
            // analytics event and no navigation.
            if (!this._oobeSetupHelper.ExitOobeSetup)
            {
             
                DataCollection.DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked,DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", controlName: "ConnectPrinter");

               
                // The helper is reassigned onto the args before GoToPage, so the
                // OobeWaitForPrinter page receives this same helper instance.
                this._oobeArgs.OobeSetupHelper = this._oobeSetupHelper;

                this.HelperObject = _oobeSetupHelper;

                this._oobeSetupHelper.GoToPage(PageId.OobeWaitForPrinter, this._oobeArgs);

            }

        }


        /// <summary>
        /// Builds the page state in two passes. The first pass clears every flag and the header
        /// back to its default, including the base class's cancel confirmation. The second pass
        /// applies this page's values. The final state is: header from "EthernetClient2Title/Text",
        /// OK and Back shown, Continue hidden and disabled, Ethernet selection on, help hidden.
        /// </summary>
        public void Initialize()
        {
            // The title bar keeps only cancel handling: the cancel title is blanked, and cancel
            // routes to the inherited CancelButtonHandler. Navigation and the software back button
            // are hidden, so this page's own Back button is the way back.
            this._oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
            this._oobeSetupHelper.ShellTitleBar.
              SetTitleBarElements(null, PageId.OobeInitialize, false,
              false, null, false, true, false, false);
            this._oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
            this._oobeSetupHelper.ShellTitleBar.HideNavigation(true);
            this._oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
            this.TextHeader = string.Empty;
            this.IsEthernetSelection = false;
            this.ShowBackButton = false;
            this.ShowOkButton = false;
            this.EnableContinueButton = false;
            this.ShowContinueButton = false;
            this.TextHeader = string.Empty;
            this.ShowCancelConfirmation = false;
            this.DisplayHelpButton = false;
           
            this.TextHeader = this._resourceInstance.GetString("EthernetClient2Title/Text");
            this.ShowOkButton = true;
            this.ShowContinueButton = false;
            this.IsEthernetSelection = true;
            this.ShowBackButton = true;
            // Records connection detection as the helper's current setup progress state.
            this._oobeSetupHelper.CurrentState = OobeProgressStates.ConnDet;

        } 


        /// <summary>
        /// Unlike NextButtonHandler, this handler does not check ExitOobeSetup, so Back always
        /// sends its event and navigates.
        /// </summary>
        public void BackButtonHandler()
        {

            DataCollection.DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked,DataCollector.Instance.CurrentScreen, "HardwareSetup-v01", "/", controlName: "Back");

            // The helper is written back onto the args before GoBack, as in NextButtonHandler, so
            // the previous page receives the same helper.
            this._oobeArgs.OobeSetupHelper = this._oobeSetupHelper;

            this._oobeSetupHelper.GoBack(this._oobeArgs);

        }

    }

    
}
