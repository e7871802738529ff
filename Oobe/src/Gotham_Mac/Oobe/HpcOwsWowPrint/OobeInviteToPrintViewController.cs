/*
 * Shows an OOBE wizard page that invites others to print. ViewDidLoad fills text from the
 * ShareTarget resource instance and wires the wizard's right and hyperlink buttons. The right
 * button opens a macOS sharing picker holding invitation text for the selected device model. When
 * the user picks a service, a delegate raises an event, and the page retitles itself and shows a
 * Done / Invite again alert. CurrentOobeVm must be set before the view appears, because
 * ViewWillAppear subscribes to its PropertyChanged and ViewWillDisappear unsubscribes. The two
 * delegate classes at the end pass the formatted subject line to whichever service is picked.
 */
using System;
using System.Threading.Tasks;
using IXVEVO.ExtensionsVm.OobeSetup;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac.CustomControls;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;
using Oobe;

namespace Gotham_Mac.Oobe.HpcOwsWowPrint
{
    public partial class OobeInviteToPrintViewController : OobeViewController
    {
        /// <summary>
        /// Set by the owner before the view appears. HandleHomeButtonClick is the only member here
        /// that allows it to be null.
        /// </summary>
        public CancelPageViewModel CurrentOobeVm;

        public OobeInviteToPrintViewController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public OobeInviteToPrintViewController (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        public OobeInviteToPrintViewController () : base ("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        IResourceInstance _sharedResourceInstance;
        /// <summary>
        /// Set while the follow-up alert is pending, so further service picks during the delay or
        /// while the alert is open do not stack another alert. It is cleared once the alert
        /// returns.
        /// </summary>
        bool _invited = false;

        void Initialize()
        {
            if (_sharedResourceInstance == null)
            {
                _sharedResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.ShareTarget);
            }
        }

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			InviteTitle.StringValue = _sharedResourceInstance.GetString("ShareTargetPageTitle.Text");
            InviteSubTitle.Font = NSFont.FromFontName("HPSimplified-Light", 20);
            CaptionText.Font = NSFont.FromFontName("HPSimplified-Light", 20);
            InviteTitle.Font = NSFont.FromFontName("HPSimplified-Regular", 28);

            InviteSubTitle.StringValue = _sharedResourceInstance.GetString("InviteQuestion.Text");
            CaptionText.StringValue = _sharedResourceInstance.GetString("InviteTip.Text");

			// The page shows only the right button and the hyperlink-style middle button; the left
			// and middle buttons are hidden.
			Wizard.LeftButtonVisible = false;
			Wizard.MiddleButtonVisible = false;
			Wizard.RightButtonVisible = true;
			Wizard.HyperLinkMiddleButtonVisible = true;

            Wizard.HyperlinkMiddleButtonText = _sharedResourceInstance.GetString("SkipSendingLink.Content");
            Wizard.RightButtonText = _sharedResourceInstance.GetString("InviteButton.Content");

            ImageCtl.Image = NSImage.ImageNamed("InviteToPrint.png");

            // These handlers are attached in ViewDidLoad rather than in the appear/disappear pair,
            // so they stay attached across repeated appearances.
            Wizard.RightButtonClickEvent += Wizard_RightButtonClickEvent;
            Wizard.HyperLinkMiddleButtonClickEvent += Wizard_MiddleButtonClickEvent;

		}

        void Wizard_RightButtonClickEvent(object sender, EventArgs e)
        {
            // Acts only while the right button still shows the invite caption, compared against
            // the same resource string that ViewDidLoad set.
            if(Wizard.RightButtonText == _sharedResourceInstance.GetString("InviteButton.Content"))
            {
                ShowSharingOptions(Wizard.WizardRightButton);
            }
        }

        void Wizard_MiddleButtonClickEvent(object sender, EventArgs e)
        {
            // The skip link sends the wizard back without sharing.
            RaiseSubViewCommandEvent(SubViewCommand.Back, null);
        }

        public override void ViewWillAppear()
        {

            base.ViewWillAppear();
            // Paired with the unsubscribe in ViewWillDisappear, so each appearance holds exactly
            // one subscription.
            CurrentOobeVm.PropertyChanged += VM_PropertyChanged;

        }


        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            CurrentOobeVm.PropertyChanged -= VM_PropertyChanged;
        }

        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            // The wizard is touched only on the main thread, whatever thread raised the property
            // change.
            InvokeOnMainThread(() =>
            {
                if (prop == "ShowCancelConfirmation")
                {
                    msg += CurrentOobeVm.ShowCancelConfirmation.ToString();
                    // Only a change to true opens the dialog; a change to false does nothing here.
                    if (CurrentOobeVm.ShowCancelConfirmation)
                    {
						Wizard.DisplayCancelConfirmation(CurrentOobeVm);
                    }
                }
                else
                {
                    msg += "unhandled";
                }

            });
        }



        /// <summary>
        /// Maps each cancel-dialog reply to the matching view-model handler: Ok confirms the
        /// cancel, Install starts a manual install, and Cancel just hides the dialog. Any other
        /// value is ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                CurrentOobeVm.CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Install)
            {

                CurrentOobeVm.ManualInstallHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Cancel)
            {
                CurrentOobeVm.HideCancelDialog();
            }
        }


        /// <summary>
        /// Without a view model, the cancel confirmation is shown directly with a null model.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            if (CurrentOobeVm != null)
            {
				CurrentOobeVm.CancelButtonHandler();
            }
            else
            {
                Wizard.DisplayCancelConfirmation(null);
            }
        }

        partial void OnInfoClicked(NSObject sender)
        {
        }

        void ShowSharingOptions(NSView target)
        {
            // With no selected device, SelectedItem?. yields null; in that case, or when the model
            // name is empty, no picker appears.
            string deviceName = _deviceManager.SelectedItem?.ModelName;
            if (!String.IsNullOrEmpty(deviceName))
            {
                DisplaySharePopUp(deviceName, target);
            }
        }

        void DisplaySharePopUp(string modelName, NSView buttonView = null)
        {


            // The first item is the invitation with the model name put in place of {0}, followed
            // by a blank line; the second is the steps text. Both are handed to the chosen
            // service.
            var arg0 = new NSString(String.Format(_sharedResourceInstance.GetString("Invitation.Text"), modelName) + Environment.NewLine + Environment.NewLine);
            var arg1 = new NSString(_sharedResourceInstance.GetString("InvitationSteps.Text"));
            var subject = _sharedResourceInstance.GetString("InvitationSubject.Text");

            // The subject gets the model name in the same way and travels with the picker
            // delegate.
            subject = String.Format(subject, modelName);


            NSSharingServicePicker _sharingServicearg = new NSSharingServicePicker(new Foundation.NSObject[] { arg0, arg1 });
            OObeInviteSharingServicePickerDelegate delegateArg = new OObeInviteSharingServicePickerDelegate(subject);



            // Runs when a service is picked. After a one-second wait, and only if no alert is
            // pending, it retitles the page and shows a two-button alert.
            delegateArg.ShareitemClickedEvent += async (Dialog, e) =>
            {
                await Task.Delay(1000);
                if(!_invited)
                {
                    _invited = true;
                    InviteTitle.StringValue = _sharedResourceInstance.GetString("InviteSentTitle.Text");
                    string s = _sharedResourceInstance.GetString("InviteAgainDesc.Text");
                    s = s + Environment.NewLine;
                    s = s + _sharedResourceInstance.GetString("InviteTip2.Text");

                    AlertArguments al = new AlertArguments(AlertStyle.Information,
                                                               _sharedResourceInstance.GetString("InviteTitle.Text"),
                                                              s,
                                                               NSImage.ImageNamed("messageIcon"));

                    al.AddButton(Gotham_CustomControls.AlertButtonStyle.Primary, _sharedResourceInstance.GetString("Done.Content"), 1, true, true, null);
                    // The Invite again button, id 2, reopens the picker anchored to that alert
                    // button.
                    al.AddButton(Gotham_CustomControls.AlertButtonStyle.Secondary, _sharedResourceInstance.GetString("InviteAgainButton.Content"), 2, true, false, (CustomAlertViewController alert) =>
                    {
                        if (alert != null)
                        {
                            ShowSharingOptions(alert.GetButton(2));
                        }
                    });



                    AlertResultCommandArgs result = await this.DisplayAlert(al);

                    if (result != null)
                    {
                        // Value 1 is the Done button's id and sends the wizard back; any other
                        // result leaves the page in place.
                        if (result.Value == 1)
                        {
                            RaiseSubViewCommandEvent(SubViewCommand.Back, null);

                        }
                    }


                    // Cleared after the alert finishes, so a later pick can show the alert again.
                    _invited = false;
                }
            };
            _sharingServicearg.Delegate = delegateArg;
            // The picker pops up against the button's right edge. Both callers here pass a
            // non-null button view.
            _sharingServicearg.ShowRelativeToRect(buttonView.Bounds, buttonView, NSRectEdge.MaxXEdge);

            // Queued on the main thread as soon as the picker is shown, whether or not the user
            // goes on to pick a service.
            BeginInvokeOnMainThread(async () => {
                await this.IncrementJobCount();
            });
        }
    }


	/// <summary>
	/// Bridges the picker to this page. When a service is chosen it raises ShareitemClickedEvent,
	/// then returns a service delegate carrying the subject.
	/// </summary>
	public class OObeInviteSharingServicePickerDelegate : NSSharingServicePickerDelegate
	{
		public event EventHandler<EventArgs> ShareitemClickedEvent = delegate { };
		string _subject;
		public OObeInviteSharingServicePickerDelegate(string subject) : base()
		{
			_subject = subject;
		}

		/// <summary>
		/// AppKit calls this for the service the user picked, so the event marks a pick.
		/// </summary>
		public override INSSharingServiceDelegate DelegateForSharingService(NSSharingServicePicker sharingServicePicker, NSSharingService sharingService)
		{
			ShareitemClickedEvent(this, EventArgs.Empty);
			return new OObeInviteSharingServiceDelegate(_subject) as INSSharingServiceDelegate;
		}
	}

	public class OObeInviteSharingServiceDelegate : NSSharingServiceDelegate
	{
		string _subject;

		public OObeInviteSharingServiceDelegate(string subject) : base()
		{
			_subject = subject;
		}

		/// <summary>
		/// Runs just before the service shares the items, putting the formatted subject on the
		/// outgoing share.
		/// </summary>
		public override void WillShareItems(NSSharingService sharingService, NSObject[] items)
		{
			sharingService.Subject = _subject;
		}
	}
}
