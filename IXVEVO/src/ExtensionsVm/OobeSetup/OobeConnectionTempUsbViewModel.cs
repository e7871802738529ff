/*
 * Backs the setup page for a temporary USB connection. FirstTimeInit stores the command arguments
 * and the shared setup helper. Initialize then sets up the shell title bar and the page's bindable
 * flags, and the button handlers move between pages through the helper. FirstTimeInit must run
 * before Initialize or any handler, because they use _oobeSetupHelper or _resourceInstance, which
 * stay null until then. Before each navigation the helper is written back into the arguments and
 * into HelperObject, so the arguments handed to GoToPage or GoBack carry it.
 */
namespace IXVEVO.ExtensionsVm.OobeSetup {
	using System;
	using IXVEVO.DataCollection;
	using IXVEVO.ExtensionViewModels;
	using IXVEVO.ExtensionViewModels.CommonUi;
	using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
	using IXVEVO.Jarvis.DeviceSvcs;
	using IXVEVO.Jarvis.Logger;
	using IXVEVO.Jarvis.SysUtils;
	using HPResourceInstance.Abstractions;

	public class OobeConnectionTempUsbViewModel : CancelPageViewModel {

		/// <summary>
		/// Load arguments
		/// </summary>
		/// <param name="oobeArgs">CommandEvent Extarguments</param>
		public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs) {
			if (oobeArgs == null) {
				throw new ArgumentNullException(nameof(oobeArgs));
			}

			_oobeArgs = oobeArgs;
			_oobeSetupHelper = oobeArgs.OobeSetupHelper;

			// The helper comes from inside the arguments, so non-null arguments that carry a null
			// helper also throw ArgumentNullException.
			if (_oobeSetupHelper == null) {
				throw new ArgumentNullException(nameof(_oobeSetupHelper));
			}

			this.ExtensionEventArgs = _oobeArgs;
			this.HelperObject = this._oobeSetupHelper;
			this._resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
			// Copies the session permission from the arguments onto the shared helper, so the
			// helper holds the same value as the arguments.
			_oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
		}

		public void NextButtonHandler() {
			// When the helper reports that setup is exiting, pressing Next does nothing. Otherwise
			// the helper is re-attached to the arguments and the flow moves to the
			// wait-for-printer page.
			if (!_oobeSetupHelper.ExitOobeSetup) {
				_oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
				this.HelperObject = this._oobeSetupHelper;
				this._oobeSetupHelper.GoToPage(PageId.OobeWaitForPrinter, _oobeArgs);
			}
		}

		public void Initialize() {
			// Sets up the shell title bar first: an empty cancel title, the elements for
			// PageId.OobeInitialize, this page's CancelButtonHandler as the cancel action, and
			// navigation and the software back button hidden.
			_oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
			_oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true);
			_oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
			_oobeSetupHelper.ShellTitleBar.HideNavigation(true);
			_oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
			// Every flag and the header are cleared before the final state is applied. The result
			// is the header from resources; OK, Back and Help shown; Continue hidden and disabled;
			// and the info overlay closed.
			this.TextHeader = string.Empty;
			this.IsTempUsbSelection = false;
			ShowBackButton = false;
			ShowOkButton = false;
			EnableContinueButton = false;
			ShowContinueButton = false;

			this.TextHeader = string.Empty;
			this.ShowCancelConfirmation = false;
			this.DisplayHelpButton = false;
			// Reads from the OobeSetup resource module fetched in FirstTimeInit; without that call
			// _resourceInstance is null and this line throws.
			this.TextHeader = _resourceInstance.GetString("USbSowHeader/Text");
			ShowOkButton = true;
			ShowContinueButton = false;
			IsTempUsbSelection = true;
			DisplayHelpButton = true;
			this.ShowUsbInfoHelpOverlay = false;
			ShowBackButton = true;
			_oobeSetupHelper.CurrentState = OobeProgressStates.ConnDet;
		}

		public void BackButtonHandler() {
			// Re-attaches the helper the same way as NextButtonHandler, but with no exit check,
			// then asks the helper to go back.
			_oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
			this.HelperObject = this._oobeSetupHelper;
			this._oobeSetupHelper.GoBack(_oobeArgs);
		}

		public void UsbInfoButtonHandler() {
			// The info and dismiss handlers only open or close the USB info overlay.
			this.ShowUsbInfoHelpOverlay = true;
		}
		public void UsbInfoDismissHandler() {
			this.ShowUsbInfoHelpOverlay = false;
		}
		public void MoreHelpButtonHandler() {
			// Launches the MOREHELP_URI support page through a new launcher, then closes the
			// overlay.
			IHPLauncher Launcher = new HPLauncher();
			Launcher.Launch(MOREHELP_URI);
			this.ShowUsbInfoHelpOverlay = false;
		}

		private readonly IDeviceManager _deviceManager;
		private IResourceInstance _resourceInstance;
		private IOobeSetupHelper _oobeSetupHelper;
		private ILogHelper _logger;
		private OobeExtCommandEventArgs _oobeArgs;
		private string _header;
		private bool _isTempUsbSelection;
		private bool _showOkButton;
		private bool _enableContinueButton;
		private bool _showContinueButton;
		private bool _showBackButton;
		private bool _waitingForSomeTime;
		private bool _showUsbInfoHelpOverlay;
		private bool _displayLaserHelp;
		private bool _displayHelpButton;
		private const string MOREHELP_URI = "http://www.printer-vendor.example/support/TangoClass/wifisetup";

		public string TextHeader {
			get => this._header;
			set => this.SetProperty(ref this._header, value);
		}

		public bool IsTempUsbSelection {
			get => this._isTempUsbSelection;
			set => this.SetProperty(ref this._isTempUsbSelection, value);
		}

		public bool ShowOkButton {
			get => this._showOkButton;
			set => this.SetProperty(ref this._showOkButton, value);
		}

		public bool EnableContinueButton {
			get => this._enableContinueButton;
			set => this.SetProperty(ref this._enableContinueButton, value);
		}

		public bool ShowContinueButton {
			get => this._showContinueButton;
			set => this.SetProperty(ref this._showContinueButton, value);
		}

		public bool ShowBackButton {
			get => this._showBackButton;
			set => this.SetProperty(ref this._showBackButton, value);
		}

		public bool WaitingForSomeTime {
			get => this._waitingForSomeTime;
			set => this.SetProperty(ref this._waitingForSomeTime, value);
		}

		public bool DisplayLaserHelpOverlay {
			get => this._displayLaserHelp;
			set => this.SetProperty(ref this._displayLaserHelp, value);
		}

		public bool ShowUsbInfoHelpOverlay {
			get => this._showUsbInfoHelpOverlay;
			set => this.SetProperty(ref this._showUsbInfoHelpOverlay, value);
		}

		public bool DisplayHelpButton {
			get => this._displayHelpButton;
			set => this.SetProperty(ref this._displayHelpButton, value);
		}

		/// <summary>
		/// Rejects a null logger, then a null device manager, and passes the OobeConnectionTempUsb
		/// page id to the base page.
		/// </summary>
		public OobeConnectionTempUsbViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeConnectionTempUsb) {
			if (logger == null) {
				throw new ArgumentNullException(nameof(logger));
			}

			if (deviceManager == null) {
				throw new ArgumentNullException(nameof(deviceManager));
			}

			this._deviceManager = deviceManager;
			this._logger = logger;
		}
	}
}
