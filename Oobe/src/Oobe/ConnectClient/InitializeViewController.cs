/*
 * Drives the first page of the setup wizard: a localized title label bound to a view model of type
 * OobeInitializeViewModel. That view model sits in a static field, so every instance of this
 * controller shares it. On each appearance the controller runs FirstTimeInit once per wizard
 * session and subscribes to the view model's change events. ViewWillDisappear removes those
 * subscriptions, so appear and disappear must stay paired. The first ViewDidAppear of an instance
 * starts the view model's asynchronous Initialize unless the window was last miniaturized.
 * View-model changes are applied on the main thread: the WaitingForData binding, the title text, a
 * cancel confirmation, and a lost-connection dialog whose answer goes back to the view model.
 */
using System;
using Foundation;
using AppKit;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionViewModels.CommonUi;
using DryIoc;
using StandardStyles;
using System.ComponentModel;
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using Gotham_Common;
using Gotham_CustomControls;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.CoreVm;


namespace Oobe.ConnectClient
{
    [Register ("InitializeViewController")]
    public class InitializeViewController : OobeViewController
    {
        /// <summary>
        /// Static, so the session last handled by any instance decides whether FirstTimeInit runs;
        /// ViewWillAppear compares it with Wizard.OobeSession.
        /// </summary>
        private static Guid _currentSession;
        /// <summary>
        /// Created by the first constructor call and reused by every later instance, so its state
        /// carries over between showings until FirstTimeInit runs for a new session.
        /// </summary>
        private static OobeInitializeViewModel _vm = null;

        /// <summary>
        /// Per instance, so Initialize on the view model is started at most once for each
        /// controller, however often the view reappears.
        /// </summary>
        private bool _appeared = false;
        private bool _waitingForData = default(bool);
        /// <summary>
        /// Wrapping the assignment in WillChangeValue/DidChangeValue makes the property key-value
        /// observable, so nib bindings on the exported key "WaitingForData" refresh; the exported
        /// name must match the binding's key path.
        /// </summary>
        [Export("WaitingForData")]
        public bool WaitingForData
        {
            get { return _waitingForData; }
            set
            {
                this.WillChangeValue("WaitingForData");
                this._waitingForData = value;
                this.DidChangeValue("WaitingForData");
            }
        }

        #region Constructors
        public InitializeViewController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public InitializeViewController (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        public InitializeViewController () : base ("InitializeView", NSBundle.MainBundle)
        {
            Initialize();
        }
        #endregion

        /// <summary>
        /// Every constructor calls this; the null check keeps one shared view model instead of
        /// replacing it per instance.
        /// </summary>
        private void Initialize()
        {
            if (_vm == null)
            {
                BaseViewController._logHelper?.LogInfo(LogLevel.Info, "InitializeViewController about to instantiate OobeInitializeViewModel()");
                // The view model is built from the static services on BaseViewController, so those
                // must already be set before the first controller is constructed.
                _vm = new OobeInitializeViewModel(BaseViewController._deviceManager, BaseViewController._devSettings, BaseViewController._logHelper);
            }
        }

        #region Events and Event handlers

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Shows the default localized title until the view model supplies its own
            // InitializingText.
            this.InitializingText.StringValue = _resourceInstance.GetString("Initializing_v2.Text");
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // this is the first page of OOBE.
            // it's all done in the context of a given oobe session.
            // therefore, compare the current oobe session to the one on record.
            // if different, call the vm to perform the first time OOBE setup.

            if (Wizard.OobeSession != _currentSession)
            {
                // The session is recorded before FirstTimeInit, so later appearances within the
                // same session skip the reset and keep the view model's progress.
                _currentSession = Wizard.OobeSession;

                // need to pass in OobeExtCommandEventArgs to FirstTimeInit()
                var ea = Wizard?.OobeCommandArgs;

                BaseViewController._logHelper?.LogInfo(LogLevel.Info, "InitializeViewController about to call vm.FirstTimeInit()");
                _vm.FirstTimeInit(ea);
            }

            // These subscriptions are added on every appearance and removed in ViewWillDisappear;
            // because the view model is shared, a missing removal would leave handlers attached
            // and running more than once per change.
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
        }

        public override async void ViewDidAppear()
        {
            base.ViewDidAppear();
            // _appeared is set before the window-state check, so if the window was miniaturized at
            // the first appearance, later appearances of this instance do not start Initialize
            // either.
            if (!_appeared)
            {
                _appeared = true;
                if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    BaseViewController._logHelper?.LogInfo(LogLevel.Info, "InitializeViewController about to call vm.Initialize()");
                    await _vm.Initialize();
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
        /// The property name is captured before dispatch, and all UI updates run through
        /// InvokeOnMainThread, because the view model may raise the event from another thread.
        /// </summary>
        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            string msg = $"Property {prop} : ";

            InvokeOnMainThread(async () =>
            {
                switch (prop)
                {
                    case "WaitingForData":
                        msg += _vm.WaitingForData.ToString();
                        // Copies the flag into the KVO property so bindings in the view react to
                        // it.
                        WaitingForData = _vm.WaitingForData;
                        break;
                    case "InitializingText":
                        msg += _vm.InitializingText;
                        // An empty or null text is ignored, so the label keeps its previous value.
                        if (!string.IsNullOrEmpty(_vm.InitializingText))
                        {
                            this.InitializingText.StringValue = _vm.InitializingText;
                        }
                        break;
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        // Only a true value opens the wizard's confirmation; the user's answer
                        // comes back through HandleConfirmCancelClick.
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;

                    // The lambda is async so it can await the dialog; the chosen option is then
                    // passed to PrinterFailureHandler together with true.
                    case "ShowLostConnectionError":
                        msg += _vm.ShowLostConnectionError.ToString();
                        if (_vm.ShowLostConnectionError)
                        {
                            BaseViewController._logHelper.LogEnter("[InitializeViewController] Displaying ShowLostConnectionDailog overlay!!!");
                            var selectedChoice = await ShowLostConnectionDialog (null, null);
                            _vm.PrinterFailureHandler(selectedChoice, true);
                        }
                        break;

                    default:
                        msg += "unhandled";
                        break;
                }
            });
        }

        /// <summary>
        /// The home button only asks the view model to cancel; any confirmation it requests is
        /// shown through the ShowCancelConfirmation case above.
        /// </summary>
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Maps the three known responses to view-model handlers; any other response value does
        /// nothing.
        /// </summary>
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if (args.Value == ConfirmCancelResponse.Close)
            {
                _vm.HideCancelDialog();
            }
        }

        #endregion

        #region Outlets

        [Outlet]
        private TitleText InitializingText { get; set; }

        [Outlet]
        private ProgressIndicator ProgressSpinner { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and clears the reference; outlets that are already null
        /// are skipped.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (InitializingText != null)
            {
                InitializingText.Dispose();
                InitializingText = null;
            }

            if (ProgressSpinner != null)
            {
                ProgressSpinner.Dispose();
                ProgressSpinner = null;
            }
        }

        #endregion
    }
}
