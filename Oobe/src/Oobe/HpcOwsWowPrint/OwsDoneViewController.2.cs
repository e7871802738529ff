/*
 * Shows the final "done" step of the setup wizard: a header bound by hand to the view model's
 * HeaderText, plus a Progressing flag exposed to Cocoa bindings. The view model is static and
 * shared across instances, re-seeded with the wizard's command arguments once per wizard session
 * and initialized on the first appearance unless the window was miniaturized. Property changes are
 * handled on the main thread while the view is shown; a true WaitingForData moves the wizard on
 * without a click.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using IXVEVO.ExtensionsVm.OobeSetup;
using Gotham_Common;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;

namespace Oobe.HpcOwsWowPrint
{
    [Register("OwsDoneViewController")]
    public class OwsDoneViewController : OobeViewController
    {
        #region ctors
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
        #endregion

        #region Member
        /// <summary>
        /// _appeared limits view-model initialization to the first appearance of this instance;
        /// _progressing backs the bound Progressing property.
        /// </summary>
        private bool _appeared, _progressing;
        /// <summary>
        /// Static, so all instances share one view model, created by the first constructor that
        /// finds the field null.
        /// </summary>
        static OobeOwsDoneViewModel _vm;
        /// <summary>
        /// Compared with the wizard's OobeSession so FirstTimeInit runs once per session.
        /// </summary>
        static Guid _currentSession;
        #endregion

        #region Outlets
        [Outlet]
        private NSTextFieldCell OwsDoneHeader { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (OwsDoneHeader != null)
            {
                OwsDoneHeader.Dispose();
                OwsDoneHeader = null;
            }
        }
        #endregion

        #region Binding Members
        /// <summary>
        /// Exported and wrapped in WillChangeValue and DidChangeValue so key-value observers, such
        /// as nib bindings, see each change; setting _progressing directly would not notify them.
        /// </summary>
        [Export("Progressing")]
        public bool Progressing
        {
            get { return _progressing; }
            set
            {
                this.WillChangeValue("Progressing");
                _progressing = value;
                this.DidChangeValue("Progressing");
            }
        }
        #endregion

        #region private functions
        private void Initialize()
        {
            if(_vm == null)
            {
                _vm = new OobeOwsDoneViewModel(_deviceManager, _appSettings, _logHelper);
            }
        }
        #endregion

        #region Override Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            Wizard.CurrentOobeVm = _vm;
            // Set to true on load and never cleared by this class.
            Progressing = true;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                _currentSession = Wizard.OobeSession;
                OobeExtCommandEventArgs args = Wizard.OobeCommandArgs;
                _vm.FirstTimeInit(args);
            }

            // Paired with the unsubscribe in ViewWillDisappear so the shared view model does not
            // keep stale handlers.
            _vm.PropertyChanged += VM_PropertyChanged;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            LogHelper?.LogInfo("OWSDoneViewController : InsideViewDidAppear");

            if (!_appeared)
            {
                _appeared = true;
                if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
                {
                    // Called without awaiting, so the appearance finishes without waiting for it.
                    _vm.Initialize();
                }
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            _vm.PropertyChanged -= VM_PropertyChanged;
        }

        #endregion

        #region nsbutton override event handlers
        public override void HandleRightButtonClick(object sender, EventArgs args)
        {
            LogHelper?.LogInfo("OWSDoneViewController : HandleRightClicke");
            _vm.NextButtonHandler();
        }

        #endregion

        #region VM handler

        void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string prop = e.PropertyName;
            string msg = "Property " + prop + " : ";
            InvokeOnMainThread(() =>
            {
                switch (prop) {
                    case "HeaderText":
                        msg += _vm.HeaderText;
                        OwsDoneHeader.StringValue = _vm.HeaderText;
                        break;

                    case "WaitingForData":
                        msg += _vm.WaitingForData.ToString();
                        // Advances automatically once the view model reports it is waiting for
                        // data; a change to false does nothing.
                        if (_vm.WaitingForData)
                            _vm.NextButtonHandler();
                        break;
                    case "ShowCancelConfirmation":
                        msg += _vm.ShowCancelConfirmation.ToString();
                        if (_vm.ShowCancelConfirmation)
                        {
                            Wizard.DisplayCancelConfirmation(_vm);
                        }
                        break;
                    default:
                        msg += " not handled";
                        break;
                }
                // Logged inside the main-thread block, after the value has been appended.
                LogHelper?.LogInfo(msg);
            });
            
        }
        #endregion

        #region NS Button override event handlers
        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
           _vm.CancelButtonHandler();
        }
        #endregion

        #region ConfirmCancelViewController Handlers
        public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
        {
            // Ok confirms the cancel, Install takes the manual-install route, NoBut hides the
            // dialog; other answers are ignored.
            if (args.Value == ConfirmCancelResponse.Ok)
            {
                _vm.CancelConfirmedHandler();
            }
            else if(args.Value == ConfirmCancelResponse.Install)
            {
                _vm.ManualInstallHandler();
            }
            else if(args.Value == ConfirmCancelResponse.NoBut)
            {
                _vm.HideCancelDialog();
            }
        }

        #endregion ConfirmCancelViewController Handlers
    }
}
