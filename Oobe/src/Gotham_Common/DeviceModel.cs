/*
 * Wraps a DeviceVm so AppKit can bind to device data through key-value observing. Most properties
 * read straight through to the wrapped view model or to its DeviceModel cast to
 * DeviceDataContract. Each setter brackets its write with WillChangeValue/DidChangeValue so bound
 * views refresh. The two images and the fax, email, folder and alert flags are held only in this
 * object. The DeviceVm constructor must be used before any device-backed property is read, since
 * the parameterless one leaves _device null.
 */
using System;
using System.IO;
using Foundation;
using AppKit;
using System.ComponentModel;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.DeviceSvcs.Definitions;

namespace Gotham_Common
{
	[Register("DeviceModel")]
    public class DeviceModel : NSObject
    {
		/// <summary>
		/// The wrapped view model that every device-backed property reads and writes; it is null
		/// after the parameterless constructor.
		/// </summary>
		private DeviceVm _device;
		/// <summary>
		/// This field and the ones below live only here, so their setters never touch _device.
		/// </summary>
		private NSImage _deviceImageSmall;
		private NSImage _deviceImageLarge;
		private bool _isFaxSetup;
		private bool _hasEmailProfiles;
		private bool _hasFolderProfiles;
		private bool _hasAlerts;

        public DeviceVm Device => _device;
        
		[Export("DisplayName")]
		public string DisplayName
        {
			get { 
				// An empty or null display name falls back to the model name, so a device whose
				// DisplayName is "" shows its ModelName instead.
				if(String.IsNullOrEmpty(_device.DisplayName))
				{
					return _device.ModelName;
				}
				return _device.DisplayName;
			}
			set
			{
				WillChangeValue("DisplayName");
				_device.Name = value;
				DidChangeValue("DisplayName");
			}
        }

		[Export("ModelName")]
		public string ModelName
		{
			get { 
				return _device.ModelName;
			}
			set
			{
				// The cast to DeviceDataContract throws InvalidCastException if DeviceModel holds
				// some other implementation; the same applies to every cast below.
				WillChangeValue("ModelName");
				((DeviceDataContract)_device.DeviceModel).ModelName = value;
				DidChangeValue("ModelName");
			}
		}

		[Export("Address")]
        public string Address
        {
			get { return _device.Address; }
			set
			{
				WillChangeValue("Address");
				_device.Address = value;
				DidChangeValue("Address");
			}
        }

		[Export("ePrintAddress")]
		public string ePrintAddress
		{
			get { 
				// The cloud id is shown only while registered; otherwise this fixed text is
				// returned, so this value depends on IsActivated.
				if(IsActivated == true)
				{
					return _device.DeviceModel.PrinterCloudId;
				}
				return "Device Not Activated";
			}
			set
			{
				WillChangeValue("ePrintAddress");
				_device.DeviceModel.PrinterCloudId = value;
				DidChangeValue("ePrintAddress");
			}
		}

		[Export("ProductNumber")]
		public string ProductNumber
		{
			get
			{
				return ((DeviceDataContract)_device.DeviceModel).ProductNumber;
			}
			set
			{
				WillChangeValue("ProductNumber");
				((DeviceDataContract)_device.DeviceModel).ProductNumber = value;
				DidChangeValue("ProductNumber");
			}
		}

		[Export("SerialNumber")]
		public string SerialNumber
		{
			get
			{
				return ((DeviceDataContract)_device.DeviceModel).SerialNumber;
			}
			set
			{
				WillChangeValue("SerialNumber");
				((DeviceDataContract)_device.DeviceModel).SerialNumber = value;
				DidChangeValue("SerialNumber");
			}
		}

		[Export("ServiceId")]
		public string ServiceId
		{
			get
			{
				return ((DeviceDataContract)_device.DeviceModel).ServiceId;

			}
			set
			{
				WillChangeValue("ServiceId");
				((DeviceDataContract)_device.DeviceModel).ServiceId = value;
				DidChangeValue("ServiceId");
			}
		}

		[Export("FirmwareVersion")]
		public string FirmwareVersion
		{
			get
			{
				return ((DeviceDataContract)_device.DeviceModel).FirmwareVersion;
			}
			set
			{
				WillChangeValue("FirmwareVersion");
				((DeviceDataContract)_device.DeviceModel).FirmwareVersion = value;
				DidChangeValue("FirmwareVersion");
			}
		}


		[Export("DeviceImageSmall")]
		public NSImage DeviceImageSmall
		{
			get { 
				return _deviceImageSmall;
			}
			set {
				WillChangeValue("DeviceImageSmall");
				_deviceImageSmall = value;
				DidChangeValue("DeviceImageSmall");
			}
		}



		[Export("DeviceImageLarge")]
		public NSImage DeviceImageLarge
		{
			get
			{
				return _deviceImageLarge;
			}
			set
			{
				WillChangeValue("DeviceImageLarge");
				_deviceImageLarge = value;
				DidChangeValue("DeviceImageLarge");
			}
		}

		[Export("IsActivated")]
		public bool IsActivated
		{
			get
			{
				// Only the Registered state reads as true; every other registration state reads as
				// false.
				return ((DeviceDataContract)_device.DeviceModel).EPrintRegistrationState == EPrintRegistrationState.Registered;
			}
			set
			{
				WillChangeValue("IsActivated");
				// ePrintAddress observers are notified too, because that getter changes its result
				// with the registration state.
				WillChangeValue("ePrintAddress");
				((DeviceDataContract)_device.DeviceModel).EPrintRegistrationState = value == true ? EPrintRegistrationState.Registered : EPrintRegistrationState.Deregistered;
				DidChangeValue("IsActivated");
				DidChangeValue("ePrintAddress");
			}
		}

		[Export("ePrintEnabled")]
		public bool ePrintEnabled
		{
			get
			{
				// Only Enabled counts as true, and setting false stores Disabled.
				return _device.DeviceModel.EPrintSupportState == SupportState.Enabled;
			}
			set
			{
				WillChangeValue("ePrintEnabled");
				_device.DeviceModel.EPrintSupportState = value == true ? SupportState.Enabled : SupportState.Disabled;
				DidChangeValue("ePrintEnabled");
			}
		}

		[Export("IsFaxSetup")]
		public bool IsFaxSetup
		{
			get
			{ 
				return _isFaxSetup;
			}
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
			get { 
				return _hasEmailProfiles; 
			}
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
            get
            {
                return _hasFolderProfiles;
            }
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
			get
			{
				return _hasAlerts;
			}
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
			get
			{
				return ((DeviceDataContract)_device.DeviceModel).IsScanSupported;
			}
			set
			{
				WillChangeValue("IsScanSupported");
				((DeviceDataContract)_device.DeviceModel).IsScanSupported = value;
				DidChangeValue("IsScanSupported");
			}
		}

		[Export("IsOnline")]
        public bool IsOnline
        {
			get
			{
				return _device.IsOnline;
			}
			set
			{
				WillChangeValue("IsOnline");
                // Icon observers are notified alongside IsOnline, so bound views re-read the
                // connection image.
                WillChangeValue("Icon");
                _device.IsOnline = value;
				DidChangeValue("IsOnline");
                DidChangeValue("Icon");
            }
        }

		[Export("Status")]
		public StatusType Status
		{
			get
			{
				return _device.CompositeStatusVm.PrinterStatus;
			}
			set
			{
				WillChangeValue("Status");
				// The whole composite status is replaced by a new one that carries only
				// PrinterStatus, so other members of the previous object are not kept.
				_device.CompositeStatusVm = new CompositeStatusVm
				{
					PrinterStatus = value,
				};
				DidChangeValue("Status");
			}
		}

		[Export("Icon")]
		public NSImage Icon
		{
			get
			{
				// The shared stream is rewound first, because a previous read leaves it at its end
				// and FromStream reads from the current position.
				_device.DeviceConnectionIcon.Seek(0, SeekOrigin.Begin);
				return NSImage.FromStream(_device.DeviceConnectionIcon);
			}
		}

        /// <summary>
        /// Leaves _device null, so only the locally held properties can be used until a device is
        /// supplied.
        /// </summary>
        public DeviceModel()
        {
		}

		public DeviceModel(DeviceVm device)
        {
			_device = device;
            try
            {
				// Each image is built only from a non-empty string; a null or empty value leaves
				// that image null. Assigning through the property setters also raises change
				// notifications.
				if (!String.IsNullOrEmpty(device.DeviceImageSmall))
				{
					DeviceImageSmall = new NSImage(device.DeviceImageSmall);
				}
				if (!String.IsNullOrEmpty(device.DeviceImageLarge))
				{
					DeviceImageLarge = new NSImage(device.DeviceImageLarge);
				}
            }
            catch (Exception ex)
            {
                // A failure while creating either image is written to the console and swallowed.
                // The model stays usable, but if the small image throws, the large one is never
                // attempted.
                Console.WriteLine(ex.Message);
            }
		}

	}
}
