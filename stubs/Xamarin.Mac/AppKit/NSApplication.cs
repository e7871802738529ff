// Stands in for Xamarin.Mac (AppKit.NSApplication): the host's part of the start. Main creates the
// class registered as "AppDelegate" (its outlets filled, as the Main storyboard's application scene
// does), gives the app the main menu of that scene, calls WillFinishLaunching, shows the initial
// controller of the Main storyboard, calls DidFinishLaunching, and then runs the main-thread queue
// until Terminate. An action with no target goes up the responder chain to the app's delegate.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSApplication : NSResponder
	{
		static NSApplication shared;
		readonly List<NSWindow> windows = new List<NSWindow> ();
		internal NSWindow keyWindow;
		bool terminating;

		public NSApplication () { }
		public NSApplication (IntPtr handle) : base (handle) { }
		protected NSApplication (NSObjectFlag t) : base (t) { }

		public static NSApplication SharedApplication => shared ??= new NSApplication ();

		public static bool CheckForIllegalCrossThreadCalls { get; set; }

		public static void Init ()
		{
			_ = SharedApplication;
		}

		public static void Main (string [] args)
		{
			var app = SharedApplication;
			app.arguments = args;
			app.terminating = false;
			MainThread.BeginInvokeFirst (app.FinishLaunching);
			MainThread.Run ();
			// the program's windows end with it: a later start in the same process does not find them
			app.windows.Clear ();
			app.keyWindow = null;
		}

		string [] arguments;

		public virtual INSApplicationDelegate Delegate { get; set; }

		public virtual NSObject WeakDelegate {
			get => Delegate as NSObject;
			set => Delegate = value as INSApplicationDelegate;
		}

		/// <summary>The launch steps that AppKit takes before the run loop starts.</summary>
		void FinishLaunching ()
		{
			// Each start has a delegate of its own, as the main storyboard makes one.
			var type = NibLoader.FindRegisteredType ("AppDelegate");
			if (type != null) {
				var created = NibLoader.Create (type);
				NibLoader.FillOutlets (created);
				Delegate = (INSApplicationDelegate) created;
			}
			var main = NSBundle.MainBundle.PathForResource ("Main", "storyboard") != null ? NSStoryboard.FromName ("Main", null) : null;
			if (main != null)
				MainMenu = main.LoadMainMenu (Delegate as NSObject) ?? new NSMenu ();
			var launched = new NSNotification ("NSApplicationWillFinishLaunchingNotification", this, null);
			Delegate?.WillFinishLaunching (launched);
			if (main != null) {
				var initial = main.InstantiateInitialController ();
				switch (initial) {
				case NSWindowController wc:
					wc.ShowWindow (this);
					break;
				case NSViewController vc:
					NSWindow.GetWindowWithContentViewController (vc).MakeKeyAndOrderFront (this);
					break;
				}
			}
			Delegate?.DidFinishLaunching (new NSNotification ("NSApplicationDidFinishLaunchingNotification", this, null));
		}

		public virtual NSWindow [] Windows => windows.ToArray ();

		public virtual NSWindow KeyWindow => keyWindow;

		/// <summary>
		/// Always the key window in this stub, while AppKit tracks the main window apart from the
		/// key window, so a key panel can leave another window main.
		/// </summary>
		public virtual NSWindow MainWindow => keyWindow;

		public virtual NSWindow ModalWindow { get; private set; }

		public virtual NSMenu MainMenu { get; set; }

		public virtual NSMenu WindowsMenu { get; set; }

		public virtual NSMenu HelpMenu { get; set; }

		public virtual NSImage ApplicationIconImage { get; set; }

		public virtual NSDockTile DockTile { get; } = new NSDockTile ();

		/// <summary>
		/// Fixed to left to right here, while AppKit follows the user's language settings.
		/// </summary>
		public virtual NSApplicationLayoutDirection UserInterfaceLayoutDirection => NSApplicationLayoutDirection.LeftToRight;

		public virtual NSAppearance Appearance { get; set; }

		public virtual NSAppearance EffectiveAppearance => Appearance ?? NSAppearance.CurrentAppearance;

		public virtual bool Active { get; private set; } = true;

		public virtual bool Hidden { get; private set; }

		/// <summary>
		/// Always null in this stub, unlike AppKit, which gives the event being dispatched.
		/// </summary>
		public virtual NSEvent CurrentEvent => null;

		public virtual NSApplicationPresentationOptions PresentationOptions { get; set; }

		public virtual NSApplicationActivationPolicy ActivationPolicy () => NSApplicationActivationPolicy.Regular;

		/// <summary>
		/// The policy is not stored, so ActivationPolicy keeps answering Regular, while AppKit
		/// applies the new policy.
		/// </summary>
		public virtual bool SetActivationPolicy (NSApplicationActivationPolicy activationPolicy) => true;

		internal void AddWindow (NSWindow w)
		{
			if (!windows.Contains (w))
				windows.Add (w);
		}

		internal void RemoveWindow (NSWindow w)
		{
			if (!windows.Remove (w))
				return;
			if (ModalWindow == w)
				StopModal ();
			if (windows.Count == 0 && Delegate != null && Delegate.ApplicationShouldTerminateAfterLastWindowClosed (this))
				Terminate (this);
		}

		public virtual void ActivateIgnoringOtherApps (bool flag) => Active = true;

		/// <summary>
		/// Windows stay visible and no DidHide notice follows here, whereas AppKit hides the app's
		/// windows.
		/// </summary>
		public virtual void Hide (NSObject sender)
		{
			Delegate?.WillHide (new NSNotification ("NSApplicationWillHideNotification", this, null));
			Hidden = true;
		}

		public virtual void Unhide (NSObject sender)
		{
			Delegate?.WillUnhide (new NSNotification ("NSApplicationWillUnhideNotification", this, null));
			Hidden = false;
		}

		/// <summary>Asks the delegate, calls WillTerminate and stops the main loop.</summary>
		public virtual void Terminate (NSObject sender)
		{
			if (terminating)
				return;
			// Later is handled like Now here, while AppKit waits for
			// ReplyToApplicationShouldTerminate before ending.
			var reply = Delegate?.ApplicationShouldTerminate (this) ?? NSApplicationTerminateReply.Now;
			if (reply == NSApplicationTerminateReply.Cancel)
				return;
			terminating = true;
			Delegate?.WillTerminate (new NSNotification ("NSApplicationWillTerminateNotification", this, null));
			// AppKit ends the process after WillTerminate, whereas here only the main loop stops
			// and Main returns.
			MainThread.Stop ();
		}

		public virtual void ReplyToApplicationShouldTerminate (bool shouldTerminate)
		{
			if (shouldTerminate) {
				terminating = true;
				Delegate?.WillTerminate (new NSNotification ("NSApplicationWillTerminateNotification", this, null));
				MainThread.Stop ();
			}
		}

		public virtual void Stop (NSObject sender) => MainThread.Stop ();

		/// <summary>Shows the window modally: the main-thread queue runs until StopModal.</summary>
		public virtual nint RunModalForWindow (NSWindow theWindow)
		{
			ModalWindow = theWindow;
			theWindow.MakeKeyAndOrderFront (this);
			modalResponse = (nint) (long) NSModalResponse.Abort;
			MainThread.RunNested (() => ModalWindow == null);
			return modalResponse;
		}

		nint modalResponse;

		public virtual void StopModal () => StopModalWithCode ((nint) (long) NSModalResponse.Stop);

		public virtual void StopModalWithCode (nint returnCode)
		{
			modalResponse = returnCode;
			ModalWindow = null;
		}

		public virtual void AbortModal () => StopModalWithCode ((nint) (long) NSModalResponse.Abort);

		public virtual void BeginSheet (NSWindow sheet, NSWindow docWindow) => docWindow.BeginSheet (sheet, null);

		public virtual void EndSheet (NSWindow sheet) => sheet.SheetParent?.EndSheet (sheet);

		public virtual void EndSheet (NSWindow sheet, nint returnCode) => sheet.SheetParent?.EndSheet (sheet, returnCode);

		public virtual void RegisterForRemoteNotificationTypes (NSRemoteNotificationType types)
		{
			// No push service is reachable here, as on a Mac without the entitlement.
			Delegate?.FailedToRegisterForRemoteNotifications (this, new NSError (new NSString ("NSCocoaErrorDomain"), 3000, new NSDictionary (NSError.LocalizedDescriptionKey, new NSString ("no valid \"aps-environment\" entitlement string found for application"))));
		}

		public virtual void UnregisterForRemoteNotifications () { }

		/// <summary>
		/// Empty in this stub, while AppKit dispatches the event to its window.
		/// </summary>
		public virtual void SendEvent (NSEvent theEvent) { }

		public virtual bool SendAction (Selector theAction, NSObject theTarget, NSObject sender)
		{
			var target = theTarget ?? TargetForAction (theAction);
			if (target == null || !target.RespondsToSelector (theAction))
				return false;
			target.PerformSelector (theAction, sender);
			return true;
		}

		/// <summary>The first that takes the action: the key window's first responder and the
		/// responders after it, the window, its delegate and controller, the app, its delegate.</summary>
		public virtual NSObject TargetForAction (Selector theAction)
		{
			for (var r = keyWindow?.FirstResponder; r != null; r = r.NextResponder)
				if (r.RespondsToSelector (theAction))
					return r;
			return new [] { keyWindow, keyWindow?.WeakDelegate, keyWindow?.WindowController, this, WeakDelegate }.FirstOrDefault (o => o != null && o.RespondsToSelector (theAction));
		}

		/// <summary>
		/// Shows nothing here, unlike AppKit, which opens the standard About panel.
		/// </summary>
		public virtual void OrderFrontStandardAboutPanel (NSObject sender) { }

		public virtual void RequestUserAttention (NSRequestUserAttentionType requestType) { }
	}

	public interface INSApplicationDelegate
	{
		void WillFinishLaunching (NSNotification notification);
		void DidFinishLaunching (NSNotification notification);
		void WillTerminate (NSNotification notification);
		NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender);
		bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender);
		bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows);
		void WillHide (NSNotification notification);
		void WillUnhide (NSNotification notification);
		void OpenUrls (NSApplication application, NSUrl [] urls);
		void RegisteredForRemoteNotifications (NSApplication application, NSData deviceToken);
		void FailedToRegisterForRemoteNotifications (NSApplication application, NSError error);
		void ReceivedRemoteNotification (NSApplication application, NSDictionary userInfo);
	}

	/// <summary>
	/// Calling base here returns the shown default, whereas Xamarin.Mac's model classes throw when
	/// an override calls base.
	/// </summary>
	public class NSApplicationDelegate : NSObject, INSApplicationDelegate
	{
		public NSApplicationDelegate () { }
		public NSApplicationDelegate (IntPtr handle) : base (handle) { }
		protected NSApplicationDelegate (NSObjectFlag t) : base (t) { }

		public virtual void WillFinishLaunching (NSNotification notification) { }
		public virtual void DidFinishLaunching (NSNotification notification) { }
		public virtual void WillTerminate (NSNotification notification) { }
		public virtual NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender) => NSApplicationTerminateReply.Now;
		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender) => false;
		public virtual bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows) => true;
		public virtual void WillHide (NSNotification notification) { }
		public virtual void WillUnhide (NSNotification notification) { }
		public virtual void DidBecomeActive (NSNotification notification) { }
		public virtual void DidResignActive (NSNotification notification) { }
		public virtual void OpenUrls (NSApplication application, NSUrl [] urls) { }
		public virtual bool OpenFile (NSApplication sender, string filename) => false;
		public virtual void RegisteredForRemoteNotifications (NSApplication application, NSData deviceToken) { }
		public virtual void FailedToRegisterForRemoteNotifications (NSApplication application, NSError error) { }
		public virtual void ReceivedRemoteNotification (NSApplication application, NSDictionary userInfo) { }
		public virtual NSMenu ApplicationDockMenu (NSApplication sender) => null;
	}

	public enum NSApplicationTerminateReply : ulong
	{
		Cancel,
		Now,
		Later,
	}

	public enum NSApplicationActivationPolicy : long
	{
		Regular,
		Accessory,
		Prohibited,
	}

	/// <summary>
	/// Only Default is declared, whereas AppKit's presentation options also include flags such as
	/// hiding the Dock and the menu bar.
	/// </summary>
	[Flags]
	public enum NSApplicationPresentationOptions : ulong
	{
		Default = 0,
	}

	public enum NSRequestUserAttentionType : ulong
	{
		CriticalRequest = 0,
		InformationalRequest = 10,
	}

	[Flags]
	public enum NSRemoteNotificationType : ulong
	{
		None = 0,
		Badge = 1,
		Sound = 2,
		Alert = 4,
	}

	public enum NSUserInterfaceLayoutDirection : long
	{
		LeftToRight,
		RightToLeft,
	}

	public class NSDockTile : NSObject
	{
		public string BadgeLabel { get; set; }
		public NSView ContentView { get; set; }
		public void Display () { }
	}
}
