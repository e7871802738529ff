/*
 * Drives the page shown during out-of-box setup for enterprise Wi-Fi authentication, showing one
 * of two messages depending on how setup reached it. FirstTimeInit must run before Initialize or
 * either handler, because those dereference the setup helper without null checks. Initialize reads
 * the helper's CurrentState to choose the message. The support and try-again handlers then use
 * that choice to label the UI event they send. The shared OobeExtCommandEventArgs and helper are
 * handed on unchanged when the user goes back to the connections page.
 */
using System;
using IXVEVO.ExtensionViewModels.CommonUi;
using PageId = IXVEVO.ExtensionViewModels.CommonUi.PageId;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using HPResourceInstance.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.SysUtils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using IXVEVO.DataCollection;
using IXVEVO.Jarvis.DevSettings;


namespace IXVEVO.ExtensionsVm.OobeSetup
{
	public class OobeWifiEnterpriseAuthViewModel : CancelPageViewModel
	{
		private readonly IDeviceManager _deviceManager;
		private IResourceInstance _resourceInstance = null;
		private bool _displayConnectedText;
		private bool _displaySelectedText;
		private IOobeSetupHelper _oobeSetupHelper = null;
		private ILogHelper _logger = null;
		private OobeExtCommandEventArgs _oobeArgs = null;


		/// <summary>
		/// Rejects a null logger before a null device manager, so a call with both null reports the
		/// logger. The cancel confirmation is turned off here once, not in Initialize.
		/// </summary>
		public OobeWifiEnterpriseAuthViewModel(IDeviceManager deviceManager, ILogHelper logger) : base(PageId.OobeWifiEnterpriseAuth)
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
			this.ShowCancelConfirmation = false;
		}
		public bool DisplayConnectedText
		{
			get { return _displayConnectedText; }
			set
			{
				SetProperty(ref _displayConnectedText, value);
			}
		}
		public bool DisplaySelectedText
		{
			get { return _displaySelectedText; }
			set
			{
				SetProperty(ref _displaySelectedText, value);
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
			// The helper comes from the args, not the constructor. A null here is rejected because
			// Initialize and the handlers call it directly.
			if (_oobeSetupHelper == null)
			{
				throw new ArgumentNullException("_oobeSetupHelper");
			}
			// The same args and helper are also stored in the inherited properties, so the base
			// page holds the objects this class works with.
			ExtensionEventArgs = _oobeArgs;
			HelperObject = _oobeSetupHelper;
			_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.RoamImages);
			// Copies the session flag from the args onto the shared helper, so it is set before
			// any later page reads it from the helper.
			_oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
		}




		public void Initialize()
		{

			_logger?.LogEnter();

			// The cancel title is cleared before SetTitleBarElements so the refreshed title bar
			// uses the empty title. Cancel is then routed to the inherited CancelButtonHandler.
			_oobeSetupHelper.ShellTitleBar.CancelButtonTitle = string.Empty;
			_oobeSetupHelper.ShellTitleBar.SetTitleBarElements();

			_oobeSetupHelper.ShellTitleBar.SetCancelEventhandlerAction(CancelButtonHandler);

			_oobeSetupHelper.ShellTitleBar.HideNavigation(true);
			_oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
			// Both flags are reset first, so at most one ends up true. A state other than
			// EntAuthSelected or EntAuthConnected leaves both false, and neither message shows.
			this.DisplaySelectedText = false;
			this.DisplayConnectedText = false;
			if (_oobeSetupHelper.CurrentState == OobeProgressStates.EntAuthSelected)
			{
				_logger?.LogInfo("Came from SelectWifiPassword page");
				this.DisplaySelectedText = true;
			}
			else
			{
				if (_oobeSetupHelper.CurrentState == OobeProgressStates.EntAuthConnected)
				{
					_logger?.LogInfo("Came from PrinterNetwork page");
					this.DisplayConnectedText = true;
				}
			}  
			_logger?.LogExit();
			return;

		}

		public void SupportButtonHandler()
		{
			// Both handlers do nothing once the helper reports ExitOobeSetup.
			if (!_oobeSetupHelper.ExitOobeSetup)
			{
				IHPLauncher hpLauncher = new HPLauncher();
				hpLauncher.Launch("http://www.vendor-support.example/support");
				// The event label depends only on DisplaySelectedText: "Support" when it is true,
				// otherwise "Connected", which includes the case where neither message is shown.
				if (this.DisplaySelectedText)
				{
					DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, PageId.OobeWifiEnterpriseAuth.ToString(), null, "HardwareSetup-v01", "Selected", "Support", null, null);
				}
				else
				{
					DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, PageId.OobeWifiEnterpriseAuth.ToString(), null, "HardwareSetup-v01", "Selected", "Connected", null, null);
				}
			}
		}

		/// <summary>
		///  Returns to the connections page
		/// </summary>
		public void TryAgainHandler()
		{
			if (!_oobeSetupHelper.ExitOobeSetup)
			{
				// The helper is put back on the args and HelperObject before navigating, so the
				// connections page receives the same helper. The UI event is sent only after
				// GoToPage returns.
				_oobeArgs.OobeSetupHelper = _oobeSetupHelper;
				this.HelperObject = _oobeSetupHelper;
				_oobeSetupHelper.GoToPage(PageId.OobeConnections, _oobeArgs);
				if (this.DisplaySelectedText)
				{
					DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, PageId.OobeWifiEnterpriseAuth.ToString(), null, "HardwareSetup-v01", "TryAgain", "Support", null, null);
				}
				else
				{
					DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ControlButtonClicked, PageId.OobeWifiEnterpriseAuth.ToString(), null, "HardwareSetup-v01", "TryAgain", "Connected", null, null);
				}

			}
		}
	}
}
