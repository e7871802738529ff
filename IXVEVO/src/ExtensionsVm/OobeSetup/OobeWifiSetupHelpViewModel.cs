/*
 * Drives a Wi-Fi setup help page in out-of-box setup. FirstTimeInit stores the shared args and
 * helper and must come first, since the other methods use the helper unchecked. Each Initialize
 * resets the waiting flag, sets the helper's state to NewPrnChoice and rebuilds the title bar.
 * Next restarts device selection with the same args, and Back returns to whichever page the title
 * bar last navigated from.
 */
using System;
using IXVEVO.ExtensionViewModels.CommonUi;
using PageId = IXVEVO.ExtensionViewModels.CommonUi.PageId;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.DataCollection;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.OwsCommunication;
using System.Linq;


namespace IXVEVO.ExtensionsVm.OobeSetup
{
	public class OobeWifiSetupHelpViewModel : CancelPageViewModel
	{
		private readonly IDeviceManager _deviceManager;
		private IResourceInstance _resourceInstance = null;
		private bool _waitingForData;
		private IOobeSetupHelper _oobeSetupHelper = null;
		private ILogHelper _logger = null;
		private OobeExtCommandEventArgs _oobeArgs = null;



		/// <summary>
		/// Null checks run logger first, then device manager. Unlike the check in FirstTimeInit, no
		/// title-bar or state work happens here.
		/// </summary>
		public OobeWifiSetupHelpViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeWifiSetupHelp)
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
			set
			{
				SetProperty(ref _waitingForData, value);
			}
		}


		/// <summary>
		/// Called to inject dependencies during startup
		/// </summary>
		public void FirstTimeInit(OobeExtCommandEventArgs oobeArgs)
		{
			if (oobeArgs == null)
			{
				throw new ArgumentNullException(nameof(oobeArgs));
			}

			_oobeArgs = oobeArgs;
			_oobeSetupHelper = oobeArgs.OobeSetupHelper;
			// The helper must arrive inside the args; a null one is rejected here, not later
			// inside Initialize.
			if (_oobeSetupHelper == null)
			{
				throw new ArgumentNullException("_oobeSetupHelper");
			}
			ExtensionEventArgs = _oobeArgs;
			HelperObject = _oobeSetupHelper;
			_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.RoamImages);
		}




		/// <summary>
		/// Initializes state values
		/// </summary>
		public void Initialize()
		{
          // Cancel confirmation and the waiting flag are reset on every Initialize, so values from
          // an earlier visit do not carry over.
          this.ShowCancelConfirmation = false;
          this.WaitingForData = false;
          _oobeSetupHelper.ShellTitleBar.HideNavigation(true);
          // Passing false keeps the software back button visible, which BackButtonHandler serves.
          _oobeSetupHelper.ShellTitleBar.HideSwBackButton(false);
          // Every visit records NewPrnChoice as the setup state, replacing whatever state the
          // helper held.
          _oobeSetupHelper.CurrentState = OobeProgressStates.NewPrnChoice;

          _oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;

          _oobeSetupHelper.ShellTitleBar.SetTitleBarElements();
          _oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);
  
        }



		public void NextButtonHandler()
		{
			DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, PageId.OobeWifiSetupHelp.ToString(), "HardwareSetup-v01", "/", null, "SearchAgain", null, null);
			//We don't need a back button placed here when coming from this screen.
			_oobeSetupHelper.ShellTitleBar.ClearBackStackToHome();
			// Navigation happens after the back stack is cleared, so the device picker only has
			// home behind it. The title bar is then rebuilt with the device picker name.
			_oobeSetupHelper.ShellTitleBar.NavigateTo(PageId.DevicePicker, _oobeArgs);
			_oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, nameof(PageId.DevicePicker));
		}

		public void BackButtonHandler()
		{
			// Goes to the title bar's LastNavPageId and passes the same args object, so the
			// earlier page gets the shared helper back.
			_oobeSetupHelper.ShellTitleBar.NavigateTo(_oobeSetupHelper.ShellTitleBar.LastNavPageId, _oobeArgs);
		}

	}
}
