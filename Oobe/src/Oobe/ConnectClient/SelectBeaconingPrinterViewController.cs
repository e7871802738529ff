/*
 * Shows a printer picker backed by one view model that every instance of this controller shares.
 * The constructors create that view model if it does not exist yet. ViewDidLoad wires the buttons,
 * localizes the text and runs first-time setup once per wizard session. ViewWillAppear rebuilds an
 * empty one-section collection and subscribes to the view model's events, and ViewWillDisappear
 * unsubscribes. New entries in the view model's Devices collection go through
 * AddDeviceToCollection, which may look up product details for a better image before adding an
 * item on the main thread.
 */
namespace Oobe.ConnectClient
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using System.ComponentModel;
	using System.Collections.Specialized;
	using AppKit;
	using Foundation;
	using CoreGraphics;
	using Gotham_Common;
	using Gotham_CustomControls;
	using BelleLix;
	using IXVEVO.ExtensionsVm.OobeSetup;
	using IXVEVO.ExtensionViewModels.CommonUi;
	[Register ("SelectBeaconingPrinterViewController")]
	public partial class SelectBeaconingPrinterViewController : OobeViewController
	{
		/// <summary>
		/// Static, so it outlives any one controller instance; FirstTimeInit runs again only when
		/// the wizard reports a different session.
		/// </summary>
		static Guid _currentSession;
		/// <summary>
		/// Static and shared: the first instance to run Initialize creates it, and later instances
		/// reuse its devices and state.
		/// </summary>
		private static OobeSelectBeaconingPrinterViewModel _vm;
		private PrinterPickerCollectionSection _section;
		private List<PrinterPickerCollectionSection> _sections;
		/// <summary>
		/// Stays 0, because PrepareDevicePickerView builds exactly one section.
		/// </summary>
		private int _currentSectionIndex = 0;
		private CollectionViewHelper<PrinterPickerCollectionSection, PrinterPickerDeviceModel, PrinterPickerCollectionViewItemViewModel> _cvHelper;
		public SelectBeaconingPrinterViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		[Export ("initWithCoder:")]
		public SelectBeaconingPrinterViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		public SelectBeaconingPrinterViewController () : base ("NSView", NSBundle.MainBundle)
		{
			Initialize ();
		}

		private void Initialize ()
		{
			if (_vm == null)
			{
				_vm = new OobeSelectBeaconingPrinterViewModel (_deviceManager, _devSettings, BaseViewController._logHelper);
			}
		}
		
		private bool _appeared = false;
        private bool _waitingForData;
        
		/// <summary>
		/// Exported and wrapped in WillChangeValue/DidChangeValue so key-value observers and
		/// bindings see each change.
		/// </summary>
		[Export ("WaitingForData")]
        public bool WaitingForData
        {
            get
            {
                return _waitingForData;
            }
            set
            {
                this.WillChangeValue ("WaitingForData");
                _waitingForData = value;
                this.DidChangeValue ("WaitingForData");
            }
        }

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			
			// Clicks on either button are ignored while a load is in progress.
			RefreshButton.HyperlinkTextButton_Click += (sender, args) => {
				if (!WaitingForData)
					ReloadAllDevices ();
			};
			PrinterNotListedButton.HyperlinkTextButton_Click += (sender, args) => {
				if (!WaitingForData)
					_vm.PrinterNotListedButtonHandler();
			};
			
            // Localize view strings
			string s = _resourceInstance.GetString ("ChoosePrinterHeader_v3.Text");
			ChoosePrinterHeaderText.StringValue = s;
			ChoosePrinterDescText.SetWebViewContent (_resourceInstance.GetString ("ChoosePrinterDesc_v2.Text"), true, false, "HPSimplified-Light", 15, 1.7);
            RefreshButton.Title = _resourceInstance.GetString ("RefreshButton.Content");
            PrinterNotListedButton.Title = _resourceInstance.GetString ("PrinterNotListed.Content");
		
			// Guid equality: FirstTimeInit receives the wizard's command arguments only the first
			// time a given session id is seen.
			if (!Wizard.OobeSession.Equals (_currentSession))
			{
                _currentSession = Wizard.OobeSession;
				_vm.FirstTimeInit (Wizard.OobeCommandArgs);
			}
            
		}
		
		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
			// Without a superview, no picker is built and no handlers are attached. Removing a
			// handler that was never added in ViewWillDisappear is harmless.
			if (View.Superview == null) { return; }
			View.Frame = View.Superview.Frame;
			
			// Replaces the helper and its section on every appearance, so the collection starts
			// empty each time and ViewDidAppear refills it.
			PrepareDevicePickerView ();
            WaitingForData = _vm.WaitingForData;
            UpdateWaitingProgressUI ();
			// Subscribed only after the UI reflects the current waiting state, so later
			// notifications update an already consistent view.
			_vm.PropertyChanged += VM_PropertyChanged;
			_vm.Devices.CollectionChanged += VMDevices_CollectionChanged;
		}

		public override void ViewDidAppear()
		{		
			base.ViewDidAppear ();

			//Initialize present when opening view
			//if window is miniaturized, just post devices in collection
			if (!_appeared && LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
			{
				// _appeared is per instance, so each new controller calls _vm.Initialize once.
				// Later appearances, or one right after the window was miniaturized, rebuild items
				// from the existing Devices instead.
				_appeared = true;
				_vm.Initialize ();
			}
			else
			{
				AddDevicesToCollection ();
			}
		}
        
        public override void ViewWillDisappear ()
        {
            base.ViewWillDisappear ();
            _vm.PropertyChanged -= VM_PropertyChanged;
			_vm.Devices.CollectionChanged -= VMDevices_CollectionChanged;
		}
		
		private void PrepareDevicePickerView ()
		{
			_section = new PrinterPickerCollectionSection ()
			{
				Title = "My Printers",
				Items = new List<PrinterPickerDeviceModel> ()
			};
			_sections = new List<PrinterPickerCollectionSection> ()
			{ _section };
			
			// Items come from each section's Items list and use the "PrinterPickerViewItem" item.
			// The flow layout keeps the given item size with 5-point gaps between items and lines.
			_cvHelper = new CollectionViewHelper 
				<PrinterPickerCollectionSection, PrinterPickerDeviceModel, PrinterPickerCollectionViewItemViewModel>
				(DevicesCollectionView, _sections, (s) => s.Items, "PrinterPickerViewItem",
					false, null, (itemSize) => new NSCollectionViewFlowLayout { ItemSize = itemSize, MinimumInteritemSpacing = 5f, MinimumLineSpacing = 5f }, false);
			
			_cvHelper.OnItemSelected += (sender, e) => { _vm.PrinterSelectedHandler (e.Device); };
			
			DevicesCollectionView.WantsLayer = true;
			DevicesCollectionView.BackgroundColors = new [] { NSColor.Clear };
		}
		
		private void VM_PropertyChanged (object sender, PropertyChangedEventArgs e)
        {
			switch (e.PropertyName)
			{
				case "HideRefresh":
					// Property changes may be raised off the main thread, so every UI change is
					// marshalled.
					InvokeOnMainThread (() =>
					{
						RefreshButton.Hidden = _vm.HideRefresh;
					});
					break;
				
				case "WaitingForData":
					InvokeOnMainThread (() => {
                        WaitingForData = _vm.WaitingForData;
                        UpdateWaitingProgressUI ();
					});
					// When loading ends, the view is redrawn; CompletedLoadingDevices does its own
					// main-thread dispatch.
					if (!_vm.WaitingForData)
						CompletedLoadingDevices ();
					break;
				
				case "Devices":
					var _ = _vm.Devices;
					break;

				case "ShowCancelConfirmation":
                    // The dialog is shown only when the flag turns true; a change back to false
                    // does nothing here.
                    if(_vm.ShowCancelConfirmation)
                    {
                        Wizard.DisplayCancelConfirmation(_vm);
                    }
						break;
            }
        }

		private void ReloadAllDevices ()
		{
			// The clear is queued on the main thread and the refresh task is started without being
			// awaited, so this returns at once.
			InvokeOnMainThread(() => { ClearDevicesFromCollectionUI (); });
			_vm.RefreshButtonHandler().ConfigureAwait(false);
		}

		private void UpdateWaitingProgressUI ()
		{
			// All three controls follow the single WaitingForData flag; for example, true shows
			// the spinner and disables both buttons.
			BusySpinner.Hidden = !WaitingForData;
			RefreshButton.Enabled = !WaitingForData;
			PrinterNotListedButton.Enabled = !WaitingForData;
		}

		private void CompletedLoadingDevices ()
		{
			InvokeOnMainThread(() => { RedisplayCollectionUI (); });
		}
		private void RedisplayCollectionUI()
		{
			View.Display ();
		}

		private void ClearDevicesFromCollectionUI () {
            _cvHelper.DeleteAll ();
            RedisplayCollectionUI();
        }

		private PrinterPickerDeviceModel GetDeviceModel (OobeDeviceVm deviceVm)
		{
			PrinterPickerDeviceModel Device = new PrinterPickerDeviceModel (deviceVm);
			// Devices without an image of their own get the bundled printer icon.
			if (Device.DeviceImage == null)
			{
				Device.DeviceImage = NSImage.ImageNamed ("printer_icon_lg_oobe");
			}
			return Device;
		}
		

		private void AddDeviceToCollection (OobeDeviceVm DeviceVM)
		{
			_logHelper.LogEnter ("SelectBeaconingPrinterviewController : AddDeviceToCollection(OobeDeviceVm DeviceVM) Enter");
			// The work is queued, so LogExit runs before the item is added. A device that needs
			// the product lookup can appear after devices queued later that do not need it.
			InvokeOnMainThread (async () =>
			{
				// The lookup runs when the small image is empty, contains "Generic", or lacks
				// "_500.png". For example, "x_500.png" skips the lookup, while "Generic_500.png"
				// and "x_100.png" both trigger it.
				if (DeviceVM.DiscoveredData != null)
				{
					//Based on the new requirements from PM we need to retrieve the device Image url for any discovered mfpData.
					if (String.IsNullOrEmpty (DeviceVM.DiscoveredData.DeviceImageSmall) ||
					   (!String.IsNullOrEmpty (DeviceVM.DiscoveredData.DeviceImageSmall) &&
						((DeviceVM.DiscoveredData.DeviceImageSmall.Contains ("Generic")) ||
						 (!DeviceVM.DiscoveredData.DeviceImageSmall.Contains ("_500.png")))))
					{
						await _deviceManager.GetProductCharacteristics
							(DeviceVM.DiscoveredData, DeviceVM.ModelName, false, true, true);
						// Copies the fetched image name onto the device view model so
						// GetDeviceModel builds the item with it.
						DeviceVM.DeviceImageSmall = DeviceVM.DiscoveredData.DeviceImageSmall;
					}
				}

				PrinterPickerDeviceModel Device = GetDeviceModel (DeviceVM);
				_cvHelper.AddItem (_currentSectionIndex, Device);
			});
			_logHelper.LogExit ("SelectBeaconingPrinterviewController : AddDeviceToCollection(OobeDeviceVm DeviceVM) Exit");
		}

		private void AddDevicesToCollection ()
		{
			// Logs which image source each device has, then adds every non-null device in
			// collection order.
			foreach (var DeviceVM in _vm.Devices)
			{
				if (DeviceVM != null)
				{
					if (!string.IsNullOrEmpty (DeviceVM.DeviceImageSmall))
						BaseViewController._logHelper.LogInfo (IXVEVO.Jarvis.Logger.LogLevel.Info,
							"SelectBeaconingPrinterViewController ..DeviceimageSmall is not empty", false, Action: "AddDevicesToCollection");
					else if (DeviceVM.DevImageSourceStream != null)
						BaseViewController._logHelper.LogInfo (IXVEVO.Jarvis.Logger.LogLevel.Info,
							"SelectBeaconingPrinterViewController...DevImageSourceStream is not empty ", false, Action: "AddDevicesToCollection");
					else
						BaseViewController._logHelper.LogInfo (IXVEVO.Jarvis.Logger.LogLevel.Info,
							"SelectBeaconingPrinterViewController ..DeviceimageSmall and DeviceImageSourceStream is empty", false, Action: "AddDevicesToCollection");
					AddDeviceToCollection (DeviceVM);
				}
			}
		}

		private void VMDevices_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			// A Reset clears the picker, and an Add appends each non-null new item; other actions
			// change nothing.
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				InvokeOnMainThread (() => { ClearDevicesFromCollectionUI (); });
				return;
			}

			// Only act on Add, since Remove and Update not currently possible in VM
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (OobeDeviceVm DeviceVM in e.NewItems)
				{
					if (DeviceVM != null)
					{
						AddDeviceToCollection (DeviceVM);
					}
				}
			}
		}

		#region Confirm cancel events
		/// <summary>
		/// Ok cancels setup, Install cancels and goes to manual install, and a value of 0 only
		/// hides the dialog. Any other value is ignored. Each branch casts the shared view model to
		/// CancelPageViewModel.
		/// </summary>
		public override void HandleConfirmCancelClick(object sender, ConfirmCancelArgs args)
		{
			if (args.Value == ConfirmCancelResponse.Ok)
			{
				// Yes cancel OOBE
				((CancelPageViewModel)_vm).CancelConfirmedHandler();
			}
			else if (args.Value == ConfirmCancelResponse.Install)
			{
				// Yes cancel OOBE, then go to manual install
				((CancelPageViewModel)_vm).ManualInstallHandler();
			}
			else if (args.Value == 0)
			{
				((CancelPageViewModel)_vm).HideCancelDialog();
			}
		}

		public override void HandleHomeButtonClick(object sender, EventArgs args)
		{
			((CancelPageViewModel)_vm).CancelButtonHandler ();
		}
		/// <summary>
		/// The right button has no effect on this page.
		/// </summary>
		public override void HandleRightButtonClick(object sender, EventArgs args)
		{
		}
		#endregion
	}
}
