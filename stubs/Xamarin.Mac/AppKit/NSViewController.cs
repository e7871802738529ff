// Stands in for Xamarin.Mac (AppKit): view controllers, windows and window controllers. A
// controller loads its view on first use (LoadView, then ViewDidLoad) from its storyboard scene or
// from the nib it names (NibName.xib, the controller its File's Owner), and calls ViewWillAppear and
// ViewDidAppear when it is shown, ViewWillDisappear and ViewDidDisappear when it goes, as AppKit
// does. Segues are performed by the storyboard the controller came from.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSViewController : NSResponder
	{
		readonly List<NSViewController> children = new List<NSViewController> ();
		NSView view;
		bool loading;
		NSObject representedObject;

		public NSViewController () { }
		public NSViewController (IntPtr handle) : base (handle) { }
		public NSViewController (NSCoder coder) : base (coder) { }
		protected NSViewController (NSObjectFlag t) : base (t) { }
		public NSViewController (string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; NibBundle = nibBundleOrNull; }

		public virtual string NibName { get; }
		public virtual NSBundle NibBundle { get; }
		public virtual NSStoryboard Storyboard { get; internal set; }
		internal string SceneId;
		internal NSView SceneView;

		public virtual string Title { get; set; }
		public virtual CGSize PreferredContentSize { get; set; }

		public virtual NSObject RepresentedObject {
			get => representedObject;
			set => representedObject = value;
		}

		public virtual NSView View {
			get {
				if (view == null && !loading) {
					loading = true;
					try {
						LoadView ();
						if (view == null)
							view = new NSView ();
						view.Controller ??= this;
						ViewDidLoad ();
					} finally {
						loading = false;
					}
				}
				return view;
			}
			set => view = value;
		}

		public bool ViewLoaded => view != null;

		public bool IsViewLoaded => view != null;

		/// <summary>Makes the root view (of the class that the scene's view names); the storyboard's
		/// outlet views become its subviews. A controller from no storyboard loads the nib it names,
		/// which sets its view and outlets.</summary>
		public virtual void LoadView ()
		{
			if (view != null)
				return;
			if (Storyboard == null && NibName != null && NibLoader.LoadNib (NibName, this) != null && view != null)
				return;
			view = SceneView ?? new NSView ();
			foreach (var outletView in NSStoryboard.OutletValues (this).OfType<NSView> ())
				if (outletView.Superview == null && outletView != view)
					view.AddSubview (outletView);
			Storyboard?.Embed (this);
		}

		public virtual void LoadViewIfNeeded () => _ = View;

		public virtual void ViewDidLoad () { }
		public virtual void ViewWillAppear () { }
		public virtual void ViewDidAppear () { }
		public virtual void ViewWillDisappear () { }
		public virtual void ViewDidDisappear () { }
		public virtual void ViewWillLayout () { }
		public virtual void ViewDidLayout () { }
		public virtual void UpdateViewConstraints () { }

		internal bool Visible;

		internal void Appear ()
		{
			if (Visible)
				return;
			_ = View;
			ViewWillAppear ();
			Visible = true;
			ViewWillLayout ();
			View.LayoutSubtreeIfNeeded ();
			ViewDidLayout ();
			ViewDidAppear ();
			foreach (var c in children.ToArray ())
				c.Appear ();
		}

		internal void Disappear ()
		{
			if (!Visible)
				return;
			foreach (var c in children.ToArray ())
				c.Disappear ();
			ViewWillDisappear ();
			Visible = false;
			ViewDidDisappear ();
		}

		#region Segues and presentation

		public virtual void PerformSegue (string identifier, NSObject sender)
		{
			if (Storyboard == null)
				throw new InvalidOperationException ($"{GetType ().Name} has no segue with identifier '{identifier}': it was not loaded from a storyboard");
			Storyboard.PerformSegue (this, SceneId, identifier, sender);
		}

		public virtual bool ShouldPerformSegue (string identifier, NSObject sender) => true;

		public virtual void PrepareForSegue (NSStoryboardSegue segue, NSObject sender) { }

		public virtual NSViewController PresentingViewController { get; internal set; }

		public virtual NSViewController [] PresentedViewControllers => presented.ToArray ();

		readonly List<NSViewController> presented = new List<NSViewController> ();

		internal NSWindow PresentationWindow;

		void Present (NSViewController viewController, NSWindowStyle style)
		{
			viewController.PresentingViewController = this;
			presented.Add (viewController);
			var w = new NSWindow (new CGRect (CGPoint.Empty, viewController.PreferredContentSize), style, NSBackingStore.Buffered, false);
			viewController.PresentationWindow = w;
			w.ContentViewController = viewController;
			w.MakeKeyAndOrderFront (this);
		}

		public virtual void PresentViewController (NSViewController viewController, INSViewControllerPresentationAnimator animator)
		{
			viewController.PresentingViewController = this;
			presented.Add (viewController);
			animator?.AnimatePresentationOfViewController (viewController, this);
			viewController.Appear ();
		}

		public virtual void PresentViewControllerAsSheet (NSViewController viewController)
		{
			Present (viewController, NSWindowStyle.Titled);
			View.Window?.BeginSheet (viewController.PresentationWindow, null);
		}

		public virtual void PresentViewControllerAsModalWindow (NSViewController viewController) => Present (viewController, NSWindowStyle.Titled | NSWindowStyle.Closable);

		/// <summary>
		/// Opens a borderless window instead of an NSPopover and ignores the positioning rectangle,
		/// view, edge and behavior.
		/// </summary>
		public virtual void PresentViewController (NSViewController viewController, CGRect positioningRect, NSView positioningView, NSRectEdge preferredEdge, NSPopoverBehavior behavior) => Present (viewController, NSWindowStyle.Borderless);

		public virtual void DismissViewController (NSViewController viewController)
		{
			// A presented controller that dismisses itself asks the one that presented it.
			if (viewController?.PresentingViewController is NSViewController presenter && presenter != this) {
				presenter.DismissViewController (viewController);
				return;
			}
			if (viewController == null || !presented.Remove (viewController))
				return;
			var w = viewController.PresentationWindow;
			viewController.PresentationWindow = null;
			viewController.PresentingViewController = null;
			if (w != null) {
				w.SheetParent?.EndSheet (w);
				w.Close ();
			} else {
				// Controllers presented with an animator end here; unlike AppKit, the animator's
				// AnimateDismissalOfViewController is never called.
				viewController.Disappear ();
			}
		}

		public virtual void DismissController (NSObject sender)
		{
			if (PresentingViewController != null)
				PresentingViewController.DismissViewController (this);
			else
				View.Window?.Close ();
		}

		#endregion

		#region Children

		public virtual NSViewController [] ChildViewControllers {
			get => children.ToArray ();
			set {
				foreach (var c in children.ToArray ())
					c.RemoveFromParentViewController ();
				foreach (var c in value ?? Array.Empty<NSViewController> ())
					AddChildViewController (c);
			}
		}

		public virtual NSViewController ParentViewController { get; private set; }

		public virtual void AddChildViewController (NSViewController childViewController)
		{
			childViewController.RemoveFromParentViewController ();
			children.Add (childViewController);
			childViewController.ParentViewController = this;
		}

		public virtual void InsertChildViewController (NSViewController childViewController, nint index)
		{
			AddChildViewController (childViewController);
			children.Remove (childViewController);
			children.Insert ((int) index, childViewController);
		}

		public virtual void RemoveChildViewController (nint index) => children [(int) index].RemoveFromParentViewController ();

		public virtual void RemoveFromParentViewController ()
		{
			ParentViewController?.children.Remove (this);
			ParentViewController = null;
		}

		/// <summary>
		/// The options are ignored: the views swap at once without animation and completion runs
		/// before returning; AppKit also requires both controllers to be children of this one,
		/// which is not checked here.
		/// </summary>
		public virtual void TransitionFromViewController (NSViewController fromViewController, NSViewController toViewController, NSViewControllerTransitionOptions options, Action completion)
		{
			var parent = fromViewController.View.Superview;
			fromViewController.Disappear ();
			if (parent != null) {
				parent.ReplaceSubviewWith (fromViewController.View, toViewController.View);
				toViewController.Appear ();
			}
			completion?.Invoke ();
		}

		#endregion

		public virtual void DismissViewController (NSObject sender) => DismissController (sender);
	}

	public interface INSViewControllerPresentationAnimator
	{
		void AnimatePresentationOfViewController (NSViewController viewController, NSViewController fromViewController);
		void AnimateDismissalOfViewController (NSViewController viewController, NSViewController fromViewController);
	}

	[Flags]
	public enum NSViewControllerTransitionOptions : ulong
	{
		None = 0,
		Crossfade = 1,
		SlideUp = 16,
		SlideDown = 32,
		SlideLeft = 64,
		SlideRight = 128,
		SlideForward = 320,
		SlideBackward = 384,
		AllowUserInteraction = 4096,
	}

	public enum NSPopoverBehavior : long
	{
		ApplicationDefined,
		Transient,
		Semitransient,
	}

	public enum NSBackingStore : ulong
	{
		Retained,
		Nonretained,
		Buffered,
	}

	public class NSWindow : NSResponder
	{
		NSView contentView;
		NSViewController contentViewController;
		readonly List<NSWindow> sheets = new List<NSWindow> ();

		public static readonly NSString DidResizeNotification = new NSString ("NSWindowDidResizeNotification");
		public static readonly NSString DidMoveNotification = new NSString ("NSWindowDidMoveNotification");
		public static readonly NSString WillCloseNotification = new NSString ("NSWindowWillCloseNotification");
		public static readonly NSString DidBecomeKeyNotification = new NSString ("NSWindowDidBecomeKeyNotification");

		public NSWindow () : this (CGRect.Empty, NSWindowStyle.Titled, NSBackingStore.Buffered, false) { }
		public NSWindow (IntPtr handle) : base (handle) { }
		public NSWindow (NSCoder coder) : base (coder) { }
		protected NSWindow (NSObjectFlag t) : base (t) { }

		public NSWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
		{
			Frame = contentRect;
			StyleMask = aStyle;
		}

		public NSWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen) : this (contentRect, aStyle, bufferingType, deferCreation) { }

		public static NSWindow GetWindowWithContentViewController (NSViewController contentViewController) => new NSWindow { ContentViewController = contentViewController };

		public virtual CGRect Frame { get; private set; }
		public virtual NSWindowStyle StyleMask { get; set; }
		public virtual string Title { get; set; } = string.Empty;
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool IsOpaque { get; set; } = true;
		public virtual bool CanBecomeKeyWindow => true;
		public virtual bool CanBecomeMainWindow => true;
		public virtual bool HasShadow { get; set; } = true;
		public virtual nfloat AlphaValue { get; set; } = 1;
		public virtual bool MovableByWindowBackground { get; set; }
		public virtual bool Movable { get; set; } = true;
		public virtual bool TitlebarAppearsTransparent { get; set; }
		public virtual NSWindowTitleVisibility TitleVisibility { get; set; }
		public virtual NSWindowLevel Level { get; set; }
		public virtual bool ReleasedWhenClosed { get; set; }
		public virtual bool IsVisible { get; private set; }
		public virtual bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;
		/// <summary>
		/// Main and key are the same window here, while AppKit tracks them apart.
		/// </summary>
		public virtual bool IsMainWindow => IsKeyWindow;
		public virtual bool IsMiniaturized { get; private set; }
		public virtual bool IsZoomed { get; private set; }
		public virtual CGSize MinSize { get; set; }
		public virtual CGSize MaxSize { get; set; }
		public virtual CGSize ContentMinSize { get; set; }
		public virtual CGSize ContentMaxSize { get; set; }
		public virtual NSToolbar Toolbar { get; set; }
		public virtual NSAppearance Appearance { get; set; }
		public virtual NSScreen Screen => NSScreen.MainScreen;
		/// <summary>
		/// Fixed at 1; AppKit reports the screen's scale, such as 2 on Retina displays.
		/// </summary>
		public virtual nfloat BackingScaleFactor => 1;
		public virtual NSResponder FirstResponder { get; private set; }
		public virtual NSWindowController WindowController { get; internal set; }
		public virtual NSWindow AttachedSheet => sheets.LastOrDefault ();
		public virtual NSWindow [] Sheets => sheets.ToArray ();
		public virtual NSWindow SheetParent { get; private set; }
		public virtual NSWindow ParentWindow { get; set; }
		public virtual nint WindowNumber => (nint) (long) Handle;
		public virtual INSWindowDelegate Delegate { get; set; }
		public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSWindowDelegate; }
		public virtual string FrameAutosaveName { get; set; }

		public virtual NSView ContentView {
			get => contentView ??= new NSView (new CGRect (CGPoint.Empty, Frame.Size)) { window = this };
			set {
				if (contentView != null)
					contentView.window = null;
				contentView = value;
				if (value != null) {
					value.window = this;
					value.ViewDidMoveToWindow ();
				}
			}
		}

		public virtual NSViewController ContentViewController {
			get => contentViewController;
			set {
				if (contentViewController != null && IsVisible)
					contentViewController.Disappear ();
				contentViewController = value;
				if (value != null) {
					ContentView = value.View;
					if (Frame.Size == CGSize.Empty)
						Frame = new CGRect (Frame.Location, value.View.Frame.Size);
					if (IsVisible)
						value.Appear ();
				}
			}
		}

		public virtual void SetFrame (CGRect frameRect, bool display) => Frame = frameRect;

		public virtual void SetFrame (CGRect frameRect, bool display, bool animate) => Frame = frameRect;

		public virtual void SetContentSize (CGSize aSize) => Frame = new CGRect (Frame.Location, aSize);

		public virtual void SetFrameOrigin (CGPoint aPoint) => Frame = new CGRect (aPoint, Frame.Size);

		public virtual void SetFrameTopLeftPoint (CGPoint aPoint) => Frame = new CGRect (new CGPoint (aPoint.X, aPoint.Y - Frame.Height), Frame.Size);

		/// <summary>
		/// Frame and content rectangles are the same here, as no title bar or border is added,
		/// unlike AppKit.
		/// </summary>
		public virtual CGRect ContentRectFor (CGRect frameRect) => frameRect;

		public virtual CGRect FrameRectFor (CGRect contentRect) => contentRect;

		public virtual void Center ()
		{
			var s = Screen?.Frame ?? CGRect.Empty;
			// Centers exactly on both axes; AppKit places the window slightly above the vertical
			// center.
			Frame = new CGRect ((s.Width - Frame.Width) / 2, (s.Height - Frame.Height) / 2, Frame.Width, Frame.Height);
		}

		public virtual void MakeKeyAndOrderFront (NSObject sender)
		{
			OrderFront (sender);
			MakeKeyWindow ();
		}

		public virtual void MakeKeyWindow () => NSApplication.SharedApplication.keyWindow = this;

		public virtual void MakeMainWindow () => MakeKeyWindow ();

		public virtual void OrderFront (NSObject sender)
		{
			if (IsVisible)
				return;
			IsVisible = true;
			NSApplication.SharedApplication.AddWindow (this);
			contentViewController?.Appear ();
		}

		public virtual void OrderFrontRegardless () => OrderFront (null);

		public virtual void OrderOut (NSObject sender)
		{
			if (!IsVisible)
				return;
			contentViewController?.Disappear ();
			IsVisible = false;
			var app = NSApplication.SharedApplication;
			if (app.keyWindow == this)
				app.keyWindow = null;
		}

		/// <summary>
		/// Does nothing; AppKit moves the window behind the others at its level and shows it if
		/// hidden.
		/// </summary>
		public virtual void OrderBack (NSObject sender) { }

		public virtual void Display () { }

		public virtual void Miniaturize (NSObject sender) => IsMiniaturized = true;

		public virtual void Deminiaturize (NSObject sender) => IsMiniaturized = false;

		public virtual void Zoom (NSObject sender) => IsZoomed = !IsZoomed;

		public virtual void PerformClose (NSObject sender)
		{
			if (Delegate?.WindowShouldClose (this) ?? true)
				Close ();
		}

		public event EventHandler WillClose;

		/// <summary>
		/// The will-close notification goes only to the delegate and the WillClose event; unlike
		/// AppKit, nothing is posted to the default notification center.
		/// </summary>
		public virtual void Close ()
		{
			var n = new NSNotification ("NSWindowWillCloseNotification", this, null);
			Delegate?.WillClose (n);
			WillClose?.Invoke (this, EventArgs.Empty);
			OrderOut (this);
			NSApplication.SharedApplication.RemoveWindow (this);
		}

		public virtual bool MakeFirstResponder (NSResponder aResponder)
		{
			if (FirstResponder != null && !FirstResponder.ResignFirstResponder ())
				return false;
			FirstResponder = aResponder;
			return aResponder?.BecomeFirstResponder () ?? true;
		}

		public virtual NSButton StandardWindowButton (NSWindowButton b) => buttons.TryGetValue (b, out var button) ? button : buttons [b] = new NSButton ();

		readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton> ();

		/// <summary>Attaches a sheet; the handler gets the response given to EndSheet.</summary>
		public virtual void BeginSheet (NSWindow sheetWindow, Action<nint> completionHandler)
		{
			sheetWindow.SheetParent = this;
			sheetWindow.sheetHandler = completionHandler;
			sheets.Add (sheetWindow);
			sheetWindow.MakeKeyAndOrderFront (this);
		}

		Action<nint> sheetHandler;

		public virtual void EndSheet (NSWindow sheetWindow) => EndSheet (sheetWindow, (nint) (long) NSModalResponse.Stop);

		public virtual void EndSheet (NSWindow sheetWindow, nint returnCode)
		{
			if (!sheets.Remove (sheetWindow))
				return;
			sheetWindow.SheetParent = null;
			sheetWindow.OrderOut (this);
			var h = sheetWindow.sheetHandler;
			sheetWindow.sheetHandler = null;
			h?.Invoke (returnCode);
		}

		public virtual void Update () { }

		public virtual void InvalidateShadow () { }

		public virtual CGPoint MouseLocationOutsideOfEventStream => CGPoint.Empty;

		public virtual CGPoint ConvertScreenToBase (CGPoint point) => new CGPoint (point.X - Frame.X, point.Y - Frame.Y);

		public virtual CGRect ConvertRectToScreen (CGRect aRect) => new CGRect (aRect.X + Frame.X, aRect.Y + Frame.Y, aRect.Width, aRect.Height);

		public virtual CGRect ConvertRectFromScreen (CGRect aRect) => new CGRect (aRect.X - Frame.X, aRect.Y - Frame.Y, aRect.Width, aRect.Height);

		public virtual void AddChildWindow (NSWindow childWin, NSWindowOrderingMode place) => childWin.ParentWindow = this;

		public virtual void RemoveChildWindow (NSWindow childWin) => childWin.ParentWindow = null;
	}

	public class NSPanel : NSWindow
	{
		public NSPanel () { }
		public NSPanel (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation) : base (contentRect, aStyle, bufferingType, deferCreation) { }
	}

	public class NSWindowController : NSResponder
	{
		NSWindow window;

		public NSWindowController () { }
		public NSWindowController (IntPtr handle) : base (handle) { }
		public NSWindowController (NSCoder coder) : base (coder) { }
		protected NSWindowController (NSObjectFlag t) : base (t) { }
		public NSWindowController (NSWindow window) { Window = window; }
		public NSWindowController (string windowNibName) { WindowNibName = windowNibName; }
		public NSWindowController (string windowNibName, NSObject owner) { WindowNibName = windowNibName; }

		public virtual string WindowNibName { get; }
		public virtual NSStoryboard Storyboard { get; internal set; }
		internal string SceneId;
		public virtual NSDocument Document { get; set; }
		public virtual bool ShouldCascadeWindows { get; set; }
		public virtual string WindowFrameAutosaveName { get; set; }

		public virtual NSWindow Window {
			get {
				// Unlike AppKit, WindowWillLoad is never called before LoadWindow.
				if (window == null) {
					LoadWindow ();
					window ??= new NSWindow ();
					window.WindowController = this;
					WindowDidLoad ();
				}
				return window;
			}
			set {
				window = value;
				if (value != null)
					value.WindowController = this;
			}
		}

		public bool IsWindowLoaded => window != null;

		public virtual NSViewController ContentViewController {
			get => Window.ContentViewController;
			set => Window.ContentViewController = value;
		}

		/// <summary>
		/// Empty, so WindowNibName is never loaded; AppKit's LoadWindow loads the window from that
		/// nib.
		/// </summary>
		public virtual void LoadWindow () { }

		public virtual void WindowWillLoad () { }

		public virtual void WindowDidLoad () { }

		public virtual void ShowWindow (NSObject sender) => Window.MakeKeyAndOrderFront (sender);

		public virtual void Close () => window?.Close ();

		public virtual void PerformSegue (string identifier, NSObject sender)
		{
			if (Storyboard == null)
				throw new InvalidOperationException ($"{GetType ().Name} has no segue with identifier '{identifier}': it was not loaded from a storyboard");
			Storyboard.PerformSegue (this, SceneId, identifier, sender);
		}

		public virtual bool ShouldPerformSegue (string identifier, NSObject sender) => true;

		public virtual void PrepareForSegue (NSStoryboardSegue segue, NSObject sender) { }

		public virtual void DismissController (NSObject sender) => Close ();
	}

	public class NSDocument : NSObject
	{
	}

	public enum NSModalResponse : long
	{
		Cancel = 0,
		OK = 1,
		Stop = -1000,
		Abort = -1001,
		Continue = -1002,
	}
}
