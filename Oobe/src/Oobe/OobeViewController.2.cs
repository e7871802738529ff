/*
 * Provides the shared base for the setup wizard's pages. A page must have Wizard assigned before
 * its view loads, and it listens to the wizard's shared buttons only while it is on screen,
 * through virtual handlers that do nothing unless a subclass overrides them. The class also offers
 * common error alerts that turn the user's choice into a retry flag or a PageSubId, a sharing
 * picker for invitation text, and a filtered list of the printers installed on the system.
 * Localized strings come from one static resource instance that is loaded the first time any page
 * is constructed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using AppKit;
using CoreGraphics;
using Oobe.DependencyServices.WelcomeSetup;
using Foundation;
using CrashTracker.Shared;
using DataCollection;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.AppTracking.Abstractions;
using IXVEVO.DataCollection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionViewModels.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.HpSysUtils.Network.LoggingUtils;
using IXVEVO.Jarvis.ServiceRouting;
using IXVEVO.Jarvis.WebView;
using IXVEVO.Jarvis.WebViewCore;
using HPResourceInstance.Abstractions;
using PrintCore;

namespace Oobe
{
	public class OobeViewController : BaseViewController
	{
		/// <summary>
		/// Must be assigned before the view loads, because ViewDidLoad throws when it is null and
		/// the appear and disappear methods use it without checking.
		/// </summary>
		public OobeWizardViewController Wizard;
		public const string INSTALLED_CACHE = "InstalledDevicesList.xml";
        /// <summary>
        /// The four scheme prefixes below are compared case-sensitively (ordinal) against the start
        /// of each printer's device URL in GetCurrentlyInstalledPrinters.
        /// </summary>
        public const string IPP_PREFIX = "ipp://";
        public const string TCPIP_PREFIX = "lpd://";
        public const string SOCKET_PREFIX = "socket://";
        public const string USB_PREFIX = "usb://";
		/// <summary>
		/// Static, so every page and subclass shares one instance; it stays null until the first
		/// Initialize call fills it.
		/// </summary>
		protected static IResourceInstance _resourceInstance;

		public OobeViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		public OobeViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		/// <summary>
		/// The base receives viewName, so the page loads the nib it names.
		/// </summary>
		public OobeViewController(string viewName, NSBundle bundle) : base(viewName, bundle)
		{
			Initialize();
		}

		private void Initialize()
		{
			// The null check means the registry lookup runs only once, from whichever constructor
			// runs first; later pages reuse the cached instance.
			if (_resourceInstance == null)
			{
				_resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
			}
		}

	    #region View Lifecycle

	    public override void ViewDidLoad()
	    {
	        base.ViewDidLoad();
	        // The check comes after base.ViewDidLoad, so a page built without a wizard fails at
	        // load time with a clear message instead of a null reference in ViewWillAppear.
	        if (Wizard == null)
	        {
                throw new ArgumentException(Class.Name + " - The Wizard property must be set.");
	        }
	    }

	    public override void ViewWillAppear()
	    {
	        base.ViewWillAppear();

	        // Handlers are added here and removed in ViewWillDisappear, so only the visible page
	        // reacts to the wizard's shared buttons. Without the removal, hidden pages would keep
	        // handling clicks, and the wizard's events would keep references to them.
	        Wizard.HomeButtonClickEvent += HandleHomeButtonClick;
	        Wizard.LeftButtonClickEvent += HandleLeftButtonClick;
	        Wizard.MiddleButtonClickEvent += HandleMiddleButtonClick;
	        Wizard.RightButtonClickEvent += HandleRightButtonClick;
			Wizard.ConfirmCancelClickEvent += HandleConfirmCancelClick;
			Wizard.HyperLinkMiddleButtonClickEvent += HyperLinkMiddleButtonClick;
		}

	    public override void ViewWillDisappear()
	    {
	        base.ViewWillDisappear();

	        Wizard.HomeButtonClickEvent -= HandleHomeButtonClick;
	        Wizard.LeftButtonClickEvent -= HandleLeftButtonClick;
	        Wizard.MiddleButtonClickEvent -= HandleMiddleButtonClick;
	        Wizard.RightButtonClickEvent -= HandleRightButtonClick;
			Wizard.ConfirmCancelClickEvent -= HandleConfirmCancelClick;
			Wizard.HyperLinkMiddleButtonClickEvent -= HyperLinkMiddleButtonClick;
		}

        #endregion

		#region Event Handler implementations

		/// <summary>
		/// These are empty defaults, so a subclass overrides only the buttons its page uses.
		/// </summary>
		public virtual void HandleHomeButtonClick(object sender, EventArgs args)
		{
		}

		public virtual void HandleLeftButtonClick(object sender, EventArgs args)
		{
		}

		public virtual void HandleMiddleButtonClick(object sender, EventArgs args)
		{
		}

		public virtual void HandleRightButtonClick(object sender, EventArgs args)
		{
		}

		public virtual void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
		{
		}

		public virtual void HyperLinkMiddleButtonClick(object sender, EventArgs args)
		{
		}

		#endregion

		#region Common modals
		/// <summary>
		/// Returns true only when Retry is chosen. Choosing Network Settings navigates to the
		/// internet selection page and returns false, and a null result also returns false. An
		/// empty title or text falls back to the generic resource strings.
		/// </summary>
		protected async Task<bool> ShowIccDialog(string title, string text, NetworkDiagnosticsStatus iccStatus)
		{
			bool retry = false;
			string alertTitle = !string.IsNullOrEmpty(title) ? title : _resourceInstance.GetString("GenericIccTitle.Text");
			string alertBody = !string.IsNullOrEmpty(text) ? text : _resourceInstance.GetString("GenericIccText.Text");

			AlertArguments dialog = new AlertArguments(AlertStyle.Error, alertTitle, alertBody);
			dialog.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("RetryButton.Content"), (int)AlertChoice.Retry);
			dialog.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("NetworkSettings.Content"), (int)AlertChoice.NetworkSettings);

			// Show the alert
			AlertResultCommandArgs alertResults = await DisplayAlert(dialog);

			if (alertResults != null)
			{
				switch (alertResults.Value)
				{
					case (int)AlertChoice.Retry:
						retry = true;
						break;
					case (int)AlertChoice.NetworkSettings:
					{
						// The navigation starts from here, so the caller only sees false and
						// should not navigate again.
						RaiseNavigationCommandEvent(PageId.OobeInternetSelection);
						break;
					}
				}
			}

			return retry;
		}

		protected async Task<PageSubId> ShowNonIccDialog(string title, string text, bool showSkip)
		{
			PageSubId response = PageSubId.NoneSelected;
			string alertBody = string.Empty;
			// Queried before the alert is shown so the link handler can read the answer without
			// awaiting; a null answer is treated as not a Plus printer.
			bool? bIsHpPlus = await Wizard.OobeCommandArgs.OobeSetupHelper.IsHpPlusPrinter();

			string alertTitle = !string.IsNullOrEmpty(title) ? title : _resourceInstance.GetString("NonICCErrorTitle.Text");
			// The default body is resource strings joined by blank lines ("<br><br>"); the skip
			// sentence is appended only when showSkip is set, matching the Skip button added
			// below.
			if (string.IsNullOrEmpty(text))
			{
				alertBody = _resourceInstance.GetString("NonICCErrorText.Text");
				alertBody += "<br><br>";
				alertBody += _resourceInstance.GetString("NonICCErrorText1.Text");
				alertBody += "<br><br>";
				alertBody += _resourceInstance.GetString("NonICCErrorText2.Text");
				if (showSkip)
				{
					alertBody += " ";
					alertBody += _resourceInstance.GetString("NonICCErrorText3.Text");
				}
				// Rewrites the link markup "NavigateUri='#hpsupport'" into "Id=hpsupport" so the
				// alert reports clicks on that link by id through GetWebLink.
				alertBody = alertBody.Replace("NavigateUri='#hpsupport'", "Id=hpsupport");
			}
			// Caller-supplied text is used as given, without the link rewrite.
			string alertBody1 = !string.IsNullOrEmpty(text) ? text : alertBody;

			AlertArguments dialog = new AlertArguments(AlertStyle.Error, alertTitle, alertBody1);
			dialog.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("RetryButton.Content"), (int)AlertChoice.Retry);

			IResourceInstance resourceInstance1 = ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome);
			dialog.AddButton(AlertButtonStyle.Secondary, resourceInstance1.GetString("RestartBtn.Content"), (int)AlertChoice.Restart);

			if (showSkip)
			{
				dialog.AddButton(AlertButtonStyle.Link, _resourceInstance.GetString("SkipButton.Content"), (int)AlertChoice.Skip);
			}

			// The link handler is registered only when the body contains "Id=", whether it came
			// from the rewrite or from the caller's own text.
			if (alertBody1.Contains("Id="))
			{
				dialog.GetWebLink((alert, linkArgs) =>
				{
					if (linkArgs != null && linkArgs.Id == "hpsupport")
					{
					    // A true answer opens the Plus support page; false or null opens the
					    // standard support page.
					    if (bIsHpPlus.HasValue && bIsHpPlus.Value)
					    {
							// Plus printer launch the Plus support URL
							NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.printer-vendor.example/plus-support"));
					    }
					    else
					    {
							// Standard printer launch the support site
							NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.printer-vendor.example/support"));
						}
					}
				});
			}

			// Show the alert
			AlertResultCommandArgs alertResults = await DisplayAlert(dialog);

			// Retry maps to KPIRetry, Restart to KPIRestart and Skip to KPISkip; a null result or
			// any other value leaves NoneSelected.
			if (alertResults != null)
			{
				switch (alertResults.Value)
				{
					case (int)AlertChoice.Retry:
						response = PageSubId.KPIRetry;
						break;
					case (int)AlertChoice.Restart:
						response = PageSubId.KPIRestart;
						break;
					case (int)AlertChoice.Skip:
						response = PageSubId.KPISkip;
						break;
				}
			}

			return response;
		}

		/// <summary>
		/// Follows the same pattern as ShowNonIccDialog but never offers Skip, so it returns only
		/// KPIRetry, KPIRestart or NoneSelected. pageId is used only in the data-collection path
		/// and defaults to PrinterSetupError.
		/// </summary>
		protected async Task<PageSubId> ShowLostConnectionDialog(string title, string text, PageId pageId = PageId.PrinterSetupError)
		{
			PageSubId response = PageSubId.NoneSelected;
			string alertBody = string.Empty;
			bool? bIsHpPlus = await Wizard.OobeCommandArgs.OobeSetupHelper.IsHpPlusPrinter();

			string alertTitle = !string.IsNullOrEmpty(title) ? title : _resourceInstance.GetString("LostConnectionErrorTitle.Text");
			if (string.IsNullOrEmpty(text))
			{
				alertBody = _resourceInstance.GetString("LostConnectionErrorSubTitle.Text");
				alertBody += "<br><br>";
				alertBody += _resourceInstance.GetString("LostConnectionErrorBullet1.Text");
				alertBody += "<br><br>";
				alertBody += _resourceInstance.GetString("LostConnectionErrorBullet2.Text");
				alertBody += "<br><br>";
				alertBody += _resourceInstance.GetString("LostConnectionErrorBullet3.Text");
				alertBody += "<br><br>";
				alertBody += _resourceInstance.GetString("LostConnectionErrorRestartInstruction.Text");
				alertBody += "<br><br>";
				alertBody += _resourceInstance.GetString("LostConnectionErrorSupportInstruction.Text");

				alertBody = alertBody.Replace("NavigateUri='#hpsupport'", "Id=hpsupport");
			}

			string alertBody1 = !string.IsNullOrEmpty(text) ? text : alertBody;

			AlertArguments dialog = new AlertArguments(AlertStyle.Error, alertTitle, alertBody1);
			dialog.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("RetryButton.Content"), (int)AlertChoice.Retry);
			IResourceInstance resourceInstance1 = ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome);
			dialog.AddButton(AlertButtonStyle.Secondary, resourceInstance1.GetString("RestartBtn.Content"), (int)AlertChoice.Restart);

			if (alertBody1.Contains("Id="))
			{
				dialog.GetWebLink((alert, linkArgs) =>
				{
					if (linkArgs != null && linkArgs.Id == "hpsupport")
					{
					    if (bIsHpPlus.HasValue && bIsHpPlus.Value)
					    {
						    NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://www.printer-vendor.example/plus-support"));
						}
					    else
					    {
						    NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.printer-vendor.example/support"));
						}
					}
				});
			}

			// Show the alert
			AlertResultCommandArgs alertResults = await DisplayAlert(dialog);

			// The screen-displayed event is sent after the alert closes, and it is skipped when no
			// tracker instance exists.
			if (TrackerSingleton.Instance != null)
			{
				await TrackerSingleton.Instance.PdsmqApi.ScreenDisplayedAsync(TrackerSingleton.Instance.AppFlow, null, "LostDeviceCommunicationAlert");
			}

			// The path is built from the enum name; with the default pageId it is
			// "/PrinterSetupError/".
			DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.OpenModal, "LostDeviceCommunicationModal", "HardwareSetup-v01", "/" + pageId + "/");

			if (alertResults != null)
			{
				switch (alertResults.Value)
				{
					case (int)AlertChoice.Retry:
						response = PageSubId.KPIRetry;
						break;
					case (int)AlertChoice.Restart:
						response = PageSubId.KPIRestart;
						break;
				}
			}

			return response;
		}

        /// <summary>
        /// invitationTitle and invitationSubject are format strings that take modelName as {0}. The
        /// shared items are the formatted title followed by two newlines, then the steps text. The
        /// picker opens from the bottom edge of buttonView using a zero-sized rectangle.
        /// </summary>
        protected void DisplaySharing(string modelName, NSView buttonView, string invitationTitle, string invitationSteps, string invitationSubject)
	    {
	        string title = string.Format(invitationTitle, modelName) + Environment.NewLine + Environment.NewLine;
	        string steps = invitationSteps;
	        string subject = invitationSubject;
	        subject = string.Format(subject, modelName);

			NSString[] shareItems = { new NSString(title), new NSString(steps) };

            NSSharingServicePicker picker = new NSSharingServicePicker(shareItems);
            picker.Delegate = new SharingServicePickerDelegate(subject);
            picker.ShowRelativeToRect(new CGRect(0,0,0,0), buttonView, NSRectEdge.MinYEdge);
			// The job count increment is posted to the main thread and is not awaited, so this
			// method returns before it finishes.
			BeginInvokeOnMainThread(async () => await IncrementJobCount());
		}

        /// <summary>
        /// Includes printers whose MakeAndModel starts with "IXVEVO " and whose name lacks "-
        /// Fax". Any other printer is included only if its device URL uses an lpd, ipp, usb or
        /// socket scheme. Returns an empty list when none match.
        /// </summary>
        public List<HPPmPrinter> GetCurrentlyInstalledPrinters()
        {
	        List<HPPmPrinter> installedPrinters = new List<HPPmPrinter>();
	        
            PMPrinter[] printers;
	        PMServer.CreatePrinterList(out printers);

	        // When the system reports no printers, the loop is skipped and an empty list is
	        // returned.
	        List<PMPrinter> hpPrinterList = new List<PMPrinter>(printers);
	        if (hpPrinterList.Count > 0)
	        {
	            foreach (PMPrinter device in hpPrinterList)
	            {
		            // The prefix branch is tested first, so a printer that matches both conditions
		            // is added only once. A fax queue that fails this test is still added by the
		            // next branch if its URL uses one of the four schemes.
		            if (device.MakeAndModel.StartsWith("IXVEVO ", StringComparison.Ordinal) && !device.Name.Contains("- Fax"))
		            {
		                installedPrinters.Add(new HPPmPrinter(device));
		            }
		            else if (device.DeviceUrl.AbsoluteString.StartsWith(TCPIP_PREFIX, StringComparison.Ordinal) ||
		                     device.DeviceUrl.AbsoluteString.StartsWith(IPP_PREFIX, StringComparison.Ordinal) ||
		                     device.DeviceUrl.AbsoluteString.StartsWith(USB_PREFIX, StringComparison.Ordinal) ||
		                     device.DeviceUrl.AbsoluteString.StartsWith(SOCKET_PREFIX, StringComparison.Ordinal))
		            {
		                installedPrinters.Add(new HPPmPrinter(device));
		            }
	            }
	        }
            return installedPrinters;
        }

        #endregion
	}
}
