/*
 * Runs a setup wizard page that sets its header from the view model and moves on by itself once
 * the view model reports WaitingForData. Its OobeOwsDoneViewModel is static and shared across
 * instances and with the Wizard. ViewWillAppear reruns FirstTimeInit when the wizard session
 * changes and subscribes to property changes until ViewWillDisappear, and ViewDidAppear starts the
 * view model's Initialize on the first appearance only. Toolbar and cancel-dialog clicks go
 * straight to view model handlers.
 */
using System;
using Foundation;
using AppKit;
using Gotham_Common;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Definitions;

namespace Oobe.HpcOwsWowPrint
{
    public partial class OwsDoneViewController : OobeViewController
    {
        #region Private Variables

        /// <summary>
        /// Starts as the default Guid and is static, so FirstTimeInit runs once per wizard session
        /// across controller instances.
        /// </summary>
        private static Guid _currentSession;
        private static OobeOwsDoneViewModel _vm;
        private bool _appeared;
        #endregion

        #region Constructors
        public OwsDoneViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public OwsDoneViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public OwsDoneViewController() : base("OwsDoneView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // Lazy Instantiate ViewModel
            if (_vm == null)
            {
                _vm = new OobeOwsDoneViewModel(_deviceManager, _appSettings, _logHelper);
            }
        }
        #endregion

        #region View properties and life cycle

        //
        // Progressing tells whether to display the spinning progress wheel
        //
        private bool _progressing = false;
        /// <summary>
        /// Exported for key-value coding; WillChangeValue and DidChangeValue around the store let
        /// anything bound to "Progressing" see each change.
        /// </summary>
        [Export("Progressing")]
        public bool Progressing
        {
            get { return this._progressing; }
            set
            {
                this.WillChangeValue("Progressing");
                this._progressing = value;
                this.DidChangeValue("Progressing");
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Make the ViewModel available to others (i.e, Wizard)
            Wizard.CurrentOobeVm = _vm;
            // Set true as soon as the view loads; this class never sets it back to false.
            Progressing = true;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // If this is the first for this session, initialize the ViewModel
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                var args =  Wizard.OobeCommandArgs;
                _vm.FirstTimeInit(args);
            }

            // Subscribe to the VM Property Changed events
            _vm.PropertyChanged += VM_PropertyChanged;

        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            LogHelper?.LogInfo("OWSDoneViewController : InsideViewDidAppear");

            // Only do stuff here if we did not already do it at first
            if (!_appeared)
            {
                _appeared = true;
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // Skipped when LastNSWinState is Did_Miniaturize, with _appeared still set, so
                    // a later appearance of this instance does not call Initialize.
                    _vm.Initialize();
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            // Detach event subscriptions
            _vm.PropertyChanged -= VM_PropertyChanged;
        }
        #endregion View properties and life cycle

        #region Handlers

        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            LogHelper?.LogInfo("OWSDoneViewController : HandleRightClicke");
            // Unlike the manual install page, Next is passed on with no precondition.
            _vm.NextButtonHandler();
        }

        #endregion

        #region VM Event Handlers

        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var prop = e.PropertyName;
            var msg = "Property " + prop + " : ";
            InvokeOnMainThread(() => {
                switch (prop)
                {
                    // WaitingForData turning true moves the wizard on at once through
                    // NextButtonHandler, without a click.
                    case "WaitingForData":
                        msg += _vm.WaitingForData.ToString();
                        if (_vm.WaitingForData)
                        {
                            _vm.NextButtonHandler();
                        }
                        break;
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    case "HeaderText":
                        msg += _vm.HeaderText;
                        OwsDoneHeader.StringValue = _vm.HeaderText;
                        break;
                    default:
                        msg += " not handled";
                        break;
                }
                // Logged inside the main-thread block, after the switch has appended the value or
                // the not-handled note.
                LogHelper?.LogInfo(msg);
            });
        }
        #endregion

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            _vm.CancelButtonHandler();
        }

        /// <summary>
        /// Ok confirms the cancel, Install switches to the manual install handler, Close hides the
        /// dialog, and any other answer is ignored.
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
    }
}
