// Stands in for Xamarin.Mac (AppKit): colours, fonts, events, cursors, screens, appearance,
// layout constraints, tracking areas, gesture recognizers, menus and toolbars, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSColor : NSObject
	{
		readonly nfloat r, g, b, a;
		readonly string name;

		NSColor (nfloat r, nfloat g, nfloat b, nfloat a, string name = null)
		{
			this.r = r; this.g = g; this.b = b; this.a = a; this.name = name;
		}

		public NSColor () : this (0, 0, 0, 1) { }

		public static NSColor FromRgb (nfloat red, nfloat green, nfloat blue) => new NSColor (red, green, blue, 1);
		public static NSColor FromRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor (red, green, blue, alpha);
		public static NSColor FromRgb (int red, int green, int blue) => FromRgba (red, green, blue, 255);
		public static NSColor FromRgba (int red, int green, int blue, int alpha) => new NSColor (red / (nfloat) 255, green / (nfloat) 255, blue / (nfloat) 255, alpha / (nfloat) 255);
		public static NSColor FromRgb (byte red, byte green, byte blue) => FromRgb ((int) red, green, blue);
		public static NSColor FromSrgb (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor (red, green, blue, alpha);
		public static NSColor FromCalibratedRgb (nfloat red, nfloat green, nfloat blue) => new NSColor (red, green, blue, 1);
		public static NSColor FromCalibratedRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor (red, green, blue, alpha);
		public static NSColor FromDeviceRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor (red, green, blue, alpha);
		public static NSColor FromWhite (nfloat white, nfloat alpha) => new NSColor (white, white, white, alpha);
		public static NSColor FromCalibratedWhite (nfloat white, nfloat alpha) => new NSColor (white, white, white, alpha);
		public static NSColor FromCGColor (CGColor cgColor)
		{
			var c = cgColor.Components;
			return c.Length >= 4 ? new NSColor (c [0], c [1], c [2], c [3]) : new NSColor (c [0], c [0], c [0], c.Length > 1 ? c [1] : 1);
		}
		/// <summary>
		/// The image is ignored: the result is opaque black named "pattern", where AppKit gives a
		/// colour that tiles the image.
		/// </summary>
		public static NSColor FromPatternImage (NSImage image) => new NSColor (0, 0, 0, 1, "pattern");

		static NSColor Named (string name, double r, double g, double b, double a = 1) => new NSColor ((nfloat) r, (nfloat) g, (nfloat) b, (nfloat) a, name);

		public static NSColor Black => Named ("black", 0, 0, 0);
		public static NSColor White => Named ("white", 1, 1, 1);
		public static NSColor Clear => Named ("clear", 0, 0, 0, 0);
		public static NSColor Red => Named ("red", 1, 0, 0);
		public static NSColor Green => Named ("green", 0, 1, 0);
		public static NSColor Blue => Named ("blue", 0, 0, 1);
		public static NSColor Orange => Named ("orange", 1, 0.5, 0);
		public static NSColor Yellow => Named ("yellow", 1, 1, 0);
		public static NSColor Gray => Named ("gray", 0.5, 0.5, 0.5);
		public static NSColor LightGray => Named ("lightGray", 2 / 3.0, 2 / 3.0, 2 / 3.0);
		public static NSColor DarkGray => Named ("darkGray", 1 / 3.0, 1 / 3.0, 1 / 3.0);
		/// <summary>
		/// These system colours hold fixed light-appearance values, while AppKit's dynamic colours
		/// change with the current appearance.
		/// </summary>
		public static NSColor LabelColor => Named ("labelColor", 0, 0, 0, 0.85);
		public static NSColor SecondaryLabelColor => Named ("secondaryLabelColor", 0, 0, 0, 0.5);
		public static NSColor TertiaryLabelColor => Named ("tertiaryLabelColor", 0, 0, 0, 0.25);
		public static NSColor WindowBackground => Named ("windowBackgroundColor", 0.93, 0.93, 0.93);
		public static NSColor ControlBackground => Named ("controlBackgroundColor", 1, 1, 1);
		public static NSColor ControlText => Named ("controlTextColor", 0, 0, 0, 0.85);
		public static NSColor Text => Named ("textColor", 0, 0, 0);
		public static NSColor TextBackground => Named ("textBackgroundColor", 1, 1, 1);
		public static NSColor SelectedText => Named ("selectedTextColor", 0, 0, 0);
		public static NSColor Link => Named ("linkColor", 0, 0.41, 0.85);
		public static NSColor SystemBlue => Named ("systemBlueColor", 0, 0.48, 1);
		public static NSColor Grid => Named ("gridColor", 0.9, 0.9, 0.9);

		public nfloat RedComponent => r;
		public nfloat GreenComponent => g;
		public nfloat BlueComponent => b;
		public nfloat AlphaComponent => a;

		public void GetRgba (out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha)
		{
			red = r; green = g; blue = b; alpha = a;
		}

		/// <summary>
		/// Unlike AppKit, which converts the colour into the given space, this stub returns the
		/// same instance with its components unchanged.
		/// </summary>
		public NSColor UsingColorSpace (NSColorSpace space) => this;
		public NSColor UsingColorSpace (string colorSpaceName) => this;
		public NSColor ColorWithAlphaComponent (nfloat alpha) => new NSColor (r, g, b, alpha, name);
		public NSColor BlendedColor (nfloat fraction, NSColor color) => new NSColor (r + (color.r - r) * fraction, g + (color.g - g) * fraction, b + (color.b - b) * fraction, a + (color.a - a) * fraction);
		public NSColor HighlightWithLevel (nfloat level) => BlendedColor (level, White);
		public NSColor ShadowWithLevel (nfloat level) => BlendedColor (level, Black);

		public CGColor CGColor => new CGColor (r, g, b, a);

		/// <summary>
		/// These are empty here, while AppKit sets the colour for later drawing in the current
		/// graphics context.
		/// </summary>
		public virtual void Set () { }
		public virtual void SetFill () { }
		public virtual void SetStroke () { }

		public override bool IsEqual (NSObject anObject) => anObject is NSColor c && c.r == r && c.g == g && c.b == b && c.a == a;
		public override bool Equals (object obj) => obj is NSColor c && IsEqual (c);
		public override int GetHashCode () => HashCode.Combine (r, g, b, a);
		public override string Description => name ?? $"sRGB {r:0.###} {g:0.###} {b:0.###} {a:0.###}";
	}

	public class NSColorSpace : NSObject
	{
		public static NSColorSpace SRGBColorSpace { get; } = new NSColorSpace ();
		public static NSColorSpace DeviceRGBColorSpace { get; } = new NSColorSpace ();
		public static NSColorSpace GenericRGBColorSpace { get; } = new NSColorSpace ();
	}

	public static class NSFontWeight
	{
		public static readonly nfloat UltraLight = (nfloat) (-0.8);
		public static readonly nfloat Thin = (nfloat) (-0.6);
		public static readonly nfloat Light = (nfloat) (-0.4);
		public static readonly nfloat Regular = 0;
		public static readonly nfloat Medium = (nfloat) 0.23;
		public static readonly nfloat Semibold = (nfloat) 0.3;
		public static readonly nfloat Bold = (nfloat) 0.4;
		public static readonly nfloat Heavy = (nfloat) 0.56;
		public static readonly nfloat Black = (nfloat) 0.62;
	}

	public class NSFont : NSObject
	{
		NSFont (string name, nfloat size, nfloat weight)
		{
			FontName = name;
			PointSize = size;
			Weight = weight;
		}

		public static nfloat SystemFontSize => 13;
		public static nfloat SmallSystemFontSize => 11;
		public static nfloat LabelFontSize => 10;

		public static NSFont SystemFontOfSize (nfloat fontSize) => new NSFont (".AppleSystemUIFont", fontSize <= 0 ? SystemFontSize : fontSize, NSFontWeight.Regular);
		public static NSFont SystemFontOfSize (nfloat fontSize, nfloat weight) => new NSFont (weight >= NSFontWeight.Semibold ? ".AppleSystemUIFontBold" : ".AppleSystemUIFont", fontSize <= 0 ? SystemFontSize : fontSize, weight);
		public static NSFont BoldSystemFontOfSize (nfloat fontSize) => new NSFont (".AppleSystemUIFontBold", fontSize <= 0 ? SystemFontSize : fontSize, NSFontWeight.Bold);
		public static NSFont LabelFontOfSize (nfloat fontSize) => SystemFontOfSize (fontSize);
		public static NSFont MessageFontOfSize (nfloat fontSize) => SystemFontOfSize (fontSize);
		public static NSFont UserFontOfSize (nfloat fontSize) => SystemFontOfSize (fontSize);
		public static NSFont MonospacedDigitSystemFontOfSize (nfloat fontSize, nfloat weight) => SystemFontOfSize (fontSize, weight);
		/// <summary>
		/// Any non-null name gives a font here, while AppKit returns null for a name it cannot
		/// find. The weight is guessed from "Bold" in the name.
		/// </summary>
		public static NSFont FromFontName (string fontName, nfloat fontSize) => fontName == null ? null : new NSFont (fontName, fontSize <= 0 ? SystemFontSize : fontSize, fontName.IndexOf ("Bold", StringComparison.OrdinalIgnoreCase) >= 0 ? NSFontWeight.Bold : NSFontWeight.Regular);

		public string FontName { get; }
		public string FamilyName => FontName.Split ('-') [0];
		public string DisplayName => FontName;
		public nfloat PointSize { get; }
		internal nfloat Weight { get; }
		/// <summary>
		/// The metrics are fixed fractions of the point size, not values read from the font as in
		/// AppKit.
		/// </summary>
		public nfloat Ascender => PointSize * (nfloat) 0.8;
		public nfloat Descender => -PointSize * (nfloat) 0.2;
		public nfloat CapHeight => PointSize * (nfloat) 0.7;
		public nfloat XHeight => PointSize * (nfloat) 0.5;
		public nfloat LeadingValue => 0;
		public CGRect BoundingRectForFont => new CGRect (0, Descender, PointSize, PointSize);
		public NSFontDescriptor FontDescriptor => new NSFontDescriptor (this);

		public NSFont WithSize (nfloat size) => new NSFont (FontName, size, Weight);

		internal bool IsBold => Weight >= NSFontWeight.Semibold;

		public override bool IsEqual (NSObject anObject) => anObject is NSFont f && f.FontName == FontName && f.PointSize == PointSize;
		public override string Description => $"\"{FontName} {PointSize}pt.\"";
	}

	public class NSFontDescriptor : NSObject
	{
		internal NSFontDescriptor (NSFont font) { Font = font; }
		internal NSFont Font { get; }
		public nfloat PointSize => Font.PointSize;
	}

	public class NSFontManager : NSObject
	{
		public static NSFontManager SharedFontManager { get; } = new NSFontManager ();

		public NSFont ConvertFont (NSFont fontObj, NSFontTraitMask trait)
		{
			var bold = trait.HasFlag (NSFontTraitMask.Bold);
			if (!bold && !trait.HasFlag (NSFontTraitMask.Unbold))
				return fontObj;
			var name = fontObj.FontName.Replace ("-Bold", string.Empty).Replace ("Bold", string.Empty);
			return NSFont.FromFontName (bold ? name + "-Bold" : name, fontObj.PointSize);
		}

		public NSFont ConvertFont (NSFont fontObj, nfloat size) => fontObj.WithSize (size);

		public NSFontTraitMask TraitsOfFont (NSFont fontObj) => fontObj.IsBold ? NSFontTraitMask.Bold : NSFontTraitMask.Unbold;

		/// <summary>
		/// This is always empty, while AppKit lists the installed font names.
		/// </summary>
		public string [] AvailableFonts => Array.Empty<string> ();
	}

	public class NSEvent : NSObject
	{
		public NSEvent () { }
		public NSEvent (IntPtr handle) : base (handle) { }

		public NSEventType Type { get; set; }
		public CGPoint LocationInWindow { get; set; }
		public NSEventModifierMask ModifierFlags { get; set; }
		public nint ClickCount { get; set; } = 1;
		public NSWindow Window { get; set; }
		public double Timestamp { get; set; }
		public nfloat DeltaX { get; set; }
		public nfloat DeltaY { get; set; }
		public nfloat DeltaZ { get; set; }
		public nfloat ScrollingDeltaX { get; set; }
		public nfloat ScrollingDeltaY { get; set; }
		public bool HasPreciseScrollingDeltas { get; set; }
		public NSEventPhase Phase { get; set; }
		public NSEventPhase MomentumPhase { get; set; }
		public ushort KeyCode { get; set; }
		public string Characters { get; set; } = string.Empty;
		public string CharactersIgnoringModifiers { get; set; } = string.Empty;
		public bool IsARepeat { get; set; }
		public NSTrackingArea TrackingArea { get; set; }
		public nint ButtonNumber { get; set; }

		/// <summary>
		/// These are always the origin and no modifiers, unlike AppKit, which reports the live
		/// mouse position and keys.
		/// </summary>
		public static CGPoint CurrentMouseLocation => CGPoint.Empty;
		public static NSEventModifierMask CurrentModifierFlags => 0;

		sealed class Monitor : NSObject
		{
			public NSEventMask Mask;
			public LocalEventHandler Handler;
		}

		static readonly List<Monitor> monitors = new List<Monitor> ();

		/// <summary>
		/// The handler is only stored, and nothing in this stub ever calls it. AppKit calls it for
		/// each matching event.
		/// </summary>
		public static NSObject AddLocalMonitorForEventsMatchingMask (NSEventMask mask, LocalEventHandler handler)
		{
			var m = new Monitor { Mask = mask, Handler = handler };
			lock (monitors)
				monitors.Add (m);
			return m;
		}

		/// <summary>
		/// In AppKit a global monitor sees events sent to other applications, not this one. Here it
		/// is registered as a local monitor.
		/// </summary>
		public static NSObject AddGlobalMonitorForEventsMatchingMask (NSEventMask mask, Action<NSEvent> handler) => AddLocalMonitorForEventsMatchingMask (mask, e => { handler (e); return e; });

		public static void RemoveMonitor (NSObject eventMonitor)
		{
			lock (monitors)
				monitors.RemoveAll (m => m == eventMonitor);
		}

		/// <summary>
		/// The window number, graphics context, event number and pressure are ignored. Only the
		/// type, location, flags, time and click count are kept.
		/// </summary>
		public static NSEvent MouseEvent (NSEventType type, CGPoint location, NSEventModifierMask flags, double time, nint wNum, NSGraphicsContext context, nint eNum, nint cNum, float pressure) =>
			new NSEvent { Type = type, LocationInWindow = location, ModifierFlags = flags, Timestamp = time, ClickCount = cNum };
	}

	public delegate NSEvent LocalEventHandler (NSEvent theEvent);

	public class NSCursor : NSObject
	{
		readonly string name;
		NSCursor (string name) { this.name = name; }
		public NSCursor (NSImage image, CGPoint hotSpot) { name = "image"; }

		public static NSCursor ArrowCursor { get; } = new NSCursor ("arrow");
		public static NSCursor PointingHandCursor { get; } = new NSCursor ("pointingHand");
		public static NSCursor IBeamCursor { get; } = new NSCursor ("IBeam");
		public static NSCursor CurrentCursor { get; private set; } = ArrowCursor;

		public void Set () => CurrentCursor = this;
		public void Push () => CurrentCursor = this;
		/// <summary>
		/// AppKit keeps a cursor stack and pops back to the previous cursor. Here popping always
		/// restores the arrow, and Hide and Unhide do nothing.
		/// </summary>
		public void Pop () => CurrentCursor = ArrowCursor;
		public static void Hide () { }
		public static void Unhide () { }
		public override string Description => name;
	}

	public class NSScreen : NSObject
	{
		/// <summary>
		/// The screen is a fixed 1920 by 1080 display at scale 1, whatever display is really
		/// present.
		/// </summary>
		public static NSScreen MainScreen { get; } = new NSScreen ();
		public static NSScreen [] Screens => new [] { MainScreen };
		public CGRect Frame => new CGRect (0, 0, 1920, 1080);
		public CGRect VisibleFrame => new CGRect (0, 0, 1920, 1055);
		public nfloat BackingScaleFactor => 1;
	}

	public class NSAppearance : NSObject
	{
		public static readonly NSString NameAqua = new NSString ("NSAppearanceNameAqua");
		public static readonly NSString NameDarkAqua = new NSString ("NSAppearanceNameDarkAqua");
		public static readonly NSString NameVibrantLight = new NSString ("NSAppearanceNameVibrantLight");
		public static readonly NSString NameVibrantDark = new NSString ("NSAppearanceNameVibrantDark");

		NSAppearance (string name) { Name = name; }

		public string Name { get; }

		public static NSAppearance GetAppearance (NSString name) => new NSAppearance (name);

		/// <summary>
		/// This starts as Aqua whatever the system setting is, and nothing here changes it.
		/// </summary>
		public static NSAppearance CurrentAppearance { get; set; } = new NSAppearance (NameAqua);

		public string FindBestMatch (string [] appearances) => appearances.FirstOrDefault (a => a == Name) ?? appearances.FirstOrDefault ();
	}

	public class NSTrackingArea : NSObject
	{
		public NSTrackingArea (CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
		{
			Rect = rect;
			Options = options;
			Owner = owner;
			UserInfo = userInfo;
		}

		public CGRect Rect { get; }
		public NSTrackingAreaOptions Options { get; }
		public NSObject Owner { get; }
		public NSDictionary UserInfo { get; }
	}

	public enum NSGestureRecognizerState : long { Possible, Began, Changed, Ended, Cancelled, Failed, Recognized = 3 }

	public class NSGestureRecognizer : NSObject
	{
		readonly Action<NSGestureRecognizer> handler;

		public NSGestureRecognizer () { }
		public NSGestureRecognizer (IntPtr handle) : base (handle) { }
		public NSGestureRecognizer (NSObject target, Selector action) { Target = target; Action = action; }
		public NSGestureRecognizer (Action action) { handler = _ => action (); }
		internal NSGestureRecognizer (Action<NSGestureRecognizer> action) { handler = action; }

		public virtual NSView View { get; internal set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual NSGestureRecognizerState State { get; set; }
		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }
		public virtual NSObject WeakDelegate { get; set; }

		/// <summary>
		/// This always gives the origin, while AppKit gives the pointer location in the view's
		/// coordinates.
		/// </summary>
		public virtual CGPoint LocationInView (NSView view) => CGPoint.Empty;
		public virtual void Reset () => State = NSGestureRecognizerState.Possible;
		public virtual void MouseDown (NSEvent mouseEvent) { }
		public virtual void MouseUp (NSEvent mouseEvent) { }
		public virtual void MouseDragged (NSEvent mouseEvent) { }
		public virtual void RightMouseDown (NSEvent mouseEvent) { }
		public virtual void RightMouseUp (NSEvent mouseEvent) { }
		public virtual void RightMouseDragged (NSEvent mouseEvent) { }
		public virtual void OtherMouseDown (NSEvent mouseEvent) { }
		public virtual void OtherMouseUp (NSEvent mouseEvent) { }
		public virtual void KeyDown (NSEvent theEvent) { }
		public virtual void KeyUp (NSEvent theEvent) { }

		/// <summary>What a recognized gesture does: the handler, then the action on the target.</summary>
		public void Recognize ()
		{
			if (!Enabled)
				return;
			State = NSGestureRecognizerState.Recognized;
			handler?.Invoke (this);
			if (Target != null && Action != null)
				Target.PerformSelector (Action, this);
		}
	}

	public class NSClickGestureRecognizer : NSGestureRecognizer
	{
		public NSClickGestureRecognizer () { }
		public NSClickGestureRecognizer (IntPtr handle) : base (handle) { }
		public NSClickGestureRecognizer (NSObject target, Selector action) : base (target, action) { }
		public NSClickGestureRecognizer (Action action) : base (action) { }
		public NSClickGestureRecognizer (Action<NSClickGestureRecognizer> action) : base (g => action ((NSClickGestureRecognizer) g)) { }

		public virtual nint NumberOfClicksRequired { get; set; } = 1;
		public virtual nuint ButtonMask { get; set; } = 1;
	}

	public class NSPanGestureRecognizer : NSGestureRecognizer
	{
		public NSPanGestureRecognizer () { }
		public NSPanGestureRecognizer (Action action) : base (action) { }
	}

	public class NSLayoutConstraint : NSObject
	{
		public NSLayoutConstraint () { }

		public static NSLayoutConstraint Create (NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, NSObject view2, NSLayoutAttribute attribute2, nfloat multiplier, nfloat constant) =>
			new NSLayoutConstraint { FirstItem = view1, FirstAttribute = attribute1, Relation = relation, SecondItem = view2, SecondAttribute = attribute2, Multiplier = multiplier, Constant = constant };

		public static NSLayoutConstraint Create (NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation, nfloat multiplier, nfloat constant) =>
			Create (view1, attribute1, relation, null, NSLayoutAttribute.NoAttribute, multiplier, constant);

		public static NSLayoutConstraint Create (NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation) =>
			Create (view1, attribute1, relation, null, NSLayoutAttribute.NoAttribute, 1, 0);

		/// <summary>Keeps the format and the views; the constraints themselves are not solved here.</summary>
		public static NSLayoutConstraint [] FromVisualFormat (string format, NSLayoutFormatOptions formatOptions, NSDictionary metrics, NSDictionary views) =>
			views.Values.Select (v => new NSLayoutConstraint { FirstItem = v, Identifier = format }).ToArray ();

		/// <summary>
		/// The format is never parsed, and a bad format does not throw as it does in AppKit. Each
		/// view argument gets one constraint, tagged with the format as its identifier.
		/// </summary>
		public static NSLayoutConstraint [] FromVisualFormat (string format, NSLayoutFormatOptions formatOptions, params object [] viewsAndMetrics) =>
			viewsAndMetrics.OfType<NSObject> ().Select (v => new NSLayoutConstraint { FirstItem = v, Identifier = format }).ToArray ();

		/// <summary>
		/// Activation only flips the flag; no constraint is added to a view or solved, unlike
		/// AppKit.
		/// </summary>
		public static void ActivateConstraints (NSLayoutConstraint [] constraints)
		{
			foreach (var c in constraints)
				c.Active = true;
		}

		public static void DeactivateConstraints (NSLayoutConstraint [] constraints)
		{
			foreach (var c in constraints)
				c.Active = false;
		}

		public virtual NSObject FirstItem { get; private set; }
		public virtual NSLayoutAttribute FirstAttribute { get; private set; }
		public virtual NSLayoutRelation Relation { get; private set; }
		public virtual NSObject SecondItem { get; private set; }
		public virtual NSLayoutAttribute SecondAttribute { get; private set; }
		public virtual nfloat Multiplier { get; private set; } = 1;
		public virtual nfloat Constant { get; set; }
		public virtual float Priority { get; set; } = 1000;
		public virtual bool Active { get; set; }
		public virtual string Identifier { get; set; }
		public virtual bool ShouldBeArchived { get; set; }
		/// <summary>
		/// This returns the constraint itself, so a change through it applies at once with no
		/// animation.
		/// </summary>
		public NSLayoutConstraint Animator => this;
	}

	public class NSLayoutAnchor<AnchorType> : NSObject where AnchorType : NSObject
	{
		internal readonly NSView View;
		internal readonly NSLayoutAttribute Attribute;

		internal NSLayoutAnchor (NSView view, NSLayoutAttribute attribute)
		{
			View = view;
			Attribute = attribute;
		}

		NSLayoutConstraint Make (NSLayoutAnchor<AnchorType> anchor, NSLayoutRelation relation, nfloat constant) =>
			NSLayoutConstraint.Create (View, Attribute, relation, anchor.View, anchor.Attribute, 1, constant);

		public NSLayoutConstraint ConstraintEqualToAnchor (NSLayoutAnchor<AnchorType> anchor) => Make (anchor, NSLayoutRelation.Equal, 0);
		public NSLayoutConstraint ConstraintEqualToAnchor (NSLayoutAnchor<AnchorType> anchor, nfloat constant) => Make (anchor, NSLayoutRelation.Equal, constant);
		public NSLayoutConstraint ConstraintGreaterThanOrEqualToAnchor (NSLayoutAnchor<AnchorType> anchor) => Make (anchor, NSLayoutRelation.GreaterThanOrEqual, 0);
		public NSLayoutConstraint ConstraintGreaterThanOrEqualToAnchor (NSLayoutAnchor<AnchorType> anchor, nfloat constant) => Make (anchor, NSLayoutRelation.GreaterThanOrEqual, constant);
		public NSLayoutConstraint ConstraintLessThanOrEqualToAnchor (NSLayoutAnchor<AnchorType> anchor) => Make (anchor, NSLayoutRelation.LessThanOrEqual, 0);
		public NSLayoutConstraint ConstraintLessThanOrEqualToAnchor (NSLayoutAnchor<AnchorType> anchor, nfloat constant) => Make (anchor, NSLayoutRelation.LessThanOrEqual, constant);
	}

	public class NSLayoutXAxisAnchor : NSLayoutAnchor<NSLayoutXAxisAnchor>
	{
		internal NSLayoutXAxisAnchor (NSView view, NSLayoutAttribute attribute) : base (view, attribute) { }
	}

	public class NSLayoutYAxisAnchor : NSLayoutAnchor<NSLayoutYAxisAnchor>
	{
		internal NSLayoutYAxisAnchor (NSView view, NSLayoutAttribute attribute) : base (view, attribute) { }
	}

	public class NSLayoutDimension : NSLayoutAnchor<NSLayoutDimension>
	{
		internal NSLayoutDimension (NSView view, NSLayoutAttribute attribute) : base (view, attribute) { }

		public NSLayoutConstraint ConstraintEqualToConstant (nfloat constant) => NSLayoutConstraint.Create (View, Attribute, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, constant);
		public NSLayoutConstraint ConstraintGreaterThanOrEqualToConstant (nfloat constant) => NSLayoutConstraint.Create (View, Attribute, NSLayoutRelation.GreaterThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, constant);
		public NSLayoutConstraint ConstraintLessThanOrEqualToConstant (nfloat constant) => NSLayoutConstraint.Create (View, Attribute, NSLayoutRelation.LessThanOrEqual, null, NSLayoutAttribute.NoAttribute, 1, constant);
	}

	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu () { }
		public NSMenu (IntPtr handle) : base (handle) { }
		public NSMenu (NSCoder coder) { }
		public NSMenu (string aTitle) { Title = aTitle; }

		public virtual string Title { get; set; } = string.Empty;
		public virtual NSMenuItem [] Items { get => items.ToArray (); set { items.Clear (); items.AddRange (value); } }
		public virtual nint Count => items.Count;
		public virtual NSMenuItem [] ItemArray () => items.ToArray ();
		public virtual bool AutoEnablesItems { get; set; } = true;
		public virtual NSObject Delegate { get; set; }
		public virtual NSMenu Supermenu { get; internal set; }

		public virtual void AddItem (NSMenuItem newItem) { items.Add (newItem); newItem.Menu = this; }
		public virtual NSMenuItem AddItem (string title, Selector action, string charCode)
		{
			var i = new NSMenuItem (title, action, charCode);
			AddItem (i);
			return i;
		}
		public virtual void InsertItem (NSMenuItem newItem, nint index) { items.Insert ((int) index, newItem); newItem.Menu = this; }
		public virtual void RemoveItem (NSMenuItem item) => items.Remove (item);
		public virtual void RemoveItemAt (nint index) => items.RemoveAt ((int) index);
		public virtual void RemoveAllItems () => items.Clear ();
		public virtual NSMenuItem ItemAt (nint index) => index >= 0 && index < items.Count ? items [(int) index] : null;
		public virtual NSMenuItem ItemWithTag (nint tag) => items.FirstOrDefault (i => i.Tag == tag);
		public virtual NSMenuItem ItemWithTitle (string title) => items.FirstOrDefault (i => i.Title == title);
		public virtual nint IndexOf (NSMenuItem item) => items.IndexOf (item);
		public virtual nint IndexOfItem (NSMenuItem item) => items.IndexOf (item);
		public virtual nint IndexOfItem (nint tag) => items.FindIndex (i => i.Tag == tag);
		/// <summary>Enables the items as AppKit does when the menu opens (AutoEnablesItems): an item
		/// with an action, when a target takes it (its own, else one up the responder chain) and that
		/// target's validateMenuItem:, where it has one, says yes.</summary>
		public virtual void Update ()
		{
			if (!AutoEnablesItems)
				return;
			foreach (var item in items.Where (i => i.Action != null)) {
				var target = item.Target ?? NSApplication.SharedApplication.TargetForAction (item.Action);
				var validate = target == null ? null : FindExport (target.GetType (), "validateMenuItem:");
				item.Enabled = target != null && (validate == null || (bool) validate.Invoke (target, new object [] { item }));
			}
		}

		/// <summary>Chooses the item at the index, as a click does: the menu validates its items, and
		/// an enabled, shown item sends its action.</summary>
		public virtual void PerformActionForItem (nint index)
		{
			Update ();
			if (ItemAt (index) is NSMenuItem item && item.Enabled && !item.Hidden)
				item.PerformActivate ();
		}

		/// <summary>
		/// Neither method shows a menu here, and PopUpMenu always reports false.
		/// </summary>
		public static void PopUpContextMenu (NSMenu menu, NSEvent theEvent, NSView view) { }
		public virtual bool PopUpMenu (NSMenuItem item, CGPoint location, NSView view) => false;
	}

	public class NSMenuItem : NSObject
	{
		EventHandler activated;

		public NSMenuItem () { }
		public NSMenuItem (IntPtr handle) : base (handle) { }
		public NSMenuItem (NSCoder coder) { }
		public NSMenuItem (string title) { Title = title; }
		public NSMenuItem (string title, EventHandler handler) { Title = title; Activated += handler; }
		public NSMenuItem (string title, string charCode, EventHandler handler) { Title = title; KeyEquivalent = charCode; Activated += handler; }
		public NSMenuItem (string itemName, Selector action, string charCode) { Title = itemName; Action = action; KeyEquivalent = charCode; }

		public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

		public virtual string Title { get; set; } = string.Empty;
		public virtual NSAttributedString AttributedTitle { get; set; }
		public virtual string KeyEquivalent { get; set; } = string.Empty;
		public virtual NSEventModifierMask KeyEquivalentModifierMask { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual bool Hidden { get; set; }
		public virtual nint Tag { get; set; }
		public virtual NSCellStateValue State { get; set; }
		public virtual NSImage Image { get; set; }
		public virtual NSMenu Submenu { get; set; }
		public virtual bool HasSubmenu => Submenu != null;
		public virtual NSMenu Menu { get; internal set; }
		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }
		public virtual NSObject RepresentedObject { get; set; }
		public virtual string ToolTip { get; set; }
		public virtual bool IsSeparatorItem { get; private set; }
		public virtual NSView View { get; set; }
		public virtual nint IndentationLevel { get; set; }

		public event EventHandler Activated {
			add => activated += value;
			remove => activated -= value;
		}

		/// <summary>What choosing the item does.</summary>
		public void PerformActivate ()
		{
			activated?.Invoke (this, EventArgs.Empty);
			if (Action != null)
				NSApplication.SharedApplication.SendAction (Action, Target, this);
		}
	}

	public class NSToolbar : NSObject
	{
		readonly List<NSToolbarItem> items = new List<NSToolbarItem> ();
		public NSToolbar () { }
		public NSToolbar (IntPtr handle) : base (handle) { }
		public NSToolbar (string identifier) { Identifier = identifier; }

		public string Identifier { get; }
		public virtual bool Visible { get; set; } = true;
		public virtual NSToolbarItem [] Items => items.ToArray ();
		public virtual NSToolbarItem [] VisibleItems => Visible ? items.ToArray () : Array.Empty<NSToolbarItem> ();
		public virtual string SelectedItemIdentifier { get; set; }
		public virtual bool ShowsBaselineSeparator { get; set; }
		public virtual bool AllowsUserCustomization { get; set; }
		public virtual bool AutosavesConfiguration { get; set; }
		public virtual string CenteredItemIdentifier { get; set; }
		public virtual NSToolbarDisplayMode DisplayMode { get; set; }
		/// <summary>
		/// AppKit asks the toolbar's delegate to make the item. Here a blank item with only the
		/// identifier is inserted, and its Toolbar property stays null.
		/// </summary>
		public virtual void InsertItem (string itemIdentifier, nint index) => items.Insert ((int) index, new NSToolbarItem (itemIdentifier));
		public virtual void RemoveItem (nint index) => items.RemoveAt ((int) index);
	}

	public class NSToolbarItem : NSObject
	{
		public NSToolbarItem () { }
		public NSToolbarItem (IntPtr handle) : base (handle) { }
		public NSToolbarItem (NSCoder coder) { }
		public NSToolbarItem (string itemIdentifier) { Identifier = itemIdentifier; }

		public virtual string Identifier { get; }
		public virtual string Label { get; set; } = string.Empty;
		public virtual string PaletteLabel { get; set; } = string.Empty;
		public virtual string ToolTip { get; set; }
		public virtual NSImage Image { get; set; }
		public virtual NSView View { get; set; }
		public virtual bool Enabled { get; set; } = true;
		public virtual nint Tag { get; set; }
		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }
		public virtual CGSize MinSize { get; set; }
		public virtual CGSize MaxSize { get; set; }
		public virtual NSToolbar Toolbar { get; internal set; }
		public event EventHandler Activated;
		public virtual void Validate () { }
		internal void PerformActivate () => Activated?.Invoke (this, EventArgs.Empty);
	}

	public class NSShadow : NSObject
	{
		public virtual CGSize ShadowOffset { get; set; }
		public virtual nfloat ShadowBlurRadius { get; set; }
		public virtual NSColor ShadowColor { get; set; }
		public virtual void Set () { }
	}

	public class NSGraphicsContext : NSObject
	{
		public static NSGraphicsContext CurrentContext { get; set; }
		/// <summary>
		/// The bitmap is ignored: the context draws into a new CGContext, not into the bitmap.
		/// </summary>
		public static NSGraphicsContext FromBitmap (NSBitmapImageRep bitmapRep) => new NSGraphicsContext { CGContext = new CGContext () };
		public virtual CGContext CGContext { get; private set; } = new CGContext ();
		public virtual CGContext GraphicsPort => CGContext;
		public virtual NSImageInterpolation ImageInterpolation { get; set; }
		public virtual bool ShouldAntialias { get; set; }
		public virtual NSCompositingOperation CompositingOperation { get; set; }
		/// <summary>
		/// The graphics-state calls do nothing here, so no state is saved or restored.
		/// </summary>
		public static void GlobalSaveGraphicsState () { }
		public static void GlobalRestoreGraphicsState () { }
		public virtual void SaveGraphicsState () { }
		public virtual void RestoreGraphicsState () { }
		public virtual void FlushGraphics () { }
	}

	public class NSAnimationContext : NSObject
	{
		public static NSAnimationContext CurrentContext { get; } = new NSAnimationContext ();
		public virtual double Duration { get; set; }
		public virtual bool AllowsImplicitAnimation { get; set; }
		public virtual CAMediaTimingFunction TimingFunction { get; set; }
		public static void BeginGrouping () { }
		public static void EndGrouping () { }

		/// <summary>Runs the changes at once and then the completion; nothing animates here.</summary>
		public static void RunAnimation (Action<NSAnimationContext> changes, Action completionHandler)
		{
			changes?.Invoke (CurrentContext);
			completionHandler?.Invoke ();
		}

		public static void RunAnimation (Action<NSAnimationContext> changes) => changes?.Invoke (CurrentContext);
	}

	public struct NSEdgeInsets
	{
		public nfloat Top;
		public nfloat Left;
		public nfloat Bottom;
		public nfloat Right;

		public NSEdgeInsets (nfloat top, nfloat left, nfloat bottom, nfloat right)
		{
			Top = top;
			Left = left;
			Bottom = bottom;
			Right = right;
		}
	}
}
