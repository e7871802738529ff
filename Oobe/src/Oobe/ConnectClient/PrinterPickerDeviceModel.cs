/*
 * Wraps one OobeDeviceVm in an NSObject so that Cocoa bindings can show it under exported key
 * names. The getters read through to the wrapped device, replacing empty values: DisplayName falls
 * back to ModelName, and ModelName and Address fall back to "". The setters write to the device
 * between WillChangeValue and DidChangeValue so observers update. The image is loaded once, in the
 * device constructor, from a file path or a stream.
 */
using System;

using Foundation;
using AppKit;
using IXVEVO.ExtensionsVm.OobeSetup;
using IXVEVO.ExtensionsVm.OobeSetup.Abstractions;
using CoreGraphics;

namespace Oobe.ConnectClient
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name.
    /// </summary>
    [Register("PrinterPickerDeviceModel")]
    public class PrinterPickerDeviceModel : NSObject
    {
        private bool isCurrentDevice = false;
        private OobeDeviceVm _device = null;
        private NSImage _deviceImage;

        public PrinterPickerDeviceModel()
        {
        }

        /// <summary>
        /// The small-image path wins whenever it is non-empty; otherwise the stream is rewound to
        /// position 0, so it is read from the start even if it was read before. Any load failure is
        /// written to the console and leaves DeviceImage null.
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
                    device.DevImageSourceStream.Seek(0, System.IO.SeekOrigin.Begin);
                    DeviceImage = NSImage.FromStream(device.DevImageSourceStream);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("PrinterPickerDeviceModel exception. Failed to create an NSImage from " + device.DeviceImageSmall);
                Console.WriteLine(e.Message);
            }
        }

        public OobeDeviceVm Device
        {
            get { return _device; }
        }

        /// <summary>
        /// Stored in this wrapper, not in the device, so each wrapper instance keeps its own flag.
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
            get {
                // With DisplayName empty and ModelName "LaserJet", the result is "LaserJet"; with
                // both empty, the result is "".
                if (String.IsNullOrEmpty(Device.DisplayName))
                    return ModelName;
                
                return Device.DisplayName;
            }
            set
            {
                WillChangeValue("DisplayName");
                // Writing null or "" makes the getter fall back to ModelName again.
                Device.DisplayName = value;
                DidChangeValue("DisplayName");
            }
        }

        [Export("ModelName")]
        public string ModelName
        {
            get {
                if (String.IsNullOrEmpty(Device.ModelName))
                    return "";
                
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
            get {
                if (String.IsNullOrEmpty(Device.IpAddress))
                    return "";
                
                return Device.IpAddress;
            }
            set
            {
                WillChangeValue("Address");
                Device.IpAddress = value;
                DidChangeValue("Address");
            }
        }

        [Export("DeviceImage")]
        public NSImage DeviceImage
        {
            get { return _deviceImage; }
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
            get { return Device.IsOnline; } 
            set
            {
                WillChangeValue("IsOnline");
                // Also announces a change to the "Icon" key, so anything bound to that key
                // re-reads it when the online state changes.
                WillChangeValue("Icon");
                Device.IsOnline = value;
                DidChangeValue("IsOnline");
                DidChangeValue("Icon");
            }
        }

        [Export("IsNetworkConnected")]
        public bool IsNetworkConnected
        {
            get { return Device.IsNetworkConnected; }
            set
            {
                WillChangeValue("IsNetworkConnected");
                Device.IsNetworkConnected = value;
                DidChangeValue("IsNetworkConnected");
            }
        }
    }
}
