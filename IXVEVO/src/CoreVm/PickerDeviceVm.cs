/*
 * View model that adds picker-screen state to DeviceVm: whether the device is current, recent,
 * beaconing or remote-only, an icon stream, a primary-colour flag and the address text to show.
 * Instances are made only through GetNewDevice, because the constructor is private. The
 * constructor derives AddressString from the device's network state, and SetConnectionType can
 * later replace it. Each setter stores the value and raises PropertyChanged with the property
 * name, even when the value has not changed.
 */
namespace IXVEVO.CoreVm
{
	using IXVEVO.Jarvis.DeviceSvcs;
	using System.Linq;
	using IXVEVO.Jarvis.Discovery;
	using System.IO;
	using Jarvis.Logger;

	/// <summary>
	/// PickerDeviceVm additional properties for devices 
	/// </summary>
	public class PickerDeviceVm : DeviceVm
	{
		private bool _isCurrentDevice;
		private bool _isRecentDevice;
		private bool _isBeaconingDevice;
		private bool _isRemoteOnlyDevice;
		private string _addressString;
		private Stream _beaconingPrinterIcon;

		/// <summary>
		/// A public field, not a property, so assigning it raises no change notification.
		/// </summary>
		public SmartAppDeviceDataContract BeaconingPrinter;

		public Stream BeaconingPrinterIcon
		{
			get
			{
				return _beaconingPrinterIcon;
			}
			set
			{
				_beaconingPrinterIcon = value;
				OnPropertyChanged("BeaconingPrinterIcon");
			}
		}

		public bool IsCurrentDevice
		{
			get
			{
				return _isCurrentDevice;
			}
			set
			{
				_isCurrentDevice = value;
				OnPropertyChanged("IsCurrentDevice");
			}
		}

		public bool IsRecentDevice
		{
			get
			{
				return _isRecentDevice;
			}
			set
			{
				_isRecentDevice = value;
				OnPropertyChanged("IsRecentDevice");
			}
		}

		public bool IsBeaconingDevice
		{
			get
			{
				return _isBeaconingDevice;
			}
			set
			{
				_isBeaconingDevice = value;
				OnPropertyChanged("IsBeaconingDevice");
			}
		}

		public bool IsRemoteOnlyDevice
		{
			get
			{
				return _isRemoteOnlyDevice;
			}
			set
			{
				_isRemoteOnlyDevice = value;
				OnPropertyChanged("IsRemoteOnlyDevice");
			}
		}

		public string AddressString
		{
			get
			{
				return _addressString;
			}
			set
			{
				_addressString = value;
				OnPropertyChanged("AddressString");
			}
		}
		/// <summary>
		/// Fallback address for a network device without an IP. Field initializers run before the
		/// base constructor, so it is already set when the constructor body reads it.
		/// </summary>
		private string _remoteString = string.Empty;
		/// <summary>
		/// Creates a new picker device and sets its address string.
		/// </summary>
		/// <param name="device"></param>
		private PickerDeviceVm(SmartAppDeviceDataContract device,
			IDeviceManager deviceManager,
			IDeviceStatus printerStatus = null,
			IConnectionHelper connectionHelper = null,
			bool showWarningIfUnassociated = true,
			bool isBigPlus = false,
			bool isVirtualRoamCard = false,
			bool isPAASCard = false,
	        ILogHelper logHelper = null
			) : base(device, deviceManager, printerStatus, connectionHelper, showWarningIfUnassociated, isBigPlus, isVirtualRoamCard, isPAASCard, logHelper)
		{
			if (device != null)
			{
				if (device.IsNetworkConnected) // CRTP devices
				{
					if (!string.IsNullOrEmpty(device.IpAddress))
					{
						AddressString = device.IpAddress;
					}
					else
					{
						AddressString = _remoteString;
					}
				}
				else // USB devices
				{
					// Uses the port of the first system device only. An empty list gives null, and
					// the "USB" fallback below applies.
					string printerPort = device.Discovery.SystemDevices.Select(d => d.PrinterPort).FirstOrDefault();
					if (!string.IsNullOrEmpty(printerPort))
					{
						AddressString = printerPort;
					}
					else
					{
						AddressString = "USB";
					}
				}
			}
		}

		/// <summary>
		/// Shows the device as reached over USB, or over the network at its IP address.
		/// </summary>
		public void SetConnectionType(bool usb)
		{
			// Unlike the constructor, this only falls back when the IP is null. An empty IP string
			// is shown as it is.
			AddressString = usb ? "USB" : (DeviceModel?.IpAddress ?? _remoteString);
			// Also raises DeviceConnectionIcon, so anything bound to it is read again after the
			// address changes.
			RaisePropertyChanged(() => DeviceConnectionIcon);
		}

		/// <summary>
		/// Whether the tile is drawn in the primary colour (a device that can be used now).
		/// </summary>
		public bool IsPrimaryColor { get; private set; }

		/// <summary>
		/// The only way to change IsPrimaryColor from outside, since its setter is private. The
		/// notification is raised here because the auto-property does not raise one.
		/// </summary>
		public void SetPrimaryColor(bool primary)
		{
			IsPrimaryColor = primary;
			OnPropertyChanged("IsPrimaryColor");
		}

		/// <summary>
		/// Static factory method for client.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="deviceManager"></param>
		/// <returns></returns>
		public static PickerDeviceVm GetNewDevice(SmartAppDeviceDataContract device,
			IDeviceManager deviceManager,
			IDeviceStatus printerStatus = null,
			IConnectionHelper connectionHelper = null,
			bool showWarningIfUnassociated = true,
			bool isBigPlus = false,
			bool isVirtualRoamCard = false,
			bool isPAASCard = false,
		ILogHelper logHelper = null)
		{
			// Passes every argument through unchanged. The defaults here match the constructor's
			// defaults.
			return new PickerDeviceVm(device, deviceManager, printerStatus, connectionHelper, showWarningIfUnassociated, isBigPlus, isVirtualRoamCard, isPAASCard, logHelper);
		}
	}
}
