// Stands in for Xamarin.Mac: Core Image colours and filters, Image I/O, uniform type identifiers,
// Core Location, user notifications, StoreKit's review prompt and dispatch queues.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using SkiaSharp;

namespace CoreImage
{
	public class CIColor : NSObject
	{
		public CIColor (NSColor color) { Color = color; }
		public CIColor (CGColor color) { Color = NSColor.FromCGColor (color); }
		internal NSColor Color { get; }
		public nfloat Red => Color.RedComponent;
		public nfloat Green => Color.GreenComponent;
		public nfloat Blue => Color.BlueComponent;
		public nfloat Alpha => Color.AlphaComponent;
		public static CIColor FromRgb (nfloat r, nfloat g, nfloat b) => new CIColor (NSColor.FromRgb (r, g, b));
	}

	public class CIImage : NSObject
	{
		public CIImage (CGImage image) { CGImage = image; }
		public CGImage CGImage { get; }
		public CGRect Extent => CGImage == null ? CGRect.Empty : new CGRect (0, 0, CGImage.Width, CGImage.Height);
		public static CIImage FromCGImage (CGImage image) => new CIImage (image);
	}

	/// <summary>A filter keeps its name and parameters; its output is its input image.</summary>
	public class CIFilter : NSObject
	{
		readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject> ();

		CIFilter (string name) { Name = name; }

		/// <summary>
		/// Any non-null name gives a filter in this stub, while Core Image returns null for a name
		/// it does not know.
		/// </summary>
		public static CIFilter FromName (string name) => name == null ? null : new CIFilter (name);

		public string Name { get; }

		public NSObject this [NSString key] {
			get => values.TryGetValue (key, out var v) ? v : null;
			set => values [key] = value;
		}

		public override void SetValueForKey (NSObject value, NSString key) => values [key] = value;

		public override NSObject ValueForKey (NSString key) => key == "outputImage" ? OutputImage : this [key];

		public virtual void SetDefaults () { }

		public CIImage OutputImage => this [new NSString ("inputImage")] as CIImage;
	}
}

namespace ImageIO
{
	public static class CGImageProperties
	{
		public static readonly NSString PixelWidth = new NSString ("PixelWidth");
		public static readonly NSString PixelHeight = new NSString ("PixelHeight");
		public static readonly NSString DPIWidth = new NSString ("DPIWidth");
		public static readonly NSString DPIHeight = new NSString ("DPIHeight");
		public static readonly NSString Orientation = new NSString ("Orientation");
		public static readonly NSString ExifDictionary = new NSString ("{Exif}");
		public static readonly NSString ExifFocalPlaneXResolution = new NSString ("FocalPlaneXResolution");
		public static readonly NSString ExifFocalPlaneYResolution = new NSString ("FocalPlaneYResolution");
	}

	public class CGImageOptions
	{
		public bool ShouldCache { get; set; }
		public bool ShouldAllowFloat { get; set; }
	}

	public class CGImageThumbnailOptions : CGImageOptions
	{
		public int? MaxPixelSize { get; set; }
		public bool CreateThumbnailFromImageIfAbsent { get; set; }
		public bool CreateThumbnailFromImageAlways { get; set; }
		public bool CreateThumbnailWithTransform { get; set; }
	}

	public class CGImageDestinationOptions
	{
		public float? LossyCompressionQuality { get; set; }
		public CGColor DestinationBackgroundColor { get; set; }
		public NSDictionary Dictionary => LossyCompressionQuality.HasValue ? new NSDictionary (new NSString ("kCGImageDestinationLossyCompressionQuality"), new NSNumber (LossyCompressionQuality.Value)) : new NSDictionary ();
	}

	/// <summary>An image file's bytes; its properties give the pixel size from the header. An
	/// animated GIF's frames, their delays and its loop count are read through SkiaSharp.</summary>
	public class CGImageSource : IDisposable
	{
		static readonly NSString Gif = new NSString ("{GIF}");
		readonly byte [] bytes;
		readonly SKCodec codec;

		CGImageSource (byte [] bytes)
		{
			this.bytes = bytes;
			codec = SKCodec.Create (SKData.CreateCopy (bytes));
			if (codec?.EncodedFormat != SKEncodedImageFormat.Gif) {
				codec?.Dispose ();
				codec = null;
			}
		}

		public static CGImageSource FromData (NSData data) => data == null ? null : new CGImageSource (data.ToArray ());

		public static CGImageSource FromData (NSData data, CGImageOptions options) => FromData (data);

		public static CGImageSource FromUrl (NSUrl url) => FromData (NSData.FromUrl (url));

		public nint ImageCount => codec != null ? Math.Max (codec.FrameCount, 1) : bytes.Length > 0 ? 1 : 0;

		/// <summary>
		/// Only the pixel size and, for a GIF, the frame delay are returned; DPI, orientation and
		/// Exif entries that Image I/O would report are absent, and the dictionary argument is
		/// ignored.
		/// </summary>
		public NSDictionary CopyProperties (NSDictionary dict, int imageIndex)
		{
			var image = new NSImage (NSData.FromArray (bytes));
			var size = new NSDictionary (CGImageProperties.PixelWidth, new NSNumber ((double) image.Size.Width), CGImageProperties.PixelHeight, new NSNumber ((double) image.Size.Height));
			if (codec == null)
				return size;
			var delay = codec.FrameCount > imageIndex ? codec.FrameInfo [imageIndex].Duration / 1000.0 : 0;
			return new NSDictionary (CGImageProperties.PixelWidth, size [CGImageProperties.PixelWidth], CGImageProperties.PixelHeight, size [CGImageProperties.PixelHeight],
				Gif, new NSDictionary (new NSString ("DelayTime"), new NSNumber (delay)));
		}

		public NSDictionary CopyProperties (CGImageOptions options, int imageIndex) => CopyProperties ((NSDictionary) null, imageIndex);

		public CGImagePropertiesDictionary GetProperties (int index, CGImageOptions options = null) => new CGImagePropertiesDictionary (CopyProperties ((NSDictionary) null, index));

		/// <summary>The file's own properties: a GIF's loop count (0 for ever).</summary>
		public CGImagePropertiesDictionary GetProperties (CGImageOptions options) => codec == null ? GetProperties (0, options)
			: new CGImagePropertiesDictionary (new NSDictionary (Gif, new NSDictionary (new NSString ("LoopCount"), new NSNumber (Math.Max (codec.RepetitionCount, 0)))));

		/// <summary>
		/// The options are ignored, and for a file that is not a multi-frame GIF the index is
		/// ignored too, so any index gives the first image.
		/// </summary>
		public CGImage CreateImage (int index, CGImageOptions options)
		{
			if (codec == null || codec.FrameCount <= 1)
				return new NSImage (NSData.FromArray (bytes)).CGImage;
			using (var frame = new SKBitmap (codec.Info.WithColorType (SKColorType.Rgba8888)))
			using (var png = (codec.GetPixels (frame.Info, frame.GetPixels (), new SKCodecOptions (index)) == SKCodecResult.Success ? frame : null)?.Encode (SKEncodedImageFormat.Png, 100))
				return png == null ? null : new NSImage (NSData.FromArray (png.ToArray ())).CGImage;
		}

		public CGImage CreateThumbnail (int thumbnailIndex, CGImageThumbnailOptions options) => CreateImage (thumbnailIndex, options);

		public void Dispose () => codec?.Dispose ();
	}

	/// <summary>Writes the images added to it to the URL when closed, through NSBitmapImageRep.</summary>
	public class CGImageDestination : IDisposable
	{
		readonly NSUrl url;
		readonly List<CGImage> images = new List<CGImage> ();

		CGImageDestination (NSUrl url) { this.url = url; }

		/// <summary>
		/// The type identifier, image count and options are ignored: Close always writes JPEG,
		/// unlike Image I/O, which writes the requested type.
		/// </summary>
		public static CGImageDestination Create (NSUrl url, string typeIdentifier, int imageCount) => url == null ? null : new CGImageDestination (url);

		public static CGImageDestination Create (NSUrl url, string typeIdentifier, int imageCount, CGImageDestinationOptions options) => Create (url, typeIdentifier, imageCount);

		public void AddImage (CGImage image, NSDictionary properties = null) => images.Add (image);

		public void AddImage (CGImage image, CGImageDestinationOptions options) => images.Add (image);

		public void SetProperties (NSDictionary properties) { }

		/// <summary>
		/// Only the first added image is written, with any properties dropped, whereas Image I/O
		/// writes every added image.
		/// </summary>
		public bool Close ()
		{
			if (images.Count == 0)
				return false;
			var data = new NSBitmapImageRep (images [0]).RepresentationUsingTypeProperties (NSBitmapImageFileType.Jpeg);
			return data.Save (url.Path, true);
		}

		public void Dispose () { }
	}
}

namespace ImageIO
{
	/// <summary>The typed view of an image's properties that CGImageSource.GetProperties gives.</summary>
	public class CGImagePropertiesDictionary
	{
		public CGImagePropertiesDictionary (NSDictionary dictionary) { Dictionary = dictionary ?? new NSDictionary (); }
		public NSDictionary Dictionary { get; }
		public int? PixelWidth => (Dictionary [ImageIO.CGImageProperties.PixelWidth] as NSNumber)?.Int32Value;
		public int? PixelHeight => (Dictionary [ImageIO.CGImageProperties.PixelHeight] as NSNumber)?.Int32Value;
	}
}

namespace MobileCoreServices
{
	public static class UTType
	{
		public static readonly NSString JPEG = new NSString ("public.jpeg");
		public static readonly NSString PNG = new NSString ("public.png");
		public static readonly NSString TIFF = new NSString ("public.tiff");
		public static readonly NSString PDF = new NSString ("com.adobe.pdf");
		public static readonly NSString Image = new NSString ("public.image");
		public static readonly NSString Text = new NSString ("public.text");
		public static readonly NSString FileURL = new NSString ("public.file-url");
	}
}

namespace CoreLocation
{
	public enum CLAuthorizationStatus { NotDetermined = 0, Restricted, Denied, Authorized, AuthorizedAlways = Authorized, AuthorizedWhenInUse }

	public interface ICLLocationManagerDelegate
	{
	}

	public class CLLocationManagerDelegate : NSObject, ICLLocationManagerDelegate
	{
		public virtual void AuthorizationChanged (CLLocationManager manager, CLAuthorizationStatus status) { }
		public virtual void Failed (CLLocationManager manager, NSError error) { }
	}

	/// <summary>No location service runs here: the status stays not determined.</summary>
	public class CLLocationManager : NSObject
	{
		public static CLAuthorizationStatus Status => CLAuthorizationStatus.NotDetermined;
		public static bool LocationServicesEnabled => false;
		public virtual CLAuthorizationStatus AuthorizationStatus => Status;
		public virtual ICLLocationManagerDelegate Delegate { get; set; }
		public virtual double DesiredAccuracy { get; set; }
		public event EventHandler<CLAuthorizationChangedEventArgs> AuthorizationChanged;
		public virtual void RequestAlwaysAuthorization () => Changed ();
		public virtual void RequestWhenInUseAuthorization () => Changed ();
		public virtual void StartUpdatingLocation () => (Delegate as CLLocationManagerDelegate)?.Failed (this, new NSError (new NSString ("kCLErrorDomain"), 1));
		public virtual void StopUpdatingLocation () { }

		void Changed ()
		{
			(Delegate as CLLocationManagerDelegate)?.AuthorizationChanged (this, Status);
			AuthorizationChanged?.Invoke (this, new CLAuthorizationChangedEventArgs (Status));
		}
	}

	public class CLAuthorizationChangedEventArgs : EventArgs
	{
		public CLAuthorizationChangedEventArgs (CLAuthorizationStatus status) { Status = status; }
		public CLAuthorizationStatus Status { get; }
	}
}

namespace UserNotifications
{
	[Flags]
	public enum UNAuthorizationOptions : ulong { None = 0, Badge = 1, Sound = 2, Alert = 4, CarPlay = 8, Provisional = 64 }

	[Flags]
	public enum UNNotificationPresentationOptions : ulong { None = 0, Badge = 1, Sound = 2, Alert = 4, List = 8, Banner = 16 }

	public enum UNAuthorizationStatus : long { NotDetermined = 0, Denied, Authorized, Provisional }

	public class UNNotificationContent : NSObject
	{
		public virtual string Title { get; set; } = string.Empty;
		public virtual string Body { get; set; } = string.Empty;
		public virtual NSDictionary UserInfo { get; set; } = new NSDictionary ();
	}

	public class UNMutableNotificationContent : UNNotificationContent
	{
	}

	public class UNNotificationRequest : NSObject
	{
		UNNotificationRequest (string identifier, UNNotificationContent content) { Identifier = identifier; Content = content; }
		/// <summary>
		/// The trigger is ignored, so a request is never scheduled for later as it is on the real
		/// center.
		/// </summary>
		public static UNNotificationRequest FromIdentifier (string identifier, UNNotificationContent content, NSObject trigger) => new UNNotificationRequest (identifier, content);
		public virtual string Identifier { get; }
		public virtual UNNotificationContent Content { get; }
	}

	public class UNNotification : NSObject
	{
		internal UNNotification (UNNotificationRequest request) { Request = request; }
		public virtual UNNotificationRequest Request { get; }
		public virtual NSDate Date { get; } = NSDate.Now;
	}

	public class UNNotificationResponse : NSObject
	{
		internal UNNotificationResponse (UNNotification notification) { Notification = notification; }
		public virtual UNNotification Notification { get; }
		public virtual string ActionIdentifier => "com.apple.UNNotificationDefaultActionIdentifier";
	}

	public interface IUNUserNotificationCenterDelegate
	{
	}

	public class UNUserNotificationCenterDelegate : NSObject, IUNUserNotificationCenterDelegate
	{
		public virtual void WillPresentNotification (UNUserNotificationCenter center, UNNotification notification, Action<UNNotificationPresentationOptions> completionHandler) => completionHandler (UNNotificationPresentationOptions.None);
		public virtual void DidReceiveNotificationResponse (UNUserNotificationCenter center, UNNotificationResponse response, Action completionHandler) => completionHandler ();
	}

	/// <summary>Local notifications: a request is delivered at once to the delegate's
	/// WillPresentNotification, as for an app in front. Authorization is granted.</summary>
	public class UNUserNotificationCenter : NSObject
	{
		public static UNUserNotificationCenter Current { get; } = new UNUserNotificationCenter ();

		public virtual IUNUserNotificationCenterDelegate Delegate { get; set; }

		readonly List<UNNotification> delivered = new List<UNNotification> ();

		public virtual void RequestAuthorization (UNAuthorizationOptions options, Action<bool, NSError> completionHandler) => completionHandler?.Invoke (true, null);

		public virtual void AddNotificationRequest (UNNotificationRequest request, Action<NSError> completionHandler)
		{
			var n = new UNNotification (request);
			lock (delivered)
				delivered.Add (n);
			completionHandler?.Invoke (null);
			(Delegate as UNUserNotificationCenterDelegate)?.WillPresentNotification (this, n, _ => { });
		}

		public virtual void GetDeliveredNotifications (Action<UNNotification []> completionHandler)
		{
			lock (delivered)
				completionHandler (delivered.ToArray ());
		}

		public virtual void RemoveAllDeliveredNotifications ()
		{
			lock (delivered)
				delivered.Clear ();
		}

		public virtual void RemoveAllPendingNotificationRequests () { }
	}
}

namespace StoreKit
{
	/// <summary>The App Store's rating prompt; there is no store here, so nothing is shown.</summary>
	public class SKStoreReviewController : NSObject
	{
		public static void RequestReview () { }
	}
}

namespace CoreFoundation
{
	public struct DispatchTime
	{
		/// <summary>
		/// Now is zero rather than the current clock. DispatchAfter therefore reads a
		/// DispatchTime's nanoseconds as a delay from the moment of the call: DispatchTime (Now,
		/// TimeSpan.FromSeconds (2)) holds 2,000,000,000 ns and runs after two seconds.
		/// </summary>
		public static readonly DispatchTime Now = new DispatchTime (0);
		public static readonly DispatchTime Forever = new DispatchTime (ulong.MaxValue);

		public DispatchTime (ulong nanoseconds) { Nanoseconds = nanoseconds; }
		public DispatchTime (DispatchTime when, long deltaNanoseconds) { Nanoseconds = when.Nanoseconds + (ulong) Math.Max (0, deltaNanoseconds); }
		public DispatchTime (DispatchTime when, TimeSpan delta) : this (when, delta.Ticks * 100) { }

		public ulong Nanoseconds { get; }
	}

	/// <summary>The main queue runs on the main thread; other queues on the thread pool.</summary>
	public class DispatchQueue : IDisposable
	{
		readonly bool main;

		DispatchQueue (bool main, string label) { this.main = main; Label = label; }

		public DispatchQueue (string label) : this (false, label) { }

		public static DispatchQueue MainQueue { get; } = new DispatchQueue (true, "com.apple.main-thread");

		/// <summary>
		/// The priority is ignored, and each call makes a new queue labelled "global" instead of
		/// returning one shared queue per priority.
		/// </summary>
		public static DispatchQueue GetGlobalQueue (DispatchQueuePriority priority) => new DispatchQueue (false, "global");

		public static DispatchQueue DefaultGlobalQueue => GetGlobalQueue (DispatchQueuePriority.Default);

		public string Label { get; }

		public void DispatchAsync (Action action)
		{
			if (main)
				MainThread.BeginInvoke (action);
			else
				Task.Run (action);
		}

		public void DispatchSync (Action action)
		{
			if (main)
				MainThread.Invoke (action);
			else
				action ();
		}

		public void DispatchAfter (DispatchTime when, Action action)
		{
			var delay = when.Nanoseconds == 0 ? TimeSpan.Zero : TimeSpan.FromTicks ((long) (when.Nanoseconds / 100));
			Task.Delay (delay).ContinueWith (_ => DispatchAsync (action));
		}

		public void Dispose () { }
	}

	public enum DispatchQueuePriority { High = 2, Default = 0, Low = -2, Background = short.MinValue }
}
