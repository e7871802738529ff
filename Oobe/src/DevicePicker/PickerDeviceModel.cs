/*
 * Wraps a PickerDeviceVm in an NSObject so AppKit bindings can read and edit one device's fields
 * by key-value coding. Most exported getters read through to the wrapped view model and map null
 * or empty strings to empty text. The image and four flags live in local fields instead. Each
 * setter brackets its write with WillChangeValue/DidChangeValue so observers refresh, and
 * IsActivated and IsOnline also announce a second key whose value depends on the same data. Build
 * it with the device constructor before any binding reads it, because the getters dereference
 * Device without a null check.
 */
using System;
using AppKit;
using Foundation;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using Newtonsoft.Json.Linq;

namespace DevicePicker
{
    [Register("PickerDeviceModel")]
    public class PickerDeviceModel : NSObject
    {
        /// <summary>
        /// Wrapped view model, set only by the device constructor; the parameterless constructor
        /// leaves it null, and every view-model-backed getter would then throw.
        /// </summary>
        private PickerDeviceVm _device;
        private NSImage _deviceImage;
        /// <summary>
        /// These flags are held here, not on the view model; they start false and change only
        /// through their exported setters.
        /// </summary>
        private bool _isFaxSetup = false;
        private bool _hasEmailProfiles = false;
        private bool _hasFolderProfiles = false;
        private bool _hasAlerts = false;

        public PickerDeviceVm Device => _device;

        [Export("DisplayName")]
        public string DisplayName
        {
            // Falls back to ModelName, which itself falls back to empty, so a device with
            // DisplayName "" and ModelName "X" shows "X". The setter writes Device.Name, so what
            // this getter returns afterwards depends on how the view model derives DisplayName
            // from Name.
            get { return string.IsNullOrEmpty(Device.DisplayName) ? ModelName : Device.DisplayName; }

            set
            {
                WillChangeValue("DisplayName");
                Device.Name = value;
                DidChangeValue("DisplayName");
            }
        }

        [Export("ModelName")]
        public string ModelName
        {
            get { return string.IsNullOrEmpty(Device.ModelName) ? string.Empty : Device.ModelName; }

            set
            {
                WillChangeValue("ModelName");
                Device.DeviceModel.ModelName = value;
                DidChangeValue("ModelName");
            }
        }

        [Export("Address")]
        public string Address
        {
            get { return string.IsNullOrEmpty(Device.Address) ? string.Empty : Device.Address; }
            set
            {
                WillChangeValue("Address");
                Device.Address = value;
                DidChangeValue("Address");
            }
        }

        [Export("ePrintAddress")]
        public string ePrintAddress
        {
            // Returns the cloud id only while the device counts as activated; otherwise it returns
            // fixed placeholder text, which is why the IsActivated setter also notifies this key.
            get { return IsActivated ? Device.DeviceModel.PrinterCloudId : "Device Not Activated"; }

            set
            {
                WillChangeValue("ePrintAddress");
                Device.DeviceModel.PrinterCloudId = value;
                DidChangeValue("ePrintAddress");
            }
        }

        [Export("ProductNumber")]
        public string ProductNumber
        {
            get
            {
                return string.IsNullOrEmpty(Device.DeviceModel.ProductNumber)
                    ? string.Empty
                    : Device.DeviceModel.ProductNumber;
            }

            set
            {
                WillChangeValue("ProductNumber");
                Device.DeviceModel.ProductNumber = value;
                DidChangeValue("ProductNumber");
            }
        }

        [Export("SerialNumber")]
        public string SerialNumber
        {
            get
            {
                return string.IsNullOrEmpty(Device.DeviceModel.SerialNumber)
                    ? string.Empty
                    : Device.DeviceModel.SerialNumber;
            }

            set
            {
                WillChangeValue("SerialNumber");
                Device.DeviceModel.SerialNumber = value;
                DidChangeValue("SerialNumber");
            }
        }

        [Export("ServiceId")]
        public string ServiceId
        {
            get
            {
                return string.IsNullOrEmpty(Device.DeviceModel.ServiceId)
                    ? string.Empty
                    : Device.DeviceModel.ServiceId;
            }

            set
            {
                WillChangeValue("ServiceId");
                Device.DeviceModel.ServiceId = value;
                DidChangeValue("ServiceId");
            }
        }

        [Export("FirmwareVersion")]
        public string FirmwareVersion
        {
            get
            {
                return string.IsNullOrEmpty(Device.DeviceModel.FirmwareVersion)
                    ? string.Empty
                    : Device.DeviceModel.FirmwareVersion;
            }

            set
            {
                WillChangeValue("FirmwareVersion");
                Device.DeviceModel.FirmwareVersion = value;
                DidChangeValue("FirmwareVersion");
            }
        }

        [Export("DeviceImage")]
        public NSImage DeviceImage
        {
            get => _deviceImage;
            set
            {
                WillChangeValue("DeviceImage");
                _deviceImage = value;
                DidChangeValue("DeviceImage");
            }
        }

        [Export("IsActivated")]
        public bool IsActivated
        {
            // Only Registered counts as activated; every other registration state reads as false.
            get { return Device.DeviceModel.EPrintRegistrationState == EPrintRegistrationState.Registered; }

            set
            {
                WillChangeValue("IsActivated");
                WillChangeValue("ePrintAddress");
                // True maps to Registered and false to RegistrationExpired, whatever the prior
                // state was. The ePrintAddress notifications wrap the change because that getter
                // reads this state.
                Device.DeviceModel.EPrintRegistrationState = value == true ? EPrintRegistrationState.Registered : EPrintRegistrationState.RegistrationExpired;
                DidChangeValue("IsActivated");
                DidChangeValue("ePrintAddress");
            }
        }

        [Export("ePrintEnabled")]
        public bool ePrintEnabled
        {
            // Only IsSupported reads as true; any other support state reads as false.
            get { return Device.DeviceModel.EPrintSupportState == SupportState.IsSupported; }

            set
            {
                WillChangeValue("ePrintEnabled");
                // True maps to IsSupported and false to NotSupported.
                Device.DeviceModel.EPrintSupportState = value == true ? SupportState.IsSupported : SupportState.NotSupported;
                DidChangeValue("ePrintEnabled");
            }
        }

        [Export("IsFaxSetup")]
        public bool IsFaxSetup
        {
            get => _isFaxSetup;
            set
            {
                WillChangeValue("IsFaxSetup");
                _isFaxSetup = value;
                DidChangeValue("IsFaxSetup");
            }
        }
        
        [Export("HasEmailProfiles")]
        public bool HasEmailProfiles
        {
            get => _hasEmailProfiles;
            set
            {
                WillChangeValue("HasEmailProfiles");
                _hasEmailProfiles = value;
                DidChangeValue("HasEmailProfiles");
            }
        }

        [Export("HasFolderProfiles")]
        public bool HasFolderProfiles
        {
            get => _hasFolderProfiles;
            set
            {
                WillChangeValue("HasFolderProfiles");
                _hasFolderProfiles = value;
                DidChangeValue("HasFolderProfiles");
            }
        }
        
        [Export("HasAlerts")]
        public bool HasAlerts
        {
            get => _hasAlerts;
            set
            {
                WillChangeValue("HasAlerts");
                _hasAlerts = value;
                DidChangeValue("HasAlerts");
            }
        }

        [Export("IsScanSupported")]
        public bool IsScanSupported
        {
            get{
                return Device.DeviceModel.IsScanSupported;
            }
            set
            {
                WillChangeValue("IsScanSupported");
                Device.DeviceModel.IsScanSupported = value;
                DidChangeValue("IsScanSupported");
            }
        }
        [Export("IsOnline")]
        public bool IsOnline
        {
            get { return Device.IsOnline; }

            set
            {
                WillChangeValue("IsOnline");
                // Icon has no setter, so observers of Icon learn of changes only through this
                // notification raised alongside IsOnline.
                WillChangeValue("Icon");
                Device.IsOnline = value;
                DidChangeValue("IsOnline");
                DidChangeValue("Icon");
            }
        }

        [Export("Status")]
        public StatusType Status
        {
            get { return Device.CompositeStatusVm.PrinterStatus; }

            set
            {
                WillChangeValue("Status");
                // Replaces the whole status object with a new one that sets only PrinterStatus, so
                // any other members of the previous status are not carried over.
                Device.CompositeStatusVm = new CompositeStatusVm
                {
                    PrinterStatus = value
                };
                DidChangeValue("Status");
            }
        }

        [Export("Icon")]
        public NSImage Icon
        {
            get
            {
                // Uses the field directly and decodes a fresh NSImage from the stream on every
                // read.
                if (_device.DeviceConnectionIcon != null)
                {
                    // Rewinds first, because a previous read leaves the stream positioned at its
                    // end and a second decode would otherwise find no data.
                    _device.DeviceConnectionIcon.Seek(0, System.IO.SeekOrigin.Begin);
                    return NSImage.FromStream(_device.DeviceConnectionIcon);
                }
                return null;
            }
        }

        /// <summary>
        /// A plain auto-property without Export, so it raises no key-value notifications.
        /// </summary>
        public bool IsPAASCard { get; set; } = false;


        public PickerDeviceModel() : base()
        {
        }

        public PickerDeviceModel(PickerDeviceVm device) : base()
        {
            _device = device;
            // A failure while building the image is logged and swallowed, so the model stays
            // usable with DeviceImage left null.
            try
            {
                if (!String.IsNullOrEmpty(device.DeviceImageSmall))
                {
                    // Assigned through the property setter, so the change notifications fire even
                    // during construction.
                    DeviceImage = new NSImage(device.DeviceImageSmall);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("PickerDeviceModel exception. Failed to create an NSImage from " +
                                  device.DeviceImageSmall);
                Console.WriteLine(e.Message);
            }
        }
    }
}
