/*
 * Shows and toggles the SmartTaskEnabledForAllPrinters app setting. Initialize reads it from the
 * file named by _settingsFileString and sets IsSmartTasksEnabled from the stored text.
 * EnableDisableCommand saves the opposite of the current flag and reports the click to the tracker
 * when one exists. It then waits two seconds and reads the setting back through Initialize.
 * SetSettingsFileString and SetVersionString supply the file and version used by those reads and
 * writes.
 */
using System;
using System.Threading.Tasks;

using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.Storage;
using HPResourceInstance.Abstractions;

namespace IXVEVO.ExtensionsVm.SmartTasks
{
	public class SmartTasksEnableDisableViewModel : BindableBase
	{
		private readonly IResourceInstance _smartTasksResourceInstance;

		private IAppSettings _appSettings;
		private BindableCommand _enableDisableCommand;
		private string _versionString;
		private string _settingsFileString;

		#region Properties

		private bool _isSmartTasksEnabled;
		public bool IsSmartTasksEnabled
		{
			get { return _isSmartTasksEnabled; }
			set { SetProperty(ref _isSmartTasksEnabled, value); }
		}

		public BindableCommand EnableDisableCommand
		{
			get
			{
				// Created on first access and cached, so every binding shares one command
				// instance.
				return _enableDisableCommand ?? (_enableDisableCommand = new BindableCommand(
						   async () => { await EnableDisable(); }));
			}
		}

		#endregion

		#region Constructor

		public SmartTasksEnableDisableViewModel(IAppSettings appSettings) :
			base(PageId.SmartTasksEnableDisable, PageId.PrinterInfoMaster)
		{
			_smartTasksResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.SmartTasks);

			_appSettings = appSettings;

			Initialize();
		}

		#endregion

		#region Logger

		public ILogHelper Logger { get; set; }

		#endregion

		#region public methods

		/// <summary>
		/// Being async void, callers do not wait for it; the flag changes, with notification, once
		/// the read completes. A missing setting, or any text other than Boolean.TrueString, shows
		/// smart tasks as disabled.
		/// </summary>
		public async void Initialize()
		{
			Logger?.LogEnter();

			Setting setting = await _appSettings.GetAppSetting(_settingsFileString, "SmartTaskEnabledForAllPrinters");
			if (setting != null)
			{
				IsSmartTasksEnabled = (setting.SettingValue == Boolean.TrueString);
			}
			else
			{
				IsSmartTasksEnabled = false;
			}

			Logger?.LogExit(() => { return $"IsSmartTasksEnabled:{IsSmartTasksEnabled}"; });
		}

		public void SetVersionString(string versionString)
		{
			_versionString = versionString;
		}

		public void SetSettingsFileString(string settingsFile)
		{
			_settingsFileString = settingsFile;
		}
		#endregion

		#region private methods

		private async Task EnableDisable()
		{
			// Writes the inverse of the displayed flag: enabled saves "False", disabled saves
			// "True", and the tracking label names the new state.
			if (IsSmartTasksEnabled)
			{

				await _appSettings.SaveAppSetting(_settingsFileString, _versionString, "SmartTaskEnabledForAllPrinters", Boolean.FalseString);
				// With no tracker instance the new value is still saved, just not reported.
				if (AppTracking.Abstractions.TrackerSingleton.Instance != null)
				{
					await AppTracking.Abstractions.TrackerSingleton.Instance.PdsmqApi.ButtonClickedAsync(AppTracking.Abstractions.TrackerSingleton.Instance.AppFlow, null, this.ThisPageId.ToString(), null, "Disable", null, null);
				}
			}
			else
			{

				await _appSettings.SaveAppSetting(_settingsFileString, _versionString, "SmartTaskEnabledForAllPrinters", Boolean.TrueString);
				if (AppTracking.Abstractions.TrackerSingleton.Instance != null)
				{
					await AppTracking.Abstractions.TrackerSingleton.Instance.PdsmqApi.ButtonClickedAsync(AppTracking.Abstractions.TrackerSingleton.Instance.AppFlow, null, this.ThisPageId.ToString(), null, "Enable", null, null);
				}
			}
			//Workaround: Save Setting by 2sec delay and then Initialize(): Do same as Native lage 
			await Task.Delay(2000);
			// Re-reading rather than flipping IsSmartTasksEnabled directly keeps the flag in line
			// with what was actually stored.
			Initialize();

		}

		#endregion
	}
}
