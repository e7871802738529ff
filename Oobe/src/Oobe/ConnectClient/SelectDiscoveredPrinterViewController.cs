/*
 * Lists the printers found on the network in a collection view for one setup wizard step, and
 * passes the user's choices to a view model that all instances share. The view model is static and
 * is created only once, and FirstTimeInit runs again only when the wizard session id changes.
 * ViewWillAppear rebuilds the collection helper and subscribes to view-model events, and
 * ViewWillDisappear removes those subscriptions. ViewDidAppear either starts the first device
 * fetch or replays the view model's current device list. New devices arrive through
 * collection-change events and go through AddDeviceToCollection, which matches them against a
 * local cache by model name and IP address and puts associated printers first.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;
using Gotham_Common;
using Gotham_CustomControls;
using BelleLix;
using Gotham_Mac;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using IXVEVO.Jarvis.DeviceSvcs;

namespace Oobe.ConnectClient
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, so a XIB can create
    /// it.
    /// </summary>
    [Register("SelectDiscoveredPrinterViewController")]
    public class SelectDiscoveredPrinterViewController : OobeViewController
    {
        // the current set of commands we're processing
        static Guid _currentSession = default(Guid);
        /// <summary>
        /// Shared by every instance of this controller, so its state and device list carry over
        /// when the view is rebuilt.
        /// </summary>
        static OobeSelectDiscoveredPrinterViewModel _vm;
        private PrinterPickerCollectionSection _section;
        private List<PrinterPickerCollectionSection> _sections;
        /// <summary>
        /// Stays 0 because _sections holds a single section; every insert and append targets it.
        /// </summary>
        private int _currentSectionIndex = 0;
        private CollectionViewHelper<PrinterPickerCollectionSection, PrinterPickerDeviceModel, PrinterPickerCollectionViewItemViewModel> _cvHelper;
        /// <summary>
        /// Read by the BackArrow branch of HandleConfirmCancelClick to decide whether to show the
        /// offline-printer alert again.
        /// </summary>
        private bool _printerOffLineSheetShown;
        private bool _appeared;
        private bool _waitingForData = false;
        /// <summary>
        /// Models already placed in the collection view during this appearance, used to spot
        /// repeats by model name and IP address; it is cleared on appear, refresh and reset so it
        /// matches the emptied view.
        /// </summary>
        private List<PrinterPickerDeviceModel> _cachedList = new List<PrinterPickerDeviceModel>();

        /// <summary>
        /// The setter wraps the assignment in WillChangeValue/DidChangeValue so Cocoa key-value
        /// observers see the change; VM_PropertyChanged mirrors the view model's value into it on
        /// the main thread.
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

        [Outlet]
        private ProgressIndicator BusySpinner { get; set; }

        [Outlet]
        private EmbeddedLinksWKWebView ChoosePrinterDescText { get; set; }

        [Outlet]
        private StandardStyles.TitleText ChoosePrinterHeaderText { get; set; }

        [Outlet]
        private NSCollectionView DevicesCollectionView { get; set; }

        [Outlet]
        private NSCollectionViewFlowLayout DevicesCollectionViewFlow { get; set; }

        [Outlet]
        private HyperlinkTextButton PrinterNotListedButton { get; set; }

        [Outlet]
        private HyperlinkTextButton RefreshButton { get; set; }

        // Called when created from unmanaged code
        public SelectDiscoveredPrinterViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SelectDiscoveredPrinterViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public SelectDiscoveredPrinterViewController() : base("NSView", NSBundle.MainBundle)
        {
            Initialize();
        }
        
        // Shared initialization code
        void Initialize()
        {
            // Only the first instance builds the view model, capturing _deviceManager and
            // _logHelper as they are at that moment; later instances reuse it.
            if (_vm == null)
            {
                _vm = new OobeSelectDiscoveredPrinterViewModel(_deviceManager, _logHelper);
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Attached in ViewDidLoad rather than on each appear, so repeated show/hide cycles
            // don't stack duplicate click handlers.
            RefreshButton.HyperlinkTextButton_Click += (sender, args) => { ReloadAllDevices(); };

            PrinterNotListedButton.HyperlinkTextButton_Click += (sender, args) => { _vm.PrinterNotListedButtonHandler(); };

            var title = _resourceInstance.GetString("ChoosePrinterHeader_v2.Text");
            ChoosePrinterHeaderText.StringValue = title;
            ChoosePrinterDescText.SetWebViewContent(_resourceInstance.GetString("ChoosePrinterDesc_v2.Text"), true, false, "HPSimplified-Light", 15, 1.7);
            ChoosePrinterDescText.DisableScrolling = true;

            RefreshButton.Title = _resourceInstance.GetString("RefreshButton.Content");
            PrinterNotListedButton.Title = _resourceInstance.GetString("PrinterNotListed.Content");

            // do we have a command?
            if (!Wizard.OobeSession.Equals(_currentSession))
            {
                // Storing the new session before FirstTimeInit means a second load of the view in
                // the same session skips initialization.
                _currentSession = Wizard.OobeSession;
                _vm.FirstTimeInit(Wizard.OobeCommandArgs);
            }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            //adjust size for view.. I suspect there's a better way to do this
            if (View.Superview == null) return;
            View.Frame = View.Superview.Frame;
            // Rebuilds an empty section and helper on every appearance, which is why ViewDidAppear
            // clears the cache and refills from the view model.
            PrepareDevicePickerView();

            //listen to property changed event
            _vm.PropertyChanged += VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged += DeviceAuth_PropertyChanged;
            _vm.Devices.CollectionChanged += VMDevices_CollectionChanged;
        }

        public async override void ViewDidAppear()
        {
            base.ViewDidAppear();
            _cachedList.Clear();
            // The first real appearance fetches devices; any later one, or a return from minimize,
            // copies the existing _vm.Devices into the freshly built collection.
            if (!_appeared && LastNSWinState != LAST_NSWIN_STATE.Did_Miniaturize)
            {
                _appeared = true;
                //fire initial get of device
                await _vm.Initialize();
            }
            else
            {
                AddDevicesToCollection();
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();

            _vm.PropertyChanged -= VM_PropertyChanged;
            _vm.DeviceAuthentication.PropertyChanged -= DeviceAuth_PropertyChanged;
            _vm.Devices.CollectionChanged -= VMDevices_CollectionChanged;
        }

        private void PrepareDevicePickerView()
        {
            _section = new PrinterPickerCollectionSection()
            {
                Title = "My Printers",
                Items = new List<PrinterPickerDeviceModel>()
            };

            _sections = new List<PrinterPickerCollectionSection>() { _section };

            _cvHelper = new CollectionViewHelper<PrinterPickerCollectionSection, PrinterPickerDeviceModel, PrinterPickerCollectionViewItemViewModel>(
                                    DevicesCollectionView,
                                    _sections,
                                    (s) => s.Items,
                                    "PrinterPickerViewItem",
                                    false,
                                    null, //no need to register
                                    (itemSize) => new NSCollectionViewFlowLayout() {
                                        ItemSize = itemSize,
                                        MinimumInteritemSpacing = 5,
                                        MinimumLineSpacing = 5,
                                    },
                                    false);

            // Selection is passed to the view model without awaiting; ConfigureAwait(false) on its
            // own doesn't wait for the task.
            _cvHelper.OnItemSelected += (sender, e) => {
                var device = e.Device;
                _vm.PrinterSelectedHandler(device).ConfigureAwait(false);
            };

            //required for backgroud color to take effect in view
            DevicesCollectionView.WantsLayer = true;
            DevicesCollectionView.BackgroundColors = new NSColor[] { NSColor.Clear };
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // UI state is copied on the main thread; when loading ends, the view is redrawn.
                case nameof(_vm.WaitingForData):
                    InvokeOnMainThread(() =>
                    {
                        WaitingForData = _vm.WaitingForData;
                        UpdateWaitingProgressUI();
                    });

                    // Reads the view model directly on the raising thread, not the copy set inside
                    // the main-thread block.
                    if (!_vm.WaitingForData)
                    {
                        CompletedLoadingDevices();
                    }

                    break;
                case nameof(_vm.Devices):
                    var devices = _vm.Devices;
                    break;
                // The spinner depends on both flags, so a change to either one recomputes it.
                case nameof(_vm.IsVerifying):
                    UpdateWaitingProgressUI();
                    break;
                case nameof(_vm.IsOfflinePrinter):
                    if (_vm.IsOfflinePrinter)
                    {
                        ShowSelectedPrinterOfflineSheet();
                    }
                    break;
                case nameof(_vm.ShowCancelConfirmation):
                    // The wizard shows the dialog, and the user's answer comes back through
                    // HandleConfirmCancelClick.
                    if (_vm.ShowCancelConfirmation)
                    {
                        Wizard.DisplayCancelConfirmation(_vm);
                    }
                    break;
            }
        }

        private void ReloadAllDevices()
        {
            // Clears the cache and view first, then asks the view model to rediscover; found
            // devices come back as Add events on Devices.
            _cachedList.Clear();
            InvokeOnMainThread(() =>
            {
                ClearDevicesFromCollectionUI();
            });
            _vm.RefreshButtonHandler().ConfigureAwait(false);
        }

        private void UpdateWaitingProgressUI()
        {
            // For example, WaitingForData false with IsVerifying true still shows the spinner; it
            // hides only when both are false.
            bool showWaitingIndicator = (WaitingForData || _vm.IsVerifying);
            BusySpinner.Hidden = !showWaitingIndicator;
        }

        private void CompletedLoadingDevices()
        {
            InvokeOnMainThread(() =>
            {
                RedisplayCollectionUI();
            });
        }

        private void RedisplayCollectionUI()
        {
            View.Display();
        }
        private void ClearDevicesFromCollectionUI()
        {
            _cachedList.Clear();
            // The cache and helper are emptied together so the duplicate check never matches an
            // item that is no longer shown.
            _cvHelper.DeleteAll();
            RedisplayCollectionUI();
        }

        private void AddDeviceToCollection(OobeDeviceVm DeviceVM)
        {
            // All work runs on the main thread, but the awaits inside let other queued additions
            // run in between, so the cache lookup happens only after the name and image lookups
            // finish.
            InvokeOnMainThread(async () =>
            {
                //Restore current name if we are not able to find the proper name for current IP.
                if (BaseViewController._connectionHelper.IsValidIpAddress(DeviceVM.ModelName))
                {
                    await BaseViewController._deviceManager.DeviceOperationService.GetMakeAndModel(DeviceVM.DiscoveredData, value => DeviceVM.ModelName = value, false);
                }

                //DeviceImageSmall is only updated through GetMakeAndModel() with some cases,
                //which can cause <DeviceImageSmall/> is empty.
                //
                //For this case, implicitly specify to re-fetch device image small URL.
                //If possible, do not call #GetMakeAndModel(), because it is user-perceptible stalls.
                if (string.IsNullOrEmpty(DeviceVM.DiscoveredData.DeviceImageSmall) ||
                    (!string.IsNullOrEmpty(DeviceVM.DiscoveredData.DeviceImageSmall) &&
                    (DeviceVM.DiscoveredData.DeviceImageSmall.Contains("Generic") || !DeviceVM.DiscoveredData.DeviceImageSmall.Contains("_500.png"))))
                {
                    await _deviceManager.GetProductCharacteristics(DeviceVM.DiscoveredData, DeviceVM.ModelName, false, true, true);
                    // GetProductCharacteristics fills DiscoveredData, so the image is copied into
                    // the view model the UI reads.
                    DeviceVM.DeviceImageSmall = DeviceVM.DiscoveredData.DeviceImageSmall;
                }

                PrinterPickerDeviceModel deviceModel = new PrinterPickerDeviceModel(DeviceVM);
                // Duplicates are found by model name plus IP address, so the same printer reported
                // twice is shown once.
                PrinterPickerDeviceModel cachedDeviceModel = _cachedList.Find(x =>
                                     x.ModelName.Equals(deviceModel.ModelName) && x.Device.IpAddress.Equals(deviceModel.Device.IpAddress));

                if (cachedDeviceModel != null)
                {
                    // Only an upgrade replaces an entry: cached unassociated and new associated
                    // moves the printer to the top. Any other repeat is ignored.
                    if (deviceModel.Device.IsAssociated && !cachedDeviceModel.Device.IsAssociated)
                    {
                        _cvHelper.DeleteItem(cachedDeviceModel);
                        _cachedList.Remove(cachedDeviceModel);
                        _cachedList.Add(deviceModel);
                        _cvHelper.InsertItem(_currentSectionIndex, deviceModel);
                    }
                }
                else
                {
                    _cachedList.Add(deviceModel);
                    //Add active printer to the top of the list
                    if (deviceModel.Device.IsAssociated)
                    {
                        _cvHelper.InsertItem(_currentSectionIndex, deviceModel);
                    }
                    else
                    {
                        _cvHelper.AddItem(_currentSectionIndex, deviceModel);
                    }
                }
            });
        }

        private void AddDevicesToCollection()
        {
            // Each call queues its own main-thread work, so the order on screen can differ from
            // the order in Devices.
            foreach (var d in _vm.Devices)
            {
                if (d == null) continue;

                //Add to our list
                AddDeviceToCollection(d);
            }
        }
        void VMDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset empties both the view and the cache; actions other than Reset and Add are
            // ignored.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                InvokeOnMainThread(() =>
                {
                    ClearDevicesFromCollectionUI();
                });

                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Null entries are skipped the same way as in AddDevicesToCollection.
                foreach (OobeDeviceVm d in e.NewItems)
                {
                    if (d == null) continue;
                    //Add to our list

                    AddDeviceToCollection(d);
                }
            }
        }

        private async void ShowSelectedPrinterOfflineSheet()
        {
            // The alert body joins three resource strings with a blank line between each.
            string message = _resourceInstance.GetString("PCWifiToWifiDesc.Text");
            message += (Environment.NewLine + Environment.NewLine);
            message += _resourceInstance.GetString("NoNetworkToWifiStep1_Mac");
            message += (Environment.NewLine + Environment.NewLine);
            message += _resourceInstance.GetString("NoNetworkToWifiOtherSteps_Mac");
            AlertArguments args = new AlertArguments(AlertStyle.Information, _resourceInstance.GetString("OfflinePrinter.Text"),
                message, null);
            args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("Continue.Content"), 1, false, true, null);
            // Tag 2 opens the Network pane of System Preferences and then enables button 1, the
            // Continue button.
            args.AddButton(AlertButtonStyle.Secondary, _resourceInstance.GetString("Network_Mac"), 2, true, false, delegate (CustomAlertViewController alert)
            {
                if (alert != null)
                {
                    SysPrefsAppUtils.LaunchMacOSSystemPreferencesWithPane(SysPrefsAppUtils.SysPrefsPanes.Network);
                    alert.EnableButton(1, true);
                }
            });
            args.AddButton(AlertButtonStyle.Primary, _resourceInstance.GetString("ExitButton.Content"), 3, false, true, null);
            AlertResultCommandArgs result = await DisplayAlert(args);
            if (result != null)
            {
                // Tag 1 continues with setup, tag 3 cancels through the view model, and any other
                // result or a null result does nothing more.
                switch (result.Value)
                {
                    case 1:
                        SelectedPrinterOfflineSheetCompleted();
                        break;
                    case 3:
                        _vm.CancelButtonHandler();
                        break;
                }
            }
            _printerOffLineSheetShown = true;
        }
        public void SelectedPrinterOfflineSheetCompleted()
        {
            // The continue handler runs without being awaited.
            _vm.OfflineDialogContinueHandler().ConfigureAwait(false);
            _printerOffLineSheetShown = false;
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
            else if (args.Value == ConfirmCancelResponse.BackArrow)
            {
                _vm.HideCancelDialog();
                // Setting IsOfflinePrinter to false and then true creates a new change to true,
                // which VM_PropertyChanged answers by showing the offline alert again after
                // returning from the cancel dialog.
                if (_printerOffLineSheetShown)
                {
                    _printerOffLineSheetShown = false;
                    _vm.IsOfflinePrinter = false;
                    _vm.IsOfflinePrinter = true;
                }
            }
        }

        public override void HandleHomeButtonClick(object sender, EventArgs args)
        {
            // The home button goes through the same cancel path as the alert's Exit button.
            _vm.CancelButtonHandler();
        }

        public override void HandleRightButtonClick(object sender, EventArgs args)
        { 
            //not used
        }

        void ReleaseDesignerOutlets()
        {
            // Each outlet is disposed and set to null, and the null checks make a second call do
            // nothing.
            if (BusySpinner != null)
            {
                BusySpinner.Dispose();
                BusySpinner = null;
            }

            if (ChoosePrinterDescText != null)
            {
                ChoosePrinterDescText.Dispose();
                ChoosePrinterDescText = null;
            }

            if (ChoosePrinterHeaderText != null)
            {
                ChoosePrinterHeaderText.Dispose();
                ChoosePrinterHeaderText = null;
            }

            if (DevicesCollectionView != null)
            {
                DevicesCollectionView.Dispose();
                DevicesCollectionView = null;
            }

            if (DevicesCollectionViewFlow != null)
            {
                DevicesCollectionViewFlow.Dispose();
                DevicesCollectionViewFlow = null;
            }

            if (PrinterNotListedButton != null)
            {
                PrinterNotListedButton.Dispose();
                PrinterNotListedButton = null;
            }

            if (RefreshButton != null)
            {
                RefreshButton.Dispose();
                RefreshButton = null;
            }
        }
	}
} //namespace
