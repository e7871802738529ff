/*
 * Drives the enterprise Wi-Fi authentication error page. It fills a title, three body paragraphs
 * and two buttons from localized resources, and passes Try again, support, Home and
 * cancel-confirmation choices to a view model shared by all instances. ViewDidLoad registers that
 * view model as the wizard's current one and runs its per-session setup when the wizard's session
 * identifier has changed. Each ViewWillAppear attaches the PropertyChanged handler and calls
 * Initialize unless the window was last miniaturized. The handler runs on the main thread,
 * switches the first paragraph between connected and selected wording, and opens the cancel
 * confirmation; ViewWillDisappear detaches it.
 */
using System;
using System.ComponentModel;
using AppKit;
using Foundation;
using IXVEVO.ExtensionsVm.OobeSetup;
using HPResourceInstance.Abstractions;
using Gotham_Common;
using Gotham_CustomControls;

namespace Oobe.ConnectClient
{
    [Register("WPAErrorViewController")]
    public partial class WPAErrorViewController : OobeViewController
    {
        /// <summary>
        /// Static: it is created on the first construction and reused by every later instance and
        /// session.
        /// </summary>
        static OobeWifiEnterpriseAuthViewModel _vm;
        /// <summary>
        /// The session the shared view model was last set up for; ViewDidLoad compares against it
        /// so FirstTimeInit runs once per session.
        /// </summary>
        static Guid _currentSession;

        public WPAErrorViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public WPAErrorViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public WPAErrorViewController() : base("WPAErrorView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
             if(_vm == null)
             {
                _vm = new OobeWifiEnterpriseAuthViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
             }

             // _resourceInstance is looked up from the registered OobeSetup resource module only
             // while it is still unset, so an instance that already exists is kept.
             if (_resourceInstance == null)
             {
                 _resourceInstance = HPResourceInstance.Abstractions.ResourceModule.GetRegisteredInstance(ResourceModuleId.OobeSetup);
            }
        }


        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // This is set on each view load so the wizard addresses this page's view model rather
            // than one left from another page.
            Wizard.CurrentOobeVm = _vm;

            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                _vm.FirstTimeInit(Wizard.OobeCommandArgs);
            }
            HeaderText.StringValue = _resourceInstance.GetString("WpaEntTitle.Text");
            // The connected wording is the default until the view model reports otherwise; the
            // handler later changes only StringValue, not the light font set next.
            DescOneText.StringValue = _resourceInstance.GetString("WpaEntBody1-connected.Text");
            DescOneText.Font = NSFont.FromFontName("HPSimplified-Light", DescOneText.Font.PointSize);
            // Passing the field's own point size keeps the bolded attributed text at the size laid
            // out in the nib.
            DescTwoText.AttributedStringValue = StringHelper.GetBoldedAttributedString(_resourceInstance.GetString("WpaEntBody2.Text"),DescTwoText.Font.PointSize,true,true);
            DescThreeText.AttributedStringValue = StringHelper.GetBoldedAttributedString(_resourceInstance.GetString("WpaEntBody3.Text"), DescThreeText.Font.PointSize, true, true);
            TryAgainButton.Title = _resourceInstance.GetString("TryAgainButton.Content");
            HPSupportButton.Title = _resourceInstance.GetString("OpenHpSupport.Content");
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            _vm.PropertyChanged += VM_PropertyChanged;

            // This runs on every appearance, not only the first. The exception is when the window
            // was last miniaturized, where the appearance is treated as a restore.
            if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
            {
                _vm.Initialize();
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        private void VM_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
        var prop = e.PropertyName;
        var msg = $"Property {prop} : ";

            InvokeOnMainThread(() =>
            {
                switch(prop)
                {
                    // Each flag sets text only when true; a false notification leaves whichever
                    // wording was shown last.
                    case "DisplayConnectedText":
                        msg += _vm.DisplayConnectedText;
                        if (_vm.DisplayConnectedText)
                        {
                            DescOneText.StringValue = _resourceInstance.GetString("WpaEntBody1-connected.Text");
                        }
                        break;

                    case "DisplaySelectedText":
                        msg += _vm.DisplaySelectedText;
                        if (_vm.DisplaySelectedText)
                        {
                            DescOneText.StringValue = _resourceInstance.GetString("WpaEntBody1-selected.Text");
                        }
                        break;

                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation;
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                }
            });
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if(args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if(args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if(args.Value == ConfirmCancelResponse.Cancel)
            {
                _vm.HideCancelDialog();
            }
        }

        partial void HPSupportButtonClick(NSObject sender)
        {
            _vm.SupportButtonHandler();
        }

        partial void TryAgainButtonClick(NSObject sender)
        {
            _vm.TryAgainHandler();
        }
    }
}
