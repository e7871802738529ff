/*
 * Base controller for the pages of the setup wizard, plus an empty registered view type. All page
 * controllers share one static resource lookup. Each page expects its Wizard to be set before the
 * view loads, and it attaches its overridable button handlers to the wizard's events only while it
 * is visible. Subclasses use the protected popup helpers, which build localized alerts, await
 * DisplayAlert, and turn the chosen button into a bool or PageSubId, sometimes also navigating or
 * retrying through the wizard. The class can also open a sharing picker for an invitation and list
 * the print queues it treats as relevant printers.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Threading.Tasks;

using AppKit;
using CoreGraphics;
using Foundation;

using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;

using IXVEVO.DataCollection;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

using HPResourceInstance.Abstractions;

using PrintCore;

namespace Oobe
{
	public class OobeViewController : BaseViewController
	{
		/// <summary>
		/// Must be assigned by whoever creates the page before the view loads; ViewDidLoad throws
		/// otherwise, and the event wiring and the dialogs dereference it.
		/// </summary>
		public OobeWizardViewController Wizard;

		public const string INSTALLED_CACHE = "InstalledDevicesList.xml";
		public const string IPP_PREFIX    = "ipp://";
		public const string TCPIP_PREFIX  = "lpd://";
		public const string SOCKET_PREFIX = "socket://";
		public const string USB_PREFIX    = "usb://";

		/// <summary>
		/// Static, so one resource instance is shared by every page controller and by all of their
		/// dialog helpers.
		/// </summary>
		protected static IResourceInstance _resourceInstance;

		#region Constructors

		public OobeViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		public OobeViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public OobeViewController (string viewName, NSBundle bundle) : base (viewName, bundle) 
		{
			Initialize ();
		}

		private void Initialize()
		{
			// The ??= operator keeps an instance already fetched by an earlier controller, so the
			// registry is queried only while the field is still null.
			_resourceInstance ??= ResourceModule.GetRegisteredInstance (ResourceModuleId.OobeSetup);
		}
		#endregion

		#region ViewControllers lifecycle

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			// None of the constructors takes a wizard, so the check waits until here, after the
			// creator has had a chance to assign the field.
			if (Wizard == null)
				throw new ArgumentException (this.Class.Name + " - The Wizard property must be set.");
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear ();

			// Handlers are subscribed on each appearance and removed in ViewWillDisappear, so only
			// the visible page reacts to the shared wizard buttons. Dropping either half would
			// leave hidden pages handling clicks or attach the handlers twice.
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

		// default implementations for button event handlers - descendants should override as needed
		public virtual void HandleHomeButtonClick (object sender, EventArgs args) {}
		public virtual void HandleLeftButtonClick (object sender, EventArgs args) {}
		public virtual void HandleMiddleButtonClick (object sender, EventArgs args) {}
		public virtual void HandleRightButtonClick (object sender, EventArgs args) {}
		public virtual void HandleConfirmCancelClick (object sender, ConfirmCancelArgs args) { }
		public virtual void HyperLinkMiddleButtonClick (object sender, EventArgs args) { }


		#region Error popups

		/// <summary>
		/// Shows the network failure popup.
		/// </summary>
		/// <returns>true if the user chose to retry</returns>
		protected async Task<bool> ShowIccDialog (string title = null, string text = null, NetworkDiagnosticsStatus iccStatus = NetworkDiagnosticsStatus.Unknown)
		{
			// Returns true only for the Retry button. Choosing network settings navigates to the
			// diagnostics page and returns false, and a null result from a dismissed alert also
			// returns false.
			bool retry = false;
			// A null or empty title or text falls back to the generic localized strings.
			string ttl = !string.IsNullOrEmpty(title) ? title : _resourceInstance.GetString ("GenericIccTitle.Text");
			string msg = !string.IsNullOrEmpty(text) ? text : _resourceInstance.GetString ("GenericIccText.Text");
			AlertArguments alertArgs = new AlertArguments (AlertStyle.Error, ttl, msg, null);
			alertArgs.AddButton (AlertButtonStyle.Primary, _resourceInstance.GetString ("RetryButton.Content"), (int)AlertButtonState.Retry);
			alertArgs.AddButton (AlertButtonStyle.Secondary, _resourceInstance.GetString ("NetworkSettings.Content"), (int)AlertButtonState.GotoNetwork);
			var result = await DisplayAlert (alertArgs);

			if (result != null)
			{
				int val = result.Value;

				if (val == (int)AlertButtonState.Retry)
				{
					retry = true;
				}
				else if (val == (int)AlertButtonState.GotoNetwork)
				{
					// Handle default network diagnostics
					RaiseNavigationCommandEvent (PageId.NetworkDiagnostics);
				}
			}

			return retry;
		}

		/// <summary>
		/// Shows the device error popup.
		/// </summary>
		/// <returns>The user's choice</returns>
		protected async Task<PageSubId> ShowNonIccDialog (string title = null, string text = null, bool showSkip = false)
		{
			PageSubId response = PageSubId.None;

			string alertBody = string.Empty;
			// Awaited before the alert is built so the link callback below can choose the support
			// page from a captured bool; a null answer counts as false.
			bool? hpPlus = await Wizard.OobeCommandArgs.OobeSetupHelper.IsHpPlusPrinter ();
			bool bIsHpPlus = hpPlus.HasValue && hpPlus.Value;

			string ttl = !string.IsNullOrEmpty(title) ? title : _resourceInstance.GetString ("NonICCErrorTitle.Text");

			// The default body is assembled only when no text was passed; custom text is used as
			// given and gets no link rewrite.
			if (string.IsNullOrEmpty(text))
			{
				alertBody = _resourceInstance.GetString ("NonICCErrorText.Text");
				alertBody += "<br><br>";
				alertBody += _resourceInstance.GetString ("NonICCErrorText1.Text");
				alertBody += "<br><br>";
				alertBody += _resourceInstance.GetString ("NonICCErrorText2.Text");

				// The extra sentence is appended only when the Skip button will also be added, so
				// the text and the buttons stay in step.
				if (showSkip) // if Setup Wizard allow "Skip" button
				{
					alertBody += " ";
					alertBody += _resourceInstance.GetString ("NonICCErrorText3.Text");
				}

				// Turns the resource's NavigateUri link into the Id form that the web-link
				// callback receives, which is also what the "Id=" check below looks for.
				alertBody = alertBody.Replace ("NavigateUri='#hpsupport'", "Id=hpsupport");
			}

			string msg = !string.IsNullOrEmpty(text) ? text : alertBody;

			AlertArguments alertArgs = new AlertArguments (AlertStyle.Error, ttl, msg, null);
			alertArgs.AddButton (AlertButtonStyle.Primary, _resourceInstance.GetString ("RetryButton.Content"), (int)AlertButtonState.Retry);
			// The Restart label comes from the ActionCenter resource module, not from this page's
			// shared instance.
			var res = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.ActionCenter);
			alertArgs.AddButton (AlertButtonStyle.Secondary, res.GetString ("RestartBtn.Content"), (int)AlertButtonState.Restart);

			if (showSkip) // if Setup Wizard allow "Skip" button
				alertArgs.AddButton (AlertButtonStyle.Link, _resourceInstance.GetString ("SkipButton.Content"), (int)AlertButtonState.Skip);

			// The link callback is registered only when the message carries an Id link, so custom
			// text without one gets no callback.
			if (msg.Contains ("Id="))
			{
				alertArgs.GetWebLink((alert, linkArgs) =>
				{
					if (linkArgs != null)
					{
						switch (linkArgs.Id)
						{
							case "hpsupport":
								// Picks one of two support pages, using the result fetched before
								// the alert opened.
								if (bIsHpPlus)
								{
									NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl ("https://www.vendor.example/plus-pro-support"));
								}
								else
								{
									NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl ("http://www.vendor.example/support"));
								}
								break;
						}
					}
				});
			}

			var result = await DisplayAlert (alertArgs);

			if (result != null)
			{
				int val = result.Value;

				// Retry, Restart and Skip map to the PageSubId values of the same name; a null
				// result or any other value leaves None.
				if (val == (int)AlertButtonState.Retry)
					response = PageSubId.Retry;
				else if (val == (int)AlertButtonState.Restart)
					response = PageSubId.Restart;
				else if (val == (int)AlertButtonState.Skip)
					response = PageSubId.Skip;
			}

			return response;
		}

		/// <summary>
        /// Shows the LostConnection dialog.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="text">Text.</param>
        /// <param name="pageId">page id.</param>
        /// <returns>The lost connection dialog.</returns>
		protected async Task<PageSubId> ShowLostConnectionDialog (string title = null, string text = null, PageId pageId = PageId.None)
		{
			PageSubId response = PageSubId.None;

			string alertBody = string.Empty;
			// Fetched up front, as in ShowNonIccDialog, for the support link callback.
			bool? hpPlus = await Wizard.OobeCommandArgs.OobeSetupHelper.IsHpPlusPrinter ();
			bool bIsHpPlus = hpPlus.HasValue && hpPlus.Value;

			string ttl = !string.IsNullOrEmpty(title) ? title : _resourceInstance.GetString ("LostConnectionErrorTitle.Text");

			// The default body is six localized pieces separated by blank lines, and the last
			// piece carries the support link that is rewritten to Id form.
			if (string.IsNullOrEmpty(text))
			{
				// Subtitle
				alertBody = _resourceInstance.GetString ("LostConnectionErrorSubTitle.Text");
				alertBody += "<br><br>";

				// +(space)+Wireless network unavailable
				alertBody += _resourceInstance.GetString ("LostConnectionErrorBullet1.Text");
				alertBody += "<br><br>";

				// +(space)+Network settings changed
				alertBody += _resourceInstance.GetString ("LostConnectionErrorBullet2.Text");
				alertBody += "<br><br>";

				// +(space)+Ethernet network disconnected
				alertBody += _resourceInstance.GetString ("LostConnectionErrorBullet3.Text");
				alertBody += "<br><br>";

				// Please restart <model-name> and retry.
				alertBody += _resourceInstance.GetString ("LostConnectionErrorRestartInstruction.Text");
				alertBody += "<br><br>";

				// For further assistance, contact support.
				alertBody += _resourceInstance.GetString ("LostConnectionErrorSupportInstruction.Text");
				alertBody = alertBody.Replace ("NavigateUri='#hpsupport'", "Id=hpsupport");
			}

			string msg = !string.IsNullOrEmpty(text) ? text : alertBody;

			// Unlike ShowNonIccDialog, this alert has no Skip button, so the result is only Retry,
			// Restart or None.
			AlertArguments alertArgs = new AlertArguments (AlertStyle.Error, ttl, msg, null);
			alertArgs.AddButton (AlertButtonStyle.Primary, _resourceInstance.GetString ("RetryButton.Content"), (int)AlertButtonState.Retry);
			var res = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(HPResourceInstance.Abstractions.ResourceModuleId.ActionCenter);
			alertArgs.AddButton (AlertButtonStyle.Secondary, res.GetString ("RestartBtn.Content"), (int)AlertButtonState.Restart);

			if (msg.Contains ("Id="))
			{
				alertArgs.GetWebLink((alert, linkArgs) =>
				{
					if (linkArgs != null)
					{
						switch (linkArgs.Id)
						{
							case "hpsupport":
								if (bIsHpPlus)
								{
									NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl ("https://www.vendor.example/plus-pro-support"));
								}
								else
								{
									NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl ("http://www.vendor.example/support"));
								}
								break;
						}
					}
				});
			}

			var result = await DisplayAlert (alertArgs);
			// Sent after the alert closes, whichever button was chosen and also when it was
			// dismissed; the page is tagged as slashes around its name, e.g.
			// PageId.NetworkDiagnostics gives "/NetworkDiagnostics/".
			DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ModalWindowDisplayed, "LostDeviceCommunicationModal", "HardwareSetup-v01", "/" + pageId.ToString() + "/", null, null, null, null);

			if (result != null)
			{
				int val = result.Value;
                _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Info, $"[OobeViewController] LostConnection dialog result: pageId={pageId}, btnId={val}");

				// Retry is started here through the wizard for pageId, and Retry is still returned
				// to the caller.
				if (val == (int)AlertButtonState.Retry)
				{
                    _logHelper.LogEnter("[OoobeViewController]Initiating Retry functionality!!!");

					//initiate retry functionality
					Wizard?.HandleRetry(pageId);

					response = PageSubId.Retry;
				}
				else if (val == (int)AlertButtonState.Restart)
				{
					response = PageSubId.Restart;
				}
			}
            else
			{
                _logHelper?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Info, $"[OobeViewController] LostConnection dialog dismissed/no result: pageId={pageId}");
			}

			return response;
		}
		#endregion

		/// <summary>
		/// Opens the system sharing picker with two strings. The first is the title formatted with
		/// modelName as argument {0} and followed by a blank line; the second is the steps text.
		/// The subject, also formatted with modelName, goes to the picker delegate.
		/// </summary>
		protected void DisplaySharing(string modelName, NSView buttonView, string invitationTitle, string invitationSteps, string invitationSubject)
		{

			var one = new NSString (string.Format (invitationTitle, modelName) + Environment.NewLine + Environment.NewLine);

			var two = new NSString(invitationSteps);

			string subject = string.Format (invitationSubject, modelName);
			var del = new SharingServicePickerDelegate (subject);

			var sharingService = new NSSharingServicePicker (new NSObject[] { one, two });
			sharingService.Delegate = del;
			// A zero-sized rectangle anchors the picker at the origin of buttonView, on its
			// minimum-Y edge.
			sharingService.ShowRelativeToRect (new CGRect (0, 0, 0, 0), buttonView, NSRectEdge.MinYEdge);

			// The job count is increased on the main thread without waiting for the user to pick
			// or cancel a sharing service.
			BeginInvokeOnMainThread(async () =>
			{
				await IncrementJobCount ();
			});
		}


		/// <summary>
		/// Gets the currently installed printers.
		/// </summary>
		/// <returns>The currently installed printers.</returns>
		public List<HPPmPrinter> GetCurrentlyInstalledPrinters()
		{			
			List<HPPmPrinter> printerList= new List<HPPmPrinter>();
			PrintCore.PMPrinter[] printers;
			// Every queue known to the print system is listed. A queue is kept if its make and
			// model starts with "IXVEVO " and its name lacks "- Fax", or else if its device URL
			// starts with one of the four scheme prefixes.
			PMServer.CreatePrinterList (out printers);

			List<PrintCore.PMPrinter> allPrinters = new List<PrintCore.PMPrinter>(printers);
			if (allPrinters.Count > 0)
			{
				foreach (PrintCore.PMPrinter prtr in allPrinters)
				{
					if (prtr.MakeAndModel.StartsWith("IXVEVO ", StringComparison.Ordinal) && !prtr.Name.Contains("- Fax"))
					{
						printerList.Add(new HPPmPrinter(prtr));
					}
					else if (prtr.DeviceUrl.AbsoluteString.StartsWith(TCPIP_PREFIX, StringComparison.Ordinal) ||
						prtr.DeviceUrl.AbsoluteString.StartsWith(IPP_PREFIX, StringComparison.Ordinal) ||
						prtr.DeviceUrl.AbsoluteString.StartsWith(USB_PREFIX, StringComparison.Ordinal) ||
						prtr.DeviceUrl.AbsoluteString.StartsWith(SOCKET_PREFIX, StringComparison.Ordinal))
					{
						printerList.Add(new HPPmPrinter(prtr));
					}
				}
			}
			return printerList;	
		}
	}

	/// <summary>
	/// The registered name lets the nib create this view through these two constructors; Initialize
	/// does nothing.
	/// </summary>
	[Register ("OobeWizardView")]
	public class OobeWizardView : NSView
	{
		#region Constructors

		public OobeWizardView (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public OobeWizardView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
		#endregion
	}
}
