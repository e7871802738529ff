/*
 * Backs the setup page for a USB connection and follows the same pattern as the temporary-USB
 * page. FirstTimeInit stores the command arguments and the shared setup helper, Initialize sets up
 * the title bar and bindable flags, and Next or Back navigate through the helper. FirstTimeInit
 * must run first, because Initialize and both handlers use fields that it sets. This page has no
 * help overlay handlers, and its back handler passes the stored arguments straight to GoBack.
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

	public class OobeConnectionUsbViewModel : CancelPageViewModel {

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

			// The helper is taken from the arguments, so a null helper inside non-null arguments
			// throws after _oobeArgs has been stored.
			if (_oobeSetupHelper == null) {
				throw new ArgumentNullException(nameof(_oobeSetupHelper));
			}

			this.ExtensionEventArgs = _oobeArgs;
			this.HelperObject = this._oobeSetupHelper;
			this._resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
			_oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
		}

		public void NextButtonHandler() {
			// Does nothing once the helper reports that setup is exiting. Otherwise it re-attaches
			// the helper to the arguments and HelperObject and moves to the wait-for-printer page.
			if (!_oobeSetupHelper.ExitOobeSetup) {
				_oobeArgs.OobeSetupHelper = this._oobeSetupHelper;
				this.HelperObject = this._oobeSetupHelper;
				this._oobeSetupHelper.GoToPage(PageId.OobeWaitForPrinter, _oobeArgs);
			}
		}

		public void Initialize() {
			_oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
			_oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true);
			_oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
			_oobeSetupHelper.ShellTitleBar.HideNavigation(true);
			_oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
			// Header and buttons are reset before the final state is applied: header from the
			// UsbConnectHeader resource, OK and Back shown, Continue hidden and disabled, and
			// IsUsbSelection set.
			this.TextHeader = string.Empty;
			this.IsUsbSelection = false;
			ShowBackButton = false;
			ShowOkButton = false;
			EnableContinueButton = false;
			ShowContinueButton = false;

			this.TextHeader = string.Empty;
			this.ShowCancelConfirmation = false;
			this.TextHeader = _resourceInstance.GetString("UsbConnectHeader/Text");
			ShowOkButton = true;
			ShowContinueButton = false;
			IsUsbSelection = true;
			ShowBackButton = true;
			// Records ConnDet as the shared helper's progress state while this page is shown.
			_oobeSetupHelper.CurrentState = OobeProgressStates.ConnDet;
		}

		public void BackButtonHandler() {
			// Passes _oobeArgs as stored by FirstTimeInit or by the last NextButtonHandler call,
			// without re-attaching the helper first.
			this._oobeSetupHelper.GoBack(_oobeArgs);
		}

		private readonly IDeviceManager _deviceManager;
		private IResourceInstance _resourceInstance;
		private IOobeSetupHelper _oobeSetupHelper;
		private ILogHelper _logger;
		private OobeExtCommandEventArgs _oobeArgs;
		private string _header;
		private bool _isUsbSelection;
		private bool _showOkButton;
		private bool _enableContinueButton;
		private bool _showContinueButton;
		private bool _showBackButton;
		private bool _waitingForSomeTime;
		private bool _showUsbInfoHelpOverlay;
		private bool _displayHelpButton;
		private const string MOREHELP_URI = "http://www.printer-vendor.example/support/TangoClass/wifisetup";

		public string TextHeader {
			get => this._header;
			set => this.SetProperty(ref this._header, value);
		}

		public bool IsUsbSelection {
			get => this._isUsbSelection;
			set => this.SetProperty(ref this._isUsbSelection, value);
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

		/// <summary>
		/// Rejects a null logger, then a null device manager, and passes the OobeConnectionUsb page
		/// id to the base page.
		/// </summary>
		public OobeConnectionUsbViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeConnectionUsb) {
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
