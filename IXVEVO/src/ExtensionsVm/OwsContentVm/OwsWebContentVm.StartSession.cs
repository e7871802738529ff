/*
 * Runs the two setup-session phases of this view model and returns the resulting CurrentState.
 * StartOwsSession builds printer session data from the device. It then runs a login check or
 * default-state step on the UI thread, and hardware and postcard fetches off it, in parallel. It
 * merges their results, creates a session and runs StartOwsLoop on _sessionUrl.
 * StartUserOnboardingSession lazily initializes user session data and the logon service, populates
 * and creates a user session, then loops on _userSessionUrl. Both reset IsFlowCancelled on entry,
 * check it at several points, and record start/end timestamps and UI events for each step.
 */
namespace IXVEVO.ExtensionsVm.OwsContentVm
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using IXVEVO.OwsCommunication;
	using IXVEVO.CoreVm;
	using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
	using IXVEVO.Jarvis.Logger;
	using IXVEVO.Jarvis.Auth;
	using IXVEVO.Ows;
	using Newtonsoft.Json.Linq;
	using IXVEVO.Jarvis.DeviceSvcs;
	using IXVEVO.Jarvis.SysUtils;
	using IXVEVO.OwsCommunication.Abstractions;
	using IXVEVO.Jarvis.Http;
	using IXVEVO.Jarvis.DevSettings;
	using IXVEVO.Jarvis.Storage;
	using IXVEVO.DataCollection;
	using IXVEVO.ExtensionViewModels.CommonUi;
	using IXVEVO.ExtensionsVm.PrinterControlContentVm.DataClasses;

	public partial class OwsWebContentVm : BindableBase
	{
		/// <summary>
		/// The returned value is CurrentState as left by the branches below. isPostOobe switches
		/// the timestamp and event names to the PostOobe ones and sets the session's oobe flag to
		/// false. skipUserSession builds a printer session without a user onboarding session.
		/// </summary>
		public async Task<OobeOwsState> StartOwsSession(bool isPostOobe = false,OwsPostOobeFlow postOobeFlow=OwsPostOobeFlow.unknown, bool skipUserSession = false)
		{
			_logger?.LogEnter(() => $"StartingOwsSession for postoobe:{isPostOobe}");
			// Cleared on entry so a cancellation from an earlier run does not end this one; later
			// steps test it before logging in, before creating the session and after the loop.
			IsFlowCancelled = false;
			IsPostOobe = isPostOobe;
			// Decides both the login step (setDefaultSessionState instead of CheckUserLoggedIn)
			// and which session-creation branch runs.
			bool bNoUserOnboardingSession = false;
			if (skipUserSession)
			{
				bNoUserOnboardingSession = true;
			}

			await AsyncUiContext.Default.ExecuteOnUiThread(delegate
			{
				StateMessage = ResourceHelper.AppResources.CreatingSession;

			});

			// Start tick count; each LogTiming call below reports elapsed time against it.
			long local = DateTime.Now.Ticks;
			if (isPostOobe)
			{
				OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_PostOobeSession", DateTime.Now.ToString("O")));

				DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
					DataCollector.Instance.CurrentScreen,
					"PostOobe-v01", "/", "StartPostOobeSession");
				if (ShowScreenDetails)
					await AsyncUiContext.Default.ExecuteOnUiThread(delegate
					{
						ScreenDetails = "Gotham:OobeWebContent:Start_PostOobeSession";
					});

			}
			else
			{
				OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_OobeSession", DateTime.Now.ToString("O")));

				DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
					DataCollector.Instance.CurrentScreen,
					"HardwareSetup-v01", "/", "StartOobeSession");

				if (ShowScreenDetails)
					await AsyncUiContext.Default.ExecuteOnUiThread(delegate
				   {
					   ScreenDetails = "Gotham:OobeWebContent:Start_OobeSession";
				   });
			}


			try
			{
				// Sets a cache period of -1 on three device status URIs before the device data is
				// read. Any exception here is only logged, so session setup continues without it.
				IHttpProvider http = _deviceManager.DeviceOperationService.GetHttpProvider(CurrentDevice);
				if (http != null)
				{
					Uri uri = null;
					uri = HPHttpProvider.FormatUri(null, "/DevMgmt/ProductStatusDyn.xml");
					await http.SetCachePeriodForUri(uri, -1, null);

					uri = HPHttpProvider.FormatUri(null, "/OOBE/Status");
					await http.SetCachePeriodForUri(uri, -1, null);

					uri = HPHttpProvider.FormatUri(null, "/ePrint/ePrintConfigDyn.xml");
					await http.SetCachePeriodForUri(uri, -1, null);
				}
			}
			catch (Exception e1)
			{
				_logger?.LogException("error setting cache period", e1);
			}

			// Existing session data is reused; otherwise it is taken from _owsLib, and if that is
			// still null the method ends with Error.
			if (_sessionData == null)
			{
				_sessionData = _owsLib.SessionData;
			}
			if (_sessionData != null)
			{
				bool succeeded = false;
				// Reset before population; the failure branch below keeps ErrorDataValve if it was
				// set while the initial data was populated.
				CurrentState = OobeOwsState.NotStarted;

				// Only for the three Poobe launch sources, the "ucde" and "udl" objects from the
				// launch arguments replace those in the session data. A missing token leaves the
				// existing value untouched.
				if (OobeArgs.LaunchFrom == OobeLaunchFrom.PoobeCec.ToString() 
					|| OobeArgs.LaunchFrom == OobeLaunchFrom.PoobeDsp.ToString()
					|| OobeArgs.LaunchFrom == OobeLaunchFrom.PoobeEnC.ToString())
				{
					var jargs=(JObject)OobeArgs.additionalArgs;
					if(jargs!=null)
					{
						var ucdeToken = jargs.SelectToken("ucde");
						if (ucdeToken != null)
						{
							_sessionData.ucde = (JObject)ucdeToken;
						}

						var udlToken = jargs.SelectToken("udl");
						if (udlToken!=null)
						{
							_sessionData.udl = (JObject)udlToken;
						}

					}
				}

				// Start Build the session data.
				succeeded = await PopulateInitialData(isPostOobe);


				// Applied after PopulateInitialData, so for post-OOBE runs this value replaces
				// whatever population set.
				if (isPostOobe)
				{
					_sessionData.oobe = false;
				}

				// When population fails, a completed setup maps to EndSession. Otherwise the state
				// becomes ErrorMinLedm unless it is already ErrorDataValve.
				if (!succeeded)
				{
					if (OwsSetupCompleted)
					{
						//If OwsSetupCompleted or CDM CLAIM scenario 
						CurrentState = OobeOwsState.EndSession;
					}
					else if (CurrentState != OobeOwsState.ErrorDataValve)
					{
						CurrentState = OobeOwsState.ErrorMinLedm;
					}
				}
				else
				{
					// Collects the parallel work; the login task is added only when the flow is
					// not cancelled.
					List<Task> tasks=new List<Task>();
					_logger?.LogTiming("Done local Getting Initial Data from printer  ", local);

					if (!IsFlowCancelled && succeeded)
					{
						await SetTimestampToForceAuthentication();


						// Without a user onboarding session, user session data is initialized once
						// if absent, then default session state is applied on the UI thread.
						// Otherwise the logged-in check runs there instead.
						if(bNoUserOnboardingSession)
						{
							if (_userSessionData == null)
							{
								await _owsLib.InitializeUserSessionData();
								_userSessionData = _owsLib.UserSessionData;
							}
							var t7 = AsyncUiContext.Default.ExecuteOnUiThread(setDefaultSessionState);
							tasks.Add(t7);
						}
						else
						{
							var t1 = AsyncUiContext.Default.ExecuteOnUiThread(() => CheckUserLoggedIn(isPostOobe));
							tasks.Add(t1);
						}
					}


					// Hardware details and the postcard are fetched off the UI thread while the
					// login task runs; WhenAll waits for every task before any results are merged.
					var t2 = AsyncUiContext.Default.ExecuteOnNonUiThread(getHardwareDetails);
					tasks.Add(t2);

					var t3 = AsyncUiContext.Default.ExecuteOnNonUiThread(fetchPostcard);
					tasks.Add(t3);


					_logger?.LogTiming("local Getting all data from printer ", local);
					await Task.WhenAll(tasks);


					// Setup app and host data are copied only when both session objects exist.
					if (_sessionData != null && _userSessionData != null)
					{
						CopySetUpAppAndHost(_sessionData, _userSessionData, isPostOobe);
					}


					// A non-blank postcard already held by the user session is reused; otherwise a
					// new one is fetched into the printer session's device.
					if (_userSessionData?.device != null && !string.IsNullOrWhiteSpace(_userSessionData.device.cdmClaimPostcard))
					{
						_logger.LogInfo(LogLevel.Trace,"reuse the cdmClaimPostcard from userSession");
						_sessionData.device.cdmClaimPostcard = _userSessionData.device.cdmClaimPostcard;
					}
					else
					{
						_logger.LogInfo(LogLevel.Trace, "get new cdmClaimPostcard for printerSession");
						await GetPostcard(_sessionData.device);
					}


					// Unlike the postcard, any non-null fingerprint is reused, including an empty
					// one.
					if (_userSessionData?.device != null && _userSessionData.device.cdmPrinterFingerprintString  != null)
					{
						_logger.LogInfo(LogLevel.Trace, "reuse the cdmPrinterFingerprintString from userSession");
						_sessionData.device.cdmPrinterFingerprintString = _userSessionData.device.cdmPrinterFingerprintString;
					}
					else
					{
						_logger.LogInfo(LogLevel.Trace, "get new cdmPrinterFingerprintString for printerSession");
						await GetFingerPrint(_sessionData.device);
					}
					// Marks the setup app as having a printer password only for CDM printers whose
					// token the device service reports as available.
					if (IsCdmPrinter && _deviceManager.DeviceOperationService.IsCdmTokenAvailable(CurrentDevice))
					{
						_sessionData.setupApp.hasPrinterPassword = true;
					}

					_logger?.LogTiming("threads signalled now create session", local);

					bool bNoPrinterSession = false;

					// The token is only present when CheckUserLoggedIn found a completed user
					// onboarding and copied the access code in.
					var gotToken = !string.IsNullOrWhiteSpace(_sessionData.user.authz_access_token);
					_logger?.LogInfo(LogLevel.Debug,()=>$"Create ClaimToken gotToken:{gotToken}  tcreateUserSession:{_sessionData.features.createUserAccount}");

					// With no token, post-OOBE leaves createUserAccount null and OOBE sets it
					// true. With a token, the HP ID token is blanked instead.
					if (string.IsNullOrWhiteSpace(_sessionData.user.authz_access_token))
					{
						//PostOobe.only set create account to true when user signed in. the user info comes from the OOBE
						if (isPostOobe)
							_sessionData.features.createUserAccount = null;//do not set value
						else
							_sessionData.features.createUserAccount = true;
					}
					else
					{
						_sessionData.user.hpid_id_token = string.Empty;
					}

					if (!IsFlowCancelled)
					{
						// The two status-read error events are dropped. Whatever remains is
						// attached to the session and the list cleared, so events are not sent
						// twice.
						if (EventsInSessionCreation.Count > 0)
						{
							//remove the lev_xx 
							_=EventsInSessionCreation.RemoveAll(x => x.Action=="RcManifestGetError");
							_=EventsInSessionCreation.RemoveAll(x => x.Action=="RcStatusGetProductStatusError");

						}
						if (EventsInSessionCreation.Count > 0)
						{
							_logger?.LogInfo(LogLevel.Info, () => $"EventsInSessionCreation {EventsInSessionCreation.Count}");
							_sessionData.events = EventsInSessionCreation.ToArray();
							EventsInSessionCreation.Clear();
						}


						// Cleared so that a URL from an earlier run cannot start the loop below.
						_sessionUrl = string.Empty;
						// The printer-only path discards user session data and URL, then creates a
						// printer session.
						if (bNoUserOnboardingSession)
						{
							_userSessionData = null;
							_userSessionUrl = null;
							IsUserSession = false;

							await CreateSession();
							
						}
						else
						{
							// Otherwise a printer session is created only for a pending
							// printerInstallSession or postAfuPrinterInstallSession activity, and
							// that entry is removed so it is handled once. If PostOwsActivities is
							// null or empty, no session is created and the blank URL later yields
							// Error.
							if (PostOwsActivities != null && PostOwsActivities.Count>0)
							{
								if (PostOwsActivities.ContainsKey(OwsActivities.printerInstallSession.ToString()))
								{
									PostOwsActivities.Remove(OwsActivities.printerInstallSession.ToString());

									IsUserSession = false;
									await CreateSession();
									
								}
								else if (PostOwsActivities.ContainsKey(OwsActivities.postAfuPrinterInstallSession.ToString()))
								{
									PostOwsActivities.Remove(OwsActivities.postAfuPrinterInstallSession.ToString());
									// Builds the setting names from the lowercased UUID; for UUID
									// "AB12" they are "ExitPostFwUpdate_ab12" and
									// "FWUpdatePending_ab12". The pending setting is deleted only
									// after the first delete succeeds, and every failure is only
									// logged.
									var uuid = CurrentDevice.Uuid;
									uuid = uuid.ToLower();
									var old = OwsSupportedActionsEnum.ExitPostFwUpdate.ToString() + "_" + uuid;
									var oldPending = "FWUpdatePending_" + uuid;
									Setting oldSetting = await CommonHelper.GetSettingPartial(old);
									if (!string.IsNullOrEmpty(oldSetting?.SettingName))
									{
										if (await CommonHelper.DeleteSetting(oldSetting.SettingName))
										{
											_logger?.LogInfo(LogLevel.Trace, () => $"postAfuPrinterInstallSession delete setting {oldSetting?.SettingName}");
											if (await CommonHelper.DeleteSetting(oldPending))
											{
												_logger?.LogInfo(LogLevel.Trace, () => $"postAfuPrinterInstallSession delete setting {oldPending}");
											}
											else
											{
												_logger?.LogInfo(LogLevel.Trace, () => $"postAfuPrinterInstallSession delete setting {oldPending} failed");
											}
										}
										else
										{
											_logger?.LogInfo(LogLevel.Trace, () => $"postAfuPrinterInstallSession delete setting {oldSetting?.SettingName} failed");
										}
									}
									else
									{
										_logger?.LogInfo(LogLevel.Trace, () => $"postAfuPrinterInstallSession setting not found {old}");
									}
									IsUserSession = false;
									// The session data built above is discarded before this
									// session is created.
									_sessionData = null;
									await CreateSession();


								}
								else
								{
									_logger?.LogError($"PostOwsActivities did not have printerInstallSession");
									// Marks the case with pending activities but neither install
									// session, so the later failure branch leaves CurrentState
									// unchanged instead of setting Error.
									bNoPrinterSession = true;
								}
							}

						}



					}

					_logger?.LogTiming("Done Creating Session ", local);


					if (isPostOobe)
					{
						OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_PostOobeSession", DateTime.Now.ToString("O")));

						DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
							DataCollector.Instance.CurrentScreen,
							"PostOobe-v01", "/", "EndPostOobeSession");
						if (ShowScreenDetails)
							await AsyncUiContext.Default.ExecuteOnUiThread(delegate
							{
								ScreenDetails = "Gotham:OobeWebContent:End_PostOobeSession";
							});
					}
					else
					{
						OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_OobeSession", DateTime.Now.ToString("O")));

						DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
							DataCollector.Instance.CurrentScreen,
							"HardwareSetup-v01", "/", "EndOobeSession");

						if (ShowScreenDetails)
							await AsyncUiContext.Default.ExecuteOnUiThread(delegate
							{
								ScreenDetails = "Gotham:OobeWebContent:End_OobeSession";
							});
					}

					// The loop runs only with a session URL and no cancellation. Action command
					// lists and _noRemainingActions are reset first so the loop starts with no
					// commands from a previous session.
					if (!IsFlowCancelled && !string.IsNullOrWhiteSpace(_sessionUrl))
					{
						_actionCommands.Clear();
						_exitActionCommands.Clear();
						_noRemainingActions = false;

						OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_OwsLoopPrinterSession", DateTime.Now.ToString("O")));

						DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
							DataCollector.Instance.CurrentScreen,
							"HardwareSetup-v01", "/", "StartOwsLoopPrinterSession");
						if (ShowScreenDetails)
							await AsyncUiContext.Default.ExecuteOnUiThread(delegate
							{
								ScreenDetails = "Gotham:OobeWebContent:Start_OwsLoopPrinterSession";
							});

						await StartOwsLoop(_sessionUrl);



						OobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_OwsLoopPrinterSession", DateTime.Now.ToString("O")));

						DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
							DataCollector.Instance.CurrentScreen,
							"HardwareSetup-v01", "/", "EndOwsLoopPrinterSession");
						if (ShowScreenDetails)
							await AsyncUiContext.Default.ExecuteOnUiThread(delegate
							{
								ScreenDetails = "Gotham:OobeWebContent:End_OwsLoopPrinterSession";
							});

						// After the loop, a normal finish becomes EndSession unless a firmware
						// update is in progress. A cancel during GetSetupCommands becomes
						// GetSetupCommandsCancel, and any other cancelled state is kept.
						if (!IsFlowCancelled)
						{
							if (CurrentState != OobeOwsState.InFwUpdate)
							{
								CurrentState = OobeOwsState.EndSession;
							}
						}
						else
						{
							if (CurrentState == OobeOwsState.GetSetupCommands)
							{
								CurrentState = OobeOwsState.GetSetupCommandsCancel;
							}
						}
					}
					else
					{
						_logger?.LogInfo(LogLevel.Warning, "flowcancelled or null _sessionUrl", true);

						// Cancellation maps to Cancelled unless a firmware update is in progress.
						// Without cancellation, a missing URL is Error except in the
						// no-printer-session case.
						if (IsFlowCancelled)
						{
							if (CurrentState != OobeOwsState.InFwUpdate)
							{
								CurrentState = OobeOwsState.Cancelled;
							}
						}
						else
						{
							if (!bNoPrinterSession)
							{
								CurrentState = OobeOwsState.Error;
							}
						}

					}
				}
			}
			else
			{
				CurrentState = OobeOwsState.Error;
			}
			_logger?.LogExit(() => $"exit  CurrentState:{CurrentState} ");
			return CurrentState;
		}

		/// <summary>
		/// Returns true only when the stored setting value equals Boolean.TrueString ("True"). A
		/// missing setting, any other value or a null _appSettings returns false.
		/// </summary>
		private async Task<bool> GetIsUserOnboardingDone()
		{
			bool isUserOnboardingDone = false;

			if (_appSettings != null)
			{
				Setting setting = await CommonHelper.GetSetting("UserOnboardingCompleted");
				isUserOnboardingDone = setting?.SettingValue == Boolean.TrueString;
			}
			else
			{
				Logger?.LogError("_appSettings is null");
			}
			return isUserOnboardingDone;
		}
		/// <summary>
		/// Fetches a token with an empty lifetime requirement list and sets UserLoggedIn on
		/// success. The access code goes into session data only when user onboarding is complete.
		/// With no logon service, or if the fetch fails, nothing changes.
		/// </summary>
		private async Task CheckUserLoggedIn(bool isPostOobe)
		{
			if (_logonService != null)
			{
				var worked = await _logonService.FetchToken(new List<TokenLifetimeRequirement>(), false, _logonService.CurrentTenancy?.OrgId);
				if (worked)
				{
					CurrentState = OobeOwsState.UserLoggedIn;
					bool isUserOnboardingDone = await GetIsUserOnboardingDone();
					if (isUserOnboardingDone)
					{
						_sessionData.user.authz_access_token = _logonService.AccessCode;
					}
				}
			}
		}

		/// <summary>
		/// Runs the user onboarding session and returns CurrentState. _oobeArgs supplies the
		/// timestamp list, onboarding type, AlpacaId and the locked tile's sort id.
		/// </summary>
		public async Task<OobeOwsState> StartUserOnboardingSession(OobeExtCommandEventArgs _oobeArgs, bool isPostOobe = false)
		{
			_logger?.LogEnter(() => $"StartUserOnboardingSession poobe:{isPostOobe}");

			IsFlowCancelled = false;
			long local = DateTime.Now.Ticks;
			_oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_CreateUserSession", DateTime.Now.ToString("O")));

			DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
				DataCollector.Instance.CurrentScreen,
				"UserOnboarding-v01", "/", "StartCreateUserSession");
			await AsyncUiContext.Default.ExecuteOnUiThread(delegate
			{
				ScreenDetails = "Gotham:OobeWebContent:Start_CreateUserSession";
				ChangeSpinnerText((int)SpinnerState.SettingUpSession, SpinnerType.userOnboarding);
			});
			
			// User session data and the logon service are created only when absent; UserOrgs is
			// initialized at most once, on the run that creates the logon service.
			if (_userSessionData == null)
			{
				await _owsLib.InitializeUserSessionData();
				_userSessionData = _owsLib.UserSessionData;
			}

			if (_logonService == null)
			{
				_logonService = await _owsLib.InitializeLogonService();
				if (!UserOrgs.Initialized)
				{
					UserOrgs.Initialize(_logonService, _developerSettings, Logger);
				}
			}

			if (_userSessionData != null)
			{
				CurrentState = OobeOwsState.NotStarted;
				// Resets the spinner to the device-onboarding text for printer setup so earlier
				// spinner text is not left showing.
				await AsyncUiContext.Default.ExecuteOnUiThread(delegate
				{
					//The spinner text display with first "Getting ready communication with printer" for not onboarded user
					//and we call below One more time to avoid the old spinner text display while onboarding user.
					if (_oobeArgs.onBoardingType == OwsSetupOnboardingType.printerSetup)
					{
						ChangeSpinnerText((int)SpinnerState.SettingUpSession, SpinnerType.deviceOnboarding);
					}
				});
				// The sort id is passed as null when there is no locked tile or app item.
				await PopulateUserSession(_oobeArgs.AlpacaId, _oobeArgs.onBoardingType, _oobeArgs.lockedTile?.AppItem?.SortId,isPostOobe); //populate session creation
				await CreateUserSession();

				_oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_CreateUserSession", DateTime.Now.ToString("O")));

				DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
					DataCollector.Instance.CurrentScreen,
					"UserOnboarding-v01", "/", "EndCreateUserSession");
				if (ShowScreenDetails)
					await AsyncUiContext.Default.ExecuteOnUiThread(delegate
					{
						ScreenDetails = "Gotham:OobeWebContent:End_CreateUserSession";
					});

				_logger?.LogTiming("Done Creating Session ", local);

				// The loop runs only with a user session URL and no cancellation; the action
				// command lists are cleared first.
				if (!IsFlowCancelled && !string.IsNullOrWhiteSpace(_userSessionUrl))
				{
					_actionCommands.Clear();
					_exitActionCommands.Clear();

					_oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("Start_OwsLoopUserSession", DateTime.Now.ToString("O")));
					DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
						DataCollector.Instance.CurrentScreen,
						"UserOnboarding-v01", "/", "StartOwsLoopUserSession");

					if (ShowScreenDetails)
						await AsyncUiContext.Default.ExecuteOnUiThread(delegate
						{
							ScreenDetails = "Gotham:OobeWebContent:Start_OwsLoopUserSession";
						});
					await StartOwsLoop(_userSessionUrl);

					if (ShowScreenDetails)
						await AsyncUiContext.Default.ExecuteOnUiThread(delegate
						{
							ScreenDetails = "Gotham:OobeWebContent:End_OwsLoopUserSession";
						});

					_oobeArgs.OobeSetupHelper.SaveTimeStamps.Add(new KeyValuePair<string, string>("End_OwsLoopUserSession", DateTime.Now.ToString("O")));

					DataCollector.Instance.AddToSimpleUiEventDataArray(SimpleUiAction.ScreenDisplayed,
						DataCollector.Instance.CurrentScreen,
						"UserOnboarding-v01", "/", "EndOwsLoopUserSession");

					// A finished loop ends the session and, only with app settings present and the
					// privacy notice accepted, deletes the two onboarding settings. Failed deletes
					// are only logged. A cancel during the loop leaves the state as the loop set
					// it.
					if (!IsFlowCancelled)
					{


						CurrentState = OobeOwsState.EndSession;
						if (_appSettings != null && AppPrivacyNoticeAccepted)
						{
							if (!await CommonHelper.DeleteSetting("OwsOnboardingTypeNeeded"))
							{
								Logger?.LogError(() => $"setting not found or not deleted OwsOnboardingTypeNeeded");

							}
							if (!await CommonHelper.DeleteSetting("AppPrivacyNoticeAccepted"))
							{
								Logger?.LogError(() => $"setting not found or not deleted AppPrivacyNoticeAccepted");
							}
						}
						else
						{
							Logger?.LogError(() => $"_appSettings is null or AppPrivacyNoticeAccepted is {AppPrivacyNoticeAccepted}");
						}




					}
				}
				else
				{
					_logger?.LogInfo(LogLevel.Warning, "flowcancelled or null _userSessionUrl", true);

					// Without a loop, cancellation maps to Cancelled and a missing URL to Error.
					if (IsFlowCancelled)
					{
						CurrentState = OobeOwsState.Cancelled;
					}
					else
					{
						CurrentState = OobeOwsState.Error;
					}
				}
			}
			else
			{
				// Error when user session data could not be initialized.
				CurrentState = OobeOwsState.Error;
			}

			_logger?.LogExit(() => $"StartUserOnboardingSession {CurrentState}");

			return CurrentState;
		}

	}
}
