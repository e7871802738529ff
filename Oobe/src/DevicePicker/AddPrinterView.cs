/*
 * Shows a sheet where the user types an IP address or host name, asks the shared DevicePickerVm to
 * search for it, and mirrors the view model's searching and error state into the
 * key-value-observable flags ShowProgress, ShowError and ShowMessage. ViewWillAppear fills the
 * texts, subscribes to VM.PropertyChanged and copies the view model's current error state.
 * ViewWillDisappear unsubscribes, so the handler only reacts while the sheet is on screen. The
 * sheet closes through Presentor on cancel, on the link click, or once the view model reports a
 * manual device, so VM, ResourceInstance and Presentor must be set before the view appears.
 */
using System;
using Foundation;
using AppKit;
using HPResourceInstance.Abstractions;

using Gotham_Common;
using BelleLix;
using System.Threading.Tasks;

using IXVEVO.CoreVm;
using Gotham_CustomControls;
using IXVEVO.ExtensionViewModels.CommonUi;
using System.ComponentModel;

namespace DevicePicker
{
    #pragma warning disable 1591
	[Register("AddPrinterView")]
	public partial class AddPrinterView : NSView
    {
        /// <summary>
        /// Used when the runtime wraps an existing native instance; the initWithCoder constructor
        /// below is the path taken when the view is loaded from the nib.
        /// </summary>
        public AddPrinterView (IntPtr handle) : base (handle)
        {
			Initialize();
		}

		[Export("initWithCoder:")]
		public AddPrinterView(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		private void Initialize()
		{
		}
    }

    [Register("AddPrinterViewController")]
    public class AddPrinterViewController : BaseViewController
    {
        /// <summary>
        /// Guards the one-time setup in ViewWillAppear, so the static texts are set and the link
        /// handler is attached only once however often the sheet reappears.
        /// </summary>
        bool _appeared = false;
        /// <summary>
        /// Copied into the entry field on every appearance, replacing whatever the user typed the
        /// previous time.
        /// </summary>
        public string InitialAddress;
        public DevicePickerVm VM;
        public IResourceInstance ResourceInstance;
        private bool _showProgress;
        private bool _showError;
        private bool _showMessage;
        /// <summary>
        /// Dismisses this controller; every close path calls DismissViewController on it, so it
        /// must not be null.
        /// </summary>
        private NSViewController _presentor;

        /// <summary>
        /// Raises key-value change notifications only when the value actually changes, and starts
        /// or stops the spinner to match.
        /// </summary>
        [Export("ShowProgress")]
        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                if (value != _showProgress)
                {
                    WillChangeValue("ShowProgress");
                    _showProgress = value;
                    DidChangeValue("ShowProgress");
                    if (_showProgress)
                    {
                        ProgressCtrl.StartAnimation(this);
                    }
                    else
                    {
                        ProgressCtrl.StopAnimation(this);
                    }
                }
                // Runs even when the value is unchanged, so ShowMessage follows whichever of
                // ShowProgress and ShowError was set last; for example ShowError = true followed
                // by ShowProgress = false leaves ShowMessage false.
                ShowMessage = _showProgress;
            }
        }

        [Export("ShowError")]
        public bool ShowError
        {
            get { return _showError; }
            set
            {
                if (value != _showError)
                {
                    WillChangeValue("ShowError");
                    _showError = value;
                    DidChangeValue("ShowError");
                }
                // Same rule as in ShowProgress: the last of the two setters called decides
                // ShowMessage.
                ShowMessage = _showError;
            }
        }

        [Export("ShowMessage")]
        public bool ShowMessage
        {
            get { return _showMessage; }
            set
            {
                if (value != _showMessage)
                {
                    WillChangeValue("ShowMessage");
                    _showMessage = value;
                    DidChangeValue("ShowMessage");
                }
            }
        }

        public NSViewController Presentor
        {
            get { return _presentor;  }
            set { _presentor = value; }
        }

        /// <summary>
        /// Starts with an empty delegate so Invoke can be called without a null check when nobody
        /// has subscribed.
        /// </summary>
        public event EventHandler<EventArgs> LaunchOobeEvent = delegate {};

        public AddPrinterViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AddPrinterViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the "AddPrinterView" nib from the main bundle.
        /// </summary>
        public AddPrinterViewController() : base("AddPrinterView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {

        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Creates a backing layer, so View.Layer is not null when its background colour is set
            // on the next line.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // The static texts and the link's handler are set once; the appear steps below run
            // every time the view appears.
            if (!_appeared)
            {
                _appeared = true;
                TitleText.StringValue = ResourceInstance.GetString("PrinterNotListed.Content");
                MessageText.StringValue = ResourceInstance.GetString("SearchForId.Text");
                EntryTextField.PlaceholderString = ResourceInstance.GetString("IpAddHostNameId.PlaceholderText");
                CancelButton.Title = ResourceInstance.GetString("CancelId");
                SearchButton.Title = ResourceInstance.GetString("SearchId.Content");
                // Raises LaunchOobeEvent before dismissing, so subscribers run while the sheet is
                // still presented.
                LaunchOobeLink.HyperLink_Click += (sender, e) =>
                {
                    LaunchOobeEvent.Invoke(this, EventArgs.Empty);
                    Presentor.DismissViewController(this);
                };
            }

            // Set on every appearance, unlike the texts set once above.
            LaunchOobeLink.Title = ResourceInstance.GetString("OobeLink.Text");

            // Paired with the removal in ViewWillDisappear, which keeps the subscription limited
            // to the time the sheet is visible.
            VM.PropertyChanged += Picker_PropertyChanged;
            EntryTextField.StringValue = InitialAddress;

			// Restores the view model's current error text in red, as the ShowError branch of
			// Picker_PropertyChanged does.
			NSAttributedString attrStr = new NSAttributedString(VM.ErrorText,
				StatusText.Font,
				NSColor.Red
			   );
			StatusText.AttributedStringValue = attrStr;

            // Also sets ShowMessage through the ShowError setter.
            ShowError = VM.ShowError;
            // Lays out first so the frame reflects the texts just set, then reports that size as
            // the preferred content size.
            View.LayoutSubtreeIfNeeded();
            PreferredContentSize = View.Frame.Size;
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            VM.PropertyChanged -= Picker_PropertyChanged;
        }

        /// <summary>
        /// Handles three view-model properties and ignores the rest; each UI update is posted with
        /// InvokeOnMainThread, so this handler may be raised on any thread.
        /// </summary>
        private void Picker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var name = e.PropertyName;
            // Logs every property name to the console, including the ones ignored below.
            Console.WriteLine("PickerVm property changed = " + name);
            switch (name)
            {
                case nameof(DevicePickerVm.ShowSearchingProgress):
                    InvokeOnMainThread(() =>
                    {
                        // Starting a search clears any error and shows the searching text; ending
                        // one only stops the spinner and leaves the status text as it was.
                        if (VM.ShowSearchingProgress)
                        {
                            ShowError = false;
                            StatusText.StringValue = VM.SearchingText;
                        }
                        ShowProgress = VM.ShowSearchingProgress;
                    });
                    break;
                case nameof(DevicePickerVm.ShowError):
                    InvokeOnMainThread(() =>
                    {
                        // An error stops the spinner and replaces the status with the error text
                        // in red; clearing the error only resets the flag.
                        if (VM.ShowError)
                        {
                            ShowProgress = false;

                            NSAttributedString attrStr = new NSAttributedString(VM.ErrorText,
                                StatusText.Font,
                                NSColor.Red
                               );
                            StatusText.AttributedStringValue = attrStr;
                        }

                        ShowError = VM.ShowError;
                    });
                    break;
                case nameof(DevicePickerVm.ManualDevice):
                    // The found printer is listed by the picker, so the sheet closes.
                    if (VM.ManualDevice != null)
                    {
                        InvokeOnMainThread(() => Presentor.DismissViewController(this));
                    }
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// Hides the base View to return the typed AddPrinterView; the cast throws
		/// InvalidCastException if the nib's view is of another class.
		/// </summary>
		public new AddPrinterView View
        {
            get { return (AddPrinterView)base.View; }
        }

        [Action("OnCancel_Click:")]
        void OnCancel_Click(NSObject sender)
        {
            // Runs the view model's cancel command, then closes the sheet.
            VM.CancelCommand.Execute(this);
            Presentor.DismissViewController(this);
        }

        [Action("OnSearch_Click:")]
        void OnSearch_Click(NSObject sender)
        {
            // Runs the stop command before starting a new search for the typed text.
            VM.StopCommand.Execute(this);
            var address = EntryTextField.StringValue;
            // The returned task is not awaited, so this handler returns at once; progress, errors
            // and a found device come back through Picker_PropertyChanged.
            VM.SearchForPrinter(address).ConfigureAwait(false);
        }

        [Outlet]
        NSButton CancelButton { get; set; }

        [Outlet]
        NSTextField EntryTextField { get; set; }

        [Outlet]
        HyperLinkText LaunchOobeLink { get; set; }

        [Outlet]
        NSTextField MessageText { get; set; }

        [Outlet]
        ProgressIndicator ProgressCtrl { get; set; }

        [Outlet]
        BlueButtonWithText SearchButton { get; set; }

        [Outlet]
        NSTextField StatusText { get; set; }

        [Outlet]
        NSTextField TitleText { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and clears the reference; the null checks let it
        /// run when an outlet was never connected or was already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (CancelButton != null)
            {
                CancelButton.Dispose();
                CancelButton = null;
            }

            if (EntryTextField != null)
            {
                EntryTextField.Dispose();
                EntryTextField = null;
            }

            if (LaunchOobeLink != null)
            {
                LaunchOobeLink.Dispose();
                LaunchOobeLink = null;
            }

            if (MessageText != null)
            {
                MessageText.Dispose();
                MessageText = null;
            }

            if (ProgressCtrl != null)
            {
                ProgressCtrl.Dispose();
                ProgressCtrl = null;
            }

            if (SearchButton != null)
            {
                SearchButton.Dispose();
                SearchButton = null;
            }

            if (StatusText != null)
            {
                StatusText.Dispose();
                StatusText = null;
            }

            if (TitleText != null)
            {
                TitleText.Dispose();
                TitleText = null;
            }
        }

    }
    #pragma warning restore 1591

}
