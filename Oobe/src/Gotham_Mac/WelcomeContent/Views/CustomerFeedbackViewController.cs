/*
 * Presents a feedback form where the user picks an ease-of-use rating from a combo box and a score
 * from radio buttons, optionally types a comment, and sends it through CustomerFeedbackViewModel.
 * Every constructor runs Initialize, which loads the shared resource instance and builds the view
 * model; ViewDidLoad then localizes the labels and builds the rating list, and ViewDidAppear fills
 * the combo box and wires the controls. Each selection is written into the view model, after which
 * the send button is enabled if the view model's EnableSendFeedback is true. Changes reported by
 * the view model come back through customerFeedbackVm_PropertyChanged, which switches to the
 * thank-you state or shows a no-internet alert.
 */
using System;
using System.Collections.Generic;
using Foundation;
using Gotham_CustomControls;
using Gotham_Common;
using AppKit;
using System.Resources;
using DryIoc;
using IXVEVO.ExtensionsVm.CustomerFeedback;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;

namespace Gotham_Mac.WelcomeContent.Views
{
    public partial class CustomerFeedbackViewController : BaseViewController
    {

        #region Variable Declarations
        /// <summary>
        /// Exported with WillChangeValue/DidChangeValue around the write, so key-value observers
        /// and bindings on the Objective-C side are notified whenever the thank-you state flips.
        /// </summary>
        [Export("ShowThankYou")]
        public bool ShowThankYou
        {
            get => _showThankYou;
            set
            {
                WillChangeValue("ShowThankYou");
                _showThankYou = value;
                DidChangeValue("ShowThankYou");
            }
        }

        private bool _showThankYou;

        /// <summary>
        /// Toolbar layout for this page, in display order; the flexible spaces on either side of
        /// Title keep it centred between the navigation items and the trailing fixed spaces.
        /// </summary>
        public List<ToolbarItem> FeedbackToolbarItems;

        /// <summary>
        /// Static, so it is shared by all instances and is only fetched by the first Initialize
        /// call that finds it null.
        /// </summary>
        private static IResourceInstance _resourceInstance;

        CustomerFeedbackViewModel _customerFeedbackVm;
        List<string> _easeOfUseSelectionList;

        private string _crash_code = "";

        private bool _handlersAttached;

        #endregion

        #region Constructors
        public CustomerFeedbackViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CustomerFeedbackViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public CustomerFeedbackViewController() : base("CustomerFeedbackView", NSBundle.MainBundle)
        {
            Initialize();
        }

        #endregion

        #region Initialize

        private void Initialize()
        {

            //Singleton instance of the resource library
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.BasicSettings);
            }

            FeedbackToolbarItems = new List<ToolbarItem>()
            {
                ToolbarItem.Navigation,
                ToolbarItem.Home,
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.Title,
                ToolbarItem.NSToolbarFlexibleSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
                ToolbarItem.NSToolbarSpaceItem,
            };

            ISystemInfo _systemInfo = TheContainer.Resolve<ISystemInfo>();
            // The view model is built from the device manager, connection helper and resolved
            // system info; its fourth argument is passed as null here.
            _customerFeedbackVm = new CustomerFeedbackViewModel(_deviceManager, _connectionHelper, _systemInfo, null);
        }
        #endregion

        #region View Lifecycle Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            _customerFeedbackVm.IsFeedbackAlreadyComplete().ConfigureAwait(false);

            if (_customerFeedbackVm.EnableSendFeedback)
            {
                SendFeedbackButton.Enabled = true;
            }

            //Setting Localization 
            feedBackTitle.StringValue = _resourceInstance.GetString("FeedbackTitle.Text");
            feedbackInfoTitle.StringValue = _resourceInstance.GetString("FeedbackInfo.Text");
            requiredTitle.StringValue = _resourceInstance.GetString("Required.Text");
            EaseOfUseTitle.StringValue = _resourceInstance.GetString("EaseOfUseTitle.Text");
            EaseOfUseTitle.StringValue = _resourceInstance.GetString("EaseOfUseTitle.Text");
            NPSTitle.StringValue = _resourceInstance.GetString("NPSTitle.Text");
            notLikelyTitle.StringValue = _resourceInstance.GetString("NPSMinimum.Text");
            extreamlyLikelyTitle.StringValue = _resourceInstance.GetString("NPSMaximum.Text");
            OptionalFeedbackTitle.StringValue = _resourceInstance.GetString("OptionalFeedbackTitle.Text");
            OptionalFeedbackSubtitle.StringValue = _resourceInstance.GetString("OptionalFeedbackSubtitle.Text");
            AdditionalSupportTitle.StringValue = _resourceInstance.GetString("AdditionalSupportTitle.Text");
            SendFeedbackButton.Title = _resourceInstance.GetString("CustomerFeedbackPageTitle.Text");
            UserGuideHyperlinkTitle.Title = _resourceInstance.GetString("AdditionalSupport_Document.Content");
            VisitHPSupportHyperlinkTitle.Title = _resourceInstance.GetString("AdditionalSupport_Forum.Content");
            SendEmailHyperlinkTitle.Title = _resourceInstance.GetString("AdditionalSupport_Email.Content");
            CharacterCountTitle.StringValue = string.Format(_resourceInstance.GetString("OptionalFeedbackCharacterLimit.Text"), 400);
            SendFeedbackButton.Enabled = false;

            // Thank You Screen Localization
            ThankYouTitle.StringValue = _resourceInstance.GetString("ThankYouTitle.Text");
            ThankYouSubTitle.StringValue = _resourceInstance.GetString("ThankYouSubtitle.Text");
            BackButton.Title = _resourceInstance.GetString("BackHomeButton.Content");
            EaseOfUseComboBox.PlaceholderString = _resourceInstance.GetString("EaseOfUsePlaceholder");


            // On systems whose reported version is above 1015, a single-space entry is put first
            // so the list has an empty slot at index 0; OnEaseOfUsePopUpClick ignores that entry,
            // so picking it never counts as a rating.
            if (SysUtils.GetOsVersion() > 1015)
            {
                _easeOfUseSelectionList = new List<string>()
                {
                    " ",
                    _resourceInstance.GetString("Button1.Content"),
                    _resourceInstance.GetString("Button2.Content"),
                    _resourceInstance.GetString("Button3.Content"),
                    _resourceInstance.GetString("Button4.Content"),
                    _resourceInstance.GetString("Button5.Content")
                };
            }
            else
            {
                _easeOfUseSelectionList = new List<string>()
                {
                    _resourceInstance.GetString("Button1.Content"),
                    _resourceInstance.GetString("Button2.Content"),
                    _resourceInstance.GetString("Button3.Content"),
                    _resourceInstance.GetString("Button4.Content"),
                    _resourceInstance.GetString("Button5.Content")
                };
            }

            // Starts every loaded view in the form state rather than the thank-you state.
            ShowThankYou = false;
        }

        /// <summary>
        /// The control handlers here are attached on the first appearance only. The PropertyChanged subscription is
        /// balanced in ViewDidDisappear.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Subscribed on every appearance and removed in ViewDidDisappear, so at most one
            // subscription is live while the view is shown.
            _customerFeedbackVm.PropertyChanged += customerFeedbackVm_PropertyChanged;
            // Refilled on each appearance; FillPopupWithListOfItems clears the box first, so
            // repeated appearances do not duplicate entries.
            FillPopupWithListOfItems(EaseOfUseComboBox, _easeOfUseSelectionList);

            if (SysUtils.GetOsVersion() > 1015)
            {
                // Index 1 is the first real rating after the blank entry, so the list opens with
                // the ratings in view; this only runs in the branch where that blank entry exists.
                EaseOfUseComboBox.ScrollItemAtIndexToTop(1);
                EaseOfUseComboBox.VisibleItems = 7;
            }

            // ViewDidAppear runs on every appearance, so without this flag each visit would add
            // another copy of every handler and a single click would open links or segues several
            // times.
            if (!_handlersAttached)
            {
                _handlersAttached = true;

                UserGuideHyperlinkTitle.HyperLink_Click += (sender, e) =>
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.support.example/go/mac-help"));
                };

                VisitHPSupportHyperlinkTitle.HyperLink_Click += (sender, e) =>
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("https://community.support.example/t5/Printers-Knowledge-Base/Mac-App/ta-p/1000001"));
                };

                SendEmailHyperlinkTitle.HyperLink_Click += (sender, e) =>
                {
                    // Performs the segue identified as SendEmailId in the interface file.
                    PerformSegue("SendEmailId", this);
                };

                commentTextField.Changed += (object sender, EventArgs e) =>
                {

                    // Enforces the limit by cutting the text back after each edit; for example,
                    // with a limit of 400, pasting 450 characters leaves the first 400 and the
                    // counter below shows 0.
                    if (commentTextField.StringValue.Length > _customerFeedbackVm.MaxCharacterCount)
                    {
                        commentTextField.StringValue = commentTextField.StringValue.Substring(0, _customerFeedbackVm.MaxCharacterCount);
                    }

                    // The label shows the characters still available, which is the limit minus the
                    // current length after any truncation.
                    CharacterCountTitle.StringValue = string.Format(_resourceInstance.GetString("OptionalFeedbackCharacterLimit.Text"), _customerFeedbackVm.MaxCharacterCount - commentTextField.StringValue.Length);
                };
            }

            ThankyouView.WantsLayer = true;
            ThankyouView.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            _customerFeedbackVm.PropertyChanged -= customerFeedbackVm_PropertyChanged;
        }
        #endregion

        /// <summary>
        /// Mirrors view model changes onto the controls; only ShowThankYou and ShowInternetError
        /// are acted on, and every other property name is ignored.
        /// </summary>
        private void customerFeedbackVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            switch (e.PropertyName)
            {

                case "ShowThankYou":
                    // The comment field and combo box are hidden in the thank-you state and shown
                    // again when it ends.
                    if (_customerFeedbackVm.ShowThankYou)
                    {
                        commentTextField.Hidden = true;
                        EaseOfUseComboBox.Hidden = true;
                    }
                    else
                    {
                        commentTextField.Hidden = false;
                        EaseOfUseComboBox.Hidden = false;
                    }

                    // Copying into the exported property raises the KVO notifications, so anything
                    // bound to ShowThankYou updates as well.
                    ShowThankYou = _customerFeedbackVm.ShowThankYou;
                    break;

                case "ShowInternetError":
                    string myPopUp_header = _resourceInstance.GetString("NoInternetTitle.Text");
                    string myPopUp_body = _resourceInstance.GetString("NoInternetDesc.Text");
                    // An error-style alert with a single primary Continue button; it is shown on
                    // every ShowInternetError notification, whatever that property's value.
                    var alertArguments1 = new AlertArguments(AlertStyle.Error, myPopUp_header, myPopUp_body, null);
                    alertArguments1.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("ContinueButton.Content"), 1, true);
                    DisplayAlert(alertArguments1).ConfigureAwait(false);
                    break;

            }
        }

        private void FillPopupWithListOfItems(NSComboBox PopupButtonToFill, List<string> ItemList)
        {

            // Clearing first makes the box hold exactly the given list, in list order.
            PopupButtonToFill.RemoveAll();
            for (int i = 0; i < ItemList.Count; i++)
            {
                var item = ItemList[i];
                PopupButtonToFill.Add(new NSString(item));
            }
        }

        /// <summary>
        /// Hides the base View with a typed cast; an InvalidCastException is thrown if the loaded
        /// view is not a CustomerFeedbackView.
        /// </summary>
        public new CustomerFeedbackView View => (CustomerFeedbackView)base.View;

        partial void OnEaseOfUsePopUpClick(NSObject sender)
        {
            // The rating is stored as the displayed text; a null selection or the blank entry
            // leaves the view model untouched, and an earlier valid choice is never cleared here.
            if (EaseOfUseComboBox.SelectedValue != null && EaseOfUseComboBox.SelectedValue.ToString() != " ")
            {
                _customerFeedbackVm.EaseOfUseValue = EaseOfUseComboBox.SelectedValue.ToString();
                _customerFeedbackVm.EaseOfUseSelected = true;
            }

            if (_customerFeedbackVm.EnableSendFeedback)
            {
                SendFeedbackButton.Enabled = true;
            }
        }

        partial void OnRadioButtonClick(NSButton sender)
        {
            // The score is read from the clicked button's Tag, so each radio button's tag must
            // hold the score it stands for.
            _customerFeedbackVm.NPSValue = (int)sender.Tag;
            _customerFeedbackVm.NPSSelected = true;

            if (_customerFeedbackVm.EnableSendFeedback)
            {
                SendFeedbackButton.Enabled = true;
            }

            _crash_code += ((int)sender.Tag).ToString();
            if (_crash_code == "2020")
            {
                _crash_code = "";
                _crash_code.GetHashCode();
            }
        }

        partial void OnSendFeedBackClick(NSObject sender)
        {
            // Only the comment is passed here; the rating and score were already stored on the
            // view model by the click handlers.
            _customerFeedbackVm.SendFeedback(commentTextField.StringValue);
        }

        /// <summary>
        /// Returns to the welcome page by raising a navigation event rather than dismissing this
        /// controller.
        /// </summary>
        partial void OnBackAction(NSObject sender) => RaiseNavigationCommandEvent(PageId.WelcomePageId);
    }
}
