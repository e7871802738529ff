// Stands in for Xamarin.Mac (AppKit): alerts, the workspace, bezier paths, printing and sharing.
// An alert shows its texts in its window and answers its first button at once; the workspace hands
// addresses to the system's opener (xdg-open); printing runs its pages through the view with no
// print panel and no printer; sharing offers no services.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSAlert : NSObject
	{
		readonly List<NSButton> buttons = new List<NSButton> ();

		public NSAlert () { }
		public NSAlert (IntPtr handle) : base (handle) { }
		protected NSAlert (NSObjectFlag t) : base (t) { }

		public static NSAlert WithError (NSError error) => new NSAlert { MessageText = error.LocalizedDescription, InformativeText = error.LocalizedFailureReason ?? string.Empty };

		public virtual NSAlertStyle AlertStyle { get; set; }
		public virtual string MessageText { get; set; } = string.Empty;
		public virtual string InformativeText { get; set; } = string.Empty;
		public virtual NSImage Icon { get; set; }
		public virtual NSView AccessoryView { get; set; }
		public virtual bool ShowsHelp { get; set; }
		public virtual bool ShowsSuppressionButton { get; set; }
		public virtual NSButton SuppressionButton { get; } = new NSButton ();
		public virtual NSWindow Window { get; } = new NSWindow ();
		public virtual NSButton [] Buttons => buttons.ToArray ();

		public virtual NSButton AddButton (string title)
		{
			var b = new NSButton { Title = title, Tag = (nint) ((long) NSAlertButtonReturn.First + buttons.Count) };
			buttons.Add (b);
			return b;
		}

		/// <summary>Shows the alert's window (its message and informative text as labels) and answers as a
		/// user taking the default (first) button would: 1000, the first button's response, or 1000 (OK)
		/// when no button was added. The window is then ordered out and stays among the app's windows.</summary>
		public virtual nint RunModal ()
		{
			Window.ContentView = new NSView ();
			Window.ContentView.AddSubview (NSTextField.CreateLabel (MessageText));
			Window.ContentView.AddSubview (NSTextField.CreateLabel (InformativeText));
			Window.OrderFront (this);
			Window.OrderOut (this);
			return (nint) (long) NSAlertButtonReturn.First;
		}

		/// <summary>
		/// Does nothing here, unlike AppKit, which shows the alert as a sheet attached to the given
		/// window.
		/// </summary>
		public virtual void BeginSheet (NSWindow window) { }

		public virtual void BeginSheetForResponse (NSWindow window, Action<nint> onEnded) => onEnded?.Invoke (RunModal ());

		public virtual void BeginSheet (NSWindow window, Action<nint> handler) => handler?.Invoke (RunModal ());

		public virtual void Layout () { }
	}

	public class NSWorkspace : NSObject
	{
		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();

		public virtual NSNotificationCenter NotificationCenter { get; } = new NSNotificationCenter ();

		/// <summary>Hands the address to the system's opener, as the Mac's default handler would get it.</summary>
		public virtual bool OpenUrl (NSUrl url)
		{
			if (url == null)
				return false;
			return Launch ("xdg-open", url.IsFileUrl ? url.Path : url.AbsoluteString);
		}

		public virtual bool OpenFile (string fullPath) => Launch ("xdg-open", fullPath);

		/// <summary>
		/// The application name is ignored in this stub, so the file goes to the system's default
		/// opener. AppKit opens it with the named application.
		/// </summary>
		public virtual bool OpenFile (string fullPath, string appName) => OpenFile (fullPath);

		public virtual bool SelectFile (string fullPath, string rootFullPath) => Launch ("xdg-open", System.IO.Path.GetDirectoryName (fullPath) ?? rootFullPath);

		public virtual bool LaunchApplication (string appName) => Launch (appName, null);

		static bool Launch (string program, string argument)
		{
			try {
				var info = new ProcessStartInfo (program) { UseShellExecute = false };
				if (argument != null)
					info.ArgumentList.Add (argument);
				using (Process.Start (info))
					return true;
			} catch (Exception e) {
				Console.Error.WriteLine ($"NSWorkspace: could not run {program}: {e.Message}");
				return false;
			}
		}

		/// <summary>
		/// Always null in this stub. AppKit returns the path of the named application when it finds
		/// one.
		/// </summary>
		public virtual string FullPathForApplication (string appName) => null;

		public virtual NSImage IconForFile (string fullPath) => new NSImage ();

		/// <summary>
		/// Lists only the current process, unlike AppKit, which lists every running application.
		/// </summary>
		public virtual NSRunningApplication [] RunningApplications => new [] { NSRunningApplication.CurrentApplication };
	}

	public class NSRunningApplication : NSObject
	{
		public static NSRunningApplication CurrentApplication { get; } = new NSRunningApplication ();
		public virtual string LocalizedName => NSBundle.MainBundle.BundleIdentifier;
		public virtual string BundleIdentifier => NSBundle.MainBundle.BundleIdentifier;
		public virtual int ProcessIdentifier => Environment.ProcessId;
		public virtual bool Activate (NSApplicationActivationOptions options) => true;
		public static NSRunningApplication [] GetRunningApplications (string bundleIdentifier) => bundleIdentifier == NSBundle.MainBundle.BundleIdentifier ? new [] { CurrentApplication } : Array.Empty<NSRunningApplication> ();
	}

	[Flags]
	public enum NSApplicationActivationOptions : ulong { Default = 0, ActivateAllWindows = 1, ActivateIgnoringOtherWindows = 2 }

	public class NSBezierPath : NSObject
	{
		readonly CGPath path = new CGPath ();

		public NSBezierPath () { }

		public static NSBezierPath FromRect (CGRect rect) { var p = new NSBezierPath (); p.AppendPathWithRect (rect); return p; }
		/// <summary>
		/// The corner radii are ignored and a plain rectangle results. AppKit rounds the corners.
		/// </summary>
		public static NSBezierPath FromRoundedRect (CGRect rect, nfloat xRadius, nfloat yRadius) => FromRect (rect);
		/// <summary>
		/// Gives the rectangle itself, not an oval inscribed in it as in AppKit.
		/// </summary>
		public static NSBezierPath FromOvalInRect (CGRect rect) => FromRect (rect);

		public virtual nfloat LineWidth { get; set; } = 1;
		public virtual NSLineCapStyle LineCapStyle { get; set; }
		public virtual NSLineJoinStyle LineJoinStyle { get; set; }
		public virtual CGRect Bounds => path.BoundingBox;
		public virtual CGRect ControlPointBounds => path.BoundingBox;
		public virtual bool IsEmpty => path.IsEmpty;
		public virtual CGPoint CurrentPoint => path.CurrentPoint;
		public virtual nint ElementCount => path.Elements.Count;

		public virtual void MoveTo (CGPoint point) => path.MoveToPoint (point);
		public virtual void LineTo (CGPoint point) => path.AddLineToPoint (point);
		public virtual void CurveTo (CGPoint endPoint, CGPoint controlPoint1, CGPoint controlPoint2) => path.AddCurveToPoint (controlPoint1, controlPoint2, endPoint);
		public virtual void RelativeMoveTo (CGPoint point) => path.MoveToPoint (new CGPoint (CurrentPoint.X + point.X, CurrentPoint.Y + point.Y));
		public virtual void RelativeLineTo (CGPoint point) => path.AddLineToPoint (new CGPoint (CurrentPoint.X + point.X, CurrentPoint.Y + point.Y));
		public virtual void ClosePath () => path.CloseSubpath ();
		public virtual void AppendPathWithRect (CGRect rect) => path.AddRect (rect);
		/// <summary>
		/// Appends a plain rectangle and ignores both radii, unlike AppKit.
		/// </summary>
		public virtual void AppendPathWithRoundedRect (CGRect rect, nfloat xRadius, nfloat yRadius) => path.AddRect (rect);
		public virtual void AppendPathWithOvalInRect (CGRect rect) => path.AddEllipseInRect (rect);
		public virtual void AppendPath (NSBezierPath other) => path.AddPath (other.path);
		public virtual void AppendPathWithArc (CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle) => path.AddArc (center.X, center.Y, radius, startAngle * (nfloat) (Math.PI / 180), endAngle * (nfloat) (Math.PI / 180), false);
		/// <summary>
		/// Tests only the bounding box. AppKit tests whether the point lies inside the path itself.
		/// </summary>
		public virtual bool Contains (CGPoint point) => Bounds.Contains (point);
		/// <summary>
		/// Leaves the path unchanged. AppKit applies the transform to every point of the path.
		/// </summary>
		public virtual void TransformUsingAffineTransform (NSAffineTransform transform) { }

		public virtual NSBezierPathElement ElementAt (nint index, out CGPoint [] points)
		{
			var e = path.Elements [(int) index];
			points = new [] { e.Point1, e.Point2, e.Point3 };
			switch (e.Type) {
			case CGPathElementType.MoveToPoint: return NSBezierPathElement.MoveTo;
			case CGPathElementType.AddLineToPoint: return NSBezierPathElement.LineTo;
			case CGPathElementType.CloseSubpath: return NSBezierPathElement.ClosePath;
			default: return NSBezierPathElement.CurveTo;
			}
		}

		/// <summary>
		/// These drawing calls draw nothing in this stub. AppKit paints into or clips the current
		/// graphics context.
		/// </summary>
		public virtual void Fill () { }
		public virtual void Stroke () { }
		public virtual void AddClip () { }
		public virtual void SetClip () { }
		public static void FillRect (CGRect rect) { }
		public static void StrokeRect (CGRect rect) { }
		public static void StrokeLine (CGPoint point1, CGPoint point2) { }

		public CGPath ToCGPath () => new CGPath (path);
	}

	public enum NSLineCapStyle : ulong { Butt, Round, Square }

	public enum NSLineJoinStyle : ulong { Miter, Round, Bevel }

	public class NSPrinter : NSObject
	{
		NSPrinter (string name) { Name = name; }
		public static NSPrinter PrinterWithName (string name) => string.IsNullOrEmpty (name) ? null : new NSPrinter (name);
		/// <summary>
		/// Always empty here, unlike AppKit, which lists the printers installed on the system.
		/// </summary>
		public static string [] PrinterNames => Array.Empty<string> ();
		public virtual string Name { get; }
		public virtual string Type => "Generic";
	}

	public enum NSPrintingPaginationMode : ulong { Auto, Fit, Clip }

	public class NSPrintInfo : NSObject
	{
		public static NSPrintInfo SharedPrintInfo { get; set; } = new NSPrintInfo ();

		public NSPrintInfo () { }
		public NSPrintInfo (NSDictionary attributes) { Dictionary = new NSMutableDictionary (attributes); }

		public virtual NSPrinter Printer { get; set; }
		public virtual NSPrintingOrientation Orientation { get; set; }
		public virtual CGSize PaperSize { get; set; } = new CGSize (612, 792);
		public virtual string PaperName { get; set; } = "na-letter";
		public virtual nfloat TopMargin { get; set; } = 36;
		public virtual nfloat BottomMargin { get; set; } = 36;
		public virtual nfloat LeftMargin { get; set; } = 18;
		public virtual nfloat RightMargin { get; set; } = 18;
		public virtual bool HorizontallyCentered { get; set; }
		public virtual bool VerticallyCentered { get; set; }
		public virtual NSPrintingPaginationMode HorizontalPagination { get; set; }
		public virtual NSPrintingPaginationMode VerticalPagination { get; set; }
		public virtual nfloat ScalingFactor { get; set; } = 1;
		public virtual NSMutableDictionary Dictionary { get; } = new NSMutableDictionary { ["NSCopies"] = new NSNumber (1) };
		public virtual NSMutableDictionary PrintSettings { get; } = new NSMutableDictionary ();
		public virtual CGRect ImageablePageBounds => new CGRect (LeftMargin, BottomMargin, PaperSize.Width - LeftMargin - RightMargin, PaperSize.Height - TopMargin - BottomMargin);
		public virtual void SetUpPrintOperationDefaultValues () { }

		PrintCore.PMPrintSettings printSettings;

		public virtual PrintCore.PMPrintSettings GetPrintSettings () => printSettings ??= new PrintCore.PMPrintSettings ();

		/// <summary>Copies the print settings' copies and duplex into the print settings dictionary,
		/// and the copies into the print info's own (NSCopies).</summary>
		public virtual void UpdateFromPMPrintSettings ()
		{
			var ps = GetPrintSettings ();
			PrintSettings ["com_apple_print_PrintSettings_PMCopies"] = new NSNumber (ps.Copies);
			PrintSettings ["com_apple_print_PrintSettings_PMDuplexing"] = new NSNumber ((uint) ps.DuplexMode);
			Dictionary ["NSCopies"] = new NSNumber (ps.Copies);
		}
		/// <summary>
		/// Only the dictionary, printer, orientation, paper size and margins carry over. AppKit's
		/// copy keeps every setting, including paper name, scaling and pagination.
		/// </summary>
		public virtual NSObject Copy () => new NSPrintInfo (Dictionary) { Printer = Printer, Orientation = Orientation, PaperSize = PaperSize, TopMargin = TopMargin, BottomMargin = BottomMargin, LeftMargin = LeftMargin, RightMargin = RightMargin };
	}

	public interface INSPrintPanelAccessorizing
	{
		NSSet KeyPathsForValuesAffectingPreview ();
		NSDictionary [] LocalizedSummaryItems ();
	}

	public class NSPrintPanel : NSObject
	{
		readonly List<INSPrintPanelAccessorizing> accessories = new List<INSPrintPanelAccessorizing> ();
		public static NSPrintPanel PrintPanel => new NSPrintPanel ();
		public virtual NSPrintPanelOptions Options { get; set; }
		public virtual string JobStyleHint { get; set; }
		public virtual void AddAccessoryController (INSPrintPanelAccessorizing accessoryController) => accessories.Add (accessoryController);
		public virtual void RemoveAccessoryController (INSPrintPanelAccessorizing accessoryController) => accessories.Remove (accessoryController);
		public virtual INSPrintPanelAccessorizing [] AccessoryControllers => accessories.ToArray ();
		/// <summary>
		/// No panel is shown and OK is returned at once. AppKit waits for the user to confirm or
		/// cancel.
		/// </summary>
		public virtual nint RunModal () => (nint) (long) NSModalResponse.OK;
	}

	/// <summary>Runs a print job through its view: asks the view for its pages and lays each out
	/// (BeginPage / DrawRect / EndPage) while CurrentOperation is set. No printer is reached.</summary>
	public class NSPrintOperation : NSObject
	{
		[ThreadStatic] static NSPrintOperation current;

		NSPrintOperation (NSView view, NSPrintInfo printInfo)
		{
			View = view;
			PrintInfo = printInfo ?? NSPrintInfo.SharedPrintInfo;
		}

		public static NSPrintOperation FromView (NSView view, NSPrintInfo printInfo) => new NSPrintOperation (view, printInfo);

		public static NSPrintOperation FromView (NSView view) => new NSPrintOperation (view, null);

		public static NSPrintOperation CurrentOperation { get => current; set => current = value; }

		public virtual NSView View { get; }
		public virtual NSPrintInfo PrintInfo { get; set; }
		public virtual NSPrintPanel PrintPanel { get; set; } = new NSPrintPanel ();
		public virtual bool ShowsPrintPanel { get; set; } = true;
		public virtual bool ShowsProgressPanel { get; set; } = true;
		public virtual bool CanSpawnSeparateThread { get; set; }
		public virtual string JobTitle { get; set; }
		public virtual nint CurrentPage { get; private set; }
		public virtual NSPrintingPageOrder PageOrder { get; set; }

		public virtual bool RunOperation ()
		{
			var previous = current;
			current = this;
			try {
				var range = new NSRange (1, 1);
				if (!View.KnowsPageRange (ref range))
					range = new NSRange (1, 1);
				for (var page = range.Location; page < range.Location + range.Length; page++) {
					CurrentPage = page;
					var rect = View.RectForPage (page);
					View.BeginPage (rect, CGPoint.Empty);
					View.DrawRect (rect);
					View.EndPage ();
				}
				return true;
			} finally {
				current = previous;
			}
		}

		/// <summary>
		/// The delegate and selector are ignored, so no completion callback arrives. AppKit sends
		/// the selector to the delegate when the operation ends.
		/// </summary>
		public virtual void RunOperationModal (NSWindow docWindow, NSObject del, Selector didRunSelector, IntPtr contextInfo) => RunOperation ();

		public virtual void CleanUpOperation () { }
	}

	public enum NSPrintingPageOrder : long { Descending = -1, Special = 0, Ascending = 1, Unknown = 2 }

	public interface INSSharingServiceDelegate
	{
	}

	public class NSSharingServiceDelegate : NSObject, INSSharingServiceDelegate
	{
		public virtual void WillShareItems (NSSharingService sharingService, NSObject [] items) { }
		public virtual void DidShareItems (NSSharingService sharingService, NSObject [] items) { }
		public virtual void DidFailToShareItems (NSSharingService sharingService, NSObject [] items, NSError error) { }
	}

	public class NSSharingService : NSObject
	{
		public NSSharingService (string title, NSImage image, NSImage alternateImage, Action handler)
		{
			Title = title;
			Image = image;
			this.handler = handler;
		}

		readonly Action handler;

		public static NSSharingService GetSharingService (NSSharingServiceName serviceName) => null;
		/// <summary>
		/// Always empty, unlike AppKit, which offers the system's services able to share the items.
		/// </summary>
		public static NSSharingService [] SharingServicesForItems (NSObject [] items) => Array.Empty<NSSharingService> ();

		public virtual string Title { get; }
		public virtual NSImage Image { get; }
		public virtual string Subject { get; set; }
		public virtual NSObject [] Recipients { get; set; }
		public virtual INSSharingServiceDelegate Delegate { get; set; }
		public virtual bool CanPerformWithItems (NSObject [] items) => handler != null;

		public virtual void PerformWithItems (NSObject [] items)
		{
			(Delegate as NSSharingServiceDelegate)?.WillShareItems (this, items);
			handler?.Invoke ();
			(Delegate as NSSharingServiceDelegate)?.DidShareItems (this, items);
		}
	}

	public enum NSSharingServiceName { PostOnFacebook, PostOnTwitter, ComposeEmail, ComposeMessage, SendViaAirDrop, AddToSafariReadingList, PostImageOnFlickr, PostVideoOnVimeo, UseAsDesktopPicture }

	public class NSSharingServicePickerDelegate : NSObject
	{
		public virtual NSSharingService [] SharingServicesForItems (NSSharingServicePicker sharingServicePicker, NSObject [] items, NSSharingService [] proposedServices) => proposedServices;
		public virtual INSSharingServiceDelegate DelegateForSharingService (NSSharingServicePicker sharingServicePicker, NSSharingService sharingService) => null;
		public virtual void DidChooseSharingService (NSSharingServicePicker sharingServicePicker, NSSharingService service) { }
	}

	/// <summary>Shows the services that can share the items. There are none on this system: the
	/// delegate is asked and told that none was chosen.</summary>
	public class NSSharingServicePicker : NSObject
	{
		public NSSharingServicePicker (NSObject [] items) { Items = items; }

		public NSObject [] Items { get; }
		public virtual NSSharingServicePickerDelegate Delegate { get; set; }

		/// <summary>The picker shown last, so that what it offered can be read (nothing is drawn).</summary>
		public static NSSharingServicePicker Shown { get; private set; }

		public virtual void ShowRelativeToRect (CGRect rect, NSView view, NSRectEdge preferredEdge)
		{
			Shown = this;
			var services = Delegate?.SharingServicesForItems (this, Items, NSSharingService.SharingServicesForItems (Items)) ?? NSSharingService.SharingServicesForItems (Items);
			Delegate?.DidChooseSharingService (this, services.FirstOrDefault ());
		}
	}

	public class NSPopover : NSResponder
	{
		public virtual NSViewController ContentViewController { get; set; }
		public virtual NSPopoverBehavior Behavior { get; set; }
		public virtual CGSize ContentSize { get; set; }
		public virtual bool Animates { get; set; }
		public virtual bool Shown { get; private set; }
		public virtual void Show (CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
		{
			Shown = true;
			ContentViewController?.Appear ();
		}
		public virtual void Close ()
		{
			ContentViewController?.Disappear ();
			Shown = false;
		}
		public virtual void PerformClose (NSObject sender) => Close ();
	}
}

namespace Foundation
{
	public class NSAffineTransform : NSObject
	{
		public NSAffineTransform () { }
		public NSAffineTransform (NSAffineTransform transform) { TransformStruct = transform.TransformStruct; }
		public CGAffineTransform TransformStruct { get; set; } = CGAffineTransform.MakeIdentity ();
		public void Translate (nfloat deltaX, nfloat deltaY) { var t = TransformStruct; t.x0 += deltaX; t.y0 += deltaY; TransformStruct = t; }
		public void RotateByDegrees (nfloat angle) => RotateByRadians (angle * (nfloat) (Math.PI / 180));
		public void RotateByRadians (nfloat angle)
		{
			var t = TransformStruct;
			var c = (nfloat) Math.Cos (angle);
			var s = (nfloat) Math.Sin (angle);
			TransformStruct = new CGAffineTransform (t.xx * c + t.xy * s, t.yx * c + t.yy * s, t.xy * c - t.xx * s, t.yy * c - t.yx * s, t.x0, t.y0);
		}
		public void Scale (nfloat scale) => Scale (scale, scale);
		public void Scale (nfloat scaleX, nfloat scaleY) { var t = TransformStruct; t.xx *= scaleX; t.yx *= scaleX; t.xy *= scaleY; t.yy *= scaleY; TransformStruct = t; }
		public CGPoint TransformPoint (CGPoint aPoint) => TransformStruct.TransformPoint (aPoint);
		/// <summary>
		/// Both calls do nothing here. AppKit appends the transform to, or replaces, the current
		/// context's transformation matrix.
		/// </summary>
		public void Concat () { }
		public void Set () { }
	}
}
