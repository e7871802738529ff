using System;
using IXVEVO.CoreVm;
using IXVEVO.Jarvis.DeviceSvcs;


namespace IXVEVO.ExtensionsVm.OobeSetup.Abstractions
{
	/// <summary>
	/// Used in event raising when devices are added, changed, removed
	/// </summary>
	public class DeviceChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The type of change detected
		/// </summary>
		public enum ChangeType
		{
			/// <summary>
			/// Added and Removed describe presence; Changed means the device's details were
			/// updated.
			/// </summary>
			Added,
			Changed,
			Removed,
		}

		/// <summary>
		/// The type of change detected
		/// </summary>
		public ChangeType Type { get; set; }

		/// <summary>
		/// the device that changed
		/// </summary>
		public SmartAppDeviceDataContract Device { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="type">Which change</param>
		/// <param name="deviceInfo">The details on the device</param>
		public DeviceChangedEventArgs(ChangeType type, SmartAppDeviceDataContract deviceInfo = null)
		{
			this.Type = type;
			this.Device = deviceInfo;
		}
	}
}
