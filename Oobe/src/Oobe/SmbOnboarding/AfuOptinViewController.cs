/*
 * Drives the automatic-update opt-in page of the setup wizard. It shows two mutually exclusive
 * radio choices, automatic update or notify, with localized explanatory HTML in an embedded web
 * view. A view model is created on the first appearance. Its property-change events are subscribed
 * in ViewWillAppear and removed in ViewWillDisappear, and each change is marshalled to the main
 * thread and mirrored into radio states, the wizard's right button and failure or cancel dialogs.
 * Text and the link handler are built only on the first ViewDidAppear, after which the view
 * model's data load runs. The right button hands the chosen radio states to the view model, and
 * cancel-dialog responses are routed to matching view-model handlers.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using CoreAnimation;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using Oobe.SmbOnboarding;
using StandardStyles;
using Gotham_CustomControls;
using System.ComponentModel;
using IXVEVO.ExtensionViewModels;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.DataCollection;
using Gotham_Common;
using System.Runtime.CompilerServices;
using HPResourceInstance.Abstractions;

namespace Oobe.SmbOnboarding
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so a storyboard or nib can
    /// instantiate it.
    /// </summary>
    [Register("AfuOptinViewController")]  
    public class AfuOptinViewController : OobeViewController
    {
        /// <summary>
        /// Overwritten with the wizard's session id on every ViewWillAppear; being static, it is
        /// shared by all instances of this page.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Set on the first ViewDidAppear so that the text, web content and link handler are built
        /// once per controller instance, not on every reappearance.
        /// </summary>
        private bool _appeared;

        /// <summary>
        /// Created lazily on the first ViewWillAppear and kept for the controller's lifetime; the
        /// handlers below dereference it, so they rely on the page having appeared first.
        /// </summary>
        private OobeAfuOptinViewModel _vm;

        /// <summary>
        /// Static caches filled on the first appearance of any instance of this page and reused by
        /// later instances.
        /// </summary>
        private static IResourceInstance _settingsResourceInstance;
        private static IResourceInstance _infoResourceInstance;

        private bool _waitingForData = false;

        /// <summary>
        /// Exported for key-value coding; the Will and Did change calls in the setter raise
        /// key-value observing notifications so bound UI elements pick up the new value.
        /// </summary>
        [Export("WaitingForData")]
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set
            {
                WillChangeValue("WaitingForData");
                _waitingForData = value;
                DidChangeValue("WaitingForData");
            }
        }

        /// <summary>
        /// Each of the three constructors, for a native handle, for nib decoding and for creation
        /// in code, ends in the empty Initialize.
        /// </summary>
        public AfuOptinViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AfuOptinViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public AfuOptinViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (_settingsResourceInstance == null)
            {
                _settingsResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterSettings);
            }

            if (_infoResourceInstance == null)
            {
                _infoResourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterInformation);
            }

            // Create View Model and register with view
            if (_vm == null)
            {
                // The view model receives the device manager and log helper held statically on
                // BaseViewController.
                _vm = new OobeAfuOptinViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
                
            }
            // Subscribed on every appearance; ViewWillDisappear removes both handlers again, which
            // keeps a single subscription while the page is visible.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;

            _currentSession = Wizard.OobeSession;

            // The wizard's command arguments are passed to FirstTimeInit on each appearance, not
            // only the first.
            var oobeCommandArgs = Wizard.OobeCommandArgs;
            // vm init
            _vm.FirstTimeInit(oobeCommandArgs);

        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();

            if (!_appeared)
            {
                _appeared = true;

                // The region check ignores case, so "IT" or "it" selects the firmware wording and
                // any other region selects the printer wording; the chosen phrase is the format
                // argument of the title and of the first body string.
                var fwstring = _systemInfo.GetCurrentRegion().Equals("it", StringComparison.OrdinalIgnoreCase) ?
                    _resourceInstance.GetString("AfuFirmwareText.Text") :
                    _resourceInstance.GetString("AfuPrinterText.Text");

                AfuOptinTitle.StringValue = string.Format(_resourceInstance.GetString("AfuOptinTitle.Text"), fwstring);

                // Learn more url
                const string learnAboutAutoUpdateUrl = "https://www.printmaker.example/learn/ds";
                var cleanHpLearnUrl = learnAboutAutoUpdateUrl.
                    Substring(learnAboutAutoUpdateUrl.IndexOf("//",
                    StringComparison.Ordinal) + 2);

                string afuText = string.Format(_resourceInstance.GetString("AfuOptinText.Text"), fwstring);
                afuText += _resourceInstance.GetString("AfuOptinText1.Text");
                // The text is rendered as HTML in the web view, so line breaks are written as
                // break tags.
                afuText += "<br><br>";
                afuText += _resourceInstance.GetString("AfuOptinText2.Text");
                afuText += _resourceInstance.GetString("AfuOptinText3.Text");
                afuText += _resourceInstance.GetString("AfuOptinText4.Text");

                // Can't get the NavigateUri to work on its own for WKWebviews
                // so adding an Id and a handler
                afuText += string.Format(_resourceInstance.GetString("AfuOptinText5.Text"), cleanHpLearnUrl);
                // Turns the link's NavigateUri attribute into an Id that LinkIdEvent reports; the
                // search string must match the resource text exactly, or the link gets no id and
                // the handler below never opens the page.
                afuText = afuText.Replace("NavigateUri='#hpLearnId'","Id=hpLearnId");

                AutoUpdateRadio.Title = _resourceInstance.GetString("AfuAutoUpdateRadio.Text");
                AutoUpdateNote.StringValue = _resourceInstance.GetString("AfuAutoUpdateNote.Text");

                AfuOptinWebView.SetWebViewContent(afuText, true);
                // Attached only once because of the _appeared guard; a second subscription would
                // open the page twice per click.
                AfuOptinWebView.LinkIdEvent += delegate(object sender, WKLinkIdEventArgs e)
                {
                    if (e.Id.Equals("hpLearnId"))
                    {
                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(learnAboutAutoUpdateUrl));
                    }
                };

                NotifyRadio.Title = _resourceInstance.GetString("AfuAutoUpdateNotifyTitle.Text");
                NotifyNote.StringValue = _resourceInstance.GetString("AfuAutoUpdateNotifyText.Text");

                // Setup Data
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // The data load is skipped when the window's last recorded state is
                    // Did_Miniaturize, and the notify texts set just above then stay in place.
                    await _vm.Initialize();

                    // Dual WhQL is impacted by trouble getting readOnly policies
                    // kind of defeats the purpose of asking user.
                    if (_vm.ShouldDisableNotify)
                    {
                        // When the view model reports notify should be disabled, the notify choice
                        // is relabelled with the no-notify texts.
                        NotifyRadio.Title = _resourceInstance.GetString("AfuAutoUpdateNoNotifyTitle.Text");
                        NotifyNote.StringValue  = _resourceInstance.GetString("AfuAutoUpdateNoNotifyText.Text");
                    }
                    else
                    {
                        NotifyRadio.Title = _resourceInstance.GetString("AfuAutoUpdateNotifyTitle.Text");
                        NotifyNote.StringValue = _resourceInstance.GetString("AfuAutoUpdateNotifyText.Text");
                    }
                }
                    
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
        }

        /// <summary>
        /// Dispatches on the changed property's name. The name is read before the dispatch, and the
        /// UI work runs inside InvokeOnMainThread because AppKit controls must be touched on the
        /// main thread.
        /// </summary>
        void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";

            // The lambda is async so that dialog results can be awaited before calling back into
            // the view model.
            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "WaitingForData":
                        msg += _vm.WaitingForData.ToString();
                        // Mirrors the view model's flag into the exported property, and the right
                        // button is then disabled while waiting, e.g. true gives Enabled false.
                        WaitingForData = _vm.WaitingForData;

                        // disable the Wizard Right Button while syncing
                        // with device state
                        Wizard.WizardRightButton.Enabled = false == WaitingForData;
                        break;
                    case "OptedIn":
                        msg += _vm.OptedIn.ToString();
                        AutoUpdateRadio.State = _vm.OptedIn ? NSCellStateValue.On : NSCellStateValue.Off;

                        // Opting in enables the right button, but opting out leaves it as it was.
                        if (_vm.OptedIn)
                        {
                            Wizard.WizardRightButton.Enabled = true;
                        }
                        break;
                    case "Notify":
                        msg += _vm.Notify.ToString();
                        NotifyRadio.State = _vm.Notify ? NSCellStateValue.On : NSCellStateValue.Off;
                        break;
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();

                        // Only a true value shows the dialog; the user's answer comes back through
                        // HandleConfirmCancelClick.
                        if (_vm.ShowCancelConfirmation)
                            Wizard.DisplayCancelConfirmation(_vm);

                        break;
                    case "ShowNonIccFail":
                        msg += _vm.ShowNonIccFail.ToString();
                        if (_vm.ShowNonIccFail)
                        {
                            // failures here are
                            // (1) can't set the required policy
                            // (2) Printer state never reaches AUTO / Notify
                            DataCollector.Instance.SendSimpleUiEventAction(SimpleUiAction.ModalWindowDisplayed, "AfuOptinNonIccModal", "HardwareSetup-v01", 
                                "/OobeAfuOptin/");
                            // How to handle the results
                            var dialogResult = 
                                await ShowNonIccDialog();
                            // The on-screen radio states, not the view model's values, are passed
                            // along with the dialog result.
                            _vm.PrinterFailureHandler(AutoUpdateRadio.State == NSCellStateValue.On, 
                                NotifyRadio.State == NSCellStateValue.On, dialogResult);
                        }
                        break;
                    case "ShowLostConnectionError":
                        msg += _vm.ShowLostConnectionError.ToString();
                        if (_vm.ShowLostConnectionError)
                        {
                            var dialogResult = await ShowLostConnectionDialog(
                                null, null, PageId.OobeLostConnection); 

                            // Same call as in the failure case, with the extra true argument
                            // marking the lost-connection path.
                            _vm.PrinterFailureHandler(AutoUpdateRadio.State == NSCellStateValue.On,
                                NotifyRadio.State == NSCellStateValue.On, dialogResult, true);
                        }
                        break;
                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // App Exit
            _vm.CancelButtonHandler();
        }

        #region Navigation Button Events
        /// <summary>
        /// Only the two radio states are sent; the returned task is not awaited, so the click
        /// handler returns without waiting for the view model.
        /// </summary>
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            // save the UI state to the policy
            _vm.ApplyAfuOptinSetting(
                AutoUpdateRadio.State == NSCellStateValue.On,
                NotifyRadio.State == NSCellStateValue.On).ConfigureAwait(false);

        }

        /// <summary>
        /// Maps the three dialog responses to view-model handlers; any other response value is
        /// ignored.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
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


        #endregion


        [Outlet]
        StandardStyles.TitleText AfuOptinTitle { get; set; }

        [Outlet]
        Gotham_CustomControls.EmbeddedLinksWKWebView AfuOptinWebView { get; set; }

        [Outlet]
        NSTextField AutoUpdateNote { get; set; }

        [Outlet]
        NSButton AutoUpdateRadio { get; set; }

        [Outlet]
        NSTextField NotifyNote { get; set; }

        [Outlet]
        NSButton NotifyRadio { get; set; }

        /// <summary>
        /// Keeps at most one radio on: the button identified as AutoUpdate clears Notify, and any
        /// other sender clears AutoUpdate. A choice then enables the right button.
        /// </summary>
        [Action("RadioClicked:")]
        void RadioClicked(NSObject sender)
        {
            if ((sender as NSButton).Identifier.Equals("AutoUpdate"))
            {
                NotifyRadio.State = NSCellStateValue.Off;
            }
            else
            {
                AutoUpdateRadio.State = NSCellStateValue.Off;
            }
            Wizard.WizardRightButton.Enabled = true;
        }

        /// <summary>
        /// Disposes each outlet that is set and nulls it; the null checks let a second call pass
        /// without touching disposed objects.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (AfuOptinTitle != null)
            {
                AfuOptinTitle.Dispose();
                AfuOptinTitle = null;
            }

            if (AfuOptinWebView != null)
            {
                AfuOptinWebView.Dispose();
                AfuOptinWebView = null;
            }

            if (AutoUpdateNote != null)
            {
                AutoUpdateNote.Dispose();
                AutoUpdateNote = null;
            }

            if (AutoUpdateRadio != null)
            {
                AutoUpdateRadio.Dispose();
                AutoUpdateRadio = null;
            }

            if (NotifyNote != null)
            {
                NotifyNote.Dispose();
                NotifyNote = null;
            }

            if (NotifyRadio != null)
            {
                NotifyRadio.Dispose();
                NotifyRadio = null;
            }
        }
    }
}
