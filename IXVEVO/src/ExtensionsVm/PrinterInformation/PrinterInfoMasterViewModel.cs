using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.Logger;
using IXVEVO.Jarvis.SwaggerSvcs.Portal;
using IXVEVO.Jarvis.SysUtils;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionsVm.PrinterInformation
{
    using System.Collections.ObjectModel;
    using IXVEVO.CoreVm;
    using IXVEVO.Jarvis.Auth;
    using IXVEVO.Jarvis.DeviceSvcs;
    using IXVEVO.OwsCommunication;
    using Program_level = IXVEVO.Jarvis.SwaggerSvcs.Portal.Program_level;

    /// <summary>A printerInfo master view model.</summary>
    public class PrinterInfoMasterViewModel : BindableBase
    {
        /// <summary>The device manager.</summary>
        private IDeviceManager _deviceManager;

        /// <summary>The application capabilities.</summary>
        private IApplicationCapabilitiesVm _appCaps;

        /// <summary>Information describing the system.</summary>
        private ISystemInfo _systemInfo;

        /// <summary>Information describing the current device.</summary>
        private DeviceDataContract _currentDevice;

        /// <summary>The device vm.</summary>
        private IDeviceVm _deviceVm;

        /// <summary>State of the last online.</summary>
        private bool _lastOnlineState;

        /// <summary>State of the last associated.</summary>
        private bool _lastAssociatedState;

        /// <summary>The last pls platform.</summary>
        private string _lastPlsPlatform;

        /// <summary>State of the last remote printer.</summary>
        private bool _lastRemotePrinterState;

        /// <summary>State of the last remote only.</summary>
        private bool _lastRemoteOnlyState;

        /// <summary>State of the last logged in.</summary>
        private bool _lastLoggedInState;

        /// <summary>True to last is smart security supported.</summary>
        private bool _lastIsSmartSecuritySupported;

        /// <summary>True to last is printer claimed.</summary>
        private bool _lastIsPrinterClaimed;

        /// <summary>True to last is owner.</summary>
        private bool _lastIsOwner;

        /// <summary>True to last is user ucde or hp plus.</summary>
        private bool _lastIsUserUCDEorHpPlus;

        /// <summary>The logger.</summary>
        private ILogHelper _logger;

        /// <summary>Constructor.</summary>
        /// <param name="deviceManager">   Manager for device.</param>
        /// <param name="appCaps">         The application capabilities.</param>
        /// <param name="systemInfo">      Information describing the system.</param>
        public PrinterInfoMasterViewModel(IDeviceManager deviceManager, IApplicationCapabilitiesVm appCaps, ISystemInfo systemInfo)
            : base(PageId.PrinterInfoMaster, PageId.None)
        {
            if (deviceManager == null) { throw new ArgumentNullException(nameof(deviceManager)); }
            _deviceManager = deviceManager;

            if (appCaps == null) { throw new ArgumentNullException(nameof(appCaps)); }
            _appCaps = appCaps;

            _currentDevice = null;
            _logger = _deviceManager.Logger;

            if (systemInfo == null) { throw new ArgumentNullException(nameof(systemInfo)); }
            _systemInfo = systemInfo;

            MasterGroupsList = new ObservableCollection<MasterItemHeader>();
        }

        /// <summary>Determines whether the specified navigation parameter requires updating.</summary>
        /// <value>True if needs update master detail, false if not.</value>
        public override bool NeedsUpdateMasterDetail
        {
            // Compares the selected printer against the snapshot taken at the end of the last
            // rebuild; any difference in device, remote state, platform, association, online
            // state, sign-in, security, claim, ownership or plan asks for a rebuild.
            get
            {
                // With no printer selected there is nothing to build, so the existing menu is left
                // as it is.
                if (_deviceManager.SelectedItem == null)
                {
                    return false;
                }

                // No snapshot exists before the first build, so the first call with a selected
                // printer always rebuilds.
                if (_currentDevice == null)
                {
                    // need to initialize
                    return true;
                }

                // divert if current device changed
                if (!(_deviceManager.SelectedItem.Equals(_currentDevice)))
                {
                    return true;
                }

                // divert if user is owner and wasn't CDE, or user is not owner and was CDE
                if (_deviceManager.SelectedItem.IsRemotePrinter != _lastRemotePrinterState)
                {
                    return true;
                }

                // divert if is remote and is remote only (deviceVm switches from original to remote);
                if (_deviceManager.SelectedItem.IsRemoteOnly != _lastRemoteOnlyState)
                {
                    return true;
                }

                // Only smart-app devices carry a platform value; other device types skip this
                // comparison.
                if (_deviceManager.SelectedItem as SmartAppDeviceDataContract != null)
                {
                    if ((_deviceManager.SelectedItem as SmartAppDeviceDataContract).PlsPlatform != _lastPlsPlatform)
                    {
                        return true;
                    }
                }

                // divert if is associated or is online has changed
                if (_deviceManager.SelectedItem.IsAssociated != _lastAssociatedState ||
                    _deviceManager.SelectedItem.IsOnline != _lastOnlineState)
                {
                    return true;
                }

                // divert if there has been an login or logout
                if (CheckLoggedInStateChange())
                {
                    return true;
                }

                // divert if there has been a change in smart security supported
                if (_deviceManager.SelectedItem.IsSmartSecuritySupported != _lastIsSmartSecuritySupported)
                {
                    return true;
                }

                if (_deviceManager.SelectedItem.IsClaimedPrinter != _lastIsPrinterClaimed)
                {
                    return true;
                }

                // Ownership only counts while the printer is claimed, matching the snapshot step
                // that leaves the owner flag untouched for unclaimed printers.
                if ((_deviceManager.SelectedItem.IsClaimedPrinter && _appCaps.CurrentDevice?.RemotePrinter?.Ownership != null) != _lastIsOwner)
                {
                    return true;
                }

                // divert if user upgrades to HPPLus of IXVEVO Instant Ink
                var isUserUCDEorHpPlus = _appCaps.Entitlements?.PlanInfo?.ProgramLevel != Program_level.ICDE;
                if (_lastIsUserUCDEorHpPlus != isUserUCDEorHpPlus)
                {
                    return true;
                }

                return false;
            }
        }

        private bool CheckLoggedInStateChange()
        {
            bool isLoggedIn = false;

            // The returned task is not awaited; only the AccessCode read on the next line decides
            // the logged-in state, and a missing logon service counts as logged out.
            LogonServiceActive.Instance?.IsUserLoggedIn()?.ConfigureAwait(false);
            isLoggedIn = !string.IsNullOrEmpty(LogonServiceActive.Instance?.AccessCode);

            if (_lastLoggedInState != isLoggedIn)
            {
                return true;
            }

            return false;
        }

        /// <summary>Initializes the master detail.</summary>
        /// <param name="optionalObject">The optional object.</param>
        public override async Task InitMasterDetail(object optionalObject = null)
        {
            _logger?.LogEnter();

            if (NeedsUpdateMasterDetail)
            {
                _logger?.LogInfo(LogLevel.Info, "NeedsUpdateMasterDetail is true");

                var resourceInstance = ResourceModule.GetRegisteredInstance(ResourceModuleId.PrinterInformation);

                // Make sure we do not need to update master list
                if (_currentDevice != null
                    && _currentDevice.Equals(_deviceManager.SelectedItem)
                    && _lastRemotePrinterState == _deviceManager.SelectedItem?.IsRemotePrinter
                    && _lastRemoteOnlyState == _deviceManager.SelectedItem?.IsRemoteOnly
                    && _lastLoggedInState == !string.IsNullOrEmpty(LogonServiceActive.Instance?.AccessCode)
                    && _lastIsSmartSecuritySupported == _currentDevice.IsSmartSecuritySupported
                    && _lastIsPrinterClaimed == _currentDevice.IsClaimedPrinter
                    && _lastPlsPlatform == (_currentDevice as SmartAppDeviceDataContract)?.PlsPlatform
                    && _lastIsOwner == (_appCaps.CurrentDevice?.RemotePrinter?.Ownership != null)
                    && _lastIsUserUCDEorHpPlus == (_appCaps.Entitlements?.PlanInfo?.ProgramLevel != Program_level.ICDE))
                {
                    // all of the device information has not been updated, but we reset the greyout flag
                    if (MasterGroupsList != null)
                    {
                        foreach (var group in MasterGroupsList)
                        {
                            foreach (var item in group.ChildItems)
                            {
                                // Each item greys itself only when it is marked to grey while the
                                // printer is offline.
                                item.UpdateGrayedOut(_deviceManager.SelectedItem.IsOnline);
                            }
                        }
                    }
                }
                else
                {
                    // The list is cleared before the device vm is resolved, so the menu stays
                    // empty while the awaited calls below run.
                    MasterGroupsList.Clear();
                    _logger?.LogInfo(LogLevel.Info, "CurrentDevice has changed, update list");
                    if (_currentDevice == null || !_currentDevice.Equals(_deviceManager.SelectedItem))
                    {
                        _deviceVm = null;
                    }

                    // Ether from IDeviceVm,or if it comes from Scan/Fax from NavigationArgs
                    if (optionalObject != null && optionalObject is IDeviceVm)
                    {
                        _deviceVm = optionalObject as IDeviceVm;
                    }
                    else if (optionalObject != null && optionalObject is NavigationArgs)
                    {
                        NavigationArgs navigationArgs;

                        navigationArgs = optionalObject as NavigationArgs;
                        if (navigationArgs != null)
                        {
                            IExtensionArgs extensionArgs;

                            extensionArgs = navigationArgs.Parameter as IExtensionArgs;
                            if (extensionArgs != null && extensionArgs.OptionalObject2 != null && extensionArgs.OptionalObject2 is IDeviceVm)
                            {
                                _deviceVm = extensionArgs.OptionalObject2 as IDeviceVm;
                            }
                        }
                    }


                    // Reached on a first build or a printer change with no device vm supplied; one is built from
                    // the selected printer so the group list can still be produced.
                    if (_deviceVm == null)
                    {
                        var isCurrentRegionIISupported = false;
                        // Without a logon service the region check is skipped and Instant Ink is
                        // treated as unsupported.
                        if (LogonServiceActive.Instance != null)
                        {
                            try
                            {
                                isCurrentRegionIISupported = IXVEVO.OwsCommunication.SupportedRegions.IsCurrentRegionIInkSupported(_systemInfo.GetCurrentRegion());
                            }
                            catch (Exception exc)
                            {
                                _logger?.LogError(() => "IsCurrentRegionIInkSupported threw an exception: " + exc.Message);
                                isCurrentRegionIISupported = false;
                            }
                        }
                        _logger?.LogError("InitMasterDetail is creating a DeviceVm something is wrong!");
                        _deviceVm = new DeviceVm(_deviceManager.SelectedItem as SmartAppDeviceDataContract,
                            _deviceManager, null, null, true, false, false, false, null);

                        // Initialization is awaited before supplies and Instant Ink capability are
                        // updated on it.
                        await _deviceVm.Initialize();
                        _deviceVm.UpdateDeviceSupplies();
                        _deviceVm.UpdateInstantInkCapability(isCurrentRegionIISupported);
                    }

                    // A null result leaves the menu empty.
                    List<IFunctionalGroupVm> availableMasterGroups = await _appCaps.GetListAvailableMasterDetailGroups(_deviceVm, "PrinterInformation");

                    if (availableMasterGroups != null)
                    {
                        foreach (var groupVm in availableMasterGroups)
                        {
                            // Group titles come from the printer-information resource strings,
                            // looked up by each group's resource id.
                            groupVm.Title = resourceInstance.GetString(groupVm.ResourceId);
                            var inputList = new List<MasterItemRec>();

                            if (inputList != null)
                            {
                                foreach (IDeviceFunctionVm item in groupVm.Items)
                                {
                                    // set the viewmodelargument Pair
                                    MasterItemRec rec = new MasterItemRec(item.Title, item.AppItem.Extension, item.PageId, item.Command, item.AppItem.GreyTitleIfOfflineDevice, _deviceManager.SelectedItem.IsOnline, _deviceVm);

                                    inputList.Add(rec);
                                }

                                MasterGroupsList.Add(new MasterItemHeader(groupVm.Title, inputList));
                            }
                        }
                    }
                }
                // Now update member variables for next check
                _currentDevice = _deviceManager.SelectedItem;
                _lastOnlineState = _currentDevice.IsOnline;
                _lastAssociatedState = _currentDevice.IsAssociated;
                _lastRemotePrinterState = _currentDevice.IsRemotePrinter;
                _lastRemoteOnlyState = _currentDevice.IsRemoteOnly;
                _lastPlsPlatform = (_currentDevice as SmartAppDeviceDataContract)?.PlsPlatform;
                _lastLoggedInState = !string.IsNullOrEmpty(LogonServiceActive.Instance?.AccessCode);
                _lastIsSmartSecuritySupported = _currentDevice.IsSmartSecuritySupported;
                _lastIsPrinterClaimed = _currentDevice.IsClaimedPrinter;

                // For an unclaimed printer the previous owner flag is kept; the check above
                // ignores it while the printer stays unclaimed.
                if (_lastIsPrinterClaimed)
                {
                    _lastIsOwner = _appCaps.CurrentDevice?.RemotePrinter?.Ownership != null;
                }
                _lastIsUserUCDEorHpPlus = _appCaps.Entitlements?.PlanInfo?.ProgramLevel != Program_level.ICDE;

            }

            _logger?.LogExit();

        }
    }
}
