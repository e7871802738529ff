/*
 * Runs the page reached after OWS activities finish and decides where setup goes next.
 * FirstTimeInit must run first: it stores the shared helper and args and resolves the ShareTarget
 * command. Initialize reads the helper's CurrentState to set the header and ShowCongrats, advances
 * some states, and runs SetupSmartDriver. NextButtonHandler then works in two passes over the
 * PostOwsActivities entries. The first pass decides on the invite page and the second on manual
 * install, congrats or home. Each skipped step is appended to CumulativeStateString, and consumed
 * entries are removed so a later pass does not repeat them.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.ExtensionBase;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.OwsCommunication;
using HPResourceInstance.Abstractions;
using System.Collections.Generic;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
	public class OobeOwsDoneViewModel : CancelPageViewModel
	{
		readonly IDeviceManager _deviceManager;
		private IResourceInstance _resourceInstance;
		private bool _waitingForData;
		private string _headerText;
		private IOobeSetupHelper _oobeSetupHelper;
		private readonly ILogHelper _logger;
		private OobeExtCommandEventArgs _oobeArgs;
		private string _printerModelName;
		private IAppSettings _appSettings;

		private string _screenDetails;
		private bool _showScreenDetails;

		/// <summary>
		/// The getter rebuilds the name on every read, so a value given to the setter lasts only
		/// until the next read. Discovered printer info wins, then the current device, then
		/// NetworkPrinterDisplayName. For example, with no discovered info and a current device,
		/// the device's ModelName is returned.
		/// </summary>
		public string PrinterModelName
		{
			get
			{
				if (_oobeSetupHelper.DiscoveredPrinterInfo != null)
				{
					_printerModelName = _oobeSetupHelper.DiscoveredPrinterInfo.ModelName;
				}
				else if (_oobeSetupHelper.CurrentDevice != null)
				{
					_printerModelName = _oobeSetupHelper.CurrentDevice.ModelName;
				}
				else
				{
					_printerModelName = _oobeSetupHelper.NetworkPrinterDisplayName;
				}
				return _printerModelName;
			}
			set
			{
				SetProperty(ref _printerModelName, value);
			}
		}

		/// <summary>
		/// A plain auto-property with no change notification. It is reset by Initialize and gates
		/// the second pass of NextButtonHandler.
		/// </summary>
		public bool ShowCongrats { get; set; }

		public bool WaitingForData
		{
			get { return _waitingForData; }
			set
			{
				SetProperty(ref _waitingForData, value);
			}
		}

		public string HeaderText
		{
			get { return _headerText; }
			set
			{
				SetProperty(ref _headerText, value);
			}
		}

		public string ScreenDetails
		{
			get { return _screenDetails; }
			set
			{
				SetProperty(ref _screenDetails, value);
			}
		}

		public bool ShowScreenDetails
		{
			get { return _showScreenDetails; }
			set
			{
				SetProperty(ref _showScreenDetails, value);
			}
		}

		/// <summary>
		/// First pass, skipped when ShowCongrats is already set or the state is Home: either open
		/// the invite page or set ShowCongrats. Second pass, when ShowCongrats is set: go to manual
		/// install, congrats or home. In the Home state, with ShowCongrats unset, setup just goes
		/// home.
		/// </summary>
		public async void NextButtonHandler()
		{
			_logger.LogEnter(() => { return $"OwsDoneViewModel NextButtonHandler with {_oobeSetupHelper.CurrentState} & ShowCongrats={ShowCongrats}"; });
			if (!_oobeSetupHelper.ExitOobeSetup)
			{
				// USB connections never see the invite page and go straight to the second pass.
				if (_oobeSetupHelper.ConnectionTypeSelected == ConnectionType.Usb)
				{
					_logger.LogInfo(LogLevel.Debug, "OwsDoneViewModel USB so skip Invite");
					ShowCongrats = true;
				}
				else if (!ShowCongrats && _oobeSetupHelper.CurrentState != OobeProgressStates.Home)
				{
					bool dummy = false;
					// Here dummy being true means "skip the invite". A stored
					// printFromOtherDevices value of true therefore skips it, just like a missing
					// entry or SkipInvitePrint. Only a stored false opens the invite.
					if (_oobeSetupHelper.PostOwsActivities != null && _oobeSetupHelper.PostOwsActivities.Count > 0)
					{
						if (!_oobeSetupHelper.SkipInvitePrint)
						{
							if (_oobeSetupHelper.PostOwsActivities.ContainsKey(OwsActivities.printFromOtherDevices.ToString()))
							{
								dummy = _oobeSetupHelper.PostOwsActivities[OwsActivities.printFromOtherDevices.ToString()];
							}
							else
							{
								_oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.NoInvite.ToString() + ",");
								_logger?.LogInfo(LogLevel.Debug, "no printFromOtherDevices in PostOwsActivities");
								dummy = true;
								// When firstPrint is also absent, NoWowPrint is recorded now and
								// SkipInvitePrint is set. Later steps then treat both steps as
								// skipped.
								if (!_oobeSetupHelper.SkipInvitePrint)
								{
									if (!_oobeSetupHelper.PostOwsActivities.ContainsKey(OwsActivities.firstPrint.ToString()))
									{
										_oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.NoWowPrint.ToString() + ",");
										_oobeSetupHelper.SkipInvitePrint = true;
									}
								}
							}
						}
						else
						{
							_oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.NoInvite.ToString() + ",");
							_logger?.LogInfo(LogLevel.Debug, "no printFromOtherDevices in PostOwsActivities");
							dummy = true;
						}
					}
					else
					{
						// With no activities at all, both steps are recorded as skipped. Each
						// marker is comma-terminated, for example "NoInvite,NoWowPrint,".
						_logger?.LogInfo(LogLevel.Debug, "no PostOwsActivities");
						_oobeSetupHelper.SkipInvitePrint = true;
						_oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.NoInvite.ToString() + ",");
						_oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.NoWowPrint.ToString() + ",");
						dummy = true;

					}
					if (dummy)
					{
						// With SkipInvitePrint set, an associated device ends setup at home.
						// Otherwise congrats follows, including when CurrentDevice is null.
						if (_oobeSetupHelper.SkipInvitePrint)
						{
							if (_oobeSetupHelper.CurrentDevice?.IsAssociated == true)
							{
								_logger?.LogInfo(LogLevel.Verbose, " SkipInvitePrint set and device is installed, going home");
								_oobeSetupHelper.GoHome(_oobeArgs);
                            }
							else
							{
								ShowCongrats = true;
							}
						}
						else
						{
							ShowCongrats = true;
						}
					}
					else
					{
						// The state is set to Invite before navigating, so the next Initialize
						// shows congrats. The entry is removed so the first pass cannot route to
						// the invite again.
						_oobeSetupHelper.CurrentState = OobeProgressStates.Invite;
						ShareTargetHandler(this);
						if (_oobeSetupHelper.PostOwsActivities != null)
						{
							if (_oobeSetupHelper.PostOwsActivities.ContainsKey(OwsActivities.printFromOtherDevices.ToString()))
							{
								_oobeSetupHelper.PostOwsActivities.Remove(OwsActivities.printFromOtherDevices.ToString());
							}
						}
					}
				}
				if (ShowCongrats)
				{
					// Checked only when not yet installed, so that IsDeviceInstalled is current
					// before the routing test below.
					if (!_oobeSetupHelper.IsDeviceInstalled)
					{
						await _oobeSetupHelper.CheckAssociatednessSaveDevice();
					}
					// Manual install happens when the device is not installed and either
					// SmartClick is off, or it is on and the platform is Windows. With a null
					// CurrentDevice both comparisons are false, and the else branch runs.
					if ((!_oobeSetupHelper.IsDeviceInstalled && _oobeSetupHelper.CurrentDevice?.IsSmartClickEnabled == false)
					    || (!_oobeSetupHelper.IsDeviceInstalled && _oobeSetupHelper.CurrentDevice?.IsSmartClickEnabled == true
					    && _oobeSetupHelper?.SetupUtils?.SystemUtilities?.SystemInfo?.GetPlatform() == HP_Platform.Windows))
					{
						_oobeArgs.OobeSetupHelper = _oobeSetupHelper;
						base.HelperObject = _oobeSetupHelper;
						_logger?.LogInfo(LogLevel.Debug, "go to OobeManualInstall");
						_oobeSetupHelper.GoToPage(PageId.OobeManualInstall, _oobeArgs);
					}
					else
					{
						// Same lookup as the first pass, keyed on firstPrint. A stored false leads
						// to the congrats page; true, a missing entry, SkipInvitePrint or no
						// activities lead home.
						bool dummy = false;
                        if (_oobeSetupHelper.PostOwsActivities != null && _oobeSetupHelper.PostOwsActivities.Count > 0)
                        {
                            if (!_oobeSetupHelper.SkipInvitePrint)
                            {
                                if (_oobeSetupHelper.PostOwsActivities.ContainsKey(OwsActivities.firstPrint.ToString()))
                                {
                                    dummy = _oobeSetupHelper.PostOwsActivities[OwsActivities.firstPrint.ToString()];
                                }
                                else
                                {
                                    _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.NoWowPrint.ToString() + ",");
									_logger?.LogInfo(LogLevel.Debug, "no firstPrint in PostOwsActivities");
									dummy = true;
                                }
                            }
                            else
                            {
                                _oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.NoWowPrint.ToString() + ",");
                                _logger?.LogInfo(LogLevel.Debug, "no firstPrint in PostOwsActivities");
                                dummy = true;
                            }
                        }
                        else
						{
							_oobeSetupHelper.CumulativeStateString.Append(OobeProgressStates.NoWowPrint.ToString() + ",");
							_logger?.LogInfo(LogLevel.Debug, "no PostOwsActivities");
							dummy = true;
						}
						if (dummy)
						{
							_oobeSetupHelper.GoHome(_oobeArgs);
						}
						else
						{
							// The entry is removed after navigating, so a return to this page goes
							// home instead of showing congrats twice.
							_oobeSetupHelper.GoToPage(PageId.OobeCongrats, _oobeArgs);
							if (_oobeSetupHelper.PostOwsActivities != null)
							{
								if (_oobeSetupHelper.PostOwsActivities.ContainsKey(OwsActivities.firstPrint.ToString()))
								{
									_oobeSetupHelper.PostOwsActivities.Remove(OwsActivities.firstPrint.ToString());
								}
							}
						}
					}
				}
				else if (_oobeSetupHelper.CurrentState == OobeProgressStates.Home)
				{
					// Returns before the exit log, so this path logs only its entry.
					_oobeSetupHelper.GoHome(_oobeArgs);
					return;
				}
			}
			_logger.LogExit(() => { return $"OwsDoneViewModel NextButtonHandler with {_oobeSetupHelper.CurrentState}"; });
		}

		public OobeOwsDoneViewModel(IDeviceManager deviceManager,IAppSettings appSettings,ILogHelper logger) : base(PageId.OobeOwsDone)
		{
            // Set before the argument checks, so the flag starts true; Initialize clears it and
            // sets it again at its end.
            WaitingForData = true;

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (deviceManager == null)
            {
                throw new ArgumentNullException("deviceManager");
            }
            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings");
            }

            this._deviceManager = deviceManager;
            _logger = logger;
            _appSettings = appSettings;
           
        }

		/// <summary>
		/// Throws on null args or a null helper. It shares both with the base page and copies the
		/// OWS session permission onto the helper.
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
			base.HelperObject = _oobeSetupHelper;
			base.ExtensionEventArgs = _oobeArgs;
			_resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.OobeSetup);
			_oobeSetupHelper.CanCreateOwsSession = _oobeArgs.CanCreateOwsSession;
            if (_oobeArgs.Commands != null)
            {
                // The first non-null command keyed "ShareTarget" is kept. If none matches,
                // ShareTargetCmd keeps its previous value.
                foreach (var cmd in _oobeArgs.Commands)
                {
                    if (cmd != null && cmd.KeyName == "ShareTarget")
                    {
                        _oobeSetupHelper.ShareTargetCmd = cmd;
                        break;
                    }
                }
            }
            else {
                _logger?.LogInfo(LogLevel.Debug, "coming from UserOnb create dummy commands");
                // With no command list, a default ShareTarget command aimed at the invite page is
                // built. ShareTargetHandler then always has a target.
                _oobeSetupHelper.ShareTargetCmd = new GenericCommand("ShareTarget",new Dictionary<String, String>())
                { AnalyticsLabel = "/ShareTarget/ShareTarget",CommandPageType = PageId.OobeInvite}; }
        }

		/// <summary>
		/// Must run after FirstTimeInit. It clears the page, derives the header and ShowCongrats
		/// from CurrentState, moves some states on, and finally marks OWS done.
		/// </summary>
		public async Task Initialize()
		{
			_logger?.LogEnter(() => { return $"CurrentState : {_oobeSetupHelper.CurrentState}"; });
			if (_oobeSetupHelper.DeveloperSettings.IsCustomFeatureEnabled("ShowScreenNames"))
			{
				ScreenDetails = "Gotham:OobeOwsDone:Post ows activities";
				ShowScreenDetails = true;
			}
			_oobeSetupHelper.ShellTitleBar.SetTitleBarElements(null, PageId.OobeInitialize, false, false, null, false, false);
			_oobeSetupHelper.ShellTitleBar.HideNavigation(true);
			_oobeSetupHelper.ShellTitleBar.HideSwBackButton(true);
			ShowCancelConfirmation = false;
			ShowCongrats = false;
			WaitingForData = false;
			// The header is chosen from the state before the transitions below change it. For
			// example, StartOws shows the invite header unless a device was picked, although the
			// state then becomes OwsCmplt.
			if (_oobeSetupHelper.CurrentState == OobeProgressStates.StartOws)
			{
				if (_oobeSetupHelper.IsDevicePicked)
				{
					HeaderText = string.Empty;
				}
				else
				{
					HeaderText = _resourceInstance.GetString("SetupCompleteInvite/Text");
				}
			}
			else if (_oobeSetupHelper.CurrentState == OobeProgressStates.Invite || _oobeSetupHelper.CurrentState == OobeProgressStates.OwsCmplt)
			{
				if (_oobeSetupHelper.IsPostOobe)
				{
					HeaderText = string.Empty;
				}
				else
				{
					HeaderText = _resourceInstance.GetString("SetupComplete/Text");
				}
			}
			// StartOws becomes OwsCmplt and the recent selection is saved. Invite retitles the
			// page and shows congrats. WowPrint becomes Home, so the next button goes home.
			// Congrats returns to OwsCmplt. Manual install or device added or installed shows
			// congrats.
			if (_oobeSetupHelper.CurrentState == OobeProgressStates.StartOws)
			{
				_logger?.LogInfo(LogLevel.Debug, $"CurrentState is {nameof(OobeProgressStates.StartOws)}");
				_oobeSetupHelper.CurrentState = OobeProgressStates.OwsCmplt;
				await _oobeSetupHelper.SaveRecentSelectedItem();
			}
			else if (_oobeSetupHelper.CurrentState == OobeProgressStates.Invite)
			{
				_oobeSetupHelper.ShellTitleBar.SetTitleBarElements(_resourceInstance.GetString("OobeSetup"), PageId.OobeInitialize, false, false, null, false, false);
				ShowCongrats = true;
			}
			else if (_oobeSetupHelper.CurrentState == OobeProgressStates.WowPrint)
			{
				_oobeSetupHelper.CurrentState = OobeProgressStates.Home;
			}
			else if (_oobeSetupHelper.CurrentState == OobeProgressStates.Congrats)
			{
				_oobeSetupHelper.CurrentState = OobeProgressStates.OwsCmplt;
			}
			else if (_oobeSetupHelper.CurrentState == OobeProgressStates.ManualInstall || _oobeSetupHelper.CurrentState == OobeProgressStates.DevAdded ||
			         _oobeSetupHelper.CurrentState == OobeProgressStates.DevInstalled)
			{
				ShowCongrats = true;
			}
			_logger?.LogInfo(LogLevel.Debug, () => { return $"OwsDoneViewModel Initialize with CurrentState:{_oobeSetupHelper.CurrentState}"; });
			// This is checked after the transitions. A StartOws entry, now OwsCmplt, therefore
			// also sets up the smart driver.
			if (_oobeSetupHelper.CurrentState == OobeProgressStates.OwsCmplt || _oobeSetupHelper.CurrentState == OobeProgressStates.OwsFail ||
			    _oobeSetupHelper.CurrentState == OobeProgressStates.OwsCmplt2n || _oobeSetupHelper.CurrentState == OobeProgressStates.OwsCmpltUsb
			    || _oobeSetupHelper.CurrentState == OobeProgressStates.OwsCancel)
			{
				await _oobeSetupHelper.SetupSmartDriver();
			}
			// Set only after all awaited work has finished.
			WaitingForData = true;
			_oobeSetupHelper.IsOwsDone = true;
			_logger?.LogExit();
		}

		/// <summary>
		/// Opens whichever page the share-target command names and flags the args as an invite
		/// launched from setup. With no command it goes home instead.
		/// </summary>
		private void ShareTargetHandler(object obj)
		{
            if (_oobeSetupHelper.ShareTargetCmd != null)
                {
                  _oobeArgs.InviteLaunchFromOobe = true;
                  _oobeSetupHelper.GoToPage(_oobeSetupHelper.ShareTargetCmd.CommandPageType, _oobeArgs);
                                return;
            }
			_oobeSetupHelper.GoHome(_oobeArgs);
		}

		

    }
}
