/*
 * Holds one discovered device for data binding during setup, with name, address, image,
 * association and connectivity values exposed as properties whose setters go through SetProperty.
 * One constructor copies the fields of a SmartAppDeviceDataContract and picks install-state
 * strings from ResourceInstance according to IsAssociated. The other builds an entry from Wi-Fi
 * discovery alone: it derives the display name from the Ssid and uses an embedded icon stream that
 * all instances share. BeaconData and DiscoveredData together decide IsBeaconingPrinter.
 */
using System;
using System.IO;
using System.Reflection;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.CoreVm;

namespace IXVEVO.ExtensionsVm.OobeSetup
{
    public class OobeDeviceVm : BindableBase
    {
        string _deviceImageSmall;
        string _displayName;
        string _modelName = null;
        string _ipAddress;

        bool _isAssociated;
        bool _isSelectedDevice;
        bool _isNetworkConnected;
        bool _isOnline;

        string _installStateString;
        string _installStateTooltip;

        /// <summary>
        /// Image stream for the view; the two-argument constructor clears it, while the
        /// one-argument constructor points it at the shared embedded icon.
        /// </summary>
        Stream _devImageSourceStream;
        
        /// <summary> 
        /// The resource instance 
        /// </summary>
        public HPResourceInstance.Abstractions.IResourceInstance ResourceInstance { get; set; }

        // Default constructor
        public OobeDeviceVm() 
        {
            // Leaves both data sources null, so IsBeaconingPrinter has only DiscoveredData to fall
            // back on.
            DiscoveredData = null;
            BeaconData = null;
        }

        /// <summary>
        /// Copies the displayable fields from ddc; ddc, its Discovery and WiFi must be non-null,
        /// since BeaconData is read from them before anything else is set.
        /// </summary>
        public OobeDeviceVm(SmartAppDeviceDataContract ddc, HPResourceInstance.Abstractions.IResourceInstance resourceInstance)
        {
            // Set resource instance, if available
            if (resourceInstance != null)
                ResourceInstance = resourceInstance;

            DiscoveredData = ddc;
            BeaconData = ddc.Discovery.WiFi.Info;

            DeviceImageSmall = ddc.DeviceImageSmall;

            DevImageSourceStream = null;

            DisplayName = ddc.DisplayName;
            IpAddress = ddc.IpAddress;

            ModelName = ddc.ModelName;
            IsAssociated = ddc.IsAssociated;


            // the extra string in the list
            if(IsAssociated)
            {
                // IsAssociated was assigned just above, so this branch follows ddc.IsAssociated;
                // when resourceInstance was null, the ?. operator leaves both strings null rather
                // than empty.
                InstallStateString = ResourceInstance?.GetString("InstalledId");
                InstallStateTooltip = ResourceInstance?.GetString("InstalledTooltip");
            }
            else
            {
                InstallStateString = ResourceInstance?.GetString("NotInstalledId");
                InstallStateTooltip = ResourceInstance?.GetString("NotInstalledTooltip");
            }

            // Selection always starts cleared, while both connectivity flags come from the record.
            IsSelectedDevice = false;
            IsNetworkConnected = ddc.IsNetworkConnected;
            IsOnline = ddc.IsOnline;
        }

        
        /// <summary>
        /// Builds an entry from Wi-Fi discovery only: address, model and install strings are empty,
        /// IsAssociated is false and IsOnline is true whatever info holds.
        /// </summary>
        public OobeDeviceVm(SmartAppDeviceDataContract info) 
        {
            DiscoveredData = info;

            // First time instantiating the bitmap source
            if (_bitmapSourceStream == null)
            {
                // The field is static, so every instance built here receives the same Stream
                // object; GetManifestResourceStream returns null for an unknown resource name, in
                // which case the load is tried again on the next construction.
                _bitmapSourceStream = this.GetType().GetTypeInfo().Assembly.GetManifestResourceStream("IXVEVO.ExtensionsVm.OobeSetup.Assets.printer_icon_lg.png");
            }

            BeaconData = info.Discovery.WiFi.Info;

            DeviceImageSmall = string.Empty;
            
            DevImageSourceStream = _bitmapSourceStream;

            IpAddress = string.Empty;

            ModelName = string.Empty;

            // With a non-empty Ssid the name is the Ssid minus its first 12 characters, so Ssid
            // "ABCDEFGHIJKLDesk 1" gives "Desk 1"; otherwise info.DisplayName is used as it is.
            DisplayName = string.IsNullOrEmpty(info.Discovery.WiFi.Ssid) ? info.DisplayName : info.Discovery.WiFi.Ssid.Substring(12);
            string sCheck = DisplayName;
            // The "IXVEVO " prefix is added only when the name came from the Ssid and does not
            // already start with "IXVEVO " or "Velvito"; both checks are ordinal, so case must
            // match exactly.
            if (!sCheck.StartsWith("IXVEVO ", StringComparison.Ordinal) &&
                !sCheck.StartsWith("Velvito", StringComparison.Ordinal) &&
                !string.IsNullOrEmpty(info.Discovery.WiFi.Ssid))
            {
                // Rebuilds the name from the Ssid, which yields the same text as sCheck, so "Desk
                // 1" becomes "IXVEVO Desk 1".
                DisplayName = "IXVEVO " + info.Discovery.WiFi.Ssid.Substring(12);
            }
            
            IsAssociated = false;

            InstallStateString = string.Empty;
            InstallStateTooltip = string.Empty;

            IsSelectedDevice = false;
            IsNetworkConnected = false;
            IsOnline = true;
        }

        /// <summary>
        /// Like every bindable property below, the setter passes nameof the property to
        /// SetProperty, so a rename keeps that name in step.
        /// </summary>
        public string DeviceImageSmall
        {
            get
            {
                return _deviceImageSmall;
            }
            set
            {
                SetProperty(ref _deviceImageSmall, value, nameof(DeviceImageSmall));
            }
        }

        public Stream DevImageSourceStream
        {
            get { return _devImageSourceStream; }
            set
            {
                SetProperty(ref _devImageSourceStream, value, nameof(DevImageSourceStream));
            }
        }

        /// <summary>
        /// Shared across all instances and never reset in this class; only the one-argument
        /// constructor fills it and hands it out.
        /// </summary>
        private static Stream _bitmapSourceStream = null;

        public bool IsBeaconingPrinter
        {
            get
            {
                // Either Wi-Fi beacon data or a non-empty Bluetooth DeviceId counts; the ||
                // short-circuits, so DiscoveredData is read only when BeaconData is null.
                return (null != BeaconData || DiscoveredData.Discovery.Bluetooth.DeviceId != System.Guid.Empty);
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                SetProperty(ref _displayName, value, nameof(DisplayName));
            }
        }

        public string ModelName
        {
            get
            {
                return _modelName;
            }
            set
            {
                SetProperty(ref _modelName, value, nameof(ModelName));
            }
        }

        public string IpAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                SetProperty(ref _ipAddress, value, nameof(IpAddress));
            }
        }

        public bool IsAssociated
        {
            get
            {
                return _isAssociated;
            }
            set
            {
                SetProperty(ref _isAssociated, value, nameof(IsAssociated));
            }
        }

        public bool IsNetworkConnected
        {
            get
            {
                return _isNetworkConnected;
            }
            set
            {
                SetProperty(ref _isNetworkConnected, value, nameof(IsNetworkConnected));
            }
        }

        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                SetProperty(ref _isOnline, value, nameof(IsOnline));
            }
        }

        public bool IsSelectedDevice
        {
            get
            {
                return _isSelectedDevice;
            }
            set
            {
                SetProperty(ref _isSelectedDevice, value, nameof(IsSelectedDevice));
            }
        }

        public string InstallStateString
        {
            get
            {
                return _installStateString;
            }
            set
            {
                SetProperty(ref _installStateString, value, nameof(InstallStateString));
            }
        }

        public string InstallStateTooltip
        {
            get
            {
                return _installStateTooltip;
            }
            set
            {
                SetProperty(ref _installStateTooltip, value, nameof(InstallStateTooltip));
            }
        }

        /// <summary>
        /// The record this entry was built from; IsBeaconingPrinter reads its Bluetooth DeviceId.
        /// </summary>
        public SmartAppDeviceDataContract DiscoveredData { get; set; }

        /// <summary>
        /// Both data constructors set this from Discovery.WiFi.Info; a null value here makes
        /// IsBeaconingPrinter fall back to the Bluetooth check.
        /// </summary>
        public IXVEVO.Jarvis.Definitions.IWifiNetworkInfo BeaconData { get; set; }

        public string Tag { get; set; }
        
    }
}
