/*
 * Shows the app's upgrade prompt and runs the update download behind it. The static entry points
 * ask UpgradeAppModelUtils on a background thread whether a newer version exists. On the main
 * thread they then either show an alert that opens a download page and quits the app, or present
 * this controller as a sheet. The sheet fills its labels from a lazily loaded static resource
 * instance. Its Yes button starts a download on a worker thread, and the progress and completion
 * callbacks hop back to the main thread. The "do not ask again" choice lives in _neverAgainFlag
 * and is written to app settings as the sheet disappears; it is read back to preset the checkbox
 * and to decide whether automatic checks notify at all.
 */
using System;
using System.IO;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using IXVEVO.ExtensionsVm;
using HPResourceInstance.Abstractions;

namespace Gotham_Mac.UpgradeApp
{
	[Register ("UpgradeAppViewController")]
	public class UpgradeAppViewController : BaseViewController
	{
		/// <summary>
		/// Backing fields for the exported properties below. Code that writes the fields directly,
		/// as Initialize does, sends no change notifications to observers.
		/// </summary>
		bool _downloadInProgress;
		int _downloadProgressValue;
		[Export("DownloadInProgress")]
		public bool DownloadInProgress {
			get { return _downloadInProgress; }
			set 
			{
				// WillChangeValue and DidChangeValue bracket the assignment so key-value observers
				// of "DownloadInProgress" see the change; the key string must match the Export
				// name.
				WillChangeValue (new NSString ("DownloadInProgress"));
				_downloadInProgress = value;
				DidChangeValue (new NSString ("DownloadInProgress"));
			}
		}
		/// <summary>
		/// Holds a whole percentage from 0 to 100, computed and clamped by UpdateDownloadProgress.
		/// </summary>
		[Export("DownloadProgressValue")]
		public int DownloadProgressValue {
			get { return _downloadProgressValue; }
			set 
			{
				WillChangeValue (new NSString ("DownloadProgressValue"));
				_downloadProgressValue = value;
				DidChangeValue (new NSString ("DownloadProgressValue"));
			}
		}

		/// <summary>
		/// Static, so all instances and the static methods share it; it is null until
		/// InsureResourceModuleLoaded runs, so every path that reads it must load it first.
		/// </summary>
		private static IResourceInstance _resourceInstance;
		/// <summary>
		/// True between ViewWillAppear and ViewWillDisappear; static so
		/// CheckForUpdatesDialogPresented can be queried without an instance.
		/// </summary>
		private static bool _checkForUpdatesDialog_Presented;
		/// <summary>
		/// Mirrors the checkbox state; ClosingDialog persists whatever value it holds when the
		/// sheet closes.
		/// </summary>
		private bool _neverAgainFlag;
		/// <summary>
		/// Set by Cancel and cleared by Yes; the download completion callback checks it and drops
		/// the result after a cancel.
		/// </summary>
		private bool _downloadCancelled;

		// Outlets
		[Outlet]
		private NSButton CancelDownloadButton { get; set; }

		[Outlet]
		private NSTextField DownloadingText { get; set; }

		[Outlet]
		private NSProgressIndicator DownloadProgressIndicator { get; set; }

		[Outlet]
		private NSButton NeverAgainCheckbox { get; set; }

		[Outlet]
		private NSTextField NewVersionAvailableText { get; set; }

		[Outlet]
		private NSTextField NewVersionAvailableTitleText { get; set; }

		[Outlet]
		private NSButton NoButton { get; set; }

		[Outlet]
		private NSButton YesButton { get; set; }

		// Static Methods
		public static bool RunningNewlyUpgradedApp(IXVEVO.Jarvis.Storage.IAppSettings appSettings)
		{
			return UpgradeAppModelUtils.RunningNewlyUpgradedApp (appSettings, _logHelper);
		}

		public static string GetAppVersionString()
		{
			return UpgradeAppModelUtils.GetAppVersionString (null);
		}

		public static void AutoCheckForUpdatesAsync(ViewController parentViewController)
		{
			// Runs the check on a new thread so the caller is not blocked; all UI work inside is
			// marshalled back with InvokeOnMainThread.
			new Thread(new ThreadStart(() => { AutoCheckForUpdates(parentViewController); })).Start();			
		}

		public static void AutoCheckForUpdates(ViewController parentViewController)
		{
			// With a null parent nothing is checked and nothing is shown.
			if (parentViewController != null)
			{
				InsureResourceModuleLoaded ();
				// Users who ticked "do not ask again" are never contacted by automatic checks.
				if (UserWantsUpdateNotifications (_appSettings))
				{
					UpgradeAppModelUtils.UpgradeIsAvailableAsync (parentViewController, (bool updateAvailable) =>
						{
							if (updateAvailable)
							{
								// The availability callback may arrive off the main thread, so the
								// alert and everything after it run on the main thread.
								parentViewController.InvokeOnMainThread(async () => 
									{
										AlertArguments alertInstallUpdate = new AlertArguments (Gotham_CustomControls.AlertStyle.Information, _resourceInstance.GetString ("UpdateTitle.Text"),
											_resourceInstance.GetString ("UpdateText.Text"), NSApplication.SharedApplication.ApplicationIconImage);
										alertInstallUpdate.AddButton (Gotham_CustomControls.AlertButtonStyle.Primary, _resourceInstance.GetString ("InstallUpdateBtn.Content"),1);
										// The alert has a single button, and the code continues
										// the same way however it closes: open the download page,
										// then quit.
										await parentViewController.DisplayAlert (alertInstallUpdate);
										string url = string.Empty;

										// Uses the server-provided download address when present;
										// otherwise it builds a fixed fallback address from two
										// parts.
										if (!string.IsNullOrEmpty(IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.EASYSTARTPRO_DOWNLOAD_URL))
										{
											_logHelper?.LogInfo (IXVEVO.Jarvis.Logger.LogLevel.Info, () => "InitializeServiceDiscovery(): Got the app download URL from WPP. url: " + IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.EASYSTARTPRO_DOWNLOAD_URL);
											url = IXVEVO.ExtensionsVm.Conventions.CommonConventionsPerServer.EASYSTARTPRO_DOWNLOAD_URL;
										}
										else
										{
											_logHelper?.LogError("InitializeServiceDiscovery() failed or the download URL was null, so using the fallback EasyStartPro download URL.");
											url = "https://setup.example";
											url += "/setup/easystartpro";
										}

										// Await forced save here because otherwise the upgrade attempt log won't be saved in time
										if (_logHelper != null) await _logHelper.ForceSaveLog(false);
										NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
										// Terminate comes last so the awaited log save and the URL
										// launch both happen before the app exits.
										NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
								});
							}
						},
						false);
				}
			}
		}

		public static void ManualCheckForUpdatesAsync(ViewController parentViewController)
		{
			new Thread(new ThreadStart(() => { ManualCheckForUpdates(parentViewController); })).Start();
		}

		public static void ManualCheckForUpdates(ViewController parentViewController)
		{
			// Loads resources first because the no-updates alert reached through
			// PresentUpgradeAppUI reads _resourceInstance.
			InsureResourceModuleLoaded ();
			PresentUpgradeAppUI (parentViewController, autoChecking: false);
		}

		public static void PresentUpgradeAppUI(ViewController parentViewController, bool autoChecking)
		{
			if (parentViewController != null)
			{				
				// Callback given to UpgradeIsAvailableAsync. When an update exists it presents a
				// fresh sheet; otherwise it shows the "up to date" alert only for manual checks,
				// so automatic checks stay silent.
				Action<bool> spawnUpgradeAppViewController = updateIsAvailable =>
				{
					parentViewController.InvokeOnMainThread (() =>
					{
						if (updateIsAvailable)
						{
							// Creat new UpgradeAppViewController and initialize. 
							var upgradeViewController = new UpgradeAppViewController ();

							// Display UpgradeAppView as a modal.
							parentViewController.PresentViewControllerAsSheet (upgradeViewController);
						}
						else
						{
							// Display warning that app is up to date.
							if (!autoChecking)
							{
								NoUpdatesAvailableAlert (parentViewController);
							}
						}
					});
				};

				// Check whether upgrade is available and also initialize CDM data.
				// Response is async sent to spawnUpgradeAppView.
				UpgradeAppModelUtils.UpgradeIsAvailableAsync (parentViewController, spawnUpgradeAppViewController, true);
			}
		}

		private static void NoUpdatesAvailableAlert(ViewController parentViewController)
		{
			string appName = IXVEVO.Jarvis.SysUtils.SystemInfoStatic.GetAppName ();
			// The localized format string takes the app name as its first argument.
			string alertMessage = string.Format (_resourceInstance.GetString ("UpdateNotAvailableFormat"), appName);
			AlertArguments alertArgs = new AlertArguments (Gotham_CustomControls.AlertStyle.Warning, appName, alertMessage);
			alertArgs.AddButton (Gotham_CustomControls.AlertButtonStyle.Primary, _resourceInstance.GetString("Ok"),1);
			// The alert task is not awaited, so this method returns as soon as the alert is
			// requested.
			parentViewController.DisplayAlert (alertArgs).ConfigureAwait (false);
		}

		public static bool CheckForUpdatesDialogPresented()
		{
			return _checkForUpdatesDialog_Presented;
		}

		public static bool UserWantsUpdateNotifications(IXVEVO.Jarvis.Storage.IAppSettings appSettings)
		{
			return !ReadNeverAgainValueFromAppPrefs (appSettings);
		}

		#region Constructors

		// Called when created from unmanaged code
		public UpgradeAppViewController (nint handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public UpgradeAppViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public UpgradeAppViewController () : base ("UpgradeAppView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
			// Each constructor calls this, so any instance has resources loaded before ViewDidLoad
			// fills its labels.
			InsureResourceModuleLoaded ();
			_downloadInProgress = false;
		}
		#endregion

		// This will return the strongly typed view for you
		public new UpgradeAppView View {
			// The cast throws if the loaded view is not an UpgradeAppView.
			get { return (UpgradeAppView)base.View; }
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			PrepViewController ();
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			_checkForUpdatesDialog_Presented = true;
		}
		public override void ViewDidAppear ()
		{
			base.ViewDidAppear ();
		}
		public override void ViewWillDisappear ()
		{
			// Saving before the base call means the never-again choice is persisted on every close
			// path: Yes success, No, Cancel or any other dismissal.
			ClosingDialog();
			base.ViewWillDisappear ();
			_checkForUpdatesDialog_Presented = false;
		}

		// Helper Methods
		// PrepViewController
		// Main setup and prep of UpgradeAppViewController
		void PrepViewController ()
		{
			// Fill in strings
			string newSoftwareAvailable = _resourceInstance.GetString ("NewSoftwareAvailable");
			NewVersionAvailableTitleText.StringValue = newSoftwareAvailable;
			string newSoftwarePromptFormat = _resourceInstance.GetString("NewSoftwarePromptFormat");
			string appVersionString = UpgradeAppModelUtils.GetServerAppVersionString (this, true);
			// The server's version string is inserted into the localized prompt.
			NewVersionAvailableText.StringValue = String.Format (newSoftwarePromptFormat, appVersionString);
			YesButton.Title = _resourceInstance.GetString ("Yes");
			NoButton.Title = _resourceInstance.GetString ("No");
			DownloadingText.StringValue = _resourceInstance.GetString ("Downloading");
			NeverAgainCheckbox.Title = _resourceInstance.GetString ("DoNotAskAgain");

			// Reset NewVersionAvailableText.StringValues
			NewVersionAvailableTitleText.StringValue = newSoftwareAvailable;

			// Set last remembered NeverAgain button state
			bool neverAgainFlag = ReadNeverAgainValueFromAppPrefs(_appSettings);
			// This sets both the checkbox and _neverAgainFlag, so closing without touching the
			// checkbox writes the same value back.
			SetNeverAgainButtonState (neverAgainFlag);

			// This is necessary in order to autosize the popover.
			View.LayoutSubtreeIfNeeded ();
		}

		private void DismissDialog()
		{
			DismissViewController (this);
		}

		private void ClosingDialog()
		{
			WriteNeverAgainValueToAppPrefs (_appSettings, _neverAgainFlag);
		}

		/// <summary>
		/// Enables the yes no buttons.
		/// </summary>
		/// <param name="enableThem">If set to <c>true</c> then enable them.</param>
		void EnableYesNoButtons(bool enableThem)
		{
			YesButton.Enabled = enableThem;
			NoButton.Enabled = enableThem;
		}

		void StartDownloadingDisplay ()
		{            
			// Marshalled to the main thread so any thread may call it; the property setter raises
			// the change notification for bound controls.
			InvokeOnMainThread (() => 
				{
					DownloadInProgress = true;
					EnableYesNoButtons (false);
				});
		}

		void StopDownloadingDisplay () 
		{            
			InvokeOnMainThread (() => 
				{
					DownloadInProgress = false;
					EnableYesNoButtons (true);
				});
		}

		/// <summary>
		/// Clamps its inputs and converts them to a percentage. For example, current -5 with total
		/// 0 becomes 0 of 1, giving 0%. Current 150 with total 100 raises the total to 150, giving
		/// 100%. Current 1 with total 3 gives 33, because the cast truncates.
		/// </summary>
		void UpdateDownloadProgress(int currentBytesRead, int totalBytesToRead)
		{
			InvokeOnMainThread (() =>
				{
					if (currentBytesRead < 0)
					{
						currentBytesRead = 0;
					}

					// Keeps the ratio at or below 1 so the percentage never exceeds 100.
					if (totalBytesToRead < currentBytesRead)
					{
						totalBytesToRead = currentBytesRead;
					}

					// Reached only when both values are 0 after the clamps above; a denominator of
					// 1 then yields 0%.
					if (totalBytesToRead == 0)
					{
						totalBytesToRead = 1;
					}

					// Percentage is the current read value, times 100, divided by the denominator.
					// Prevent divide by zero using check above.
					int percentage = (int)((((float)currentBytesRead)/((float)totalBytesToRead))*100);
					DownloadProgressValue = percentage;
				});
		}

		bool GetNeverAgainButtonState()
		{
			// Reading the checkbox also resyncs _neverAgainFlag with it.
			_neverAgainFlag = (NeverAgainCheckbox.State == NSCellStateValue.On);
			return _neverAgainFlag;
		}

		void SetNeverAgainButtonState(bool isOn)
		{
			NSCellStateValue value = isOn ? NSCellStateValue.On : NSCellStateValue.Off;
			NeverAgainCheckbox.State = value;
			_neverAgainFlag = isOn;
		}

		void DownloadCompleteAlert(string filename)
		{
			string text = _resourceInstance.GetString ("DownloadingInstructionsSuccessTitle");
			string format = _resourceInstance.GetString ("DownloadingInstructions");
			string message = String.Format (format, filename);
			AlertArguments alertArgs = new AlertArguments (Gotham_CustomControls.AlertStyle.Information, text, message);
			alertArgs.AddButton (Gotham_CustomControls.AlertButtonStyle.Primary, _resourceInstance.GetString("Ok"), 1);
			// The alert is not awaited; OnYes_Click dismisses the sheet right after calling this.
			DisplayAlert (alertArgs).ConfigureAwait (false);
		}

		void DownloadErrorAlert()
		{
			string text = _resourceInstance.GetString ("DownloadingUpdateFailedTitle");

			string message = _resourceInstance.GetString ("DownloadingUpdateFailedMsg");

			AlertArguments alertArgs = new AlertArguments (Gotham_CustomControls.AlertStyle.Warning, text, message);
			alertArgs.AddButton (Gotham_CustomControls.AlertButtonStyle.Primary, _resourceInstance.GetString("Ok"),1);
			DisplayAlert (alertArgs).ConfigureAwait (false);
		}

		// Static Methods

		static void InsureResourceModuleLoaded()
		{
			// The resource instance is fetched on the first call and reused afterwards.
			if (_resourceInstance == null) {_resourceInstance = ResourceModule.GetRegisteredInstance (ResourceModuleId.Gotham_Ultron_MacApp);}
		}

		static bool ReadNeverAgainValueFromAppPrefs(IXVEVO.Jarvis.Storage.IAppSettings appSettings)
		{
			return UpgradeAppModelUtils.ReadNeverAgainValueFromAppPrefs (appSettings);
		}

		private static void WriteNeverAgainValueToAppPrefs(IXVEVO.Jarvis.Storage.IAppSettings appSettings, bool NeverAgainFlagValue)
		{
			UpgradeAppModelUtils.WriteNeverAgainValueToAppPrefs (appSettings, NeverAgainFlagValue);
		}

		[Action ("OnDLCancel_Click:")]
		void OnDLCancel_Click (NSObject sender)
		{
			// The completion callback sees this flag and returns without alerts, file actions or
			// re-enabling the buttons.
			_downloadCancelled = true;
			DismissDialog ();
		}

		[Action ("OnNeverAgain_Click:")]
		void OnNeverAgain_Click (NSObject sender)
		{
			// Assumes the sender is the checkbox button; any other sender type throws on the cast.
			_neverAgainFlag = ((NSButton)sender).State == NSCellStateValue.On;
		}

		[Action ("OnNo_Click:")]
		void OnNo_Click (NSObject sender)
		{
			DismissDialog ();
		}

		[Action ("OnYes_Click:")]
		void OnYes_Click (NSObject sender)
		{
			// Reset so an earlier cancel does not suppress this run's completion.
			_downloadCancelled = false;
			// Display download progress 
			StartDownloadingDisplay();

			// The callback receives the success flag, the destination folder and the file name. On
			// success it alerts, dismisses the sheet and opens the folder. On failure it alerts
			// and deletes folder + "/" + file name. Either way it restores the buttons.
			Action<bool, string, string> downloadCompletionAction = (iDLSuccessful, iDestFolderPath, iDestFileName) =>
			{
				InvokeOnMainThread(() =>
					{
						if (_downloadCancelled)
						{
							return;
						}
						if (iDLSuccessful)
						{
							DownloadCompleteAlert(iDestFileName);
							DismissDialog ();
							NSWorkspace.SharedWorkspace.OpenFile (iDestFolderPath);
						}
						else
						{
							DownloadErrorAlert();
							File.Delete (iDestFolderPath + "/" + iDestFileName);
						}
						StopDownloadingDisplay();
					});
			};

			// Download file in worker thread
			new Thread (new ThreadStart (() => 
				{
					// UpdateDownloadProgress does its own main-thread marshalling, so it can be
					// called directly from the download thread.
					UpgradeAppModelUtils.DoFtpDownload(this, UpdateDownloadProgress, downloadCompletionAction);
				})).Start ();								
		}

		/// <summary>
		/// Releases the designer outlets.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			// Each outlet is disposed and nulled, so a second call finds only nulls and does
			// nothing.
			if (CancelDownloadButton != null) {
				CancelDownloadButton.Dispose ();
				CancelDownloadButton = null;
			}

			if (DownloadingText != null) {
				DownloadingText.Dispose ();
				DownloadingText = null;
			}

			if (DownloadProgressIndicator != null) {
				DownloadProgressIndicator.Dispose ();
				DownloadProgressIndicator = null;
			}

			if (NeverAgainCheckbox != null) {
				NeverAgainCheckbox.Dispose ();
				NeverAgainCheckbox = null;
			}

			if (NewVersionAvailableText != null) {
				NewVersionAvailableText.Dispose ();
				NewVersionAvailableText = null;
			}

			if (NewVersionAvailableTitleText != null) {
				NewVersionAvailableTitleText.Dispose ();
				NewVersionAvailableTitleText = null;
			}

			if (NoButton != null) {
				NoButton.Dispose ();
				NoButton = null;
			}

			if (YesButton != null) {
				YesButton.Dispose ();
				YesButton = null;
			}
		}
	}
}
