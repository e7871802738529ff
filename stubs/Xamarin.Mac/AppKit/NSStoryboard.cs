// Stands in for Xamarin.Mac (AppKit.NSStoryboard, NSStoryboardSegue and nib loading). A storyboard
// is read from "<name>.storyboard", a nib from "<name>.xib", shipped as content with the program
// (found next to it or in a folder under it). They hold Interface Builder's XML in its plainest form:
//   <document initialViewController="ID">
//     <scenes><scene><objects>
//       <windowController|viewController|... id="ID" customClass="RegisterName"
//                                              storyboardIdentifier="Name">
//         <window key="window" customClass="RegisterName"/>   (window controllers only)
//         <view key="view" customClass="RegisterName"/>       (view controllers: the root view)
//         <segmentedControl id="ID"><segments><segment/>…</segments></segmentedControl>
//         <toolbarItem id="ID"><textField key="view"/></toolbarItem>   (an item with a custom view)
//         <tabView id="ID"><tabViewItems><tabViewItem label="L"><view key="view">…</view></tabViewItem>…</tabViewItems></tabView>   (each item a view)
//         <popUpButton id="ID" identifier="Name" tag="N"/>          (a view's identifier and tag)
//         <textField id="ID"><textFieldCell key="cell" id="ID"/></textField>   (a control's cell)
//         <stackView id="ID"><subviews>…</subviews></stackView>      (its arranged subviews)
//         <view key="view"><constraints><constraint id="ID"/></constraints></view>   (a constraint, made for its outlet)
//         <tabViewItem><view key="view"><subviews>…</subviews></view></tabViewItem>   (an item's view and its subviews)
//         <view|customView|… id="ID" hidden="YES"><subviews>…</subviews></view>   (a view and its subviews; hidden="YES" starts it hidden)
//         <scrollView id="ID"><clipView key="contentView"><collectionView id="ID"/></clipView></scrollView>
//         <button id="ID"><connections><segue …/></connections></button>  (a click performs the segue)
//         <button id="ID" tag="N"><buttonCell key="cell" type="check|radio"/></button>  (a view's tag; a checkbox or radio button)
//         <searchField id="ID"><connections><action selector="Name:" target="ID"/></connections></searchField>
//         <textField id="ID"><textFieldCell key="cell" title="T"/>           (its string value)
//           <connections><binding destination="ID" name="hidden" keyPath="self.Key">
//             <dictionary key="options"><string key="NSValueTransformerName">NSNegateBoolean</string></dictionary>
//           </binding></connections></textField>                      (follows the key, as Cocoa bindings do:
//                                                        hidden, enabled, value, title, animate)
//         <toolbar id="ID"/>                                          (an object of that class)
//         <connections>
//           <outlet property="Name" destination="ID"/>          (an object the scene declares)
//           <segue destination="ID" kind="relationship|show|modal|sheet|popover|embed|custom"
//                  identifier="Name" relationship="window.shadowedContentViewController"
//                  customClass="RegisterName"/>
//         </connections>
//       </...>
//     </objects></scene>
//     <scene><objects><application><menu key="mainMenu">          (the application scene: main menu)
//       <items><menuItem title="T" tag="N"><menu key="submenu">…</menu>
//         <connections><action selector="Name:" target="-1"/></connections></menuItem></items></menu>
//       </application>
//       <customObject id="ID" customClass="AppDelegate"><connections><outlet …/></connections></customObject>
//     </objects></scene></scenes>
//   </document>
// A controller's class is the managed class registered ([Register]) under customClass, or the AppKit
// class that the element names. An object that a scene or nib names once is one instance; each
// [Outlet] property left unconnected gets a new instance of its declared type. An action whose target
// is the First Responder (-1) goes up the responder chain.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	static class NibLoader
	{
		static readonly ConcurrentDictionary<string, Type> registered = new ConcurrentDictionary<string, Type> ();
		static bool scanned;

		static readonly Dictionary<string, Type> elementTypes = new Dictionary<string, Type> {
			["windowController"] = typeof (NSWindowController),
			["viewController"] = typeof (NSViewController),
			["collectionViewItem"] = typeof (NSCollectionViewItem),
			["tabViewController"] = typeof (NSTabViewController),
			["splitViewController"] = typeof (NSSplitViewController),
			["customView"] = typeof (NSView),
			["view"] = typeof (NSView),
			["customObject"] = typeof (NSObject),
			["window"] = typeof (NSWindow),
			["textField"] = typeof (NSTextField),
			["searchField"] = typeof (NSSearchField),
			["popUpButton"] = typeof (NSPopUpButton),
			["secureTextField"] = typeof (NSSecureTextField),
			["textFieldCell"] = typeof (NSTextFieldCell),
			["constraint"] = typeof (NSLayoutConstraint),
			["stackView"] = typeof (NSStackView),
			["tableView"] = typeof (NSTableView),
			["webView"] = typeof (WebKit.WebView),
			["wkWebView"] = typeof (WebKit.WKWebView),
			["button"] = typeof (NSButton),
			["imageView"] = typeof (NSImageView),
			["segmentedControl"] = typeof (NSSegmentedControl),
			["toolbarItem"] = typeof (NSToolbarItem),
			["tabView"] = typeof (NSTabView),
			["scrollView"] = typeof (NSScrollView),
			["clipView"] = typeof (NSClipView),
			["collectionView"] = typeof (NSCollectionView),
			["box"] = typeof (NSBox),
			["textView"] = typeof (NSTextView),
			["comboBox"] = typeof (NSComboBox),
			["progressIndicator"] = typeof (NSProgressIndicator),
			["menu"] = typeof (NSMenu),
			["menuItem"] = typeof (NSMenuItem),
			["toolbar"] = typeof (NSToolbar),
		};

		/// <summary>Finds the class registered under the name, in the program and the assemblies it
		/// references; an AppKit class name gives this stand-in's class.</summary>
		public static Type FindRegisteredType (string name)
		{
			if (string.IsNullOrEmpty (name))
				return null;
			lock (registered) {
				if (!scanned) {
					scanned = true;
					foreach (var asm in LoadAll ())
						foreach (var t in SafeTypes (asm)) {
							if (!typeof (NSObject).IsAssignableFrom (t) || t.IsAbstract || t.IsGenericTypeDefinition)
								continue;
							var reg = t.GetCustomAttribute<RegisterAttribute> (false);
							if (reg != null)
								registered [reg.Name ?? t.Name] = t;
							else if (t.Assembly == typeof (NibLoader).Assembly)
								registered.TryAdd (t.Name, t);
						}
				}
			}
			return registered.TryGetValue (name, out var type) ? type : null;
		}

		static IEnumerable<Assembly> LoadAll ()
		{
			var seen = new Dictionary<string, Assembly> ();
			var todo = new Stack<Assembly> ();
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies ())
				todo.Push (a);
			if (Assembly.GetEntryAssembly () is Assembly entry)
				todo.Push (entry);
			while (todo.Count > 0) {
				var a = todo.Pop ();
				if (a.IsDynamic || seen.ContainsKey (a.FullName))
					continue;
				seen [a.FullName] = a;
				foreach (var r in a.GetReferencedAssemblies ()) {
					if (seen.ContainsKey (r.FullName) || r.Name.StartsWith ("System", StringComparison.Ordinal) || r.Name.StartsWith ("Microsoft", StringComparison.Ordinal) || r.Name == "netstandard" || r.Name == "mscorlib")
						continue;
					try {
						todo.Push (Assembly.Load (r));
					} catch (Exception) {
					}
				}
			}
			return seen.Values;
		}

		static IEnumerable<Type> SafeTypes (Assembly a)
		{
			try {
				return a.GetTypes ();
			} catch (ReflectionTypeLoadException e) {
				return e.Types.Where (t => t != null);
			}
		}

		/// <summary>Creates an object as a nib does: through the (NSCoder) constructor, else the
		/// (IntPtr) one with a new handle, else the default constructor.</summary>
		public static NSObject Create (Type type)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var c = type.GetConstructor (flags, null, new [] { typeof (NSCoder) }, null);
			if (c != null)
				return (NSObject) c.Invoke (new object [] { new NSCoder () });
			c = type.GetConstructor (flags, null, new [] { typeof (IntPtr) }, null);
			if (c != null)
				return (NSObject) c.Invoke (new object [] { NSObject.NewHandle () });
			c = type.GetConstructor (flags, null, Type.EmptyTypes, null);
			return c == null ? null : (NSObject) c.Invoke (null);
		}

		static IEnumerable<PropertyInfo> Outlets (Type type)
		{
			for (var t = type; t != null && t != typeof (NSObject); t = t.BaseType)
				foreach (var p in t.GetProperties (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (p.GetCustomAttribute<OutletAttribute> (true) != null && p.CanRead && p.GetIndexParameters ().Length == 0)
						yield return p;
		}

		/// <summary>Gives each empty [Outlet] property a new instance of its declared type.</summary>
		public static void FillOutlets (NSObject owner)
		{
			foreach (var p in Outlets (owner.GetType ())) {
				if (!p.CanWrite || p.GetValue (owner) != null || p.PropertyType.IsAbstract || p.PropertyType.IsInterface || !typeof (NSObject).IsAssignableFrom (p.PropertyType))
					continue;
				var value = Create (p.PropertyType);
				if (value != null)
					p.SetValue (owner, value);
			}
		}

		public static IEnumerable<object> OutletValues (NSObject owner) => Outlets (owner.GetType ()).Select (p => p.GetValue (owner)).Where (v => v != null);

		public static string Locate (string name, string extension)
		{
			var direct = Path.Combine (AppContext.BaseDirectory, name + "." + extension);
			return File.Exists (direct) ? direct : NSBundle.MainBundle.PathForResource (name, extension);
		}

		/// <summary>Creates the object that an element of a storyboard or nib describes, with the
		/// objects it holds; byId keeps each object made under its id, so that it is made once.</summary>
		public static NSObject Instantiate (XElement e, Type fallback, Dictionary<string, NSObject> byId = null)
		{
			var id = (string) e.Attribute ("id");
			if (id != null && byId != null && byId.TryGetValue (id, out var made))
				return made;
			var custom = (string) e.Attribute ("customClass");
			var type = FindRegisteredType (custom);
			if (type == null && custom != null)
				throw new InvalidOperationException ($"Unknown class '{custom}' named in Interface Builder file.");
			type ??= elementTypes.TryGetValue (e.Name.LocalName, out var t) ? t : fallback;
			var obj = Create (type);
			if (id != null && byId != null)
				byId [id] = obj;
			if (obj is NSView view && e.Elements ("rect").FirstOrDefault (r => (string) r.Attribute ("key") == "frame") is XElement rect)
				view.Frame = ReadRect (rect);
			if (obj is NSView identified && e.Attribute ("identifier") is XAttribute identifier)
				identified.Identifier = identifier.Value;
			if (obj is NSView tagged && e.Attribute ("tag") is XAttribute tag)
				tagged.Tag = (int) tag;
			if (obj is NSView hidden && (string) e.Attribute ("hidden") == "YES")
				hidden.Hidden = true;
			if (obj is NSControl withCell && e.Elements ().FirstOrDefault (c => (string) c.Attribute ("key") == "cell") is XElement cell)
				withCell.Cell = (NSCell) Instantiate (cell, typeof (NSCell), byId);
			if (obj is NSButton button && (string) e.Element ("buttonCell")?.Attribute ("type") is string buttonType)
				button.SetButtonType (buttonType == "radio" ? NSButtonType.Radio : buttonType == "check" ? NSButtonType.Switch : NSButtonType.MomentaryPushIn);
			if (obj is NSView parent)
				foreach (var sub in e.Elements ("subviews").Elements ()) {
					var subview = (NSView) Instantiate (sub, typeof (NSView), byId);
					if (parent is NSStackView stack)
						stack.AddArrangedSubview (subview);
					else
						parent.AddSubview (subview);
				}
			if (obj is NSScrollView scroll && e.Elements ("clipView").Elements ().FirstOrDefault (d => elementTypes.ContainsKey (d.Name.LocalName)) is XElement document)
				scroll.DocumentView = (NSView) Instantiate (document, typeof (NSView), byId);
			if (obj is NSTextField field && e.Elements ("textFieldCell").FirstOrDefault ()?.Attribute ("title") is XAttribute title)
				field.StringValue = title.Value;
			if (obj is NSSegmentedControl segmented)
				segmented.SegmentCount = e.Descendants ("segment").Count ();
			if (obj is NSToolbarItem item && e.Elements ().FirstOrDefault (v => (string) v.Attribute ("key") == "view") is XElement itemView)
				item.View = (NSView) Instantiate (itemView, typeof (NSView), byId);
			if (obj is NSTabView tabView)
				foreach (var tab in e.Elements ("tabViewItems").Elements ("tabViewItem"))
					tabView.Add (new NSTabViewItem { View = tab.Element ("view") is XElement tabItemView ? (NSView) Instantiate (tabItemView, typeof (NSView), byId) : new NSView (), Label = (string) tab.Attribute ("label") });
			if (obj is NSMenu menu) {
				menu.Title = (string) e.Attribute ("title") ?? string.Empty;
				foreach (var i in e.Elements ("items").Elements ("menuItem"))
					menu.AddItem ((NSMenuItem) Instantiate (i, typeof (NSMenuItem), byId));
			}
			if (obj is NSMenuItem menuItem) {
				menuItem.Title = (string) e.Attribute ("title") ?? string.Empty;
				menuItem.Tag = (int?) e.Attribute ("tag") ?? 0;
				if (e.Element ("menu") is XElement submenu)
					menuItem.Submenu = (NSMenu) Instantiate (submenu, typeof (NSMenu), byId);
			}
			return obj;
		}

		/// <summary>Makes the &lt;outlet property= destination=&gt; and &lt;action selector= target=&gt;
		/// connections of the elements whose objects byId holds.</summary>
		public static void Connect (XElement root, Dictionary<string, NSObject> byId)
		{
			foreach (var e in root.DescendantsAndSelf ().Where (d => d.Element ("connections") != null)) {
				if (!byId.TryGetValue ((string) e.Attribute ("id") ?? string.Empty, out var source))
					continue;
				foreach (var c in e.Element ("connections").Elements ()) {
					byId.TryGetValue ((string) c.Attribute ("destination") ?? (string) c.Attribute ("target") ?? string.Empty, out var target);
					if (c.Name.LocalName == "outlet" && target != null)
						SetOutlet (source, (string) c.Attribute ("property"), target);
					else if (c.Name.LocalName == "action" && source is NSControl control) {
						control.Action = new Selector ((string) c.Attribute ("selector"));
						control.Target = target;
					} else if (c.Name.LocalName == "action" && source is NSMenuItem menuItem) {
						menuItem.Action = new Selector ((string) c.Attribute ("selector"));
						menuItem.Target = target;
					} else if (c.Name.LocalName == "binding" && target != null) {
						Bind (source, (string) c.Attribute ("name"), target, (string) c.Attribute ("keyPath"),
							c.Descendants ("string").Any (o => (string) o.Attribute ("key") == "NSValueTransformerName" && o.Value == "NSNegateBoolean"));
					}
				}
			}
		}

		/// <summary>A Cocoa binding: the source's binding follows the observed object's key path
		/// (self.Key), negated for the NSNegateBoolean transformer: hidden and enabled, a text field's
		/// value (its string), a checkbox's value (its state, which a click sets back), an image view's value (its image), a button's title, a progress
		/// indicator's animate.</summary>
		static void Bind (NSObject source, string binding, NSObject observed, string keyPath, bool negate)
		{
			var key = new NSString (keyPath.StartsWith ("self.", StringComparison.Ordinal) ? keyPath.Substring (5) : keyPath);
			void Update ()
			{
				var value = observed.ValueForKey (key);
				bool on = value is NSNumber n && n.BoolValue;
				if (negate)
					value = NSNumber.FromBoolean (on = !on);
				if (binding == "animate" && source is NSProgressIndicator progress) {
					if (on)
						progress.StartAnimation (observed);
					else
						progress.StopAnimation (observed);
				} else if (binding == "value" && source is NSImageView imageView)
					imageView.Image = value as NSImage;
				else if (binding == "value" && source is NSButton button)
					button.State = on ? NSCellStateValue.On : NSCellStateValue.Off;
				else if ((binding == "value" || binding == "title") && source is NSControl control)
					control.StringValue = value?.ToString () ?? string.Empty;
				else
					source.SetValueForKey (value, new NSString (binding));
			}
			observed.AddObserver (key, NSKeyValueObservingOptions.New, change => Update ());
			Update ();
			// a checkbox's value goes both ways: a click sets the key
			if (binding == "value" && source is NSButton box)
				box.Activated += (s, e) => observed.SetValueForKey (NSNumber.FromBoolean ((box.State == NSCellStateValue.On) != negate), key);
		}

		/// <summary>Loads name.xib: creates each object under &lt;objects&gt; (File's Owner, id -2, is
		/// the owner), makes the &lt;outlet property= destination=&gt; connections, fills the other
		/// outlets and calls AwakeFromNib. Null when there is no such file.</summary>
		public static NSArray LoadNib (string name, NSObject owner)
		{
			var path = Locate (name, "xib");
			if (path == null)
				return null;
			var root = XDocument.Load (path).Root;
			var byId = new Dictionary<string, NSObject> ();
			if (owner != null)
				byId ["-2"] = owner;
			var top = new List<NSObject> ();
			foreach (var e in root.Element ("objects")?.Elements () ?? Enumerable.Empty<XElement> ()) {
				var id = (string) e.Attribute ("id");
				if (id != "-1" && id != "-2" && id != "-3")
					top.Add (Instantiate (e, typeof (NSObject), byId));
			}
			Connect (root, byId);
			foreach (var o in top) {
				FillOutlets (o);
				o.AwakeFromNib ();
			}
			return NSArray.FromNSObjects (top.ToArray ());
		}

		/// <summary>Makes a storyboard scene's &lt;outlet property= destination=&gt; connections to the
		/// objects that the scene declares, made once each (byId).</summary>
		public static void ConnectOutlets (XElement controller, NSObject owner, Dictionary<string, NSObject> byId)
		{
			var scene = controller.Parent ?? controller;
			foreach (var outlet in controller.Elements ("connections").Elements ("outlet")) {
				var id = (string) outlet.Attribute ("destination");
				var target = scene.Descendants ().FirstOrDefault (d => d != controller && (string) d.Attribute ("id") == id);
				if (target != null)
					SetOutlet (owner, (string) outlet.Attribute ("property"), Instantiate (target, typeof (NSObject), byId));
			}
		}

		static void SetOutlet (NSObject source, string name, NSObject target)
		{
			var props = source.GetType ().GetProperties (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where (x => x.CanWrite && x.PropertyType.IsInstanceOfType (target));
			var p = props.FirstOrDefault (x => x.GetCustomAttributes<ExportAttribute> (true).Any (a => a.Selector == name))
				?? props.FirstOrDefault (x => string.Equals (x.Name, name, StringComparison.OrdinalIgnoreCase));
			p?.SetValue (source, target);
		}

		public static CGRect ReadRect (XElement rect)
		{
			nfloat Get (string a) => (nfloat) double.Parse ((string) rect.Attribute (a) ?? "0", CultureInfo.InvariantCulture);
			return new CGRect (Get ("x"), Get ("y"), Get ("width"), Get ("height"));
		}
	}

	public class NSStoryboard : NSObject
	{
		readonly XElement document;
		readonly string name;

		NSStoryboard (string name, XElement document)
		{
			this.name = name;
			this.document = document;
		}

		public static NSStoryboard MainStoryboard => NibLoader.Locate ("Main", "storyboard") != null ? FromName ("Main", null) : null;

		/// <summary>Reads name.storyboard from the program's folder (or a folder under it).</summary>
		public static NSStoryboard FromName (string name, NSBundle storyboardBundleOrNil)
		{
			var path = NibLoader.Locate (name, "storyboard");
			if (path == null)
				throw new InvalidOperationException ($"Could not find a storyboard named '{name}' in bundle {NSBundle.MainBundle.BundlePath}");
			return new NSStoryboard (name, XDocument.Load (path).Root);
		}

		internal static IEnumerable<object> OutletValues (NSObject owner) => NibLoader.OutletValues (owner);

		IEnumerable<XElement> Controllers =>
			document.Descendants ("scene").Select (s => s.Element ("objects")?.Elements ().FirstOrDefault (e => (string) e.Attribute ("sceneMemberID") == "viewController") ?? s.Element ("objects")?.Elements ().FirstOrDefault ()).Where (e => e != null);

		XElement SceneController (string id) => Controllers.FirstOrDefault (e => (string) e.Attribute ("id") == id);

		public virtual NSObject InstantiateInitialController ()
		{
			var id = (string) document.Attribute ("initialViewController");
			return id == null ? null : Instantiate (SceneController (id));
		}

		public virtual NSObject InstantiateControllerWithIdentifier (string identifier)
		{
			var e = Controllers.FirstOrDefault (c => (string) c.Attribute ("storyboardIdentifier") == identifier);
			if (e == null)
				throw new InvalidOperationException ($"Storyboard ({name}) doesn't contain a controller with identifier '{identifier}'");
			return Instantiate (e);
		}

		/// <summary>The application scene's main menu. The outlets of the scene's object of the
		/// delegate's class are the delegate's.</summary>
		internal NSMenu LoadMainMenu (NSObject appDelegate)
		{
			var app = document.Descendants ("application").FirstOrDefault ();
			if (app?.Elements ("menu").FirstOrDefault (m => (string) m.Attribute ("key") == "mainMenu") is not XElement main)
				return null;
			var byId = new Dictionary<string, NSObject> ();
			foreach (var o in app.Parent.Elements ("customObject"))
				if (appDelegate != null && NibLoader.FindRegisteredType ((string) o.Attribute ("customClass"))?.IsInstanceOfType (appDelegate) == true)
					byId [(string) o.Attribute ("id")] = appDelegate;
			var menu = (NSMenu) NibLoader.Instantiate (main, typeof (NSMenu), byId);
			NibLoader.Connect (app.Parent, byId);
			return menu;
		}

		/// <summary>Creates the scene's controller, fills its outlets, makes its actions and calls AwakeFromNib; a
		/// window controller also gets its window and the content controller of its relationship
		/// segue. A control of the scene with a segue performs it when clicked, if the controller
		/// agrees (ShouldPerformSegue).</summary>
		NSObject Instantiate (XElement e)
		{
			if (e == null)
				return null;
			var obj = NibLoader.Instantiate (e, typeof (NSViewController));
			var id = (string) e.Attribute ("id");
			var byId = new Dictionary<string, NSObject> { [id ?? string.Empty] = obj };
			NibLoader.ConnectOutlets (e, obj, byId);
			NibLoader.FillOutlets (obj);
			switch (obj) {
			case NSViewController vc:
				vc.Storyboard = this;
				vc.SceneId = id;
				if (e.Elements ("view").FirstOrDefault (v => (string) v.Attribute ("key") == "view") is XElement root)
					vc.SceneView = NibLoader.Instantiate (root, typeof (NSView), byId) as NSView;
				NibLoader.Connect (e, byId);
				vc.AwakeFromNib ();
				break;
			case NSWindowController wc:
				wc.Storyboard = this;
				wc.SceneId = id;
				var window = e.Element ("window") is XElement named ? NibLoader.Instantiate (named, typeof (NSWindow)) as NSWindow ?? new NSWindow () : new NSWindow ();
				if (e.Element ("window") is XElement w) {
					window.Title = (string) w.Attribute ("title") ?? string.Empty;
					if (w.Elements ("rect").FirstOrDefault (r => (string) r.Attribute ("key") == "contentRect") is XElement rect)
						window.SetFrame (NibLoader.ReadRect (rect), false);
					window.AwakeFromNib ();
				}
				wc.Window = window;
				NibLoader.Connect (e, byId);
				wc.AwakeFromNib ();
				var content = Segues (e).FirstOrDefault (s => (string) s.Attribute ("kind") == "relationship");
				if (content != null)
					window.ContentViewController = Instantiate (SceneController ((string) content.Attribute ("destination"))) as NSViewController;
				wc.WindowDidLoad ();
				break;
			default:
				obj.AwakeFromNib ();
				break;
			}
			foreach (var trigger in e.Descendants ().Where (d => d.Elements ("connections").Elements ("segue").Any ()))
				if (byId.TryGetValue ((string) trigger.Attribute ("id") ?? string.Empty, out var made) && made is NSControl control) {
					var segue = (string) trigger.Element ("connections").Element ("segue").Attribute ("identifier");
					control.Activated += (sender, args) => {
						if (obj is NSWindowController wc ? wc.ShouldPerformSegue (segue, control) : ((NSViewController) obj).ShouldPerformSegue (segue, control))
							PerformSegue (obj, id, segue, control);
					};
				}
			return obj;
		}

		static IEnumerable<XElement> Segues (XElement controller) => controller.Descendants ("segue");

		/// <summary>Performs the segue named identifier from the source's scene: creates the
		/// destination, calls PrepareForSegue on the source, then presents by the segue's kind.</summary>
		internal void PerformSegue (NSObject source, string sceneId, string identifier, NSObject sender)
		{
			var e = Segues (SceneController (sceneId)).FirstOrDefault (s => (string) s.Attribute ("identifier") == identifier);
			if (e == null)
				throw new InvalidOperationException ($"{source.GetType ().Name} has no segue with identifier '{identifier}'");
			var segue = MakeSegue (e, source);
			switch (source) {
			case NSViewController vc: vc.PrepareForSegue (segue, sender); break;
			case NSWindowController wc: wc.PrepareForSegue (segue, sender); break;
			}
			segue.Perform ();
		}

		NSStoryboardSegue MakeSegue (XElement e, NSObject source)
		{
			var destination = Instantiate (SceneController ((string) e.Attribute ("destination")));
			var identifier = (string) e.Attribute ("identifier");
			var kind = (string) e.Attribute ("kind") ?? "show";
			var type = NibLoader.FindRegisteredType ((string) e.Attribute ("customClass"));
			NSStoryboardSegue segue;
			if (type != null && typeof (NSStoryboardSegue).IsAssignableFrom (type))
				segue = (NSStoryboardSegue) Activator.CreateInstance (type, identifier, source, destination);
			else
				segue = new NSStoryboardSegue (identifier, source, destination);
			segue.Kind = kind;
			return segue;
		}

		/// <summary>Embeds the controllers of the scene's embed segues as children of the
		/// container, when its view loads.</summary>
		internal void Embed (NSViewController container)
		{
			foreach (var e in Segues (SceneController (container.SceneId)).Where (s => (string) s.Attribute ("kind") == "embed")) {
				var segue = MakeSegue (e, container);
				container.PrepareForSegue (segue, container);
				if (segue.DestinationController is NSViewController child) {
					container.AddChildViewController (child);
					container.View.AddSubview (child.View);
				}
			}
		}
	}

	public class NSStoryboardSegue : NSObject
	{
		public NSStoryboardSegue () { }
		public NSStoryboardSegue (IntPtr handle) : base (handle) { }

		public NSStoryboardSegue (string identifier, NSObject sourceController, NSObject destinationController)
		{
			Identifier = identifier;
			SourceController = sourceController;
			DestinationController = destinationController;
		}

		public virtual string Identifier { get; }
		public virtual NSObject SourceController { get; }
		public virtual NSObject DestinationController { get; }
		internal string Kind = "custom";

		public static NSStoryboardSegue FromIdentifier (string identifier, NSObject sourceController, NSObject destinationController, Action performHandler) =>
			new NSStoryboardSegue (identifier, sourceController, destinationController) { PerformHandler = performHandler };

		public Action PerformHandler { get; set; }

		/// <summary>Presents the destination as the segue's kind asks.</summary>
		public virtual void Perform ()
		{
			if (PerformHandler != null) {
				PerformHandler ();
				return;
			}
			var source = SourceController as NSViewController ?? (SourceController as NSWindowController)?.ContentViewController;
			switch (DestinationController) {
			case NSWindowController wc:
				wc.ShowWindow (SourceController);
				break;
			case NSViewController vc when source != null:
				switch (Kind) {
				case "sheet": source.PresentViewControllerAsSheet (vc); break;
				case "popover": source.PresentViewController (vc, source.View.Bounds, source.View, NSRectEdge.MaxYEdge, NSPopoverBehavior.Transient); break;
				case "custom": break;
				default: source.PresentViewControllerAsModalWindow (vc); break;
				}
				break;
			}
		}
	}
}
