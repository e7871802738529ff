/*
 * Shows a popup listing printer, operating system, language, country, app version and connection
 * details taken from a CustomerFeedbackViewModel, and on Continue opens a mailto: URL whose body
 * carries those details. The constructors call InitializeAsync, whose body contains no await, so
 * it finishes before the constructor returns and the view model is ready for ViewDidLoad.
 * ViewDidLoad subscribes to the view model's property changes and then awaits
 * GetPrinterInformation. ViewWillAppear fills every field from the values the view model holds at
 * that moment. Later Language and Country changes refresh just those two fields.
 */
using System;
using AppKit;
using Foundation;
using Gotham_CustomControls;
using Gotham_Common;
using DryIoc;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.ExtensionsVm.CustomerFeedback;
using IXVEVO.ExtensionViewModels.CommonUi;
using HPResourceInstance.Abstractions;

namespace Gotham_Mac.WelcomeContent.Views
{
    #region Send Mail Popup
    /// <summary>
    /// Registered under this name so the Objective-C runtime and interface files can create it;
    /// both constructors call an empty Initialize.
    /// </summary>
    [Register("SendMailPopUpView")]
    public class SendMailPopUpView : NSView
    {
        public SendMailPopUpView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SendMailPopUpView(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        private void Initialize()
        {
        }
    }
    #endregion
    public partial class SendMailPopUpViewController : BaseViewController
    {
        #region Variable Declaration
        /// <summary>
        /// Static and shared by all instances; only the first InitializeAsync that finds it null
        /// fetches it.
        /// </summary>
        private static IResourceInstance _resourceInstance;
        CustomerFeedbackViewModel _customerFeedbackVm;
        #endregion
        #region Constructors

        public SendMailPopUpViewController(IntPtr handle) : base(handle)
        {
            InitializeAsync();
        }

        [Export("initWithCoder:")]
        public SendMailPopUpViewController(NSCoder coder) : base(coder)
        {
            InitializeAsync();
        }

        public SendMailPopUpViewController() : base("SendMailPopUpView", NSBundle.MainBundle)
        {
            InitializeAsync();
        }
        #endregion
        #region Initialize
        private async System.Threading.Tasks.Task InitializeAsync()
        {
            //Singleton instance of the resource library
            if (_resourceInstance == null)
            {
                _resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.BasicSettings);
            }
            IHPSystemUtilities _utilities = TheContainer.Resolve<IHPSystemUtilities>();
            // Unlike the feedback page, this view model receives the resolved system utilities as
            // its fourth argument.
            _customerFeedbackVm = new CustomerFeedbackViewModel(_deviceManager, _connectionHelper, _systemInfo, _utilities);
        }
        #endregion
        #region Implementation Methods
        private void CustomerFeedbackVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Language":
                    // The null-conditional yields an empty suffix if the view model is null; other
                    // fields keep the text set in ViewWillAppear.
                    LanguageTxtField.StringValue = _resourceInstance.GetString("Language.Text") + " " + _customerFeedbackVm?.Language;
                    break;
                case "Country":
                    CountryTxtField.StringValue = _resourceInstance.GetString("Country.Text") + " " + _customerFeedbackVm?.Country;
                    break;
            }
        }
        #endregion
        #region View Lifecycle Methods

        public override async void ViewDidLoad()
        {
            base.ViewDidLoad();
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;

            _customerFeedbackVm.PropertyChanged += CustomerFeedbackVm_PropertyChanged;
            // The method is async void, so AppKit resumes as soon as this await starts, and the
            // printer information may arrive after the view has appeared.
            await _customerFeedbackVm.GetPrinterInformation();
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            View.LayoutSubtreeIfNeeded();
            // Layout is forced before the frame is read, so PreferredContentSize reports the
            // laid-out size to whatever presents this controller.
            PreferredContentSize = View.Frame.Size;

            EmailPopUpTitle.StringValue = _resourceInstance.GetString("EmailPopUpTitle.Text");
            PrinterNameTxtField.StringValue = _resourceInstance.GetString("Printer.Text") + "  " + _customerFeedbackVm.PrinterName;
            OperatingSystemTxtField.StringValue = _resourceInstance.GetString("OperatingSystem.Text") + "  Mac OS X " + _customerFeedbackVm.OperatingSystem;
            LanguageTxtField.StringValue = _resourceInstance.GetString("Language.Text") + "  " + _customerFeedbackVm.Language;
            CountryTxtField.StringValue = _resourceInstance.GetString("Country.Text") + "  " + _customerFeedbackVm.Country;
            AppVersionTxtField.StringValue = _resourceInstance.GetString("AppVersion.Text") + "  " + _customerFeedbackVm.AppVersion;
            ConnectionTypeTxtField.StringValue = _resourceInstance.GetString("ConnectionType.Text") + "  " + _customerFeedbackVm.ConnectionType;
            NotNowButton.Title = _resourceInstance.GetString("CancelButton.Content");
            ContinueButton.Title = _resourceInstance.GetString("ContinueButton.Content");

        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            //Setup Windows Title Bar to merge in with Content View
            View.Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
            View.Window.TitlebarAppearsTransparent = true;
            // With the close, minimize and zoom buttons hidden, Not now and Continue are the
            // visible ways to close the popup.
            View.Window.StandardWindowButton(NSWindowButton.CloseButton).Hidden = true;
            View.Window.StandardWindowButton(NSWindowButton.MiniaturizeButton).Hidden = true;
            View.Window.StandardWindowButton(NSWindowButton.ZoomButton).Hidden = true;
            View.Window.BackgroundColor = NSColor.White;
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            _customerFeedbackVm.PropertyChanged -= CustomerFeedbackVm_PropertyChanged;
        }
        #endregion
        #region Action Methods
        partial void OnContinueClick(NSObject sender)
        {
            string emailAddress = "mac-feedback@support.example";
            // The address, subject and body are each escaped with Uri.EscapeDataString, so spaces,
            // newlines, '&' and '?' in localized text cannot break the query; for example, a
            // newline becomes %0A.
            string recipient = "mailto:" + Uri.EscapeDataString(emailAddress);
            string subject = "?subject=" + Uri.EscapeDataString(_resourceInstance.GetString("HPSmartAppFeedback.Text"));
            // body of the email
            string emailMessage = _resourceInstance.GetString("EmailPopUpTitle.Text");
            emailMessage += Environment.NewLine;
            emailMessage += Environment.NewLine;
            emailMessage += Environment.NewLine;
            emailMessage += PrinterNameTxtField.StringValue;
            emailMessage += Environment.NewLine;
            emailMessage += OperatingSystemTxtField.StringValue;
            emailMessage += Environment.NewLine;
            emailMessage += LanguageTxtField.StringValue;
            emailMessage += Environment.NewLine;
            emailMessage += CountryTxtField.StringValue;
            emailMessage += Environment.NewLine;
            emailMessage += AppVersionTxtField.StringValue;
            emailMessage += Environment.NewLine;
            emailMessage += ConnectionTypeTxtField.StringValue;
            emailMessage += Environment.NewLine;
            emailMessage += Environment.NewLine;
            emailMessage += _resourceInstance.GetString("OtherComments.Text");
            emailMessage += Environment.NewLine;
            emailMessage += Environment.NewLine;
            emailMessage += _resourceInstance.GetString("ErrorMessageFound.Text");
            emailMessage += Environment.NewLine;
            emailMessage += Environment.NewLine;
            emailMessage += _resourceInstance.GetString("StepsToReproduce.Text");

            string body = "&body=" + Uri.EscapeDataString(emailMessage);
            NSUrl nsUrl = NSUrl.FromString(recipient + subject + body);
            NSWorkspace.SharedWorkspace.OpenUrl(nsUrl);
            // The popup closes right after the URL is handed to the workspace, whether or not a
            // mail app opened it.
            DismissViewController(this);

        }
        partial void OnNotNowClick(NSObject sender)
        {
            // Closes the popup without building or opening any mail.
            DismissViewController(this);
        }
        #endregion
    }
}
