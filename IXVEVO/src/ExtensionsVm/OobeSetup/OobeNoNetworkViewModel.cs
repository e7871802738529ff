/*
 * Runs the setup page shown when no network is found, where the user either joins a Wi-Fi network
 * or falls back to USB. FirstTimeInit must run first, because Initialize and NextButtonHandler use
 * the helper and args it stores. Initialize resets the page to its question view.
 * RadioButtonHandler reveals OK, and NextButtonHandler either switches to the connect view or
 * leaves through the helper's navigation.
 */
using System;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.ExtensionBase;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeNoNetworkViewModel : CancelPageViewModel
	{
		readonly IDeviceManager _deviceManager;
		private HPResourceInstance.Abstractions.IResourceInstance _resourceInstance;

		private bool _waitingForData;
		private bool _showConnectToNetworkPage;
		private bool _yesConnectToNetworkSelected;
		private bool _noThanksSelected;
		private bool _showOKButton;
		private int _loopCount;
		private IOobeSetupHelper _oobeSetupHelper;
		private readonly ILogHelper _logger;
		private OobeExtCommandEventArgs _oobeArgs;
        public OobeNoNetworkViewModel(IDeviceManager deviceManager,ILogHelper logger) : base(PageId.OobeNoNetwork)
		{
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }
    
            this._deviceManager = deviceManager;
            _logger = logger;
           
		}

		public bool WaitingForData
		{
			get { return _waitingForData; }
			set
			{
				SetProperty(ref _waitingForData, value);
			}
		}

		public bool ShowConnectToNetworkPage
		{
			get { return _showConnectToNetworkPage; }
			set
			{
				SetProperty(ref _showConnectToNetworkPage, value);
			}
		}

		public bool YesConnectToNetworkSelected
		{
			get { return _yesConnectToNetworkSelected; }
			set
			{
				SetProperty(ref _yesConnectToNetworkSelected, value);
			}
		}

		public bool NoThanksSelected
		{
			get { return _noThanksSelected; }
			set
			{
				SetProperty(ref _noThanksSelected, value);
			}
		}

		public bool ShowOKButton
		{
			get { return _showOKButton; }
			set
			{
				SetProperty(ref _showOKButton, value);
			}
		}

		/// <summary>
		/// Shares the args and their helper with the base page, so cancel handling uses the same
		/// objects, and throws if either is null.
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
			base.ExtensionEventArgs = _oobeArgs;
			base.HelperObject = _oobeSetupHelper;
			_resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.OobeSetup);
			_oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
		}

		/// <summary>
		/// Does nothing while the helper reports setup is exiting. A first press with "yes"
		/// selected only switches to the connect-to-network view, and any other first press leaves
		/// the page. A press from the connect view refreshes Wi-Fi profiles and goes back.
		/// </summary>
		public async void NextButtonHandler()
		{
			if (!_oobeSetupHelper.ExitOobeSetup)
			{
				if (!ShowConnectToNetworkPage)
				{
					_loopCount++;
					if (YesConnectToNetworkSelected)
					{
                        
                        _oobeSetupHelper.JustChangedToWifiNetwork = true;
						ShowConnectToNetworkPage = true;
						ShowOKButton = false;
					}
					else
					{
                        _oobeSetupHelper.JustChangedToWifiNetwork = false;
						_loopCount = 0;
						_oobeArgs.OobeSetupHelper = _oobeSetupHelper;
						base.HelperObject = _oobeSetupHelper;
						// A device already on USB goes straight home. With no current device, or a
						// non-USB one, USB is chosen and its connection page is opened.
						if (_oobeSetupHelper.CurrentDevice != null && _oobeSetupHelper.CurrentDevice.IsUsbConnected)
						{
							_oobeSetupHelper.GoHome(_oobeArgs);
						}
						else
						{
							_oobeSetupHelper.ConnectionTypeSelected = ConnectionType.Usb;
							_oobeSetupHelper.GoToPage(PageId.OobeConnectionUsb, _oobeArgs);
						}

					}
				}
				else
				{
					ShowOKButton = false;
					if (_oobeSetupHelper.WifiAdapter != null)
					{
						// Awaited before going back so connected profiles are re-read first; with
						// no adapter the refresh is skipped.
						await _oobeSetupHelper.WifiAdapter.GetConnectedProfiles();
                    }
                    _oobeSetupHelper.JustChangedToWifiNetwork = true;
                    ShowConnectToNetworkPage = false;
					_loopCount = 0;
					_oobeSetupHelper.GoBack(_oobeArgs);

				}
			}
		}

		/// <summary>
		/// Resets every flag, including _loopCount, so a revisited page starts with no option
		/// chosen and OK hidden. It also wires only cancel into the title bar and records
		/// NoNetwFound as the state.
		/// </summary>
		public void Initialize()
		{
			_oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
			_oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, true);
			_oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
			_oobeSetupHelper.ShellTitleBar.HideNavigation(true);
			_oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
			WaitingForData = false;
			ShowCancelConfirmation = false;
			_oobeSetupHelper.CurrentState = OobeProgressStates.NoNetwFound;
			ShowConnectToNetworkPage = false;
			YesConnectToNetworkSelected = false;
			NoThanksSelected = false;
			ShowOKButton = false;
			_loopCount = 0;
		}

		/// <summary>
		/// Any choice shows OK. Which option was picked is read later from
		/// YesConnectToNetworkSelected.
		/// </summary>
		public void RadioButtonHandler()
		{
			ShowOKButton = true;
		}

	}
}
