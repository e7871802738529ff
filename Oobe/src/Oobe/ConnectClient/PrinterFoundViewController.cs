/*
 * Runs the printer-found setup page, showing a title, a description and the detected model name.
 * It passes the wizard's Home, Next and cancel-confirmation clicks to a view model kept in a
 * static field and shared by every instance. The view model is seeded with the wizard's command
 * arguments once per session Guid, subscribed for PropertyChanged only from ViewWillAppear to
 * ViewWillDisappear, and initialized on the first appearance. Property changes come back on the
 * main thread to hide the title, reveal the change-printer link or open the cancel confirmation.
 */
using AppKit;
using Foundation;
using System;
using Gotham_Common;
using System.ComponentModel;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.Logger;
using Gotham_CustomControls;

namespace Oobe.ConnectClient
{
    [Register("PrinterFoundViewController")]
    public partial class PrinterFoundViewController : OobeViewController
    {
		static Guid _currentSession;
        /// <summary>
        /// Like _currentSession this is static, so the view model and its state survive across
        /// controllers and are reset only by FirstTimeInit on a new session.
        /// </summary>
        static OobePrinterFoundViewModel _vm;
		bool _appeared;
		bool _changePrinterHooked;

        public PrinterFoundViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public PrinterFoundViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        public PrinterFoundViewController() : base("PrinterFoundView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
			if (_vm == null)
			{
                _vm = new OobePrinterFoundViewModel(_deviceManager, _logHelper);
			}
        }

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

            // Fonts are set in code with fixed sizes: 32 point for the title, 22 point for the
            // description and 16 point for the link.
            PrinterFoundTitleText.Font = NSFont.FromFontName("HPSimplified-Regular", (nfloat)32);
            PrinterFoundTitleText.StringValue = _resourceInstance.GetString("PrinterFoundTitle.Text");

            PrinterFoundDescText.Font = NSFont.FromFontName("HPSimplified-Light", (nfloat)22);
            PrinterFoundDescText.StringValue = _resourceInstance.GetString("PrinterFoundDesc_v2.Text");

            ChangePrinterHyperlink.Title = _resourceInstance.GetString("PrinterFoundChange.Content");
            ChangePrinterHyperlink.Font = NSFont.FromFontName("HPSimplified-Regular", (nfloat)16);
		}

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

			if (!Wizard.OobeSession.Equals(_currentSession))
			{
				_currentSession = Wizard.OobeSession;

				var oobeArgs = Wizard.OobeCommandArgs;
				_vm.FirstTimeInit(oobeArgs);
			}


			_vm.PropertyChanged += VM_PropertyChanged;

            // A null or empty model name leaves the field with whatever text it already had.
            if (!string.IsNullOrEmpty(_vm.PrinterModelName))
            {
                PrinterModelName.StringValue = _vm.PrinterModelName;
            }

            // The link is hidden on each appearance and shown again only when the view model
            // raises ShowChangePrinter as true.
            ChangePrinterHyperlink.Hidden = true;
            // This handler is added only on the first appear, so one click calls
            // ChangePrinterButtonHandler once.
            if (!_changePrinterHooked)
            {
                _changePrinterHooked = true;
                ChangePrinterHyperlink.HyperlinkTextButton_Click += (sender, args) =>
                                                                    {
                                                                        _vm.ChangePrinterButtonHandler();
                                                                    };
            }
        }

		public override void ViewDidAppear()
		{
			base.ViewDidAppear();			

			if (!_appeared)
			{
				_appeared = true;

				if (LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
				{
					// This is skipped when the window was last miniaturized, but _appeared is
					// still set, so Initialize is not retried on later appearances of this
					// instance.
					_vm.Initialize();
				}
			}
		}

		public override void ViewWillDisappear()
		{
			base.ViewWillDisappear();

			_vm.PropertyChanged -= VM_PropertyChanged;
		}

		void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			string prop = e.PropertyName;
			string msg = $"Property {prop} : ";

			// InvokeOnMainThread blocks until the block has run, so the logged msg includes the
			// value appended inside it.
			InvokeOnMainThread(() =>
			{
				switch (prop)
				{
					case ("ShowCancelConfirmation"):
						msg += _vm.ShowCancelConfirmation.ToString();
						if (_vm.ShowCancelConfirmation)
						{
							Wizard.DisplayCancelConfirmation(_vm);
						}
						break;

                    case ("HideFoundTitle"):
						msg += _vm.HideFoundTitle.ToString();
						PrinterFoundTitleText.Hidden = _vm.HideFoundTitle;
						break;

					case ("ShowChangePrinter"):
						msg += _vm.ShowChangePrinter.ToString();
						ChangePrinterHyperlink.Hidden = !_vm.ShowChangePrinter;
						break;
					default:
						msg += "unhandled";
						break;
				}
			});
			Console.WriteLine(msg);
		}

		public override void HandleHomeButtonClick(object sender, EventArgs args)
		{
			_vm.CancelButtonHandler();
		}

		public override void HandleRightButtonClick(object sender, EventArgs args)
		{
			_vm.NextButtonHandler();
		}

		/// <summary>
		/// The confirmation dialog's answer is mapped to a view model call; any other response is
		/// ignored.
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
			else if (args.Value == ConfirmCancelResponse.Keep)
			{
				_vm.HideCancelDialog();
			}
		}

    }
}
