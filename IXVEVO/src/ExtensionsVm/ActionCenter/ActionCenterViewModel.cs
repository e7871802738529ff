/*
 * Drives the action-center page for the selected printer. It keeps a per-device
 * ActionCenterStorage of alert entries, merges each new alert table from the device into it, and
 * turns stored entries into ActionViewRec rows in the bindable ActionCenterList. Init must run
 * first: it stores the services, fetches supplies and loads storage for an online device, and
 * starts the first device update. Later refreshes come from TriggerDeviceUpdate or DeviceVm
 * property changes and pass through ProcessDeviceUpdate, which merges, saves and rebuilds the list
 * through LoadAlertData and CreateViewRecords. Row clicks go through ElementClickHandler, which
 * acknowledges alerts on the device, navigates, and saves per-entry flags. A static supply list
 * and a static busy flag are shared with the static CheckActionCenterNotification, which counts
 * alerts without a page instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.Collections;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.Abstractions;
using IXVEVO.ExtensionsVm.ExtensionBase;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using IXVEVO.Jarvis.SysUtils;
using IXVEVO.Jarvis.Storage;
using HPResourceInstance.Abstractions;
using IXVEVO.CoreVm;
using IXVEVO.CoreVm.Converters;
using IXVEVO.Jarvis.Discovery;
using IXVEVO.Jarvis.Logger;
using DeviceData = IXVEVO.CoreVm.SmartAppDeviceDataContract;
using HpConnected.Portable;
using IXVEVO.AppTracking.Abstractions;
using static Pdsmq.Api;
using IXVEVO.Jarvis.DeviceSvcs.Ledm;
using IXVEVO.Diagnostics.Abstractions;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.ActionCenterVm.DataStructures;
using HpPortalLinkType = IXVEVO.ExtensionsVm.ActionCenter.ActionCenterElement;

namespace IXVEVO.ExtensionsVm.ActionCenter
{
    /// <summary>
    /// View model for the action-center page; its IVirtualAgentVm members only forward to
    /// OnlineHelpHelper and do not touch the page state.
    /// </summary>
    public class ActionCenterViewModel : BindableBase, IVirtualAgentVm
    {
        /// <summary>
        /// Per-device store of alert entries and storage-level flags. It stays null until
        /// LoadAlertData runs with a current device, and each later load replaces it with a new
        /// instance read from storage, so references held elsewhere go stale after a reload.
        /// </summary>
        ActionCenterStorage _actionCenterStorage;
        IDeviceManager _deviceManager;
        /// <summary>
        /// Set by casting the IDeviceVm passed to Init. It is null when Init received null or
        /// another implementation, and then no status refresh, device-state text or alert-table
        /// caching happens.
        /// </summary>
        DeviceVm _deviceVm;
        IDeviceStatus _deviceStatus;
        IConnectionHelper _connectionHelper;
        IHPFileSystem _fileSystem;
        ISystemInfo _systemInfo;
        IShellTitleBar _shellTitleBar;
        IResourceInstance _resourceInstance;
        ICommonUiHelper _commonUiHelper;
        IShopForSuppliesVm _shopForSuppliesVm;
        ISupportViewModel _supportViewModel;
        IHPLauncher _launcher;
        /// <summary>
        /// Alert table last taken from DeviceVm.PrinterStatus in ProcessDeviceUpdate. The OK/Yes/No
        /// acknowledgements look up alerts here, so before the first ProcessDeviceUpdate they find
        /// nothing to acknowledge.
        /// </summary>
        ProductAlertTable _prodAlertTable = null;
        IDeveloperSettings _devSettings;
        uint _alertTableModNum = 0;
        /// <summary>
        /// Created with a null argument and used only by SetDeviceStateIcon to phrase the title for
        /// error and warning states.
        /// </summary>
        StatusHelper _statusHelper;
        IAppSettings _appSettings;
        IHPDiagnostics _hpDiagnostics = null;
        /// <summary>
        /// Lets TriggerDeviceUpdate call ProcessDeviceUpdate directly. TriggerDeviceUpdate reads it
        /// only after awaiting UpdateDeviceStatus, so Init can set it just after starting the
        /// trigger. ProcessDeviceUpdate clears it once it has merged an alert table.
        /// </summary>
        bool _bFirstDevUpdate = false;
        /// <summary>
        /// Static, so every instance and the static ProcessAlertTable share it. Init refills it
        /// with the supply list fetched for the current device, and ProcessAlertTable reads it to
        /// map supply slot numbers to supply label codes.
        /// </summary>
        static List<SupplyData> _supplies = new List<SupplyData>();
        /// <summary>
        /// Static guard: while it is true, CheckActionCenterNotification returns 0 without reading
        /// or writing storage. The finally block in that method resets it.
        /// </summary>
        static bool bProcessingCheck = false;

        // ActionCenterStorage flags
        const uint StorageFlag_NoProcessAlertChanges = 1;
        /// <summary>
        /// Single-bit masks tested against ActionCenterStorage.Flags. NoProcessAlertChanges stops
        /// merging new alert tables and building cartridge lists. Testing shows each row's IORef as
        /// test text. NoAcknowledge blocks every acknowledgement sent to the device. HideList keeps
        /// prepared rows out of the visible list.
        /// </summary>
        const uint StorageFlag_Testing = 4;
        const uint StorageFlag_NoAcknowledge = 16;
        const uint StorageFlag_HideList = 64;

        // ActionCenterStorageEntry flags
        const uint EntryFlag_DisplayAlert = 16;
        /// <summary>
        /// Bits in ActionCenterStorageEntry.Flags. Deleted and InUse keep an entry out of the list.
        /// Completed is set after a successful acknowledgement. Displayed records that the row was
        /// expanded. InUse marks entries already folded into another row's cartridge list.
        /// DisplayAlert (above) is the bit passed to GetAlertIndicatorCount.
        /// </summary>
        const uint EntryFlag_Deleted = 64;
        const uint EntryFlag_Completed = 128;
        const uint EntryFlag_Displayed = 512;
        const uint EntryFlag_InUse = 32768;
        /// <summary>
        /// The Pepto bits record which tracked clicks or displays have happened for an entry.
        /// GetTrackingFlags checks some of them to send a button event only once, and
        /// UpdateEntryFlags stores them with the other entry flags.
        /// </summary>
        const uint EntryFlag_PeptoDisplayedAd = 65536;
        const uint EntryFlag_PeptoClickAck = 131072;
        const uint EntryFlag_PeptoClickInformation = 262144;
        const uint EntryFlag_PeptoClickDelete = 524288;
        const uint EntryFlag_PeptoClickAdOrderSupplies = 1048576;
        const uint EntryFlag_PeptoClickEstInkLevels = 2097152;
        const uint EntryFlag_PeptoClickAlignCartridges = 4194304;
        const uint EntryFlag_PeptoClickNext = 8388608;

        // ActionViewRec display flags
        const uint ViewFlag_Displayed = 1;
        /// <summary>
        /// Bits in ActionViewRec.DisplayFlags. Displayed mirrors the stored Displayed entry flag.
        /// Selected marks the highlighted row; LoadAlertData and the LastSelectedIndex setter move
        /// it.
        /// </summary>
        const uint ViewFlag_Selected = 2;

        #region Public Interfaces
        // IVirtualAgentVM
        public async Task<string> GetVirtualAgentURL(
            DeviceData deviceInfo, ISystemInfo systemInfo, IAppSettings appSettings,
            string launchPoint = "alert", uint ioRef = 0, bool bPsdrRan = false, bool bTestMode = false, ILogHelper logHelper = null)
        {
            string url = string.Empty;

            // Forwards every argument to OnlineHelpHelper and returns its URL unchanged; no field
            // of this view model is involved.
            url = await OnlineHelpHelper.GetVirtualAgentURL(deviceInfo, systemInfo, appSettings, launchPoint, ioRef, bPsdrRan, bTestMode, logHelper);

            return url;
        }

        /// <summary>
        /// Forwards to OnlineHelpHelper in the same way and returns its link type as is.
        /// </summary>
        public OnlineSupportLinkType GetSupportURLType(DeviceData deviceInfo, ISystemInfo systemInfo, uint ioRef = 0, ILogHelper logHelper = null)
        {
            OnlineSupportLinkType eLinkType = OnlineHelpHelper.GetSupportURLType(deviceInfo, systemInfo, ioRef, logHelper);

            return eLinkType;
        }

        /// <summary>
        /// Chatbot support is decided by OnlineHelpHelper from the system info alone.
        /// </summary>
        public bool IsChatbotSupported(ISystemInfo systemInfo)
        {
            bool bSupported = OnlineHelpHelper.IsChatbotSupported(systemInfo);

            return bSupported;
        }
        #endregion

        /// <summary>
        /// The device manager, device status, connection helper, system info and app settings must
        /// not be null, or the constructor throws ArgumentNullException. The file system and logger
        /// may be null. UI helpers, navigation and the device view model arrive later through Init.
        /// </summary>
        public ActionCenterViewModel(IDeviceManager deviceManager, IDeviceStatus deviceStatus, IConnectionHelper connectionHelper, IHPFileSystem fileSystem, ISystemInfo systemInfo, IAppSettings appSettings, ILogHelper logHelper)
            : base(PageId.ActionCenter, PageId.PrinterInfoMaster)
        {          
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            _deviceManager = deviceManager;

            if (deviceStatus == null)
            {
                throw new ArgumentNullException(nameof(deviceStatus));
            }
            _deviceStatus = deviceStatus;

            if (connectionHelper == null)
            {
                throw new ArgumentNullException(nameof(connectionHelper));
            }
            _connectionHelper = connectionHelper;

            if (systemInfo == null)
            {
                throw new ArgumentNullException(nameof(systemInfo));
            }
            _systemInfo = systemInfo;

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }
            _appSettings = appSettings;

            // Not checked for null here; it is passed into every ActionCenterStorage this class
            // creates later.
            _fileSystem = fileSystem;
            Logger = logHelper;

            _statusHelper = new StatusHelper(null);
        }

        /// <summary>
        /// Stores the services that Init receives, hooks DeviceVm changes, and for the selected
        /// device fetches supplies, loads alert data and starts a first device update when it is
        /// online, then sets the empty-state image and diagnose button. It returns the
        /// LoadAlertData result. It returns true when there is no device or the device is offline,
        /// because bLoaded starts true. Exceptions inside the device block are logged and
        /// swallowed.
        /// </summary>
        public async Task<bool> Init(IShellTitleBar shellTitleBar, ICommonUiHelper commonUiHelper, 
            IShopForSuppliesVm shopForSuppliesVm, ISupportViewModel supportViewModel,
            IHPLauncher launcher,
            IResourceInstance resourceInstance,
            INavigationService navigationService,
            IHPDiagnostics hpDiagnostics,
            object optionalLaunchArg = null, IDeveloperSettings devSettings = null, IDeviceVm deviceVm = null)
        {
            Navigation = navigationService;
            _resourceInstance = resourceInstance;
            _shellTitleBar = shellTitleBar;
            _commonUiHelper = commonUiHelper;
            _shopForSuppliesVm = shopForSuppliesVm;
            _supportViewModel = supportViewModel;
            _launcher = launcher;
            _devSettings = devSettings;
            _hpDiagnostics = hpDiagnostics;
            _deviceVm = deviceVm as DeviceVm;

            if (_deviceVm != null)
            {
                // Removing the handler before adding it leaves exactly one subscription when Init
                // runs more than once on the same DeviceVm.
                _deviceVm.PropertyChanged -= OnDeviceVmPropertyChanged;
                _deviceVm.PropertyChanged += OnDeviceVmPropertyChanged;
            }
            // Clears the page busy flag so that the TriggerDeviceUpdate call below is not skipped
            // because of a value left from an earlier session.
            DeviceUpdateInProgress = false;

            string sToastMessage = string.Empty;
            // A string argument is the toast message used later to preselect a row. A Boolean or
            // any other type is only logged.
            if (optionalLaunchArg != null)
            {
                if (optionalLaunchArg is Boolean)                
                {
                    // Ignore
                }
                else if (optionalLaunchArg is string)
                {
                    sToastMessage = (string)optionalLaunchArg;
                }
                Logger?.LogInfo(LogLevel.Info, () => { return $"ActionCenterVm.Init optionalLaunchArg: {optionalLaunchArg}"; });
            }
            else
            {
                Logger?.LogInfo(LogLevel.Info, () => { return $"ActionCenterVm.Init optionalLaunchArg: null"; });
            }

            bool bLoaded = true;
            // The as cast yields null when the selected item has another type. CurrentDevice is
            // then null and all loading below is skipped.
            var device = _deviceManager?.SelectedItem as SmartAppDeviceDataContract;
            CurrentDevice = device;

            // Emptied first so that an offline device, or one with no selection, does not show the
            // previous device's rows.
            if (ActionCenterList != null && ActionCenterList.Count > 0)
            {
                ActionCenterList.Clear();
            }

            if (CurrentDevice != null)
            {
                try
                {
                    Logger?.LogInfo(LogLevel.Info, () => { return $"ActionCenterVm.Init CurrentDevice is not null"; });

                    if (CurrentDevice.IsOnline)
                    {
                        // The callback replaces the contents of the shared static supply list with
                        // the device's current supplies. It runs before LoadAlertData and the
                        // device update, whose alert processing reads that list.
                        await _deviceManager.DeviceOperationService.GetSupplyLevelAndCartridgeInfo(CurrentDevice,
                        (suppliesList) =>
                        {
                            if (_supplies != null && _supplies.Count > 0)
                            {
                                _supplies.Clear();
                            }
                            _supplies.AddRange(suppliesList);
                        });
                        // Must come before TriggerDeviceUpdate, because ProcessDeviceUpdate merges
                        // into _actionCenterStorage and skips the merge while it is null.
                        bLoaded = await LoadAlertData();

                        TriggerDeviceUpdate();
                        _bFirstDevUpdate = true;
                        // Runs after the rows exist, because it searches ActionCenterList for a
                        // row whose IORef belongs to the toast.
                        FindPossibleToastMesssageEntry(sToastMessage);
                    }
                    
                    // Runs for offline devices too, so an offline printer with no rows can still
                    // offer the diagnose button.
                    await CheckOnlineStatus();

                }
                catch (Exception ex)
                {
                    Logger?.LogException($"Exception occured :", ex);
                }
            }
            return bLoaded;
        }

        /// <summary>
        /// Counterpart to Init: it detaches the DeviceVm handler so later status changes no longer
        /// reload this page, and clears the page busy flag.
        /// </summary>
        public void Term()
        {
            if (_deviceVm != null)
            {
                _deviceVm.PropertyChanged -= OnDeviceVmPropertyChanged;
            }
            DeviceUpdateInProgress = false;
        }

        /// <summary>
        /// Sets the empty-state visuals. The device-state image shows only while the list is empty.
        /// The diagnose button also needs an offline device and a diagnostics service that returns
        /// an associated device for it. When the list is empty and CurrentDevice is null, the
        /// exception is logged and the button keeps its previous value.
        /// </summary>
        private async Task CheckOnlineStatus()
        {
            try
            {
                ShowDeviceStateImage = ActionCenterList.Count == 0; // show the image for 'online ready' only if there are no notifications

                // if the printer is offline and there are no open alerts or notification then show a contextural button to find the printer
                if (ShowDeviceStateImage &&
                    CurrentDevice.IsOnline == false &&
                    _hpDiagnostics != null)
                {                    
                    // A non-null result means the device is known to diagnostics, so the button is
                    // shown.
                    DeviceDataContract associatedDevice = await _hpDiagnostics.CheckIfDeviceIsAssociated(CurrentDevice);
                    ShowDiagnoseBtn = (associatedDevice != null) ? true : false;
                }
                else
                {
                    ShowDiagnoseBtn = false;
                }

            }
            catch (Exception ex)
            {
                Logger?.LogException($"Exception occured :", ex);
            }
            Logger?.LogExit();
        }

        /// <summary>
        /// Turns the toast message into its set of IORefs and selects the first row, in list order,
        /// whose IORef is in that set. Example: with the set {3001} and rows 0 and 2 holding IORefs
        /// 1200 and 3001, index 2 becomes selected. An empty message, a null set or no match leaves
        /// the selection unchanged.
        /// </summary>
        private void FindPossibleToastMesssageEntry(string sToastMessage)
        {
            if (!string.IsNullOrEmpty(sToastMessage))
            {
                var xrefs = ToastIORefxRef.ToastIORefs(sToastMessage);
                Logger?.LogInfo(LogLevel.Info, () => { return $"FindPossibleToastMesssageEntry: {sToastMessage}"; });

                ActionViewRec viewRec = null;
                if (xrefs != null)
                {
                    for (int i = 0; i < ActionCenterList.Count; i++)
                    {
                        viewRec = ActionCenterList[i];
                        uint IOrefNum = viewRec.IORef;
                        if (xrefs.Contains(IOrefNum))
                        {
                            // Found it. Set the appropriate record as the selected item
                            LastSelectedIndex = i;
                            // The index assignment above has already moved the Selected display
                            // bit to this row; this line makes the item property agree with it.
                            LastSelectedItem = viewRec;
                            Logger?.LogInfo(LogLevel.Info, () => { return $"IORef present: {IOrefNum}"; });
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins with commas the Cartridge values of every stored entry that has the given IORef,
        /// and marks each of those entries InUse. CreateViewRecords skips entries that are already
        /// InUse, so entries sharing an IORef collapse into the first one's row. Example: three
        /// entries with IORef 42 and cartridges A, B and C give "A,B,C" on the first row and no
        /// rows for the other two.
        /// </summary>
        private string CreateCartridgeList(uint IORef)
        {
            string list = string.Empty;
            foreach (var entry in _actionCenterStorage.Entries)
            {
                if (entry.IORef == IORef)
                {
                    if (list.Length > 0)
                    {
                        list += ",";
                    }
                    list += entry.Cartridge;
                    entry.SetFlag(EntryFlag_InUse, true);
                }
            }
            return list;
        }

        // Return true if Mask & Bit is set
        static bool BIT_SET(uint Mask, uint Bit)
        {
            // True only when all bits of Bit are present in Mask. For a multi-bit Bit such as 3, a
            // Mask of 1 gives false.
            return ((Mask & Bit) == Bit);
        }

        /// <summary>
        /// Rebuilds ActionCenterList from storage in storage order. InUse is first cleared on all
        /// entries, so cartridge grouping starts fresh on every rebuild. Entries with IORef 0,
        /// Deleted entries and entries already grouped into an earlier row get no row. If the
        /// storage is null, the first call throws; the exception is logged and the list is left as
        /// it was.
        /// </summary>
        public void CreateViewRecords(ICommonUiHelper commonUiHelper)
        {
            Logger?.LogEnter();

            try
            {
                _actionCenterStorage.SetFlagAllEntries(EntryFlag_InUse, false, false);
                if (ActionCenterList != null && ActionCenterList.Count > 0)
                {
                    ActionCenterList.Clear();
                }
                foreach (var entry in _actionCenterStorage.Entries)
                {
                    // A view record is created for every entry, but only the records that pass the
                    // checks below are added to the list.
                    ActionViewRec viewRec = new ActionViewRec(entry.IORef, entry.ID, commonUiHelper, entry.Severity, entry.Priority, entry.UserActions);

                    if (viewRec.IORef > 0)
                    {
                        if (_actionCenterStorage.IsFlagSet(StorageFlag_Testing))
                        {
                            // In testing mode each row shows its IORef as text.
                            // ViewInformationClickHandler later treats a non-empty TestDisplay as
                            // the testing signal.
                            viewRec.TestDisplay = viewRec.IORef.ToString();
                        }

                        if ((entry.IsFlagSet(EntryFlag_Deleted) == false) &&
                            (entry.IsFlagSet(EntryFlag_InUse) == false))
                        {
                            if (!_actionCenterStorage.IsFlagSet(StorageFlag_NoProcessAlertChanges))
                            {
                                // Skipped while alert processing is off. No entry is then marked
                                // InUse, so every entry sharing an IORef shows its own row without
                                // a cartridge list.
                                viewRec.CartridgeListText = CreateCartridgeList(viewRec.IORef);
                            }
                            // Only the persisted Displayed bit is carried over here. Selected is
                            // added later by LoadAlertData or by the index setter.
                            viewRec.DisplayFlags = (BIT_SET(entry.Flags, EntryFlag_Displayed) ? ViewFlag_Displayed : 0);

                            // With HideList set, rows are still prepared and cartridge entries are
                            // still grouped and marked, but the visible list stays empty.
                            if (!_actionCenterStorage.IsFlagSet(StorageFlag_HideList))
                            {
                                ActionCenterList.Add(viewRec);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger?.LogException($"Exception occured", ex);
            }
            Logger?.LogExit();
        }

        /// <summary>
        /// Reloads the storage for CurrentDevice, marks the entries as seen, rebuilds the rows,
        /// saves, and restores the selection by IORef. It returns true when a device was present
        /// and the load finished without an exception. With no device, any storage object from an
        /// earlier load is reused as it is.
        /// </summary>
        public async Task<bool> LoadAlertData()
        {
            Logger?.LogEnter();

            bool bSuccess = false;

            try
            {
                string funcName = $"ActionCenter.LoadAlertData: ";
                // Captured before the rebuild replaces all row objects; the IORef is then used to
                // find the matching new row.
                uint selectedIORef = (LastSelectedItem != null) ? LastSelectedItem.IORef : 0;
                int selectedIndex = -1;

                // Busy indicator for the view. The empty-state image stays hidden during the load;
                // CheckOnlineStatus sets it again afterwards.
                WaitingForData = true;
                ShowDeviceStateImage = false;

                var device = CurrentDevice;
                if (device != null)
                {
                    // A new storage object for each load, keyed by model name and serial number,
                    // so switching devices switches the stored data.
                    _actionCenterStorage = new ActionCenterStorage(_fileSystem, device.ModelName, device.SerialNumber, Logger);
                    await _actionCenterStorage.Load(false);
                    bSuccess = true;
                }

                if (_actionCenterStorage != null)
                {
                    // Mark all displayable entries as displayed so that when user goes to MDPage detail page and comes back, they won't see the new notification
                    _actionCenterStorage.MarkEntriesAsSeenByUser();

                    // The rows are built after MarkEntriesAsSeenByUser. The Save that follows also
                    // persists the InUse bits that were set while grouping cartridges.
                    CreateViewRecords(_commonUiHelper);

                    await _actionCenterStorage.Save();

                    // if there was a selected record make sure that it is selected
                    if (ActionCenterList.Count > 0)
                    {
                        // An IORef of 0 means no row was selected, so the search is skipped. A
                        // previously selected row that no longer exists also falls through to the
                        // first-row default below.
                        if (selectedIORef != 0)
                        {
                            for (int i = 0; i < ActionCenterList.Count; i++)
                            {
                                if (ActionCenterList[i].IORef == selectedIORef)
                                {
                                    selectedIndex = i;
                                    break;
                                }
                            }
                        }
                    }
                }
             
                // always have the 1st item selected
                if (selectedIndex < 0 && ActionCenterList.Count > 0)
                {
                    selectedIndex = 0;
                }
                // With an empty list the selection becomes a new empty record and index -1. The
                // index setter accepts only indexes inside the list, so it ignores -1 and keeps
                // the old stored index.
                LastSelectedItem = selectedIndex >= 0 ? ActionCenterList[selectedIndex] : new ActionViewRec();
                LastSelectedIndex = selectedIndex;
                if (selectedIndex >= 0)
                {
                    // The Selected bit is set directly because the index setter does nothing when
                    // the new index equals the stored one. That happens whenever the selection
                    // comes back to the same position after a rebuild, and the rebuilt row would
                    // otherwise lack the highlight.
                    ActionCenterList[selectedIndex].DisplayFlags |= ViewFlag_Selected;
                }

                if (ActionCenterList.Count <= 0)
                {                    
                    Logger?.LogInfo(LogLevel.Info, () => { return $"{funcName} No displayable notifications"; });
                }
               
                WaitingForData = false;
            }
            catch (Exception ex)
            {
                Logger?.LogException($"Exception occured", ex);
            }
            return bSuccess;
        }

        /// <summary>
        /// Adds marker colors to alerts that list marker locations but no colors, using the static
        /// supply list to map slot number to supply label code. It changes the alerts inside the
        /// given table and returns nothing. Such alerts also get the Reason detail type. Example:
        /// supplies in slots "0" and "1" labelled L0 and L1, and an alert with locations ["1"],
        /// give the color list [L1].
        /// </summary>
        static void ProcessAlertTable(DeviceData device, ProductAlertTable prodAlertTable)
        {         
            // Slots that do not parse or are negative are skipped. A duplicate slot makes Add
            // throw; the exception is discarded and the map keeps only the slots added before it.
            Dictionary<int,string> map = new Dictionary<int,string>();
            if (_supplies != null && _supplies.Count > 0)
            {
                try
                {
                    foreach (SupplyData supply in _supplies)
                    {
                        if (int.TryParse(supply.SlotIdentifier, out int slot) && slot >= 0)
                        {
                            map.Add(slot, supply.SupplyLabelCode);
                        }
                    }
                }
                catch (Exception) { }
            }

            try
            {
                if (prodAlertTable?.ProductAlertsList != null)
                {
                    foreach (ProductAlert alert in prodAlertTable.ProductAlertsList)
                    {
                        // Add ink alert if it is missing
                        if (alert.ProductAlertDetails != null &&
                            alert.ProductAlertDetails.AlertDetailsMarkerLocation != null &&
                            alert.ProductAlertDetails.AlertDetailsMarkerLocation.Count > 0)
                        {
                            // Reason is added only once; a list that already contains it is left
                            // unchanged.
                            if (alert.AlertDetailsTypesList == null)
                            {
                                alert.AlertDetailsTypesList = new List<AlertDetailTypeEnum>();
                            }
                            if (!alert.AlertDetailsTypesList.Contains(AlertDetailTypeEnum.Reason))
                            {
                                alert.AlertDetailsTypesList.Add(AlertDetailTypeEnum.Reason);
                            }

                            if (alert.ProductAlertDetails.AlertDetailsMarkerColor == null)
                            {
                                alert.ProductAlertDetails.AlertDetailsMarkerColor = new List<string>();
                            }
                            // Colors already sent by the device are kept; only an empty list is
                            // filled. Locations that do not parse, or that match no supply slot,
                            // add nothing, so the color list can be shorter than the location
                            // list.
                            if (alert.ProductAlertDetails.AlertDetailsMarkerColor.Count == 0)
                            {
                                foreach (string markerID in alert.ProductAlertDetails.AlertDetailsMarkerLocation)
                                {
                                    int id = -1;
                                    int.TryParse(markerID, out id);
                                    if (id >= 0 && map.ContainsKey(id))
                                    {
                                        alert.ProductAlertDetails.AlertDetailsMarkerColor.Add(map[id]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Static path used without a page instance. It merges the device's current alert table
        /// into the stored entries and returns the number of entries counted for the DisplayAlert
        /// bit, including those the user has already seen. It returns 0 when another call is
        /// running or when the status, the device or its alert table is null.
        /// </summary>
        public static async Task<int> CheckActionCenterNotification(DeviceData device, IDeviceStatus deviceStatus, IHPFileSystem fileSystem)
        {
            int count = 0;
            if (!bProcessingCheck)
            {
                bProcessingCheck = true;
                try
                {

                if (deviceStatus != null && device != null)
                {
                    string sModelName = device.ModelName;
                    string sSerialNumber = device.SerialNumber;
                    ProductAlertTable prodAlertTable = deviceStatus.AlertTable;

                    if (prodAlertTable != null)
                    {
                        ActionCenterStorage ACStorage = new ActionCenterStorage(fileSystem, sModelName, sSerialNumber, null);
                        // Adds marker colors to the live alert table before it becomes storage
                        // entries. The colors come from the supply list that a page Init last
                        // fetched, which may belong to an earlier fetch.
                        ProcessAlertTable(device, prodAlertTable);

                        // Read before Load. A DateTime.MinValue timestamp leads to an immediate
                        // Save of the state just loaded, so the stored data exists before the
                        // merge below.
                        DateTime dateTimeModified = await ACStorage.GetLastWriteTime();
                        await ACStorage.Load(false);

                        if (dateTimeModified == DateTime.MinValue)
                        {
                            await ACStorage.Save();
                        }

                        // The flag comes from the stored data loaded above, so a stored
                        // NoProcessAlertChanges bit freezes the entries. The count below is still
                        // taken in that case.
                        if (!BIT_SET(ACStorage.Flags, StorageFlag_NoProcessAlertChanges))
                        {
                            // Built from the live alert table. Update merges it into the stored
                            // entries and reports whether anything changed, and the store is
                            // written only then.
                            ActionCenterStorage ACStorageNew = new ActionCenterStorage(fileSystem, sModelName, sSerialNumber, prodAlertTable, device, null);
                            if (ACStorage.Update(ACStorageNew))
                            {
                                await ACStorage.Save();
                            }
                        }

                        // Get the count of all the notifications including those seen by the user.
                        count = ACStorage.GetAlertIndicatorCount(EntryFlag_DisplayAlert);  

                    }
                }

                }
                finally
                {
                    bProcessingCheck = false;
                }
            }
            return count;
        }

        /// <summary>
        /// Sets the device-state icon, title and subtitle from DeviceVm.PrinterStatus. Not
        /// connected gives the offline text. When connected with an alert table and a non-empty
        /// status list, the icon state picks offline, ready, or for errors and warnings a
        /// StatusHelper phrase. Without that data, a ready icon state still gives the ready text
        /// and any other state gives the details-unavailable text. Nothing changes while DeviceVm
        /// or its status is null.
        /// </summary>
        void SetDeviceStateIcon()
        {
            Logger?.LogEnter();
            try
            {
                if (_deviceVm != null && _deviceVm.PrinterStatus != null)
                {
                    StatusType statusType = _deviceVm.PrinterStatus.SupportedCurrentStatus;
                    // The icon is copied from DeviceVm in every case that passes the null check;
                    // only the texts below depend on the state.
                    DeviceStateIcon = _deviceVm.DeviceStatusIcon;
                    if (statusType != StatusType.NotConnected)
                    {
                        if (_deviceVm.PrinterStatus.AlertTable != null && _deviceVm.PrinterStatus.ProductStatusList != null && _deviceVm.PrinterStatus.ProductStatusList.Count > 0)
                        {
                            if (_deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.NotReady || _deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.CloudNotReady)
                            {
                                DeviceStateTitle = _resourceInstance.GetString("Offline");
                                DeviceStateSubtitle = _resourceInstance.GetString("UnreachableOrOff");
                            }
                            else if (_deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.Ready || _deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.CloudReady)
                            {
                                DeviceStateTitle = _resourceInstance.GetString("Ready");
                                DeviceStateSubtitle = _resourceInstance.GetString("AvailToRecvFiles");
                            }
                            else if (_deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.Error || _deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.Warning ||
                                            _deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.CloudError || _deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.CloudWarning)
                            {
                                string consumableType = null;

                                ProductAlertDetails alertDetail = null;
                                List<ProductAlert> alerts = _deviceVm.PrinterStatus.AlertTable?.ProductAlertsList;
                                if (alerts != null && alerts.Count > 0)
                                {
                                    Logger?.LogInfo(LogLevel.Debug, () => { return "Alerts not null"; });

                                    foreach (ProductAlert alert in alerts)
                                    {
                                        // An alert matches when the category derived from its
                                        // alert id equals the current status type.
                                        if (IORefRec.CategoryIDFromAlertID(alert.ProductStatusAlertId) == statusType)
                                        {
                                            // alertDetail ends as the details of the last matching
                                            // alert. consumableType keeps the value from the last
                                            // matching alert with a known consumable type, because
                                            // an unknown type only skips the assignment through
                                            // continue. The two can therefore come from different
                                            // alerts.
                                            alertDetail = alert.ProductAlertDetails;
                                            if (alertDetail != null)
                                            {
                                                switch (alert.ProductAlertDetails.AlertDetailsConsumableType)
                                                {
                                                    case AlertDetailsConsumableTypeEnum.Inkjet:
                                                    case AlertDetailsConsumableTypeEnum.InkCartridge:
                                                        consumableType = "ink";
                                                        break;

                                                    case AlertDetailsConsumableTypeEnum.Toner:
                                                    case AlertDetailsConsumableTypeEnum.TonerCartridge:
                                                        consumableType = "toner";
                                                        break;

                                                    case AlertDetailsConsumableTypeEnum.InkTank:
                                                        consumableType = "inkTank";
                                                        break;

                                                    case AlertDetailsConsumableTypeEnum.Imaging:
                                                        consumableType = "imageDrum";
                                                        break;

                                                    default:
                                                        continue;
                                                }
                                            }
                                        }
                                    }
                                }
                                // With no matching alert, both the details and the consumable type
                                // are passed as null.
                                DeviceStateTitle = _statusHelper?.GetString(statusType, null, alertDetail, consumableType);
                                DeviceStateSubtitle = string.Empty;
                            }
                        }
                        else if (_deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.Ready || _deviceVm.DeviceStatusIconState == DeviceStatusIconEnum.CloudReady)
                        {
                            DeviceStateTitle = _resourceInstance.GetString("Ready");
                            DeviceStateSubtitle = _resourceInstance.GetString("AvailToRecvFiles");
                        }
                        else
                        {
                            DeviceStateTitle = _resourceInstance.GetString("DetailsUnavailable");
                            // Two resource strings joined by two spaces.
                            DeviceStateSubtitle = $"{_resourceInstance.GetString("StatusNotAvailable")}  {_resourceInstance.GetString("IfRemoteCheckPrinter")}";
                        }
                    }
                    else
                    {
                        DeviceStateTitle = _resourceInstance.GetString("Offline");
                        DeviceStateSubtitle = _resourceInstance.GetString("UnreachableOrOff");
                    }
                }
            }
            catch (Exception e)
            {
                Logger?.LogException("Exception in SetDeviceStateIcon", e);
            }
            Logger?.LogExit();
        }

        /// <summary>
        /// Acts only when DeviceVm reports its DeviceUpdateInProgress becoming false, which marks
        /// the end of a device refresh. It then runs ProcessDeviceUpdate and always releases the
        /// page busy flag. Being async void, it catches and logs its own exceptions.
        /// </summary>
        private async void OnDeviceVmPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            string property = args?.PropertyName;
            Logger?.LogInfo(LogLevel.Debug, () => { return $"OnDeviceVmPropertyChanged {property}"; });

            if (property == nameof(IXVEVO.CoreVm.IDeviceVm.DeviceUpdateInProgress) && _deviceVm != null && _deviceVm.DeviceUpdateInProgress == false)
            {
                try
                {
                    await ProcessDeviceUpdate();
                }
                catch (Exception ex)
                {
                    Logger?.LogException(() => { return $"OnDeviceVmPropertyChanged: LastSelectedIndex={LastSelectedIndex}, " + $"(LastSelectedItem != null)={LastSelectedItem != null}"; }, ex);
                }
                finally
                {
                    // TriggerDeviceUpdate sets this flag and never clears it, so this handler,
                    // Init or Term must release it. Until one of them does, every further trigger
                    // is ignored.
                    DeviceUpdateInProgress = false;
                }
            }
        }

        /// <summary>
        /// Asks DeviceVm to refresh its status, and also its supplies when requested, unless a page
        /// update is already pending or the stored alert processing is off. It is async void, so
        /// callers cannot await it. ProcessDeviceUpdate can then run from the DeviceVm change
        /// handler; it runs directly here only while the first-update flag is set.
        /// </summary>
        public async void TriggerDeviceUpdate(bool bUpdateSupplies = false)
        {
            Logger?.LogEnter();
            try
            {
                // A null storage counts as processing allowed, so the first trigger from Init is
                // not blocked.
                if (!DeviceUpdateInProgress && (_actionCenterStorage == null || !BIT_SET(_actionCenterStorage.Flags, StorageFlag_NoProcessAlertChanges)))
                {
                    DeviceUpdateInProgress = true;

                    if (_deviceVm != null)
                    {
                        await _deviceVm.UpdateDeviceStatus(false);
                        if (bUpdateSupplies)
                        {
                            await _deviceVm.UpdateDeviceSupplies();
                        }
                        if (_bFirstDevUpdate)
                        {
                            await ProcessDeviceUpdate();
                        }
                    }
                }               

            }
            catch (Exception ex)
            {
                Logger?.LogException(() => { return $"TriggerDeviceUpdate: LastSelectedIndex={LastSelectedIndex}, " + $"(LastSelectedItem != null)={LastSelectedItem != null}"; }, ex);
            }

            Logger?.LogExit();
        }

        /// <summary>
        /// Refreshes the device-state text, then merges the latest alert table into storage. A
        /// merge that changes something, or the removal of all entries when the device has no alert
        /// table, saves the storage and rebuilds the list through LoadAlertData. It returns true
        /// only when that rebuild happened, and CheckOnlineStatus runs at the end in either case.
        /// </summary>
        public async Task<bool> ProcessDeviceUpdate()
        {
            Logger?.LogEnter();
            bool bChanged = false;
            bool bAlertTableChanged = false;
            try
            {
                SetDeviceStateIcon();

                if (_deviceVm != null && _deviceVm.PrinterStatus != null)
                {
                    // Cached in a field; when PrinterStatus is null, the table from the previous
                    // update is used again.
                    _prodAlertTable = _deviceVm.PrinterStatus.AlertTable;
                }

                if (_prodAlertTable != null)
                {
                    uint alertTableModNum = 0;
                    // A missing or non-numeric modification number is stored as 0, since TryParse
                    // writes 0 on failure.
                    uint.TryParse(_prodAlertTable.StrModificationNumber, out alertTableModNum);

                    ProcessAlertTable(CurrentDevice, _prodAlertTable);

                    // The live table becomes a temporary storage object; Update folds it into the
                    // persisted one and does not replace it.
                    ActionCenterStorage ACStorageNew = new ActionCenterStorage(_fileSystem, CurrentDevice.ModelName, CurrentDevice.SerialNumber, _prodAlertTable, CurrentDevice, Logger);
                    _alertTableModNum = alertTableModNum;
                    // Before LoadAlertData has created storage, the merge is skipped and nothing
                    // is saved or reloaded.
                    if (_actionCenterStorage != null)
                    {
                        bAlertTableChanged = _actionCenterStorage.Update(ACStorageNew); // bAlertTableChanged = TRUE to recreate the displayed action center list
                    }
                    _bFirstDevUpdate = false;                    
                }
                else if (_actionCenterStorage != null && _actionCenterStorage.Entries.Count > 0)
                {
                    // There is no alert table so get rid of all the Action Center notifications
                    _actionCenterStorage.Entries.Clear();
                    bAlertTableChanged = true; // bAlertTableChanged = TRUE to recreate the displayed action center list
                }

                // Save must come before LoadAlertData, because LoadAlertData creates a new storage
                // object from the stored data; changes not yet saved would be lost.
                if (bAlertTableChanged)
                {
                    await _actionCenterStorage.Save();
                    await LoadAlertData(); // to recreate the displayed action center list
                    bChanged = true;
                }

                await CheckOnlineStatus();
            }
            catch (Exception ex)
            {
                Logger?.LogException(() => { return $"ProcessDeviceUpdate"; }, ex);
            }
            Logger?.LogExit();
            return bChanged;
        }

        public ILogHelper Logger { get; set; }        
        /// <summary>
        /// Set by Init from the device manager's selected item. Storage keys, device calls and
        /// tracking parameters in this class all read it.
        /// </summary>
        public SmartAppDeviceDataContract CurrentDevice { get; set; }
        public string CurrentDeviceModelName => CurrentDevice?.ModelName;

        #region Bindable Properties
        bool _waitingForData;
        /// <summary>
        /// Busy indicator, set while LoadAlertData runs and around the support launch in
        /// HelpButtonClickHandler.
        /// </summary>
        public bool WaitingForData
        {
            get => _waitingForData;
            set => SetProperty(ref _waitingForData, value);
        }

        bool _deviceUpdateInProgress;
        /// <summary>
        /// Page-level guard for TriggerDeviceUpdate. It is separate from DeviceVm's flag of the
        /// same name, and that flag turning false is what releases this one.
        /// </summary>
        public bool DeviceUpdateInProgress
        {
            get => _deviceUpdateInProgress;
            set => SetProperty(ref _deviceUpdateInProgress, value);
        }

        bool _showDeviceStateImage;
        /// <summary>
        /// True only while the list is empty. CheckOnlineStatus sets it, and deleting the last row
        /// sets it too.
        /// </summary>
        public bool ShowDeviceStateImage
        {
            get => _showDeviceStateImage;
            set => SetProperty(ref _showDeviceStateImage, value);
        }

        bool _showDiagnoseBtn;
        public bool ShowDiagnoseBtn
        {
            get => _showDiagnoseBtn;
            set => SetProperty(ref _showDiagnoseBtn, value);
        }

        ObservableCollection<ActionViewRec> _actionCenterList = new ObservableCollection<ActionViewRec>();
        /// <summary>
        /// Rows in storage order. CreateViewRecords clears and refills this same collection, so
        /// bindings see each rebuild through collection change events rather than through the
        /// setter.
        /// </summary>
        public ObservableCollection<ActionViewRec> ActionCenterList
        {
            get => _actionCenterList;
            set => SetProperty(ref _actionCenterList, value);
        }

        ActionViewRec _lastSelectedItem = new ActionViewRec();
        /// <summary>
        /// Starts as an empty placeholder record rather than null. The help and information
        /// handlers read its IORef to decide which page to open.
        /// </summary>
        public ActionViewRec LastSelectedItem
        {
            get => _lastSelectedItem;
            set => SetProperty(ref _lastSelectedItem, value);
        }

        int _lastSelectedIndex = -1;
        /// <summary>
        /// The setter accepts only indexes inside the current list. When the value changes, it
        /// clears the Selected bit on the previous row and sets it on the new one. Example: moving
        /// from 1 to 3 in a five-row list clears row 1 and marks row 3, while -1 or 5 are ignored.
        /// </summary>
        public int LastSelectedIndex
        {
            get => _lastSelectedIndex;

            set
            {
                if (value >= 0 && ActionCenterList != null && ActionCenterList.Count > 0 && value < ActionCenterList.Count)
                {
                    int OldSelectedIndex = _lastSelectedIndex;

                    if (SetProperty(ref _lastSelectedIndex, value))
                    {
                        // Clear the selection bit in the previous item and set it in the new selection to highlight the selection
                        if (OldSelectedIndex >= 0 && OldSelectedIndex < ActionCenterList.Count)
                        {
                            // The old index can point past the end after rows were removed, so it
                            // is range-checked before use.
                            ActionCenterList[OldSelectedIndex].DisplayFlags &= ~ViewFlag_Selected;
                        }

                        if (_lastSelectedIndex >= 0 && _lastSelectedIndex < ActionCenterList.Count)
                        {
                            ActionCenterList[_lastSelectedIndex].DisplayFlags |= ViewFlag_Selected;
                        }
                    }
                }
            }
        }

        bool _showBitTriggerMoreInfoMessage = false;
        /// <summary>
        /// Set to true by the more-info click; nothing in this class sets it back to false.
        /// </summary>
        public bool ShowBitTriggerMoreInfoMessage
        {
            get => _showBitTriggerMoreInfoMessage;
            set => SetProperty(ref _showBitTriggerMoreInfoMessage, value);
        }

        string _moreInfoMessage = string.Empty;
        public string MoreInfoMessage
        {
            get => _moreInfoMessage;
            set => SetProperty(ref _moreInfoMessage, value);
        }

        /// <summary>
        /// Read through DeviceVm on every get and null when there is no DeviceVm; this class raises
        /// no change notification for it.
        /// </summary>
        public string DeviceImage => _deviceVm?.DeviceImageLarge;

        string _deviceStateTitle = "";
        public string DeviceStateTitle
        {
            get => _deviceStateTitle;
            set => SetProperty(ref _deviceStateTitle, value);

        }

        string _deviceStateSubtitle = "";
        public string DeviceStateSubtitle
        {
            get => _deviceStateSubtitle;
            set => SetProperty(ref _deviceStateSubtitle, value);

        }

        Stream _deviceStateIcon;
        public Stream DeviceStateIcon
        {
            get => _deviceStateIcon;
            set => SetProperty(ref _deviceStateIcon, value);
        }

        /// <summary>
        /// Translates the first marker color string of a supply alert into a supply label code for
        /// AcknowledgeSupplyAlert. A color missing from this map means no acknowledgement is sent.
        /// </summary>
        Dictionary<string, ConsumableLableCodesEnum> _mapMarkerColorToSupplyColor = new Dictionary<string, ConsumableLableCodesEnum>()
        {
            {"Cyan", ConsumableLableCodesEnum.Cyan},
            {"Magenta", ConsumableLableCodesEnum.Magenta},
            {"Yellow", ConsumableLableCodesEnum.Yellow},
            {"Black", ConsumableLableCodesEnum.Black},
            {"PhotoBlack", ConsumableLableCodesEnum.PhotoBlack},
            {"CyanMagentaYellow", ConsumableLableCodesEnum.CyanMagentaYellow}
        };

        /// <summary>
        /// Maps a supply's SupplyType string to an alert consumable type. Any other string,
        /// including toner types, becomes Unknown in AcknowledgeSupplyAlert and so matches only an
        /// alert whose consumable type is Unknown.
        /// </summary>
        Dictionary<string, AlertDetailsConsumableTypeEnum> _mapSupplyTypeStringToEnum = new Dictionary<string, AlertDetailsConsumableTypeEnum>()
        {
            {"ink", AlertDetailsConsumableTypeEnum.Inkjet },
            {"inkCartridge", AlertDetailsConsumableTypeEnum.InkCartridge }, 
            {"inkTank", AlertDetailsConsumableTypeEnum.InkTank},
        };
   
        /// <summary>
        /// For each action chosen in the UI, the ordered fallbacks that ConvertUserAction tries
        /// against the actions the alert offers; the first offered one is sent. Example: for Yes on
        /// an alert offering [OK, Close], OK is chosen because it comes before Close in the Yes
        /// list. Only actions that are keys here may be passed in, since the lookup uses the
        /// indexer.
        /// </summary>
        static Dictionary<UserAction, List<UserAction>> UIUserActionMap = new Dictionary<UserAction, List<UserAction>>()
        {
            { UserAction.DisplayTheMessageOnly, 
                    new List<UserAction>() { UserAction.DisplayTheMessageOnly, UserAction.ClaimRewards, UserAction.ThanksForTheReward,
                                             UserAction.Close, UserAction.Yes, UserAction.OK
                    } 
            },
            { UserAction.Cancel,
                    new List<UserAction>() { UserAction.Cancel, UserAction.No }
            },
            { UserAction.No,
                    new List<UserAction>() { UserAction.No, UserAction.Cancel, UserAction.NoThankYou }
            },
            { UserAction.OK,
                    new List<UserAction>() { UserAction.OK, UserAction.DisplayTheMessageOnly, UserAction.ClaimRewards, UserAction.ThanksForTheReward,
                                             UserAction.Close, UserAction.Yes
                    } 
            },
            { UserAction.Yes,
                    new List<UserAction>() { UserAction.Yes, UserAction.OK, UserAction.ClaimRewards, UserAction.ThanksForTheReward,
                                             UserAction.Close, UserAction.DisplayTheMessageOnly
                    } 
            },       
            { UserAction.ClaimRewards,
                    new List<UserAction>() { UserAction.ClaimRewards, UserAction.Yes, UserAction.OK, UserAction.ThanksForTheReward,
                                             UserAction.Close, UserAction.DisplayTheMessageOnly
                    } 
            },
            { UserAction.ThanksForTheReward,
                    new List<UserAction>() { UserAction.ThanksForTheReward, UserAction.Close, UserAction.Yes, UserAction.OK, UserAction.DisplayTheMessageOnly 
                    } 
            },
            { UserAction.NoThankYou,
                    new List<UserAction>() { UserAction.NoThankYou, UserAction.Cancel, UserAction.No 
                    } 
            },
            { UserAction.TurnOffVirtualAgent, new List<UserAction>() { UserAction.TurnOffVirtualAgent } } 
        };

        #endregion Bindable Properties

        #region Supply ACK
        /// <summary>
        /// Sends a supply acknowledgement for an alert. The alert's first marker color picks a
        /// label code, and a new supply list is fetched. The first supply whose pending action data
        /// has that label code and whose type matches the alert's consumable type is acknowledged
        /// with a copy of its pending data. It returns true only when that send succeeds. An
        /// unknown color, no matching supply, or the NoAcknowledge storage flag give false.
        /// </summary>
        private async Task<bool> AcknowledgeSupplyAlert(ProductAlert productAlert)
        {
            bool bSucceeded = false;

            Logger?.LogEnter(() => { return $""; });
            // The storage flags are read here, so storage must already exist. The alert's details
            // must also be non-null, because the next line dereferences them.
            if (productAlert != null && !BIT_SET(_actionCenterStorage.Flags, StorageFlag_NoAcknowledge))
            {
                if (productAlert.ProductAlertDetails.AlertDetailsMarkerColor != null && productAlert.ProductAlertDetails.AlertDetailsMarkerColor.Count > 0)
                {
                    string markerColor = productAlert.ProductAlertDetails.AlertDetailsMarkerColor[0];

                    if (_mapMarkerColorToSupplyColor.ContainsKey(markerColor))
                    {
                        // Retrieve the specific supply color label that matches with the specific alert's supply type
                        ConsumableLableCodesEnum labelCode = _mapMarkerColorToSupplyColor[markerColor];

                        // Get the list of supplies
                        IDeviceOperation DeviceOperationService = _deviceManager.DeviceOperationService;                   
                        // A local list, so the static supply list used by ProcessAlertTable is
                        // left unchanged.
                        List<SupplyData> supplies = new List<SupplyData>();
                        await DeviceOperationService.GetSupplyLevelAndCartridgeInfo(CurrentDevice,
                        (suppliesList) =>
                        {
                            supplies.Clear();
                            supplies.AddRange(suppliesList);
                        });

                        if (supplies.Count > 0)
                        {
                            foreach (SupplyData supply in supplies)
                            {
                                if (supply.PendingActionData != null)
                                {
                                    // Get the supply type from the supply's supply type string
                                    AlertDetailsConsumableTypeEnum supplyType = _mapSupplyTypeStringToEnum.ContainsKey(supply.SupplyType) ? _mapSupplyTypeStringToEnum[supply.SupplyType] : AlertDetailsConsumableTypeEnum.Unknown;
                                    // match the supply color found in the supply with the marker color
                                    if (supply.PendingActionData.SupplyColor == labelCode && supplyType == productAlert.ProductAlertDetails.AlertDetailsConsumableType)
                                    {
                                        PendingConsumableActionData actionData = new PendingConsumableActionData();
                                        actionData.AcknowledgementType = supply.PendingActionData.AcknowledgementType;
                                        actionData.SupplyColor = supply.PendingActionData.SupplyColor;
                                        actionData.SupplyState = supply.PendingActionData.SupplyState;
                                        actionData.SupportMsg = supply.PendingActionData.SupportMsg;
                                        actionData.DefaultAction = supply.PendingActionData.DefaultAction;
                                        // The device's default action is sent back as the selected
                                        // action; with no default, PageSupplyPrintContinue is
                                        // selected instead.
                                        if (actionData.DefaultAction != ConsumableStateActionEnum.None)
                                        {
                                            actionData.SelectedAction = supply.PendingActionData.DefaultAction;
                                        }
                                        else
                                        {
                                            actionData.SelectedAction = ConsumableStateActionEnum.PageSupplyPrintContinue;
                                        }
                                        try
                                        {
                                            // Only cancellation is caught; it leaves bSucceeded
                                            // false. Other exceptions reach AcknowledgeAlert,
                                            // whose catch ends its loop.
                                            bSucceeded = await _deviceManager.DeviceOperationService.SendConsumableConfigDynAck(CurrentDevice, actionData);
                                        }
                                        catch (OperationCanceledException e)
                                        {
                                            Logger?.LogException(() => { return $""; }, e);
                                        }
                                        string logMsg = $"AcknowledgeSupplyAlert: {productAlert.ProductStatusAlertId.ToString()}, {actionData.SelectedAction.ToString()} - bSucceeded: {bSucceeded.ToString()}";
                                        Logger?.LogInfo(LogLevel.Warn, () => { return logMsg; });

                                        // Done acknowledging this supply alert so no need to search further
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }            
            }

            Logger?.LogExit(() => { return $""; });
            return bSucceeded;
        }
        #endregion

        #region Status ACK
        /// <summary>
        /// Replaces the alert's offered actions with the single chosen action and sends the alert
        /// as a product-status acknowledgement. This changes the alert object inside the cached
        /// alert table. It returns false when the alert is null, acknowledgements are disabled, or
        /// the send fails or is cancelled.
        /// </summary>
        private async Task<bool> AcknowledgeStatusAlert(ProductAlert alert, UserAction userAction)
        {
            bool bSucceeded = false;

            if (alert != null && !BIT_SET(_actionCenterStorage.Flags, StorageFlag_NoAcknowledge))
            {
                List<UserAction> userActionList = new List<UserAction>();
                userActionList.Add(userAction);
                alert.ProductAlertDetails.AlertDetailUserActionType = userActionList;

                try
                {
                    bSucceeded = await _deviceManager.DeviceOperationService.SendAlertActionAcknowledgment(CurrentDevice, alert);
                }
                catch (OperationCanceledException e)
                {
                    Logger?.LogException(() => { return $""; }, e);
                }

                string logMsg = $"AcknowledgeStatusAlert: {alert.ProductStatusAlertId.ToString()}, {userAction.ToString()} - bSucceeded: {bSucceeded.ToString()}";
                Logger?.LogInfo(LogLevel.Warn, () => { return logMsg; });
            }
            return bSucceeded;               
        }                
        #endregion

        #region ACK via AlertDetailUserActionType

        /// <summary>
        /// Picks the first action in the UI action's fallback list that the alert itself offers,
        /// and returns None when the alert offers no actions or none of them match. The alert's
        /// offered-action list must be non-null.
        /// </summary>
        private UserAction ConvertUserAction(ProductAlert alert, UserAction uiUserAction)
        {
            UserAction userAction = UserAction.None;

            if (alert.ProductAlertDetails.AlertDetailUserActionType.Count > 0)
            {
                foreach (UserAction Action in UIUserActionMap[uiUserAction])
                {
                    if (alert.ProductAlertDetails.AlertDetailUserActionType.Contains(Action))
                    {
                        userAction = Action;
                        break;
                    }
                }
            }

            return userAction;
        }

        /// <summary>
        /// Used for alerts addressed by resource URI. It converts the UI action to one the alert
        /// offers, replaces the offered list with that single action, and sends it; when nothing
        /// matches, None is the action sent.
        /// </summary>
        private async Task<bool> AcknowledgeCDMAlert(ProductAlert alert, UserAction uiUserAction)
        {
            bool bSucceeded = false;

            if (alert != null && !BIT_SET(_actionCenterStorage.Flags, StorageFlag_NoAcknowledge))
            {
                UserAction userAction = ConvertUserAction(alert, uiUserAction);

                try
                {
                    // A new user action will just replace "AlertDetailUserActionType"
                    List<UserAction> list = new List<UserAction>();
                    list.Add(userAction);
                    alert.ProductAlertDetails.AlertDetailUserActionType = list;

                    bSucceeded = await _deviceManager.DeviceOperationService.SendAlertActionAcknowledgment(CurrentDevice, alert);
                }
                catch (OperationCanceledException e)
                {
                    Logger?.LogException(() => { return $""; }, e);
                }

                string logMsg = $"AcknowledgeCDMAlert: {alert.ProductStatusAlertId.ToString()}, {userAction.ToString()} - bSucceeded: {bSucceeded.ToString()}";
                Logger?.LogInfo(LogLevel.Warn, () => { return logMsg; });
            }

            return bSucceeded;
        }
        #endregion

        /// <summary>
        /// Opens the diagnose-and-fix page with arguments asking it to start its action from the
        /// status launch point. It needs only a DeviceVm with a device model, not an online device.
        /// </summary>
        public void OnDiagnoseAndFix()
        {
            Logger?.LogEnter();

            if (_deviceVm != null && _deviceVm.DeviceModel != null)
            {
                // Launch PSD even in offline state
                ExtensionCommandEventArgs commandArgs = new ExtensionCommandEventArgs()
                {
                    LaunchFrom = "Status",
                    Action = "StartPSDr"
                };
                _shellTitleBar.NavigateTo(PageId.DiagnoseAndFix, commandArgs);
            }

            Logger?.LogExit();
        }

        // Process an Acknowledgement of an alert that has been selected by the user
        private async Task<bool> AcknowledgeAlert(ProductStatusAlertIDEnum productStatusAlertId, UserAction userAction, ProductAlertTable prodAlertTable)
        {
            int attemptCount = 0;
            int successCount = 0;

            if (prodAlertTable != null && prodAlertTable.ProductAlertsList != null && prodAlertTable.ProductAlertsList.Count > 0)
            {
                try
                {
                    foreach (ProductAlert alert in prodAlertTable.ProductAlertsList)
                    {
                        bool bSuccess = false;

                        if (alert.ProductStatusAlertId == productStatusAlertId)
                        {
                            attemptCount++;

                            if (!string.IsNullOrEmpty(alert.ResourceType))
                            {
                                if (alert.ResourceType == WellKnownResources.ConsumableConfigDyn.ResourceType)
                                {
                                    bSuccess = await AcknowledgeSupplyAlert(alert);
                                }
                                else if (alert.ResourceType == WellKnownResources.ProductStatusDyn.ResourceType)
                                {
                                    bSuccess = await AcknowledgeStatusAlert(alert, userAction);
                                }
                            }
                            else if (!string.IsNullOrEmpty(alert.ResourceURI))
                            {
                                bSuccess = await AcknowledgeCDMAlert(alert, userAction);
                            }

                            if (bSuccess)
                            {
                                successCount++;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger?.LogException(() => { return $"AcknowledgeAlert exception: "; }, ex);
                }
            }

            return successCount > 0;
        }

        // Process an Acknowledgement of an alert that has been selected by the user
        private async Task<bool> AcknowledgeAlert(UserAction userAction, ActionCenterStorageEntry actionCenterStorageEntry)
        {
            bool bStatus = false;

            if (actionCenterStorageEntry != null)
            {
                // Alerts are looked up by the entry's AlertID in the table cached by the last
                // ProcessDeviceUpdate, not in a table read now.
                bStatus = await AcknowledgeAlert(actionCenterStorageEntry.AlertID, userAction, _prodAlertTable);
            }

            return bStatus;
        }

        #region ClickHandler
        /// <summary>
        /// Opens the online help page for the selected row's IORef when a URL is found. Otherwise
        /// it falls back to the support view model's launch, with the busy indicator shown while
        /// that runs. A zero IORef skips the URL lookup and goes straight to the fallback.
        /// </summary>
        public async void HelpButtonClickHandler()
        {
            ProductInfoContainer productInfo = null;
            uint selectedIORef = (LastSelectedItem != null) ? LastSelectedItem.IORef : 0;
            string url = string.Empty;

            if (_deviceVm != null && _deviceManager != null)
            {
                await _deviceManager.DeviceOperationService.GetProductInfo(_deviceVm.DeviceModel,
                        (value) =>
                        {
                            productInfo = value;
                        });
            }

            // Test mode comes from developer settings and is false when Init received none.
            bool bTestMode = _devSettings != null ? _devSettings.IsTestMode : false;
            if (selectedIORef != 0)
            {
                url = await OnlineHelpHelper.GetOnlineHelpURL("alert", selectedIORef, CurrentDevice, _systemInfo, _appSettings, bTestMode, Logger);
            }

            if (!string.IsNullOrEmpty(url))
            {
                _launcher?.Launch(url);
            }
            else if (_supportViewModel != null)
            {
                WaitingForData = true;
                await _supportViewModel.LaunchUri();
                WaitingForData = false;
            }
        }

        public void EWSLinkClickHandler()
        {
            _shellTitleBar?.NavigateTo(PageId.PrinterHomePageEws, null);
        }

        public void MoreInfoClickHandler()
        {
            ShowBitTriggerMoreInfoMessage = true;
        }

        public void NextClickHandler()
        {
        }

        /// <summary>
        /// Builds the information URL from the selected IORef and the DeviceVm's current alert
        /// table. A non-empty TestDisplay on the selected row, present only in testing mode, sets
        /// the testing argument.
        /// </summary>
        public async void ViewInformationClickHandler()
        {
            string url = string.Empty;
            uint selectedIORef = (LastSelectedItem != null) ? LastSelectedItem.IORef : 0;
            bool bTestingText = (LastSelectedItem != null) ? !string.IsNullOrEmpty(LastSelectedItem.TestDisplay) : false;
            ProductAlertTable prodAlertTable = _deviceVm?.PrinterStatus?.AlertTable;

            url = await OnlineHelpHelper.GetBitTriggerURL(CurrentDevice, prodAlertTable, _systemInfo, _appSettings, selectedIORef, bTestingText, Logger);

            if (!string.IsNullOrEmpty(url))
            {
                _launcher?.Launch(url);
            }
        }

        /// <summary>
        /// Opens the supply detail page with the same arguments as SupplyDetailsClickHandler below.
        /// </summary>
        public void ShopForSuppliesClickHandler()
        {
            var args = new MnsDashboardExtensionArgs(MNSSource.PrinterStatus, _deviceVm);
            _shellTitleBar?.NavigateTo(PageId.SupplyDetail, args);
        }

        public void SupplyDetailsClickHandler()
        {
            var args = new MnsDashboardExtensionArgs(MNSSource.PrinterStatus, _deviceVm);
            _shellTitleBar?.NavigateTo(PageId.SupplyDetail, args);
        }

        public void AlignCartridgesClickHandler()
        {
            _shellTitleBar?.NavigateTo(PageId.ProductMaintenance, null);
        }

        /// <summary>
        /// Sends a tracking event for a link clicked inside a row, with the entry's IORef and the
        /// device product number as extra parameters. The two enrol and bundle link ids are sent as
        /// ad clicks, and all other ids as hyperlink clicks. The tracking id drops the first two
        /// characters of the id, so "idFoo" is sent as "Foo".
        /// </summary>
        public void TrackHyperlinkClick(uint xrefID, string id, string url)
        {
            // The entry is dereferenced when a tracker exists and the id is not empty, so xrefID
            // must then match a stored entry.
            ActionCenterStorageEntry actionCenterStorageEntry = _actionCenterStorage.FindEntry(xrefID);
            string tracking_id = string.Empty;

            if (TrackerSingleton.Instance != null && !string.IsNullOrEmpty(id))
            {
                tracking_id = id.Substring(2);
                IDictionary<string, string> tracking_xparams = new Dictionary<string, string>()
                {
                    ["ioref"] = actionCenterStorageEntry.IORef.ToString(),
                    ["product_number"] = CurrentDevice.ProductNumber
                };

                // These calls are not awaited, so this catch sees only exceptions thrown before
                // each returned task exists.
                try
                {
                    if (id.Equals("idHPInstantInkEnroll") || id.Equals("idHPInstantInkBundle"))
                    {
                        // Fire and forget
                        TrackerSingleton.Instance?.PdsmqApi.AdClickedAsync(AdType.Serendipity, "InstantInk", "action_center", "unknown", TrackerSingleton.Instance.AppFlow, null, "ActionCenterMDPage", null, tracking_id, tracking_xparams);
                    }
                    else
                    {
                        // Fire and forget
                        TrackerSingleton.Instance?.PdsmqApi.HyperlinkClickedAsync(TrackerSingleton.Instance.AppFlow, null, "ActionCenterMDPage", null, tracking_id, tracking_xparams);
                    }
                }
                catch (Exception e)
                {
                    Logger?.LogException(() => { return "HyperlinkClickedAsync call asserted"; }, e);
                }
            }
        }

        /// <summary>
        /// Sends the tracking events for one click and returns the Pepto bit to store. A zero
        /// peptoFlag sends nothing and returns 0. Ad-display, acknowledge and delete clicks send an
        /// awaited button event only the first time, judged by whether the entry already has that
        /// bit; information and ink-level clicks send one every time. The bit is returned even when
        /// no tracker exists, so it is still stored.
        /// </summary>
        async Task<uint> GetTrackingFlags(ActionViewRec viewRec, ActionCenterStorageEntry entry, string id, uint peptoFlag = 0)
        {
            uint flags = 0;
            IDictionary<string, string> tracking_xparams = null;

            if (peptoFlag != 0)
            {
                if (TrackerSingleton.Instance != null)
                {
                    tracking_xparams = new Dictionary<string, string>()
                    {
                        ["ioref"] = entry.IORef.ToString(),
                        ["product_number"] = CurrentDevice?.ProductNumber ?? ""
                    };

                    if (!entry.IsFlagSet(peptoFlag))
                    {
                        // First-time-only events: after UpdateEntryFlags has saved the bit, later
                        // clicks of the same kind skip this block.
                        if (((BIT_SET(peptoFlag, EntryFlag_PeptoDisplayedAd)) ||
                            (BIT_SET(peptoFlag, EntryFlag_PeptoClickAck)) ||
                            (BIT_SET(peptoFlag, EntryFlag_PeptoClickDelete))) &&
                            TrackerSingleton.Instance != null)
                        {
                            // Awaited, unlike the other tracking calls here, so the flags are
                            // saved only after it completes.
                            await TrackerSingleton.Instance.PdsmqApi.ButtonClickedAsync(TrackerSingleton.Instance.AppFlow, null, "ActionCenterMDPage", null, id.Substring(2), tracking_xparams);
                        }
                    }

                    if (BIT_SET(peptoFlag, EntryFlag_PeptoDisplayedAd))
                    {
                        // For an expanded row the ad event is chosen in this order: any
                        // supply-order button, then the enrol link, then the bundle link. Only one
                        // ad event is sent, and it is sent on every expansion click, not only the
                        // first.
                        if (viewRec.HasBuyNowBtn || viewRec.HasGetSuppliesBtn || viewRec.HasShopForSuppliesBtn)
                        {
                            // Fire and forget
                            TrackerSingleton.Instance?.PdsmqApi.AdDisplayedAsync(AdType.Supplies, "Supplies", "action_center", "unknown", TrackerSingleton.Instance.AppFlow, null, "ActionCenterMDPage", null, "OrderSuppliesButton",tracking_xparams);
                        }
                        else if (viewRec.LinksPresent.Contains(HpPortalLinkType.idHPInstantInkEnroll.ToString()))
                        {
                            TrackerSingleton.Instance?.PdsmqApi.AdDisplayedAsync(AdType.Serendipity, "InstantInk", "action_center", "unknown", TrackerSingleton.Instance.AppFlow, null, "ActionCenterMDPage", null, HpPortalLinkType.idHPInstantInkEnroll.ToString().Substring(2), tracking_xparams);
                        }
                        else if (viewRec.LinksPresent.Contains(HpPortalLinkType.idHPInstantInkBundle.ToString()))
                        {
                            TrackerSingleton.Instance?.PdsmqApi.AdDisplayedAsync(AdType.Serendipity, "InstantInk", "action_center", "unknown", TrackerSingleton.Instance.AppFlow, null, "ActionCenterMDPage", null, HpPortalLinkType.idHPInstantInkBundle.ToString().Substring(2), tracking_xparams);
                        }
                    }

                    if (BIT_SET(peptoFlag, EntryFlag_PeptoClickInformation) || BIT_SET(peptoFlag, EntryFlag_PeptoClickEstInkLevels))
                    {
                        TrackerSingleton.Instance?.PdsmqApi.ButtonClickedAsync(TrackerSingleton.Instance.AppFlow, null, "ActionCenterMDPage", null, id.Substring(2), tracking_xparams);
                    }
                    else if (BIT_SET(peptoFlag, EntryFlag_PeptoClickAdOrderSupplies))
                    {
                        // Fire and forget
                        TrackerSingleton.Instance?.PdsmqApi.AdClickedAsync(AdType.Supplies, "Supplies", "action_center", "unknown", TrackerSingleton.Instance.AppFlow, null, "ActionCenterMDPage", null, "OrderSuppliesButton", tracking_xparams);
                    }
                    tracking_xparams = null;
                }
                flags |= peptoFlag;
            }
            return flags;
        }

        /// <summary>
        /// Combines the tracking bit with the primary bit, sets them on every stored entry sharing
        /// the IORef (or on the entry alone when its IORef is 0), and saves. Example: a delete
        /// click passes Deleted and PeptoClickDelete, so every entry grouped into that row is
        /// marked and none of them comes back on the next rebuild. It returns the result of Save,
        /// or 0 when no bit was set.
        /// </summary>
        async Task<uint> UpdateEntryFlags(ActionViewRec viewRec, ActionCenterStorageEntry entry, uint primaryFlag, string id, uint peptoFlag = 0)
        {
            uint iRet = 0;

            uint trackingFlags = await GetTrackingFlags(viewRec, entry, id, peptoFlag);
            trackingFlags = trackingFlags | primaryFlag;

            if (trackingFlags != 0)
            {
                if (entry.IORef != 0)
                {
                    _actionCenterStorage.SetFlagByIORef(entry.IORef, trackingFlags, true);
                }
                else
                {
                    entry.SetFlag(trackingFlags, true);
                }
                iRet = await _actionCenterStorage.Save();
            }

            return iRet;
        }

        /// <summary>
        /// Dispatcher for clicks inside a row. It finds the row by XrefID and the stored entry by
        /// the same id, then runs the element's action and records the click in the entry flags.
        /// Nothing happens when no row matches. Elements that need the stored entry store flags
        /// only when it is found. Being async void, it cannot be awaited by the view.
        /// </summary>
        public async void ElementClickHandler(uint xRefID, string id, string trackingName = null)
        {
            ActionViewRec viewRec = null;
            // Storage is read before anything else, so this must not run before LoadAlertData has
            // created it.
            ActionCenterStorageEntry entry = _actionCenterStorage.FindEntry(xRefID);

            Logger?.LogEnter();
            for (int i = 0; i < ActionCenterList.Count; i++)
            {
                var vr = ActionCenterList[i];
                if (vr != null && vr.XrefID == xRefID)
                {
                    viewRec = vr;
                    break;
                }
            }
            if (viewRec != null)
            {
                if (string.IsNullOrEmpty(trackingName))
                {
                    trackingName = viewRec.AlertIDString;
                }
                Logger?.LogInfo(IXVEVO.Jarvis.Logger.LogLevel.Warn, () => { return $"Element: id={id}"; });

                switch (id)
                {
                    case "idClaimReward":
                    case "idNoThankYou":
                    case "idCancel":
                    case "idClose":
                    case "idSendInkNow":
                    case "idUnknown":
                        // No button click tracking for this button.
                        break;

                    case "idHelp":
                        // Not awaited; the help launch continues while the entry flags are saved.
                        HelpButtonClickHandler();
                        if (viewRec != null && entry != null)
                        {
                            await UpdateEntryFlags(viewRec, entry, 0, id, EntryFlag_PeptoClickInformation);
                        }
                        break;

                    case "idDelete":
                        if (viewRec != null && entry != null)
                        {
                            // Removed from the view at once; the stored Deleted bit keeps it out
                            // of later rebuilds.
                            ActionCenterList.Remove(viewRec);
                            await UpdateEntryFlags(viewRec, entry, EntryFlag_Deleted, id, EntryFlag_PeptoClickDelete);

                            // Making the currently selected entry LastSelectedItem null forces the view to be reloaded.
                            LastSelectedItem = new ActionViewRec();
                            // The index setter ignores -1, so the stored index keeps its old value
                            // and the next selection is compared against that value.
                            LastSelectedIndex = -1;

                            if (ActionCenterList.Count == 0)
                            {
                                ShowDeviceStateImage = true; // Show the image for 'online ready', only if there are no notifications.
                            }
                        }
                        break;

                    case "idOK":
                    case "idNo":
                    case "idYes":
                        if (viewRec != null && entry != null)
                        {
                            // Maps the button id to a UI action; idOK and any other id reaching
                            // this case become OK.
                            UserAction userAction = (id == "idNo") ? UserAction.No : ((id == "idYes") ? UserAction.Yes : UserAction.OK);
                            Logger?.LogInfo(LogLevel.Warn, () => { return string.Format("Acknowledge: userAction={0}", userAction); });

                            // Sent to the device first. The row is marked Completed and a refresh
                            // including supplies is started only when at least one send succeeded,
                            // so a failed acknowledgement leaves the entry flags unchanged.
                            bool bSucceeded = await AcknowledgeAlert(userAction, entry);
                            Logger?.LogInfo(LogLevel.Warn, () => { return string.Format("AcknowledgeAlert: result={0}", bSucceeded); });
                            if (bSucceeded)
                            {
                                await UpdateEntryFlags(viewRec, entry, EntryFlag_Completed, id, EntryFlag_PeptoClickAck);
                                TriggerDeviceUpdate(true);
                            }
                        }
                        break;

                    case "idEstInkLevels":
                        SupplyDetailsClickHandler();
                        // UpdateEntryFlags dereferences entry, so it is checked for null first.
                        if (viewRec != null && entry != null)
                        {
                            await UpdateEntryFlags(viewRec, entry, 0, id, EntryFlag_PeptoClickEstInkLevels);
                        }
                        break;

                    case "idAlignCartridges":
                        AlignCartridgesClickHandler();
                        if (viewRec != null && entry != null)
                        {
                            await UpdateEntryFlags(viewRec, entry, 0, id, EntryFlag_PeptoClickAlignCartridges);
                        }
                        break;

                    case "idNext":
                        NextClickHandler();
                        if (viewRec != null && entry != null)
                        {
                            await UpdateEntryFlags(viewRec, entry, 0, id, EntryFlag_PeptoClickNext);
                        }
                        break;

                    case "idBuyNow":
                    case "idGetSupplies":
                    case "idShopForSupplies":
                        // All three purchase buttons open the same supply page and share one
                        // tracking bit.
                        ShopForSuppliesClickHandler();
                        if (viewRec != null && entry != null)
                        {
                            await UpdateEntryFlags(viewRec, entry, 0, id, EntryFlag_PeptoClickAdOrderSupplies);
                        }
                        break;

                    // No entry flags are stored for this element or the two after it.
                    case "idEWSLink":
                        EWSLinkClickHandler();
                        break;

                    case "idMoreInfo":
                        MoreInfoClickHandler();
                        break;

                    case "idViewInformation":
                        ViewInformationClickHandler();
                        break;

                    case "idEntry":
                        // expand/deflate on click
                        if (viewRec != null && entry != null)
                        {
                            // Expansion toggles on each click, but the Displayed bits are only
                            // ever set, never cleared, and the ad-display tracking runs on every
                            // click.
                            viewRec.ExpandedView = !viewRec.ExpandedView;
                            viewRec.DisplayFlags |= ViewFlag_Displayed;
                            await UpdateEntryFlags(viewRec, entry, EntryFlag_Displayed, id, EntryFlag_PeptoDisplayedAd);
                        }
                        break;

                    default:
                        break;
                }
            }
            Logger?.LogExit();
        }
        #endregion ClickHandler

    }
}
