// Stands in for Xamarin.Mac (ImageCaptureCore): the browser for local scanners. This machine
// has no Image Capture service, so a browser that starts finds no devices.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace ImageCaptureCore
{
	[Flags]
	public enum ICBrowsedDeviceType : ulong { Camera = 1, Scanner = 2, Local = 0x100, Shared = 0x200, Bonjour = 0x400, Bluetooth = 0x800, Remote = 0xFE00 }

	public enum ICScannerFunctionalUnitType : ulong { Flatbed = 0, PositiveTransparency = 1, NegativeTransparency = 2, DocumentFeeder = 3 }

	public enum ICScannerDocumentType : ulong { Default = 0, A4 = 1, B5 = 2, USLetter = 3, USLegal = 4, A5 = 5, A = 21, FourR = 44, FiveR = 45 }

	public enum ICScannerTransferMode : ulong { FileBased = 0, MemoryBased = 1 }

	public enum ICScannerPixelDataType : ulong { BW = 0, Gray = 1, RGB = 2, Palette = 3, Cmy = 4, Cmyk = 5 }

	public enum ICScannerBitDepth : ulong { Bits1 = 1, Bits8 = 8, Bits16 = 16 }

	public enum ICScannerMeasurementUnit : ulong { Inches = 0, Centimeters = 1, Picas = 2, Points = 3 }

	public interface IICDeviceBrowserDelegate
	{
		void DidAddDevice (ICDeviceBrowser browser, ICDevice device, bool moreComing);
		void DidRemoveDevice (ICDeviceBrowser browser, ICDevice device, bool moreGoing);
	}

	public class ICDeviceBrowser : NSObject
	{
		readonly List<ICDevice> devices = new List<ICDevice> ();

		public virtual IICDeviceBrowserDelegate Delegate { get; set; }
		public virtual ICBrowsedDeviceType BrowsedDeviceTypeMask { get; set; }
		public virtual bool Browsing { get; private set; }
		public virtual ICDevice [] Devices => devices.ToArray ();

		public virtual void Start () => Browsing = true;

		public virtual void Stop () => Browsing = false;
	}

	public class ICDevice : NSObject
	{
		public virtual string Name { get; protected set; }
		public virtual string Uuid { get; protected set; }
		public virtual string TransportType { get; protected set; }
		public virtual bool HasOpenSession { get; protected set; }
		public virtual bool IsRemote { get; protected set; }
		public virtual bool IsShared { get; protected set; }
		public virtual ICDeviceDelegate Delegate { get; set; }
		/// <summary>
		/// Calls DidOpenSession at once with no error and HasOpenSession stays false, while the
		/// framework opens the session asynchronously and reports it later.
		/// </summary>
		public virtual void RequestOpenSession () => Delegate?.DidOpenSession (this, null);
		public virtual void RequestCloseSession () => Delegate?.DidCloseSession (this, null);
	}

	public class ICDeviceDelegate : NSObject
	{
		public virtual void DidRemoveDevice (ICDevice device) { }
		public virtual void DidOpenSession (ICDevice device, NSError error) { }
		public virtual void DidCloseSession (ICDevice device, NSError error) { }
		public virtual void DidBecomeReady (ICDevice device) { }
		public virtual void DidChangeName (ICDevice device) { }
		public virtual void DidEncounterError (ICDevice device, NSError error) { }
		public virtual void DidReceiveButtonPress (ICDevice device, NSString buttonType) { }
		public virtual void DidReceiveCustomNotification (ICDevice device, NSDictionary<NSString, NSObject> notification, NSData data) { }
		public virtual void DidReceiveStatusInformation (ICDevice device, NSDictionary<NSString, NSObject> status) { }
	}

	public class ICScannerDeviceDelegate : ICDeviceDelegate
	{
		public virtual void DidBecomeAvailable (ICScannerDevice scanner) { }
		public virtual void DidSelectFunctionalUnit (ICScannerDevice scanner, ICScannerFunctionalUnit functionalUnit, NSError error) { }
		public virtual void DidScanToUrl (ICScannerDevice scanner, NSUrl url) { }
		public virtual void DidScanToUrl (ICScannerDevice scanner, NSUrl url, NSData data) { }
		public virtual void DidScanToBandData (ICScannerDevice scanner, ICScannerBandData data) { }
		public virtual void DidCompleteOverviewScan (ICScannerDevice scanner, NSError error) { }
		public virtual void DidCompleteScan (ICScannerDevice scanner, NSError error) { }
	}

	public class ICScannerDevice : ICDevice
	{
		public virtual NSNumber [] AvailableFunctionalUnitTypes { get; protected set; } = Array.Empty<NSNumber> ();
		public virtual ICScannerFunctionalUnit SelectedFunctionalUnit { get; protected set; }
		public virtual ICScannerTransferMode TransferMode { get; set; }
		public virtual NSUrl DownloadsDirectory { get; set; }
		public virtual string DocumentName { get; set; }
		public virtual NSString DocumentUti { get; set; }
		public virtual nuint MaxMemoryBandSize { get; set; }
		public virtual void RequestSelectFunctionalUnit (ICScannerFunctionalUnitType type) => (Delegate as ICScannerDeviceDelegate)?.DidSelectFunctionalUnit (this, SelectedFunctionalUnit, null);
		public virtual void RequestOverviewScan () => (Delegate as ICScannerDeviceDelegate)?.DidCompleteOverviewScan (this, null);
		/// <summary>
		/// Reports a finished scan at once with no error, yet nothing is scanned: no file, URL or
		/// band data is delivered, unlike a real scanner.
		/// </summary>
		public virtual void RequestScan () => (Delegate as ICScannerDeviceDelegate)?.DidCompleteScan (this, null);
		/// <summary>
		/// Empty here: there is never a scan to cancel.
		/// </summary>
		public virtual void CancelScan () { }
	}

	public class ICScannerFunctionalUnit : NSObject
	{
		public virtual ICScannerFunctionalUnitType Type { get; protected set; }
		public virtual ICScannerPixelDataType PixelDataType { get; set; }
		public virtual ICScannerBitDepth BitDepth { get; set; }
		public virtual NSIndexSet SupportedResolutions { get; protected set; } = new NSIndexSet ();
		public virtual nuint Resolution { get; set; }
		public virtual nuint OverviewResolution { get; set; }
		public virtual CGImage OverviewImage { get; protected set; }
		public virtual bool CanPerformOverviewScan { get; protected set; }
		public virtual bool ScanInProgress { get; protected set; }
		public virtual bool OverviewScanInProgress { get; protected set; }
		public virtual CGRect ScanArea { get; set; }
		public virtual CGSize PhysicalSize { get; protected set; }
		public virtual ICScannerMeasurementUnit MeasurementUnit { get; set; }
	}

	public class ICScannerFunctionalUnitFlatbed : ICScannerFunctionalUnit
	{
		public virtual NSIndexSet SupportedDocumentTypes { get; protected set; } = new NSIndexSet ();
		public virtual ICScannerDocumentType DocumentType { get; set; }
	}

	public class ICScannerFunctionalUnitDocumentFeeder : ICScannerFunctionalUnit
	{
		public virtual NSIndexSet SupportedDocumentTypes { get; protected set; } = new NSIndexSet ();
		public virtual ICScannerDocumentType DocumentType { get; set; }
		public virtual bool DuplexScanningEnabled { get; set; }
		public virtual bool SupportsDuplexScanning { get; protected set; }
		public virtual bool DocumentLoaded { get; protected set; }
	}

	public class ICScannerBandData : NSObject
	{
		public virtual nuint FullImageWidth { get; protected set; }
		public virtual nuint FullImageHeight { get; protected set; }
		public virtual nuint DataStartRow { get; protected set; }
		public virtual nuint DataNumRows { get; protected set; }
		public virtual nuint DataSize { get; protected set; }
		public virtual NSData DataBuffer { get; protected set; }
		public virtual nuint BytesPerRow { get; protected set; }
	}
}
