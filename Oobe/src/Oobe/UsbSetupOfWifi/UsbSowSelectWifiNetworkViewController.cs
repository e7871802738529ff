/*
 * Runs a wizard page that lists Wi-Fi networks reported by a shared view model in a table and
 * passes the user's choice back to it. The static view model and session Guid make FirstTimeInit
 * run once per wizard session across all instances. Each appearance rebuilds the table's data
 * source and delegate and empties a parallel list of network objects. Networks then arrive through
 * the view model's collection-changed event and are appended to both, so a row index picks the
 * matching network. Property changes drive the waiting state, a no-networks alert, the Continue
 * button and the cancel dialog.
 */
using System;
using AppKit;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using System.Collections.Generic;
using System.ComponentModel;
using Gotham_Mac.CustomControls;
using Gotham_Mac.Oobe.UsbSetupOfWifi;

namespace Oobe.UsbSetupOfWifi
{
	public partial class UsbSowSelectWifiNetworkViewController : OobeViewController
	{
		/// <summary>
		/// Exported and bracketed by WillChangeValue and DidChangeValue so key-value observers see
		/// each change of the waiting flag.
		/// </summary>
		[ExportAttribute("WaitingForData")]
		public bool WaitingForData
		{
			get { return _waitingForData; }
			set { WillChangeValue("WaitingForData"); _waitingForData = value; DidChangeValue("WaitingForData"); }
		}

		public UsbSowSelectWifiNetworkViewController (IntPtr handle) : base (handle)
		{
			Initialize();
		}
		

		[Foundation.Export ("initWithCoder:")]
		public UsbSowSelectWifiNetworkViewController (NSCoder coder) : base (coder)
		{
			Initialize();
		}
		
		public UsbSowSelectWifiNetworkViewController () : base ("NSView", NSBundle.MainBundle)
		{
			Initialize();
		}
		
		private void Initialize()
		{
			if (_vm == null)
			{
				_vm = new OobeUsbSowSelectWifiNetworkViewModel(BaseViewController._deviceManager, BaseViewController._logHelper);
			}
		}
		
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad();
			Wizard.CurrentOobeVm = _vm;
			string title = _resourceInstance.GetString("WirelessNetworkSelectionTitle.Text");
			if (title == null)
			{
				Console.WriteLine("!! ERROR !! Cannot load strings from 'ResourceModuleId.OobeSetup'");
			}
			SelectTitle.StringValue = title;
			
			SelectSubtitle.StringValue = _resourceInstance.GetString("SelectWirelessNetwork.Text");
			RefreshButton.Title = _resourceInstance.GetString("RefreshButton.Content");
			// The wizard's right button is relabelled for this page; it is shown only once the
			// view model reports a selected network.
			Wizard.RightButtonText = _resourceInstance.GetString("Continue.Content");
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
			_vm.PropertyChanged += VM_PropertyChanged;
			_vm.WirelessNetworksSource.CollectionChanged += WirelessNetworks_CollectionChanged;
			// The refresh handler is removed before it is added, so repeated appearances of the
			// same controller keep one; the selection handler below goes on a new delegate.
			RefreshButton.HyperlinkTextButton_Click -= RefreshButton_Click;
			RefreshButton.HyperlinkTextButton_Click += RefreshButton_Click;
			// A new data source and delegate are made on every appearance, replacing the table
			// contents shown before; the network list is cleared with them, so its indices stay
			// those of the table's rows.
			_tableDataSource = new KeyValueDataTableDataSource();
			// Only networks added after this point reach the table. Items already in
			// WirelessNetworksSource are not re-read, so a repeated appearance starts with an
			// empty table until new items arrive.
			_networkList.Clear();
			_tableDelegate = new KeyValueDataWifiTableDelegate(_tableDataSource, this);
			WifiNetworkTable.DataSource = _tableDataSource;
			WifiNetworkTable.Delegate = _tableDelegate;
			WifiNetworkTable.ReloadData();
			_tableDelegate.SelectionChangedEvent += (object sender, EventArgs e) =>
			{
				// SelectedRow indexes _networkList directly; this holds because rows and list
				// entries are added together and cleared together.
				DeviceWifiNetworkInfo networkInfo = _networkList[_tableDelegate.SelectedRow];
				_vm.SelectedWifiNetworkHandler(networkInfo);
				View.LayoutSubtreeIfNeeded();
			};
		}
		
		private async void RefreshButton_Click (object sender, EventArgs args)
		{
			// The table and the list are emptied here, before the refresh, because the collection
			// handler reads only NewItems and would not clear them when the view model empties its
			// collection.
			_tableDataSource.Data.Clear();
			_networkList.Clear();
			WifiNetworkTable.ReloadData();
			await _vm.RefreshButtonHandler();
		}
		
		public override async void ViewDidAppear ()
		{
			base.ViewDidAppear();
			if (!_appeared)
			{
				if (BaseViewController.LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
				{
					// Runs once per controller instance, at its first appearance while the window
					// is not miniaturized.
					_appeared = true;
					await _vm.Initialize();
				}
			}
		}
		
		public override void ViewWillDisappear ()
		{
			base.ViewWillDisappear();
			_vm.PropertyChanged -= VM_PropertyChanged;
			// Only these two subscriptions are removed; the refresh and selection handlers stay
			// attached, the refresh one once.
			_vm.WirelessNetworksSource.CollectionChanged -= WirelessNetworks_CollectionChanged;
		}
		
		private void VM_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			string prop = e.PropertyName;
			string msg = "Property " + prop + " : ";
			InvokeOnMainThread(() =>
			{
				switch (prop)
				{
					case "WaitingForData":
						msg += _vm.WaitingForData.ToString();
						WaitingForData = _vm.WaitingForData;
						// Row selection is turned off while the view model is waiting for data and
						// back on when it stops.
						_tableDelegate.AllowSelection = !WaitingForData;
						break;
					
					case "SearchingForWifiNetworks":
						msg += _vm.SearchingForWifiNetworks.ToString();
						break;
					
					case "NoWirelessNetworkFound":
						msg += _vm.NoWirelessNetworkFound.ToString();
						if (_vm.NoWirelessNetworkFound)
						{
							string title = _resourceInstance.GetString("WirelessNetworkSelectionTitle.Text");
							string message = _resourceInstance.GetString("NoWirelessNetworkFound.Text");
							AlertArguments alertArgs = new AlertArguments(AlertStyle.Warning, title, message, null);
							alertArgs.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("OKButton.Content"), (int)ConfirmCancelResponse.Ok, true, true, null);
							// The alert is started without awaiting it, so the handler returns
							// while the alert is still open.
							Wizard.DisplayAlert(alertArgs).ConfigureAwait(false);
						}
						break;
					
					case "WirelessNetworksSource":
						msg += _vm.WirelessNetworksSource?.ToString();
						break;
					
					case "WifiNetworkSelected":
						msg += _vm.WifiNetworkSelected.ToString();
						Wizard.RightButtonVisible = _vm.WifiNetworkSelected;
						break;
					
					case "SelectWirelessNetwork":
						msg += _vm.SelectWirelessNetwork.ToString();
						break;
					
					case "ShowCancelConfirmation":
						msg += _vm.ShowCancelConfirmation.ToString();
						if (_vm.ShowCancelConfirmation)
						{
							Wizard.DisplayCancelConfirmation(_vm);
						}
						break;
					
					default:
						msg += "unhandled";
						break;
				}
			});
		}
		
		private void WirelessNetworks_CollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Only additions are handled; a remove or reset notification carries no NewItems and
			// leaves the table as it is.
			if (e.NewItems != null)
			{
				InvokeOnMainThread(() =>
				{
					foreach (var netInfo in e.NewItems)
					{
						DeviceWifiNetworkInfo network = netInfo as DeviceWifiNetworkInfo;
						// Null entries and networks with an empty SSID are skipped in both
						// collections, keeping them aligned. For example, new items A, null, B
						// give rows 0 and 1 for A and B, and list entries A and B at the same
						// indices.
						if (network != null && !String.IsNullOrEmpty(network.SSID))
						{
							// The SSID is the key column; the value column is the fixed text N/A.
							_tableDataSource.Data.Add(new KeyValueData(network.SSID, "N/A"));
							_networkList.Add(network);
						}
					}
					WifiNetworkTable.ReloadData();
				});
			}
		}

		public override void HandleHomeButtonClick(object sender, EventArgs args)
		{
			_vm.CancelButtonHandler();
		}

		public override void HandleRightButtonClick(object sender, EventArgs args)
		{
			_vm.NextButtonHandler();
		}
		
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
			else if (args.Value == ConfirmCancelResponse.Cancel)
			{
				_vm.HideCancelDialog();
			}
		}
		
		/// <summary>
		/// Static, shared by every instance of this page, like the view model.
		/// </summary>
		static Guid _currentSession;
		static OobeUsbSowSelectWifiNetworkViewModel _vm;
		bool _waitingForData;
		List<DeviceWifiNetworkInfo> _networkList = new List<DeviceWifiNetworkInfo>();
		KeyValueDataTableDataSource _tableDataSource;
		KeyValueDataWifiTableDelegate _tableDelegate;
		bool _appeared;
	}
}
