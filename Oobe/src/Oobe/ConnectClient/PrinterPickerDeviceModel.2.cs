/*
 * Adapts a setup device record for Cocoa bindings. The exported properties read from the wrapped
 * OobeDeviceVm and write through to it, with key-value change notifications around each write. The
 * getters substitute fallbacks for missing text, and the constructor also loads the device's small
 * image.
 */
using System;
using System.IO;
using System.Linq;
using IXVEVO.ExtensionsVm.OobeSetup;
using Foundation;
using AppKit;

namespace Oobe.ConnectClient
{
	[Register("PrinterPickerDeviceModel")]
	public class PrinterPickerDeviceModel : NSObject
	{
		public OobeDeviceVm Device
		{
			get { return _device; }
		}

		/// <summary>
		/// Set only by the device constructor. The parameterless constructor leaves it null, and
		/// every device-backed property reads it without a null check.
		/// </summary>
		OobeDeviceVm _device;

		bool isCurrentDevice;

		/// <summary>
		/// Not exported, so only managed code sees it, but setting it still raises key-value change
		/// notifications.
		/// </summary>
		public bool IsCurrentDevice
		{
			get { return isCurrentDevice; }
			set
			{
				WillChangeValue("IsCurrentDevice");
				isCurrentDevice = value;
				DidChangeValue("IsCurrentDevice");
			}
		}

		[Export("DisplayName")]
		public string DisplayName
		{
			// Falls back to ModelName when the device has no display name, and ModelName falls
			// back to an empty string. A device with neither name therefore shows empty text.
			get
			{
                if (String.IsNullOrEmpty(Device.DisplayName))
				{
					return ModelName;
				}
				return Device.DisplayName;
			}
			set
			{
				WillChangeValue("DisplayName");
				Device.DisplayName = value;
				DidChangeValue("DisplayName");
			}
		}

		[Export("ModelName")]
		public string ModelName
		{
			get
			{
				if (String.IsNullOrEmpty(Device.ModelName))
				{
					return "";
				}
				return Device.ModelName;
			}
			set
			{
            	WillChangeValue("ModelName");
                Device.ModelName = value;
				DidChangeValue("ModelName");
			}
		}

		[Export("Address")]
		public string Address
		{
			// A missing IP address is shown as empty text rather than null.
			get
			{
				if (String.IsNullOrEmpty(Device.IpAddress))
				{
					return "";
				}
				return Device.IpAddress;
			}
			set
			{
				WillChangeValue("Address");
				Device.IpAddress = value;
				DidChangeValue("Address");
			}
		}

		NSImage _deviceImage;

		[Export("DeviceImage")]
		public NSImage DeviceImage
		{
			get
			{
				return _deviceImage;
			} 
			set
			{
                WillChangeValue("DeviceImage");
				_deviceImage = value;
				DidChangeValue("DeviceImage");
			}
		}

		[Export("IsOnline")]
		public bool IsOnline
		{
			get
			{
				return Device.IsOnline;
			}
			// Also announces a change to the Icon key, so any binding to an icon that depends on
			// online state refreshes with it.
			set
			{
				WillChangeValue("IsOnline");
				WillChangeValue("Icon");
				Device.IsOnline = value;
                DidChangeValue("IsOnline");
                DidChangeValue("Icon");
			}
		}

		[Export("IsNetworkConnected")]
		public bool IsNetworkConnected
		{
			get
			{
				return Device.IsNetworkConnected;
			}
			set
			{
				WillChangeValue("IsNetworkConnected");
				Device.IsNetworkConnected = value;
				DidChangeValue("IsNetworkConnected");
			}
		}

		/// <summary>
		/// Leaves Device unset, so the device-backed properties cannot be read on an instance
		/// created this way.
		/// </summary>
		public PrinterPickerDeviceModel()
		{
		}

		/// <summary>
		/// Prefers the image file named by DeviceImageSmall. Otherwise it rewinds the source stream
		/// to the start, so decoding reads the whole image whatever the stream's current position,
		/// and decodes it. Any failure is written to the console and leaves DeviceImage null.
		/// </summary>
		public PrinterPickerDeviceModel(OobeDeviceVm device)
		{
			_device = device;
			try
			{
                if (!String.IsNullOrEmpty(device.DeviceImageSmall))
				{
					DeviceImage = new NSImage(device.DeviceImageSmall);
				}
				else if (device.DevImageSourceStream != null)
				{
					device.DevImageSourceStream.Seek(0, SeekOrigin.Begin);
					DeviceImage = NSImage.FromStream(device.DevImageSourceStream);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("PrinterPickerDeviceModel exception. Failed to create an NSImage from " + device.DeviceImageSmall);
				Console.WriteLine(ex.Message);
			}
		}
	}
}
